-- Stand-in for the app's care server (which can't be had): sample documents. Ann Smith (1) has two
-- risk-assessment attachments; two policies for everyone.

INSERT INTO ra_attachments (id, client_id, description, path, bytes) VALUES
    (1, 1, 'Falls & mobility plan', 'C:\Attachments\Ann Smith\falls-risk-plan.txt',
        CAST('Falls risk plan for Ann Smith' || char(10) || 'Frame within reach; night light on; rug removed.' || char(10) AS BLOB)),
    (2, 1, 'Hoist check', 'C:\Attachments\Ann Smith\hoist-check.txt',
        CAST('Hoist checked and serviced on 2026-11-02.' || char(10) AS BLOB)),
    (3, 2, 'Falls risk plan', 'C:\Attachments\Bill Brown\falls-risk-plan.txt',
        CAST('Falls risk plan for Bill Brown' || char(10) AS BLOB));

INSERT INTO policies (id, description, path, bytes) VALUES
    (1, 'Fire safety & evacuation', 'C:\Policies\fire-safety.txt',
        CAST('Fire safety' || char(10) || 'Raise the alarm, close doors, meet at the front car park.' || char(10) AS BLOB)),
    (2, 'Safeguarding adults', 'C:\Policies\safeguarding-adults.txt',
        CAST('Safeguarding adults' || char(10) || 'Report any concern to the manager on duty the same day.' || char(10) AS BLOB));

-- Project 3 (Settings, Product ID) is customer MELDAREL Care, for whom the app shows Risk Attachments.
INSERT INTO settings (name, value) VALUES ('Customer 3', 'MELDAREL Care');
