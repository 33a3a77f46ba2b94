-- Stand-in for the app's care server (which can't be had): care notes (evaluations), their records,
-- care plans and the care-plan file (protocol §3.3).

-- Note forms. pick_time 0 fixes the time to now; comment 1 asks for a comment on saving;
-- clear_choices / clear_text 1 show the form without the last answers.
CREATE TABLE evaluations (
    id            INTEGER PRIMARY KEY,
    name          TEXT NOT NULL,
    pick_time     INTEGER NOT NULL DEFAULT 1,
    comment       INTEGER NOT NULL DEFAULT 1,
    clear_choices INTEGER NOT NULL DEFAULT 0,
    clear_text    INTEGER NOT NULL DEFAULT 0
);
-- The questions of a form: dropdown 1 = answered with options (3 or fewer: buttons), 0 = text.
CREATE TABLE evaluation_items (
    id          INTEGER PRIMARY KEY,
    eval_id     INTEGER NOT NULL REFERENCES evaluations(id),
    pos         INTEGER NOT NULL,
    description TEXT NOT NULL,
    dropdown    INTEGER NOT NULL
);
-- alarm 1 marks the answer with '*'; relevant 1 asks for a note when chosen.
CREATE TABLE evaluation_options (
    item_id     INTEGER NOT NULL REFERENCES evaluation_items(id),
    pos         INTEGER NOT NULL,
    description TEXT NOT NULL,
    alarm       INTEGER NOT NULL DEFAULT 0,
    relevant    INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (item_id, pos)
);
-- A saved note (HCAndroidSaveEvalCommentDate): phonetime = the time recorded, actualtime = when sent.
CREATE TABLE evaluation_records (
    id         INTEGER PRIMARY KEY,
    client_id  INTEGER NOT NULL,  -- template_1005 DOC_ID
    eval_id    INTEGER NOT NULL,
    eval_name  TEXT NOT NULL,
    staff      TEXT NOT NULL,
    phonetime  TEXT NOT NULL,
    actualtime TEXT NOT NULL,
    plan_id    INTEGER NOT NULL,
    comment    TEXT NOT NULL
);
CREATE TABLE evaluation_answers (
    record_id   INTEGER NOT NULL REFERENCES evaluation_records(id),
    item_id     INTEGER NOT NULL,
    description TEXT NOT NULL,
    selection   TEXT NOT NULL,
    note        TEXT NOT NULL
);
-- Care plans: problem = the name of the evaluation it belongs to.
CREATE TABLE care_plans (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    problem   TEXT NOT NULL,
    date      TEXT NOT NULL,
    staff     TEXT NOT NULL,
    need      TEXT NOT NULL,
    goals     TEXT NOT NULL,
    actions   TEXT NOT NULL,
    active    INTEGER NOT NULL
);
-- A service user's care-plan document (CarePlanAttachments): path as on the office server.
CREATE TABLE care_plan_files (
    client_id INTEGER PRIMARY KEY,
    path      TEXT NOT NULL,
    data      BLOB NOT NULL
);
