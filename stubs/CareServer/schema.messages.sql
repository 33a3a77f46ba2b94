-- Stand-in for the app's care server (which can't be had): messages between staff
-- (WindowsCEAllMessages, WindowsCEMessagesAndCheck, AndroidSendMessage) and the managers who get
-- an employee's holiday requests (GetManagerTo). Staff IDs are template_1006 DOC_IDs.

-- logged: ISO; sender/recipient: the names as the app sent them; actioned: 0 No, 1 Yes,
-- 2 Authorised, 3 Disallowed.
CREATE TABLE messages (
    id           INTEGER PRIMARY KEY,
    logged       TEXT NOT NULL,
    sender_id    INTEGER NOT NULL,
    sender       TEXT NOT NULL,
    recipient_id INTEGER NOT NULL,
    recipient    TEXT NOT NULL,
    type         TEXT NOT NULL,
    description  TEXT NOT NULL,
    notes        TEXT NOT NULL DEFAULT '',
    actioned     INTEGER NOT NULL DEFAULT 0
);
-- A message cleared by a member of staff leaves that member's list only.
CREATE TABLE message_cleared (
    message_id INTEGER NOT NULL REFERENCES messages(id),
    staff_id   INTEGER NOT NULL,
    PRIMARY KEY (message_id, staff_id)
);
CREATE TABLE managers (
    staff_id   INTEGER NOT NULL,
    manager_id INTEGER NOT NULL,
    PRIMARY KEY (staff_id, manager_id)
);
