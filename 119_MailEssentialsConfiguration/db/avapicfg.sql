-- The e-mail security (malware) configuration database (<SuitePath>/EmailSecurity/Data/avapicfg.mdb), laid by
-- setup.sh for the Jet stand-in (stubs/Microsoft.Jet.OLEDB, SQLite). Tables and columns that the code's SQL reads
-- and writes: the 119 sections over this database (general settings, local domains, content, advanced and
-- attachment filtering rules with their word lists and users, auto-update proxy, Exchange environment) and 020's
-- attachment and decompression translators. Yes/no columns are BIT (read back as true/false, as Jet's are).
CREATE TABLE tb_general (id TEXT PRIMARY KEY, manageremail TEXT, serial TEXT, uimode INTEGER);
INSERT INTO tb_general VALUES ('<General>', '', '', 1);
CREATE TABLE tb_general_localdomain (id INTEGER PRIMARY KEY, parent_id TEXT, item TEXT);
CREATE TABLE tb_contcheck (id TEXT PRIMARY KEY, displayname TEXT, priority INTEGER, enabled BIT, actiontype INTEGER,
  autosanitize BIT, block BIT, checkinbound BIT, checkoutbound BIT, log BIT, logfile TEXT, movetofolder TEXT,
  notifymanager BIT, notifyuser BIT, scaninternal BIT, excludeusers BIT, chkbody BIT, chksubject BIT,
  chkdisplayname BIT, chkpgp BIT, checkpgp BIT, wholeword BIT, wholewordsubj BIT, attcheckingmode INTEGER);
CREATE TABLE tb_contcheck_body_list (id INTEGER PRIMARY KEY AUTOINCREMENT, parent_id TEXT, words TEXT, operand TEXT);
CREATE TABLE tb_contcheck_subject_list (id INTEGER PRIMARY KEY AUTOINCREMENT, parent_id TEXT, words TEXT,
  operand TEXT);
CREATE TABLE tb_advancedfiltering (id TEXT PRIMARY KEY, displayname TEXT, priority INTEGER, enabled BIT,
  actiontype INTEGER, autosanitize BIT, block BIT, checkinbound BIT, checkoutbound BIT, log BIT, logfile TEXT,
  movetofolder TEXT, notifymanager BIT, notifyuser BIT, scaninternal BIT, excludeusers BIT, chkattachcontent BIT,
  chkattachname BIT, chkbody BIT, chkheaders BIT, chksubject BIT, contains BIT, endswith BIT, inbound BIT,
  matchesexactly BIT, matchesregex BIT, outbound BIT, searchstring TEXT, startswith BIT);
CREATE TABLE tb_attachauth (id TEXT PRIMARY KEY, displayname TEXT, priority INTEGER, enabled BIT, actiontype INTEGER,
  autosanitize BIT, block BIT, checkinbound BIT, checkoutbound BIT, log BIT, logfile TEXT, movetofolder TEXT,
  notifymanager BIT, notifyuser BIT, scaninternal BIT, excludeusers BIT, checksize BIT, maxattachsize INTEGER,
  attcheckmode INTEGER, checkfiletypesize BIT, maxfiletypesize INTEGER);
CREATE TABLE tb_attachauth_attachlist (id INTEGER PRIMARY KEY AUTOINCREMENT, parent_id TEXT, item TEXT);
CREATE TABLE tb_deq (id TEXT PRIMARY KEY, maxarchivesize INTEGER, maxcomprfiles INTEGER, actiontype INTEGER,
  autosanitize BIT);
INSERT INTO tb_deq VALUES ('<4>', 0, 0, 0, 0);
INSERT INTO tb_deq VALUES ('<5>', 0, 0, 0, 0);
CREATE TABLE tb_ruleusers (id INTEGER PRIMARY KEY AUTOINCREMENT, userid TEXT, ruletype TEXT, ruleid TEXT);
CREATE TABLE tb_autoupdate (id TEXT PRIMARY KEY, proxyenabled BIT, proxyserver TEXT, proxyport INTEGER,
  proxyauthenabled BIT, proxyuser TEXT, proxypw TEXT);
INSERT INTO tb_autoupdate VALUES ('<global>', 0, '', 8080, 0, '', '');
CREATE TABLE tb_exchenv (id TEXT PRIMARY KEY, modexch INTEGER, modrole INTEGER, ismailboxserver BIT,
  ishubtransportserver BIT, isedgeserver BIT, isunifiedmessagingserver BIT, isclientaccessserver BIT);
INSERT INTO tb_exchenv VALUES ('exchenv', 0, 0, 0, 0, 0, 0, 0);
CREATE TABLE disclaimers (id INTEGER PRIMARY KEY, priority INTEGER);
