-- Stand-in for the app's care server (which can't be had): the 40 body-map areas (position = the
-- app's placement index, protocol §5.6: the front figure on the left, the back on the right) and a
-- few notes. Ann Smith (1) has two notes on her right forearm (one with a comment) and one on her
-- lower back; Bill Brown (2) has one on his right forearm.

INSERT INTO bodymap_areas (id, position, name) VALUES
    (1, 0, 'Head (front)'), (2, 22, 'Neck (front)'), (3, 2, 'Chest'), (4, 5, 'Abdomen'),
    (5, 23, 'Right upper arm (front)'), (6, 1, 'Right forearm (front)'), (7, 24, 'Right wrist (front)'), (8, 4, 'Right hand (front)'),
    (9, 25, 'Left upper arm (front)'), (10, 3, 'Left forearm (front)'), (11, 26, 'Left wrist (front)'), (12, 6, 'Left hand (front)'),
    (13, 27, 'Right thigh (front)'), (14, 7, 'Right shin'), (15, 28, 'Right ankle (front)'), (16, 9, 'Right foot'),
    (17, 29, 'Left thigh (front)'), (18, 8, 'Left shin'), (19, 30, 'Left ankle (front)'), (20, 10, 'Left foot'),
    (21, 11, 'Head (back)'), (22, 31, 'Neck (back)'), (23, 13, 'Upper back'), (24, 16, 'Lower back'),
    (25, 34, 'Left upper arm (back)'), (26, 14, 'Left forearm (back)'), (27, 35, 'Left wrist (back)'), (28, 17, 'Left hand (back)'),
    (29, 32, 'Right upper arm (back)'), (30, 12, 'Right forearm (back)'), (31, 33, 'Right wrist (back)'), (32, 15, 'Right hand (back)'),
    (33, 38, 'Left thigh (back)'), (34, 19, 'Left calf'), (35, 39, 'Left ankle (back)'), (36, 21, 'Left heel'),
    (37, 36, 'Right thigh (back)'), (38, 18, 'Right calf'), (39, 37, 'Right ankle (back)'), (40, 20, 'Right heel');

INSERT INTO bodymap_notes (id, client_id, area_id, seq, text, user, time) VALUES
    (1, 1, 6, 1, 'Bruise 3 cm, yellowing', 'carol', '2026-11-28 09:10:00'),
    (2, 1, 6, 2, 'Skin tear near the elbow', 'sam', '2026-12-02 14:30:00'),
    (3, 1, 24, 1, 'Red mark over the sacrum', 'carol', '2026-12-05 08:45:00'),
    (4, 2, 6, 1, 'Old scar', 'carol', '2026-10-01 11:00:00');

INSERT INTO bodymap_comments (id, note_id, text, user, time) VALUES
    (1, 1, 'Bruise fading', 'sam', '2026-12-01 09:30:00'),
    (2, 4, 'No change', 'carol', '2026-11-01 10:00:00');
