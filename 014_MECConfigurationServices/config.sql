-- The rules database, the e-mail security configuration <SuitePath>/EmailSecurity/Data/avapicfg.mdb (the host's
-- DbPath), that ConfigurationService (NGFIRuleDB) and the 119 configuration, the installer actions (039) and 020's
-- attachment and decompression translators read, laid by setup.sh as the installer lays it. tb_system.[schema] names each rule type ("Rule://<type>/<id>"), its table and
-- fields (vttype 3 Long, 8 text, 11 Yes/No, 1 a linked table of rows whose parent_id is the rule's id); the fields are
-- those that the built callers read and write; where the 119 SQL names a column, the field's name is that column.
-- tb_ruleusers holds the users of a rule. Yes/no columns are BIT (read back as true/false, as Jet's are), never Null: a Jet
-- Yes/No field holds no Null (a Null written is No), and the rule editors leave fields of a new rule unset (ENABLERULE).
CREATE TABLE [tb_system] ([schema] TEXT);
CREATE TABLE [tb_ruleusers] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [userid] TEXT, [ruletype] TEXT, [ruleid] TEXT);
CREATE TABLE [tb_general] ([id] TEXT PRIMARY KEY, [SERIAL] TEXT, [SMTPSERVER] TEXT, [SMTPPORT] INT, [MANAGEREMAIL] TEXT, [SENDTOUSER] TEXT, [QUARANTINEOPTION] INT, [ENABLEQAF] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ENABLEREPORTS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [UIMODE] INT, [RSSENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [RSSOPMLGUID] TEXT, [PICKUPDIRECTORYPATH] TEXT, [REPLAYDIRECTORYPATH] TEXT, [ENABLEQUARAUDIT] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [QUARAUDITFNAME] TEXT, [SMTPSVCINSTANCE] INT);
CREATE TABLE [tb_general_localdomain] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [item] TEXT);
CREATE TABLE [tb_exchenv] ([id] TEXT PRIMARY KEY, [MODEXCH] INT, [modrole] INT, [ISMAILBOXSERVER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ISHUBTRANSPORTSERVER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ISEDGESERVER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ISUNIFIEDMESSAGINGSERVER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ISCLIENTACCESSSERVER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [MOVETOEXCHUSER] TEXT, [MOVETOEXCHPW] TEXT);
CREATE TABLE [tb_autoupdate] ([id] TEXT PRIMARY KEY COLLATE NOCASE, [DISPLAYNAME] TEXT, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHECKUPDATES] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [INTERVAL] INT, [LASTUPDATE] TEXT, [ENABLENOTIFYONSUCCESS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [COMPONENTID] TEXT, [REPID] TEXT, [BASENAME] TEXT, [FLAGS] INT, [PREFERREDSITE] TEXT, [PROXYENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PROXYSERVER] TEXT, [PROXYPORT] INT, [PROXYAUTHENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PROXYUSER] TEXT, [PROXYPW] TEXT);
CREATE TABLE [tb_autoupdate_urllist] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [SERVER] TEXT, [PATH] TEXT, [USER] TEXT, [PW] TEXT);
CREATE TABLE [tb_virusscan] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [EXCLUDE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT, [AUTOSANITIZE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANIN] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANOUT] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANINTERNAL] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANINBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANOUTBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [WORDMACRO] INT, [COMPONENTID] TEXT, [ENABLESANDBOX] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ENABLECRAWLING] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ENABLECLOUD] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CLOUDSENDFILES] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE [tb_vse] ([id] TEXT PRIMARY KEY, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [STOPSCANENGINE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANTHRESHOLD] INT);
CREATE TABLE [tb_vse_plugins] ([id] TEXT PRIMARY KEY);
CREATE TABLE [tb_vse_plugins_vse_plugin] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [PLUGINNAME] TEXT, [PLUGINDLL] TEXT, [REPOSITORYID] TEXT, [CONCURRENT] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PLUGININDEX] INT, [PLUGINRULEID] TEXT);
CREATE TABLE [tb_scanplugins] ([id] TEXT PRIMARY KEY);
CREATE TABLE [tb_scanplugins_scanplugin] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [PLUGIN_ID] INT, [PLUGIN_DISPLAYNAME] TEXT, [PLUGIN_THREATPRIORITY] INT, [PLUGIN_PARENT_ID] INT, [PLUGIN_USE_PARENT_ID] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PLUGIN_USE_PARENT_DN] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PLUGIN_SRC_CLASSID_1] TEXT);
CREATE TABLE [tb_plugingroups] ([id] TEXT PRIMARY KEY, [PLUGINGROUPNAME] TEXT, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE [tb_plugingroupmembership] ([id] TEXT PRIMARY KEY, [PLUGINID] INT, [PLUGINGROUPID] TEXT);
CREATE TABLE [tb_ews] ([id] TEXT PRIMARY KEY, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [URLTYPE] INT, [URL] TEXT, [SCHEDULETYPE] INT, [SCHEDULEDAY] INT, [SCHEDULETIME] INT, [STOPSCANNINGHRS] INT, [SIMULTANEOUSMAILBOXES] INT, [SCANPUBLICFOLDERS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE [tb_ews_ewsexclusionlist] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [EWSEXCLUSIONLIST] TEXT);
CREATE TABLE [tb_ldapsettings] ([id] TEXT PRIMARY KEY, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SERVER] TEXT, [PORT] INT, [BASEDN] TEXT, [SSL] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ANONYMOUS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [USER] TEXT, [PASSWORD] TEXT);
CREATE TABLE [tb_quardirharvest] ([id] TEXT PRIMARY KEY, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT);
CREATE TABLE [tb_reportingautopurge] ([id] TEXT PRIMARY KEY, [ENABLED] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [RETENTIONPERIOD] INT);
CREATE TABLE [tb_patchcheck] ([id] TEXT PRIMARY KEY, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [INTERVAL] INT);
CREATE TABLE [tb_sed] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SECURITYLEVEL] INT, [SCANINBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANOUTBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT);
CREATE TABLE [tb_emailexploit] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANINBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANOUTBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT);
CREATE TABLE [tb_emailexploit_disabledexploitlist] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [DISABLEDEXPLOITLIST] TEXT);
CREATE TABLE [tb_htmscriptremover] ([id] TEXT PRIMARY KEY, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SECLEVEL] INT, [SCANINBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANOUTBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE [tb_deq] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [ENABLERULE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT, [AUTOSANITIZE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [MAXCOMPRFILES] INT, [MAXRECURSION] INT, [MAXARCHIVESIZE] INT, [ENABLEEXCLUSIONS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0);
CREATE TABLE [tb_deq_exclusions] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [ENTRY] TEXT);
CREATE TABLE [tb_attachauth] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [enabled] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PRIORITY] INT, [excludeusers] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checkinbound] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checkoutbound] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANINTERNAL] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANFTPHTTP] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [attcheckmode] INT, [CHECKTYPE] INT, [CHKATTACHEX] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checksize] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [maxattachsize] INT, [checkfiletypesize] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [MAXFILETYPESIZE] INT, [AUTOSANITIZE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT);
CREATE TABLE [tb_attachauth_attachlist] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [item] TEXT);
CREATE TABLE [tb_contcheck] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [enabled] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PRIORITY] INT, [excludeusers] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checkinbound] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checkoutbound] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANINTERNAL] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANFTPHTTP] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKSUBJECT] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [WHOLEWORDSUBJ] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKBODY] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [WHOLEWORD] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ATTCHECKINGMODE] INT, [CHKPGP] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKDISPLAYNAME] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [AUTOSANITIZE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT);
CREATE TABLE [tb_contcheck_attachex] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [ATTACHEX] TEXT);
CREATE TABLE [tb_contcheck_subject_list] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [words] TEXT, [operand] TEXT);
CREATE TABLE [tb_contcheck_body_list] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, [parent_id] TEXT, [words] TEXT, [operand] TEXT);
CREATE TABLE [tb_advancedfiltering] ([id] TEXT PRIMARY KEY, [DISPLAYNAME] TEXT, [enabled] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [PRIORITY] INT, [excludeusers] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [INBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [OUTBOUND] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checkinbound] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [checkoutbound] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SCANINTERNAL] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKHEADERS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKSUBJECT] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKBODY] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKATTACHNAME] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CHKATTACHCONTENT] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [STARTSWITH] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ENDSWITH] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [CONTAINS] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [MATCHESEXACTLY] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [MATCHESREGEX] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [SEARCHSTRING] TEXT, [AUTOSANITIZE] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [ACTIONTYPE] INT, [BLOCK] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYUSER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [NOTIFYMANAGER] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOG] BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0, [LOGFILE] TEXT, [MOVETOFOLDER] TEXT);
INSERT INTO [tb_system] ([schema]) VALUES ('<schema>
<ruletype type="general" name="tb_general">
<field type="SERIAL" name="SERIAL" vttype="8"/>
<field type="SMTPSERVER" name="SMTPSERVER" vttype="8"/>
<field type="SMTPPORT" name="SMTPPORT" vttype="3"/>
<field type="MANAGEREMAIL" name="MANAGEREMAIL" vttype="8"/>
<field type="SENDTOUSER" name="SENDTOUSER" vttype="8"/>
<field type="QUARANTINEOPTION" name="QUARANTINEOPTION" vttype="3"/>
<field type="ENABLEQAF" name="ENABLEQAF" vttype="11"/>
<field type="ENABLEREPORTS" name="ENABLEREPORTS" vttype="11"/>
<field type="UIMODE" name="UIMODE" vttype="3"/>
<field type="RSSENABLED" name="RSSENABLED" vttype="11"/>
<field type="RSSOPMLGUID" name="RSSOPMLGUID" vttype="8"/>
<field type="PICKUPDIRECTORYPATH" name="PICKUPDIRECTORYPATH" vttype="8"/>
<field type="REPLAYDIRECTORYPATH" name="REPLAYDIRECTORYPATH" vttype="8"/>
<field type="ENABLEQUARAUDIT" name="ENABLEQUARAUDIT" vttype="11"/>
<field type="QUARAUDITFNAME" name="QUARAUDITFNAME" vttype="8"/>
<field type="SMTPSVCINSTANCE" name="SMTPSVCINSTANCE" vttype="3"/>
<field type="LOCALDOMAIN" name="tb_general_localdomain" vttype="1"><field type="LOCALDOMAIN" name="item" vttype="8"/></field>
</ruletype>
<ruletype type="exchenv" name="tb_exchenv">
<field type="MODEXCH" name="MODEXCH" vttype="3"/>
<field type="MODEROLE" name="modrole" vttype="3"/>
<field type="ISMAILBOXSERVER" name="ISMAILBOXSERVER" vttype="11"/>
<field type="ISHUBTRANSPORTSERVER" name="ISHUBTRANSPORTSERVER" vttype="11"/>
<field type="ISEDGESERVER" name="ISEDGESERVER" vttype="11"/>
<field type="ISUNIFIEDMESSAGINGSERVER" name="ISUNIFIEDMESSAGINGSERVER" vttype="11"/>
<field type="ISCLIENTACCESSSERVER" name="ISCLIENTACCESSSERVER" vttype="11"/>
<field type="MOVETOEXCHUSER" name="MOVETOEXCHUSER" vttype="8"/>
<field type="MOVETOEXCHPW" name="MOVETOEXCHPW" vttype="8"/>
</ruletype>
<ruletype type="autoupdate" name="tb_autoupdate">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="CHECKUPDATES" name="CHECKUPDATES" vttype="11"/>
<field type="INTERVAL" name="INTERVAL" vttype="3"/>
<field type="LASTUPDATE" name="LASTUPDATE" vttype="8"/>
<field type="ENABLENOTIFYONSUCCESS" name="ENABLENOTIFYONSUCCESS" vttype="11"/>
<field type="COMPONENTID" name="COMPONENTID" vttype="8"/>
<field type="REPID" name="REPID" vttype="8"/>
<field type="BASENAME" name="BASENAME" vttype="8"/>
<field type="FLAGS" name="FLAGS" vttype="3"/>
<field type="PREFERREDSITE" name="PREFERREDSITE" vttype="8"/>
<field type="PROXYENABLED" name="PROXYENABLED" vttype="11"/>
<field type="PROXYSERVER" name="PROXYSERVER" vttype="8"/>
<field type="PROXYPORT" name="PROXYPORT" vttype="3"/>
<field type="PROXYAUTHENABLED" name="PROXYAUTHENABLED" vttype="11"/>
<field type="PROXYUSER" name="PROXYUSER" vttype="8"/>
<field type="PROXYPW" name="PROXYPW" vttype="8"/>
<field type="URLLIST" name="tb_autoupdate_urllist" vttype="1"><field type="SERVER" name="SERVER" vttype="8"/><field type="PATH" name="PATH" vttype="8"/><field type="USER" name="USER" vttype="8"/><field type="PW" name="PW" vttype="8"/></field>
</ruletype>
<ruletype type="virusscan" name="tb_virusscan">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="ENABLED" name="ENABLED" vttype="11"/>
<field type="EXCLUDE" name="EXCLUDE" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
<field type="AUTOSANITIZE" name="AUTOSANITIZE" vttype="11"/>
<field type="SCANIN" name="SCANIN" vttype="11"/>
<field type="SCANOUT" name="SCANOUT" vttype="11"/>
<field type="SCANINTERNAL" name="SCANINTERNAL" vttype="11"/>
<field type="SCANINBOUND" name="SCANINBOUND" vttype="11"/>
<field type="SCANOUTBOUND" name="SCANOUTBOUND" vttype="11"/>
<field type="WORDMACRO" name="WORDMACRO" vttype="3"/>
<field type="COMPONENTID" name="COMPONENTID" vttype="8"/>
<field type="ENABLESANDBOX" name="ENABLESANDBOX" vttype="11"/>
<field type="ENABLECRAWLING" name="ENABLECRAWLING" vttype="11"/>
<field type="ENABLECLOUD" name="ENABLECLOUD" vttype="11"/>
<field type="CLOUDSENDFILES" name="CLOUDSENDFILES" vttype="11"/>
</ruletype>
<ruletype type="vse" name="tb_vse">
<field type="ENABLED" name="ENABLED" vttype="11"/>
<field type="STOPSCANENGINE" name="STOPSCANENGINE" vttype="11"/>
<field type="SCANTHRESHOLD" name="SCANTHRESHOLD" vttype="3"/>
</ruletype>
<ruletype type="vse_plugins" name="tb_vse_plugins">
<field type="VSE_PLUGIN" name="tb_vse_plugins_vse_plugin" vttype="1"><field type="PLUGINNAME" name="PLUGINNAME" vttype="8"/><field type="PLUGINDLL" name="PLUGINDLL" vttype="8"/><field type="REPOSITORYID" name="REPOSITORYID" vttype="8"/><field type="CONCURRENT" name="CONCURRENT" vttype="11"/><field type="PLUGININDEX" name="PLUGININDEX" vttype="3"/><field type="PLUGINRULEID" name="PLUGINRULEID" vttype="8"/></field>
</ruletype>
<ruletype type="scanplugins" name="tb_scanplugins">
<field type="SCANPLUGIN" name="tb_scanplugins_scanplugin" vttype="1"><field type="PLUGIN_ID" name="PLUGIN_ID" vttype="3"/><field type="PLUGIN_DISPLAYNAME" name="PLUGIN_DISPLAYNAME" vttype="8"/><field type="PLUGIN_THREATPRIORITY" name="PLUGIN_THREATPRIORITY" vttype="3"/><field type="PLUGIN_PARENT_ID" name="PLUGIN_PARENT_ID" vttype="3"/><field type="PLUGIN_USE_PARENT_ID" name="PLUGIN_USE_PARENT_ID" vttype="11"/><field type="PLUGIN_USE_PARENT_DN" name="PLUGIN_USE_PARENT_DN" vttype="11"/><field type="PLUGIN_SRC_CLASSID_1" name="PLUGIN_SRC_CLASSID_1" vttype="8"/></field>
</ruletype>
<ruletype type="plugingroups" name="tb_plugingroups">
<field type="PLUGINGROUPNAME" name="PLUGINGROUPNAME" vttype="8"/>
<field type="ENABLED" name="ENABLED" vttype="11"/>
</ruletype>
<ruletype type="plugingroupmembership" name="tb_plugingroupmembership">
<field type="PLUGINID" name="PLUGINID" vttype="3"/>
<field type="PLUGINGROUPID" name="PLUGINGROUPID" vttype="8"/>
</ruletype>
<ruletype type="ews" name="tb_ews">
<field type="ENABLED" name="ENABLED" vttype="11"/>
<field type="URLTYPE" name="URLTYPE" vttype="3"/>
<field type="URL" name="URL" vttype="8"/>
<field type="SCHEDULETYPE" name="SCHEDULETYPE" vttype="3"/>
<field type="SCHEDULEDAY" name="SCHEDULEDAY" vttype="3"/>
<field type="SCHEDULETIME" name="SCHEDULETIME" vttype="3"/>
<field type="STOPSCANNINGHRS" name="STOPSCANNINGHRS" vttype="3"/>
<field type="SIMULTANEOUSMAILBOXES" name="SIMULTANEOUSMAILBOXES" vttype="3"/>
<field type="SCANPUBLICFOLDERS" name="SCANPUBLICFOLDERS" vttype="11"/>
<field type="EWSEXCLUSIONLIST" name="tb_ews_ewsexclusionlist" vttype="1"><field type="EWSEXCLUSIONLIST" name="EWSEXCLUSIONLIST" vttype="8"/></field>
</ruletype>
<ruletype type="ldapsettings" name="tb_ldapsettings">
<field type="ENABLED" name="ENABLED" vttype="11"/>
<field type="SERVER" name="SERVER" vttype="8"/>
<field type="PORT" name="PORT" vttype="3"/>
<field type="BASEDN" name="BASEDN" vttype="8"/>
<field type="SSL" name="SSL" vttype="11"/>
<field type="ANONYMOUS" name="ANONYMOUS" vttype="11"/>
<field type="USER" name="USER" vttype="8"/>
<field type="PASSWORD" name="PASSWORD" vttype="8"/>
</ruletype>
<ruletype type="quardirharvest" name="tb_quardirharvest">
<field type="ENABLED" name="ENABLED" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
</ruletype>
<ruletype type="reportingautopurge" name="tb_reportingautopurge">
<field type="ENABLED" name="ENABLED" vttype="11"/>
<field type="RETENTIONPERIOD" name="RETENTIONPERIOD" vttype="3"/>
</ruletype>
<ruletype type="patchcheck" name="tb_patchcheck">
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="INTERVAL" name="INTERVAL" vttype="3"/>
</ruletype>
<ruletype type="sed" name="tb_sed">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="SECURITYLEVEL" name="SECURITYLEVEL" vttype="3"/>
<field type="SCANINBOUND" name="SCANINBOUND" vttype="11"/>
<field type="SCANOUTBOUND" name="SCANOUTBOUND" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
</ruletype>
<ruletype type="emailexploit" name="tb_emailexploit">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="SCANINBOUND" name="SCANINBOUND" vttype="11"/>
<field type="SCANOUTBOUND" name="SCANOUTBOUND" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
<field type="DISABLEDEXPLOITLIST" name="tb_emailexploit_disabledexploitlist" vttype="1"><field type="DISABLEDEXPLOITLIST" name="DISABLEDEXPLOITLIST" vttype="8"/></field>
</ruletype>
<ruletype type="htmscriptremover" name="tb_htmscriptremover">
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="SECLEVEL" name="SECLEVEL" vttype="3"/>
<field type="SCANINBOUND" name="SCANINBOUND" vttype="11"/>
<field type="SCANOUTBOUND" name="SCANOUTBOUND" vttype="11"/>
</ruletype>
<ruletype type="deq" name="tb_deq">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="ENABLERULE" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
<field type="AUTOSANITIZE" name="AUTOSANITIZE" vttype="11"/>
<field type="MAXCOMPRFILES" name="MAXCOMPRFILES" vttype="3"/>
<field type="MAXRECURSION" name="MAXRECURSION" vttype="3"/>
<field type="MAXARCHIVESIZE" name="MAXARCHIVESIZE" vttype="3"/>
<field type="ENABLEEXCLUSIONS" name="ENABLEEXCLUSIONS" vttype="11"/>
<field type="EXCLUSIONS" name="tb_deq_exclusions" vttype="1"><field type="ENTRY" name="ENTRY" vttype="8"/></field>
</ruletype>
<ruletype type="attachauth" name="tb_attachauth">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="enabled" vttype="11"/>
<field type="PRIORITY" name="PRIORITY" vttype="3"/>
<field type="EXCLUDE" name="excludeusers" vttype="11"/>
<field type="CHKINBOUND" name="checkinbound" vttype="11"/>
<field type="CHKOUTBOUND" name="checkoutbound" vttype="11"/>
<field type="SCANINTERNAL" name="SCANINTERNAL" vttype="11"/>
<field type="SCANFTPHTTP" name="SCANFTPHTTP" vttype="11"/>
<field type="ATTACHFILTER" name="attcheckmode" vttype="3"/>
<field type="CHECKTYPE" name="CHECKTYPE" vttype="3"/>
<field type="CHKATTACHEX" name="CHKATTACHEX" vttype="11"/>
<field type="CHKATTACHSIZE" name="checksize" vttype="11"/>
<field type="BLOCKATTSIZE" name="maxattachsize" vttype="3"/>
<field type="CHKFILETYPESIZE" name="checkfiletypesize" vttype="11"/>
<field type="MAXFILETYPESIZE" name="MAXFILETYPESIZE" vttype="3"/>
<field type="AUTOSANITIZE" name="AUTOSANITIZE" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
<field type="ATTACHEX" name="tb_attachauth_attachlist" vttype="1"><field type="ATTACHEX" name="item" vttype="8"/></field>
</ruletype>
<ruletype type="contentchecking" name="tb_contcheck">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="enabled" vttype="11"/>
<field type="PRIORITY" name="PRIORITY" vttype="3"/>
<field type="EXCLUDE" name="excludeusers" vttype="11"/>
<field type="INBOUND" name="checkinbound" vttype="11"/>
<field type="OUTBOUND" name="checkoutbound" vttype="11"/>
<field type="SCANINTERNAL" name="SCANINTERNAL" vttype="11"/>
<field type="SCANFTPHTTP" name="SCANFTPHTTP" vttype="11"/>
<field type="CHKSUBJECT" name="CHKSUBJECT" vttype="11"/>
<field type="WHOLEWORDSUBJ" name="WHOLEWORDSUBJ" vttype="11"/>
<field type="CHKBODY" name="CHKBODY" vttype="11"/>
<field type="WHOLEWORD" name="WHOLEWORD" vttype="11"/>
<field type="ATTCHECKINGMODE" name="ATTCHECKINGMODE" vttype="3"/>
<field type="CHKPGP" name="CHKPGP" vttype="11"/>
<field type="CHKDISPLAYNAME" name="CHKDISPLAYNAME" vttype="11"/>
<field type="AUTOSANITIZE" name="AUTOSANITIZE" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
<field type="ATTACHEX" name="tb_contcheck_attachex" vttype="1"><field type="ATTACHEX" name="ATTACHEX" vttype="8"/></field>
<field type="SUBJECT" name="tb_contcheck_subject_list" vttype="1"><field type="SUBJECT" name="words" vttype="8"/><field type="OPERAND" name="operand" vttype="3"/></field>
<field type="BODY" name="tb_contcheck_body_list" vttype="1"><field type="BODY" name="words" vttype="8"/><field type="OPERAND" name="operand" vttype="3"/></field>
</ruletype>
<ruletype type="advancedfiltering" name="tb_advancedfiltering">
<field type="DISPLAYNAME" name="DISPLAYNAME" vttype="8"/>
<field type="ENABLERULE" name="enabled" vttype="11"/>
<field type="PRIORITY" name="PRIORITY" vttype="3"/>
<field type="EXCLUDE" name="excludeusers" vttype="11"/>
<field type="INBOUND" name="INBOUND" vttype="11"/>
<field type="OUTBOUND" name="OUTBOUND" vttype="11"/>
<field type="SCANINTERNAL" name="SCANINTERNAL" vttype="11"/>
<field type="CHKHEADERS" name="CHKHEADERS" vttype="11"/>
<field type="CHKSUBJECT" name="CHKSUBJECT" vttype="11"/>
<field type="CHKBODY" name="CHKBODY" vttype="11"/>
<field type="CHKATTACHNAME" name="CHKATTACHNAME" vttype="11"/>
<field type="CHKATTACHCONTENT" name="CHKATTACHCONTENT" vttype="11"/>
<field type="STARTSWITH" name="STARTSWITH" vttype="11"/>
<field type="ENDSWITH" name="ENDSWITH" vttype="11"/>
<field type="CONTAINS" name="CONTAINS" vttype="11"/>
<field type="MATCHESEXACTLY" name="MATCHESEXACTLY" vttype="11"/>
<field type="MATCHESREGEX" name="MATCHESREGEX" vttype="11"/>
<field type="SEARCHSTRING" name="SEARCHSTRING" vttype="8"/>
<field type="AUTOSANITIZE" name="AUTOSANITIZE" vttype="11"/>
<field type="ACTIONTYPE" name="ACTIONTYPE" vttype="3"/>
<field type="BLOCK" name="BLOCK" vttype="11"/>
<field type="NOTIFYUSER" name="NOTIFYUSER" vttype="11"/>
<field type="NOTIFYMANAGER" name="NOTIFYMANAGER" vttype="11"/>
<field type="LOG" name="LOG" vttype="11"/>
<field type="LOGFILE" name="LOGFILE" vttype="8"/>
<field type="MOVETOFOLDER" name="MOVETOFOLDER" vttype="8"/>
</ruletype>
</schema>');
-- The rules of a fresh install: the administrator, the Exchange roles, the update proxy, the virus scanning rule that
-- the scan engine names (block and quarantine, notify the administrator), the scan plug-in it reports as (6), the
-- plug-in groups and what the quarantine plug-ins read at start (directory harvesting and LDAP off); the information-store scan, the patch check and reporting (ENABLEREPORTS, as in config.mdb's dledb) are off.
INSERT INTO [tb_general] ([id], [SERIAL], [SMTPSERVER], [SMTPPORT], [MANAGEREMAIL], [SENDTOUSER], [QUARANTINEOPTION], [ENABLEQAF], [ENABLEREPORTS], [UIMODE], [RSSENABLED], [RSSOPMLGUID], [ENABLEQUARAUDIT], [QUARAUDITFNAME], [SMTPSVCINSTANCE])
  VALUES ('<General>', '', '127.0.0.1', 25, 'administrator@contoso.example', '', 0, 0, 0, 0, 0, '', 0, '', 1);
INSERT INTO [tb_exchenv] VALUES ('exchenv', 3, 0, 0, 1, 0, 0, 0, '', '');
INSERT INTO [tb_autoupdate] ([id], [PROXYENABLED], [PROXYSERVER], [PROXYPORT], [PROXYAUTHENABLED], [PROXYUSER], [PROXYPW]) VALUES ('<global>', 0, '', 8080, 0, '', '');
-- The decompression engine's two rules (<4> archive size, <5> compressed files) that 020's translator updates.
INSERT INTO [tb_virusscan] ([id], [DISPLAYNAME], [ENABLERULE], [ENABLED], [EXCLUDE], [ACTIONTYPE], [BLOCK], [NOTIFYUSER], [NOTIFYMANAGER], [LOG], [LOGFILE], [MOVETOFOLDER], [AUTOSANITIZE], [SCANIN], [SCANOUT], [SCANINTERNAL])
  VALUES ('virusscan', 'Virus Scanning', 1, 1, 0, 0, 1, 0, 1, 0, '', '', 0, 1, 1, 1);
INSERT INTO [tb_scanplugins] VALUES ('plugins');
INSERT INTO [tb_scanplugins_scanplugin] ([parent_id], [PLUGIN_ID], [PLUGIN_DISPLAYNAME], [PLUGIN_THREATPRIORITY], [PLUGIN_PARENT_ID], [PLUGIN_USE_PARENT_ID], [PLUGIN_USE_PARENT_DN])
  VALUES ('plugins', 6, 'Virus Scanning Engines', 1, 0, 0, 0);
INSERT INTO [tb_plugingroups] VALUES ('<AntiMalware>', 'AntiMalware', 1);
INSERT INTO [tb_plugingroups] VALUES ('<ContentFiltering>', 'ContentFiltering', 1);
INSERT INTO [tb_plugingroupmembership] VALUES ('<6>', 6, '<AntiMalware>');
INSERT INTO [tb_plugingroupmembership] VALUES ('<13>', 13, '<AntiMalware>');
INSERT INTO [tb_quardirharvest] VALUES ('1', 0, 0, '');
INSERT INTO [tb_ldapsettings] VALUES ('1', 0, '', 389, '', 0, 1, '', '');
INSERT INTO [tb_ews] VALUES ('default', 0, 0, '', 0, 0, 2, 6, 2, 0);
INSERT INTO [tb_patchcheck] VALUES ('<patchcheck>', 0, 24);
INSERT INTO [tb_reportingautopurge] VALUES ('<AutoPurge>', 0, 12);
-- The preferred update site of the global auto-update rule, which the shared settings (general page, DKIM domains) read as a number.
UPDATE [tb_autoupdate] SET [PREFERREDSITE] = '0' WHERE [id] = '<global>';
-- Its one update site (the general page lists an entry of URLLIST for each, named by the centralized constants URLLIST_SRV and URLLIST_PATH).
INSERT INTO [tb_autoupdate_urllist] ([parent_id], [SERVER], [PATH]) VALUES ('<global>', '', '');
-- The e-mail security and decompression rules that their pages read (virusscanlist, virusscan?engine=, trojanengine,
-- decompression, deqoptions?deqrule=n): the engine scanning limits (vse), the engines the list shows (avira, avx, sophos) in
-- their order with their rules and updaters, the trojan and executable scanner (sed) with its updater, and the six
-- decompression checks deq/<1>..<6>. Off until the administrator turns them on; actions: quarantine, notify the administrator.
INSERT INTO [tb_vse] VALUES ('vse', 0, 0, 5);
INSERT INTO [tb_vse_plugins] VALUES ('plugins');
INSERT INTO [tb_vse_plugins_vse_plugin] ([parent_id], [PLUGINNAME], [PLUGINDLL], [REPOSITORYID], [CONCURRENT], [PLUGININDEX], [PLUGINRULEID]) VALUES
  ('plugins', 'Avira AntiVirus', '', 'Avira', 0, 1, 'Rule://virusscan/avira'),
  ('plugins', 'BitDefender AntiVirus', '', 'AVX', 0, 2, 'Rule://virusscan/avx'),
  ('plugins', 'Sophos AntiVirus', '', 'sophos', 0, 3, 'Rule://virusscan/sophos');
INSERT INTO [tb_virusscan] ([id], [DISPLAYNAME], [ENABLERULE], [ENABLED], [EXCLUDE], [ACTIONTYPE], [BLOCK], [NOTIFYUSER], [NOTIFYMANAGER], [LOG], [LOGFILE], [MOVETOFOLDER], [AUTOSANITIZE], [SCANIN], [SCANOUT], [SCANINTERNAL], [SCANINBOUND], [SCANOUTBOUND], [WORDMACRO], [COMPONENTID], [ENABLESANDBOX], [ENABLECRAWLING], [ENABLECLOUD], [CLOUDSENDFILES]) VALUES
  ('avira', 'Avira AntiVirus', 0, 0, 0, 0, 1, 0, 1, 0, '', '', 0, 1, 1, 0, 1, 1, 0, 'Avira', 0, 0, 0, 0),
  ('avx', 'BitDefender AntiVirus', 0, 0, 0, 0, 1, 0, 1, 0, '', '', 0, 1, 1, 0, 1, 1, 0, 'AVX', 0, 0, 0, 0),
  ('sophos', 'Sophos AntiVirus', 0, 0, 0, 0, 1, 0, 1, 0, '', '', 0, 1, 1, 0, 1, 1, 0, 'sophos', 0, 0, 0, 0);
INSERT INTO [tb_autoupdate] ([id], [DISPLAYNAME], [ENABLERULE], [CHECKUPDATES], [INTERVAL], [LASTUPDATE], [ENABLENOTIFYONSUCCESS], [COMPONENTID], [REPID], [BASENAME], [FLAGS]) VALUES
  ('Avira', 'Avira AntiVirus', 0, 0, 60, '', 0, 'Avira', 'Avira', 'Avira', 0),
  ('AVX', 'BitDefender AntiVirus', 0, 0, 60, '', 0, 'AVX', 'AVX', 'AVX', 0),
  ('sophos', 'Sophos AntiVirus', 0, 0, 60, '', 0, 'sophos', 'sophos', 'sophos', 0),
  ('EED', 'Email Exploit Engine', 0, 0, 60, '', 0, 'EED', 'EED', 'EED', 0),
  ('SED', 'Trojan and Executable Scanner', 0, 0, 60, '', 0, 'SED', 'SED', 'SED', 0);
INSERT INTO [tb_sed] VALUES ('sed', 'Trojan and Executable Scanner', 0, 500, 1, 1, 0, 1, 0, 1, 0, '', '');
INSERT INTO [tb_deq] VALUES
  ('<1>', 'Password-protected archives', 0, 0, 1, 0, 1, 0, '', '', 0, 0, 0, 0, 0),
  ('<2>', 'Corrupted archives', 0, 0, 1, 0, 1, 0, '', '', 0, 0, 0, 0, 0),
  ('<3>', 'Archives within archives', 0, 0, 1, 0, 1, 0, '', '', 0, 0, 5, 0, 0),
  ('<4>', 'Size of the uncompressed files', 0, 0, 1, 0, 1, 0, '', '', 0, 0, 0, 104857600, 0),
  ('<5>', 'Number of files in an archive', 0, 0, 1, 0, 1, 0, '', '', 0, 100, 0, 0, 0),
  ('<6>', 'Attachment and content filtering rules', 0, 0, 1, 0, 1, 0, '', '', 0, 0, 0, 0, 0);
