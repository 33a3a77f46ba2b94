-- Stand-in for the app's care server (which can't be had): sample note forms, a saved note, care
-- plans and a care-plan file for Ann Smith (1) and Bill Brown (2).
INSERT INTO evaluations (id, name, pick_time, comment, clear_choices, clear_text) VALUES
    (1, 'Daily Notes', 1, 1, 0, 0),
    (2, 'Washing & Dressing', 1, 0, 0, 0);

INSERT INTO evaluation_items (id, eval_id, pos, description, dropdown) VALUES
    (1, 1, 1, 'Mood', 1),
    (2, 1, 2, 'Appetite', 1),
    (3, 1, 3, 'Activities', 0),
    (4, 2, 1, 'Wash', 1),
    (5, 2, 2, 'Skin', 1);

INSERT INTO evaluation_options (item_id, pos, description, alarm, relevant) VALUES
    (1, 1, 'Happy', 0, 0), (1, 2, 'Settled', 0, 0), (1, 3, 'Low', 1, 1),
    (2, 1, 'Ate all', 0, 0), (2, 2, 'Ate most', 0, 0), (2, 3, 'Ate half', 0, 0), (2, 4, 'Ate little', 0, 1),
    (2, 5, 'Refused', 1, 1),
    (4, 1, 'Bath', 0, 0), (4, 2, 'Shower', 0, 0), (4, 3, 'Strip wash', 0, 0),
    (5, 1, 'Intact', 0, 0), (5, 2, 'Red area', 1, 1);

INSERT INTO evaluation_records (id, client_id, eval_id, eval_name, staff, phonetime, actualtime, plan_id, comment) VALUES
    (1, 1, 1, 'Daily Notes', 'sam', '2024-05-01 09:00:00', '2024-05-01 09:02:10', 1, 'Quiet morning.');
INSERT INTO evaluation_answers (record_id, item_id, description, selection, note) VALUES
    (1, 1, 'Mood', 'Settled', ''),
    (1, 2, 'Appetite', 'Ate most', ''),
    (1, 3, 'Activities', 'Read the paper', '');

INSERT INTO care_plans (id, client_id, problem, date, staff, need, goals, actions, active) VALUES
    (1, 1, 'Daily Notes', '2024-04-01 10:00:00', 'carol', 'Low mood in the mornings', 'Settled and eating well', 'Offer tea and the paper at 10', 1),
    (2, 1, 'Washing & Dressing', '2024-04-01 10:30:00', 'carol', 'Needs help to bathe', 'Bath twice a week', 'Two staff for the bath; check skin', 1),
    (3, 2, 'Daily Notes', '2024-04-03 11:00:00', 'carol', 'Settling in', 'Join in activities', 'Invite to the lounge after lunch', 0);

INSERT INTO care_plan_files (client_id, path, data) VALUES
    (1, 'C:\CarePlans\ann-smith-care-plan.txt', X'4341524520504C414E202D20416E6E20536D6974680D0A4D6F62696C6974793A2077616C6B732077697468206120737469636B3B2074776F20737461666620666F722074686520626174682E0D0A446965743A2064696162657469632C206E6F2061646465642073756761722E0D0A');

-- Project 2 (Settings, Project) is customer AlviRen, for whom the app shows the care-plan
-- Attachments button.
INSERT INTO settings (name, value) VALUES ('Customer 2', 'AlviRen');
