/*
 * Turns user actions and lifecycle signals from the mail client into calls on a lazily created
 * Helpers session. It also reads install settings from the registry, under a key named in an ini
 * file beside this assembly. Synch, Dispatch and CallHome each run Init on first use, which
 * creates the cancellation token and copies stored credentials into Helpers. PushClient updates
 * both copies of those credentials. Dispatch runs at most one mark, one move and one list action
 * per message, re-keys the tracker after a move, then builds a notification and raises
 * TaskCompleted. Stop cancels the token, stops the sync timer, logs the session off and clears
 * state, so the next call initialises again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MEC.Configuration.Base;
using System.ServiceModel;
using System.Security;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace MEC.Outlook.Core
{
    /// <summary>
    /// Core Helper 
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// A non-null value means Init has run since construction or the last Stop. Callers test it
        /// to decide whether to initialise.
        /// </summary>
        private TaskFactory taskFactory;
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Copy of tokenSource's token, taken in Init and passed to every Helpers call, so one
        /// Cancel in Stop reaches all of them.
        /// </summary>
        private CancellationToken token;
        private Helpers helpers;
        /// <summary>
        /// Taken only in Init, in write mode, so threads racing past the callers' null test still
        /// create one factory and token source.
        /// </summary>
        private ReaderWriterLockSlim padLock;
                
        /// <summary>
        /// Manager's own copy of the connection settings, filled by PushClient. Init copies part of
        /// it into each newly created Helpers.
        /// </summary>
        private ClientServiceProps clientProps;

        /// <summary>
        /// Value names read under the registry key that GetIniRegistryKey returns.
        /// </summary>
        private const string REG_VALUE_NAME_SRV = "WebServiceURL";
        private const string REG_VALUE_NAME_LANG = "Language";
        private const string REG_VALUE_NAME_BUILD = "Version";
        private const string REG_VALUE_NAME_MAJOR = "Major";
        private const string REG_VALUE_NAME_MINOR = "Minor";

        private const string INI_FILE = "registrykey.ini";

        /// <summary>
        /// Static, so Stop on any Manager sets it for all instances. Volatile, so threads polling
        /// it see the change without a lock.
        /// </summary>
        internal static volatile bool CancelOps = false;

        /// <summary>
        /// Kept in a field so the timer is not garbage-collected while scheduled and so Stop can
        /// dispose it.
        /// </summary>
        private System.Threading.Timer timer;
        TimerCallback timerCallBack;

        /// <summary>
        /// Task Handler
        /// </summary>
        /// <param name="sender">The origin of the event</param>
        /// <param name="messageItem">The <see cref="MessageItem"/> that triggered the event</param>
        public delegate void TaskCompletionHandler(object sender, MessageItem messageItem);
        /// <summary>
        /// Occurs when a task is completed
        /// </summary>
        public event TaskCompletionHandler TaskCompleted;

        /// <summary>
        /// Raises the TaskCompleted Event
        /// </summary>
        /// <param name="sender">The origin of the event</param>
        /// <param name="messageItem">The <see cref="MessageItem"/> that triggered the event</param>
        protected void OnTaskCompletion(object sender, MessageItem messageItem)
        {
            // The null test covers the case of no subscribers. The sender argument is not
            // forwarded, so subscribers always receive this Manager as sender.
            if (this.TaskCompleted != null)
            {
                this.TaskCompleted(this, messageItem);
            }
        }

        /// <summary>
        ///  Outlook Newmail Wrapper Constructor.
        /// </summary>
        public Manager()
        {
            // Tracker is not created here, unlike in the two-argument constructor.
            clientProps = new ClientServiceProps();
            padLock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Outlook Newmail Wrapper Constructor.
        /// Sets the Outlook user language and the outlook library object
        /// </summary>
        /// <param name="outlookLCID">Outlook User LCID</param>
        /// <param name="mapiObj">Outlook Object Library</param>
        public Manager(int outlookLCID, object mapiObj)
        {
            this.OutlookLCID = outlookLCID;
            this.MAPIObj = mapiObj;
            
            clientProps = new ClientServiceProps();
            padLock = new ReaderWriterLockSlim();
            
            // Holds processed messages, whose EntryIDs UpdateEntryID rewrites after a move.
            Tracker = new SynchronizedCollection<ProcessedMessage>();
        }

        #region Helper functions

        private void Init()
        {
            try
            {
                // The null test is repeated under the write lock because callers test taskFactory
                // without holding it.
                padLock.EnterWriteLock();

                if (taskFactory == null)
                {
                    this.taskFactory = new TaskFactory();
                    this.tokenSource = new CancellationTokenSource();
                    this.token = tokenSource.Token;

                    // EncUsername, EncPassword, Domain, URL, IsWindowsAuth and IgnoreSSLErros are
                    // copied.
                    GetHelpers().clientProps.EncUsername = clientProps.EncUsername;
                    GetHelpers().clientProps.EncPassword = clientProps.EncPassword;
                    GetHelpers().clientProps.Domain = clientProps.Domain;
                    GetHelpers().clientProps.URL = clientProps.URL;
                    GetHelpers().clientProps.IsWindowsAuth = clientProps.IsWindowsAuth;
                    GetHelpers().clientProps.IgnoreSSLErros = clientProps.IgnoreSSLErros;
                }

            }
            catch (Exception ex)
            {
                // Logged, not rethrown, so the caller goes on with whatever state Init reached.
                Log.Write(string.Format("Error: Init failed with error {0}", ex));
            }
            finally
            {
                // Checked because, if EnterWriteLock itself throws, there is no lock to release.
                if (padLock.IsWriteLockHeld)
                    padLock.ExitWriteLock();
            }
        }

        #endregion
        /// <summary>
        /// Gets or Sets the Outlook User Locale ID
        /// </summary>
        public int OutlookLCID { get; set; }
        /// <summary>
        /// Gets or Sets the current Outlook Application Library Object
        /// </summary>
        public object MAPIObj { get; set; }
        private string registryPath = string.Empty;

      
        
        /// <summary>
        /// Creates Helpers on first use and again after Stop clears it, including when DropClient
        /// or PushClient runs before Init. OutlookLCID and MAPIObj are copied only at creation, so
        /// later changes to those properties do not reach an existing Helpers.
        /// </summary>
        private Helpers GetHelpers()
        {
            if (helpers == null)
            {
                helpers = new Helpers();
                helpers.outlookLCID = OutlookLCID;
                helpers.mapiObj = MAPIObj;
            }

            return helpers;
        }

        /// <summary>
        /// Outlook Connected and Ready Signal.
        /// Connects to Backend and gets all supported ModeClient Entreprise Client protocol information.
        /// </summary>
        /// <param name="synchTasks"></param>
        /// <returns></returns>
        public bool Synch(SynchTasks synchTasks)
        {
            try
            {
                if (taskFactory == null)
                    Init();

                // On a permanent session failure nothing is scheduled, yet the method still
                // returns true. A false result only means an exception was caught.
                if (!GetHelpers().SessionPermanentFailure)
                {
                    if (synchTasks.OutlookContactsSynch || synchTasks.OutlookToMECSynch)
                    {
                        if (timer != null)
                            timer.Dispose();
                        timerCallBack = new TimerCallback(StartSynch);
                        // The first tick comes after 5 × 60000 = 300000 ms (five minutes), then
                        // one every 6 × 60 × 60000 = 21600000 ms (six hours). synchTasks travels
                        // as the timer state.
                        timer = new Timer(timerCallBack, synchTasks, 5 * 60000, 6 * 60 * 60000);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Synch failed with error {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread at each tick. Exceptions are logged here because one
        /// escaping a timer callback would end the process.
        /// </summary>
        private void StartSynch(object o)
        {
            try
            {
                SynchTasks synchTasks = (SynchTasks)o;

                // The token field is read at each tick, not when the timer was created.
                GetHelpers().SynchTask(synchTasks, token);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Start Synch failed with error {0}", ex));
            }
        }

        /// <summary>
        /// Starts execution and evaluation of a message according to its trace Action.
        /// Interacts with the Enterprise Client via ModeClient defined protocol.
        /// </summary>
        /// <param name="messageItem">The <see cref="MessageItem"/> to dispatch</param>
        public void Dispatch(MessageItem messageItem)
        {
            try
            {
                // Each of the three groups below runs at most one action, and the earlier test
                // wins when flags conflict. Example: Action = ThisIsSpam | MoveToJunk |
                // AddToPersonalBlockList runs ThisIsSpamTask, then MoveToJunkTask with the tracker
                // update, then AddToPersonalBlockListTask, then BuildNotification and
                // TaskCompleted. ThisIsHam | ThisIsSpam runs only ThisIsHamTask.
                if (taskFactory == null)
                    Init();

                // During a permanent session failure the message is ignored entirely, with no
                // action, notification or TaskCompleted event.
                if (!GetHelpers().SessionPermanentFailure)
                {
                    if ((messageItem.Action & AntiSpamAction.ThisIsHam) == AntiSpamAction.ThisIsHam)
                    {
                        ThisIsHamTask(messageItem);
                    }
                    else if ((messageItem.Action & AntiSpamAction.ThisIsSpam) == AntiSpamAction.ThisIsSpam)
                    {
                        ThisIsSpamTask(messageItem);
                    }

                    // A move returns the message's new EntryID, and the tracker entry still
                    // holding the old one is re-keyed so later lookups match. An empty or
                    // whitespace result leaves the tracker as it was.
                    if ((messageItem.Action & AntiSpamAction.MoveToInbox) == AntiSpamAction.MoveToInbox)
                    {
                        string newEntryId = MoveToInboxTask(messageItem);
                        if (!string.IsNullOrWhiteSpace(newEntryId))
                        {
                            UpdateEntryID(messageItem.EntryID, newEntryId);
                        }
                    }
                    else if ((messageItem.Action & AntiSpamAction.MoveToJunk) == AntiSpamAction.MoveToJunk)
                    {
                        string newEntryId = MoveToJunkTask(messageItem);
                        if (!string.IsNullOrWhiteSpace(newEntryId))
                        {
                            UpdateEntryID(messageItem.EntryID, newEntryId);
                        }
                    }

                    if ((messageItem.Action & AntiSpamAction.AddDiscussion) == AntiSpamAction.AddDiscussion)
                    {
                        AddDiscussionTask(messageItem);
                    }
                    else if ((messageItem.Action & AntiSpamAction.AddToPersonalBlockList) == AntiSpamAction.AddToPersonalBlockList)
                    {
                        AddToPersonalBlockListTask(messageItem);
                    }
                    else if ((messageItem.Action & AntiSpamAction.AddToPersonalWhiteList) == AntiSpamAction.AddToPersonalWhiteList)
                    {
                        AddToPersonalWhiteListTask(messageItem);
                    }
                    else if ((messageItem.Action & AntiSpamAction.AddToGlobalBlockList) == AntiSpamAction.AddToGlobalBlockList)
                    {
                        AddToGlobalBlockListTask(messageItem);
                    }
                    else if ((messageItem.Action & AntiSpamAction.AddToGlobalWhiteList) == AntiSpamAction.AddToGlobalWhiteList)
                    {
                        AddToGlobalWhiteListTask(messageItem);
                    }

                    // Runs after the action groups whatever subset of flags was set, including
                    // none.
                    GetHelpers().BuildNotification(messageItem, token);

                    // Raised synchronously on the caller's thread. An exception from any earlier
                    // step or a subscriber skips the remaining steps and is logged below.
                    OnTaskCompletion(this, messageItem);
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Dispatch failed with error {0}", ex));
            }
        }

        #region Track Helper

        /// <summary>
        /// Linear scan that rewrites only the first entry whose item has currentId. No match
        /// changes nothing. Any exception, including one from a null Tracker, is logged rather than
        /// thrown.
        /// </summary>
        private void UpdateEntryID(string currentId, string targetId)
        {
            try
            {
                for (int i = 0; i < this.Tracker.Count; i++)
                {
                    if (this.Tracker[i].Item.EntryID == currentId)
                    {
                        this.Tracker[i].Item.EntryID = targetId;
                        Log.Write("Tracker element updated with new EntryID");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Update Entry ID failed with error {0}", ex));
            }
        }
        #endregion

        /// <summary>
        /// Outlook Closed Signal.
        /// Disconnects the current client and Cancel all ongoing operations if any.
        /// </summary>
        public void Stop()
        {
            try
            {
                Log.Write("Launching Cancellation Token...");
                // Cancellation is signalled first. The finally block then runs even if Cancel
                // throws, so the timer, session and state are torn down in every case.
                if (tokenSource != null)
                    tokenSource.Cancel();
                CancelOps = true;
                Log.Write("Cancellation Token launched.");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Generic error during Stop with error {0}", ex));
            }
            finally
            {
                Log.Write("Call to Session Log Off");
                if (timer != null)
                {
                    // Disposing the timer stops further sync ticks, and a later Synch creates a
                    // new one.
                    timer.Dispose();
                    timer = null;
                }
                if(helpers != null)
                    helpers.SessionLogOff();
                // Clearing helpers and taskFactory makes the next Synch, Dispatch or CallHome run
                // Init again, with a new token source and a new Helpers.
                helpers = null;
                taskFactory = null;
                Log.Write("Call to Log Off finished.");
            } 
        }

        /// <summary>
        /// Drop client service, informs the connection is broken, and connection needs to be re-established
        /// </summary>
        public void DropClient()
        {
            // Acts on the current Helpers or a newly created one. Manager's own clientProps are
            // left unchanged.
            GetHelpers().DropClient();
        }

        /// <summary>
        /// Refresh client setup informations
        /// </summary>
        /// <param name="clientProps"></param>
        public void PushClient(ClientServiceProps clientProps)
        {
            //Drop Client
            GetHelpers().DropClient();

            //Refresh
            GetHelpers().clientProps.EncPassword = this.clientProps.EncPassword = clientProps.EncPassword;
            // Each chained assignment stores the value both in Manager's copy and in the current
            // Helpers' copy. Manager's copy is what Init reapplies to a fresh Helpers after Stop.
            // The client is dropped above, before any setting changes.
            GetHelpers().clientProps.EncUsername = this.clientProps.EncUsername = clientProps.EncUsername;
            GetHelpers().clientProps.Domain = this.clientProps.Domain = clientProps.Domain;
            GetHelpers().clientProps.URL = this.clientProps.URL = clientProps.URL;
            GetHelpers().clientProps.IsWindowsAuth = this.clientProps.IsWindowsAuth = clientProps.IsWindowsAuth;
            GetHelpers().clientProps.IgnoreSSLErros = this.clientProps.IgnoreSSLErros = clientProps.IgnoreSSLErros;
        }

        #region Personal Block List

        private void AddToPersonalBlockListTask(MessageItem messageItem)
        {
            // Each wrapper in the regions below passes the message and the shared token straight
            // to the matching Helpers call.
            messageItem = GetHelpers().AddToPersonalBlockList(messageItem, token);
        }

        #endregion

        #region Personal White List

        private void AddToPersonalWhiteListTask(MessageItem messageItem)
        {
            messageItem = GetHelpers().AddToPersonalWhiteList(messageItem, token);
        }

        #endregion

        #region Global Block List

        private void AddToGlobalBlockListTask(MessageItem messageItem)
        {
            messageItem = GetHelpers().AddToGlobalBlockList(messageItem, token);
        }

        #endregion

        #region Global White List

        private void AddToGlobalWhiteListTask(MessageItem messageItem)
        {
            messageItem = GetHelpers().AddToGlobalWhiteList(messageItem, token);
        }

        #endregion

        #region Move to Inbox

        private string MoveToInboxTask(MessageItem messageItem)
        {
            // Returns the new EntryID from Helpers, which Dispatch uses to re-key the tracker.
            return GetHelpers().MoveToInbox(messageItem, token);
        }

        #endregion

        #region Move to Junk

        private string MoveToJunkTask(MessageItem messageItem)
        {
            return GetHelpers().MoveToJunk(messageItem, token);
        }

        #endregion

        #region Mark as Ham

        private void ThisIsHamTask(MessageItem messageItem)
        {
            messageItem = GetHelpers().ThisIsHam(messageItem, token);
        }

        #endregion

        #region Mark as Spam

        private void ThisIsSpamTask(MessageItem messageItem)
        {
            messageItem = GetHelpers().ThisIsSpam(messageItem, token);
        }

        #endregion

        #region Add Discussion

        private void AddDiscussionTask(MessageItem messageItem)
        {
            messageItem = GetHelpers().AddDiscussion(messageItem, token);
        }

        #endregion

        #region Authentication Check
    
        /// <summary>
        /// Backend user authentication test
        /// </summary>
        /// <param name="authCheckProps">Credentials and server information for authentication check</param>
        /// <returns>An <see cref="AuthCheck"/> result, Success or Fail</returns>
        public AuthCheck AuthUserCheckTask(ClientServiceProps authCheckProps)
        {
            try
            {
                // Builds a separate WCF client from the supplied settings and leaves the Helpers
                // session and stored credentials untouched.
                WCFClient testClient = new WCFClient(authCheckProps.IgnoreSSLErros);

                IClientAccessService client = testClient.GetClient(authCheckProps);

                // Three outcomes: a client gives Success, null gives Fail, and any exception gives
                // Error.
                if (client != null)
                    return AuthCheck.Success;
                else
                    return AuthCheck.Fail;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Authentication Check Task {0}", ex));
                return AuthCheck.Error;
            }
        }

        #endregion

        #region Web Service Version Check

        /// <summary>
        /// Backend User Authentication Test.
        /// </summary>
        /// <param name="webServiceVersionUrl">The url of the web service version</param>
        /// <param name="ignoreSSLErros">Toogle untrusted server connections</param>
        /// <returns>An <see cref="WebServiceVersionCheck"/> result, Success or Fail</returns>
        public static WebServiceVersionCheck WebServiceVersionTask(string webServiceVersionUrl, bool ignoreSSLErros)
        {
            try
            {
                // Static and independent of any Manager state. Any exception becomes
                // WebServiceVersionCheck.Error.
                WCFClient testClient = new WCFClient(ignoreSSLErros);

                return testClient.VersionCheck(webServiceVersionUrl);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Web Service Version Check Task {0}", ex));
                return WebServiceVersionCheck.Error;
            }
        }

        #endregion

        /// <summary>
        /// Gets the Client Web Service Url from the backend registry
        /// </summary>
        /// <returns>The Web service address</returns>
        public static string GetWebServiceUrlFromRegistry()
        {
            try
            {
                string key = GetIniRegistryKey();
                string url = Helpers.GetRegistryEntry(key, String.Empty, REG_VALUE_NAME_SRV);
                // Trailing slashes are removed so the suffix joins the last path segment. For
                // example, a stored value "srv/App//" becomes "srv/App_Services/". Any exception
                // yields an empty string.
                url = url.TrimEnd(new char[] { '/' });
                return string.Format("{0}{1}", url, "_Services/");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Get Web Service Url FromRegistry {0}", ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the backend language installed from the registry
        /// </summary>
        /// <returns>The Language keys in the installed backend lcid</returns>
        public static string GetLanguageFromRegistry()
        {
            try
            {
                string key = GetIniRegistryKey();
                // The registry key path is read from the ini file on every call, and nothing is
                // cached.
                return Helpers.GetRegistryEntry(key, String.Empty, REG_VALUE_NAME_LANG);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Get Language from Registry {0}", ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Client Build Version from the Registry
        /// </summary>
        /// <returns>The build version</returns>
        public static string GetBuild()
        {
            try
            {
                string key = GetIniRegistryKey();
                // Reads the "Version" value, which is separate from the Major and Minor values
                // that GetVersion combines.
                return Helpers.GetRegistryEntry(key, String.Empty, REG_VALUE_NAME_BUILD);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Get Build Version from Registry {0}", ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the Client Version from the registry in the form 'Major.Minor'
        /// </summary>
        /// <returns>The version in the form Major.Minor</returns>
        public static string GetVersion()
        {
            try
            {
                string key = GetIniRegistryKey();
                string major = Helpers.GetRegistryEntry(key, String.Empty, REG_VALUE_NAME_MAJOR);
                string minor = Helpers.GetRegistryEntry(key, String.Empty, REG_VALUE_NAME_MINOR);
                // Example: Major "4" and Minor "2" give "4.2". An empty Minor still gives "4.".
                return string.Format("{0}.{1}", major, minor);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Get Major.Minor Version from Registry {0}", ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the installation folder, either from the regitry or calculating it from the main executing assembly.
        /// </summary>
        /// <returns>The location of the installation folder</returns>
        public static string GetInstallationFolder()
        {
            string output = string.Empty;

            // The two try blocks are separate so that a registry failure still reaches the
            // fallback below.
            try
            {
                Log.Write("Getting InstallFolder from registry");
                string key = GetIniRegistryKey();
                output = Helpers.GetRegistryEntry(key, String.Empty, "InstallFolder");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during get installation folder from registry: {0}", ex));
            }

            try
            {
                // Falls back when the registry gave nothing or named a folder that does not exist.
                if (string.IsNullOrEmpty(output) || !System.IO.Directory.Exists(output))
                {
                    Log.Write("Getting InstallFolder from CodeBase address ...");
                    // Here GetCallingAssembly is the assembly that called this method. Its
                    // CodeBase is a file URI, and LocalPath turns it into a path before the
                    // directory is taken.
                    Uri uri = new Uri(System.Reflection.Assembly.GetCallingAssembly().CodeBase);
                    output = System.IO.Path.GetDirectoryName(uri.LocalPath);
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during get installation folder from codebase location: {0}", ex));
            }

            Log.Write(string.Format("Installation Folder: [{0}]", output));

            // Empty only when both sources fail.
            return output;
        }

        /// <summary>
        /// Gets the default browser executable path, usefull to launch a browser from the plugin
        /// </summary>
        /// <returns>The full path to the executable, if it fails it returns string.empty</returns>
        public static string GetDefaultBrowserPath()
        {
            try
            {
                // Any exception from the lookup becomes an empty string.
                return Helpers.GetDefaultBrowserPath();
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Get DefaultBrowser Path Registry {0}", ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Exceptions are not caught here, and every caller wraps the call in its own try. Being
        /// private, it is only called from this class, so GetCallingAssembly yields this assembly
        /// and the ini file is read from its folder.
        /// </summary>
        private static string GetIniRegistryKey()
        {
            Log.Write("GetIniRegistryKey >>");

            string iniFilePath = string.Empty;
            string codeBase = Assembly.GetCallingAssembly().CodeBase;
            Uri codeBaseURI = new Uri(codeBase);
            iniFilePath = codeBaseURI.LocalPath;

            string iniFilename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(iniFilePath), INI_FILE);

            IniFile iniFile = new IniFile(iniFilename);

            // Reads key "usekey" in section "registrykey". A missing file or entry gives an empty
            // string, which callers then pass on as the registry key.
            string key = iniFile.Read("registrykey", "usekey");

            Log.Write("GetIniRegistryKey <<");

            return key;
        }

        /// <summary>
        /// Outlook Launched for the first time.
        /// Connects to Backend and gets all supported ModeClient Entreprise Client protocol information.
        /// </summary>
        /// <param name="version"></param>
        public void CallHome(string version)
        {
            try
            {
                if (taskFactory == null)
                    Init();

                if (!GetHelpers().SessionPermanentFailure)
                {
                    // Runs on the default thread-pool scheduler, not taskFactory, and is not
                    // awaited. The catch below covers only Init and starting the task, not
                    // failures inside it.
                    Task task = Task.Factory.StartNew(() => { GetHelpers().CallHome(version, token); });
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Call Home failed with error {0}", ex));
            }
        }

        /// <summary>
        /// Returns a System.Version object given a full version string which can be either X.X format or X.X.X format,
        /// for instance, both "10.0" and "10.0.0" will return a Version object with Major=10, Minor=0 and Build=0
        /// </summary>
        /// <param name="version">The string to parse</param>
        /// <returns>A Version object or null if the object could not parse the string</returns>
        public static System.Version ParseOutlookVersion(string version)
        {
            try
            {
                // Any exception from parsing is converted to a null return.
                return Helpers.ParseOutlookVersion(version);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Parse Outlook Version failed with error {0}", ex));
                return null;
            }
        }

        /// <summary>
        /// Gets or sents the <see cref="ProcessedMessage"/> which is the processed message assembler type
        /// </summary>
        public SynchronizedCollection<ProcessedMessage> Tracker { get; set; }
    }
}
