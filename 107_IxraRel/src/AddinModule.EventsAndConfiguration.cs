/*
 * Connects the add-in to Outlook's lifecycle and item events, and runs its startup configuration
 * against a WCF web service. On initialize, ribbon usage is chosen by Outlook major version, and
 * LaunchConfig runs SetConfig in one of two ways: on a pool task when the major version is above
 * 12, or through a posted message handled on the add-in's thread, where the service client is
 * fetched by a BackgroundWorker and the result returns through further messages. SetConfig checks
 * the service version, fills the shared clientProps, copies the server configuration into user
 * settings, enables or disables ribbon features, and starts the sync tasks once. Inspector events
 * keep a reference-counted Tracker of open received mail keyed by EntryID. PerformActionTask
 * consults that Tracker to reuse a MessageItem before dispatching it through the lazily created
 * Manager, whose creation is serialized by managerLock.
 */
namespace IxraRel
{
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using AddinExpress.MSO;
    using MEC.Configuration.Base;
    using MEC.Outlook.Core;
    using MEC.Outlook.Forms;

    public partial class AddinModule : ADXAddinModule
    {
        #region Construction and Destruction

        // Setup Container load custom components
        public override System.ComponentModel.IContainer GetContainer()
        {
            // The container is created on the first call, and every later call returns that same
            // instance, so components added to it stay together for the module's lifetime.
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }

            return components;
        }

        // AddInEXPERTS Defined : add-in register function with ComRegisterFunctionAttribute for registry fix in Windows 2008 x64 version
        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            // COM registration calls this method because of the attribute, and the method hands
            // the registry work to the Add-in Express base implementation.
            ADXRegister(t);
        }

        // AddInEXPERTS Defined : add-in unregister function with ComUnregisterFunctionAttribute
        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        // uninstall Controls (through the Control Panel)
        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        #endregion

        #region Properties

        // use this property if you need access to the add-in's instance in other projects
        public static AddinModule CurrentInstance
        {
            // The as-cast yields null when the base module's current instance is not an
            // AddinModule, so callers from other projects must handle null.
            get { return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule; }
        }

        // Outlook application
        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            // The as-cast returns null when the host object does not implement the Outlook
            // application interface.
            get { return this.HostApplication as Microsoft.Office.Interop.Outlook._Application; }
        }

        // Outlook version string
        public string OutlookVersion
        {
            get
            {
                // The string is read from Outlook on every access and is not cached.
                return OutlookApp.Version;
            }
        }

        #endregion

        #region Events

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            // The ribbon flags are set before the configuration is launched, so the toolbars are
            // already assigned to ribbon or command-bar use when SetConfig later enables or
            // disables them.
            InitializeUseForRibbons();

            notificationForm = new NotificationForm(string.Empty, string.Empty, NotificationType.Hide);
            // This captures whatever SynchronizationContext is current on the thread that raises
            // AddinInitialize. It is null if that thread has none installed.
            synchronizationContext = SynchronizationContext.Current;

            // Launch the Config...
            LaunchConfig();
        }

        private void LaunchConfig()
        {
            // A negative value means the major version has not been determined yet. It is parsed
            // from the version string once and then cached, so later calls of LaunchConfig skip
            // the parse; for example, a parsed Major of 16 is stored and takes the task branch
            // below.
            if (OutookMajorVersion < 0)
            {
                // Retrieve the current Major Outlook Version
                var outlookVersion = Manager.ParseOutlookVersion(OutlookApp.Version);
                OutookMajorVersion = outlookVersion.Major;
            }

            // CAN we delegate?
            if (OutookMajorVersion > 12)
            {
                // WCF can be launched from any thread
                Task.Factory.StartNew(() => SetConfig());
            }
            else
            {
                // MAIN|GUI thread only for BackgroundWorker
                this.SendMessage(MSG_SETCONFIG);
            }
        }

        /// <summary>
        /// Dispatches the three custom messages; any other message is ignored. For a major version
        /// of 12 or less the sequence is MSG_SETCONFIG, then SetConfig, which starts the
        /// BackgroundWorker, then either MSG_SETCONFIG_FAIL or MSG_SETCONFIG_APPLY from the
        /// worker's completion handler.
        /// </summary>
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            if (e.Message == MSG_SETCONFIG)
            {
                SetConfig();
            }
            else if (e.Message == MSG_SETCONFIG_FAIL)
            {
                FailClientConfigOutlook2007Earlier();
            }
            else if (e.Message == MSG_SETCONFIG_APPLY)
            {
                ApplyClientConfigOutlook2007Earlier();
            }
        }

        /// <summary>
        /// On quit, forms are cleaned up before the manager is stopped. The manager exists only if
        /// GetManager ran during the session, hence the null check. Any exception is logged so that
        /// Outlook's shutdown is not interrupted.
        /// </summary>
        private void OutlookEvents_Quit(object sender, EventArgs e)
        {
            try
            {
                FormCleanUp();

                if (this.manager != null)
                {
                    this.manager.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: AddIn Shutdown failed with error: {0}", ex));
            }
        }

        /// <summary>
        /// Chooses which of the three toolbars are assigned to ribbon use. For major 11 or less,
        /// all three are true. For major 12, the explorer toolbar and context menu are true and the
        /// read-mail toolbar is false. For 13 and above, all three are false. If parsing fails, the
        /// flags keep their previous values and only the error is logged.
        /// </summary>
        private void InitializeUseForRibbons()
        {
            try
            {
                var version = Manager.ParseOutlookVersion(OutlookApp.Version);

                // The two comparisons overlap, so the is11orless test must come first; for major
                // 11 both flags are true and only the first branch runs.
                bool is12orless = (version.Major <= 12);
                bool is11orless = (version.Major <= 11);

                if (is11orless)
                {
                    this.mecToolbar.UseForRibbon = true;
                    this.mecToolbarRM.UseForRibbon = true;
                    this.mecToolbarContextMenu.UseForRibbon = true;
                }
                else if (is12orless)
                {
                    this.mecToolbar.UseForRibbon = true;
                    this.mecToolbarRM.UseForRibbon = false;
                    this.mecToolbarContextMenu.UseForRibbon = true;
                }
                else
                {
                    this.mecToolbar.UseForRibbon = false;
                    this.mecToolbarRM.UseForRibbon = false;
                    this.mecToolbarContextMenu.UseForRibbon = false;
                }

                Log.Write(string.Format("MECToolbar for Outlook Explorer is: {0}:", mecToolbar.UseForRibbon));
                Log.Write(string.Format("MECToolbar for Outlook Read Mail is: {0}:", mecToolbarRM.UseForRibbon));
                Log.Write(string.Format("MECToolbar Context Menu is: {0}:", mecToolbarContextMenu.UseForRibbon));
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure initializing UseForRibbon properties with error: {0}:", ex));
            }
        }

        /// <summary>
        /// Counts how many open inspectors show each received message. Only items that cast to
        /// MailItem, were sent, have an SMTP sender type and a non-blank sender address are
        /// tracked. Opening the same message in two windows gives one Tracker entry with RefCount
        /// 2. New entries start with Item null; PerformActionTask fills Item the first time an
        /// action runs on that message.
        /// </summary>
        private void AdxOutlookEvents_NewInspector(object sender, object inspector, string folderName)
        {
            Microsoft.Office.Interop.Outlook.Inspector inspectorItem = null;
            Microsoft.Office.Interop.Outlook.MailItem currentMailItem = null;

            try
            {
                inspectorItem = (Microsoft.Office.Interop.Outlook.Inspector)inspector;

                try
                {
                    // The cast throws for non-mail items, such as appointments; the inner catch
                    // turns that into a warning instead of an error.
                    currentMailItem = (Microsoft.Office.Interop.Outlook.MailItem)inspectorItem.CurrentItem;

                    // only inspecting received emails and emails received via a SMTP email address...
                    if (string.Equals(currentMailItem.SenderEmailType, "SMTP", StringComparison.InvariantCultureIgnoreCase)
                        && !string.IsNullOrWhiteSpace(currentMailItem.SenderEmailAddress)
                        && currentMailItem.Sent)
                    {
                        bool exists = false;

                        // This is a linear search by EntryID. Each iteration goes through
                        // GetManager, which creates the Manager on its first call.
                        for (int i = 0; i < this.GetManager().Tracker.Count; i++)
                        {
                            if (this.GetManager().Tracker[i].EntryID == currentMailItem.EntryID)
                            {
                                this.GetManager().Tracker[i].RefCount += 1;
                                exists = true;
                                break;
                            }
                        }

                        if (!exists)
                        {
                            var msgItem = new ProcessedMessage();
                            msgItem.EntryID = currentMailItem.EntryID;
                            msgItem.RefCount = 1;
                            msgItem.Item = null;
                            this.GetManager().Tracker.Add(msgItem);
                        }
                    }
                }
                catch
                {
                    Log.Write("Warning: New Inspector Event reports that item might not be an email");
                }
            }
            catch (Exception ex)
            {
                // This outer handler is reached only when the inspector argument itself cannot be
                // cast, because failures on the item are absorbed by the inner catch.
                this.mecToolbarRM.Enabled = true;

                Log.Write(string.Format("Error: Inspector Activate Event failure: {0}", ex));
            }
            finally
            {
                // The mail item reference taken from CurrentItem is released here so the Outlook
                // item is not held after the event returns.
                if (currentMailItem != null && Marshal.IsComObject(currentMailItem))
                {
                    Marshal.ReleaseComObject(currentMailItem);
                }
            }
        }

        /// <summary>
        /// Undoes the NewInspector count. Closing one of two windows on the same message takes
        /// RefCount from 2 to 1 and keeps the entry; closing the last one takes it to 0 and removes
        /// the entry. Closing an item that was never tracked finds no match and changes nothing.
        /// The loop stops after the first matching EntryID in either case.
        /// </summary>
        private void AdxOutlookEvents_InspectorClose(object sender, object inspector, string folderName)
        {
            Microsoft.Office.Interop.Outlook.Inspector inspectorItem = null;
            Microsoft.Office.Interop.Outlook.MailItem currentMailItem = null;

            try
            {
                inspectorItem = (Microsoft.Office.Interop.Outlook.Inspector)inspector;

                try
                {
                    currentMailItem = (Microsoft.Office.Interop.Outlook.MailItem)inspectorItem.CurrentItem;

                    for (int i = this.GetManager().Tracker.Count - 1; i >= 0; i--)
                    {
                        if (this.GetManager().Tracker[i].EntryID == currentMailItem.EntryID)
                        {
                            this.GetManager().Tracker[i].RefCount -= 1;

                            if (this.GetManager().Tracker[i].RefCount == 0)
                            {
                                this.GetManager().Tracker.RemoveAt(i);
                                break; 
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    Log.Write("Warning: New Inspector Close reports that item might not be an email");
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Inspector Close Event failure: {0}", ex));
            }
            finally
            {
                if (currentMailItem != null && Marshal.IsComObject(currentMailItem))
                {
                    Marshal.ReleaseComObject(currentMailItem);
                }
            }
        }

        /// <summary>
        /// Enables ribbon features only when the active explorer has exactly one selected item and
        /// that item is a MailItem. Zero items, several items or a non-mail item disable them. The
        /// explorer argument is not used; the selection is read from ActiveExplorer. If an
        /// exception occurs, the enabled state is left as it was.
        /// </summary>
        private void AdxOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            object oItem = null;
            Microsoft.Office.Interop.Outlook.Explorer oExplorer = null;
            Microsoft.Office.Interop.Outlook.Selection oSelection = null;

            try
            {
                oExplorer = this.OutlookApp.ActiveExplorer();
                oSelection = oExplorer.Selection;

                if (oSelection.Count == 1)
                {
                    // Outlook collections are 1-based, so index 1 is the single selected item.
                    oItem = oSelection[1];

                    if (oItem is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        this.EnableRibbonFeatures(true);
                    }
                    else
                    {
                        //not a MailItem
                        this.EnableRibbonFeatures(false);
                    }
                }
                else
                {
                    this.EnableRibbonFeatures(false);
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Explorer Selection Change Event failure. Item might not be a MailItem: {0}", ex.ToString()));
            }
            finally
            {
                // The COM references are released in the reverse order of acquisition: item, then
                // selection, then explorer.
                if (oItem != null && Marshal.IsComObject(oItem))
                {
                    Marshal.ReleaseComObject(oItem);
                }

                if (oSelection != null && Marshal.IsComObject(oSelection))
                {
                    Marshal.ReleaseComObject(oSelection);
                }

                if (oExplorer != null && Marshal.IsComObject(oExplorer))
                {
                    Marshal.ReleaseComObject(oExplorer);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs only while the CallUpgrade setting is true. It snapshots every current property
        /// value into a separate Settings instance by name, calls Reset and Upgrade on the default
        /// instance, and then writes the snapshot back property by property. Setting CallUpgrade to
        /// false and saving makes later calls do nothing until that flag is true again in the
        /// stored settings.
        /// </summary>
        private void UpgradeSettings()
        {
            try
            {
                if (IxraRel.Properties.Settings.Default.CallUpgrade)
                {
                    var newSettings = new IxraRel.Properties.Settings();

                    // enumerate the current settings
                    foreach (SettingsProperty p in IxraRel.Properties.Settings.Default.Properties)
                    {
                        newSettings[p.Name] = IxraRel.Properties.Settings.Default[p.Name];
                    }

                    // now import the default settings from the previous version
                    IxraRel.Properties.Settings.Default.Reset();
                    IxraRel.Properties.Settings.Default.Upgrade();

                    foreach (SettingsProperty p in newSettings.Properties)
                    {
                        IxraRel.Properties.Settings.Default[p.Name] = newSettings[p.Name];
                    }

                    IxraRel.Properties.Settings.Default.CallUpgrade = false;
                    IxraRel.Properties.Settings.Default.Save();

                    Log.Write("User Settings were UPGRADED!");
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Upgrade Settings failed with error: {0}", ex));
            }
        }

        /// <summary>
        /// Chooses the culture in this order: the Language setting, then the registry language,
        /// then the current UI culture. A registry language that parses is saved to Language, so on
        /// later runs the settings branch is taken. An unparsable name makes the CultureInfo
        /// constructor throw; the inner catch keeps the current UI culture.
        /// </summary>
        private void SetCulture()
        {
            Log.Write("AddinModule::SetCulture >>");

            try
            {
                var culture = CultureInfo.CurrentUICulture;

                if (!string.IsNullOrWhiteSpace(IxraRel.Properties.Settings.Default.Language))
                {
                    Log.Write("AddinModule::SetCulture >> Reading culture from user settings");
                    Log.Write(string.Format("AddinModule::SetCulture >> Applying override in settings: {0}", IxraRel.Properties.Settings.Default.Language));

                    try
                    {
                        culture = new CultureInfo(IxraRel.Properties.Settings.Default.Language);
                    }
                    catch
                    {
                        Log.Write("Warning: Failed to apply override, falling back to registry/ui culture");
                    }
                }
                else
                {
                    Log.Write("AddinModule::SetCulture >> Reading culture from registry");

                    // Try to get a registry culture specified by user during installation...
                    var regLanguage = Manager.GetLanguageFromRegistry();

                    if (!string.IsNullOrEmpty(regLanguage))
                    {
                        Log.Write(string.Format("AddinModule::SetCulture >> registry Culture [{0}]", regLanguage));

                        try
                        {
                            culture = new CultureInfo(regLanguage);
                            IxraRel.Properties.Settings.Default.Language = regLanguage;
                            IxraRel.Properties.Settings.Default.Save();
                        }
                        catch
                        {
                            Log.Write("Warning: Failed to apply registry culture, using ui culture");
                        }
                    }
                }

                Log.Write(string.Format("AddinModule::SetCulture >> Applied UI culture [{0}]", culture));

                // Both the UI culture and the formatting culture are changed on the current thread
                // only. globalCulture keeps the choice so that GetManager can reapply the UI
                // culture on other threads.
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
                this.globalCulture = culture;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure when setting culture: {0}", ex));
            }

            Log.Write("AddinModule::SetCulture <<");
        }
        
        /// <summary>
        /// Creates the Manager once, under managerLock, so that concurrent callers from pool tasks
        /// and COM events cannot build two. Creation reads the Office UI language id, passes the
        /// session's MAPIOBJECT, pushes the current clientProps, saves the lcid as OutlookLanguage,
        /// and subscribes Notify to TaskCompleted. Because that subscription happens only inside
        /// the creation branch, Notify is attached exactly once.
        /// </summary>
        private Manager GetManager()
        {
            lock (this.managerLock)
            {
                if (this.manager == null)
                {
                    int lcid = OutlookApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI);
                    Log.Write(string.Format("Detected MS Outlook UI Language lcid: {0}", lcid));

                    var extAPI = this.OutlookApp.Session.MAPIOBJECT;
                    this.manager = new Manager(lcid, extAPI);
                
                    this.manager.PushClient(this.clientProps);

                    IxraRel.Properties.Settings.Default.OutlookLanguage = lcid;
                    IxraRel.Properties.Settings.Default.Save();

                    this.manager.TaskCompleted += new Manager.TaskCompletionHandler(this.Notify);
                }
            }

            // This runs on every call, outside the lock, so each thread that reaches the manager
            // gets the UI culture chosen by SetCulture; only CurrentUICulture is set, not
            // CurrentCulture.
            Thread.CurrentThread.CurrentUICulture = this.globalCulture;

            return this.manager;
        }

        public void PerformAction(AntiSpamAction action, bool useEmailDomain, bool readMailItem)
        {
            try
            {
                // Wrapping the call means exceptions raised before the task's own try block, for
                // example from Authenticated, are logged instead of reaching the ribbon event that
                // invoked the action.
                this.PerformActionTask(action, useEmailDomain, readMailItem);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during PerformAction launch: {0}", ex));
            }
        }

        /// <summary>
        /// Builds a MessageItem for the current mail and dispatches it, but only when Authenticated
        /// returns true. When readMailItem is true, the item comes from the active inspector;
        /// otherwise it is used only if the active explorer selection holds exactly one item.
        /// Anything that is not a MailItem is logged and nothing is dispatched.
        /// </summary>
        public void PerformActionTask(AntiSpamAction action, bool useEmailDomain, bool readMailItem)
        {
            Log.Write(string.Format("Action to be performed: {0}", action.ToString()));
            Log.Write(string.Format("Use domain part for action: {0}", useEmailDomain.ToString()));

            if (Authenticated())
            {
                Microsoft.Office.Interop.Outlook.MailItem selectItem = null;
                MessageItem item = null;
                Microsoft.Office.Interop.Outlook.Selection oSel = null;
                Microsoft.Office.Interop.Outlook.Folder oParentFolder = null;
                object omItem = null;
                bool dispatch = false;

                try
                {
                    if (readMailItem)
                    {
                        omItem = OutlookApp.ActiveInspector().CurrentItem;
                    }
                    else
                    {
                        // ActiveExplorer().Selection is fetched twice; only the second reference
                        // is kept in oSel and released in the finally block.
                        if (this.OutlookApp.ActiveExplorer().Selection.Count == 1)
                        {
                            oSel = this.OutlookApp.ActiveExplorer().Selection;
                            omItem = oSel[1];
                        }
                    }

                    if (omItem is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        item = new MessageItem();
                        item.Sanitized = false;
                        item.UseEmailDomain = useEmailDomain;
                        item.Action = action;

                        selectItem = (Microsoft.Office.Interop.Outlook.MailItem)omItem;
                        item.EntryID = selectItem.EntryID;

                        if (readMailItem)
                        {
                            // In an inspector, the StoreID comes from the item's parent folder. In
                            // the explorer branch below, it comes from the explorer's current
                            // folder instead.
                            oParentFolder = (Microsoft.Office.Interop.Outlook.Folder)selectItem.Parent;
                            item.StoreID = oParentFolder.StoreID;

                            // The first action on a tracked message stores this new item in the
                            // Tracker with Result set to EntryNotFound. Later actions on the same
                            // open message reuse the stored item and overwrite only UseEmailDomain
                            // and Action, so its other fields carry over between actions.
                            // Untracked messages are dispatched with the fresh item.
                            for (int i = 0; i < this.GetManager().Tracker.Count; i++)
                            {
                                if (this.GetManager().Tracker[i].EntryID == selectItem.EntryID)
                                {
                                    if (this.GetManager().Tracker[i].Item == null)
                                    {
                                        this.GetManager().Tracker[i].Item = item;
                                        item.Result = ClientAccessResult.EntryNotFound;
                                    }
                                    else
                                    {
                                        item = this.GetManager().Tracker[i].Item;
                                        item.UseEmailDomain = useEmailDomain;
                                        item.Action = action;
                                    }

                                    break;
                                }
                            }
                        }
                        else
                        {
                            var currentFolder = this.OutlookApp.ActiveExplorer().CurrentFolder.StoreID;
                            item.StoreID = currentFolder;
                        }

                        // The flag is set only after every step above has succeeded, so an
                        // exception partway through leaves dispatch false and nothing is sent.
                        dispatch = true;
                    }
                    else
                    {
                        Log.Write("Warning: Selected item was not considered as a MailItem");
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(string.Format("Error: PerformAction failed with error: {0}", ex));
                }
                finally
                {
                    // Dispatch runs on a pool task from the finally block. The COM objects are
                    // released right afterwards without waiting for the task; the dispatched item
                    // carries only the EntryID and StoreID strings copied from them.
                    if (dispatch)
                    {
                        Task.Factory.StartNew
                        (
                            () => this.GetManager().Dispatch(item)
                        );
                    }

                    if (selectItem != null && Marshal.IsComObject(selectItem))
                    {
                        Marshal.ReleaseComObject(selectItem);
                    }

                    if (oSel != null && Marshal.IsComObject(oSel))
                    {
                        Marshal.ReleaseComObject(oSel);
                    }

                    if (oParentFolder != null && Marshal.IsComObject(oParentFolder))
                    {
                        Marshal.ReleaseComObject(oParentFolder);
                    }
                } 
            }
        }
        
        /// <summary>
        /// SetConfig reloads settings from storage first, so this pass uses the persisted values.
        /// It then proceeds only if the version check returns Success. The order matters:
        /// SetClientUrl and SetCredentials fill clientProps, which SetClientConfig uses to build
        /// the service client. For major 12 or less, SetClientConfig returns once the worker has
        /// started, so the sync tasks and CallHome run before the server configuration arrives.
        /// </summary>
        private void SetConfig()
        {
            try
            {
                Log.Write("Entering Configuration Setup...");

                Properties.Settings.Default.Reload();

                // Validate Web Service version first, AddIn is upgradable...
                if (this.WebServiceVersionValidate() == WebServiceVersionCheck.Success)
                {
                    // Show the web service URL we're going to communicate with
                    this.SetClientUrl();

                    // Set the credentials to be used with the WCF ME Web Service
                    this.SetCredentials();

                    // Do the config handshake
                    this.SetClientConfig();

                    // Kick-Off Synch Tasks
                    this.LaunchSynchTasks();

                    // Call Home Task
                    if (!calledHome)
                    {
                        // calledHome makes CallHome happen at most once per session, even though
                        // SetConfig can run again after a credentials request.
                        this.GetManager().CallHome(OutlookApp.Version);
                        calledHome = true;
                    }
                }
                else
                {
                    // Any version result other than Success disables the ribbon features and
                    // clears authSuccessed without contacting the configuration service.
                    this.EnableRibbonFeatures(false);
                    this.authSuccessed = false;
                }
            }
            catch (CredentialsException)
            {
                Log.Write("Warning: Authentication failed whilst setting configuration.");

                // A CredentialsException, which ClientConfigOutlook2010Later throws when no client
                // is returned, leads to the credentials form rather than just disabling features.
                this.CredentialsFormRequest();
            }
            catch (TimeoutException)
            {
                this.EnableRibbonFeatures(false);
                Log.Write("Warning: Timeout expired whilst setting configuration.");
            }
            catch (Exception ex)
            {
                this.EnableRibbonFeatures(false);
                Log.Write(string.Format("Error: Failure whilst setting the Configuration with error: {0}:", ex));
            }
        }

        /// <summary>
        /// With a custom location, trailing slashes are trimmed and the literal suffix is appended
        /// directly; for example, "srv/app//" becomes "srv/app_Services/". Without a custom
        /// location, the URL comes from the registry. WebServiceVersion derives the URL the same
        /// way.
        /// </summary>
        private void SetClientUrl()
        {
            Log.Write("Setting Config - WCF Client URL");

            // Report WCF Client configuration.
            string url = string.Empty;

            if (Properties.Settings.Default.UseCustomMElocation)
            {
                url = Properties.Settings.Default.CustomMElocation;
                url = url.TrimEnd(new char[] { '/' });
                url = string.Format("{0}{1}", url, "_Services/");
            }
            else
            {
                url = Manager.GetWebServiceUrlFromRegistry();
            }

            this.clientProps.URL = url;

            Log.Write(string.Format("Client Web Service URL: {0}", this.clientProps.URL));
        }

        /// <summary>
        /// Stored credentials are copied into clientProps only when CredentialsStored is true;
        /// otherwise clientProps keeps whatever credentials it already holds. The SSL-error flag is
        /// copied in both cases.
        /// </summary>
        private void SetCredentials()
        {
            Log.Write("Setting Config - Credentials");

            // Set Credentials if stored...
            if (Properties.Settings.Default.CredentialsStored)
            {
                Log.Write("Using credentials stored in user's settings");

                this.clientProps.EncUsername = Properties.Settings.Default.Username;
                this.clientProps.EncPassword = Properties.Settings.Default.Password;
                this.clientProps.Domain = Properties.Settings.Default.Domain;
                this.clientProps.IsWindowsAuth = Properties.Settings.Default.WindowsAuth;
            }

            this.clientProps.IgnoreSSLErros = Properties.Settings.Default.IgnoreSSLErrors;
        }

        /// <summary>
        /// This uses the same threshold as LaunchConfig: a major version above 12 calls the service
        /// directly, and 12 or less goes through a BackgroundWorker.
        /// </summary>
        private void SetClientConfig()
        {
            // CAN we delegate?
            if (OutookMajorVersion > 12)
            {
                // WCF can be launched from any thread
                this.ClientConfigOutlook2010Later();
            }
            else
            {
                // MAIN|GUI thread only for BackgroundWorker
                this.ClientConfigOutlook2007Earlier();
            }
        }

        /// <summary>
        /// A null client is turned into a CredentialsException and rethrown to SetConfig, which
        /// shows the credentials form. authSuccessed is set before the configuration is fetched.
        /// The server configuration is saved even when the license has expired; only the ribbon
        /// enabling depends on IsLicensed.
        /// </summary>
        private void ClientConfigOutlook2010Later()
        {
            Log.Write("Setting client config on Outlook 2010 or later.");

            try
            {
                IClientAccessService client = null;
                WCFClient wcf = new WCFClient(this.clientProps.IgnoreSSLErros);
                client = wcf.GetClient(this.clientProps);

                if (client == null)
                {
                    throw new CredentialsException("Authentication failed whilst Setting Client Config.");
                }

                this.authSuccessed = true;
                OutlookPluginConfigurationSettings settings = client.GetConfigurationSettings();
                this.SaveAddInSettings(settings);

                if (settings.IsLicensed)
                {
                    this.LoadRibbonSettings();
                    this.EnableRibbonFeatures(true);
                }
                else
                {
                    ManageError(MEC.Outlook.Forms.Properties.Resources.Addin_Title, MEC.Outlook.Forms.Properties.Resources.Addin_Expired);
                    this.EnableRibbonFeatures(false);
                    Log.Write("Warning: LANDETRO MailEssentials is expired! Ribbon Controls will be disabled");
                }

            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Warning: Setting client config failed: {0}", ex));
                throw;
            }
        }

        private void ClientConfigOutlook2007Earlier()
        {
            try
            {
                Log.Write("Setting client config on Outlook 2007 or earlier.");

                // The worker is created on the thread that handled MSG_SETCONFIG. With a Windows
                // Forms synchronization context in place there, RunWorkerCompleted is raised back
                // on that thread.
                BackgroundWorker dispatcher = new BackgroundWorker();
                dispatcher.DoWork += new DoWorkEventHandler(BgWorker_DoWork);
                dispatcher.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorker_RunWorkerCompleted);
                dispatcher.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Warning: Setting client config failed: {0}", ex));
            }
        }

        /// <summary>
        /// Runs on a pool thread. The rethrow makes the exception appear as e.Error in
        /// BgWorker_RunWorkerCompleted instead of being lost.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Log.Write("Setting client config on Outlook 2007 or earlier - Running Background Worker.");

            try
            {
                IClientAccessService client = null;
                WCFClient wcf = new WCFClient(this.clientProps.IgnoreSSLErros);
                client = wcf.GetClient(this.clientProps);
                e.Result = client;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Warning: Setting client config failed: {0}", ex));
                throw;
            }
        }

        /// <summary>
        /// A thrown error only disables ribbon features, and a null client posts
        /// MSG_SETCONFIG_FAIL, which opens the credentials form. A valid client is stored in
        /// configSetupClient, and MSG_SETCONFIG_APPLY is posted so that
        /// ApplyClientConfigOutlook2007Earlier can read it.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.Write("Setting client config on Outlook 2007 or earlier - Background Worker Completed.");

            try
            {
                if (e.Error != null)
                {
                    this.EnableRibbonFeatures(false);
                    return;
                }

                var result = (IClientAccessService)e.Result;

                if (result == null)
                {
                    // Failed Client. Requests form
                    this.SendMessage(MSG_SETCONFIG_FAIL);
                }
                else
                {
                    // configSetupClient hands the client from this handler to
                    // ApplyClientConfigOutlook2007Earlier, which runs on a later message.
                    this.configSetupClient = result;
                    this.SendMessage(MSG_SETCONFIG_APPLY);
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Warning: Setting client config failed: {0}", ex));
            }
        }

        private void FailClientConfigOutlook2007Earlier()
        {
            Log.Write("Setting client config on Outlook 2007 or earlier - Requesting Credentials Form.");
            this.CredentialsFormRequest();
        } 

        /// <summary>
        /// Applies the configuration for major version 12 or less in the same way as
        /// ClientConfigOutlook2010Later. Exceptions are logged and not rethrown, because this runs
        /// from the message handler with no caller to catch them.
        /// </summary>
        private void ApplyClientConfigOutlook2007Earlier()
        {
            Log.Write("Setting client config on Outlook 2007 or earlier - Applying client configuration.");

            try
            {
                this.authSuccessed = true;
                OutlookPluginConfigurationSettings settings = this.configSetupClient.GetConfigurationSettings();
                this.SaveAddInSettings(settings);

                if (settings.IsLicensed)
                {
                    this.LoadRibbonSettings();
                    this.EnableRibbonFeatures(true);
                }
                else
                {
                    ManageError(MEC.Outlook.Forms.Properties.Resources.Addin_Title, MEC.Outlook.Forms.Properties.Resources.Addin_Expired);
                    this.EnableRibbonFeatures(false);
                    Log.Write("Warning: LANDETRO MailEssentials is expired! Ribbon Controls will be disabled");
                }

            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Warning: Apply Client Config Outlook 2007 or earlier failed: {0}", ex));
            }
        }

        /// <summary>
        /// Logs each outcome and shows a message only for VersionReminder and ClientNewer; the
        /// result is returned unchanged, and SetConfig continues only on Success.
        /// WCFClientException, returned when WebServiceVersion throws, matches none of the listed
        /// cases and reaches the generic branch.
        /// </summary>
        private WebServiceVersionCheck WebServiceVersionValidate()
        {
            WebServiceVersionCheck versionCheck = this.WebServiceVersion();

            if (versionCheck == WebServiceVersionCheck.Success)
            {
                Log.Write("Web Service Check successful. Versions match!");
            }
            else if (versionCheck == WebServiceVersionCheck.VersionReminder)
            {
                Log.Write("Warning: Web Service Check version failed. LANDETRO MailEssentials server is newer than SpamTag. Showing message.");
                ManageError(MEC.Outlook.Forms.Properties.Resources.Addin_Title, MEC.Outlook.Forms.Properties.Resources.WebService_NewerServer);
            }
            else if (versionCheck == WebServiceVersionCheck.ClientNewer)
            {
                Log.Write("Warning: Web Service Check version failed. LANDETRO SpamTag client is newer than MailEssentials server. Showing message.");
                ManageError(MEC.Outlook.Forms.Properties.Resources.Addin_Title, MEC.Outlook.Forms.Properties.Resources.WebService_NewerClient);
            }
            else if (versionCheck == WebServiceVersionCheck.Timeout)
            {
                Log.Write("Warning: Web Service Check timed out.");
            }
            else if (versionCheck == WebServiceVersionCheck.Error)
            {
                Log.Write("Warning: Web Service Check communication fault.");
            }
            else if (versionCheck == WebServiceVersionCheck.VersionMismatch)
            {
                Log.Write("Warning: Web Service Check version failed.");
            }
            else
            {
                Log.Write("Warning: Web Service Check failed with generic error.");
            }

            return versionCheck;
        }

        /// <summary>
        /// This builds the URL directly from settings rather than from clientProps, because it runs
        /// before SetClientUrl has filled clientProps. Any exception, including one from the
        /// registry lookup, becomes WCFClientException.
        /// </summary>
        private WebServiceVersionCheck WebServiceVersion()
        {
            try
            {
                Log.Write("AddinModule::WebServiceVersion >>");

                // Report WCF Client configuration.
                string url = string.Empty;

                if (Properties.Settings.Default.UseCustomMElocation)
                {
                    Log.Write("AddinModule::WebServiceVersion >> Using Custom ME Location");
                    url = Properties.Settings.Default.CustomMElocation;
                    url = url.TrimEnd(new char[] { '/' });
                    url = string.Format("{0}{1}", url, "_Services/");
                }
                else
                {
                    Log.Write("AddinModule::WebServiceVersion >> Using Registry ME Location");
                    url = Manager.GetWebServiceUrlFromRegistry();
                }

                WebServiceVersionCheck versionCheck = Manager.WebServiceVersionTask(url, Properties.Settings.Default.IgnoreSSLErrors);
                Log.Write("AddinModule::WebServiceVersion <<");
                return versionCheck;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Web Service version check using: {0}", ex));
                return WebServiceVersionCheck.WCFClientException;
            }
        }

        /// <summary>
        /// Copies the server flags into user settings and saves once at the end. The personal list
        /// flags apply only when their parent action is enabled; for example, IsAddToSpamEnabled
        /// false with IsAddSenderToPBLEnabled true still stores PersonalBlocklist false. The global
        /// domain flags mirror the global list flags, and both sync-once flags follow
        /// IsOverrideOutlookJunkEnabled. A null config throws at the first access, and the calling
        /// method's catch handles it.
        /// </summary>
        private void SaveAddInSettings(OutlookPluginConfigurationSettings config)
        {
            Log.Write("Starting Configuration update...");

            // Set the new config in place
            if (config.IsAddToSpamEnabled)
            {
                Properties.Settings.Default.AddToSpam = true;
                Properties.Settings.Default.PersonalBlocklist = config.IsAddSenderToPBLEnabled;
                Properties.Settings.Default.PersonalBlocklistDomain = config.IsAddDomainToPBLEnabled;
            }
            else
            {
                Properties.Settings.Default.AddToSpam = false;
                Properties.Settings.Default.PersonalBlocklist = false;
                Properties.Settings.Default.PersonalBlocklistDomain = false;
            }

            if (config.IsAddToLegitEnabled)
            {
                Properties.Settings.Default.AddToLegit = true;
                Properties.Settings.Default.PersonalWhitelist = config.IsAddSenderToPWLEnabled;
                Properties.Settings.Default.PersonalWhitelistDomain = config.IsAddDomainToPWLEnabled;
                Properties.Settings.Default.DiscussionList = config.IsAddEmailToDiscussionEnabled;
            }
            else
            {
                Properties.Settings.Default.AddToLegit = false;
                Properties.Settings.Default.PersonalWhitelist = false;
                Properties.Settings.Default.PersonalWhitelistDomain = false;
                Properties.Settings.Default.DiscussionList = false;
            }

            Properties.Settings.Default.MoveToJunk = config.IsMoveToJunkEnabled;
            Properties.Settings.Default.MoveToInbox = config.IsMoveToInboxEnabled;

            // Global Lists
            Properties.Settings.Default.GlobalBlocklist = config.IsAddToGlobalBLEnabled;
            Properties.Settings.Default.GlobalWhitelist = config.IsAddToGlobalWLEnabled;

            if (config.IsAddToGlobalBLEnabled)
            {
                Properties.Settings.Default.GlobalBlocklistDomain = true;
            }
            else
            {
                Properties.Settings.Default.GlobalBlocklistDomain = false;
            }

            if (config.IsAddToGlobalWLEnabled)
            {
                Properties.Settings.Default.GlobalWhitelistDomain = true;
            }
            else
            {
                Properties.Settings.Default.GlobalWhitelistDomain = false;
            }

            // Sync fields
            Properties.Settings.Default.OutlookJunkMESync = config.IsOutlookJunkSettingToME;
            Properties.Settings.Default.OutlookContactsMESync = config.IsOutlookContactsToMEPWL;
            Properties.Settings.Default.OverrideOutlookJunk = config.IsOverrideOutlookJunkEnabled;

            if (config.IsOverrideOutlookJunkEnabled)
            {
                Properties.Settings.Default.OutlookJunkMESyncOnce = true;
                Properties.Settings.Default.OutlookContactsMESyncOnce = true;
            }
            else
            {
                Properties.Settings.Default.OutlookJunkMESyncOnce = false;
                Properties.Settings.Default.OutlookContactsMESyncOnce = false;
            }

            Properties.Settings.Default.UserConsole = config.IsShowConsoleButton;
            Properties.Settings.Default.ContextValue = config.ContextValue;

            // Write now we're happy with the latest config received from server
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Skips launching while the power line is Offline, but proceeds when it is Online or
        /// Unknown. synchTasksLauched takes the value returned by Synch, so if Synch returns false,
        /// a later SetConfig calls InitSynchTasks and tries again; once it returns true, later
        /// calls only log.
        /// </summary>
        private void LaunchSynchTasks()
        {
            try
            {
                // Check if the Computer is running on Battery, if its the case WE WILL NOT START Synch Tasks
                bool isRunningOnBattery = SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;

                if (isRunningOnBattery)
                {
                    Log.Write("Running on Battery. Synchronization Tasks will not be launched!");
                }
                else
                {
                    // Just to ensure the Synch Tasks GET LAUNCHED ONLY ONCE
                    if (this.synchTasksLauched)
                    {
                        Log.Write("Synchronization Tasks already launched!");
                    }
                    else
                    {
                        Log.Write("Launching Synchronization Tasks...");
                        this.InitSynchTasks();
                        this.synchTasksLauched = this.GetManager().Synch(this.synchTasks);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Launch Synch Tasks failed with error: {0}", ex.ToString()));
            }
        }
        #endregion
    }
}
