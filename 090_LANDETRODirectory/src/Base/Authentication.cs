using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.ServiceModel;
using LANDETRO.Directory.Data;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Verifies directory users for the service's authentication manager: binds to the directory
    /// named by ADSettings.xml beside the program as the user (CN=name in the users container),
    /// turns the directory's refusal into a LANDETRODirectoryError, and issues the identity with the
    /// user's groups as roles
    /// </summary>
    public class Authentication
    {
        private const string Category = "Authentication";

        /// <summary>
        /// The settings file, read from the program's folder on first use
        /// </summary>
        public const string SettingsFileName = "ADSettings.xml";

        private ADSettings settings;

        /// <summary>
        /// The directory settings
        /// </summary>
        public ADSettings Settings
        {
            get
            {
                if (settings == null)
                    settings = ADSettings.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFileName));
                return settings;
            }
            set { settings = value; }
        }

        /// <summary>
        /// Authenticates a user with its password
        /// </summary>
        /// <returns>the principal of the user; null when the directory holds no such user</returns>
        /// <exception cref="FaultException{LANDETRODirectoryException}">the directory refused the user</exception>
        public GFIDSPrincipal Authenticate(string name, string password)
        {
            string dn = string.Format("CN={0},{1},{2}", name, Containers.CNUsersLANDETROContainer, Settings.BaseDN);
            using (DirectoryEntry entry = Utility.Utility.GetDirectoryEntry(Settings.BaseLdapPath + dn, dn, password, Settings.SSLEnabled))
            {
                try
                {
                    object bound = entry.NativeObject;
                }
                catch (Exception ex)
                {
                    DirectoryServicesCOMException dsEx = ex as DirectoryServicesCOMException;
                    LANDETRODirectoryError error = GetBindError(dsEx != null ? dsEx.ExtendedErrorMessage : null);
                    Diagnostic.DebugWarning("Authenticate: [{0}] refused with [{1}]: {2}", Category, name, error.ToString(), ex.Message);
                    if (error == LANDETRODirectoryError.UserNotFound)
                        return null;
                    throw new FaultException<LANDETRODirectoryException>(new LANDETRODirectoryException(error), error.ToString());
                }

                GFIDSIdentity identity = new GFIDSIdentity(name, null);
                identity.IsAuthenticated = true;
                identity.Guid = entry.ConvertedGuid();
                identity.ExpiryDate = GetAccountExpiry(entry);
                return new GFIDSPrincipal(identity, GetRoles(entry));
            }
        }

        /// <summary>
        /// Gives an authenticated identity the user's current groups
        /// </summary>
        public GFIDSPrincipal Authenticate(GFIDSIdentity identity)
        {
            using (DirectoryEntry entry = GetEntryByGuid(identity.Guid))
            {
                try
                {
                    return new GFIDSPrincipal(identity, GetRoles(entry));
                }
                catch (Exception ex)
                {
                    Diagnostic.DebugWarning("Authenticate: identity [{0}] not found: {1}", Category, identity.Name, ex.Message);
                    return new GFIDSPrincipal(new GFIDSIdentity(identity.Name, new GFIDSError(LANDETRODirectoryError.InvalidUser)), null);
                }
            }
        }

        /// <summary>
        /// When the user's password was last set; MinValue when unknown
        /// </summary>
        public DateTime GetLastPwdSet(string guid)
        {
            using (DirectoryEntry entry = GetEntryByGuid(guid))
            {
                return entry.GetLastPwdSet();
            }
        }

        private DirectoryEntry GetEntryByGuid(string guid)
        {
            return Utility.Utility.GetDirectoryEntry(string.Format("{0}<GUID={1}>", Settings.BaseLdapPath, guid), null, null, Settings.SSLEnabled);
        }

        /// <summary>
        /// Maps the data code of the directory's bind error (e.g. "80090308: LdapErr: ..., data 52e, v1db1") to an error
        /// </summary>
        internal static LANDETRODirectoryError GetBindError(string extendedErrorMessage)
        {
            string code = string.IsNullOrEmpty(extendedErrorMessage) || extendedErrorMessage.IndexOf("data ") < 0 || extendedErrorMessage.IndexOf(",", extendedErrorMessage.IndexOf("data ")) < 0
                ? string.Empty
                : Utility.Utility.RetrieveLDAPErrorCodeFromMessage(extendedErrorMessage).ToLowerInvariant();
            switch (code)
            {
                case "525": return LANDETRODirectoryError.UserNotFound;
                case "52e": return LANDETRODirectoryError.InvalidUsernameOrPassword;
                case "532": return LANDETRODirectoryError.PasswordExpired;
                case "701": return LANDETRODirectoryError.EntryExpired;
                case "773": return LANDETRODirectoryError.PasswordNotSet;
                case "775": return LANDETRODirectoryError.UserLockedOut;
                default: return LANDETRODirectoryError.AuthenticationFailed;
            }
        }

        private static string[] GetRoles(DirectoryEntry entry)
        {
            List<string> roles = new List<string>();
            foreach (object group in entry.Properties["memberOf"])
            {
                // CN=LANDETROAdministrators,CN=LANDETROGroups,... gives LANDETROAdministrators
                string dn = group.ToString();
                int end = dn.IndexOf(',');
                roles.Add((end < 0 ? dn : dn.Substring(0, end)).Replace("CN=", string.Empty));
            }
            return roles.ToArray();
        }

        private static DateTime GetAccountExpiry(DirectoryEntry entry)
        {
            using (DirectorySearcher ds = new DirectorySearcher(entry, "(objectClass=*)", new[] { "accountExpires" }) { SearchScope = SearchScope.Base })
            {
                SearchResult result = ds.FindOne();
                long expires = result != null && result.Properties.Contains("accountExpires") ? (long)result.Properties["accountExpires"][0] : 0;
                return expires > 0 && expires < long.MaxValue ? DateTime.FromFileTime(expires) : DateTime.MinValue;
            }
        }
    }
}
