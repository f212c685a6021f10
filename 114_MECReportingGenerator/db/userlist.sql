-- The user list (<product folder>/EmailSecurity/Data/userlist.mdb), laid by setup.sh for the Jet stand-in
-- (stubs/Microsoft.Jet.OLEDB, SQLite): the report generator looks a recipient's address up in it (empty at install).
CREATE TABLE usertable (id INTEGER PRIMARY KEY AUTOINCREMENT, mail TEXT);
