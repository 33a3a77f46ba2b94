-- Stand-in for the app's care server (which can't be had): service users' notes and photos
-- (protocol §3.2: WindowsCEGeneral, WindowsCEMedical, WindowsCEClientImageFile).

-- One line of a service user's general or medical notes, shown in line order.
CREATE TABLE client_notes (
    client_id INTEGER NOT NULL,  -- template_1005 DOC_ID
    kind      TEXT NOT NULL,     -- 'general' or 'medical'
    line      INTEGER NOT NULL,
    text      TEXT NOT NULL,
    PRIMARY KEY (client_id, kind, line)
);
-- A service user's photo (also the Picture section of Edit Service User).
CREATE TABLE client_photos (
    client_id INTEGER PRIMARY KEY,  -- template_1005 DOC_ID
    file      TEXT NOT NULL,
    image     BLOB NOT NULL
);
