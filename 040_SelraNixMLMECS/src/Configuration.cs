/*
 * The MECS configuration: the in-process object (099) and the remoting component that the remoting
 * host publishes as IConfiguration (URI "MECSConfiguration"). It keeps no store of its own: the
 * rules (administrator, plug-in groups) come from the rules database through ConfigurationService,
 * the user quarantine digest settings from the configuration back end (IRemotingHelper, the settings
 * the quarantine settings page saves); the remoting client rows of the calling program name both.
 * Only the time of the last sent digest is kept here, in the settings folder.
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

        private static object ReadRuleValue(string ruleId, string name)
        {
            IRuleDb rules = new RemotingActivator().GetObject<IRuleDb>();
            IRule rule = rules.Read(ruleId);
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

        public uint ReadRefresh() { throw new NotSupportedException(); }
        public bool WriteRefresh() { throw new NotSupportedException(); }
        public ArrayList GetLocalDomains() { throw new NotSupportedException(); }
        public ArrayList GetPerimeterIPsList() { throw new NotSupportedException(); }
        public string GetSMTPPickupFolder() { throw new NotSupportedException(); }
        public string GetSMTPReplayFolder() { throw new NotSupportedException(); }
        public bool GetIsMailboxServer() { throw new NotSupportedException(); }
        public bool GetIsEdgeServer() { throw new NotSupportedException(); }
        public bool GetIsHubTransportServer() { throw new NotSupportedException(); }
        public bool GetIsUnifiedMessagingServer() { throw new NotSupportedException(); }
        public bool GetIsClientAccessServer() { throw new NotSupportedException(); }
        public int GetModExch() { throw new NotSupportedException(); }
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
        public int GetActionFlag(string id) { throw new NotSupportedException(); }
        public string GetForwardToEmail(string id) { throw new NotSupportedException(); }
        public string GetMoveToFolder(string id) { throw new NotSupportedException(); }
        public void GetMoveToExchangeUsernamePassword(out string user, out string password) { throw new NotSupportedException(); }
        public int GetEDTNotperimetersmtp() { throw new NotSupportedException(); }
        public DNS_Server GetDNSServer() { throw new NotSupportedException(); }
        public Proxy_Settings GetProxySettings() { throw new NotSupportedException(); }
        public bool GetIsReportingDBRetentionEnabled() { throw new NotSupportedException(); }
        public int GetReportingDBRetentionPeriod() { throw new NotSupportedException(); }
        public string[] GetQuarantineAdministrators() { throw new NotSupportedException(); }
        public void AddToWhitelist(string sEmail, int type) { throw new NotSupportedException(); }
        public ArrayList GetListServerAddresses() { throw new NotSupportedException(); }
        public void SetIsUserQuarEnabled(bool bVal) { throw new NotSupportedException(); }
        public void SetLocalDomains(ArrayList domains) { throw new NotSupportedException(); }
        public void SetPerimeterIPsList(ArrayList domains) { throw new NotSupportedException(); }
        public void SetSMTPPickupFolder(string pickupfolder) { throw new NotSupportedException(); }
        public void SetSMTPReplayFolder(string pickupfolder) { throw new NotSupportedException(); }
        public void SetIsMailboxServer(bool bVal) { throw new NotSupportedException(); }
        public void SetIsEdgeServer(bool bVal) { throw new NotSupportedException(); }
        public void SetIsHubTransportServer(bool bVal) { throw new NotSupportedException(); }
        public void SetIsUnifiedMessagingServer(bool bVal) { throw new NotSupportedException(); }
        public void SetIsClientAccessServer(bool bVal) { throw new NotSupportedException(); }
        public void SetModExch(int Val) { throw new NotSupportedException(); }
        public void SetModRole(int Val) { throw new NotSupportedException(); }
        public void SetDLEDBackend(int id, int val) { throw new NotSupportedException(); }
        public void SetDLEDBType(int id, int val) { throw new NotSupportedException(); }
        public void SetDLEDBPath(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBServer(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBDatabase(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBUser(int id, string val) { throw new NotSupportedException(); }
        public void SetDLEDBPass(int id, string val) { throw new NotSupportedException(); }
        public void SetActionFlag(string id, int val) { throw new NotSupportedException(); }
        public void SetForwardToEmail(string id, string val) { throw new NotSupportedException(); }
        public void SetMoveToFolder(string id, string val) { throw new NotSupportedException(); }
        public void SetMoveToExchangeUsernamePassword(string user, string password) { throw new NotSupportedException(); }
        public void SetEDTNotperimetersmtp(int val) { throw new NotSupportedException(); }
        public void SetMAXPerimeters(int iVal) { throw new NotSupportedException(); }
        public void SetDNSServer(DNS_Server dns) { throw new NotSupportedException(); }
        public void SetProxySettings(Proxy_Settings ps) { throw new NotSupportedException(); }
        public void AddToWhitelistMIMEFROM(string sEmail) { throw new NotSupportedException(); }
        public void AddToWhitelistSender(string sEmail) { throw new NotSupportedException(); }
        public void SetQuarSiteId(int iSiteId) { throw new NotSupportedException(); }
        public void SetQuarURL(int iSiteId, string url) { throw new NotSupportedException(); }
        public void SetQuarantinePath(string quarantinePath) { throw new NotSupportedException(); }
    }
}
