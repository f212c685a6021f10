using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using LANDETRO.Installer.Actions.Core;


namespace LANDETRO.Installer.Actions.Model
{
    #region ### cs-132477-antispam

    [Serializable]
    [XmlType( "pop2exchange" )]
    public class POP2ExchangeSettings
    {
        [XmlElement( "logs" )]
        public POP2ExchangeLogs Logs { get; set; }

        [XmlElement( "dialup" )]
        public POP2ExchangeDialup Dialup { get; set; }

        [XmlElement( "pop" )]
        public POP2ExchangePOP POP { get; set; }

        public POP2ExchangeSettings()
        {
            POP = new POP2ExchangePOP();
            Dialup = new POP2ExchangeDialup();
            Logs = new POP2ExchangeLogs();
        }
    }

    [Serializable]
    [XmlType( "logs" )]
    public class POP2ExchangeLogs
    {
        [XmlElement( "log_pop" )]
        public bool IsLogPop { get; set; }
        [XmlElement( "log_dialup" )]
        public bool IsLogDialup { get; set; }
    }

    [Serializable]
    [XmlType( "dialup" )]
    public class POP2ExchangeDialup
    {
        [XmlElement( "enabled" )]
        public bool IsEnabled { get; set; }
        [XmlElement( "profile" )]
        public string Profile { get; set; }
        [XmlElement( "user" )]
        public string User { get; set; }
        [XmlElement( "password" )]
        public string Password { get; set; }
        [XmlElement( "option" )]
        public string Option { get; set; }
        public POP2ExchangeDialup()
        {
            Schedular = new POP2ExchangeSchedular();
        }

        [XmlElement( "schedular" )]
        public POP2ExchangeSchedular Schedular { get; set; }
    }

    [Serializable]
    [XmlType( "schedular" )]
    public class POP2ExchangeSchedular
    {
        [XmlElement( "day1" )]
        public string Day1 { get; set; }
        [XmlElement( "day2" )]
        public string Day2 { get; set; }
        [XmlElement( "day3" )]
        public string Day3 { get; set; }
        [XmlElement( "day4" )]
        public string Day4 { get; set; }
        [XmlElement( "day5" )]
        public string Day5 { get; set; }
        [XmlElement( "day6" )]
        public string Day6 { get; set; }
        [XmlElement( "day7" )]
        public string Day7 { get; set; }
    }

    [Serializable]
    [XmlType( "pop" )]
    public class POP2ExchangePOP
    {
        [XmlElement( "enabled" )]
        public bool IsEnabled { get; set; }
        [XmlElement( "check_period" )]
        public int CheckPeriod { get; set; }
        [XmlElement("max_size")]
        public int MaxSize { get; set; }
        [XmlElement("if_larger")]
        public string IfLarger { get; set; }

        public POP2ExchangePOP()
        {
            Mailboxes = new List<POP2ExchangeMailbox>();
        }

        [XmlArray( "mailboxes" )]
        public List<POP2ExchangeMailbox> Mailboxes { get; set; }
    }
    
    [Serializable]
    [XmlType( "mailbox" )]
    public class POP2ExchangeMailbox
    {
        [XmlElement( "pop_server" )]
        public string PopServer { get; set; }
        [XmlElement( "login" )]
        public string Login { get; set; }
        [XmlElement( "password" )]
        public string Password { get; set; }
        [XmlElement( "alternate_address" )]
        public string AlternateAddress { get; set; }
        [XmlElement( "send_to" )]
        public string SendTo { get; set; }

        public POP2ExchangeMailbox()
        {
            Port = "110";
        }

        [XmlElement( "port" )]
        public string Port { get; set; }
        [XmlElement( "use_ssl" )]
        public bool IsUseSSL { get; set; }
        [XmlElement( "accept_invalid_certificate" )]
        public bool IsAcceptInvalidCertificate { get; set; }
    }

    /// <summary>
    /// Represents a User-Management object that can be (de)serialized from a file
    /// </summary>
    [Serializable]
    public class UserManagement
    {
        public static UserManagement Load(string filename)
        {
            using (var input = File.OpenRead(filename))
            {
                var serializer = new XmlSerializer(typeof(UserManagement));
                return (UserManagement)serializer.Deserialize(input);
            }
        }

        /// <summary>
        /// Creates a new instance of a <see cref="UserManagement"/> object if the file does not exist
        /// </summary>
        /// <param name="activeDirectoryMode">true creates a Active Directory-based management, false creates a local management instance</param>
        /// <returns>A new instance</returns>
        public static UserManagement Create(bool activeDirectoryMode = false)
        {
            return new UserManagement(activeDirectoryMode);
        }

        public void Save(string filename)
        {
            using (var stream=File.Create(filename))
            {
                var serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(stream, this);
            }
        }

        [XmlIgnore]
        public User this[SecurityIdentifier sid]
        {
            get { return UserList.Find(x => sid.Value.Equals(x.Sid)); }
        }

        public List<User> UserList { get; set; }
        public bool UsingActiveDirectory { get; set; }

        private int ContainsKey(String ssid)
        {
            if (UserList.Count > 0)
            {
                for (int i = 0; i < UserList.Count; i++)
                {
                    if (UserList[i].Sid == ssid)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public bool AddRole(String ssid, String role)
        {
            try
            {
                if (!validateRole(role))
                {
                    return false;
                }
                int index = ContainsKey(ssid);
                if (index >= 0)
                {
                    if (!UserList[index].Contains(role))
                    {
                        UserList[index].RoleName.Add(role);
                        return true;
                    }
                    return false;
                }
                else
                {
                    UserList.Add(new User(ssid, role));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Adds a role or list of roles to an existing Sid
        /// </summary>
        /// <param name="ssid">The Sid to add the role to</param>
        /// <param name="role">An array of roles that is added to the Sid in the order etered</param>
        /// <returns></returns>
        public bool AddRole(String ssid, String[] role)
        {
            try
            {
                var index = ContainsKey(ssid);
                if (index >= 0)
                {
                    foreach (String s in role)
                    {
                        if ("FullConfigAdmin".Equals(s))
                        {
                            UserList[index].RoleName.Clear();
                            UserList[index].RoleName.Add(s);
                            return true;
                        }
                        else
                        {
                            var usr = UserList[index];
                            if (!usr.Contains("FullConfigAdmin") && !usr.Contains(s))
                            {
                                if (validateRole(s))
                                {
                                    UserList[index].RoleName.Add(s);
                                }
                            }
                        }

                    }
                }
                else
                {
                    var rolenametmp = new List<String>();
                    foreach (String s in role)
                    {
                        if ("FullConfigAdmin".Equals(s))
                        {
                            rolenametmp.Clear();
                            rolenametmp.Add(s);
                            break;
                        }
                        if (validateRole(s) && !rolenametmp.Contains(s))
                        {
                            rolenametmp.Add(s);
                        }
                    }
                    UserList.Add(new User(ssid, rolenametmp));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public String[] GetRoles(String[] sids)
        {
            var roles = new List<String>();
            try
            {
                if (UsingActiveDirectory)
                {
                    roles.Add("BasicUser");
                }
                foreach (String s in sids)
                {
                    int index = ContainsKey(s);
                    if (index >= 0)
                    {
                        foreach (String sk in UserList[index].RoleName)
                        {
                            if (!roles.Contains(sk))
                            {
                                roles.Add(sk);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return new[] { "BasicUser" };
            }
            return roles.ToArray();
        }

        public String[] GetRoles(String sid)
        {
            try
            {
                int index = ContainsKey(sid);
                if (index < 0)
                {
                    return UsingActiveDirectory ? new[] { "BasicUser" } : new String[0];
                }
                var roles = UserList[index].RoleName.ToArray();
                if (UsingActiveDirectory)
                {
                    var list = new String[roles.Length + 1];
                    list[0] = "BasicUser";
                    for (int counter = 0; counter < roles.Length; counter++)
                    {
                        list[counter + 1] = roles[counter];
                    }
                    roles = list;
                }
                return roles;
            }
            catch (Exception)
            {
                return new[] { "BasicUser" };
            }
        }

        /// <summary>
        /// Delete one or more entries of a Sid
        /// </summary>
        /// <param name="sid">The Sid</param>
        /// <param name="role">the rolename to delete</param>
        /// <returns></returns>
        public bool DeleteRole(String sid, String role)
        {
            int index = ContainsKey(sid);

            if (index >= 0)
            {
                return !UserList[index].Locked && UserList[index].RoleName.Remove(role);
            }
            return false;
        }

        /// <summary>
        /// Deletes a user, if the user is locked it's not deleted
        /// </summary>
        /// <param name="sid">The user to delete</param>
        /// <returns></returns>
        public bool DeleteUser(String sid)
        {
            int index = ContainsKey(sid);

            if (index >= 0)
            {
                if (UserList[index].Locked)
                {
                    return false;
                }
                else
                {
                    UserList.RemoveAt(index);
                    return true;
                }
            }
            return false;
        }


        public UserManagement()
        {
            UserList = new List<User>();
            UsingActiveDirectory = true;
        }

        public UserManagement(bool usingActiveDirectory)
        {
            UserList = new List<User>();
            UsingActiveDirectory = usingActiveDirectory;
        }

        /// <summary>
        /// Add a user to the database, you can specify the rolename and about if the user is a group or not
        /// </summary>
        /// <param name="sid">The Sid to add</param>
        /// <param name="role">The role this user have</param>
        /// <param name="isGroup">True if the sid is a group, else false</param>
        /// <returns></returns>
        public bool AddUser(String sid, String role, bool isGroup)
        {
            try
            {
                if (!validateRole(role))
                {
                    return false;
                }
                int index = ContainsKey(sid);

                if (index < 0)
                {
                    UserList.Add(new User(sid, role, isGroup));
                    return true;
                }
                UserList[index].IsGroup = isGroup;
                return AddRole(sid, role);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Add a user to the database, you can specify the rolename and about if the user is a group or not and if
        /// the user is locked or not. if the user is locked you can't manipulate it or the roles
        /// </summary>
        /// <param name="sid">The Sid to add</param>
        /// <param name="role">The role this user have</param>
        /// <param name="isGroup">True if the sid is a group, else false</param>
        /// <param name="locked">True if the sid is locked, else false</param>
        /// <returns></returns>
        public bool AddUser(String sid, String role, bool isGroup, bool locked)
        {
            try
            {
                if (!validateRole(role))
                {
                    return false;
                }
                int index = ContainsKey(sid);

                if (index < 0)
                {
                    UserList.Add(new User(sid, role, isGroup, locked));
                    return true;
                }
                UserList[index].IsGroup = isGroup;
                return AddRole(sid, role);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a user to the database, you can specify if the user is a group or not and if
        /// the user is locked or not. if the user is locked you can't manipulate it or the roles
        /// </summary>
        /// <param name="sid">The Sid to add</param>
        /// <param name="isGroup">True if the sid is a group, else false</param>
        /// <returns></returns>
        public bool AddUser(String sid, bool isGroup)
        {
            try
            {
                if (!String.IsNullOrEmpty(sid))
                {
                    int index = ContainsKey(sid);

                    if (index < 0)
                    {
                        var usr = new User { IsGroup = isGroup, Sid = sid };
                        UserList.Add(usr);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        private bool validateRole(String rolename)
        {
            switch (rolename)
            {
                case "BasicUser":
                case "FullConfigAdmin":
                case "QuarAdmin":
                case "ReportingAdmin":
                case "RssAccess":
                    return true;
                default:
                    return false;
            }
        }



        public void AddRange(IEnumerable<String> nameslist, SetupLogger log, params String[] roles)
        {
            foreach (var s in nameslist)
            {
                try
                {
                    var sid = Userlookup.LookupAccountSidByName(s);
                    AddRole(sid.Value, roles);
                    var usr = UserList.Find(x => sid.Value.Equals(x.Sid));
                    usr.IsGroup = (sid.Type == SecurityIdentifierType.Group);
                    log.Info("Added user/role name: {0} sid: {1} type: {2} role: {3}", sid.Name, sid.Value, sid.Type, roles[0]);
                }
                catch (Exception ex)
                {
                    log.Error("Failed to get SID for [{0}] (e: {1})", s, ex.Message);
                }
            }
        }
    }

    [Serializable]
    public class User
    {
        public String Sid;
        public List<String> RoleName;

        public bool IsGroup { get; set; }
        public bool Locked { get; set; }

        public User(String sid, String roleName, bool isGroup)
        {
            RoleName = new List<String>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = isGroup;
            Locked = false;
        }

        public User(String sid, String roleName)
        {
            RoleName = new List<String>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = false;
            Locked = false;
        }

        /// <summary>
        /// Creates a new user, where you can choose if it should be a group, a user and if it should be locked or not
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="roleName"></param>
        /// <param name="isGroup"></param>
        /// <param name="isLocked"></param>
        public User(String sid, String roleName, bool isGroup, bool isLocked)
        {
            RoleName = new List<String>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = isGroup;
            Locked = isLocked;
        }

        public User()
        {
            RoleName = new List<String>();
            Locked = false;
        }

        public User(String sid, List<String> roleName)
        {
            Sid = sid;
            RoleName = roleName;
        }


        public bool Contains(String role)
        {
            return RoleName.Contains(role);
        }

    }

    [Serializable]
    public class SidInfo
    {
        private String _sid;
        private String _displayName;
        private bool _isGroup;
        public String Email;

        public String Alias;

        public bool IsGroup { get { return _isGroup; } set { _isGroup = value; } }

        /// <summary>
        /// The name of the Sid from AD, LDAP or Local Machine
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
        public String Sid
        {
            get { return _sid; }
            set { _sid = value; }
        }
    }
    #endregion
}
