/*
 * Serves client requests against a server over a remoting helper: personal and global allow and
 * block list edits, spam and legitimate-mail training, settings queries, and, for multi-node
 * setups, certificate exchange and host registration. Server settings, the product folder,
 * counters and token extraction all come through an IRemotingHelper. MasterClass caches that
 * helper in a static field, while MultiNodeService asks its own static activator for one on each
 * call. The personal-list methods validate the address, refuse local domains, resolve the user
 * name to a SID and then edit the list store, turning any thrown failure into a ClientAccessResult
 * after logging it. Their list overloads hand the work to a new thread and return at once, and
 * counters are raised on separate threads through IncrementCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using Sid = MEC.Sid;

namespace MailEssentialsClientService
{
    /// <summary>
    /// Holds only static members: the logging helpers, the shared address regex, the lazily created
    /// remoting helper and the cached data path. Both nested service classes use them, and nothing
    /// is kept per instance.
    /// </summary>
    public class MasterClass
    {
        #region Private Member Variables

        /// <summary>
        /// Category given to Trace by the overloads that take no category argument. SharedService
        /// passes its own category instead, so its lines can be told apart from these.
        /// </summary>
        private const string logCategory = "ConfigurationUI";
        /// <summary>
        /// Address pattern used by IsEmailValid. It is anchored at both ends, so the whole trimmed
        /// string must match, not just part of it. The local part is one or more runs of the listed
        /// characters joined by single dots, so a leading, trailing or doubled dot fails. Exactly
        /// one '@' follows, because neither side's character set admits another. The domain side
        /// offers two alternatives followed by an optional ']'. The pattern is compiled once and is
        /// culture-invariant, so every call reuses the same matcher whatever the thread culture.
        /// </summary>
        static Regex regex = new Regex(@"^[a-zA-Z0-9!$'*+/\-_#%?^`&=~}{|]+(\.[a-zA-Z0-9!$'*+/\-_#%?^`&=~}{|]+)*@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w\--['&_\]]]+)(\.[\w\--['&_\]]]+)*))(\]?)$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        /// <summary>
        /// Proxy kept by GetRemotingHelperInstance. It is null until the first call creates it, and
        /// after that every MasterClass and SharedService call reuses it.
        /// </summary>
        static MEC.Configuration.Base.IRemotingHelper remoteHelper = null;
        /// <summary>
        /// Cache for GetASDataPath. It stays null until first requested, and from then on the
        /// product folder is not queried again for this value.
        /// </summary>
        static string meProductFolder;

        #endregion

        #region Public Functions

        /// <summary>
        /// Write debug entry in the log file.
        /// </summary>
        /// <param name="log"></param>
        public static void LogDebug(string log)
        {
            // Trace.WriteLine with a category writes the category and then the message to the
            // registered trace listeners. No level prefix is added, which is what marks a line as
            // debug.
            System.Diagnostics.Trace.WriteLine(log, logCategory);
        }

        /// <summary>
        /// Write error entry in the log file.
        /// </summary>
        /// <param name="log"></param>
        public static void LogError(string log)
        {
            // All levels go through the same Trace call, so the 'Error: ' prefix is the only thing
            // that tells error lines from debug lines under the default category.
            System.Diagnostics.Trace.WriteLine(string.Format("Error: {0}", log), logCategory);
        }

        /// <summary>
        /// Write error entry in the log file.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="category"></param>
        public static void LogError(string log, string category)
        {
            // Same prefix as the one-argument overload, but written under the caller's category so
            // that service-specific failures can be filtered apart.
            System.Diagnostics.Trace.WriteLine(string.Format("Error: {0}", log), category);
        }

        /// <summary>
        /// Write debug entry in the log file.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="category"></param>
        public static void LogDebug(string log, string category)
        {
            // Unprefixed, like the default-category debug overload; only the category differs.
            System.Diagnostics.Trace.WriteLine(log, category);
        }

        /// <summary>
        /// Write warning entry in the log file.
        /// </summary>
        /// <param name="log"></param>
        public static void LogWarning(string log)
        {
            // The 'Warning: ' prefix marks the level under the default category.
            System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", log), logCategory);
        }

        /// <summary>
        /// Write warning entry in the log file.
        /// </summary>
        /// <param name="log"></param>
        /// <param name="category"></param>
        public static void LogWarning(string log, string category)
        {
            // Caller-chosen category with the 'Warning: ' prefix. SharedService uses it for the
            // local-domain and already-listed outcomes, which are refusals rather than failures.
            System.Diagnostics.Trace.WriteLine(string.Format("Warning: {0}", log), category);
        }

        /// <summary>
        /// Returns Remoting Helper instance.
        /// </summary>
        /// <returns></returns>
        public static MEC.Configuration.Base.IRemotingHelper GetRemotingHelperInstance()
        {
            // Lazy creation: the first call builds the proxy and stores it in the static field,
            // and later calls return the stored object without contacting the activator again.
            if (remoteHelper != null)
            {
                return remoteHelper;
            }
            MEC.RemotingActivator remotingActivator = new MEC.RemotingActivator();
            // GetObject returns object, so the cast to IRemotingHelper is needed. If activation
            // throws, the assignment never happens and the field stays null, so the next call
            // tries again instead of reusing a broken value.
            remoteHelper = (MEC.Configuration.Base.IRemotingHelper)remotingActivator.GetObject(typeof(MEC.Configuration.Base.IRemotingHelper));
            return remoteHelper;
        }

        /// <summary>
        /// Returns whether the email address is valid.
        /// </summary>
        /// <param name="inputEmail">Email address.</param>
        /// <param name="includesDomainWildCard">Whether email address has domain wildcard.</param>
        /// <returns></returns>
        static bool IsEmailValid(string inputEmail, bool includesDomainWildCard)
        {
            // Null and empty input are rejected before Trim, so Trim never runs on null. A string
            // of only spaces passes this check, trims to empty and then fails the regex, which
            // needs at least one character on each side of '@'.
            if (string.IsNullOrEmpty(inputEmail))
            {
                return false;
            }

            // The trimmed value stays local to this method; the string held by the caller is
            // unchanged.
            inputEmail = inputEmail.Trim();

            // With wildcards allowed, each '*' becomes 'a' so the regex sees an ordinary
            // character. For example, a local part of just '*' is checked as 'a' and passes, and a
            // '*' inside a domain label is checked as a letter. Every caller in this class passes
            // true.
            if (includesDomainWildCard)
            {
                inputEmail = inputEmail.Replace("*", "a");
            }

            return regex.IsMatch(inputEmail);
        }
        /// <summary>
        /// Returns whether the email domain is local.
        /// </summary>
        /// <param name="email">Email address.</param>
        /// <param name="allLocalDomainObjs">List of all local domains.</param>
        /// <returns></returns>
        static bool IsDomainLocal(string email, List<MEC.Configuration.Base.SharedSettingsDomainsObj> allLocalDomainObjs)
        {
            // Reduces the domain objects to their names so that the match below compares plain
            // strings.
            List<string> allLocalDomains = allLocalDomainObjs.Select(domain => { return domain.Domain; }).ToList();
            // Index 1 is the text after the first '@'. Every caller runs IsEmailValid first, which
            // needs an '@', so the split always has a second part.
            string emailAddressDomain = email.Split('@')[1];
            // Both sides are lowered, so a stored 'Example.Local' matches an address ending in
            // '@example.local', and a single match is enough to make the domain local. Only the
            // whole domain counts: a subdomain of a local domain does not match.
            if (allLocalDomains.Where(domain => domain.ToLower() == emailAddressDomain.ToLower()).Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether the Window Directory is being used for users and user groups.
        /// </summary>
        /// <returns></returns>
        private static bool IsUsingActiveDirectory()
        {
            // Not cached: each call fetches the user-management object again through the helper
            // and reads its directory flag.
            return GetRemotingHelperInstance().GetUserManagementObject().UsingActiveDirectory;
        }

        /// <summary>
        /// Returns the product's data folder.
        /// </summary>
        /// <returns></returns>
        public static string GetASDataPath()
        {
            // The first call joins the product folder with 'Data\\' and caches the result.
            // Path.Combine keeps the trailing separator, so the returned path already ends in a
            // backslash.
            if (meProductFolder == null)
            {
                meProductFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
            }
            return meProductFolder;
        }

        #endregion

        #region Shared Service Class

        /// <summary>
        /// Entry points for client list edits and spam training. Single-item methods do their work
        /// on the calling thread and map outcomes to ClientAccessResult. List overloads start a
        /// worker thread and report NoError as soon as it is running. In the list and training
        /// methods, exceptions are logged under this class's category and become Error instead of
        /// propagating.
        /// </summary>
        public class SharedService
        {
            /// <summary>
            /// Shared by every SharedService method so their lines can be filtered together.
            /// </summary>
            private const string category = "ClientAccessService";

            /// <summary>
            /// Adds one address to a user's personal allow list. The steps run in this order:
            /// validate the address, refuse local domains, resolve the caller's SID, remove the
            /// address from the same user's blocklist, refuse duplicates, then add it and raise the
            /// counter. The results are EmailAddressLocal, EmailAlreadyExists, NoError, or Error
            /// for anything thrown, including an invalid address or a user that cannot be resolved.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToPersonalWhitelist(string whitelistedEmail, string loggedInUser)
            {
                LogDebug("AddToPersonalWhitelist...", category);
                LogDebug(string.Format("AddToPersonalWhitelist...Whitelisted Email: {0} for user: {1}", whitelistedEmail, loggedInUser), category);

                try
                {
                    // Each handler comes from its own factory set up for the configuration UI. The
                    // blocklist handler is needed because an allowed address is first taken off
                    // the same user's blocklist.
                    MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler pwlDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalWhitelistDB();
                    MailEssentials.ControlLists.Personal.Blacklist.CPBL_DBHandler pblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalBlacklistDB();

                    // Both handlers are initialised with the data folder before any query. The
                    // path is the same one GetASDataPath caches, computed again here.
                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pwlDB.Init(productFolder);
                    pblDB.Init(productFolder);

                    // A null address throws NullReferenceException here, and the catch turns it
                    // into Error.
                    whitelistedEmail = whitelistedEmail.Trim();

                    // An invalid address throws so that the catch logs the reason. The caller then
                    // receives plain Error, not a separate result code.
                    if (!IsEmailValid(whitelistedEmail, true))
                    {
                        throw new Exception("Email is not valid!");
                    }
                    // Local-domain addresses are refused before the user is resolved or any store
                    // is touched, so nothing changes for them.
                    if (IsDomainLocal(whitelistedEmail, GetRemotingHelperInstance().GetSharedSettingsDomainList()))
                    {
                        LogWarning("AddToPersonalWhitelist... Domain is local", category);
                        return MEC.Configuration.Base.ClientAccessResult.EmailAddressLocal;
                    }

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("AddToPersonalWhitelist... User logged in: {0} ", loggedInUser), category);
                    // User names already qualified with a backslash or '@' are used as given. A
                    // bare name gets '@' plus the local domain only when directory users are
                    // enabled. For example, 'user1' becomes 'user1@' followed by the domain from
                    // Sid.GetSId.GetLocalDomain, while without the directory 'user1' is passed on
                    // unchanged.
                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("AddToPersonalWhitelist... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    // Personal-list rows are keyed by this SID, not by the user name. A null or
                    // empty result aborts with Error before anything is written.
                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }

                    // The blocklist removal runs before the duplicate check. An address on both
                    // lists is therefore taken off the blocklist even when the call then returns
                    // EmailAlreadyExists. A failed delete throws before the allow list is touched.
                    if (pblDB.IsEmailBlacklisted(sid, whitelistedEmail, false))
                    {
                        LogDebug("AddToPersonalWhitelist... Email is in the personal blocklist", category);
                        bool isEmailDeleted = pblDB.Delete(sid, whitelistedEmail);
                        if (isEmailDeleted)
                        {
                            LogDebug("AddToPersonalWhitelist... Email is removed from the personal blocklist", category);
                        }
                        else
                        {
                            throw new Exception("Deleting the item from the blocklist FAILED! Please check the PWLBL-DBHandling log file for more information!");
                        }
                    }

                    // An existing entry for this SID returns EmailAlreadyExists without writing,
                    // so repeating the same request leaves the store as it was.
                    bool isEmailWhitelisted = pwlDB.IsEmailWhitelisted(sid, whitelistedEmail, false);
                    if (isEmailWhitelisted)
                    {
                        LogWarning("AddToPersonalWhitelist... Email is already whitelisted by this user!", category);
                        return MEC.Configuration.Base.ClientAccessResult.EmailAlreadyExists;
                    }

                    // Add returning false is raised as an exception, so the catch logs it and the
                    // method returns Error.
                    bool added = pwlDB.Add(sid, whitelistedEmail);

                    if (added)
                    {
                        LogDebug("AddToPersonalWhitelist...ok", category);
                        // The counter is raised on its own thread so the reply is not held up by
                        // the helper call. The thread is not joined, and its outcome does not
                        // affect the NoError returned here.
                        Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                        t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.WhitelistsGivenIndividually);
                        return MEC.Configuration.Base.ClientAccessResult.NoError;
                    }
                    else
                    {
                        throw new Exception("Please check the PWLBL-DBHandling log file for more information!");
                    }
                }
                catch (Exception ex)
                {
                    LogError("AddToPersonalWhitelist...FAILED! " + ex, category);
                }
                // Reached only through the catch, because every success or recognised refusal
                // returns earlier.
                return MEC.Configuration.Base.ClientAccessResult.Error;
            }

            /// <summary>
            /// ParameterizedThreadStart takes a single object, so the user and the list are packed
            /// into an ArrayList. The worker unpacks them by position, user at index 0 and list at
            /// index 1, so the order of these Adds must match.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToPersonalWhitelist(List<string> whitelistedEmails, string loggedInUser)
            {
                LogDebug("AddToPersonalWhitelist-Bulk...", category);

                try
                {
                    ArrayList obj = new ArrayList();
                    obj.Add(loggedInUser);
                    obj.Add(whitelistedEmails);
                    Thread t = new Thread(new ParameterizedThreadStart(AddToPersonalWhitelistBulkThread));
                    t.Start(obj);
                    // NoError only means the thread started. Validation, SID lookup and storage
                    // happen later and are only logged. Error is returned only when creating or
                    // starting the thread throws.
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("AddToPersonalWhitelist-Bulk...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }
            /// <summary>
            /// Worker for the bulk allow-list add. It resolves the SID once, drops invalid and
            /// local-domain entries from the list, then stores the rest in a single handler call.
            /// There is no per-address duplicate check here, and the counter follows the row count
            /// the handler reports.
            /// </summary>
            private static void AddToPersonalWhitelistBulkThread(object o)
            {
                LogDebug("AddToPersonalWhitelistBulkThread...", category);

                try
                {
                    MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler pwlDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalWhitelistDB();
                    MailEssentials.ControlLists.Personal.Blacklist.CPBL_DBHandler pblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalBlacklistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pwlDB.Init(productFolder);
                    pblDB.Init(productFolder);

                    // The casts mirror the packing in the bulk method, user at index 0 and list at
                    // index 1. Convert.ToString maps a null user to an empty string rather than
                    // null.
                    ArrayList objArray = (ArrayList)o;
                    string loggedInUser = System.Convert.ToString(objArray[0]);
                    List<string> whitelistedEmails = (List<string>)objArray[1];

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("AddToPersonalWhitelistBulkThread... User logged in: {0} ", loggedInUser), category);


                    // Same user-name qualification rule as the single-item methods: a bare name
                    // gets the local domain only when directory users are enabled.
                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("AddToPersonalWhitelistBulkThread... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    // The SID is resolved once for the whole list; a null or empty result throws,
                    // and nothing is written for any entry.
                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }
                    LogDebug(string.Format("AddToPersonalWhitelistBulkThread... User Sid: {0} ", sid), category);

                    // The local domains are fetched once before the loop rather than once per
                    // address.
                    List<MEC.Configuration.Base.SharedSettingsDomainsObj> localDomains = GetRemotingHelperInstance().GetSharedSettingsDomainList();

                    // Rejected entries are collected first and removed afterwards, because
                    // changing a List while a foreach runs over it throws
                    // InvalidOperationException.
                    List<string> emailsToRemove = new List<string>();
                    LogDebug("AddToPersonalWhitelistBulkThread...Whitelisted emails before checks: " + whitelistedEmails.Count(), category);
                    foreach (string email in whitelistedEmails)
                    {
                        // An invalid entry skips the domain check through continue, so
                        // IsDomainLocal never splits a string that may lack an '@'.
                        if (!IsEmailValid(email, true))
                        {
                            emailsToRemove.Add(email);
                            continue;
                        }
                        if (IsDomainLocal(email, localDomains))
                        {
                            emailsToRemove.Add(email);                            
                        }
                    }
                    // List.Remove drops the first match on each call. A rejected address listed
                    // twice is queued twice, so both copies go. This edits the list instance the
                    // bulk method received.
                    foreach (string eml in emailsToRemove)
                    {
                        whitelistedEmails.Remove(eml);
                    }
                    LogDebug("AddToPersonalWhitelistBulkThread...Whitelisted emails after checks: " + whitelistedEmails.Count(), category);

                    int recordsAffected = 0;
                    // The filtered list is converted to an array and stored in one call.
                    // recordsAffected comes back from the handler and drives the counter loop
                    // below.
                    bool added = pwlDB.Add(sid, whitelistedEmails.ToArray(), out recordsAffected);

                    if (added)
                    {
                        LogDebug("AddToPersonalWhitelistBulkThread...ok - Records: " + recordsAffected, category);
                        // Starts one counter thread per affected record, each adding one. For
                        // example, 3 records start 3 threads with WhitelistsGivenIndividually, and
                        // 0 records start none.
                        for (int i = 0; i < recordsAffected; i++)
                        {
                            Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                            t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.WhitelistsGivenIndividually);
                        }
                    }
                    else
                    {
                        LogError("AddToPersonalWhitelistBulkThread... FAILED! Check Pwlbl module.", category);
                    }
                }
                catch (Exception ex)
                {
                    LogError("AddToPersonalWhitelistBulkThread...FAILED! " + ex, category);
                }
            }


            /// <summary>
            /// Removes one address from the user's personal allow list. The format is validated,
            /// but there is no local-domain check here, unlike the add paths. A Delete returning
            /// false is raised and ends as Error.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult DelFromPersonalWhitelist(string whitelistedEmail, string loggedInUser)
            {
                LogDebug("DelFromPersonalWhitelist...", category);
                LogDebug(string.Format("DelFromPersonalWhitelist...Whitelisted Email: {0} for user: {1}", whitelistedEmail, loggedInUser), category);

                try
                {
                    MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler pwlDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalWhitelistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pwlDB.Init(productFolder);

                    // The trimmed address is the one used for validation and for the delete key.
                    whitelistedEmail = whitelistedEmail.Trim();

                    if (!IsEmailValid(whitelistedEmail, true))
                    {
                        throw new Exception("Email is not valid!");
                    }

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("DelFromPersonalWhitelist... User logged in: {0} ", loggedInUser), category);

                    // Same user-name qualification as the add methods, so the SID matches the one
                    // the entry was stored under.
                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("DelFromPersonalWhitelist... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }

                    // The row is addressed by the resolved SID and the trimmed address. No counter
                    // is raised for removals.
                    bool isDeleted = pwlDB.Delete(sid, whitelistedEmail);
                    if (isDeleted)
                    {
                        LogDebug("DelFromPersonalWhitelist...ok", category);
                        return MEC.Configuration.Base.ClientAccessResult.NoError;
                    }
                    else
                    {
                        throw new Exception("Deleting the item from the whitelist FAILED! Please check the PWLBL-DBHandling log file for more information!");
                    }
                }
                catch (Exception ex)
                {
                    LogError("DelFromPersonalWhitelist...FAILED! " + ex, category);
                }
                return MEC.Configuration.Base.ClientAccessResult.Error;
            }

            /// <summary>
            /// Packed the same way as the bulk add, user at index 0 and list at index 1. NoError
            /// only means the worker thread started.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult DelFromPersonalWhitelist(List<string> whitelistedEmails, string loggedInUser)
            {
                LogDebug("DelFromPersonalWhitelist-Bulk...", category);

                try
                {
                    ArrayList obj = new ArrayList();
                    obj.Add(loggedInUser);
                    obj.Add(whitelistedEmails);
                    Thread t = new Thread(new ParameterizedThreadStart(DelFromPersonalWhitelistBulkThread));
                    t.Start(obj);
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("DelFromPersonalWhitelist-Bulk...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }
            /// <summary>
            /// Worker for the bulk allow-list delete. It resolves the SID and passes the whole list
            /// to the handler in one call. Entries are neither validated nor filtered before
            /// deletion, and no counter is raised.
            /// </summary>
            private static void DelFromPersonalWhitelistBulkThread(object o)
            {
                LogDebug("DelFromPersonalWhitelistBulkThread...", category);

                try
                {
                    MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler pwlDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalWhitelistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pwlDB.Init(productFolder);

                    // Unpacks the user and the list in the order the bulk method packed them.
                    ArrayList objArray = (ArrayList)o;
                    string loggedInUser = System.Convert.ToString(objArray[0]);
                    List<string> whitelistedEmails = (List<string>)objArray[1];

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("DelFromPersonalWhitelistBulkThread... User logged in: {0} ", loggedInUser), category);

                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("DelFromPersonalWhitelistBulkThread... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    // A SID that cannot be resolved throws, and the catch below logs it; no caller
                    // is waiting for the result.
                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }
                    LogDebug(string.Format("DelFromPersonalWhitelistBulkThread... User Sid: {0} ", sid), category);

                    List<MEC.Configuration.Base.SharedSettingsDomainsObj> localDomains = GetRemotingHelperInstance().GetSharedSettingsDomainList();

                    LogDebug("DelFromPersonalWhitelistBulkThread...Whitelisted emails before checks: " + whitelistedEmails.Count(), category);

                    // This handler overload takes the List<string> directly, while the add path
                    // converts to an array. A false result is only logged, because the caller
                    // already has its NoError.
                    bool isDeleted = pwlDB.Delete(sid, whitelistedEmails);

                    if (isDeleted)
                    {
                        LogDebug("DelFromPersonalWhitelistBulkThread...ok", category);
                    }
                    else
                    {
                        LogError("DelFromPersonalWhitelistBulkThread... FAILED! Check Pwlbl module.", category);
                    }
                }
                catch (Exception ex)
                {
                    LogError("DelFromPersonalWhitelistBulkThread...FAILED! " + ex, category);
                }
            }

            /// <summary>
            /// Mirror of AddToPersonalWhitelist with the lists swapped. An address on the user's
            /// allow list is removed from it first, an existing blocklist entry returns
            /// EmailAlreadyExists, and a successful add raises BlocklistsGivenIndividually.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToPersonalBlocklist(string blocklistedEmail, string loggedInUser)
            {
                LogDebug("AddToPersonalBlocklist...", category);
                LogDebug(string.Format("AddToPersonalBlocklist...Blocklisted Email: {0} for user: {1}", blocklistedEmail, loggedInUser), category);

                try
                {
                    // Both handlers are needed because a blocked address is first taken off the
                    // same user's allow list.
                    MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler pwlDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalWhitelistDB();
                    MailEssentials.ControlLists.Personal.Blacklist.CPBL_DBHandler pblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalBlacklistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pwlDB.Init(productFolder);
                    pblDB.Init(productFolder);

                    // A null address throws here and becomes Error through the catch.
                    blocklistedEmail = blocklistedEmail.Trim();

                    if (!IsEmailValid(blocklistedEmail, true))
                    {
                        throw new Exception("Email is not valid!");
                    }
                    // Local domains are refused before any user lookup or store change.
                    if (IsDomainLocal(blocklistedEmail, GetRemotingHelperInstance().GetSharedSettingsDomainList()))
                    {
                        LogWarning("AddToPersonalBlocklist... Domain is local", category);
                        return MEC.Configuration.Base.ClientAccessResult.EmailAddressLocal;
                    }

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("AddToPersonalBlocklist... User logged in: {0} ", loggedInUser), category);
                    // Bare user names gain the local domain only when directory users are enabled;
                    // qualified names pass through unchanged.
                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("AddToPersonalBlocklist... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }

                    // Taking the address off the allow list first keeps one user from holding the
                    // same address on both lists. A failed delete aborts with Error before the
                    // blocklist is touched.
                    if (pwlDB.IsEmailWhitelisted(sid, blocklistedEmail, false))
                    {
                        LogDebug("AddToPersonalBlocklist... Email is in the personal whitelist", category);
                        bool isEmailDeleted = pwlDB.Delete(sid, blocklistedEmail);
                        if (isEmailDeleted)
                        {
                            LogDebug("AddToPersonalBlocklist... Email is removed from the personal whitelist", category);
                        }
                        else
                        {
                            throw new Exception("Deleting the item from the whitelist FAILED! Please check the PWLBL-DBHandling log file for more information!");
                        }
                    }

                    // The duplicate check runs after the allow-list removal, so that removal stays
                    // in effect even when this returns EmailAlreadyExists.
                    bool isEmailblocklisted = pblDB.IsEmailBlacklisted(sid, blocklistedEmail, false);
                    if (isEmailblocklisted)
                    {
                        LogWarning("AddToPersonalBlocklist... Email is already blocklisted by this user!", category);
                        return MEC.Configuration.Base.ClientAccessResult.EmailAlreadyExists;
                    }

                    // False from Add is raised as an exception, so the method returns Error after
                    // logging.
                    bool added = pblDB.Add(sid, blocklistedEmail);

                    if (added)
                    {
                        LogDebug("AddToPersonalBlocklist...ok", category);
                        // The counter thread is fire-and-forget; the NoError result does not wait
                        // for it.
                        Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                        t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.BlocklistsGivenIndividually);
                        return MEC.Configuration.Base.ClientAccessResult.NoError;
                    }
                    else
                    {
                        throw new Exception("Please check the PWLBL-DBHandling log file for more information!");
                    }
                }
                catch (Exception ex)
                {
                    LogError("AddToPersonalBlocklist...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }

            /// <summary>
            /// Same packing as the other bulk methods, user at index 0 and list at index 1, and the
            /// same meaning of NoError: only that the thread started.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToPersonalBlocklist(List<string> blocklistedEmails, string loggedInUser)
            {
                LogDebug("AddToPersonalBlocklist-Bulk...", category);

                try
                {
                    ArrayList obj = new ArrayList();
                    obj.Add(loggedInUser);
                    obj.Add(blocklistedEmails);
                    Thread t = new Thread(new ParameterizedThreadStart(AddToPersonalBlocklistBulkThread));
                    t.Start(obj);
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("AddToPersonalBlocklist-Bulk...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }
            /// <summary>
            /// Worker for the bulk blocklist add. Only the blocklist handler is created. Entries
            /// are filtered by the same validity and local-domain rules as the bulk allow-list
            /// worker and then stored in one call.
            /// </summary>
            private static void AddToPersonalBlocklistBulkThread(object o)
            {
                LogDebug("AddToPersonalBlocklistBulkThread...", category);

                try
                {
                    MailEssentials.ControlLists.Personal.Blacklist.CPBL_DBHandler pblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalBlacklistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pblDB.Init(productFolder);

                    // Unpacks by position, matching the order in which the bulk method added the
                    // items.
                    ArrayList objArray = (ArrayList)o;
                    string loggedInUser = System.Convert.ToString(objArray[0]);
                    List<string> blockListedEmails = (List<string>)objArray[1];

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("AddToPersonalBlocklistBulkThread... User logged in: {0} ", loggedInUser), category);


                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("AddToPersonalBlocklistBulkThread... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    // One SID serves every address in the list; if it is empty, nothing is stored.
                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }
                    LogDebug(string.Format("AddToPersonalBlocklistBulkThread... User Sid: {0} ", sid), category);

                    List<MEC.Configuration.Base.SharedSettingsDomainsObj> localDomains = GetRemotingHelperInstance().GetSharedSettingsDomainList();

                    // Rejected entries are gathered here and removed after the loop, because the
                    // list cannot change during enumeration.
                    List<string> emailsToRemove = new List<string>();
                    LogDebug("AddToPersonalBlocklistBulkThread...Blocklisted emails before checks: " + blockListedEmails.Count(), category);
                    foreach (string email in blockListedEmails)
                    {
                        if (!IsEmailValid(email, true))
                        {
                            emailsToRemove.Add(email);
                            continue;
                        }
                        // The local-domain test runs only for entries that passed validation, so
                        // each one has an '@' to split on.
                        if (IsDomainLocal(email, localDomains))
                        {
                            emailsToRemove.Add(email);
                        }
                    }
                    // Removes each rejected address from the caller's list instance; duplicates
                    // are queued once per occurrence, so all copies go.
                    foreach (string eml in emailsToRemove)
                    {
                        blockListedEmails.Remove(eml);
                    }
                    LogDebug("AddToPersonalBlocklistBulkThread...Blocklisted emails after checks: " + blockListedEmails.Count(), category);

                    int recordsAffected = 0;
                    // recordsAffected from the handler, not the filtered count, decides how many
                    // counter increments follow.
                    bool added = pblDB.Add(sid, blockListedEmails.ToArray(), out recordsAffected);

                    if (added)
                    {
                        LogDebug("AddToPersonalBlocklistBulkThread...ok - Records: " + recordsAffected, category);
                        // One BlocklistsGivenIndividually increment per stored record, each on its
                        // own thread; zero records start no threads.
                        for (int i = 0; i < recordsAffected; i++)
                        {
                            Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                            t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.BlocklistsGivenIndividually);
                        }
                    }
                    else
                    {
                        LogError("AddToPersonalBlocklistBulkThread... FAILED! Check Pwlbl module.", category);
                    }
                }
                catch (Exception ex)
                {
                    LogError("AddToPersonalBlocklistBulkThread...FAILED! " + ex, category);
                }
            }

            /// <summary>
            /// Removes one address from the user's personal blocklist. The format is checked but
            /// the domain is not, no counter is raised, and a false Delete ends as Error.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult DelFromPersonalBlocklist(string blocklistedEmail, string loggedInUser)
            {
                LogDebug("DelFromPersonalBlocklist...", category);
                LogDebug(string.Format("DelFromPersonalBlocklist...Blocklisted Email: {0} for user: {1}", blocklistedEmail, loggedInUser), category);

                try
                {
                    MailEssentials.ControlLists.Personal.Blacklist.CPBL_DBHandler pblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalBlacklistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pblDB.Init(productFolder);

                    blocklistedEmail = blocklistedEmail.Trim();

                    // Validation uses the trimmed value, the same string later passed to Delete.
                    if (!IsEmailValid(blocklistedEmail, true))
                    {
                        throw new Exception("Email is not valid!");
                    }

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("DelFromPersonalBlocklist... User logged in: {0} ", loggedInUser), category);

                    // Qualified names pass through; bare names gain the local domain only when
                    // directory users are enabled.
                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("DelFromPersonalBlocklist... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }

                    // Keyed by SID and address. False from Delete throws so the outcome is logged
                    // and reported as Error.
                    bool isDeleted = pblDB.Delete(sid, blocklistedEmail);
                    if (isDeleted)
                    {
                        LogDebug("DelFromPersonalBlocklist...ok", category);
                        return MEC.Configuration.Base.ClientAccessResult.NoError;
                    }
                    else
                    {
                        throw new Exception("Deleting the item from the blocklist FAILED! Please check the PWLBL-DBHandling log file for more information!");
                    }
                }
                catch (Exception ex)
                {
                    LogError("DelFromPersonalBlocklist...FAILED! " + ex, category);
                }
                return MEC.Configuration.Base.ClientAccessResult.Error;
            }

            /// <summary>
            /// Packed like every other bulk call. The returned NoError does not reflect whether any
            /// entry was deleted.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult DelFromPersonalBlocklist(List<string> blocklistedEmails, string loggedInUser)
            {
                LogDebug("DelFromPersonalBlocklist-Bulk...", category);

                try
                {
                    ArrayList obj = new ArrayList();
                    obj.Add(loggedInUser);
                    obj.Add(blocklistedEmails);
                    Thread t = new Thread(new ParameterizedThreadStart(DelFromPersonalBlocklistBulkThread));
                    t.Start(obj);
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("DelFromPersonalBlocklist-Bulk...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }
            /// <summary>
            /// Worker for the bulk blocklist delete. It resolves the SID and hands the unfiltered
            /// list to the handler in one call; addresses are not validated and no counter is
            /// raised.
            /// </summary>
            private static void DelFromPersonalBlocklistBulkThread(object o)
            {
                LogDebug("DelFromPersonalBlocklistBulkThread...", category);

                try
                {
                    MailEssentials.ControlLists.Personal.Blacklist.CPBL_DBHandler pblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetPersonalBlacklistDB();

                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    pblDB.Init(productFolder);

                    // Index 0 is the user and index 1 the list, as packed by the bulk method.
                    ArrayList objArray = (ArrayList)o;
                    string loggedInUser = System.Convert.ToString(objArray[0]);
                    List<string> blocklistedEmails = (List<string>)objArray[1];

                    bool usingAD = IsUsingActiveDirectory();
                    LogDebug(string.Format("DelFromPersonalBlocklistBulkThread... User logged in: {0} ", loggedInUser), category);

                    if ((!loggedInUser.Contains("\\")) && (!loggedInUser.Contains("@")))
                    {
                        if (usingAD)
                        {
                            loggedInUser = string.Format("{0}@{1}", loggedInUser, Sid.GetSId.GetLocalDomain());
                            LogDebug(string.Format("DelFromPersonalBlocklistBulkThread... User with domain: {0} ", loggedInUser), category);
                        }
                    }

                    // Without a SID the worker throws and only a log line records the failure.
                    string sid = Sid.GetSId.GetSID(loggedInUser);
                    if (string.IsNullOrEmpty(sid))
                    {
                        throw new Exception("User id is null!");
                    }
                    LogDebug(string.Format("DelFromPersonalBlocklistBulkThread... User Sid: {0} ", sid), category);

                    List<MEC.Configuration.Base.SharedSettingsDomainsObj> localDomains = GetRemotingHelperInstance().GetSharedSettingsDomainList();

                    LogDebug("DelFromPersonalBlocklistBulkThread...Blocklisted emails before checks: " + blocklistedEmails.Count(), category);

                    // A false result is logged as an error; the original caller has already
                    // returned.
                    bool isDeleted = pblDB.Delete(sid, blocklistedEmails);

                    if (isDeleted)
                    {
                        LogDebug("DelFromPersonalBlocklistBulkThread...ok", category);
                    }
                    else
                    {
                        LogError("DelFromPersonalBlocklistBulkThread... FAILED! Check Pwlbl module.", category);
                    }
                }
                catch (Exception ex)
                {
                    LogError("DelFromPersonalBlocklistBulkThread...FAILED! " + ex, category);
                }
            }


            /// <summary>
            /// Global entries are not tied to a user: loggedInUser is only logged, and no SID is
            /// resolved. There is no separate duplicate check, so the outcome depends only on
            /// AddOrUpdate's return value.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToGlobalBlocklist(string blocklistedEmail, string loggedInUser)
            {
                LogDebug("AddToGlobalBlocklist...", category);
                LogDebug(string.Format("AddToGlobalBlocklist...Blocklisted Email: {0} from user: {1}", blocklistedEmail, loggedInUser), category);

                try
                {
                    // A null address throws here and ends as Error.
                    blocklistedEmail = blocklistedEmail.Trim();

                    if (!IsEmailValid(blocklistedEmail, true))
                    {
                        throw new Exception("Email is not valid!");
                    }
                    // Local domains are refused before a row is built, returning
                    // EmailAddressLocal.
                    if (IsDomainLocal(blocklistedEmail, GetRemotingHelperInstance().GetSharedSettingsDomainList()))
                    {
                        LogWarning("AddToGlobalBlocklist... Domain is local", category);
                        return MEC.Configuration.Base.ClientAccessResult.EmailAddressLocal;
                    }

                    // Every row created here gets Type 1 and an empty Description; only Email
                    // comes from the caller.
                    MEC.Configuration.Base.ControlLists.GlobalBlacklist globalBlocklistRow = new MEC.Configuration.Base.ControlLists.GlobalBlacklist();
                    globalBlocklistRow.Email = blocklistedEmail;
                    globalBlocklistRow.Type = 1;
                    globalBlocklistRow.Description = string.Empty;

                    // The global handler is created and initialised with the data folder before it
                    // is written to.
                    MailEssentials.ControlLists.GBL.CGBL_DBHandler gblDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetGlobalBlacklistDB();
                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    gblDB.Init(productFolder);

                    // False from AddOrUpdate is raised as an exception and then reported as Error.
                    bool isSuccessful = gblDB.AddOrUpdate(globalBlocklistRow);

                    if (!isSuccessful)
                    {
                        throw new Exception("Please check the Remoting Helper log file for more information!");
                    }

                    LogDebug("AddToGlobalBlocklist...ok", category);
                    // Uses the same BlocklistsGivenIndividually counter as personal blocks, so
                    // that counter does not tell global entries from personal ones.
                    Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                    t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.BlocklistsGivenIndividually);
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("AddToGlobalBlocklist...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }

            /// <summary>
            /// Global counterpart of the allow-list add. It follows the same steps as
            /// AddToGlobalBlocklist but writes a GlobalWhitelist row through the global allow-list
            /// handler.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToGlobalWhitelist(string whitelistedEmail, string loggedInUser)
            {
                LogDebug("AddToGlobalWhitelist...", category);
                LogDebug(string.Format("AddToGlobalWhitelist...Whitelisted Email: {0} from user: {1}", whitelistedEmail, loggedInUser), category);

                try
                {
                    whitelistedEmail = whitelistedEmail.Trim();

                    if (!IsEmailValid(whitelistedEmail, true))
                    {
                        throw new Exception("Email is not valid!");
                    }
                    // Local domains return EmailAddressLocal before any row is created or written.
                    if (IsDomainLocal(whitelistedEmail, GetRemotingHelperInstance().GetSharedSettingsDomainList()))
                    {
                        LogWarning("AddToGlobalWhitelist... Domain is local", category);
                        return MEC.Configuration.Base.ClientAccessResult.EmailAddressLocal;
                    }

                    // As in the global block path, Type is fixed at 1 and Description left empty
                    // for rows added here.
                    MEC.Configuration.Base.ControlLists.GlobalWhitelist globalWhitelistRow = new MEC.Configuration.Base.ControlLists.GlobalWhitelist();
                    globalWhitelistRow.Email = whitelistedEmail;
                    globalWhitelistRow.Type = 1;
                    globalWhitelistRow.Description = string.Empty;

                    MailEssentials.ControlLists.GWL.CGWL_DBHandler gwlDB = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.ConfigurationUI).GetGlobalWhitelistDB();
                    string productFolder = Path.Combine(GetRemotingHelperInstance().MEProductFolder, "Data\\");
                    gwlDB.Init(productFolder);

                    // Failure is signalled only through the boolean, which is turned into an
                    // exception and then Error.
                    bool isSuccessful = gwlDB.AddOrUpdate(globalWhitelistRow);

                    if (!isSuccessful)
                    {
                        throw new Exception("Please check the Remoting Helper log file for more information!");
                    }

                    LogDebug("AddToGlobalWhitelist...ok", category);
                    // Shares WhitelistsGivenIndividually with the personal allow-list adds.
                    Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                    t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.WhitelistsGivenIndividually);
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("AddToGlobalWhitelist...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }

            /// <summary>
            /// Trains on message parts: the subject, body and attachment names and sizes go to the
            /// helper's spam token extraction. The names and sizes lists are parallel, so position
            /// i in each describes the same attachment. For example, two attachments of 10 and 20
            /// bytes give a sizes list of 10 then 20, in the same order as the names.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToSpam(string subject, string body, List<MEC.Configuration.Base.ClientAttachment> attachments, string loggedInUser)
            {
                LogDebug("AddToSpam...", category);
                LogDebug(string.Format("AddToSpam... from user: {0}",  loggedInUser), category);

                try
                {
                    List<string> attachmentNames = new List<string>();
                    List<long> attachmentSizes = new List<long>();
                    // Null or empty attachments leave both lists empty rather than null, so the
                    // helper always receives list objects.
                    if (attachments != null && attachments.Count > 0)
                    {
                        IEnumerable<string> attachmentNamesEnum = attachments.Select(attachment => { return attachment.Name; });
                        attachmentNames = attachmentNamesEnum.ToList();

                        IEnumerable<long> attachmentSizesEnum = attachments.Select(attachment => { return attachment.Size; });
                        attachmentSizes = attachmentSizesEnum.ToList();
                    }
                    
                    // Any exception from the helper skips the counter and the success log and ends
                    // as Error.
                    GetRemotingHelperInstance().ExtractSpamTokens(subject, body, attachmentNames, attachmentSizes);

                    // The logged number is the count of attachment names, not a byte size.
                    LogDebug(string.Format("AddToSpam...Attachment size: {0}", attachmentNames.Count), category);

                    LogDebug("AddToSpam...ok", category);
                    // The MarkAsSpam counter is raised only after extraction returned without
                    // throwing.
                    Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                    t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.MarkAsSpam);
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("AddToSpam...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }



            /// <summary>
            /// Same flow as the message-part AddToSpam, but it feeds ExtractHAMTokens and raises
            /// the MarkAsNotSpam counter.
            /// </summary>
            public static MEC.Configuration.Base.ClientAccessResult AddToLegit(string subject, string body, List<MEC.Configuration.Base.ClientAttachment> attachments, string loggedInUser)
            {
                LogDebug("AddToLegit...", category);
                LogDebug(string.Format("AddToLegit... from user: {0}", loggedInUser), category);

                try
                {
                    List<string> attachmentNames = new List<string>();
                    List<long> attachmentSizes = new List<long>();
                    // Null or empty attachments give empty parallel lists, so the helper receives
                    // lists rather than null.
                    if (attachments != null && attachments.Count > 0)
                    {
                        IEnumerable<string> attachmentNamesEnum = attachments.Select(attachment => { return attachment.Name; });
                        attachmentNames = attachmentNamesEnum.ToList();

                        IEnumerable<long> attachmentSizesEnum = attachments.Select(attachment => { return attachment.Size; });
                        attachmentSizes = attachmentSizesEnum.ToList();
                    }

                    // Names and sizes keep the order of the attachments list, so the entries at
                    // each index still belong together.
                    GetRemotingHelperInstance().ExtractHAMTokens(subject, body, attachmentNames, attachmentSizes);

                    LogDebug(string.Format("AddToLegit...Attachment size: {0}", attachmentNames.Count), category);

                    LogDebug("AddToLegit...ok", category);
                    // Fire-and-forget counter thread; the NoError result does not wait for it.
                    Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                    t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.MarkAsNotSpam);                    
                    return MEC.Configuration.Base.ClientAccessResult.NoError;
                }
                catch (Exception ex)
                {
                    LogError("AddToLegit...FAILED! " + ex, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }  

            /// <summary>
            /// Returns Outlook Plugin Settings For The CAS Configuration
            /// </summary>
            /// <returns></returns>
            public static MEC.Configuration.Base.OutlookPluginConfigurationSettings GetConfigurationSettings(string loggedInUser)
            {
                LogDebug("GetConfigurationSettings...", category);
                LogDebug(string.Format("GetConfigurationSettings... for user: {0}", loggedInUser), category);

                // No try block here: a helper failure propagates to the caller instead of being
                // logged and mapped to a result.
                MEC.Configuration.Base.OutlookPluginConfigurationSettings settings = GetRemotingHelperInstance().GetOutlookPluginConfigSettings(loggedInUser);


                LogDebug("GetConfigurationSettings...ok", category);
                return settings;
            }

            /// <summary>
            /// Returns a number that is an indication of things that have changed with the processing pages
            /// </summary>
            /// <returns></returns>
            public static int GetContextValue()
            {
                LogDebug("GetContextValue...", category);

                // Passed straight through from the helper. As with GetConfigurationSettings,
                // exceptions are not caught here.
                int value = GetRemotingHelperInstance().GetClientAccessContextValue();

                LogDebug("GetContextValue...ok", category);
                return value;
            }


            /// <summary>
            /// Extracts the tokens from spam samples. Returns ACR enum.
            /// </summary>
            /// <param name="streamArray"></param>
            /// <returns></returns>
            public static MEC.Configuration.Base.ClientAccessResult AddToSpam(byte[] streamArray, string loggedInUser)
            {
                // Raw message bytes go to the helper's byte-array overload. Unlike the part-based
                // overload, Error is returned from inside the catch and NoError after it; the
                // counter is the same.
                try
                {
                    LogDebug(string.Format("AddToSpam... for user: {0}", loggedInUser), category);
                    // If extraction throws, the counter thread is never started.
                    GetRemotingHelperInstance().ExtractSpamTokens(streamArray);

                    // Started only after extraction succeeded; it is not joined before NoError is
                    // returned.
                    Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                    t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.MarkAsSpam);
                }
                catch (Exception exc)
                {
                    MasterClass.LogError("AddToSpam..." + exc, category);

                    return MEC.Configuration.Base.ClientAccessResult.Error;
                }
                return MEC.Configuration.Base.ClientAccessResult.NoError;
            }

            /// <summary>
            /// Extracts the tokens from Ham samples. Returns ACR enum.
            /// </summary>
            /// <param name="streamArray"></param>
            /// <returns></returns>
            public static MEC.Configuration.Base.ClientAccessResult AddToLegit(byte[] streamArray, string loggedInUser)
            {
                // Byte-array counterpart of AddToLegit, following the same shape as the byte-array
                // AddToSpam.
                try
                {
                    LogDebug(string.Format("AddToLegit... for user: {0}", loggedInUser), category);
                    // A throw here skips the MarkAsNotSpam counter and returns Error from the
                    // catch.
                    GetRemotingHelperInstance().ExtractHAMTokens(streamArray);

                    Thread t = new Thread(new ParameterizedThreadStart(IncrementCount));
                    t.Start(MEC.Configuration.Base.ClientAccessCountIncrementer.MarkAsNotSpam);

                }
                catch (Exception exc)
                {
                    MasterClass.LogError("AddToLegit..." + exc, category);
                    return MEC.Configuration.Base.ClientAccessResult.Error;
                }
                return MEC.Configuration.Base.ClientAccessResult.NoError;
            }

            /// <summary>
            ///  Returns LANDETRO/Windows version info e.g. 10.2.10663.0 (Windows 7)
            /// </summary>
            /// <returns></returns>
            public static string GetBuildVersion()
            {
                // Returns index 1 of the helper's version array. An array with fewer than two
                // items throws IndexOutOfRangeException to the caller, since there is no try
                // block.
                string[] info = GetRemotingHelperInstance().GetVersionInformation();
                return info[1];
            }

            /// <summary>
            ///  Used by the client to communicate with the Email security service
            /// </summary>
            /// <returns></returns>
            public static bool HandShake()
            {
                // Returns true without contacting the helper, so a successful call shows only that
                // this service answered.
                return true;
            }

            /// <summary>
            ///  Used by the client to communicate with the Email security service
            /// </summary>
            /// <returns></returns>
            public static double GetServiceVersion()
            {
                // Fixed value returned to clients; changing it changes the version every client
                // sees for this service.
                return 1.2;
            }

            /// <summary>
            ///  Used by the client to check if it needs to communicate with the Email security service
            /// </summary>
            /// <returns></returns>
            public static double GetMultiNodeVersion()
            {
                // 1.0f is a float literal widened to double, and it converts exactly to 1.0.
                return 1.0f;
            }

            /// <summary>
            /// Saves the client environment data to the server's database.
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public static MEC.Configuration.Base.ClientAccessResult SaveEnvironmentData(MEC.Configuration.Base.EnvironmentData data)
            {                
                // A null data object throws inside the try and ends as Error. Three fields of the
                // object are passed to the helper, which decides the result.
                try
                {
                    LogDebug("SaveEnvironmentData...", category);
                    MEC.Configuration.Base.ClientAccessResult result = GetRemotingHelperInstance().SaveEnvironmentData(data.OS, data.OutlookBitness, data.OutlookVersion);
                    // Only NoError maps to NoError. Error returns Error directly, and any other
                    // result value leaves the switch and reaches the final return, which is also
                    // Error.
                    switch (result)
                    {
                        case MEC.Configuration.Base.ClientAccessResult.Error:
                            return MEC.Configuration.Base.ClientAccessResult.Error;
                        case MEC.Configuration.Base.ClientAccessResult.NoError:
                            LogDebug("SaveEnvironmentData...ok", category);
                            return MEC.Configuration.Base.ClientAccessResult.NoError;
                    }
                }
                catch (Exception exc)
                {
                    LogError("SaveEnvironmentData... " + exc, category);
                }

                return MEC.Configuration.Base.ClientAccessResult.Error;
            }
            /// <summary>
            /// To increment stats count of Processed items
            /// </summary>
            /// <param name="incrementer"></param>
            private static void IncrementCount(object incrementer)
            {
                // Thread entry point, so the argument arrives as object and is cast back to the
                // counter enum. Every caller in this class passes a ClientAccessCountIncrementer
                // value.
                GetRemotingHelperInstance().IncrementCount(
                    (MEC.Configuration.Base.ClientAccessCountIncrementer)incrementer);
            }


        }


        #endregion

        #region Multi Node Service Class
        
        /// <summary>
        /// Operations used between nodes: exchanging certificates, enrolling and removing hosts,
        /// and registering quarantine and reporting hosts on the controller. Each call gets its
        /// helper from the shared _activator rather than MasterClass's cached proxy, and most
        /// public methods first run IsCurrentUserAdmin on the supplied user name.
        /// </summary>
        public class MultiNodeService
        {
            /// <summary>
            /// Named logger used here instead of the Trace helpers; its lines carry this service's
            /// name.
            /// </summary>
            private static readonly MailEssentials.Logger.ILoggerEx Log = MailEssentials.Logger.LogManager.GetLogger("MultiNodeConfigurationService");
            /// <summary>
            /// One activator, created with the class, is shared by every MultiNodeService call.
            /// </summary>
            private static MEC.RemotingActivator _activator = new MEC.RemotingActivator();

            /// <summary>
            /// Returns the Remoting Helper server certificate.
            /// </summary>
            /// <param name="loggedInUser"></param>
            /// <returns></returns>
            public static Stream GetServerCertificate(string loggedInUser)
            {
                // Returns the server certificate as a serialised stream, or null when the user is
                // not an admin, the certificate is missing, or anything throws.
                Log.Info("GetServerCertificate() >>");

                Stream certStream = null;

                try
                {
                    // A non-admin caller gets null, the same value as a missing certificate,
                    // because the thrown exception is caught and only logged.
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    // Looks the certificate up by a fixed name string; a null result leaves
                    // certStream null.
                    System.Security.Cryptography.X509Certificates.X509Certificate2 serverCertificate = remoteHelper.GetCertificate("LANDETROMailEssentials");
                    if (serverCertificate != null)
                    {
                        // BinaryFormatter writes the certificate object into memory.
                        // InstallClientCertificate reads this format back, and its binder admits
                        // this type.
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        certStream = new MemoryStream();
                        formatter.Serialize(certStream, serverCertificate);
                        // Rewinding to 0 lets the caller read from the start; otherwise the stream
                        // would sit at its end and read as empty.
                        certStream.Position = 0L;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetServerCertificate() {0}", ex);
                }

                Log.Info("GetServerCertificate() <<");
                return certStream;
            }

            /// <summary>
            /// Checks if there are new certificates.
            /// </summary>
            /// <param name="certificatesSerials"></param>
            /// <param name="loggedInUser"></param>
            /// <returns></returns>
            public static Stream CheckForNewCertificates(List<string> certificatesSerials, string loggedInUser)
            {
                // Returns a serialised list of the certificates the caller does not hold yet, or
                // null after any failure, including a failed admin check.
                Log.Info("CheckForNewCertificates() >>");

                Stream certStream = null;

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }


                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    // Reads certificates from the machine's TrustedPeople store by subject name.
                    // InstallClientCertificate places certificates received from other nodes in
                    // that same store.
                    List<System.Security.Cryptography.X509Certificates.X509Certificate2> certificateList = remoteHelper.GetCertificates("LANDETROMailEssentials",
                        System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName,
                        System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople,
                        System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                    List<System.Security.Cryptography.X509Certificates.X509Certificate2> newCertificateList = new List<System.Security.Cryptography.X509Certificates.X509Certificate2>();

                    // Keeps only certificates whose serial number the caller did not list. For
                    // example, with serials A, B and C in the store and A and C supplied, only B
                    // is returned. List.Contains is an exact, case-sensitive string match.
                    foreach (var certificate in certificateList)
                    {
                        if (!certificatesSerials.Contains(certificate.SerialNumber))
                        {
                            newCertificateList.Add(certificate);
                        }
                    }

                    if (certificateList != null)
                    {
                        // The filtered list, not the full store list, is serialised, so an empty
                        // list still yields a stream holding an empty list.
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        certStream = new MemoryStream();
                        formatter.Serialize(certStream, newCertificateList);
                        // Rewound so the receiver reads the serialised list from its first byte.
                        certStream.Position = 0L;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("CheckForNewCertificates() {0}", ex);
                }

                Log.Info("CheckForNewCertificates() <<");
                return certStream;
            }

            /// <summary>
            /// Installs the Remoting Helper server certificate.
            /// </summary>
            /// <param name="certificateStream"></param>
            /// <param name="loggedInUser"></param>
            public static void InstallClientCertificate(Stream certificateStream, string loggedInUser)
            {
                // Installs a certificate sent by another node into this machine's stores.
                // Failures, including a rejected type or a failed admin check, are only logged,
                // and the caller gets no result.
                Log.Info("InstallClientCertificate() >>");

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    MemoryStream memStream = new MemoryStream();
                    // Copies the incoming stream in 10,000-byte chunks until Read returns 0, so a
                    // stream that delivers its data in pieces is fully buffered. The last pass
                    // writes zero bytes, which changes nothing.
                    byte[] largeByteArray = new byte[10000];
                    int bytesWriten;
                    do
                    {
                        bytesWriten = certificateStream.Read(largeByteArray, 0, largeByteArray.Length);
                        memStream.Write(largeByteArray, 0, bytesWriten);
                    }
                    while (bytesWriten > 0);
                    // Rewound after copying so that deserialisation starts at the first byte.
                    memStream.Position = 0;

                    if (memStream != null)
                    {
                        // The using block disposes the buffered copy once the certificate is
                        // installed or deserialisation fails.
                        using (memStream)
                        {
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            // The binder limits which types deserialisation will resolve. A stream
                            // holding anything else throws SerializationException, the outer catch
                            // logs it, and nothing is installed.
                            formatter.Binder = new CertificateBinder();
                            memStream.Seek(0, System.IO.SeekOrigin.Begin);
                            // The cast expects the root object to be a certificate. The list
                            // written by CheckForNewCertificates has a different root type name,
                            // which the binder refuses.
                            System.Security.Cryptography.X509Certificates.X509Certificate2 serverCertificate = (System.Security.Cryptography.X509Certificates.X509Certificate2)formatter.Deserialize(memStream);

                            //Create certificate under Trusted People
                            remoteHelper.CreateCertificate(serverCertificate, "LANDETROMailEssentials", 
                                System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName, 
                                System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople,
                                System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, 
                                false);

                            // A second copy goes to the machine Root store only when the OS
                            // reports major version 5 and minor version 2. Other versions get only
                            // the TrustedPeople copy.
                            if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2)
                            {
                                remoteHelper.CreateCertificate(serverCertificate, "LANDETROMailEssentials",
                                    System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName,
                                    System.Security.Cryptography.X509Certificates.StoreName.Root,
                                    System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, 
                                    false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("InstallClientCertificate() {0}", ex);
                }

                Log.Info("InstallClientCertificate() <<");
            }

            /// <summary>
            /// Allows only certificates to be deserialized.
            /// </summary>
            private sealed class CertificateBinder : System.Runtime.Serialization.SerializationBinder
            {
                /// <summary>
                /// Only the type name is compared; the assembly name is ignored. Any other type
                /// name throws, which stops deserialisation before that type is resolved.
                /// </summary>
                public override Type BindToType(string assemblyName, string typeName)
                {
                    Type certificateType = typeof(System.Security.Cryptography.X509Certificates.X509Certificate2);
                    if (typeName == certificateType.FullName)
                    {
                        return certificateType;
                    }
                    throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
                }
            }

            /// <summary>
            /// Retrieves the install type of this node.
            /// </summary>
            /// <returns></returns>
            public static MEC.Configuration.Base.InstallType GetMasterInstallType()
            {
                // No admin check and no try block: any caller can read the install type, and
                // helper errors propagate.
                MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                return remoteHelper.GetInstallTypeEnum();
                
            }

            /// <summary>
            /// Adds or updates a host on this controller node.
            /// </summary>
            /// <param name="host">CentralizationHost</param>
            /// <param name="loggedInUser"></param>
            /// <returns></returns>
            public static MEC.Configuration.Base.CentralizationObj Enroll(MEC.Configuration.Base.CentralizationHost host, string loggedInUser)
            {
                // Adds the host to the controller's node list or refreshes its ports and URL.
                // Unlike most methods here, failures are logged and rethrown with throw;, which
                // keeps the original stack trace, so callers see the admin and controller
                // exceptions directly.
                Log.Info("Enroll('{0}') >>", host.Server);

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    MEC.Configuration.Base.CentralizationObj centralizationSettings = remoteHelper.GetCentralizationSettings();
                    // Only a controller keeps the node list; any other status throws
                    // InvalidOperationException before anything changes.
                    if (centralizationSettings.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Controller)
                    {
                        throw new InvalidOperationException("You can't enroll on a non-controller master");
                    }

                    // Set only when the stored settings actually change, so an identical
                    // re-enrolment writes nothing.
                    bool mustBeUpdated = false;

                    // A known host is found by its Server name and updated in place on the stored
                    // object. Server itself is not copied, because it identified the entry.
                    if (centralizationSettings.MultiNodeSetup.IsHostNameExist(host.Server))
                    {
                        MEC.Configuration.Base.CentralizationHost actualHost = centralizationSettings.MultiNodeSetup.GetHost(host.Server);
                        // A difference in any one of these fields is enough to copy the ports and
                        // URL and mark the settings for saving.
                        if (host.ConfigurationPort != actualHost.ConfigurationPort
                            || host.QuarantinePort != actualHost.QuarantinePort
                            || host.ReportingPort != actualHost.ReportingPort
                            || host.Server != actualHost.Server
                            || host.URL != actualHost.URL)
                        {
                            actualHost.ConfigurationPort = host.ConfigurationPort;
                            actualHost.QuarantinePort = host.QuarantinePort;
                            actualHost.ReportingPort = host.ReportingPort;
                            actualHost.URL = host.URL;
                            mustBeUpdated = true;
                        }
                    }
                    else
                    {
                        // An unknown host is appended as passed in, and a save follows.
                        centralizationSettings.MultiNodeSetup.HostNames.Add(host);
                        mustBeUpdated = true;
                    }

                    if (mustBeUpdated)
                    {
                        // Written back with false as the second argument, as the unregister
                        // methods do; the register methods and Leave pass true.
                        remoteHelper.SetCentralizationSettings(centralizationSettings, false);
                    }

                    Log.Info("Enroll() <<");
                    // The returned settings include any change just made, whether or not a save
                    // was needed.
                    return centralizationSettings;
                }
                catch (Exception ex)
                {
                    Log.Error("Enroll - {0}", ex);
                    throw;
                }
            }

            /// <summary>
            /// Re-enrols a host only if it is already known. Existence is tested with the helper's
            /// IsMachinesTheSame against each stored server rather than with the exact name lookup
            /// Enroll uses.
            /// </summary>
            public static MEC.Configuration.Base.CentralizationObj UpdateHost(MEC.Configuration.Base.CentralizationHost host, out bool isHostExist, string loggedInUser)
            {
                var remotingHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                var result = remotingHelper.GetCentralizationSettings();
                // True when any stored host names the same machine. isHostExist reports this to
                // the caller whether or not Enroll runs.
                isHostExist = result.MultiNodeSetup.HostNames.Where(existingHost => remotingHelper.IsMachinesTheSame(host.Server, existingHost.Server)).Count() > 0;

                if (isHostExist)
                {
                    Enroll(host, loggedInUser);
                }

                // These settings were read before Enroll was called.
                return result;
            }

            /// <summary>
            /// Retrieves the Controller Host as a CentralizationHost
            /// </summary>
            /// <returns></returns>
            public static MEC.Configuration.Base.CentralizationObj GetCentralizationHost(string loggedInUser)
            {
                // Non-admin callers get an exception, while a missing helper yields null, so the
                // two failures can be told apart.
                if (!IsCurrentUserAdmin(loggedInUser))
                {
                    throw new Exception("User is not an admin!");
                }

                MEC.Configuration.Base.IRemotingHelper remoteHelper;
                if (!_activator.TryGetObject<MEC.Configuration.Base.IRemotingHelper>(out remoteHelper))
                {
                    return null;
                }

                return remoteHelper.GetCentralizationSettings();
            }

            /// <summary>
            /// Completes silently when the user passes the admin check and throws otherwise, so
            /// callers treat the absence of an exception as success.
            /// </summary>
            public static void TestConnection(string loggedInUser)
            {
                Log.Info("TestConnection() >>");

                if (!IsCurrentUserAdmin(loggedInUser))
                {
                    throw new Exception("User is not an admin!");
                }

                Log.Info("TestConnection() <<");
            }

            /// <summary>
            /// Validates current user is BUILTIN\Administrator
            /// </summary>
            /// <returns></returns>
            public static bool IsCurrentUserAdmin(string loggedInUser)
            {
                // Any exception inside, including the explicit ones below, is caught, logged as a
                // warning and turned into false. True is returned only when the try block runs to
                // its end.
                Log.Info("IsCurrentUserAdmin() >>");

                try
                {
                    var remote = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    string username = loggedInUser;

                    var users = remote.GetUserManagementObject();

                    Log.Info("TestConnection...Testing Administrator...");

                    string[] sids = null;
                    bool isAdministrator = false;
                    // The directory path is taken when directory users are enabled and the name
                    // does not start with this machine's name. For example, a name beginning
                    // 'HOST01\' on machine HOST01 takes the local path instead. StartsWith here is
                    // case-sensitive.
                    if (users.UsingActiveDirectory && !username.StartsWith(Environment.MachineName))
                    {
                        // The SIDs of every group entry in the configured user list are passed to
                        // GetGroupSid with the user name; its result feeds the role lookup below.
                        var groupList = users.UserList.FindAll(grp => grp.IsGroup == true);
                        var listOfGroups = new List<string>(groupList.Count);
                        listOfGroups.AddRange(groupList.Select(us => us.Sid));

                        sids = Sid.GetSId.GetGroupSid(username, listOfGroups);
                    }
                    else
                    {
                        // Local path: if the current Windows identity is in the built-in
                        // Administrators role, that alone is enough. Otherwise the group SIDs are
                        // looked up without the directory.
                        System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                        System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);

                        bool localAdmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);

                        if (localAdmin)
                        {
                            isAdministrator = true;
                        }
                        else
                        {
                            sids = Sid.GetSId.GetGroupSidWithoutActiveDirectory(username);
                        }
                    }

                    // Role path, skipped only when the local Administrators check passed. A null
                    // sids array throws on Length and ends as false through the catch; an empty
                    // array throws 'No SIDs found!'.
                    if (!isAdministrator)
                    {
                        if (sids.Length > 0)
                        {
                            System.Security.Principal.GenericIdentity g = new System.Security.Principal.GenericIdentity(username);

                            //UPDATE SID
                            int index = users.UserList.FindIndex(u => u.Username.ToLowerInvariant() == username.ToLowerInvariant());
                            // The user entry matched by case-insensitive name gets its SID filled
                            // in only when it is blank. This changes the in-memory user object,
                            // and nothing here saves it.
                            if (index >= 0)
                            {
                                if (string.IsNullOrEmpty(users.UserList[index].Sid))
                                {
                                    users.UserList[index].Sid = Sid.GetSId.GetSID(username);
                                }
                            }

                            // Roles are looked up from the SID set. An empty result throws, and
                            // otherwise one role must equal 'fullconfigadmin' ignoring case:
                            // 'FullConfigAdmin' passes, while 'ConfigAdmin' does not.
                            string[] roles = users.GetRoles(sids);

                            if (roles.Length == 0)
                            {
                                throw new InvalidOperationException("User does not have any roles!");
                            }
                            else
                            {
                                var role =
                                    roles.Where(e => e.ToLowerInvariant() == "fullconfigadmin");

                                bool administrator = role.Count() > 0;

                                if (!administrator)
                                {
                                    throw new InvalidOperationException("User is not an administrator!");
                                }
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("No SIDs found!");
                        }

                    }

                    // Reached when either the local Administrators check or the role check
                    // succeeded; the method then returns true.
                    Log.Info("TestSlaveSettings...Testing Administrator...ok");
                }
                catch (Exception ex)
                {
                    Log.Warn("IsCurrentUserAdmin() - " + ex);
                    return false;
                }

                Log.Info("IsCurrentUserAdmin() <<");
                return true;
            }

            /// <summary>
            /// Tests if a port is available
            /// </summary>
            /// <param name="port"></param>
            /// <returns></returns>
            public static bool TestPort(int port, string loggedInUser)
            {
                // Returns the helper's port-availability answer. Non-admin callers and any failure
                // get false. The finally block logs 'ok' on every path, failures included.
                Log.Info("TestPort...");

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    // The check runs on the node hosting the helper, for the given port number.
                    return remoteHelper.IsTCPPortAvailable(port);
                }
                catch (Exception ex)
                {
                    Log.Error("TestPort - {0}", ex);
                    return false;
                }
                finally
                {
                    Log.Info("TestPort...ok");
                }
            }

            /// <summary>
            /// Returns true if this node is the controller
            /// </summary>
            /// <returns></returns>
            public static bool IsControllerNode(string loggedInUser)
            {
                // Throws for a non-admin user or a missing helper rather than returning false, so
                // false always means a readable status other than Controller.
                if (!IsCurrentUserAdmin(loggedInUser))
                {
                    throw new Exception("User is not an admin!");
                }

                MEC.Configuration.Base.IRemotingHelper remoteHelper;
                if (!_activator.TryGetObject<MEC.Configuration.Base.IRemotingHelper>(out remoteHelper))
                {
                    throw new InvalidOperationException("RemotingHelper");
                }

                MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();

                return settings.MultiNodeSetup.Status == MEC.Configuration.Base.MultiNodeStatus.Controller;
            }

            /// <summary>
            /// Records the quarantine host URL and port on the controller. It saves only when one
            /// of them differs: the URL is compared case-insensitively and the port as an exact
            /// string, so a URL differing only in letter case, with the same port, writes nothing.
            /// All failures are logged and swallowed, and the caller gets no result.
            /// </summary>
            public static void RegisterAsQuarantineHostNode(string websiteURL, string port, string loggedInUser)
            {
                Log.Info("RegisterAsQuarantineHostNode('{0}', '{1}') >>", websiteURL, port);

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }


                    MEC.Configuration.Base.IRemotingHelper remoteHelper;
                    if (!_activator.TryGetObject<MEC.Configuration.Base.IRemotingHelper>(out remoteHelper))
                    {
                        throw new InvalidOperationException("No Remoting Helper");
                    }

                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();
                    // Registration is refused on any node whose status is not Controller.
                    if (settings.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Controller)
                    {
                        throw new InvalidOperationException("Cannot register on a non-controller master");
                    }

                    if (settings.QuarantineSettings.HostURL.ToLowerInvariant() != websiteURL.ToLowerInvariant() ||
                        settings.QuarantineSettings.RemotePort != port)
                    {
                        settings.QuarantineSettings.HostURL = websiteURL;
                        settings.QuarantineSettings.RemotePort = port;
                        // Saved with true as the second argument, as in Leave and the reporting
                        // registration.
                        remoteHelper.SetCentralizationSettings(settings, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("RegisterAsQuarantineHostNode - {0}", ex);
                }

                Log.Info("RegisterAsQuarantineHostNode() <<");
            }

            /// <summary>
            /// Clears the quarantine host registration only when the name matches the stored
            /// RemoteServer, ignoring case. A mismatch logs a warning and returns before saving and
            /// before the closing log line.
            /// </summary>
            public static void UnRegisterAsQuarantineHostNode(string name, string loggedInUser)
            {
                Log.Info("UnRegisterAsQuarantineHostNode('{0}') >>", name);

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();
                    // Only the controller's settings are changed; other nodes throw, and the
                    // exception is logged.
                    if (settings.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Controller)
                    {
                        throw new InvalidOperationException("Cannot register on a non-controller master");
                    }

                    if (settings.QuarantineSettings.RemoteServer.ToLower() != name.ToLower())
                    {
                        Log.Warn("Name does not match the host name saved");
                        return;
                    }

                    // Only Enrolled moves to Nonenrolled; other statuses are kept, while HostURL
                    // is always cleared.
                    if (settings.QuarantineSettings.Status == MEC.Configuration.Base.CentralizationStatus.Enrolled)
                    {
                        settings.QuarantineSettings.Status = MEC.Configuration.Base.CentralizationStatus.Nonenrolled;
                    }

                    settings.QuarantineSettings.HostURL = String.Empty;
                    // Saved with false as the second argument, as in Enroll.
                    remoteHelper.SetCentralizationSettings(settings, false);
                }
                catch (Exception ex)
                {
                    Log.Error("UnRegisterAsQuarantineHostNode: {0}", ex);
                }

                Log.Info("UnRegisterAsQuarantineHostNode() <<", name);
            }

            /// <summary>
            /// Every failure, including a failed admin check or a missing helper, leaves retVal
            /// false.
            /// </summary>
            public static bool IsQuarantineHostPopulated(string loggedInUser)
            {
                Log.Info("IsQuarantineHostPopulated >>");

                bool retVal = false;

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper;
                    if (!_activator.TryGetObject<MEC.Configuration.Base.IRemotingHelper>(out remoteHelper))
                    {
                        throw new InvalidOperationException("No Remoting Helper");
                    }

                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();
                    

                    if (string.IsNullOrWhiteSpace(settings.QuarantineSettings.RemoteServer))
                    {
                        retVal = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("IsQuarantineHostPopulated: {0}", ex);
                }

                Log.Info("IsQuarantineHostPopulated() <<");

                return retVal;
            }

            /// <summary>
            /// Same rules as RegisterAsQuarantineHostNode, applied to ReportingSettings: a
            /// case-insensitive URL and exact port comparison, saving only on change, and
            /// swallowing errors.
            /// </summary>
            public static void RegisterAsReportingHostNode(string websiteURL, string port, string loggedInUser)
            {
                Log.Info("RegisterAsReportingHostNode('{0}', '{1}') >>", websiteURL, port);

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper;
                    if (!_activator.TryGetObject<MEC.Configuration.Base.IRemotingHelper>(out remoteHelper))
                    {
                        throw new InvalidOperationException("No Remoting Helper");
                    }

                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();
                    if (settings.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Controller)
                    {
                        throw new InvalidOperationException("Cannot register on a non-controller master");
                    }

                    // Both values are replaced together when either differs, then saved with true.
                    if (settings.ReportingSettings.HostURL.ToLowerInvariant() != websiteURL.ToLowerInvariant() ||
                        settings.ReportingSettings.RemotePort != port)
                    {
                        settings.ReportingSettings.HostURL = websiteURL;
                        settings.ReportingSettings.RemotePort = port;
                        remoteHelper.SetCentralizationSettings(settings, true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("RegisterAsReportingHostNode - {0}", ex);
                }

                Log.Info("RegisterAsReportingHostNode() <<");
            }

            /// <summary>
            /// Reporting counterpart of UnRegisterAsQuarantineHostNode. A name mismatch returns
            /// early with a warning, and a match un-enrols an Enrolled status and clears the URL.
            /// </summary>
            public static void UnRegisterAsReportingHostNode(string name, string loggedInUser)
            {
                Log.Info("UnRegisterAsReportingHostNode('{0}') >>", name);

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();
                    if (settings.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Controller)
                    {
                        throw new InvalidOperationException("Cannot register on a non-controller master");
                    }

                    // ToLower on both sides makes the match case-insensitive; a null stored
                    // RemoteServer throws and is logged by the catch.
                    if (settings.ReportingSettings.RemoteServer.ToLower() != name.ToLower())
                    {
                        Log.Warn("Name does not match the host name saved");
                        return;
                    }

                    // Statuses other than Enrolled are left as they are; the URL is cleared in
                    // every case that gets this far.
                    if (settings.ReportingSettings.Status == MEC.Configuration.Base.CentralizationStatus.Enrolled)
                    {
                        settings.ReportingSettings.Status = MEC.Configuration.Base.CentralizationStatus.Nonenrolled;
                    }

                    settings.ReportingSettings.HostURL = String.Empty;
                    remoteHelper.SetCentralizationSettings(settings, false);
                }
                catch (Exception ex)
                {
                    Log.Error("UnRegisterAsReportingHostNode: {0}", ex);
                }

                Log.Info("UnRegisterAsReportingHostNode() <<", name);
            }

            /// <summary>
            /// As with the quarantine check, any failure, including a failed admin check, leaves
            /// retVal false.
            /// </summary>
            public static bool IsReportingHostPopulated(string loggedInUser)
            {
                Log.Info("IsReportingHostPopulated >>");

                bool retVal = false;

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper;
                    if (!_activator.TryGetObject<MEC.Configuration.Base.IRemotingHelper>(out remoteHelper))
                    {
                        throw new InvalidOperationException("No Remoting Helper");
                    }

                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();


                    if (string.IsNullOrWhiteSpace(settings.ReportingSettings.RemoteServer))
                    {
                        retVal = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("IsReportingHostPopulated: {0}", ex);
                }

                Log.Info("IsReportingHostPopulated() <<");

                return retVal;
            }
            

            /// <summary>
            /// Removes the host from the list of hosts.
            /// </summary>
            /// <param name="name">Host name</param>
            public static void Leave(string name, string loggedInUser)
            {
                // Removes a host from the controller list. When that host was also the quarantine
                // or reporting server, that role is un-enrolled and its URL cleared, and then
                // everything is saved in one write.
                Log.Info("Leave('{0}') >>", name);

                try
                {
                    if (!IsCurrentUserAdmin(loggedInUser))
                    {
                        throw new Exception("User is not an admin!");
                    }

                    MEC.Configuration.Base.IRemotingHelper remoteHelper = _activator.GetObject<MEC.Configuration.Base.IRemotingHelper>();
                    MEC.Configuration.Base.CentralizationObj settings = remoteHelper.GetCentralizationSettings();
                    // Only a controller can drop hosts; other nodes throw, and the exception is
                    // only logged.
                    if (settings.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Controller)
                    {
                        throw new InvalidOperationException("Cannot leave on a non-controller master");
                    }

                    // The host is removed first; the role checks below still use the name passed
                    // in.
                    settings.MultiNodeSetup.RemoveHost(name);

                    // The whitespace check keeps IsMachinesTheSame from being asked about an unset
                    // server. The comparison is delegated to the helper rather than being an exact
                    // string match.
                    if (!string.IsNullOrWhiteSpace(settings.QuarantineSettings.RemoteServer) && remoteHelper.IsMachinesTheSame(settings.QuarantineSettings.RemoteServer, name))
                    {
                        settings.QuarantineSettings.Status = MEC.Configuration.Base.CentralizationStatus.Nonenrolled;
                        settings.QuarantineSettings.HostURL = String.Empty;
                    }
                    // Same treatment for the reporting role, checked independently, so one host
                    // can lose both roles in a single call.
                    if (!string.IsNullOrWhiteSpace(settings.ReportingSettings.RemoteServer) && remoteHelper.IsMachinesTheSame(settings.ReportingSettings.RemoteServer, name))
                    {
                        settings.ReportingSettings.Status = MEC.Configuration.Base.CentralizationStatus.Nonenrolled;
                        settings.ReportingSettings.HostURL = String.Empty;
                    }
                    // A single save covers the host removal and any role resets.
                    remoteHelper.SetCentralizationSettings(settings, true);
                }
                catch (Exception ex)
                {
                    Log.Error("Leave: {0}", ex);
                }

                Log.Info("Leave() <<");
            }


            /// <summary>
            /// A try function
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="f"></param>
            /// <param name="result"></param>
            /// <returns></returns>
            public static bool Try<T>(Func<T> f, out T result)
            {
                // result is set to default first, so the out parameter is assigned even when f
                // throws; it is replaced only if f returns. Every exception is swallowed.
                result = default(T);
                try
                {
                    result = f();
                    return false;
                }
                catch
                {
                    return true;
                }
            }
        }

        #endregion
    }
}
