-- Stand-in for the Windows accounts and web roles of an installation: the users of stubs/htpasswd.
-- admin: Administrator; user: Login only; agent: a helpdesk agent with Login; nobody: no web access.
INSERT INTO tsysWebRoles (RoleID, Rolename) VALUES (2, 'Login only');
INSERT INTO tsysWebRolePermissions (RoleID, Permission) VALUES (2, 'Login');
INSERT INTO tblWebUsers (Username, RoleID) VALUES ('admin', 1), ('user', 2), ('agent', 2);
INSERT INTO htblagents (Username, Active) VALUES ('admin', 1), ('agent', 1);
