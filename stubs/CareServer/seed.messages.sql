-- Stand-in for the app's care server (which can't be had): sample messages and managers.
-- Staff (template_1006): 1 Jones, Carol (login carol), 2 Patel, Sam (login sam), 3 Evans, Mary,
-- 4 Hughes, Tom. Senders as the app sends them: the login name where there is one.
INSERT INTO messages (id, logged, sender_id, sender, recipient_id, recipient, type, description, notes, actioned) VALUES
    (1, '2026-12-10 09:15:00', 2, 'sam', 1, 'Jones, Carol', 'General Message', 'Message from sam', 'Ann Smith has run out of night cream', 0),
    (2, '2026-12-11 14:30:00', 3, 'Evans, Mary', 1, 'Jones, Carol', 'General Message', 'Message from Evans, Mary', 'Please check the Christmas rota', 1),
    (3, '2026-12-12 08:00:00', 1, 'carol', 4, 'Hughes, Tom', 'General Message', 'Message from carol', 'Can you cover the late shift on Friday?', 0),
    (4, '2026-12-13 10:00:00', 1, 'carol', 3, 'Evans, Mary', 'Holiday Request', 'Holiday 21/12/2026 to 24/12/2026', 'Christmas leave', 2),
    (5, '2026-12-13 16:45:00', 2, 'sam', 1, 'Jones, Carol', 'Holiday Request', 'Holiday 04/01/2027 to 08/01/2027', 'Family visit', 0),
    (6, '2026-12-13 17:00:00', 2, 'sam', 3, 'Evans, Mary', 'General Message', 'Message from sam', 'Bill Brown''s GP called back', 0);

-- Who gets each employee's holiday requests.
INSERT INTO managers (staff_id, manager_id) VALUES
    (1, 3), (1, 4),
    (2, 1), (2, 3),
    (3, 4),
    (4, 3);
