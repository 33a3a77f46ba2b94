-- Stand-in for the app's care server (which can't be had): sample risk and health assessments.
-- Ann Smith (1) has Falls & Mobility (with a saved assessment and its wording) and Moving and
-- Handling, and the health assessment Nutrition.

INSERT INTO assessments (id, name, kind) VALUES
    (1, 'Falls & Mobility', 0),
    (2, 'Moving and Handling', 0),
    (3, 'Nutrition', 1);

INSERT INTO assessment_clients (assessment_id, client_id) VALUES
    (1, 1), (1, 2), (1, 4),
    (2, 1), (2, 3),
    (3, 1), (3, 2);

INSERT INTO assessment_sections (id, assessment_id, position, title, lines, comments) VALUES
    (11, 1, 1, 'Mobility', 'Walking,Risk=Low Green;Medium Orange;High Red' || char(10) ||
        'Transfers,Risk=Low Green;Medium Orange;High Red' || char(10) || 'Walking aid,Aid=None;Stick;Frame', 0),
    (12, 1, 2, 'Environment', 'Lighting,Risk=Low Green;Medium Orange;High Red' || char(10) ||
        'Trip hazards,Risk=Low Green;Medium Orange;High Red' || char(10) || 'Bed rails fitted,Fitted=Yes', 1),
    (21, 2, 1, 'Hoist', 'Hoist needed,Need=Yes;No' || char(10) || 'Staff needed,Staff=One;Two', 0),
    (31, 3, 1, 'Diet', 'Appetite,Level=Good Green;Fair Orange;Poor Red' || char(10) || 'Weight,Change=Stable;Gaining;Losing', 1),
    (32, 3, 2, 'Fluids', 'Drinking,Ability=Independent;Prompting;Assisted', 0);

INSERT INTO assessment_records (id, client_id, assessment_id, card_name, staff, date, comment) VALUES
    (1, 1, 1, 'Falls & Mobility', 'sam', '2026-11-30 10:15:00', 'Reviewed after a fall in the lounge.');

INSERT INTO assessment_record_lines (record_id, section_id, description, option, comment) VALUES
    (1, 11, 'Walking', 'Medium', ''),
    (1, 11, 'Walking aid', 'Frame', ''),
    (1, 12, 'Trip hazards', 'High', 'Rug by the bed');

INSERT INTO assessment_wording (id, assessment_id, client_id, text) VALUES
    (1, 1, 1, 'Ann walks with a frame and has fallen twice this year.'),
    (2, 1, 1, 'Keep her room clear of trip hazards and her frame within reach.');
