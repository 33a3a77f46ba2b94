-- Stand-in for the app's care server (which can't be had): risk and health assessments
-- (protocol §3.7; RiskAssessmentList, RiskAssessments, RiskAssessmentTab, RiskAssessmentComments).

-- kind 0 = risk assessment, 1 = health assessment. id is the eval ID the app sends back.
CREATE TABLE assessments (
    id   INTEGER PRIMARY KEY,
    name TEXT NOT NULL,
    kind INTEGER NOT NULL
);
-- The service users (template_1005 DOC_ID) an assessment applies to.
CREATE TABLE assessment_clients (
    assessment_id INTEGER NOT NULL REFERENCES assessments(id),
    client_id     INTEGER NOT NULL,
    PRIMARY KEY (assessment_id, client_id)
);
-- One tab each, in position order. lines: one item a line (LF), "Description,Label=Opt1 Green;Opt2 Red"
-- (RiskAssessmentTab.SplitText); comments 1 gives every line a comment box.
CREATE TABLE assessment_sections (
    id            INTEGER PRIMARY KEY,
    assessment_id INTEGER NOT NULL REFERENCES assessments(id),
    position      INTEGER NOT NULL,
    title         TEXT NOT NULL,
    lines         TEXT NOT NULL,
    comments      INTEGER NOT NULL DEFAULT 0
);
-- A saved assessment (AndroidRASave) and its ticked lines; date as sent (yyyy-MM-dd HH:mm:ss).
CREATE TABLE assessment_records (
    id            INTEGER PRIMARY KEY,
    client_id     INTEGER NOT NULL,
    assessment_id INTEGER NOT NULL,
    card_name     TEXT NOT NULL,
    staff         TEXT NOT NULL,
    date          TEXT NOT NULL,
    comment       TEXT NOT NULL DEFAULT ''
);
CREATE TABLE assessment_record_lines (
    record_id   INTEGER NOT NULL REFERENCES assessment_records(id),
    section_id  INTEGER NOT NULL,
    description TEXT NOT NULL,
    option      TEXT NOT NULL,
    comment     TEXT NOT NULL DEFAULT ''
);
-- The assessment wording for a service user (AndroidRAAssessments), one row a paragraph.
CREATE TABLE assessment_wording (
    id            INTEGER PRIMARY KEY,
    assessment_id INTEGER NOT NULL REFERENCES assessments(id),
    client_id     INTEGER NOT NULL,
    text          TEXT NOT NULL
);
