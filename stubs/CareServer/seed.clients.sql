-- Stand-in for the app's care server (which can't be had): sample notes and a photo for the
-- service users of seed.sql. The Room, Contact and Doctor lines of the general notes come from the
-- Edit Service User values below; medical lines that are exactly a heading (MEDICAL, DOCTOR, ...)
-- show as headings.
INSERT INTO client_notes (client_id, kind, line, text) VALUES
    (1, 'general', 2, 'Likes a cup of tea at 10 and reading the paper.'),
    (1, 'medical', 1, 'MEDICAL'),
    (1, 'medical', 2, 'Type 2 diabetes, diet controlled.'),
    (1, 'medical', 3, 'Allergic to penicillin.'),
    (1, 'medical', 4, 'DOCTOR'),
    (1, 'medical', 5, 'Dr Rao 01632 960456'),
    (2, 'medical', 1, 'MEDICAL'),
    (2, 'medical', 2, 'Hypertension. Uses a walking frame.');

INSERT INTO client_photos (client_id, file, image) VALUES
    (1, 'ann.png', X'89504E470D0A1A0A0000000D4948445200000002000000020802000000FDD49A730000001049444154789C6338511100440C100A002DAE0641489F70190000000049454E44AE426082');

-- Edit Service User: the sections' fields, and values for Ann Smith (1) and Bill Brown (2).
INSERT INTO client_fields (type, pos, name, control, choices, must, edit_only) VALUES
    ('clients', 0, 'Name', 'Text', '', 0, 0),
    ('clients', 1, 'Area', 'Combo', '', 1, 0),
    ('clients', 2, 'Room', 'Text', '', 0, 0),
    ('clients', 3, 'Date_of_Birth', 'Date', '', 0, 0),
    ('clients', 4, 'Gender', 'Combo', 'Female|Male', 0, 0),
    ('clients', 5, 'NHS_Number', 'Text', '', 0, 0),
    ('clientpicture', 0, 'Photo', 'Image', '', 0, 0),
    ('clientcontact1', 0, 'Name', 'Text', '', 0, 0),
    ('clientcontact1', 1, 'Relationship', 'Text', '', 0, 0),
    ('clientcontact1', 2, 'Phone', 'Text', '', 0, 0),
    ('clientcontact1', 3, 'Next_of_Kin', 'Checkbox', '', 0, 0),
    ('clientcontact2', 0, 'Name', 'Text', '', 0, 0),
    ('clientcontact2', 1, 'Relationship', 'Text', '', 0, 0),
    ('clientcontact2', 2, 'Phone', 'Text', '', 0, 0),
    ('clientcontact2', 3, 'Next_of_Kin', 'Checkbox', '', 0, 0),
    ('clientcontact3', 0, 'Name', 'Text', '', 0, 0),
    ('clientcontact3', 1, 'Relationship', 'Text', '', 0, 0),
    ('clientcontact3', 2, 'Phone', 'Text', '', 0, 0),
    ('clientcontact3', 3, 'Next_of_Kin', 'Checkbox', '', 0, 0),
    ('clientprevious', 0, 'Address', 'Notes', '', 0, 0),
    ('clientprevious', 1, 'Postcode', 'Text', '', 0, 0),
    ('clientleaving', 0, 'Left', 'CheckDate', '', 0, 0),
    ('clientleaving', 1, 'Reason', 'Combo', 'Moved|Hospital|Deceased', 0, 0),
    ('clientleaving', 2, 'New_Address', 'Notes', '', 0, 0),
    ('clientprofessionals', 0, 'GP', 'Text', '', 0, 0),
    ('clientprofessionals', 1, 'GP_Phone', 'Text', '', 0, 0),
    ('clientprofessionals', 2, 'Social_Worker', 'Text', '', 0, 0),
    ('clientprofessionals', 3, 'Last_Review', 'DateTime', '', 0, 0),
    ('clientotheraddresses', 0, 'Kind', 'Combo', 'Family|Holiday|Day Centre', 0, 0),
    ('clientotheraddresses', 1, 'Address', 'Text', '', 0, 0),
    ('clientotheraddresses', 2, 'Notes', 'Notes', '', 0, 1),
    ('clientexternalservices', 0, 'Service', 'Text', '', 0, 0),
    ('clientexternalservices', 1, 'Phone', 'Text', '', 0, 0),
    ('clientexternalservices', 2, 'Since', 'Date', '', 0, 0);

INSERT INTO client_values (type, record, pos, value) VALUES
    ('clients', 1, 2, '4'),
    ('clients', 1, 3, '1938-03-14'),
    ('clients', 1, 4, 'Female'),
    ('clients', 1, 5, '485 777 3456'),
    ('clients', 2, 2, '12'),
    ('clientcontact1', 1, 0, 'Jane Smith'),
    ('clientcontact1', 1, 1, 'Daughter'),
    ('clientcontact1', 1, 2, '01632 960123'),
    ('clientcontact1', 1, 3, '1'),
    ('clientprevious', 1, 0, '7 Mill Lane, Ashford'),
    ('clientprevious', 1, 1, 'AS1 2BC'),
    ('clientprofessionals', 1, 0, 'Dr Rao'),
    ('clientprofessionals', 1, 1, '01632 960456'),
    ('clientprofessionals', 2, 3, '2026-11-20 14:30:00'),
    ('clientotheraddresses', 1, 0, 'Family'),
    ('clientotheraddresses', 1, 1, '22 High Street, Ashford'),
    ('clientotheraddresses', 1, 2, 'Jane''s home, visits on Sundays'),
    ('clientexternalservices', 2, 0, 'Chiropody'),
    ('clientexternalservices', 2, 1, '01632 960999'),
    ('clientexternalservices', 2, 2, '2024-01-15');

INSERT INTO client_rows (id, type, client_id) VALUES
    (1, 'clientotheraddresses', 1),
    (2, 'clientexternalservices', 1);
