-- Stand-in for the app's care server (which can't be had): care tasks, readings and fluids,
-- medications, life story, accidents (protocol §3.4, §3.5).

-- Care tasks and their checks: a check is one time a task is due; a review actions it or
-- postpones it.
CREATE TABLE care_tasks (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,  -- template_1005 DOC_ID
    text      TEXT NOT NULL
);
CREATE TABLE task_checks (
    id       INTEGER PRIMARY KEY,
    task_id  INTEGER NOT NULL REFERENCES care_tasks(id),
    due      TEXT NOT NULL,             -- yyyy-MM-dd HH:mm:ss
    status   TEXT NOT NULL DEFAULT '',  -- '', 'actioned' or 'outstanding'
    note     TEXT NOT NULL DEFAULT '',
    user     TEXT NOT NULL DEFAULT '',
    reviewed TEXT NOT NULL DEFAULT ''
);

-- Readings: kind = pulse, bp, sugar, temperature, weight or fluid; value as sent ('120/80', '5.6').
CREATE TABLE readings (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    kind      TEXT NOT NULL,
    value     TEXT NOT NULL,
    dt        TEXT NOT NULL,
    user      TEXT NOT NULL
);

-- A service user's medications; each detail is one line under the name.
CREATE TABLE medications (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    name      TEXT NOT NULL,
    dose      TEXT NOT NULL,
    times     TEXT NOT NULL,
    notes     TEXT NOT NULL
);

-- Life story: topics, their questions (kind 1000 = photo) grouped by section in pos order, and a
-- service user's answers (photos as base64).
CREATE TABLE life_topics (
    id   INTEGER PRIMARY KEY,
    text TEXT NOT NULL
);
CREATE TABLE life_questions (
    key      TEXT PRIMARY KEY,
    topic_id INTEGER NOT NULL REFERENCES life_topics(id),
    section  TEXT NOT NULL,
    pos      INTEGER NOT NULL,
    kind     INTEGER NOT NULL DEFAULT 0,
    question TEXT NOT NULL
);
CREATE TABLE life_answers (
    client_id INTEGER NOT NULL,
    key       TEXT NOT NULL,
    text      TEXT NOT NULL,
    user      TEXT NOT NULL,
    time      TEXT NOT NULL,
    PRIMARY KEY (client_id, key)
);

-- Accidents: the kinds to choose from, and the accidents logged.
CREATE TABLE accident_types (
    id          INTEGER PRIMARY KEY,
    description TEXT NOT NULL
);
CREATE TABLE accidents (
    id          INTEGER PRIMARY KEY,
    client_id   INTEGER NOT NULL,
    description TEXT NOT NULL,
    dt          TEXT NOT NULL,
    user        TEXT NOT NULL
);
