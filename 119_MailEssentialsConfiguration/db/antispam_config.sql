-- The anti-spam configuration database (<SuitePath>/Antispam/config.mdb), laid by setup.sh for the Jet stand-in
-- (stubs/Microsoft.Jet.OLEDB, SQLite). Tables and columns that the code's SQL reads and writes: the 119 sections
-- (MailEssentials.Configuration), RemotingHelper's relay, reporting, lists, disclaimers and content check members,
-- 127's AntispamConfigDbHelper/AppManagerController and 085's public-folder training. Yes/no settings are numbers
-- (0/1) in this database, as the 119 code writes them; one row of each settings table, a fresh install's defaults.
CREATE TABLE edt (id INTEGER PRIMARY KEY, ipwhitelist INTEGER, greylist INTEGER, purbl INTEGER, spamscore INTEGER,
  spamscorespf INTEGER, surbl INTEGER, antispoofing_enabled INTEGER);
INSERT INTO edt VALUES (1, 1, 0, 1, 1, 1, 1, 0);
CREATE TABLE antispam2 (id INTEGER PRIMARY KEY, checkopenrelay INTEGER, checkwhitelist INTEGER, checkblacklist INTEGER,
  checkspf INTEGER, enable_charsets INTEGER, charsets_mode INTEGER);
INSERT INTO antispam2 VALUES (1, 1, 1, 1, 0, 0, 0);
CREATE TABLE antispam (id INTEGER PRIMARY KEY, subject BLOB, subjectoperand BLOB, body BLOB, bodyoperand BLOB);
INSERT INTO antispam (id) VALUES (1);
CREATE TABLE antispam2_openrelay (id INTEGER PRIMARY KEY AUTOINCREMENT, entry TEXT, enabled INTEGER, priority INTEGER);
CREATE TABLE antispam2_whitelist (id INTEGER PRIMARY KEY AUTOINCREMENT, entry TEXT, type INTEGER, Description TEXT);
CREATE TABLE antispam2_blacklist (id INTEGER PRIMARY KEY AUTOINCREMENT, entry TEXT, type INTEGER, Description TEXT);
CREATE TABLE antispam2_whitelist_delete (id INTEGER PRIMARY KEY AUTOINCREMENT, entry TEXT, type INTEGER);
CREATE TABLE antispam2_blacklist_delete (id INTEGER PRIMARY KEY AUTOINCREMENT, entry TEXT, type INTEGER);
CREATE TABLE antispam2_charsets (grpid INTEGER);
CREATE TABLE antispam2_spamfilter (id INTEGER PRIMARY KEY, spam_tok_file TEXT, ham_tok_file TEXT, weights_file TEXT);
INSERT INTO antispam2_spamfilter VALUES (1, 'spam.tok', 'ham.tok', 'weights.dat');
CREATE TABLE greylisting (id INTEGER PRIMARY KEY, greylist_db TEXT, lasttempmaintenance DATETIME,
  lastauthmaintenance DATETIME, useipwhitelist INTEGER, useemailwhitelist INTEGER);
INSERT INTO greylisting VALUES (1, 'greylist.fdb', NULL, NULL, 1, 1);
CREATE TABLE antispoofing_plugin (id INTEGER PRIMARY KEY, use_perimeter_list INTEGER, allow_auth_connections INTEGER);
INSERT INTO antispoofing_plugin VALUES (1, 0, 1);
CREATE TABLE antispoofing_ip_list (id INTEGER PRIMARY KEY AUTOINCREMENT, ip TEXT, description TEXT);
CREATE TABLE antispoof_settings (id INTEGER PRIMARY KEY, enabled INTEGER, perm_server_enabled INTEGER,
  allow_authenticated INTEGER);
INSERT INTO antispoof_settings VALUES (1, 0, 0, 1);
CREATE TABLE general_settings (setting_name TEXT PRIMARY KEY, antispoofing_enabled INTEGER);
INSERT INTO general_settings VALUES ('antispoofing', 0);
CREATE TABLE antispoof_ips (id INTEGER PRIMARY KEY AUTOINCREMENT, ip_address TEXT, description TEXT);
CREATE TABLE actions (stringid TEXT PRIMARY KEY, actionsflag INTEGER, movetoexchangefolder TEXT, tagtext TEXT,
  tagpos INTEGER, movetofolder TEXT, logfile TEXT, forwardtoemail TEXT, tagxheader TEXT, block INTEGER);
CREATE TABLE surbl_config (id INTEGER PRIMARY KEY, surblcachettl INTEGER);
INSERT INTO surbl_config VALUES (1, 24);
CREATE TABLE surbl (id INTEGER PRIMARY KEY AUTOINCREMENT, entry TEXT, enabled INTEGER, priority INTEGER);
CREATE TABLE ipwhitelist (id INTEGER PRIMARY KEY AUTOINCREMENT, ip TEXT, mask TEXT, description TEXT);
CREATE TABLE kwhitebody (id INTEGER PRIMARY KEY AUTOINCREMENT, word TEXT);
CREATE TABLE kwhitesubject (id INTEGER PRIMARY KEY AUTOINCREMENT, word TEXT);
CREATE TABLE domain_list (id INTEGER PRIMARY KEY, entry TEXT, description TEXT, dkim_enabled BIT,
  dkim_private_key_store TEXT, dkim_private_key_info TEXT, dkim_certificate_name TEXT, dkim_signature_ttl INTEGER,
  dkim_headers_from BIT, dkim_headers_to BIT, dkim_headers_subject BIT, dkim_headers_date BIT,
  dkim_headers_message_id BIT);
CREATE TABLE disclaimers (id INTEGER PRIMARY KEY, displayname TEXT, enabled INTEGER, encoding_html INTEGER,
  encoding_text INTEGER, priority INTEGER, text_disclaimer TEXT, html_disclaimer TEXT, disclaimer_pos INTEGER,
  object_id TEXT, object_type INTEGER);
CREATE TABLE disclaimers_exclusions (id INTEGER PRIMARY KEY AUTOINCREMENT, disclaimerid TEXT, object TEXT);
CREATE TABLE au_profiles (id TEXT PRIMARY KEY, localpath TEXT, remotepath TEXT);
CREATE TABLE proxy_settings (id INTEGER PRIMARY KEY, enabled INTEGER, address TEXT, port INTEGER,
  use_credentials INTEGER, username TEXT, password TEXT);
INSERT INTO proxy_settings VALUES (1, 0, '', 8080, 0, '', '');
CREATE TABLE tb_exchenv (id TEXT PRIMARY KEY, modexch INTEGER, modrole INTEGER, ismailboxserver BIT,
  ishubtransportserver BIT, isedgeserver BIT, isunifiedmessagingserver BIT, isclientaccessserver BIT);
INSERT INTO tb_exchenv VALUES ('exchenv', 0, 0, 0, 0, 0, 0, 0);
CREATE TABLE administrator (object_id TEXT);
INSERT INTO administrator VALUES ('');
CREATE TABLE registration (serial_number TEXT);
INSERT INTO registration VALUES ('');
CREATE TABLE smtp_config (config_key TEXT PRIMARY KEY, config_value TEXT, value_type TEXT, modified_date DATETIME,
  modified_by TEXT);
CREATE TABLE smtp_config_history (change_id INTEGER PRIMARY KEY AUTOINCREMENT, config_key TEXT, old_value TEXT,
  new_value TEXT, changed_date DATETIME, changed_by TEXT, change_type TEXT);
CREATE TABLE webdav_settings (url TEXT, username TEXT, password TEXT, domain TEXT);
INSERT INTO webdav_settings VALUES ('', '', '', '');
CREATE TABLE pf_config (enabled INTEGER, timeout INTEGER, select_pf INTEGER);
INSERT INTO pf_config VALUES (0, 30, 0);
INSERT INTO actions (stringid, actionsflag, movetoexchangefolder, tagtext, tagpos, movetofolder, logfile, forwardtoemail,
  tagxheader, block) SELECT n, 0, '', '[SPAM]', 0, '', '', '', 0, 0 FROM (SELECT 'spamrazer' AS n UNION SELECT
  'directoryharvesting' UNION SELECT 'phishing' UNION SELECT 'emailblocklist' UNION SELECT 'ipblocklist' UNION SELECT
  'greylist' UNION SELECT 'ipdnsblocklist' UNION SELECT 'uridnsblocklist' UNION SELECT 'senderpolicy' UNION SELECT
  'antispoofing' UNION SELECT 'languagedetection' UNION SELECT 'headerchecking' UNION SELECT 'spamcontentchecking'
  UNION SELECT 'bayesian');
