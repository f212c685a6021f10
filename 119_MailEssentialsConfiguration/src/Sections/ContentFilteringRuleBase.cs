using System;
using System.Data;
using System.Data.OleDb;
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    public class ContentFilteringRuleBase : ConfigurationElement
    {
        private LogToFileSettings _logToFileSettings;
        private readonly string _tableName;
        private readonly string _ruleType;
        private RuleUsers _ruleUsers;

        public ContentFilteringRuleBase(Guid id, string tableName, string ruleType, IConfiguration configuration)
            : base(configuration)
        {
            _tableName = tableName;
            _ruleType = ruleType;
            Id = id;
        }

        /// <summary>
        /// The GUID of this rule.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Rule display name.
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public string DisplayName
        {
            get { return GetValue<string>("displayname"); }
            set { SetValue("displayname", value); }
        }

        /// <summary>
        /// Gets or sets the priority of this rule.
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public int Priority
        {
            get { return GetValue<int>("priority"); }
            set { SetValue("priority", value); }
        }

        /// <summary>
        /// Rule is enabled?
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public bool Enabled
        {
            get { return GetValue<bool>("enabled"); }
            set { SetValue("enabled", value); }
        }

        /// <summary>
        /// Is this rule enabled for inbount emails?
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public virtual bool ScanInbound
        {
            get { return GetValue<bool>("checkinbound"); }
            set { SetValue("checkinbound", value); }
        }

        /// <summary>
        /// Is this rule enabled for outbound emails?
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public virtual bool ScanOutbound
        {
            get { return GetValue<bool>("checkoutbound"); }
            set { SetValue("checkoutbound", value); }
        }

        /// <summary>
        /// Is this rule enabled for internal emails?
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public bool ScanInternal
        {
            get { return GetValue<bool>("scaninternal"); }
            set { SetValue("scaninternal", value); }
        }

        /// <summary>
        /// Gets list of users/groups this rule applies to
        /// </summary>
        public RuleUsers UserList
        {
            get { return _ruleUsers ?? (_ruleUsers = new RuleUsers(this)); }
        }

        internal string RuleType
        {
            get { return _ruleType; }
        }

        /// <summary>
        /// The UI options for this feature is not compatible with this method, since
        /// you need to define an action and an action target (where to put a potential
        /// virus), and this method only exposes the action and not its target.
        /// </summary>
        public bool Block
        {
            get { return GetValue<bool>("block"); }
            set { SetValue("block", value); }
        }

        /// <summary>
        /// Sends a notification to the sender of the malware, telling them
        /// that a malware was detected.
        /// </summary>
        public bool NotifyUser
        {
            get { return GetValue<bool>("notifyuser"); }
            set { SetValue("notifyuser", value); }
        }

        /// <summary>
        /// Sends a notification to the recipient of the malware, telling them
        /// that a malware was detected. 
        /// </summary>
        public bool NotifyAdministrator
        {
            get { return GetValue<bool>("notifymanager"); }
            set { SetValue("notifymanager", value); }
        }

        /// <summary>
        /// Gets object containing information on the log to file settings
        /// for rules containing possible malware content
        /// </summary>
        /// <exception cref="ConfigurationException">Rule could not be found</exception>
        public LogToFileSettings LogToFile
        {
            get
            {
                if (_logToFileSettings == null)
                {
                    _logToFileSettings = new LogToFileSettings(this);
                }
                return _logToFileSettings;
            }
        }

        public string MoveToFolder
        {
            get { return GetValue<string>("movetofolder"); }
            set { SetValue("movetofolder", value); }
        }

        public MalwareAction ActionType
        {
            get { return (MalwareAction) GetValue<int>("actiontype"); }
            set { SetValue("actiontype", (int) value); }
        }

        public bool DeliverSanitized
        {
            get { return GetValue<bool>("autosanitize"); }
            set { SetValue("autosanitize", value); }
        }

        /// <exception cref="Exception"><paramref name="name"/> not found</exception>
        protected internal T GetValue<T>(string name)
        {
            OleDbConnection connection = Configuration.GetMalwareConfDb();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("SELECT [{0}] FROM [{1}] WHERE [id]=@p1", name, _tableName);
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = Id.ToString("B");

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            return reader.IsDBNull(0) ? default(T) : (T) reader[name];
                        }
                    }
                }
                throw new Exception(String.Format("Could not get value for '{0}'", name));
            }
        }

        protected internal void SetValue<T>(string name, T value)
        {
            OleDbConnection connection = Configuration.GetMalwareConfDb();
            Log.Info("Setting [{0}]='{1}' (ruleid: {2})", name, value, Id);
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("UPDATE [{1}] SET [{0}]=@p1 WHERE [id]=@p2", name, _tableName);

                if (value is bool)
                {
                    cmd.Parameters.Add("@p1", OleDbType.Boolean).Value = value;
                }
                else if (value is int)
                {
                    cmd.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is string)
                {
                    cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }
                else if (value is long)
                {
                    cmd.Parameters.Add("@p1", OleDbType.BigInt).Value = value;
                }
                else
                {
                    throw new Exception("Unsupported value type");
                }

                cmd.Parameters.Add("@p2", OleDbType.VarChar).Value = Id.ToString("B");

                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw ConfigurationException.Create(String.Format("Could not set value for '{0}'", name));
                }
            }
        }

        public class LogToFileSettings
        {
            private readonly ContentFilteringRuleBase _parent;

            public LogToFileSettings(ContentFilteringRuleBase parent)
            {
                _parent = parent;
            }

            public bool Enabled
            {
                get { return _parent.GetValue<bool>("log"); }
                set { _parent.SetValue("log", value); }
            }

            public string Path
            {
                get { return _parent.GetValue<string>("logfile"); }
                set { _parent.SetValue("logfile", value); }
            }
        }
    }
}
