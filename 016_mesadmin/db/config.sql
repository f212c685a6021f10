-- mesadmin's configuration database (config.mdb in its program folder, bin/, where it looks when the ME15 registry key
-- names no folder), laid by setup.sh for the Jet stand-in (stubs/Microsoft.Jet.OLEDB, SQLite): the quarantine
-- settings row that its quarantine task updates and the quarantine administrators that it lists and adds.
CREATE TABLE quarantine (id INTEGER PRIMARY KEY, Enabled INTEGER, SiteId INTEGER, VirtualDirName TEXT, QuarURL TEXT);
INSERT INTO quarantine VALUES (1, 0, 1, '', '');
CREATE TABLE QuarantineAdmins (id INTEGER PRIMARY KEY AUTOINCREMENT, Email TEXT, Type INTEGER);
