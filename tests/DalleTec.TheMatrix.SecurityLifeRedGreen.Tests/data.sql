-- Rows for the tests: application 1111... (App.config) and another, 9999...
INSERT INTO USERS VALUES ('alice', 'Alice', 'Editor', 'Alice@Test.local'), ('bob', 'Bob', 'Clerk', 'bob@test.local'),
    ('carl', 'Carl', 'Clerk', 'carl.at.nowhere'), ('dana', 'Dana', 'Clerk', ''), ('erin', 'Erin', 'Clerk', 'erin@test.local');
INSERT INTO FUNCTIONS VALUES ('11111111-2222-3333-4444-555555555555', 'Editor'), ('11111111-2222-3333-4444-555555555555', 'Reader'),
    ('99999999-9999-9999-9999-999999999999', 'Auditor');
INSERT INTO USER_FUNCTIONS VALUES ('11111111-2222-3333-4444-555555555555', 'alice', 'Editor'), ('11111111-2222-3333-4444-555555555555', 'dana', 'Reader'),
    ('99999999-9999-9999-9999-999999999999', 'alice', 'Auditor');
INSERT INTO GROUP_FUNCTIONS VALUES ('11111111-2222-3333-4444-555555555555', 'Staff', 'Reader'), ('11111111-2222-3333-4444-555555555555', 'Editors', 'Editor');
INSERT INTO GROUP_USERS VALUES ('11111111-2222-3333-4444-555555555555', 'Staff', 'alice'), ('11111111-2222-3333-4444-555555555555', 'Staff', 'bob'),
    ('11111111-2222-3333-4444-555555555555', 'Staff', 'carl');
INSERT INTO REPLACEMENTS VALUES ('11111111-2222-3333-4444-555555555555', 'Reader', 'bob', 'erin'), ('11111111-2222-3333-4444-555555555555', 'Reader', 'carl', 'erin');
INSERT INTO EMAIL_TYPES VALUES (1, 'Approval request');
