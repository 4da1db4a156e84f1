-- Rows for the example (ApplicationUID of App.config).
INSERT INTO USERS VALUES ('jdoe', 'John Doe', 'Buyer', 'John.Doe@example.com'), ('asmith', 'Anna Smith', 'Manager', 'anna.smith@example.com'),
    ('bkent', 'Bob Kent', 'Clerk', 'bob.kent@example.com');
INSERT INTO FUNCTIONS VALUES ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'Approver'), ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'Buyer');
INSERT INTO USER_FUNCTIONS VALUES ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'jdoe', 'Buyer');
INSERT INTO GROUP_FUNCTIONS VALUES ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'Managers', 'Approver');
INSERT INTO GROUP_USERS VALUES ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'Managers', 'jdoe'), ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'Managers', 'asmith');
INSERT INTO REPLACEMENTS VALUES ('6f1c2a3e-0b7d-4c55-9a1e-2d3f4b5c6d7e', 'Approver', 'jdoe', 'bkent');
INSERT INTO EMAIL_TYPES VALUES (1, 'Approval request');
