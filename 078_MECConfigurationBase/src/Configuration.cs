using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace MEC.Configuration.Base
{
    /// <summary>
    ///  Active Directory Import & Synchronization Settings
    /// </summary>
    [Serializable]
    public class ADSettings : IEquatable<ADSettings>
    {
        /// <summary>
        /// true:MEC local AD, false:Remote AD
        /// </summary>
        public bool IsLocalAD { get; set; }

        /// <summary>
        /// Remote Active Directory account info
        /// </summary>
        public RemoteAD RemoteAD { get; set; }

        #region Object Overrides

        /// <summary>
        /// Compares again any typed object for equality of value
        /// </summary>
        /// <param name="other">object to compare against</param>
        /// <returns>true or false</returns>
        public bool Equals(ADSettings other)
        {
            if ((object)other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return IsLocalAD.Equals(other.IsLocalAD) &&
                Equals(RemoteAD, other.RemoteAD);          
        }

        /// <summary>
        /// Compares against any referenced object for equality of value
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>true or false</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            var objTyped = obj as ADSettings;
            return (objTyped != null) && Equals(objTyped);
        }

        /// <summary>
        /// Hash code generator based on instance property values
        /// </summary>
        /// <returns>integer hash code</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = IsLocalAD.GetHashCode();
                result = (result * 397) ^
                    (RemoteAD != null ? RemoteAD.GetHashCode() : 0);
                return result;
            }
        }

        /// <summary>
        /// Equality comparison operator that simply calls the custom object instance
        /// <see cref="Equals(object)"/> method.
        /// </summary>
        /// <param name="left">left side of the comparisson</param>
        /// <param name="right">right side of the comparisson</param>
        /// <returns>true or false</returns>
        public static bool operator ==(ADSettings left, ADSettings right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Unequality comparison operator that simply calls the custom object
        /// instance <see cref="Equals(object)"/> method and negates it.
        /// </summary>
        /// <param name="left">left side of the comparisson</param>
        /// <param name="right">right side of the comparisson</param>
        /// <returns>true or false</returns>
        public static bool operator !=(ADSettings left, ADSettings right)
        {
            return !Equals(left, right);
        }

        #endregion
    }

    /// <summary>
    /// Remote Active Directory object for Import & Synchronization 
    /// </summary>
    [Serializable]
    public class RemoteAD : IEquatable<RemoteAD>
    {
        /// <summary>
        /// Remote AD server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// AD server username 
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// AD server password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// AD server port number 
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// AD server SSL enabled or not 
        /// </summary>
        public bool IsSSL { get; set; }

        /// <summary>
        /// Is Remote AD a LANDETRO Directory
        /// </summary>
        public bool IsLANDETRODirectory { get; set; }

        #region Object Overrides

        /// <summary>
        /// Compares again any typed object for equality of value
        /// </summary>
        /// <param name="other">object to compare against</param>
        /// <returns>true or false</returns>
        public bool Equals(RemoteAD other)
        {
            if ((object)other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return string.Equals(Server, other.Server) &&
                   string.Equals(Username, other.Username) &&
                   Port == other.Port &&
                   string.Equals(Password, other.Password) &&
                   IsSSL.Equals(other.IsSSL) &&
                   IsLANDETRODirectory.Equals(other.IsLANDETRODirectory);
        }

        /// <summary>
        /// Compares against any referenced object for equality of value
        /// </summary>
        /// <param name="obj">object to compare</param>
        /// <returns>true or false</returns>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            var objTyped = obj as RemoteAD;
            return (objTyped != null) && Equals(objTyped);
        }

        /// <summary>
        /// Hash code generator based on instance property values
        /// </summary>
        /// <returns>integer hash code</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (Server != null ? Server.GetHashCode() : 0);
                result = (result * 397) ^ (Username != null ? Username.GetHashCode() : 0);
                result = (result * 397) ^ Port;
                result = (result * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                result = (result * 397) ^ (IsSSL.GetHashCode());
                result = (result * 397) ^ (IsLANDETRODirectory.GetHashCode());
                return result;
            }
        }   

        /// <summary>
        /// Equality comparison operator that simply calls the custom object instance
        /// <see cref="Equals(object)"/> method.
        /// </summary>
        /// <param name="left">left side of the comparisson</param>
        /// <param name="right">right side of the comparisson</param>
        /// <returns>true or false</returns>
        public static bool operator ==(RemoteAD left, RemoteAD right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Unequality comparison operator that simply calls the custom object
        /// instance <see cref="Equals(object)"/> method and negates it.
        /// </summary>
        /// <param name="left">left side of the comparisson</param>
        /// <param name="right">right side of the comparisson</param>
        /// <returns>true or false</returns>
        public static bool operator !=(RemoteAD left, RemoteAD right)
        {
            return !Equals(left, right);
        }

        #endregion
    }


    /// <summary>
    /// Automatic Product Update object
    /// </summary>
    [Serializable]
    [MessageContract]
    public class AutoUpdate
    {
        /// <summary>
        /// Updater rule ID
        /// </summary>
        [MessageHeader]
        public virtual string ID { get; set; }

        /// <summary>
        /// Enable or Disable this updater rule
        /// </summary>
        [MessageHeader]
        public virtual bool EnableRule { get; set; }

        /// <summary>
        /// Interval to check for updates
        /// </summary>
        [MessageHeader]
        public virtual int Interval { get; set; }

        /// <summary>
        /// Enable update notifications
        /// </summary>
        [MessageHeader]
        public virtual bool EnableNotifyOnSuccess { get; set; }

        /// <summary>
        /// Enable to check for updates instantly
        /// </summary>
        [MessageHeader]
        public virtual bool CheckUpdates { get; set; }
    }

    /// <summary>
    /// DNS Server Settings
    /// </summary>
    [Serializable]
    public class DNSServerObj
    {
        /// <summary>
        /// DNS Server Type
        /// </summary>
        public DNSType DNSType { get; set; }

        /// <summary>
        /// Specified DNS
        /// </summary>
        public string SpecifiedDNS { get; set; }
    }

    /// <summary>
    /// General Options Settings
    /// </summary>
    [Serializable]
    public class GeneralObj
    {
        /// <summary>
        /// Enable reason in block notification
        /// </summary>
        public bool IsEnabledBlockReason { get; set; }
    }

    /// <summary>
    /// Scanning public folders interval
    /// </summary>
    [Serializable]
    public class PublicFolderScanningObj
    {
        /// <summary>
        /// Enable Public Folder Scanning
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Interval
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Public folder polling type
        /// </summary>
        public PublicFolderPollingType PublicFolderPollingType { get; set; }

        /// <summary>
        /// Public folder settings IMAP
        /// </summary>
        public PublicFolderIMAP PublicFolderIMAP { get; set; }

        /// <summary>
        /// Public folder settings Web DAV
        /// </summary>
        public PublicFolderWebDAV PublicFolderWebDAV { get; set; }

        /// <summary>
        /// Public folder settings Web Services
        /// </summary>
        public PublicFolderWebServices PublicFolderWebServices { get; set; }

        /// <summary>
        /// Is Exchange 2003
        /// </summary>
        public bool IsExchange2003 { get; set; }

    }

    /// <summary>
    /// Public Folder IMAP Settings
    /// </summary>
    [Serializable]
    public class PublicFolderIMAP
    {
        /// <summary>
        /// Server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Use SSL
        /// </summary>
        public bool IsUseSSL { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Public Folder WebDAV Settings
    /// </summary>
    [Serializable]
    public class PublicFolderWebDAV
    {
        /// <summary>
        /// Server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// OWA Domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Use SSL
        /// </summary>
        public bool IsUseSSL { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Public Folder Web Services Settings
    /// </summary>
    [Serializable]
    public class PublicFolderWebServices
    {
        /// <summary>
        /// Server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// OWA Domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Use SSL
        /// </summary>
        public bool IsUseSSL { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Remote Commands settings
    /// </summary>
    [Serializable]
    public class RemoteCommandsObj
    {
        /// <summary>
        /// Enabled or not
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Email to send commands to
        /// </summary>
        public string SendEmail { get; set; }

        /// <summary>
        /// Use shared password
        /// </summary>
        public bool IsSharedPassword { get; set; }

        /// <summary>
        /// Shared Password
        /// </summary>
        public string SharedPassword { get; set; }

        /// <summary>
        /// Is security command sender (check sender is valid/allowed sender)
        /// </summary>
        public bool IsSecurityBasedOnSenderEmail { get; set; }

        /// <summary>
        /// Authorized List of Senders
        /// </summary>
        private List<string> senders = new List<string>();

        /// <summary>
        /// Authorized List of Senders
        /// </summary>
        public List<string> Senders 
        {
            get { return this.senders; }
            set { this.senders = value; }
        }
    }

    /// <summary>
    /// Properties for logging.
    /// </summary>
    [Serializable]
    public class AntiSpamLoggingObj
    {
        /// <summary>
        /// Determines whether Log rotation is enabled.
        /// </summary>
        public bool IsRotationEnabled { get; set; }

        /// <summary>
        /// Gets or sets the log rotation type (size / time)
        /// </summary>
        public LogFileRotationType RotationType { get; set; }

        /// <summary>
        /// Maximum size of the log file before it gets rotated.
        /// </summary>
        public int RotationMB { get; set; }

        /// <summary>
        /// Via options available to log rotation
        /// </summary>
        public LogFileTime LogFileTime { get; set; }
    }

    /// <summary>
    /// Perimeter SMTP servers object.
    /// </summary>
    [Serializable]
    public class PerimeterSMTPServersObj
    {
        /// <summary>
        /// SMTP Receive order (SMTP servers listed first or Message Source)
        /// </summary>
        public PerimeterSMTPRecieveType PerimeterSMTPRecieveType { get; set; }

        /// <summary>
        /// Perimeter SMTP Servers list.
        /// </summary>
        private List<PerimeterSMTPServer> perimeterSMTPServers = new List<PerimeterSMTPServer>();

        /// <summary>
        /// Perimeter SMTP Servers list.
        /// </summary>
        public List<PerimeterSMTPServer> PerimeterSMTPServers
        {
            get
            {
                return this.perimeterSMTPServers;
            }

            set
            {
                this.perimeterSMTPServers = value;
            }
        }
        
        /// <summary>
        /// Gets or sets value of whether Perimeter SMTP Servers are filtered 
        /// by maximum nymber of servers
        /// </summary>
        public bool IsFilteredByMax { get; set; }
    }

    /// <summary>
    /// Perimeter SMTP Server object
    /// </summary>
    [Serializable]
    public class PerimeterSMTPServer
    {
        /// <summary>
        /// Perimeter SMTP Server is selected or not
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Gets or sets value that specifies wheather Perimeter SMTP Server is selected or not
        /// </summary>
        public bool IsSelected 
        {
            get { return this.isSelected; }
            set { this.isSelected = value; }
        }

        /// <summary>
        /// DNS/IP/IP Range
        /// </summary>
        public string Server { get; set; }
      
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Perimeter SMTP Server id 
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// Anti-Spoofing Object
    /// </summary>
    [Serializable]
    public class AntiSpoofingObj
    {
        /// <summary>
        /// Enables or Disables Anti-Spoofing
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Enables or Disables Anti-Spoofing of Perimeter Servers
        /// </summary>
        public bool IsPermServerEnabled { get; set; }

        /// <summary>
        /// Anti-Spoofing running under SMTP mode or Message Source Mode
        /// </summary>
        public bool RunningInSmtpMode { get; set; }

        /// <summary>
        /// Allow authenticated connections
        /// </summary>
        public bool IsAllowAuthenticatedConnections { get; set; }

        /// <summary>
        /// License Status
        /// </summary>
        public LicensingStatus LicenseStatus { get; set; }
       
        /// <summary>
        /// IP Objects - Details
        /// </summary>
        public List<IpPermiterServer> Ips { get; set; }

        /// <summary>
        /// Deleted IP Objects - IP Ids only
        /// </summary>
        public List<int> DeletedIps { get; set; }

        /// <summary>
        /// Anti-Spoofing Actions
        /// </summary>
        private GenericActionsObj _actions = new GenericActionsObj();

        /// <summary>
        /// Anti-Spoofing Actions
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return _actions; }
            set { _actions = value; }
        }
    }

    /// <summary>
    /// IP Permiter Server
    /// </summary>
    [Serializable]
    public class IpPermiterServer
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Is selected
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// IP Address
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Constructor IpPermiterServer
        /// </summary>
        public IpPermiterServer() { }

        /// <summary>
        /// Constructor IpPermiterServer
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ip"></param>
        /// <param name="desc"></param>
        public IpPermiterServer(int id, string ip, string desc) 
        {
            this.Id = id;
            this.IpAddress = ip;
            this.Description = desc;
        }

        /// <summary>
        /// Constructor IpPermiterServer
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="id"></param>
        /// <param name="ip"></param>
        /// <param name="desc"></param>
        public IpPermiterServer(bool selected, int id, string ip, string desc) 
        {
            this.Id = id;
            this.IsSelected = selected;
            this.IpAddress = ip;
            this.Description = desc;
        }
    }

    /// <summary>
    /// Auto Reply Object
    /// </summary>
    [Serializable]
    public class AutoRepliesObj
    {
        /// <summary>
        /// Enables or Disables Auto Reply
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// List of AutoReplyObj
        /// </summary>
        private List<AutoReplyObj> autoReplies = new List<AutoReplyObj>();

        /// <summary>
        /// List of AutoReplyObj
        /// </summary>
       public List<AutoReplyObj> AutoReplies
        {
            get
            {
                return autoReplies;
            }
            set
            {
                autoReplies = value;
            }
        }
    }

    /// <summary>
    /// Auto Reply Details
    /// </summary>
    [Serializable]
    public class AutoReplyObj
    {     
        /// <summary>
        /// AutoReplyObj Id
        /// Used to differentiate new AutoReplies from already existing ones.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Send the auto-reply to...
        /// </summary>
        public string SentTo { get; set; }

        /// <summary>
        /// Is Subject Contains...
        /// </summary>
        public bool IsSubjectContains { get; set; }

        /// <summary>
        /// Subject Contains...
        /// </summary>
        public string SubjectContainsText { get; set; }

        /// <summary>
        /// From
        /// </summary>
        public string From { get; set; } 

        /// <summary>
        /// Subject
        /// </summary>
        public string Subject { get; set; }
       
        /// <summary>
        /// Text
        /// </summary>
        public string Text { get; set; }
      
        /// <summary>
        /// Attachments
        /// </summary>
        private List<string> attachments = new List<string>();

        /// <summary>
        /// Attachments
        /// </summary>
        public List<string> Attachments
        {
            get { return attachments; }
            set { attachments = value; }
        }

        /// <summary>
        /// Include Sent Email
        /// </summary>
        public bool IsIncludeEmailSent { get; set; }

        /// <summary>
        /// Generate Tracking Number
        /// </summary>
        public bool IsGenerateTrackingNumber { get; set; }
    }

    /// <summary>
    /// Bayesian Analysis Object
    /// </summary>
    [Serializable]
    public class BayesianAnalysisObj
    {
        /// <summary>
        /// Enables Or disables Bayesian Analysis
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Enables Or disables Bayesian Auto Learn
        /// </summary>
        public bool IsAutoLearn { get; set; }

        /// <summary>
        /// HAM count
        /// </summary>
        public int HAMCount { get; set; }

        /// <summary>
        /// Spam count
        /// </summary>
        public int SpamCount { get; set; }

        /// <summary>
        /// HAM token path
        /// </summary>
        public string HAMTokenPath { get; set; }

        /// <summary>
        /// Spam token path
        /// </summary>
        public string SpamTokenPath { get; set; }

        /// <summary>
        /// Bayesian Updates
        /// </summary>
        private GenericUpdatesObj updates = new GenericUpdatesObj();

        /// <summary>
        /// Bayesian Update
        /// </summary>
        public GenericUpdatesObj Updates
        {
            get { return updates; }
            set { updates = value; }
        }

        /// <summary>
        /// Bayesian Analysis Actions
        /// </summary>
        private GenericActionsObj actions = new GenericActionsObj();

        /// <summary>
        /// Bayesian Analysis Actions
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }

    /// <summary>
    /// Blocklist Object
    /// </summary>
    [Serializable]
    public class BlocklistObj
    {
        /// <summary>
        /// Enables or disables Blocklist
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Is Personalized Blocklist enabled
        /// </summary>
        public bool IsPersonalizedBlocklistEnabled { get; set; }

        /// <summary>
        /// Blocklist Actions
        /// </summary>
        private GenericActionsObj actions = new GenericActionsObj();

        /// <summary>
        /// Blocklist Actions
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }

    /// <summary>
    /// Personalized Blocklist Object
    /// </summary>
    [Serializable]
    public class BlocklistPersonalObj
    {
        /// <summary>
        /// Is selected
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Is selected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            
            set
            {
                isSelected = value;
            }
        }

        /// <summary>
        /// User SID
        /// </summary>
        public string SID { get; set; }

        /// <summary>
        /// User
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Blocklisted Email
        /// </summary>
        public string BlocklistedEmail { get; set; }
    }

    /// <summary>
    /// IP Blocklist Object
    /// </summary>
    [Serializable]
    public class IPBlocklistObj
    {
        /// <summary>
        /// Enables Or disables IP Blocklist
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// IP Blocklist items
        /// </summary>
        private List<IPBlocklistItemObj> ipBlocklist = new List<IPBlocklistItemObj>();

        /// <summary>
        /// IP Blocklist items
        /// </summary>
        public List<IPBlocklistItemObj> IPBlocklist
        {
            get
            {
                return ipBlocklist;
            }
            set
            {
                ipBlocklist = value;
            }
        }

        /// <summary>
        /// IP Blocklist Actions
        /// </summary>
        private GenericActionsObj actions = new GenericActionsObj();

        /// <summary>
        /// IP Blocklist Actions
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }

    /// <summary>
    /// IP Blocklist Item Object
    /// </summary>
    [Serializable]
    public class IPBlocklistItemObj
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        /// <summary>
        /// IP Address
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Subnet Mask
        /// </summary>
        private string mask = "255.255.255.255";

        /// <summary>
        /// Subnet Mask
        /// </summary>
        public string Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// Represents tabs Multi Node Setup + Configuration Sync 
    /// as one object
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CentralizationObj
    {
        /// <summary>
        /// Represents centralization object for Multi Node Setup
        /// </summary>
        private MultiNodeSetupObj multiNodeSetup = new MultiNodeSetupObj();

        /// <summary>
        /// Represents centralization object for Multi Node Setup
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public MultiNodeSetupObj MultiNodeSetup 
        {
            get { return this.multiNodeSetup; }
            set { this.multiNodeSetup = value; }
        }

        /// <summary>
        /// Represents the Configuration Sync settings
        /// </summary>
        private ConfigurationSyncObj configurationSync = new ConfigurationSyncObj();

        /// <summary>
        /// Represents the Configuration Sync settings
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ConfigurationSyncObj ConfigurationSync
        {
            get { return this.configurationSync; }
            set { this.configurationSync = value; }
        }

        /// <summary>
        /// Represents Quarantine repository  centralization object for Multi Node Setup
        /// </summary>
        private CentralizedItemsObj quarantineSettings = new CentralizedItemsObj();

        /// <summary>
        /// Represents Quarantine repository centralization object for Multi Node Setup
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CentralizedItemsObj QuarantineSettings
        {
            get { return this.quarantineSettings; }
            set { this.quarantineSettings = value; }
        }

            /// <summary>
        /// Represents Reporting repository  centralization object for Multi Node Setup
        /// </summary>
        private CentralizedItemsObj reportingSettings = new CentralizedItemsObj();

        /// <summary>
        /// Represents Reporting repository centralization object for Multi Node Setup
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CentralizedItemsObj ReportingSettings
        {
            get { return this.reportingSettings; }
            set { this.reportingSettings = value; }
        }
    }

    /// <summary>
    /// Configuration Syn Object
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ConfigurationSyncObj
    {
        /// <summary>
        /// True for Is Autowhitelist Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAutoWhitelistEnabled { get; set; }
        /// <summary>
        /// True for Is Global Whitelist Enabled
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsGlobalWLEnabled { get; set; }

        /// <summary>
        /// True for Is Global Blocklist Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsGlobalBLEnabled { get; set; }

        /// <summary>
        /// True for Is Personal File WL and BL Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPersonalWLBLEnabled { get; set; }

        /// <summary>
        /// True for Is Keyword FilteringEnabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsKeywordFilteringEnabled { get; set; }

        /// <summary>
        /// True for Is Attachment Filtering Enabled
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAttachmentFilteringEnabled { get; set; }

        /// <summary>
        /// True for Is Decompression Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsDecompressionEnabled { get; set; }

        /// <summary>
        /// True for Is Advanced Filtering Enabled
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAdvancedFilteringEnabled { get; set; }

        /// <summary>
        /// True for Is General Settings Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsGeneralSettingsEnabled { get; set; }

        /// <summary>
        /// True for Is Local Domains Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLocalDomainsEnabled { get; set; }

        /// <summary>
        /// True for Is Access Control Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAccessControlEnabled { get; set; }

        /// <summary>
        /// True for Is Perimeter Smtp ServersEnabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPerimeterSmtpServersEnabled { get; set; }

        /// <summary>
        /// True for Is AV Configuration Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAvConfigurationEnabled { get; set; }

        /// <summary>
        /// True for Is Advanced Email Security Settings Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAdvancedEmailSecuritySettingsEnabled { get; set; }

        /// <summary>
        /// True for Is Email Management Templates Enabled 
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTemplatesEnabled { get; set; }
    }

    /// <summary>
    /// Centralized Items Administration Object - looks the same but will
    /// may diffference is introduced later on. 
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class CentralizedItemsObj
    {
        /// <summary>
        /// Determine whether the setup is Master, Slave..
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CentralizationStatus Status { get; set; }

        /// <summary>
        /// The URL of the host configuration.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string HostURL
        {
            get
            {
                return hostURL;
            }
            set
            {
                hostURL = value;
            }
        }

        private string hostURL = string.Empty;

        /// <summary>
        /// Host name derived from the HostURL
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string RemoteServer
        {
            get
            {
                if (string.IsNullOrWhiteSpace(hostURL))
                {
                    return string.Empty;
                }

                var hostUri = new Uri(hostURL);
                return hostUri.Host.ToUpperInvariant();
            }
        }
      
        /// <summary>
        /// The Port number for the Remote Quarantine Access
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RemotePort 
        {
            get
            {
                return remotePort;
            }
            set
            {
                remotePort = value;
            }
        }

        private string remotePort = "9095";

        /// <summary>
        /// The local Port number
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocalPort
        {
            get
            {
                return localPort;
            }
            set
            {
                localPort = value;
            }
        }

        private string localPort = "9095";
    }

    /// <summary>
    /// Centralization slave object
    /// </summary>
    [Serializable]
    public class CentralizationHost
    {
        /// <summary>
        /// Slave is alive
        /// </summary>
        private bool isConnectionAlive = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public CentralizationHost() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="quarPort">quarPort</param>
        /// <param name="reportPort">reportPort</param>
        /// <param name="configPort">configPort</param>
        /// <param name="serverStatus">serverStatus</param>
        public CentralizationHost(string url, string quarPort, string reportPort, 
            string configPort, CentralizedServerStatus serverStatus = 
            CentralizedServerStatus.Slave)
        {
            this.URL = url;
            this.QuarantinePort = quarPort;
            this.ReportingPort = reportPort;
            this.ConfigurationPort = configPort;
            this.ServerStatus = serverStatus;          
        }

        /// <summary>
        /// The URL of the host configuration.
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Host name derived from the HostURL
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Server
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.URL))
                {
                    return string.Empty;
                }

                var hostUri = new Uri(this.URL);
                return hostUri.Host.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Quarantine port
        /// </summary>
        public string QuarantinePort { get; set; }

        /// <summary>
        /// Reporting port
        /// </summary>
        public string ReportingPort { get; set; }

        /// <summary>
        /// Configuration port
        /// </summary>
        public string ConfigurationPort { get; set; }

        /// <summary>
        /// The status of the configured server slave or believes
        /// it is a master.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public CentralizedServerStatus ServerStatus { get; set; }

        /// <summary>
        /// Is the slave server alive
        /// </summary>
        public bool IsConnectionAlive
        {
            get
            {
                return this.isConnectionAlive;
            }
            set
            {
                this.isConnectionAlive = value;
            }
        }
    }

    /// <summary>
    /// Encapsulates the item structure file (.item.xml) as
    /// XML serialisation
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlRoot("messageobject")]
    public class ItemStructure
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ItemStructure()
        {
            this.BodyParts = new List<BodyPart>();
        }

        /// <summary>
        /// Message bodyparts
        /// </summary>
        [System.Xml.Serialization.XmlArray("bodyparts")]
        [System.Xml.Serialization.XmlArrayItem("body", typeof(BodyPart))]
        [System.Xml.Serialization.XmlArrayItem("attachment", typeof(AttachmentPart))]
        public List<BodyPart> BodyParts { get; set; }
    }

    /// <summary>
    /// Message body
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlRoot("body")]
    public class BodyPart
    {
        /// <summary>
        /// The size of the body in bytes
        /// </summary>
        [System.Xml.Serialization.XmlElement("size")]
        public int Size { get; set; }

        /// <summary>
        /// The content type of the body in lower case
        /// </summary>
        [System.Xml.Serialization.XmlElement("content-type")]
        public string ContentType { get; set; }

        /// <summary>
        /// The part id of the body
        /// </summary>
        [System.Xml.Serialization.XmlElement("partid")]
        public string PartId { get; set; }
    }

    /// <summary>
    /// Message atachment
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlRoot("attachment")]
    public class AttachmentPart : BodyPart
    {
        /// <summary>
        /// The filename of the attachment
        /// </summary>
        [System.Xml.Serialization.XmlElement("filename")]
        public string Filename { get; set; }
    }

    /// <summary>
    /// Quarantined Item Object
    /// </summary>
    [MessageContract]
    public class QuarantineItem
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public QuarantineItem()
        {
            Recipients = new List<QuarantineEmailAddress>();
        }

        /// <summary>
        /// Quarantined item type
        /// </summary>
        [MessageHeader]
        public ItemType Type { get; set; }

        /// <summary>
        /// Message id for the quarantined item. 
        /// Usually the sender email address with
        /// the sequential number appended at the
        /// end
        /// </summary>
        [MessageHeader]
        public string MessageId { get; set; }

        /// <summary>
        /// The size of the item file in bytes
        /// </summary>
        [MessageHeader]
        public long Size { get; set; }

        /// <summary>
        /// List of recipients
        /// </summary>
        [MessageHeader]
        public List<QuarantineEmailAddress> Recipients { get; private set; }

        /// <summary>
        /// The scan result of the item
        /// </summary>
        [MessageHeader]
        public int ScanResult { get; set; }

        /// <summary>
        /// The scan direction (Inbound or Outbound)
        /// </summary>
        [MessageHeader]
        public SCANDIRECTION Direction { get; set; }

        /// <summary>
        /// The quarantine id of the item
        /// </summary>
        [MessageHeader]
        public Guid Id { get; set; }

        /// <summary>
        /// The email address of the sender
        /// </summary>
        [MessageHeader]
        public QuarantineEmailAddress Sender { get; set; }

        /// <summary>
        /// The unique source id generated during scan with the
        /// file without GUID. Analogous of iSourceID in legacy
        /// </summary>
        [MessageHeader]
        public int SourceId { get; set; }

        /// <summary>
        /// The source class id of the quarantine item/message
        /// </summary>
        [MessageHeader]
        public int SourceClassId { get; set; }

        /// <summary>
        /// The delivery time of the item according to the sender 
        /// </summary>
        [MessageHeader]
        public DateTime DeliveryTime { get; set; }

        /// <summary>
        /// The scan time of the item
        /// </summary>
        [MessageHeader]
        public DateTime ScanTime { get; set; }

        /// <summary>
        /// The number of parts the item has
        /// </summary>
        [MessageHeader]
        public int PartCount { get; set; }

        /// <summary>
        /// The item file content stream
        /// </summary>
        [MessageBodyMember]
        public Stream Content { get; set; }

        /// <summary>
        /// The subject of the quarantined item retrieved from
        /// sender
        /// </summary>
        [MessageHeader]
        public string Subject { get; set; }

        /// <summary>
        /// The threats xml
        /// </summary>
        [MessageHeader]
        public string ThreatsXML { get; set; }

        /// <summary>
        /// The threat details
        /// </summary>
        [MessageHeader]
        public string ThreatsDetail { get; set; }

        /// <summary>
        /// The threat plug-in
        /// </summary>
        [MessageHeader]
        public int ThreatsPlugin { get; set; }

        /// <summary>
        /// The multi-part type
        /// </summary>
        [MessageHeader]
        public int MultiPartType { get; set; }

        /// <summary>
        /// The internal item structure
        /// </summary>
        [MessageHeader]
        public ItemStructure Structure { get; set; }

        /// <summary>
        /// The server name where the item origiated from
        /// </summary>
        [MessageHeader]
        public string ServerName { get; set; }
    }

    /// <summary>
    /// Object representing the sender and recipient
    /// of the quarantined item.
    /// </summary>
    [Serializable]
    public class QuarantineEmailAddress
    {
        /// <summary>
        /// The email addrress
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The address type
        /// </summary>
        public AddressType Type { get; set; }
    }
}
