-- Stand-in for the app's care server and registration service (which can't be had): sample data,
-- a small care home, "Maple House Care". Logins: carol / carol123 (all rights, all areas),
-- sam / sam123 (fewer rights). Import Settings customer ID: CARE01.
-- Add more sample data in a section of its own here, or in a seed.<topic>.sql file beside this one.

-------------------------------------------------------------------------------
-- Server settings: 1029 is above every version the app compares with (highest: > 1028 in
-- raattachments.xaml.cs), so every feature is on. The customer name is none of the names the app
-- treats specially.
-------------------------------------------------------------------------------
INSERT INTO settings (name, value) VALUES
    ('ServiceVersion', '1029'),
    ('Customer', 'Maple House Care');

-------------------------------------------------------------------------------
-- Areas, service users, staff
-------------------------------------------------------------------------------
INSERT INTO template_1004 (DOC_ID, AREASDESCRIPTION) VALUES
    (1, 'Beech Wing'),
    (2, 'Oak Wing'),
    (3, 'Willow Wing');

INSERT INTO template_1005 (DOC_ID, CAREROOMSName, CAREROOMSSENSOR, CAREROOMSFormerResident) VALUES
    (1, 'Ann Smith', 'Beech Wing', 0),
    (2, 'Bill Brown', 'Oak Wing', 0),
    (3, 'Cathy Green', 'Willow Wing', 0),
    (4, 'David Jones', 'Beech Wing', 0),
    (5, 'Edna White', 'Oak Wing', 1);

INSERT INTO template_1006 (DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA, CARERSFormerResident) VALUES
    (1, 'Jones', 'Carol', 'carol.jones@maplehouse.example', 0),
    (2, 'Patel', 'Sam', 'sam.patel@maplehouse.example', 0),
    (3, 'Evans', 'Mary', 'mary.evans@maplehouse.example', 0),
    (4, 'Hughes', 'Tom', 'tom.hughes@maplehouse.example', 0),
    (5, 'Baker', 'Peter', 'peter.baker@maplehouse.example', 1);

-------------------------------------------------------------------------------
-- Users and permission sets. password = sum of charCode(i) * (i + 1):
-- carol123 -> 2671, sam123 -> 1388; longer than 8 characters, the hex of E(password):
-- tomhughes2026.
-------------------------------------------------------------------------------
INSERT INTO users (id, name, password, did) VALUES
    (1, 'carol', '2671', 1),
    (2, 'sam', '1388', 2),
    (3, 'tom', 'D45D963724BF15124531F69C864CF34158095E3AD5683A230100168365D6DB42', 4);

INSERT INTO sets (id, name) VALUES
    (1, 'Managers'),
    (2, 'Carers');

INSERT INTO user_sets (user_id, set_id) VALUES
    (1, 1),
    (2, 2),
    (3, 2);

INSERT INTO set_areas (set_id, area, enabled) VALUES
    (1, 'Beech Wing', 1),
    (1, 'Oak Wing', 1),
    (1, 'Willow Wing', 1),
    (2, 'Beech Wing', 1),
    (2, 'Oak Wing', 1),
    (2, 'Willow Wing', 0);

INSERT INTO set_jobfunctions (set_id, id, name, value) VALUES
    (1, 1, 'Manager', 1),
    (2, 2, 'Carer', 1);

-- Carers: no Messages (hides Messages and Call Log), no Alarms, read-only Service Users (no add/edit),
-- read-only Life Story and Body Map, no Health Assessments.
INSERT INTO set_rights (set_id, name, value) VALUES
    (1, 'Clients', 2), (1, 'Messages', 2), (1, 'Alarms', 2), (1, 'Evaluations', 2),
    (1, 'Care Plans', 2), (1, 'Life Story', 2), (1, 'Body Map', 2), (1, 'Risk Assessments', 2),
    (1, 'Health Assessments', 2), (1, 'Readings', 2), (1, 'Staff Details', 2), (1, 'DCM', 2),
    (1, 'Rota', 2), (1, 'Optimised', 2),
    (2, 'Clients', 1), (2, 'Messages', 0), (2, 'Alarms', 0), (2, 'Evaluations', 2),
    (2, 'Care Plans', 1), (2, 'Life Story', 1), (2, 'Body Map', 1), (2, 'Risk Assessments', 2),
    (2, 'Health Assessments', 0), (2, 'Readings', 2), (2, 'Staff Details', 0), (2, 'DCM', 0),
    (2, 'Rota', 1), (2, 'Optimised', 0);

-------------------------------------------------------------------------------
-- Registration service: customer CARE01 points the app at this server on 127.0.0.1:5000
-------------------------------------------------------------------------------
INSERT INTO tablet_setup (customer_id, server, project, timeout, company, bar_colour, logo, pin,
                          in_colour, out_colour, front_image, front_text, text_colour, incidents, product) VALUES
    ('CARE01', '127.0.0.1:5000', '1', '600', 'Maple House Care', '#2E7D32', '', '0000',
     '#C8E6C9', '#FFCDD2', '', 'Welcome to Maple House Care', '#FFFFFF', '1', 'Care Log');

-------------------------------------------------------------------------------
-- Lookups
-------------------------------------------------------------------------------
INSERT INTO template_20021 (DOC_ID, LocationDescription) VALUES
    (1, 'Bedroom'), (2, 'Dining Room'), (3, 'Garden'), (4, 'Lounge');
INSERT INTO template_20036 (DOC_ID, EmotionalProblemsDescription) VALUES
    (1, 'Absconding'), (2, 'Physical aggression'), (3, 'Self-harm'), (4, 'Verbal aggression');
INSERT INTO template_60097 (DOC_ID, IncidentDurationDescription) VALUES
    (1, '5 to 15 minutes'), (2, 'Over 15 minutes'), (3, 'Under 5 minutes');
INSERT INTO template_60099 (DOC_ID, AutismSpecificFactorDescription) VALUES
    (1, 'Change of routine'), (2, 'Communication difficulty'), (3, 'Sensory overload');
INSERT INTO template_60100 (DOC_ID, TriggerAntecedentDescription) VALUES
    (1, 'Denied request'), (2, 'Noise'), (3, 'Unfamiliar staff');
INSERT INTO template_60101 (DOC_ID, DeescalationTechniquesDescription) VALUES
    (1, 'Calm talking'), (2, 'Distraction'), (3, 'Offering choices');
INSERT INTO template_60102 (DOC_ID, InterventionTechniquesDescription) VALUES
    (1, 'Guided escort'), (2, 'Seated support'), (3, 'Two-person escort');
INSERT INTO template_60103 (DOC_ID, StatutoryNotificationsDescription) VALUES
    (1, 'CQC'), (2, 'Local authority safeguarding'), (3, 'Police');
INSERT INTO template_60117 (DOC_ID, IncidentInformDescription) VALUES
    (1, 'Family'), (2, 'GP'), (3, 'Social worker');

-------------------------------------------------------------------------------
-- Call types, e-mail rules
-------------------------------------------------------------------------------
INSERT INTO template_60089 (DOC_ID, CallLogCodeDescription) VALUES
    (1, 'Complaint'), (2, 'GP visit'), (3, 'Phone call'), (4, 'Visitor');

-- Incident e-mails on: involved staff, on-call and manager get the incident sheet.
INSERT INTO template_60029 (DOC_ID, AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) VALUES
    (1, '', 'Incident Sheet', '', '');
