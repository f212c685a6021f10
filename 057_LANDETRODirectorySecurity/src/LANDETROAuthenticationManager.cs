/*
 * Authenticates each incoming WCF message and stores the outcome as a principal in the message's
 * "Principal" property, which the authorization policy reads later. If a Windows header is
 * present, the caller's transport-authenticated Windows account is checked first against the
 * built-in Administrator role and then by searching the local administrators group. That check
 * yields the admin principal or an InvalidUser principal. If a forms header is present instead, it
 * carries a serialized identity that is either revalidated or authenticated by name and password
 * through the shared Authentication instance, with a narrow allowance for Authenticate and
 * ResetPassword calls. With neither header the guest principal is used, and the policy collection
 * is returned unchanged.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.IdentityModel.Policy;
using LANDETRO.Directory.Data;
using System.ServiceModel.Channels;
using LANDETRO.Directory.Base;
using System.ServiceModel;
using System.Diagnostics;
using System.IdentityModel.Claims;
using System.IO;
using System.DirectoryServices;
using LANDETRO.Common;
using System.Collections.ObjectModel;

using Security = System.Security;

#endregion

namespace LANDETRO.Directory.Security
{
    #region LANDETROAuthenticationManager

    /// <summary>
    /// Provider for current service authentication scheme
    /// </summary>
    public class LANDETROAuthenticationManager : ServiceAuthenticationManager
    {
        /// <summary>
        /// Define the type which provides authentication services
        /// </summary>
        private Authentication authentication;

        /// <summary>
        /// AdminIdentity object
        /// </summary>
        public GenericPrincipal AdminPrincipal { get; set; }

        /// <summary>
        /// GuestIdentity object
        /// </summary>
        public GenericPrincipal GuestPrincipal { get; set; }

        /// <summary>
        /// Authenticate requests for validity
        /// </summary>
        public LANDETROAuthenticationManager(string appName)
        {
            // Both fixed principals wrap the service process's own Windows account rather than the
            // caller's; they differ only in the second role string, so the role list, not the
            // identity, separates admin from guest.
            AdminPrincipal = new GenericPrincipal(WindowsIdentity.GetCurrent(), new[] { appName, "LocalAdmin" });
            GuestPrincipal = new GenericPrincipal(WindowsIdentity.GetCurrent(), new[] { appName, "Guest" });
            // One Authentication instance is created per manager and reused by every request, both
            // for password checks and for revalidating forms identities.
            authentication = new Authentication();
        }

        /// <summary>
        ///  Main entry point for authenticating all incoming requests
        /// </summary>
        public override ReadOnlyCollection<IAuthorizationPolicy> Authenticate(ReadOnlyCollection<IAuthorizationPolicy> authPolicy, Uri listenUri, ref Message message)
        {
            // The Windows header is checked first, so a message carrying both headers is handled
            // as Windows authentication; only the header's presence matters, and its content is
            // never read.
            int index = message.Headers.FindHeader("WindowsIdentity", "http://www.vendor.example");
            if (index >= 0)
            {
                // The account that the binding's Windows transport security authenticated, not the name that the header claims
                WindowsIdentity callerIdentity = new ServiceSecurityContext(authPolicy).WindowsIdentity;
                // With no Windows identity in the security context the name is empty, which splits
                // into a single element and goes to the no-domain branch.
                string wndIdentity = callerIdentity != null ? callerIdentity.Name : string.Empty;
                Debug("Authenticate: Windows Authentication: [{0}] >>", wndIdentity);

                string[] winAuth = wndIdentity.Split('\\');
                if (winAuth.Length == 2)
                {
                    #region Username with Domain

                    // Any exception while building or checking the Windows identity lands in the
                    // catch, which retries with the group-membership check alone.
                    try
                    {
                        // Attempt to find the user in the builtin roles
                        using (WindowsIdentity wIdentity = new WindowsIdentity(string.Format("{0}@{1}", winAuth[1], winAuth[0])))
                        {
                        WindowsPrincipal wtPrincipal = new WindowsPrincipal(wIdentity);

                        // Check that the user is an administrator
                        if (wtPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                        {
                            Debug("Authenticate: User found in built in roles Administrator");
                            // Holding the built-in Administrator role is enough by itself; the
                            // group search runs only when that role check fails.
                            message.Properties["Principal"] = AdminPrincipal;
                        }
                        else if (IsLocalAdministrator(winAuth))
                        {
                            message.Properties["Principal"] = AdminPrincipal;
                            Debug("Authenticate: Principal Set to Admin Principal");
                        }
                        else
                        {
                            Debug("Warning: Authenticate: Could not verify user against local administrator group");
                            // A caller who passes neither check gets a principal whose identity
                            // carries InvalidUser; the authorization policy turns that error into
                            // a fault, so the message is not rejected here.
                            message.Properties["Principal"] = new GFIDSPrincipal(new GFIDSIdentity(wndIdentity, new GFIDSError(LANDETRODirectoryError.InvalidUser)), null);
                        }
                        }
                    }
                    catch (Exception ex)
                    {
                        // User was not found in the build in roles
                        Debug("Warning: Authenticate: User [{0}] not found in built in roles. Failed with [{1}]. Attempting LocalAdminCheck", winAuth[1], ex.ToString());
                        
                        // Attempt to verify user through local administrator group
                        if (IsLocalAdministrator(winAuth))
                        {
                            message.Properties["Principal"] = AdminPrincipal;
                            Debug("Authenticate: Principal Set to Admin Principal");
                        }
                        else
                        {
                            // User is not admin...Set them to an invalid user principal
                            Debug("Warning: Authenticate: Could not verify user against local administrator group");
                            message.Properties["Principal"] = new GFIDSPrincipal(new GFIDSIdentity(wndIdentity, new GFIDSError(LANDETRODirectoryError.InvalidUser)), null);
                        }
                    }

                    #endregion
                }
                else
                {
                    #region Username With No Domain

                    // Attempt to verify user through local administrator group
                    if (IsLocalAdministrator(wndIdentity))
                    {
                        // Without a domain the group search compares account names only, so any
                        // member with this name matches whatever domain or machine it belongs to.
                        Debug("Authenticate: NoDomain Principal Set to Admin Principal");
                        message.Properties["Principal"] = AdminPrincipal;
                    }
                    else
                    {
                        // User is not admin...Set them to an invalid user principal
                        Debug("Warning: Authenticate: Could not verify NoDomain user against local administrator group");
                        message.Properties["Principal"] = new GFIDSPrincipal(new GFIDSIdentity(wndIdentity, new GFIDSError(LANDETRODirectoryError.InvalidUser)), null);
                    }

                    #endregion
                }
            }
            else
            {
                index = message.Headers.FindHeader("FormsIdentity", "http://www.vendor.example");
                if (index >= 0)
                {
                    // The header is deserialized into a GFIDSIdentity; its IsAuthenticated flag
                    // decides between revalidating an earlier result and checking the supplied
                    // password.
                    GFIDSIdentity creds = message.Headers.GetHeader<GFIDSIdentity>(index);
                    Debug("Authenticate: Forms Authentication: [{0}] >>", creds.Name);

                    GFIDSPrincipal principal = null;

                    if (creds.IsAuthenticated)
                    {
                        Debug("Authenticate: User already authenticated....validating identity", creds.Name);
                        principal = ValidateAuthenticatedIdentity(creds);
                    }
                    else
                    {
                        try
                        {
                            Debug("Authenticate: User not yet authenticated....performing authentication", creds.Name);
                            // A null result becomes an InvalidUsernameOrPassword principal; a
                            // directory fault is handled in the catch below, and any other
                            // exception type propagates out of this method.
                            principal = authentication.Authenticate(creds.Name, creds.Password);
                            if (principal == null)
                            {
                                Debug("Warning: Authenticate: User could not be authenticated. SaltUser could not be found. Confirm correct username has been used.", creds.Name);
                                principal = new GFIDSPrincipal(new GFIDSIdentity(creds.Name, new GFIDSError(LANDETRODirectoryError.InvalidUsernameOrPassword)), null);
                            }
                        }
                        catch (FaultException<LANDETRODirectoryException> ex)
                        {
                            Debug("Warning: Authenticate: Authentication failed with [{0}]....checking if operation is forecly allowed", ex.ToString());
                            // IsOperationForcelyAllowed can return null, and in that case the
                            // Principal property below is set to null.
                            principal = IsOperationForcelyAllowed(message.Headers.Action, creds, ex);
                        }
                    }

                    // Every forms outcome, success or error, is stored here; errors travel inside
                    // the identity and are raised later by the authorization policy.
                    message.Properties["Principal"] = principal;
                }
                else
                {
                    Debug("Using Guest Principal....no identity provided >>");
                    message.Properties["Principal"] = GuestPrincipal;
                }
            }

            Debug("Authenticate: <<");
            
            // The incoming policies are returned unchanged; the authentication result reaches
            // later stages only through the message property.
            return authPolicy;
        }

        #region Authentication Helper Methods

        /// <summary>
        /// Validates the authenticated identity to ensure identity has not expired or changed
        /// In either of these cases, credentials will be forced to be re-evaluated
        /// </summary>
        private GFIDSPrincipal ValidateAuthenticatedIdentity(GFIDSIdentity credentials)
        {
            GFIDSPrincipal principal = null;

            // The last password-set time is looked up by the identity's Guid before either check,
            // so the lookup runs even for an identity that is already expired.
            DateTime lastPwdSet = authentication.GetLastPwdSet(credentials.Guid);
            // Expiry is tested first, so an identity that is both expired and older than a
            // password change reports EntryExpired.
            if (credentials.IsExpired)
            {
                Debug("ValidateAuthenticatedIdentity: Identity for [{0}] is expired", credentials.Name);
                principal = new GFIDSPrincipal(new GFIDSIdentity(credentials.Name, new GFIDSError(LANDETRODirectoryError.EntryExpired)), null);
            }
            else if (lastPwdSet > credentials.CreatedDate)
            {
                // A password set after the identity was created invalidates the identity with
                // PasswordChanged, so the caller has to authenticate again.
                Debug("ValidateAuthenticatedIdentity: Identity for [{0}] has had a password change", credentials.Name);
                principal = new GFIDSPrincipal(new GFIDSIdentity(credentials.Name, new GFIDSError(LANDETRODirectoryError.PasswordChanged)), null);
            }
            else
            {
                Debug("ValidateAuthenticatedIdentity: Identity valid..retrieving latest permissions", credentials.Name);
                // Only an identity that passes both checks is re-authenticated, which refreshes
                // its permissions; the as-cast yields null if the result is not a GFIDSPrincipal.
                principal = authentication.Authenticate(credentials) as GFIDSPrincipal;
            }

            return principal;
        }

        /// <summary>
        /// Checks if the current user is allowed to complete the current operation
        /// if their authentication was failed
        /// </summary>
        /// <returns>Returns a GFIDSPrincipal containing information on whether or not to allow the authentication or not</returns>
        private GFIDSPrincipal IsOperationForcelyAllowed(string actionHeader, GFIDSIdentity credentials, FaultException<LANDETRODirectoryException> ex)
        {
            GFIDSPrincipal principal = null;

            // The action name is the text after the last '/', so "Service/ResetPassword" gives
            // "ResetPassword"; an action with no '/' is used whole, because LastIndexOf returns -1
            // and the substring starts at 0.
            string actionName = !string.IsNullOrEmpty(actionHeader) ? actionHeader.Substring(actionHeader.LastIndexOf('/') + 1) : string.Empty;

            // These are the only operations where a user could have his authentication failed but should still be allowed
            // to authenticate.
            if (!string.IsNullOrEmpty(actionName) && (actionName.Equals("Authenticate") || actionName.Equals("ResetPassword")))
            {
                // The fault detail's event-log id is cast to the directory error enum to decide
                // which failures may be let through.
                switch ((LANDETRODirectoryError)ex.Detail.GetMessageEventLogID())
                {
                    case LANDETRODirectoryError.PasswordNotSet:
                    case LANDETRODirectoryError.EntryExpired:
                    case LANDETRODirectoryError.PasswordExpired:
                        Debug("Authentication has been forcely allowed for method [{0}]", actionName);
                        // The submitted credentials are wrapped unchanged with no error, so the
                        // Authenticate or ResetPassword call proceeds even though the password is
                        // unset or expired, or the entry has expired.
                        principal = new GFIDSPrincipal(credentials, null);
                        break;

                    default:
                        // Any other fault on these two actions is reported as a wrong name or
                        // password, whatever the underlying directory error was.
                        Debug("Warning: Authentication has been disallowed with invalid data. Ensure Username and Password are correct");
                        principal = new GFIDSPrincipal(new GFIDSIdentity(credentials.Name, new GFIDSError(LANDETRODirectoryError.InvalidUsernameOrPassword)), null);
                        break;
                }
            }
            else
            {
                // For every other action the result stays null, so the caller's Principal property
                // ends up null rather than an error principal.
                Debug("Warning: Authentication has been disallowed since user is [{0}] with operation [{1}]", (LANDETRODirectoryError)ex.Detail.GetMessageEventLogID(), actionName);
            }

            return principal;
        }

        #endregion

        # region Debug Methods

        /// <summary>
        /// Send messages to debug
        /// </summary>
        private void Debug(string msg)
        {
            // A call with a single string binds to this overload, so braces in it are written
            // literally rather than formatted.
            Trace.WriteLine(msg, "AuthenticationManager");
        }

        /// <summary>
        /// Send messages to debug with parameters
        /// </summary>
        private void Debug(string msg, params object[] obj)
        {
            // string.Format ignores surplus arguments, so calls that pass a name without a
            // placeholder log only the fixed text.
            Trace.WriteLine(string.Format(msg, obj), "AuthenticationManager");
        }

        #endregion

        #region Windows Authentication Helper Methods

        /// <summary>
        /// Helper Method to Convert SID to username
        /// </summary>
        private string GetNameFromSID(SecurityIdentifier sid)
        {
            // Translate throws IdentityNotMappedException when the SID cannot be mapped to an
            // account name.
            NTAccount ntAccount = (NTAccount)sid.Translate(typeof(NTAccount));
            return ntAccount.ToString();
        }

        /// <summary>
        /// Helper Method to get the domain or machine segment that precedes the account name in a WinNT path
        /// </summary>
        private static string GetPathDomain(string path)
        {
            string[] parts = path.Split('/');
            return parts.Length >= 2 ? parts[parts.Length - 2] : string.Empty;
        }

        /// <summary>
        /// Helper Method to Check if User is in a specified group
        /// </summary>
        private bool IsUserInGroup(string username, System.DirectoryServices.DirectoryEntry admGroup, string domain = null)
        {
            try
            {
                // The ADSI "members" method returns a collection of COM objects; each one is
                // wrapped in its own DirectoryEntry and disposed after it is checked.
                var members = admGroup.Invoke("members", null);
                foreach (object x in (System.Collections.IEnumerable)members)
                {
                    using (System.DirectoryServices.DirectoryEntry member = new System.DirectoryServices.DirectoryEntry(x))
                    {
                        // If domain is not null, check nested group membership
                        if (!string.IsNullOrEmpty(domain))
                        {
                            if (member.SchemaClassName.Equals("Group"))
                            {
                                string domainName = member.Path.Replace("WinNT://", string.Empty);
                                int nameIndex = domainName.IndexOf('/');
                                domainName = domainName.Remove(nameIndex, domainName.Length - nameIndex);

                                Debug("IsUserInGroup: Checking nested group membership for [{0}]", member.Name);
                                if (string.Equals(domainName, domain, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (IsUserInGroup(username, member, domain))
                                        return true;
                                }
                            }
                        }

                        // Check if username is one of the members
                        if (member != null && string.Equals(member.Name, username, StringComparison.OrdinalIgnoreCase) &&
                            (string.IsNullOrEmpty(domain) || string.Equals(GetPathDomain(member.Path), domain, StringComparison.OrdinalIgnoreCase)))
                        {
                            // A match needs the same account name, ignoring case, and, when a
                            // domain was given, the same next-to-last path segment; without a
                            // domain any member with that name matches.
                            Debug("IsUserInGroup: User [{0}] is administrator", member.Name);
                            return true;
                        }

                        Debug("IsUserInGroup: User [{0}] is not administrator in group", member.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends this group's search and is reported as false; a failure inside
                // a nested group's call returns false there and does not stop the outer loop.
                Debug("Error: LocalAdmin IsUserInGroup: Failed with [{0}]", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Helper Method to Check Admin Status Against Group
        /// </summary>
        private bool IsLocalAdministrator(string[] username)
        {
            SecurityIdentifier adminGroupSID = new SecurityIdentifier("S-1-5-32-544");
            // The SID is translated to a "PREFIX\Group" account name whose group part is the name
            // the machine's WinNT directory lists.
            string adminName = GetNameFromSID(adminGroupSID);
            Debug("IsLocalAdministrator: adminName => [{0}]", adminName);

            // Path.DirectorySeparatorChar is the backslash on Windows, so names[1] is the group
            // part after the prefix.
            string[] names = adminName.Split(Path.DirectorySeparatorChar);
            Debug("IsLocalAdministrator: adminName split => [{0}]", names[1]);

            bool isLocalAdmin = false;
            using (DirectoryEntry machine = new DirectoryEntry("WinNT://" + Environment.MachineName))
            {
                // The group is looked up by that name among the local machine's children; both
                // directory entries are disposed by the using blocks.
                using (DirectoryEntry admGroup = machine.Children.Find(names[1], "group"))
                {
                    // The array length selects the mode: two elements mean domain and user, and
                    // any other length uses only the first element as a machine user name.
                    if (username.Length == 2)
                    {
                        // Domain Username
                        Debug("IsLocalAdministrator: Attempting Domain Admin check for [{0}] - [{1}]", username[0], username[1]);
                        isLocalAdmin = IsUserInGroup(username[1], admGroup, username[0]);
                    }
                    else
                    {
                        // Machine Username
                        Debug("IsLocalAdministrator: Attempting Local Admin check for [{0}]", username[0]);
                        isLocalAdmin = IsUserInGroup(username[0], admGroup);
                    }

                    if (isLocalAdmin)
                        return isLocalAdmin;
                }
            }

            Debug("IsLocalAdministrator: is local admin ? => [{0}] <<", isLocalAdmin);
            return isLocalAdmin;
        }

        /// <summary>
        /// Helper Method to Check Admin Status Against Group using Username without a Domain
        /// </summary>
        private bool IsLocalAdministrator(string username)
        {
            // Wrapping the name in a one-element array selects the no-domain check, so the group
            // search compares names only.
            return IsLocalAdministrator(new string[] { username });
        }

        #endregion
    }

    #endregion
}
