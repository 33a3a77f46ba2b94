-- Stand-in for the app's care server (which can't be had): the staff of each area and sample
-- call-log entries (call types: template_60089 in seed.sql).
INSERT INTO staff_areas (staff_id, area) VALUES
    (1, 'Beech Wing'), (1, 'Oak Wing'), (1, 'Willow Wing'),
    (2, 'Beech Wing'), (2, 'Oak Wing'),
    (3, 'Oak Wing'), (3, 'Willow Wing'),
    (4, 'Willow Wing'),
    (5, 'Beech Wing');

INSERT INTO call_log (id, client_id, client, staff_id, staff, occurred, logged, note, actioned, user, type) VALUES
    (1, 1, 'Ann Smith', 1, 'Jones, Carol', '2026-12-12 10:30:00', '2026-12-12 10:45:00', 'Daughter asked about visiting times', 1, 'carol', 'Phone call'),
    (2, 2, 'Bill Brown', 2, 'Patel, Sam', '2026-12-13 14:00:00', '2026-12-13 14:20:00', 'Dr Shah reviewed medication', 0, 'sam', 'GP visit'),
    (3, 3, 'Cathy Green', 3, 'Evans, Mary', '2026-12-10 16:00:00', '2026-12-10 16:05:00', 'Son visited', 1, 'carol', 'Visitor');
