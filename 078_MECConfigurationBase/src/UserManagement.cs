/*
 * Keeps an in-memory list of users and groups keyed by SID, each with a list of role names, and
 * answers which roles apply to one SID or to several SIDs at once. The Add methods find an entry
 * with the linear ContainsKey search, then either create it or extend its roles. Only the five
 * role names listed in validateRole are accepted. When UsingActiveDirectory is true, both role
 * queries put BasicUser first, and on any exception they return BasicUser alone. Most methods turn
 * exceptions into a false result; DeleteRole and DeleteUser have no such catch.
 */
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Marked serializable, like User, so the whole user list can be serialized as one object
    /// graph.
    /// </summary>
    [System.Serializable]
    public class UserManagement
    {
        /// <summary>
        /// The constructors start this empty. The public setter lets a caller swap in another list,
        /// which every method then searches and modifies in place.
        /// </summary>
        public List<User> UserList { get; set; }
        /// <summary>
        /// If True return AuthRoleProvider in Authentication/Authorization and AuthenticatingMechanism
        /// is Tungsten-Guard Authentication - otherwise it returns just userList
        /// http://msdn.microsoft.com/en-us/library/system.web.security.roleprovider.getrolesforuser.aspx
        /// </summary>
        public bool UsingActiveDirectory { get; set; }

        /// <summary>
        /// Returns the index of the first entry whose Sid equals ssid, using case-sensitive ordinal
        /// string comparison, or -1 when there is none. Every lookup in this class goes through
        /// here, so only the first of any entries sharing a SID is ever read or changed.
        /// </summary>
        private int ContainsKey(string ssid)
        {
            // An empty list returns -1 at once; the loop below would give the same result.
            if (UserList.Count <= 0)
                return -1;

            for (int i = 0; i < UserList.Count; i++)
            {
                if (UserList[i].Sid == ssid)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds the Role.
        /// </summary>
        /// <param name="ssid">String SID</param>
        /// <param name="role">Role</param>
        /// <returns>True if added.</returns>
        public bool AddRole(string ssid, string role)
        {
            try
            {
                // An unknown role name rejects the call before any lookup, so the list is left
                // unchanged.
                if (!validateRole(role))
                    return false;

                int index = ContainsKey(ssid);
                // For a known SID the role is added only if it is not already held, so repeating a
                // call returns false. An unknown SID gets a new non-group, unlocked entry holding
                // just this role.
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
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the Role.
        /// </summary>
        /// <param name="ssid">String SID</param>
        /// <param name="role">Array of roles.</param>
        /// <returns>True if added.</returns>
        public bool AddRole(string ssid, string[] role)
        {
            try
            {
                // Returns true whenever no exception occurs, even when every role in the array was
                // skipped.
                int index = ContainsKey(ssid);
                if (index >= 0)
                {
                    // For an existing SID, roles it already holds are skipped and only names
                    // accepted by validateRole are appended. For example, ["QuarAdmin", "Bogus"]
                    // on a user already holding QuarAdmin adds nothing but still returns true.
                    foreach (string r in role)
                    {
                        if (UserList[index].Contains(r))
                            continue;

                        if (validateRole(r))
                            UserList[index].RoleName.Add(r);
                    }
                }
                else
                {
                    // A new SID gets a fresh list holding the array's entries that validateRole
                    // accepts, each once. A null array throws in either foreach, and the catch
                    // returns false.
                    List<string> roleList = new List<string>();
                    foreach (string r in role)
                    {
                        if (validateRole(r) && !roleList.Contains(r))
                            roleList.Add(r);
                    }
                    UserList.Add(new User(ssid, roleList));
                }

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This method is used by the standard Authorization and Authentication Microsoft code.
        /// It is using the Tungsten-Guard AuthProvider class and CommunicationObj class.
        /// the AppSettings UsingActiveDirectory sets if the BasicUser role should always be applied.
        /// The method returns what ever is in the user list db and adds the BasicUser for AD users.
        /// </summary>
        /// <param name="sids">String Array of SIDs</param>
        /// <returns>String Array Of Roles</returns>
        public string[] GetRoles(string[] sids)
        {
            try
            {
                List<string> tmp = new List<string>();

                // Adding BasicUser before any lookup puts it first, and lets the Contains check
                // below keep it from appearing twice.
                if (UsingActiveDirectory == true)
                    tmp.Add("BasicUser");

                // Roles are merged over all SIDs in order without duplicates, and SIDs not in the
                // list add nothing. For example, with UsingActiveDirectory true, a user SID
                // holding QuarAdmin and a group SID holding QuarAdmin and ReportingAdmin give
                // BasicUser, QuarAdmin, ReportingAdmin.
                foreach (string s in sids)
                {
                    int index = ContainsKey(s);
                    if (index >= 0)
                    {
                        foreach (string roleN in UserList[index].RoleName)
                        {
                            if (tmp.Contains(roleN))
                                continue;
                            else
                                tmp.Add(roleN);
                        }
                    }
                }
                return tmp.ToArray();
            }
            catch (System.Exception)
            {
                // Any exception, including a null sids array, yields BasicUser alone whatever
                // UsingActiveDirectory says.
                return new string[] { "BasicUser" };
            }
        }

        /// <summary>
        /// Delete's Role based on SID.
        /// </summary>
        /// <param name="sid">String SID</param>
        /// <param name="role">Role</param>
        /// <returns>Bool is removed.</returns>
        public bool DeleteRole(string sid, string role)
        {
            int index = ContainsKey(sid);

            // False when the SID is unknown, the entry is locked or the role is not held.
            // List.Remove drops only the first matching name.
            return index >= 0 && !UserList[index].Locked && UserList[index].RoleName.Remove(role);
        }

        /// <summary>
        /// Delete the User based on sid.
        /// </summary>
        /// <param name="sid">String SID</param>
        /// <returns>is removed.</returns>
        public bool DeleteUser(string sid)
        {
            int index = ContainsKey(sid);
            if (index >= 0)
            {
                // A locked entry is never removed. The refusal is only written to Trace under the
                // UserManagement category and reported as false.
                if (UserList[index].Locked)
                {
                    System.Diagnostics.Trace.WriteLine("Account Locked and Can not delete", "UserManagement");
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

        /// <summary>
        /// This method is used by the standard Authorization and Authentication Microsoft code.
        /// It is using the Tungsten-Guard AuthProvider class and CommunicationObj class.
        /// the AppSettings UsingActiveDirectory sets if the BasicUser role should always be applied.
        /// The method returns what ever is in the user list db and adds the BasicUser for AD users.
        /// </summary>
        /// <param name="sid">String of SID</param>
        /// <returns>String array of Roles</returns>
        public string[] GetRoles(string sid)
        {
            try
            {
                // An unknown SID holds no stored role: like the array overload, it gets BasicUser
                // alone for Active Directory and no role otherwise.
                int index = ContainsKey(sid);
                if (index < 0)
                    return UsingActiveDirectory == true ? new string[] { "BasicUser" } : new string[0];
                string[] roleN = UserList[index].RoleName.ToArray();

                if (UsingActiveDirectory == true)
                {
                    // Builds an array one slot longer, with BasicUser at position 0 and the stored
                    // roles shifted up by one. Stored roles QuarAdmin and RssAccess become
                    // BasicUser, QuarAdmin, RssAccess. Unlike the array overload, no duplicate
                    // check is made.
                    string[] tmpString = new string[roleN.Length + 1];
                    tmpString[0] = "BasicUser";
                    for (int i = 0; i < roleN.Length; i++)
                    {
                        tmpString[i + 1] = roleN[i];
                    }
                    roleN = tmpString;
                }
                return roleN;
            }
            catch (System.Exception)
            {
                return new string[] { "BasicUser" };
            }
        }

        /// <summary>
        /// Defaults UsingActiveDirectory to true, so the role queries include BasicUser unless the
        /// other constructor is given false.
        /// </summary>
        public UserManagement() : this(true) { }

        public UserManagement(bool usingActiveDirectory)
        {
            UserList = new List<User>();
            UsingActiveDirectory = usingActiveDirectory;
        }

        /// <summary>
        /// Adds the User & role.
        /// </summary>
        /// <param name="sid">string SID</param>
        /// <param name="role">Role</param>
        /// <param name="isGroup">Bool is a Group</param>
        /// <returns>Bool is Added</returns>
        public bool AddUser(string sid, string role, bool isGroup)
        {
            try
            {
                if (!validateRole(role))
                    return false;

                // A new SID gets an unlocked entry. For an existing SID, IsGroup is overwritten
                // first, so it changes even when the role is already held and AddRole then returns
                // false.
                int index = ContainsKey(sid);
                if (index < 0)
                {
                    UserList.Add(new User(sid, role, isGroup));
                    return true;
                }
                else
                {
                    UserList[index].IsGroup = isGroup;
                    return AddRole(sid, role);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the User & role.
        /// </summary>
        /// <param name="sid">string SID</param>
        /// <param name="role">Role</param>
        /// <param name="isGroup">Bool is a Group</param>
        /// <param name="username">String Username</param>
        /// <returns>Bool is Added</returns>
        public bool AddUser(string sid, string role, bool isGroup, string username)
        {
            try
            {
                if (!validateRole(role))
                    return false;

                // Same flow as the overload without a username, but the username only reaches new
                // entries; an existing entry keeps its Username.
                int index = ContainsKey(sid);
                if (index < 0)
                {
                    UserList.Add(new User(sid, role, isGroup, username));
                    return true;
                }
                else
                {
                    UserList[index].IsGroup = isGroup;
                    return AddRole(sid, role);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the User & role.
        /// </summary>
        /// <param name="sid">string SID</param>
        /// <param name="role">Role</param>
        /// <param name="isGroup">Bool is a Group</param>
        /// <param name="locked">Bool is Locked</param>
        /// <returns>Bool is Added</returns>
        public bool AddUser(string sid, string role, bool isGroup, bool locked)
        {
            try
            {
                if (!validateRole(role))
                    return false;

                // The locked flag is applied only when the entry is created. An existing entry
                // keeps its Locked state and only gets IsGroup and the role.
                int index = ContainsKey(sid);
                if (index < 0)
                {
                    UserList.Add(new User(sid, role, isGroup, locked));
                    return true;
                }
                else
                {
                    UserList[index].IsGroup = isGroup;
                    return AddRole(sid, role);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Adds the User.
        /// </summary>
        /// <param name="sid">string sid.</param>
        /// <param name="isGroup">bool isgroup.</param>
        /// <returns>True if added.</returns>
        public bool AddUser(string sid, bool isGroup)
        {
            try
            {
                // Null or empty SIDs are refused. Unlike the role overloads, an existing SID is
                // left untouched and the call returns false, and a new entry starts with no roles.
                if (string.IsNullOrEmpty(sid) == false)
                {
                    int index = ContainsKey(sid);
                    if (index < 0)
                    {
                        // Built through the parameterless constructor, so RoleName is an empty
                        // list, Locked is false and Username is empty.
                        UserList.Add(new User { IsGroup = isGroup, Sid = sid });
                        return true;
                    }
                    else
                        return false;
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the User.
        /// </summary>
        /// <param name="sid">string sid.</param>
        /// <param name="isGroup">bool isgroup.</param>
        /// <param name="username">
        /// string Username.
        /// </param>
        /// <returns>True if added.</returns>
        public bool AddUser(string sid, bool isGroup, string username)
        {
            try
            {
                if (string.IsNullOrEmpty(sid) == false)
                {
                    int index = ContainsKey(sid);
                    if (index < 0)
                    {
                        // Username is assigned through its setter, so a null username throws
                        // inside the setter and the catch returns false without adding the entry.
                        UserList.Add(new User { IsGroup = isGroup, Sid = sid, Username = username });
                        return true;
                    }
                    else
                        return false;
                }
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Case-sensitive exact match against the five role names this class accepts. Anything
        /// else, including null or a different casing, is rejected.
        /// </summary>
        private bool validateRole(string rolename)
        {
            if (rolename == "BasicUser" || rolename == "FullConfigAdmin" || rolename == "QuarAdmin" || rolename == "ReportingAdmin" || rolename == "RssAccess")
                return true;
            return false;
        }
    }

    /// <summary>
    /// One entry of UserList: a SID that may stand for a single account or a group, its role names,
    /// and a Locked flag that stops DeleteUser from removing it.
    /// </summary>
    [System.Serializable]
    public class User
    {
        public string Sid;

        private string _username;
        /// <summary>
        /// Username sets as domain\\username.
        /// if username is an email its convert into
        /// username@domain to domain\\username.
        /// </summary>
        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                // Only an '@' after the first character triggers the conversion: "alice@corp"
                // becomes "corp\alice", while "@corp" or "CORP\alice" are stored unchanged. With
                // more than one '@', only the first two pieces are used. The value must not be
                // null, because IndexOf is called on it.
                if (value.IndexOf('@') > 0)
                {
                    string[] user = value.Split('@');

                    _username = user[1] + "\\" + user[0];
                }
                else
                {
                    _username = value;
                }
            }
        }

        /// <summary>
        /// A public list that UserManagement changes directly. Most constructors create it new; the
        /// list-taking constructor keeps the caller's list instead.
        /// </summary>
        public List<string> RoleName;
        public bool IsGroup { get; set; }
        public bool Locked { get; set; }

        public User(string sid, string roleName, bool isGroup)
        {
            RoleName = new List<string>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = isGroup;
            Locked = false;
        }

        public User(string sid, string roleName, bool isGroup, string username)
        {
            RoleName = new List<string>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = isGroup;
            Locked = false;
            Username = username;
        }

        public User(string sid, string roleName)
        {
            RoleName = new List<string>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = false;
            Locked = false;
        }

        public User(string sid, string roleName, bool isGroup, bool isLocked)
        {
            RoleName = new List<string>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = isGroup;
            Locked = isLocked;
        }

        public User(string sid, string roleName, bool isGroup, bool isLocked, string username)
        {
            RoleName = new List<string>();
            Sid = sid;
            RoleName.Add(roleName);
            IsGroup = isGroup;
            Locked = isLocked;
            Username = username;
        }

        /// <summary>
        /// Used by the object initializers in UserManagement. Username is set to empty through the
        /// field, bypassing the setter, and Sid stays null until assigned.
        /// </summary>
        public User()
        {
            RoleName = new List<string>();
            Locked = false;
            _username = string.Empty;
        }

        /// <summary>
        /// Keeps the given list object as RoleName rather than copying it. IsGroup and Locked stay
        /// false and Username stays null.
        /// </summary>
        public User(string sid, List<string> roleName)
        {
            Sid = sid;
            RoleName = roleName;
        }

        /// <summary>
        /// A case-sensitive check through List.Contains, which the Add methods use to avoid adding
        /// a role twice.
        /// </summary>
        public bool Contains(string role)
        {
            return RoleName.Contains(role);
        }
    }
}
