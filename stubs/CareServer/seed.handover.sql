-- Stand-in for the app's care server (which can't be had): sample alarms, task alarms, handover
-- evaluations and falls. Clients (template_1005): 1 Ann Smith and 4 David Jones (Beech Wing),
-- 2 Bill Brown (Oak Wing), 3 Cathy Green (Willow Wing).
INSERT INTO care_alarms (id, client_id, staff_id, description, status, action, dt_from, dt_to) VALUES
    (1, 1, 2, 'Missed medication', 'Open', '', '2026-12-14 08:00:00', ''),
    (2, 2, 1, 'Fluid intake low', 'Actioned', 'Drinks offered hourly', '2026-12-13 15:00:00', '2026-12-13 18:00:00'),
    (3, 3, 3, 'Care task overdue', 'Open', '', '2026-12-14 07:30:00', '');

INSERT INTO task_alarms (id, client_id, action, due) VALUES
    (1, 1, 'Weekly weigh-in', '2026-12-14 09:00:00'),
    (2, 4, 'Change dressing', '2026-12-14 11:00:00'),
    (3, 3, 'Hearing aid battery', '2026-12-14 10:00:00');

INSERT INTO handover (id, client_id, staff_id, logged, evaluation, note) VALUES
    (1, 1, 1, '2026-12-14 07:00:00', 'Night check', 'Slept well, no concerns'),
    (2, 2, 2, '2026-12-14 07:15:00', 'Mood', 'Unsettled after breakfast'),
    (3, 3, 3, '2026-12-13 21:00:00', 'Night check', 'Refused evening snack');

INSERT INTO falls (id, client_id, staff_id, occurred, note) VALUES
    (1, 4, 2, '2026-12-12 19:20:00', 'Found on bedroom floor, no injury'),
    (2, 3, 3, '2026-12-11 10:05:00', 'Slipped in garden, graze to left knee');
