-- Stand-in for the app's care server (which can't be had): the body map (protocol §3.8, §5.6;
-- bodymap, bodymapnotes).

-- The 40 areas; position 0-39 places the area's box on the picture (bodymap.xaml.cs initGrid).
CREATE TABLE bodymap_areas (
    id       INTEGER PRIMARY KEY,
    position INTEGER NOT NULL UNIQUE,
    name     TEXT NOT NULL
);
-- A service user's notes (observations) on an area; seq as the app numbers it, time as saved.
CREATE TABLE bodymap_notes (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    area_id   INTEGER NOT NULL REFERENCES bodymap_areas(id),
    seq       INTEGER NOT NULL,
    text      TEXT NOT NULL,
    user      TEXT NOT NULL,
    time      TEXT NOT NULL
);
-- Comments on a note, each with the photo sent with it (base64 JPEG, '' for none).
CREATE TABLE bodymap_comments (
    id      INTEGER PRIMARY KEY,
    note_id INTEGER NOT NULL REFERENCES bodymap_notes(id),
    text    TEXT NOT NULL,
    user    TEXT NOT NULL,
    time    TEXT NOT NULL,
    photo   TEXT NOT NULL DEFAULT ''
);
