-- Stand-in for the app's care server (which can't be had): sample notes and a photo for the
-- service users of seed.sql. General lines holding "Room :", "Contact 1 :" or "Doctor :" show bold;
-- medical lines that are exactly a heading (MEDICAL, DOCTOR, ...) show as headings.
INSERT INTO client_notes (client_id, kind, line, text) VALUES
    (1, 'general', 1, 'Room : 4, Beech Wing'),
    (1, 'general', 2, 'Likes a cup of tea at 10 and reading the paper.'),
    (1, 'general', 3, 'Contact 1 : Jane Smith (daughter) 01632 960123'),
    (1, 'general', 4, 'Doctor : Dr Rao, Elm Street Surgery'),
    (1, 'medical', 1, 'MEDICAL'),
    (1, 'medical', 2, 'Type 2 diabetes, diet controlled.'),
    (1, 'medical', 3, 'Allergic to penicillin.'),
    (1, 'medical', 4, 'DOCTOR'),
    (1, 'medical', 5, 'Dr Rao 01632 960456'),
    (2, 'general', 1, 'Room : 12, Oak Wing'),
    (2, 'general', 2, 'Contact 1 : Mary Brown (wife) 01632 960789'),
    (2, 'medical', 1, 'MEDICAL'),
    (2, 'medical', 2, 'Hypertension. Uses a walking frame.');

INSERT INTO client_photos (client_id, file, image) VALUES
    (1, 'ann.png', X'89504E470D0A1A0A0000000D4948445200000002000000020802000000FDD49A730000001049444154789C6338511100440C100A002DAE0641489F70190000000049454E44AE426082');
