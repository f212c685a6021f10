-- An old Jet reporting database, as the reports migration (033) reads it (tables and column order of its
-- CFirebirdMerge; the types of its JetSchemaChecker): three messages, a clean one, a spam one blocked by one
-- anti-spam plug-in and an infected one. Laid by hand for a run: sqlite3 <file>.mdb < oldreports.sql
CREATE TABLE landetro_dle_db_version (id INTEGER, version TEXT);
CREATE TABLE meces_users (id INTEGER PRIMARY KEY, emailaddress TEXT);
CREATE TABLE meces_processed (uniqueguid TEXT PRIMARY KEY, datetime DATETIME, subject TEXT, messageid TEXT, size INTEGER, direction INTEGER);
CREATE TABLE meces_emailusers (userid INTEGER, emailid TEXT, type INTEGER);
CREATE TABLE meces_blockreasons (id INTEGER PRIMARY KEY, blockreason TEXT);
CREATE TABLE meces_spam (uniqueguid TEXT, pluginid INTEGER, blockreasonid INTEGER);
CREATE TABLE meces_malware (uniqueguid TEXT, topthreat BIT, pluginid INTEGER, blockreasonid INTEGER);
INSERT INTO landetro_dle_db_version VALUES (1, '1.0');
INSERT INTO meces_users VALUES (1, 'ann@example.test'), (2, 'bob@example.test'), (3, 'spammer@bad.test');
INSERT INTO meces_processed VALUES
  ('{0A000000-0000-0000-0000-000000000001}', '2011-03-01 10:00:00', 'Quarterly figures', '<m1@example.test>', 2048, 1),
  ('{0A000000-0000-0000-0000-000000000002}', '2011-03-01 11:00:00', 'Cheap offer', '<m2@bad.test>', 1024, 1),
  ('{0A000000-0000-0000-0000-000000000003}', '2011-03-02 09:30:00', 'Invoice', '<m3@example.test>', 4096, 2);
INSERT INTO meces_emailusers VALUES
  (1, '{0A000000-0000-0000-0000-000000000001}', 2), (2, '{0A000000-0000-0000-0000-000000000001}', 1),
  (3, '{0A000000-0000-0000-0000-000000000002}', 2), (1, '{0A000000-0000-0000-0000-000000000002}', 1),
  (2, '{0A000000-0000-0000-0000-000000000003}', 2), (1, '{0A000000-0000-0000-0000-000000000003}', 1);
INSERT INTO meces_blockreasons VALUES (1, 'Blocked by the SPF check'), (2, 'EICAR-Test-File');
INSERT INTO meces_spam VALUES ('{0A000000-0000-0000-0000-000000000002}', 13, 1);
INSERT INTO meces_malware VALUES ('{0A000000-0000-0000-0000-000000000003}', 1, 5, 2);
