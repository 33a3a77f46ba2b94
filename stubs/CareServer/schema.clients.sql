-- Stand-in for the app's care server (which can't be had): service users' notes and photos
-- (protocol §3.2: WindowsCEGeneral, WindowsCEMedical, WindowsCEClientImageFile).

-- One line of a service user's general or medical notes, shown in line order (the general notes
-- after the Room, Contact and Doctor lines that WindowsCEGeneral makes from the record).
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

-- Edit Service User (GetDataTemplate, GetListControlTemplate, SaveRecordEx, DeleteRecordEx).
-- The fields of each section (type = the app's szType), in the order of the form. control = the
-- form's Type (Text, Combo, Date, CheckDate, Checkbox, Notes, Image); choices = Combo texts
-- separated by '|'. In list sections the edit_only fields come last. Fields 0 and 1 of 'clients'
-- (name, area) are the service user's template_1005 row; the Image of 'clientpicture' is client_photos.
CREATE TABLE client_fields (
    type      TEXT NOT NULL,
    pos       INTEGER NOT NULL,
    name      TEXT NOT NULL,
    control   TEXT NOT NULL,
    choices   TEXT NOT NULL DEFAULT '',
    must      INTEGER NOT NULL DEFAULT 0,  -- 1: a Combo that must be chosen
    edit_only INTEGER NOT NULL DEFAULT 0,  -- 1: not shown in the list grid
    PRIMARY KEY (type, pos)
);
-- Rows of the list sections (Other Addresses, External Services) of a service user.
CREATE TABLE client_rows (
    id        INTEGER PRIMARY KEY,
    type      TEXT NOT NULL,
    client_id INTEGER NOT NULL  -- template_1005 DOC_ID
);
-- Values: record = the service user (sections) or the client_rows id (lists); dates as ISO.
CREATE TABLE client_values (
    type   TEXT NOT NULL,
    record INTEGER NOT NULL,
    pos    INTEGER NOT NULL,
    value  TEXT NOT NULL,
    PRIMARY KEY (type, record, pos)
);
