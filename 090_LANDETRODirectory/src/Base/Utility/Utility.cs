using System;
using System.DirectoryServices;

namespace LANDETRO.Directory.Base.Utility
{
    /// <summary>
    /// Directory Utility class
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Default category used for debugging
        /// </summary>
        private static string Category = "DirectoryUtility";

        /// <summary>
        /// Retrieves the LDAP error code from the error message
        /// </summary>
        /// <param name="extendedErrorMessage">the message of the extended error</param>
        /// <returns>the code in string format</returns>
        public static string RetrieveLDAPErrorCodeFromMessage(string extendedErrorMessage)
        {
            var startIdx = extendedErrorMessage.IndexOf("data") + 4;
            var endIdx = startIdx < 4 ? -1 : extendedErrorMessage.IndexOf(",", startIdx);
            if (endIdx < 0)
                return String.Empty;

            return extendedErrorMessage.Substring(startIdx, endIdx - startIdx).Trim();
        }

        /// <summary>
        /// Gets the ADSI DirectoryEntry object
        /// </summary>
        /// <param name="server">the ADSI path to the object</param>
        /// <param name="username">the user name</param>
        /// <param name="password">the password</param>
        /// <param name="isSSLEnabled">if SSL is currently enabled</param>
        /// <returns>the DirectoryEntry object for the accessed ADSI path</returns>
        public static DirectoryEntry GetDirectoryEntry(string server, string username, string password, bool isSSLEnabled)
        {
            DirectoryEntry de = null;

            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                if (!isSSLEnabled)
                {
                    Diagnostic.Debug("Using entry with default credentials and normal port", Category);
                    de = new DirectoryEntry(server, username, password,
                        AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing);
                }
                else
                {
                    Diagnostic.Debug("Using entry with default credentials and SSL port", Category);
                    de = new DirectoryEntry(server, username, password, AuthenticationTypes.Secure | AuthenticationTypes.SecureSocketsLayer);
                }
            }
            else
            {

                if (!isSSLEnabled)
                {
                    Diagnostic.Debug("Using entry with user credentials and normal port", Category);
                    de = new DirectoryEntry(server, username, password,
                        AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing);
                }
                else
                {
                    Diagnostic.Debug("Using entry with user credentials and SSL", Category);
                    de = new DirectoryEntry(server, username, password, AuthenticationTypes.Encryption);
                }
            }

            return de;
        }
    }
}
