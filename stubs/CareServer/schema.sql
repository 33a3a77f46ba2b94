-- Stand-in for the app's care server and registration service (which can't be had): the database
-- schema. Sections: the server's own plain tables first, then the template_NNNN tables that the
-- app's own SQL names (GetSQLData runs it as given), with the exact column names it uses.
-- Add new tables in a section of their own here, or in a schema.<topic>.sql file beside this one.

-------------------------------------------------------------------------------
-- Server: settings (GetVersion)
-------------------------------------------------------------------------------
CREATE TABLE settings (
    name  TEXT PRIMARY KEY,
    value TEXT NOT NULL
);

-------------------------------------------------------------------------------
-- Server: users and their permission sets (W8NFCUsersByName)
-------------------------------------------------------------------------------
-- password: what the app's check compares (login.xaml.cs checkPassword): the decimal sum of
-- charCode(i) * (i + 1) over the password, or for passwords longer than 8 characters the hex of E(password).
-- id is the login ID (sent back in nProject); did is the user's template_1006 DOC_ID.
CREATE TABLE users (
    id       INTEGER PRIMARY KEY,
    name     TEXT NOT NULL UNIQUE COLLATE NOCASE,
    password TEXT NOT NULL,
    did      INTEGER NOT NULL
);
CREATE TABLE sets (
    id   INTEGER PRIMARY KEY,
    name TEXT NOT NULL
);
CREATE TABLE user_sets (
    user_id INTEGER NOT NULL REFERENCES users(id),
    set_id  INTEGER NOT NULL REFERENCES sets(id),
    PRIMARY KEY (user_id, set_id)
);
-- area = a template_1004 AREASDESCRIPTION; enabled 1 makes it one of the user's areas.
CREATE TABLE set_areas (
    set_id  INTEGER NOT NULL REFERENCES sets(id),
    area    TEXT NOT NULL,
    enabled INTEGER NOT NULL,
    PRIMARY KEY (set_id, area)
);
-- PDA rights the app reads: Clients, Messages, Alarms, Evaluations, Life Story, Body Map,
-- Risk Assessments, Health Assessments, Care Plans, Readings, Staff Details, DCM, Rota, Optimised;
-- value 0 hidden/off, 1 read-only, 2 full.
CREATE TABLE set_rights (
    set_id INTEGER NOT NULL REFERENCES sets(id),
    name   TEXT NOT NULL,
    value  INTEGER NOT NULL,
    PRIMARY KEY (set_id, name)
);
CREATE TABLE set_jobfunctions (
    set_id INTEGER NOT NULL REFERENCES sets(id),
    id     INTEGER NOT NULL,
    name   TEXT NOT NULL,
    value  INTEGER NOT NULL,
    PRIMARY KEY (set_id, id)
);

-------------------------------------------------------------------------------
-- Registration service: tablet settings per customer ID (GetTabletSetupEx)
-------------------------------------------------------------------------------
-- Every column after customer_id is one reply column, in this order ([n] = reply column n,
-- as import.xaml.cs reads it). unusedN columns are not read by the app.
CREATE TABLE tablet_setup (
    customer_id TEXT PRIMARY KEY COLLATE NOCASE,
    server      TEXT NOT NULL DEFAULT '',  -- [0] app server host[:port]
    project     TEXT NOT NULL DEFAULT '',  -- [1] project number
    timeout     TEXT NOT NULL DEFAULT '',  -- [2] idle time-out, seconds
    unused3     TEXT NOT NULL DEFAULT '',
    company     TEXT NOT NULL DEFAULT '',  -- [4] company name
    bar_colour  TEXT NOT NULL DEFAULT '',  -- [5] #RRGGBB
    logo        TEXT NOT NULL DEFAULT '',  -- [6] base64 image or ''
    unused7     TEXT NOT NULL DEFAULT '',
    unused8     TEXT NOT NULL DEFAULT '',
    unused9     TEXT NOT NULL DEFAULT '',
    pin         TEXT NOT NULL DEFAULT '',  -- [10] settings PIN
    unused11    TEXT NOT NULL DEFAULT '',
    in_colour   TEXT NOT NULL DEFAULT '',  -- [12]
    out_colour  TEXT NOT NULL DEFAULT '',  -- [13]
    front_image TEXT NOT NULL DEFAULT '',  -- [14] base64 image, or 3 characters or fewer for none
    front_text  TEXT NOT NULL DEFAULT '',  -- [15] shown on the front page when longer than 3 characters
    unused16    TEXT NOT NULL DEFAULT '',
    unused17    TEXT NOT NULL DEFAULT '',
    unused18    TEXT NOT NULL DEFAULT '',
    unused19    TEXT NOT NULL DEFAULT '',
    unused20    TEXT NOT NULL DEFAULT '',
    unused21    TEXT NOT NULL DEFAULT '',
    text_colour TEXT NOT NULL DEFAULT '',  -- [22] #RRGGBB
    incidents   TEXT NOT NULL DEFAULT '',  -- [23] '1' switches incidents on
    unused24    TEXT NOT NULL DEFAULT '',
    unused25    TEXT NOT NULL DEFAULT '',
    unused26    TEXT NOT NULL DEFAULT '',
    unused27    TEXT NOT NULL DEFAULT '',
    unused28    TEXT NOT NULL DEFAULT '',
    unused29    TEXT NOT NULL DEFAULT '',
    unused30    TEXT NOT NULL DEFAULT '',
    unused31    TEXT NOT NULL DEFAULT '',
    unused32    TEXT NOT NULL DEFAULT '',
    unused33    TEXT NOT NULL DEFAULT '',
    unused34    TEXT NOT NULL DEFAULT '',
    unused35    TEXT NOT NULL DEFAULT '',
    product     TEXT NOT NULL DEFAULT ''   -- [36] 'Care Log' enables adding and editing service users
);

-------------------------------------------------------------------------------
-- App tables: areas, service users, staff
-------------------------------------------------------------------------------
CREATE TABLE template_1004 (
    DOC_ID           INTEGER PRIMARY KEY,
    AREASDESCRIPTION TEXT NOT NULL
);
-- CAREROOMSSENSOR = the client's area (a template_1004 AREASDESCRIPTION).
CREATE TABLE template_1005 (
    DOC_ID                  INTEGER PRIMARY KEY,
    CAREROOMSName           TEXT NOT NULL,
    CAREROOMSSENSOR         TEXT NOT NULL DEFAULT '',
    CAREROOMSFormerResident INTEGER NOT NULL DEFAULT 0
);
-- CARERSPOVA = e-mail address.
CREATE TABLE template_1006 (
    DOC_ID               INTEGER PRIMARY KEY,
    CARERSSurname        TEXT NOT NULL,
    CARERSFirstName      TEXT NOT NULL,
    CARERSPOVA           TEXT NOT NULL DEFAULT '',
    CARERSFormerResident INTEGER NOT NULL DEFAULT 0
);

-------------------------------------------------------------------------------
-- App tables: lookups (each DOC_ID plus one description)
-------------------------------------------------------------------------------
CREATE TABLE template_20021 (DOC_ID INTEGER PRIMARY KEY, LocationDescription TEXT NOT NULL);
CREATE TABLE template_20036 (DOC_ID INTEGER PRIMARY KEY, EmotionalProblemsDescription TEXT NOT NULL);      -- incident types
CREATE TABLE template_60097 (DOC_ID INTEGER PRIMARY KEY, IncidentDurationDescription TEXT NOT NULL);
CREATE TABLE template_60099 (DOC_ID INTEGER PRIMARY KEY, AutismSpecificFactorDescription TEXT NOT NULL);
CREATE TABLE template_60100 (DOC_ID INTEGER PRIMARY KEY, TriggerAntecedentDescription TEXT NOT NULL);
CREATE TABLE template_60101 (DOC_ID INTEGER PRIMARY KEY, DeescalationTechniquesDescription TEXT NOT NULL);
CREATE TABLE template_60102 (DOC_ID INTEGER PRIMARY KEY, InterventionTechniquesDescription TEXT NOT NULL);
CREATE TABLE template_60103 (DOC_ID INTEGER PRIMARY KEY, StatutoryNotificationsDescription TEXT NOT NULL);
CREATE TABLE template_60117 (DOC_ID INTEGER PRIMARY KEY, IncidentInformDescription TEXT NOT NULL);

-------------------------------------------------------------------------------
-- App tables: call types, e-mail rules
-------------------------------------------------------------------------------
CREATE TABLE template_60089 (DOC_ID INTEGER PRIMARY KEY, CallLogCodeDescription TEXT NOT NULL);
-- Type '' with Alarm 'Incident Sheet' enables incident e-mails; Type '2' = interested party for Area.
CREATE TABLE template_60029 (
    DOC_ID                  INTEGER PRIMARY KEY,
    AlarmsEmailSettingType  TEXT NOT NULL DEFAULT '',
    AlarmsEmailSettingAlarm TEXT NOT NULL DEFAULT '',
    AlarmsEmailSettingArea  TEXT NOT NULL DEFAULT '',
    AlarmsEmailSettingTo    TEXT NOT NULL DEFAULT ''
);

-------------------------------------------------------------------------------
-- App tables: incidents (AddIncidentEx writes them; the app reads them through GetSQLData)
-------------------------------------------------------------------------------
-- Dates as sent (yyyy-MM-dd HH:mm); flags '1'/'0'; staff as 'Surname, First'.
CREATE TABLE template_60090 (
    DOC_ID                                 INTEGER PRIMARY KEY,
    spIncidentRefId                        INTEGER,
    spIncidentClient                       TEXT,
    spIncidentLoggedTime                   TEXT,
    spIncidentEventsDescription            TEXT,
    spIncidentDate                         TEXT,
    spIncidentReportingStaff               TEXT,
    spIncidentLocation                     TEXT,
    spIncidentNameOfService                TEXT,
    spIncidentDuration                     TEXT,
    spIncidentMemberofPublic               TEXT,
    spIncidentNoofStaff                    TEXT,
    spIncidentDeviation                    TEXT DEFAULT '',
    spIncidentAgreedPracticeFollowed       TEXT DEFAULT '',
    spIncidentRestraintDuration            TEXT,
    spIncidentAntecedentDetails            TEXT,
    spIncidentDeescalationDetails          TEXT,
    spIncidentTriggerAgreedPractice        TEXT,
    spIncidentTriggerAgreedPracticeReasons TEXT,
    spIncidentInjuryCaused                 TEXT,
    spIncidentInjuryDueToStaff             TEXT,
    spIncidentAccidentBookCompleted        TEXT,
    spIncidentInjuryDetails                TEXT,
    spIncidentPhysicalIntervention         TEXT,
    spIncidentInterventionDetails          TEXT,
    spIncidentNonPBMProcedure              TEXT,
    spIncidentNonPBMProcedureJustification TEXT,
    spIncidentNonStandardContent           TEXT,
    spIncidentRestriction                  TEXT,
    spIncidentRestrictionJustification     TEXT,
    spIncidentRestrictionActionPoints      TEXT,
    spIncidentRestrictionFutureAvoidance   TEXT,
    spIncidentMedicationError              TEXT,
    spIncidentMedicationErrorDetails       TEXT,
    spIncidentMedicationPRN                TEXT,
    spIncidentMedicationPRNDetails         TEXT,
    spIncidentWitnessComments              TEXT DEFAULT '',
    spIncidentPersonInformed               TEXT,
    spIncidentIncidentOtherInjured         TEXT,
    spIncidentOnCallInformed               TEXT,
    spIncidentOnCallStaff                  TEXT,
    spIncidentOnCallAdditional             TEXT,
    spIncidentManagerInformed              TEXT,
    spIncidentManagerStaff                 TEXT,
    spIncidentManagerAdditional            TEXT,
    spIncidentOtherPeopleInformed          TEXT,
    spIncidentOtherPeopleAdditional        TEXT,
    spIncidentInterventionJustification    TEXT,
    spIncidentRestrictionDetails           TEXT,
    spIncidentSeclusion                    TEXT,
    spIncidentSeclusionJustification       TEXT,
    spIncidentSeclusionDetails             TEXT
);
-- Cross references: <P>RefId = the picked item, <P>NameId = the incident (60115: the signing).
CREATE TABLE template_60091 (DOC_ID INTEGER PRIMARY KEY, WitnessesRefId INTEGER, WitnessesNameId INTEGER);                           -- staff 1006
CREATE TABLE template_60093 (DOC_ID INTEGER PRIMARY KEY, IncidentTypeRefId INTEGER, IncidentTypeNameId INTEGER);                     -- 20036
CREATE TABLE template_60094 (DOC_ID INTEGER PRIMARY KEY, IncidentClientsInjuredRefId INTEGER, IncidentClientsInjuredNameId INTEGER); -- clients 1005
CREATE TABLE template_60095 (DOC_ID INTEGER PRIMARY KEY, IncidentStaffInjuredRefId INTEGER, IncidentStaffInjuredNameId INTEGER);     -- staff 1006
CREATE TABLE template_60104 (DOC_ID INTEGER PRIMARY KEY, AutismSpecificFactorXRefRefId INTEGER, AutismSpecificFactorXRefNameId INTEGER);         -- 60099
CREATE TABLE template_60105 (DOC_ID INTEGER PRIMARY KEY, TriggerAntecedentXRefRefId INTEGER, TriggerAntecedentXRefNameId INTEGER);               -- 60100
CREATE TABLE template_60106 (DOC_ID INTEGER PRIMARY KEY, DeescalationTechniquesXRefRefId INTEGER, DeescalationTechniquesXRefNameId INTEGER);     -- 60101
CREATE TABLE template_60107 (DOC_ID INTEGER PRIMARY KEY, InterventionTechniquesXRefRefId INTEGER, InterventionTechniquesXRefNameId INTEGER);     -- 60102
CREATE TABLE template_60118 (DOC_ID INTEGER PRIMARY KEY, IncidentInformXRefRefId INTEGER, IncidentInformXRefNameId INTEGER);                     -- 60117
CREATE TABLE template_60115 (DOC_ID INTEGER PRIMARY KEY, StatutoryNotificationsSigningXRefRefId INTEGER, StatutoryNotificationsSigningXRefNameId INTEGER); -- 60103
-- Follow-ups, witness comments, signing: RefId = the incident.
CREATE TABLE template_60109 (
    DOC_ID                      INTEGER PRIMARY KEY,
    IncidentFollowUpDate        TEXT,
    IncidentFollowUpEmployee    TEXT,
    IncidentFollowUpStaffGrade  TEXT,
    IncidentFollowUpAdviceGiven TEXT,
    IncidentFollowUpAction      TEXT,
    IncidentFollowUpRefId       INTEGER
);
CREATE TABLE template_60116 (
    DOC_ID                   INTEGER PRIMARY KEY,
    WitnessCommentsDate      TEXT,
    WitnessCommentsStaffName TEXT,
    WitnessCommentsComments  TEXT,
    WitnessCommentsRefId     INTEGER
);
CREATE TABLE template_60111 (
    DOC_ID                        INTEGER PRIMARY KEY,
    NotificationSigningDate       TEXT,
    NotificationSigningStaffName  TEXT,
    NotificationSigningStaffGrade TEXT,
    NotificationSigningRefId      INTEGER
);
-- E-mail queue, written only (delivery is outside the app).
CREATE TABLE template_60119 (
    DOC_ID                       INTEGER PRIMARY KEY,
    EmailQueueDate               TEXT,
    EmailQueueTo                 TEXT,
    EmailQueueSubject            TEXT,
    EmailQueueBody               TEXT,
    EmailQueueStatus             TEXT,
    EmailQueueAttachmentContents TEXT
);
