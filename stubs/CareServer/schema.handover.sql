-- Stand-in for the app's care server (which can't be had): handover and alarm lists
-- (AndroidAlarmsWithArea, AndroidHandoverWithArea, AndroidFallsWithArea, AndroidCareAlarmsWithArea,
-- AndroidTaskAlarmsWithArea). client_id = template_1005 DOC_ID, staff_id = template_1006 DOC_ID,
-- times ISO.
CREATE TABLE care_alarms (
    id          INTEGER PRIMARY KEY,
    client_id   INTEGER NOT NULL,
    staff_id    INTEGER NOT NULL,
    description TEXT NOT NULL,
    status      TEXT NOT NULL,
    action      TEXT NOT NULL DEFAULT '',
    dt_from     TEXT NOT NULL,
    dt_to       TEXT NOT NULL DEFAULT ''
);
CREATE TABLE task_alarms (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    action    TEXT NOT NULL,
    due       TEXT NOT NULL
);
-- Evaluations recorded for the next shift.
CREATE TABLE handover (
    id         INTEGER PRIMARY KEY,
    client_id  INTEGER NOT NULL,
    staff_id   INTEGER NOT NULL,
    logged     TEXT NOT NULL,
    evaluation TEXT NOT NULL,
    note       TEXT NOT NULL
);
CREATE TABLE falls (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    staff_id  INTEGER NOT NULL,
    occurred  TEXT NOT NULL,
    note      TEXT NOT NULL
);
