-- Stand-in for the app's care server (which can't be had): sample care tasks (due today and
-- tomorrow, counted from the day the database is created), readings, medications, life story and
-- accident kinds for Ann Smith (1) and Bill Brown (2).
INSERT INTO care_tasks (id, client_id, text) VALUES
    (1, 1, 'Check pressure areas'),
    (2, 1, 'Change bed linen'),
    (3, 1, 'Weigh Ann'),
    (4, 2, 'Walk to the garden');
INSERT INTO task_checks (id, task_id, due) VALUES
    (1, 1, datetime(date('now', 'localtime'), '+9 hours')),
    (2, 2, datetime(date('now', 'localtime'), '+14 hours')),
    (3, 3, datetime(date('now', 'localtime'), '+1 day', '+8 hours')),
    (4, 4, datetime(date('now', 'localtime'), '+11 hours'));

INSERT INTO readings (client_id, kind, value, dt, user) VALUES
    (1, 'pulse', '72', '2024-05-01 08:00:00', 'sam'),
    (1, 'bp', '130/85', '2024-05-01 08:00:00', 'sam'),
    (1, 'sugar', '6.1', '2024-05-01 08:00:00', 'sam'),
    (1, 'temperature', '36.8', '2024-05-01 08:00:00', 'sam'),
    (1, 'weight', '61.5', '2024-04-28 08:00:00', 'sam');

INSERT INTO medications (client_id, name, dose, times, notes) VALUES
    (1, 'Metformin 500mg', '1 tablet', 'breakfast and evening meal', 'with food'),
    (1, 'Paracetamol 500mg', '2 tablets', 'as required, up to 4 times a day', 'PRN, 4 hours apart'),
    (2, 'Amlodipine 5mg', '1 tablet', 'morning', 'check blood pressure weekly');

INSERT INTO life_topics (id, text) VALUES
    (1, 'Early Life'),
    (2, 'Working Life');
INSERT INTO life_questions (key, topic_id, section, pos, kind, question) VALUES
    ('EL1', 1, 'Childhood', 1, 0, 'Where were you born?'),
    ('EL2', 1, 'Childhood', 2, 0, 'Brothers and sisters'),
    ('EL3', 1, 'Childhood', 3, 1000, 'A photo from then'),
    ('EL4', 1, 'School', 4, 0, 'Favourite subject'),
    ('WL1', 2, 'Jobs', 1, 0, 'First job'),
    ('WL2', 2, 'Jobs', 2, 0, 'Proudest moment at work');
INSERT INTO life_answers (client_id, key, text, user, time) VALUES
    (1, 'EL1', 'Whitby', 'sam', '2024-04-20 15:00:00'),
    (1, 'EL3', 'iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGM4UREARAwQCgAtrgZBSJ9wGQAAAABJRU5ErkJggg==', 'sam', '2024-04-20 15:05:00');

INSERT INTO accident_types (id, description) VALUES
    (1, 'Fall'),
    (2, 'Scald'),
    (3, 'Skin tear'),
    (4, 'Trip');
