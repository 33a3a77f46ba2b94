-- Stand-in for the app's care server (which can't be had): the call log (MultiInsertCallLog,
-- MultiCallLogWithAreaClientEmp, AndroidCallLogWithArea) and the staff of each area
-- (AndroidStaffDataInArea).

-- area = a template_1004 AREASDESCRIPTION; staff_id = template_1006 DOC_ID.
CREATE TABLE staff_areas (
    staff_id INTEGER NOT NULL,
    area     TEXT NOT NULL,
    PRIMARY KEY (staff_id, area)
);
-- client/staff: names as the app sent them; occurred, logged: ISO; actioned 0/1; user: login name;
-- type: a template_60089 CallLogCodeDescription.
CREATE TABLE call_log (
    id        INTEGER PRIMARY KEY,
    client_id INTEGER NOT NULL,
    client    TEXT NOT NULL,
    staff_id  INTEGER NOT NULL,
    staff     TEXT NOT NULL,
    occurred  TEXT NOT NULL,
    logged    TEXT NOT NULL,
    note      TEXT NOT NULL DEFAULT '',
    actioned  INTEGER NOT NULL DEFAULT 0,
    user      TEXT NOT NULL,
    type      TEXT NOT NULL
);
