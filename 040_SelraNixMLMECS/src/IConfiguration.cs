/*
 * Declares the settings contract for a component configured around SMTP folders, server roles,
 * quarantine, digests and log rotation. It consists of serializable holder classes with only
 * fields, one interface of getters and setters, and enums whose numeric values select digest
 * properties and rotation modes. The holder classes contain no logic, so range and null handling
 * rests with whatever implements IConfiguration. Most settings appear as a Get/Set pair, and some
 * are keyed by an int or string id.
 */
namespace SelraNix.ML.MECS
{
    using System;
    using System.Collections;

    /// <summary>
    /// Serializable lets the runtime's serializers persist the instance together with its public
    /// fields; no field is validated, so a null Name can be stored and read back.
    /// </summary>
    [Serializable]
    public class DNS_Server
    {
        public string Name;
        public bool Use_Default;
    }

    [Serializable]
    public class Proxy_Settings
    {
        public bool Enabled;
        public string Address;
        public int Port;
        public bool Use_Credentials;
        public string Username;
        public string Password;
        /// <summary>
        /// Type is a bare int with no enum tied to it in this file, so producers and consumers of
        /// these settings must agree on its values.
        /// </summary>
        public int Type;
    }

    [Serializable]
    public class EDT
    {
        public int NotPerimeterSMTP;
        public int UseMAXPerimeters;
    }

    [Serializable]
    public class Quarantine
    {
        public string DBPath;
        public int RetentionDays;
        public bool IsUserQuarEnabled;
        public bool UserQuarPreview;
        /// <summary>
        /// The string arrays in this class stay null, not empty, until assigned, so readers should
        /// check them before iterating.
        /// </summary>
        public string[] UserQuarSched;
        public int UserQuarUseUsersInList;
        public int SiteId;
        public string VirtualDirName;
        /// <summary>
        /// DateTime is a struct, so an unassigned LastSentDigest holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime LastSentDigest;
        public string[] QuarantineUserList;
        public string QuarURL;
        public string[] QuarantineAdministrators;
    }

    [Serializable]
    public class LogRotation
    {
        public bool IsLogRotationEnabled;
        /// <summary>
        /// The criteria are stored as an int, but GetLogRotationCriteria returns the
        /// LogRotationCriteria enum; casting any int to an enum succeeds, so a stored value other
        /// than 0, 1 or 10 would come back as an unnamed enum value.
        /// </summary>
        public int LogRotationCriteria;
        public int LogRotationLimit;
    }

    public interface IConfiguration
    {
        uint ReadRefresh();

        bool WriteRefresh();

        /// <summary>
        /// ArrayList is non-generic, so elements come back as object and each one must be cast; the
        /// matching setters accept any object contents.
        /// </summary>
        ArrayList GetLocalDomains();
        ArrayList GetPerimeterIPsList();
        string GetSMTPPickupFolder();
        string GetSMTPReplayFolder();
        bool GetIsMailboxServer();
        bool GetIsEdgeServer();
        bool GetIsHubTransportServer();
        bool GetIsUnifiedMessagingServer();
        bool GetIsClientAccessServer();
        int GetModExch();
        int GetModRole();
        /// <summary>
        /// The DLEDB accessors take an int id and have matching Set methods below; the range of
        /// valid ids is left to the implementation.
        /// </summary>
        int GetDLEDBackend(int id);
        int GetDLEDBType(int id);
        string GetDLEDBPath(int id);
        string GetDLEDBServer(int id);
        string GetDLEDBDatabase(int id);
        string GetDLEDBUser(int id);
        string GetDLEDBPass(int id);
        string GetAdministrator();
        /// <summary>
        /// Each digest family is read through a single byte-returning call selected by enum.
        /// AdminDigest spans 0 to 6 and UserDigest spans 7 to 15, so the two never collide when
        /// cast to int; for example, AdminDigest.Format is 6 and UserDigest.Enabled is 7.
        /// </summary>
        byte GetAdminDigestProperty(AdminDigest adminDigest);
        byte GetUserDigestProperty(UserDigest userDigest);
        ArrayList GetUsersList();
        string GetSerialNumber();

        bool GetIsLogRotationEnabled();
        LogRotationCriteria GetLogRotationCriteria();
        int GetLogRotationLimit();

        bool GetIsUserQuarEnabled();
        string GetQuarantinePath();
        int GetQuarantineRetentionDays();
        string[] GetQuarantineUserScheduling();
        bool GetUserQuarPreview();
        int GetUserQuarUseUsersInList();
        string[] GetQuarantineUserList();
        int GetQuarSiteId();
        string GetQuarVirtualDirName();
        string GetQuarantineURL();
        DateTime GetLastSentQuarDigest();

        int GetActionFlag(string id);
        string GetForwardToEmail(string id);
        string GetMoveToFolder(string id);
        /// <summary>
        /// C# requires every implementation to assign both out parameters before returning; the
        /// matching setter takes the same pair in the same order.
        /// </summary>
        void GetMoveToExchangeUsernamePassword(out string user, out string password);

        int GetEDTNotperimetersmtp();

        DNS_Server GetDNSServer();
        Proxy_Settings GetProxySettings();

        bool GetIsReportingDBRetentionEnabled();
        int GetReportingDBRetentionPeriod();

        string[] GetQuarantineAdministrators();

        int GetPluginGroupMembership(int pluginid);
        bool GetPluginGroupEnabled(int plugingroupid);

		void AddToWhitelist(string sEmail, int type);

        ArrayList GetListServerAddresses();

        void SetIsUserQuarEnabled(bool bVal);
       
        void SetLocalDomains(ArrayList domains);
        void SetPerimeterIPsList(ArrayList domains);
        void SetSMTPPickupFolder(string pickupfolder);
        void SetSMTPReplayFolder(string pickupfolder);
        void SetIsMailboxServer(bool bVal);
        void SetIsEdgeServer(bool bVal);
        void SetIsHubTransportServer(bool bVal);
        void SetIsUnifiedMessagingServer(bool bVal);
        void SetIsClientAccessServer(bool bVal);
        void SetModExch(int Val);
        void SetModRole(int Val);
        void SetDLEDBackend(int id,int val);
        void SetDLEDBType(int id,int val);
        void SetDLEDBPath(int id,string val);
        void SetDLEDBServer(int id,string val);
        void SetDLEDBDatabase(int id,string val);
        void SetDLEDBUser(int id,string val);
        void SetDLEDBPass(int id,string val);

        void SetActionFlag(string id,int val);
        void SetForwardToEmail(string id,string val);
        void SetMoveToFolder(string id,string val);
        void SetMoveToExchangeUsernamePassword(string user, string password);

        void SetEDTNotperimetersmtp(int val);
        void SetMAXPerimeters(int iVal);

        void SetDNSServer(DNS_Server dns);
        void SetProxySettings(Proxy_Settings ps);

        void AddToWhitelistMIMEFROM(string sEmail);
        void AddToWhitelistSender(string sEmail);

        void SetQuarSiteId(int iSiteId);
        /// <summary>
        /// Unlike GetQuarantineURL, which takes no argument, this setter is given a site id
        /// together with the URL.
        /// </summary>
        void SetQuarURL(int iSiteId, string url);
        void SetLastSentQuarDigest(DateTime dt);
        void SetQuarantinePath(string quarantinePath);
    }

    /// <summary>
    /// Numbering runs from 7 to 15 without gaps, picking up where AdminDigest ends.
    /// </summary>
    public enum UserDigest
    {
        Enabled = 7,
        When = 8,
        Day = 9,
        Time = 10,
        Counts = 11,
        Distribution = 12,
        List = 13,
        Format = 14,
        Reciplist = 15
    }

    public enum AdminDigest
    {
        Enabled = 0,
        When = 1,
        Day = 2,
        Time = 3,
        Counts = 4,
        Distribution = 5,
        Format = 6
    }

    public enum LogRotationCriteria
    {
        BasedOnTimePeriod = 0,
        BasedOnFileSize = 1,
        /// <summary>
        /// Error is 10 rather than the next free value, so it differs from both real criteria; a
        /// switch that handles only 0 and 1 needs a default branch to catch it.
        /// </summary>
        Error = 10
    }

    public enum LogRotationTimePeriod
    {
        /// <summary>
        /// Daily, Weekly and Monthly take the values 0, 1 and 2 in that order; no member of
        /// IConfiguration takes or returns this enum.
        /// </summary>
        Daily = 0,
        Weekly = 1,
        Monthly = 2
    }

}
