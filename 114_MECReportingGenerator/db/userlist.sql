-- The user list (<product folder>/EmailSecurity/Data/userlist.mdb), laid by setup.sh for the Jet stand-in
-- (stubs/Microsoft.Jet.OLEDB, SQLite): the report generator looks a recipient's address up in it (empty at install).
-- Ids are text: the installer's user list migration (039) keeps the old ids and gives new ones as GUIDs.
CREATE TABLE usertable (id TEXT PRIMARY KEY, mail TEXT);
