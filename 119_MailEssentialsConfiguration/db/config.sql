-- The reporting configuration database (<SuitePath>/config.mdb), laid by setup.sh for the Jet stand-in
-- (stubs/Microsoft.Jet.OLEDB, SQLite): the 119 reporting and reporting auto-purge settings (one row, id 1;
-- yes/no as 0/1 as the 119 code writes them). A fresh install: reporting off, its back end Firebird (2) at Data/REPORTS.FDB;
-- auto-purge off, 12 months.
CREATE TABLE dledb (id INTEGER PRIMARY KEY, enabled INTEGER, backend INTEGER, path TEXT, server TEXT, database TEXT,
  user TEXT, pass TEXT, EnableRetention INTEGER, RetentionPeriod INTEGER);
INSERT INTO dledb VALUES (1, 0, 2, 'Data/REPORTS.FDB', '', '', '', '', 0, 12);
