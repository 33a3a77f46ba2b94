-- Stand-in for the app's care server (which can't be had): documents the app downloads and opens
-- (protocol §3.3; raattachments, ppattachments). path: a Windows path ending in the file name with
-- its real extension; bytes: the file.

-- A service user's risk-assessment attachments (client_id = template_1005 DOC_ID).
CREATE TABLE ra_attachments (
    id          INTEGER PRIMARY KEY,
    client_id   INTEGER NOT NULL,
    description TEXT NOT NULL,
    path        TEXT NOT NULL,
    bytes       BLOB NOT NULL
);
-- Policies and procedures, for everyone.
CREATE TABLE policies (
    id          INTEGER PRIMARY KEY,
    description TEXT NOT NULL UNIQUE,
    path        TEXT NOT NULL,
    bytes       BLOB NOT NULL
);
