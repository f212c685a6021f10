/*
 * The MECS configuration: the in-process object (099) and the remoting component that the remoting
 * host publishes as IConfiguration (URI "MECSConfiguration"). It keeps no store of its own: the
 * rules (administrator, plug-in groups) come from the rules database through ConfigurationService,
 * the user quarantine digest settings from the configuration back end (IRemotingHelper, the settings
 * the quarantine settings page saves); the remoting client rows of the calling program name both.
 * Only the time of the last sent digest is kept here, in the settings folder. The post-install wizard's
 * SMTP folders, Exchange roles, move-to-Exchange account and proxy are rules (general, exchenv,
 * autoupdate/<global>); its DNS server, perimeter servers (with the not-perimeter and
 * maximum-perimeters switches), user quarantine report switch and quarantine URL go to the configuration
 * back end (the settings its DNS, perimeter SMTP and quarantine pages show); its local domains (the list
 * general.aspx shows, with the general rule's copy) and the anti-spam actions by filter id (flag,
 * forward-to address, move-to folder) to the suite's anti-spam configuration (MailEssentials.Configuration
 * under the app setting SuitePath).
 * Members that no built caller uses are not supported.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using MEC;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEConfig = MailEssentials.Configuration;

namespace SelraNix.ML.MECS
{
    public partial class Configuration : MarshalByRefObject, IConfiguration, global::ML.Remoting.IRemotingComponent
    {
        private static string configDir = AppDomain.CurrentDomain.BaseDirectory;

        public bool Init(string configDir)
        {
            if (!string.IsNullOrEmpty(configDir))
                Configuration.configDir = configDir;
            return true;
        }

        public void UnInit()
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string LastSentDigestFile
        {
            get { return Path.Combine(configDir, "QuarDigestLastSent.txt"); }
        }

        private static QuarantineSettingsUserSettingsObj UserQuar()
        {
            return new RemotingActivator().GetObject<IRemotingHelper>().GetQuarantineSettingsUserSettings();
        }

        private static IRemotingHelper Backend()
        {
            return new RemotingActivator().GetObject<IRemotingHelper>();
        }

        /// <summary>Reads the back end's perimeter SMTP settings, lets change change them, and saves them.</summary>
        private static void UpdatePerimeters(Action<PerimeterSMTPServersObj> change)
        {
            IRemotingHelper backend = Backend();
            PerimeterSMTPServersObj info = backend.GetPerimeterSMTPInfo();
            change(info);
            backend.SetPerimeterSMTPInfo(info);
        }

        /// <summary>Reads the back end's quarantine settings, lets change change them, and saves them.</summary>
        private static void UpdateQuarantineSettings(Action<QuarantineSettingsObj> change)
        {
            IRemotingHelper backend = Backend();
            QuarantineSettingsObj qs = backend.GetQuarantineSettings();
            change(qs);
            backend.SaveQuarantineSettings(qs);
        }

        private static MEConfig.IConfiguration Suite()
        {
            return MEConfig.ConfigurationFactory.Open(System.Configuration.ConfigurationManager.AppSettings["SuitePath"] ?? AppDomain.CurrentDomain.BaseDirectory);
        }

        private const string MoveToExchUser = "MOVETOEXCHUSER";
        private const string MoveToExchPassword = "MOVETOEXCHPW";

        private const string GeneralRule = "Rule://general/<General>";
        private const string ExchEnvRule = "Rule://exchenv/exchenv";
        private const string ProxyRule = "Rule://autoupdate/<global>";

        private static IRuleDb Rules()
        {
            return new RemotingActivator().GetObject<IRuleDb>();
        }

        private static void WriteRuleValue(string ruleId, string name, object value)
        {
            IRuleDb rules = Rules();
            IRule rule = rules.Read(ruleId);
            rule.SetValue(name, value);
            rules.Write(rule, false);
            rule.Close();
        }

        private static object ReadRuleValue(string ruleId, string name)
        {
            IRule rule = Rules().Read(ruleId);
            try
            {
                return rule.GetValue(name);
            }
            finally
            {
                rule.Close();
            }
        }

        public string GetAdministrator()
        {
            return System.Convert.ToString(ReadRuleValue("Rule://general/<General>", GENERAL.MANAGEREMAIL));
        }

        public int GetPluginGroupMembership(int pluginid)
        {
            string group = System.Convert.ToString(ReadRuleValue(string.Format("Rule://{0}/<{1}>", RULETYPES.PLUGINGROUPMEMBERSHIP, pluginid), PLUGINGROUPMEMBERSHIP.PLUGINGROUPID));
            return int.Parse(group.Trim('<', '>'), CultureInfo.InvariantCulture);
        }

        public bool GetPluginGroupEnabled(int plugingroupid)
        {
            return System.Convert.ToBoolean(ReadRuleValue(string.Format("Rule://{0}/<{1}>", RULETYPES.PLUGINGROUPS, plugingroupid), PLUGINGROUPS.ENABLED));
        }

        public bool GetIsUserQuarEnabled()
        {
            return UserQuar().SendUserQuarantineReports;
        }

        public string[] GetQuarantineUserScheduling()
        {
            return UserQuar().SendUserQuarantineSchedule;
        }

        public int GetUserQuarUseUsersInList()
        {
            return UserQuar().UserToReceiveReport;
        }

        /// <summary>The addresses of the user list; those the settings page marked for deletion are not in it.</summary>
        public string[] GetQuarantineUserList()
        {
            QuarantineSettingsUserSettingsObj settings = UserQuar();
            if (settings.Emails == null)
                return null;
            return settings.Emails.Where(e => e.ActionToDo != EmailAction.Delete).Select(e => e.EmailAddress).ToArray();
        }

        public string GetQuarantineURL()
        {
            return UserQuar().QuarantineUrl;
        }

        /// <summary>When the last digest went out; before the first one, the earliest time.</summary>
        public DateTime GetLastSentQuarDigest()
        {
            if (!File.Exists(LastSentDigestFile))
                return DateTime.MinValue;
            return DateTime.Parse(File.ReadAllText(LastSentDigestFile), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        public void SetLastSentQuarDigest(DateTime dt)
        {
            File.WriteAllText(LastSentDigestFile, dt.ToString("o", CultureInfo.InvariantCulture));
        }

        public uint ReadRefresh() { return System.Convert.ToUInt32(Rules().GetDBValue(ConfigurationService.DBVALUE_UPDATENO)); }
        public bool WriteRefresh() { Rules().TriggerUSNUpdate(); return true; }
        public ArrayList GetLocalDomains()
        {
            ArrayList domains = new ArrayList();
            using (MEConfig.IConfiguration suite = Suite())
                foreach (MEConfig.Sections.LocalDomain domain in suite.LocalDomains)
                    domains.Add(domain.Domain);
            return domains;
        }
        public ArrayList GetPerimeterIPsList()
        {
            ArrayList ips = new ArrayList();
            foreach (PerimeterSMTPServer server in Backend().GetPerimeterSMTPInfo().PerimeterSMTPServers)
                ips.Add(server.Server);
            return ips;
        }
        public string GetSMTPPickupFolder() { return System.Convert.ToString(ReadRuleValue(GeneralRule, GENERAL.PICKUPDIRECTORYPATH)); }
        public string GetSMTPReplayFolder() { return System.Convert.ToString(ReadRuleValue(GeneralRule, GENERAL.REPLAYDIRECTORYPATH)); }
        public bool GetIsMailboxServer() { return System.Convert.ToBoolean(ReadRuleValue(ExchEnvRule, EXCHENV.ISMAILBOXSERVER)); }
        public bool GetIsEdgeServer() { return System.Convert.ToBoolean(ReadRuleValue(ExchEnvRule, EXCHENV.ISEDGESERVER)); }
        public bool GetIsHubTransportServer() { return System.Convert.ToBoolean(ReadRuleValue(ExchEnvRule, EXCHENV.ISHUBTRANSPORTSERVER)); }
        public bool GetIsUnifiedMessagingServer() { return System.Convert.ToBoolean(ReadRuleValue(ExchEnvRule, EXCHENV.ISUNIFIEDMESSAGINGSERVER)); }
        public bool GetIsClientAccessServer() { return System.Convert.ToBoolean(ReadRuleValue(ExchEnvRule, EXCHENV.ISCLIENTACCESSSERVER)); }
        public int GetModExch() { return System.Convert.ToInt32(ReadRuleValue(ExchEnvRule, EXCHENV.MODEXCH)); }
        public int GetModRole() { throw new NotSupportedException(); }
        public int GetDLEDBackend(int id) { throw new NotSupportedException(); }
        public int GetDLEDBType(int id) { throw new NotSupportedException(); }
        public string GetDLEDBPath(int id) { throw new NotSupportedException(); }
        public string GetDLEDBServer(int id) { throw new NotSupportedException(); }
        public string GetDLEDBDatabase(int id) { throw new NotSupportedException(); }
        public string GetDLEDBUser(int id) { throw new NotSupportedException(); }
        public string GetDLEDBPass(int id) { throw new NotSupportedException(); }
        public byte GetAdminDigestProperty(AdminDigest adminDigest) { throw new NotSupportedException(); }
        public byte GetUserDigestProperty(UserDigest userDigest) { throw new NotSupportedException(); }
        public ArrayList GetUsersList() { throw new NotSupportedException(); }
        public string GetSerialNumber() { throw new NotSupportedException(); }
        public bool GetIsLogRotationEnabled() { throw new NotSupportedException(); }
        public LogRotationCriteria GetLogRotationCriteria() { throw new NotSupportedException(); }
        public int GetLogRotationLimit() { throw new NotSupportedException(); }
        public string GetQuarantinePath() { throw new NotSupportedException(); }
        public int GetQuarantineRetentionDays() { throw new NotSupportedException(); }
        public bool GetUserQuarPreview() { throw new NotSupportedException(); }
        public int GetQuarSiteId() { throw new NotSupportedException(); }
        public string GetQuarVirtualDirName() { throw new NotSupportedException(); }
        public int GetActionFlag(string id) { using (MEConfig.IConfiguration suite = Suite()) return (int)suite.AntispamAction[id].Actions; }
        public string GetForwardToEmail(string id) { using (MEConfig.IConfiguration suite = Suite()) return suite.AntispamAction[id].ForwardToEmailAddress; }
        public string GetMoveToFolder(string id) { using (MEConfig.IConfiguration suite = Suite()) return suite.AntispamAction[id].MoveToFolder; }
        public void GetMoveToExchangeUsernamePassword(out string user, out string password)
        {
            IRule rule = Rules().Read(ExchEnvRule);
            user = System.Convert.ToString(rule.GetValue(MoveToExchUser));
            password = System.Convert.ToString(rule.GetValue(MoveToExchPassword));
            rule.Close();
        }
        /// <summary>1 when this server is not the perimeter: the perimeter servers receive and forward to it.</summary>
        public int GetEDTNotperimetersmtp() { return Backend().GetPerimeterSMTPInfo().PerimeterSMTPRecieveType == PerimeterSMTPRecieveType.RecieveAndForward ? 1 : 0; }
        public DNS_Server GetDNSServer()
        {
            DNSServerObj info = Backend().GetDNSInfo();
            DNS_Server dns = new DNS_Server();
            dns.Use_Default = info.DNSType == DNSType.Default;
            dns.Name = info.SpecifiedDNS;
            return dns;
        }
        public Proxy_Settings GetProxySettings()
        {
            IRule rule = Rules().Read(ProxyRule);
            Proxy_Settings ps = new Proxy_Settings();
            ps.Enabled = System.Convert.ToBoolean(rule.GetValue(AUTOUPDATE.PROXYENABLED));
            ps.Address = System.Convert.ToString(rule.GetValue(AUTOUPDATE.PROXYSERVER));
            ps.Port = System.Convert.ToInt32(rule.GetValue(AUTOUPDATE.PROXYPORT));
            ps.Use_Credentials = System.Convert.ToBoolean(rule.GetValue(AUTOUPDATE.PROXYAUTHENABLED));
            ps.Username = System.Convert.ToString(rule.GetValue(AUTOUPDATE.PROXYUSER));
            ps.Password = System.Convert.ToString(rule.GetValue(AUTOUPDATE.PROXYPW));
            rule.Close();
            return ps;
        }
        public bool GetIsReportingDBRetentionEnabled() { throw new NotSupportedException(); }
        public int GetReportingDBRetentionPeriod() { throw new NotSupportedException(); }
        public string[] GetQuarantineAdministrators() { throw new NotSupportedException(); }
        public void AddToWhitelist(string sEmail, int type) { throw new NotSupportedException(); }
        public ArrayList GetListServerAddresses() { throw new NotSupportedException(); }
        public void SetIsUserQuarEnabled(bool bVal) { UpdateQuarantineSettings(qs => qs.UserSettingsObj.SendUserQuarantineReports = bVal); }
        public void SetLocalDomains(ArrayList domains)
        {
            using (MEConfig.IConfiguration suite = Suite())
            {
                suite.LocalDomains.Clear();
                foreach (object domain in domains)
                    suite.LocalDomains.Add(System.Convert.ToString(domain));
            }
        }
        /// <summary>The perimeter servers become the given addresses; the receive mode and the filter switch stay.</summary>
        public void SetPerimeterIPsList(ArrayList domains)
        {
            UpdatePerimeters(info =>
            {
                info.PerimeterSMTPServers = new System.Collections.Generic.List<PerimeterSMTPServer>();
                foreach (object ip in domains)
                    info.PerimeterSMTPServers.Add(new PerimeterSMTPServer { Server = System.Convert.ToString(ip), Description = string.Empty });
            });
        }
        public void SetSMTPPickupFolder(string pickupfolder) { WriteRuleValue(GeneralRule, GENERAL.PICKUPDIRECTORYPATH, pickupfolder); }
        public void SetSMTPReplayFolder(string pickupfolder) { WriteRuleValue(GeneralRule, GENERAL.REPLAYDIRECTORYPATH, pickupfolder); }
        public void SetIsMailboxServer(bool bVal) { WriteRuleValue(ExchEnvRule, EXCHENV.ISMAILBOXSERVER, bVal); }
        public void SetIsEdgeServer(bool bVal) { WriteRuleValue(ExchEnvRule, EXCHENV.ISEDGESERVER, bVal); }
        public void SetIsHubTransportServer(bool bVal) { WriteRuleValue(ExchEnvRule, EXCHENV.ISHUBTRANSPORTSERVER, bVal); }
        public void SetIsUnifiedMessagingServer(bool bVal) { WriteRuleValue(ExchEnvRule, EXCHENV.ISUNIFIEDMESSAGINGSERVER, bVal); }
        public void SetIsClientAccessServer(bool bVal) { WriteRuleValue(ExchEnvRule, EXCHENV.ISCLIENTACCESSSERVER, bVal); }
        public void SetModExch(int Val) { WriteRuleValue(ExchEnvRule, EXCHENV.MODEXCH, Val); }
        public void SetModRole(int Val) { throw new NotSupportedException(); }
        public void SetDLEDBackend(int id, int val) { throw new NotSupportedException(); }
        public void SetDLEDBType(int id, int val) { throw new NotSupportedException(); }
        public void SetDLEDBPath(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBServer(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBDatabase(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBUser(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBPass(int id, string val) { throw new NotSupportedException(); }
        public void SetActionFlag(string id, int val) { using (MEConfig.IConfiguration suite = Suite()) suite.AntispamAction[id].Actions = (MEConfig.Model.AntispamAction)val; }
        public void SetForwardToEmail(string id, string val) { using (MEConfig.IConfiguration suite = Suite()) suite.AntispamAction[id].ForwardToEmailAddress = val; }
        public void SetMoveToFolder(string id, string val) { using (MEConfig.IConfiguration suite = Suite()) suite.AntispamAction[id].MoveToFolder = val; }
        public void SetMoveToExchangeUsernamePassword(string user, string password)
        {
            IRuleDb rules = Rules();
            IRule rule = rules.Read(ExchEnvRule);
            rule.SetValue(MoveToExchUser, user);
            rule.SetValue(MoveToExchPassword, password);
            rules.Write(rule, false);
            rule.Close();
        }
        public void SetEDTNotperimetersmtp(int val)
        {
            UpdatePerimeters(info => info.PerimeterSMTPRecieveType = val == 1 ? PerimeterSMTPRecieveType.RecieveAndForward : PerimeterSMTPRecieveType.OnlyRecieve);
        }
        public void SetMAXPerimeters(int iVal) { UpdatePerimeters(info => info.IsFilteredByMax = iVal != 0); }
        public void SetDNSServer(DNS_Server dns)
        {
            DNSServerObj info = new DNSServerObj();
            info.DNSType = dns.Use_Default ? DNSType.Default : DNSType.Specified;
            info.SpecifiedDNS = dns.Use_Default ? string.Empty : dns.Name;
            Backend().SetDNSInfo(info);
        }
        public void SetProxySettings(Proxy_Settings ps)
        {
            IRuleDb rules = Rules();
            IRule rule = rules.Read(ProxyRule);
            rule.SetValue(AUTOUPDATE.PROXYENABLED, ps.Enabled);
            rule.SetValue(AUTOUPDATE.PROXYSERVER, ps.Address);
            rule.SetValue(AUTOUPDATE.PROXYPORT, ps.Port);
            rule.SetValue(AUTOUPDATE.PROXYAUTHENABLED, ps.Use_Credentials);
            rule.SetValue(AUTOUPDATE.PROXYUSER, ps.Username);
            rule.SetValue(AUTOUPDATE.PROXYPW, ps.Password);
            rules.Write(rule, false);
            rule.Close();
        }
        public void AddToWhitelistMIMEFROM(string sEmail) { throw new NotSupportedException(); }
        public void AddToWhitelistSender(string sEmail) { throw new NotSupportedException(); }
        public void SetQuarSiteId(int iSiteId) { throw new NotSupportedException(); }
        /// <summary>The quarantine's URL, which the user digests link to.</summary>
        public void SetQuarURL(int iSiteId, string url) { UpdateQuarantineSettings(qs => qs.UserSettingsObj.QuarantineUrl = url); }
        public void SetQuarantinePath(string quarantinePath) { throw new NotSupportedException(); }
    }
}
