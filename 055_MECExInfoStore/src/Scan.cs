/*
 * Runs mailbox scanning as a service plugin. Init loads paths and tuning values. Start arms a
 * one-shot timer whose CheckSchedule handler reloads settings; when no scan is running and
 * scanning is enabled and licensed, it starts one at once (continuous mode) or inside the
 * configured day and hour window, then re-arms itself every five minutes. ExecuteSchedule builds a
 * mailbox queue, rotated to resume at the earliest bookmark, and launches workers that dequeue a
 * mailbox, traverse it through Sync and enqueue it again. A threshold timer, an update check or
 * Stop calls StopScan, which releases waits, cancels the shared token and waits for the workers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ML.Svc;
using MEC.Configuration.Base.ExInfoStore;
using MEC.Sid;
using System.Runtime.Remoting;
using Microsoft.Exchange.WebServices.Data;
using Timer = System.Timers.Timer;
using Task = System.Threading.Tasks.Task;

namespace MEC.ExInfoStore
{
    /// <summary>
    /// Inheriting MarshalByRefObject lets the host call this plugin through a proxy across an
    /// AppDomain or remoting boundary instead of copying it.
    /// </summary>
    public class Scan : MarshalByRefObject, IServicePlugin
    {
        private const string PLUGIN_NAME = "ExInfoStore.Scan";
        /// <summary>
        /// Assigned by Init and available to derived classes; nothing else in this class reads it.
        /// </summary>
        protected IServiceHost host;

        /// <summary>
        /// Both directories stay empty strings until Init fills them from the SuitePath setting.
        /// </summary>
        private string cookieDir = String.Empty;
        private string productDir = String.Empty;
        private Settings settings;
        /// <summary>
        /// Work queue shared by every worker task of the current scan. GetMailboxes replaces it
        /// with a new queue for each scan, and Stop sets it to null.
        /// </summary>
        private ConcurrentQueue<MailboxScanStatus> mailboxesScanStatus;
        private ItemSourceContext itemSourceContext;

        /// <summary>
        /// A new source is made for each scan by InitCancellationToken, and StopScan cancels it.
        /// Workers copy both values when they start, so a later scan replacing these fields does
        /// not affect workers already running.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private CancellationToken token;

        /// <summary>
        /// Polling timer for the schedule check. It runs one shot at a time and is restarted from
        /// CheckSchedule's finally block.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Per-scan limit timer whose Elapsed handler is StopScan; it is rebuilt by each
        /// ExecuteSchedule.
        /// </summary>
        private Timer scanThresholdTimer;
        /// <summary>
        /// Poll period used after the first check: 300000 ms is five minutes.
        /// </summary>
        private int settingsInterval = 300000;

        /// <summary>
        /// Mailboxes currently being traversed, with the name used as both key and value. Every
        /// change republishes the full list through the remoting helper.
        /// </summary>
        private ConcurrentDictionary<string, string> processScanItems;
        private List<Task> tasks;
        /// <summary>
        /// Sync objects still in flight, keyed by a random GUID string, so StopScan can signal each
        /// one's own MRE.
        /// </summary>
        private ConcurrentDictionary<string, Sync> syncCollection;

        /// <summary>
        /// Created lazily by the MRE property. ExecuteSchedule resets it and StopScan sets it,
        /// which releases workers paused in CheckForMailboxSetInterval.
        /// </summary>
        private ManualResetEvent mre;

        /// <summary>
        /// Number of mailboxes dequeued since the last mailbox-set pause. It is changed only
        /// through Interlocked calls.
        /// </summary>
        private int mailboxSetCounter;

        /// <summary>
        /// Both lock objects are static, so every Scan instance in the AppDomain shares them.
        /// </summary>
        private static object STOP_LOCK = new object();
        private static object STATUS_LOCK = new object();

        /// <summary>
        /// Written under STATUS_LOCK by UpdateScanStatus. CheckSchedule, StopScan and LaunchTasks
        /// use it to decide whether a scan is running.
        /// </summary>
        private PROCESS_SCAN_STATUS scanStatus;

        /// <summary>
        /// Returning null gives this remoted object an unlimited lease, so it is not disconnected
        /// when a default lease would expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string GetPluginName()
        {
            return PLUGIN_NAME;
        }

        /// <summary>
        /// Virtual, so a derived class can supply values from somewhere other than appSettings.
        /// Only SuitePath is read through it; PerformScanConfiguration reads ConfigurationManager
        /// directly.
        /// </summary>
        protected virtual string GetConfiguration(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Initialize Service
        /// </summary>
        /// <param name="host">The service host</param>
        /// <returns>Returns true, if initialization succeeded, otherwise false.</returns>
        public bool Init(IServiceHost host)
        {
            Log.Info(String.Format("Scan::Init >>> Host: {0}", host == null ? "no host" : host.ToString()));

            this.host = host;
            // If the SuitePath key is absent this is null, and Path.Combine below throws
            // ArgumentNullException out of Init instead of returning false.
            productDir = GetConfiguration("SuitePath");
            Log.Info(string.Format("Product Directory: [{0}]", productDir));

            cookieDir = Path.Combine(productDir, "Data", "Cookies");
            // Creating a directory that already exists does nothing. Bookmarks used to resume
            // scans are loaded from this folder in GetMailboxes.
            Directory.CreateDirectory(cookieDir);
            Log.Info(string.Format("Cookie Directory: [{0}]", cookieDir));

            // Configuration must be set here, before Start, because workers and timers read it on
            // every scan.
            PerformScanConfiguration();

            Log.Info("Scan::Init finished <<<");

            return true;
        }

        #region Scan Configuration
        /// <summary>
        /// This will housekeep our scan configuration for the period between mailboxes 
        /// </summary>
        private void PerformScanConfiguration()
        {
            try
            {
                // A fresh object each call; every block below sets exactly one of its properties.
                Configuration = new ScanConfiguration();

                //Get the config file and setup the remoting from this 
                String configPath = System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                // Applies the remoting settings found in this AppDomain's own configuration file,
                // with ensureSecurity set to false.
                RemotingConfiguration.Configure(configPath, false);

                //EWS Item Interval Scan Lag - lower bound of 0 seconds 
                int value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanItemInterval"]);
                // Only strictly positive values are accepted; 0 or a negative number falls back to
                // the default.
                if (value > 0)
                {
                    Configuration.ItemInterval = value;
                    value = 0;
                }
                else
                {
                    // For example, an absent key gives 0, so the item lag becomes 2 seconds.
                    Configuration.ItemInterval = 2; //default to 2 seconds
                }

                Log.Info(string.Format("The Scan Item Lag interval is set to: {0}",Configuration.ItemInterval));

                //EWS Mailbox Interval Scan Lag - lower bound of 0 seconds 
                value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanMailboxInterval"]);
                if (value > 0)
                {
                    Configuration.MailboxInterval = value;
                    value = 0;
                }
                else
                {
                    // Mailbox lag is in seconds, like the item lag.
                    Configuration.MailboxInterval = 10; //default to 10 seconds
                }

                Log.Info(string.Format("The Scan Mailbox Lag interval is set to: {0}", Configuration.MailboxInterval));

                //EWS Mailbox Set Interval Scan Lag - lower bound of 0 seconds 
                value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanMailboxSetInterval"]);
                if (value > 0)
                {
                    Configuration.MailboxSetInterval = value;
                    value = 0;
                }
                else
                {
                    // Used by CheckForMailboxSetInterval as seconds: 60 becomes a pause of up to
                    // 60000 ms.
                    Configuration.MailboxSetInterval = 60; //default to 60 seconds
                }

                Log.Info(string.Format("The Mailbox Set Lag interval is set to: {0}", Configuration.MailboxSetInterval));

                //EWS Mailbox Set Count
                value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanMailboxSetCount"]);
                if (value > 0)
                {
                    Configuration.MailboxSetCount = value;
                    value = 0;
                }
                else
                {
                    // After this many dequeued mailboxes, workers pause for MailboxSetInterval
                    // seconds.
                    Configuration.MailboxSetCount = 20; //default to 20 mailboxes
                }

                Log.Info(string.Format("The Mailbox Set Count is set to: {0}", Configuration.MailboxSetCount));


                //EWS Server Response Interval
                value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanServerResponseInterval"]);
                if (value > 0)
                {
                    Configuration.ServerResponseInterval = value;
                    value = 0;
                }
                else
                {
                    Configuration.ServerResponseInterval = 900; //default to 15 minutes
                }

                Log.Info(string.Format("The Server Response Lag interval is set to: {0}", Configuration.ServerResponseInterval));

                //EWS Continuous Scan Interval
                value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanContinuousInterval"]);
                if (value > 0)
                {
                    Configuration.ContinuousScanInterval = value;
                    value = 0;
                }
                else
                {
                    // Hours: InitScanTimer multiplies this by 60*60*1000, so 8 gives a threshold
                    // of 28,800,000 ms.
                    Configuration.ContinuousScanInterval = 8; //default to 8 hrs
                }

                Log.Info(string.Format("The Continuous Scan Interval set to: {0} hours", Configuration.ContinuousScanInterval));

                //EWS Scan Item Count
                value = Convert.ToInt32(ConfigurationManager.AppSettings["EWSInfoStoreScanItemChangeCount"]);
                if (value > 0)
                {
                    Configuration.ItemChangeCount = value;
                    value = 0;
                }
                else
                {
                    // Default of 5 when the key is missing, zero or negative; Sync receives it
                    // through Configuration.
                    Configuration.ItemChangeCount = 5; 
                }

                Log.Info(string.Format("The Scan Item Change Count is set to: {0}", Configuration.ItemChangeCount));
 
            }
            catch (Exception e)
            {
                // The full exception, including stack trace, is logged before defaults are
                // applied.
                Log.Error(String.Format("Perform Scan Configuration >> Failure encountered: {0}",e));

                try
                {
                    Log.Info("Perform Scan Configuration >> Reverting to defaults");

                    // These are the same defaults as the per-key fallbacks above. If Configuration
                    // itself was never created, these assignments throw and the empty catch
                    // swallows the exception.
                    Configuration.ItemInterval = 2;
                    Configuration.MailboxInterval = 10;
                    Configuration.MailboxSetInterval = 60;
                    Configuration.MailboxSetCount = 20;
                    Configuration.ServerResponseInterval = 900;
                    Configuration.ContinuousScanInterval = 8;
                    Configuration.ItemChangeCount = 5;
                }
                catch { }

            }
        }
        #endregion

        #region Start\Stop Scan Functions

        /// <summary>
        /// Start only arms the polling timer; the first schedule check happens about 10 seconds
        /// later on a timer thread.
        /// </summary>
        public bool Start()
        {
            try
            {
                Log.Info("Scan::Start");

                timer = new Timer();
                timer.Interval = 10000; //10 seconds
                timer.Elapsed += new ElapsedEventHandler(CheckSchedule);
                // AutoReset false gives one Elapsed per Start, so CheckSchedule runs never
                // overlap; the handler re-arms the timer itself.
                timer.AutoReset = false;
                timer.Start();

                return true;
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Fatal error during plugin Start: {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Checks the schedule to see if the module will start executing search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckSchedule(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Leaves the timer disabled, so the finally block always re-arms it with
                // settingsInterval rather than the initial 10 seconds.
                timer.Stop();
                Log.Info("Check Schedule <<<");

                // Settings is created on the first tick and refreshed from its source on every
                // tick.
                if (settings == null)
                    settings = new Settings();

                settings.RetrieveSettings();

                Log.Info("CheckSchedule >> Schedule Timer Lapsed");

                //Check settings file version - If updates needed then stop all scanning
                if (InfoStoreScanSettings.IsUpdateAvailable())
                {
                    Log.Info("CheckSchedule >> Update is available. Scanning must be stopped!");

                    StopScan(null, null);
                }


                //If we are already scanning we don't need to ckecSchedule we just need to wait until scanning stops
                if (CurrentScanStatus == PROCESS_SCAN_STATUS.Scanning)
                {
                    Log.Info("CheckSchedule >> Currently Scanning!");
                }
                else
                {
                    Log.Info("CheckSchedule >> Currently NOT scanning. Performing check of schedule");

                    // Scanning needs both the enabled setting and an anti-malware licence;
                    // otherwise this tick does nothing.
                    if (InfoStoreScanSettings.Read.IsEnabled && Utilities.IsAntiMalwareLicensed())
                    {
                        if (InfoStoreScanSettings.Read.IsScheduledScan)
                        {
                            //check day selection
                            DateTime dateTime = DateTime.Now;
                            // IsEveryday matches any day regardless of the individual day flags.
                            if ((dateTime.DayOfWeek == DayOfWeek.Monday && InfoStoreScanSettings.Read.IsMonday) ||
                                (dateTime.DayOfWeek == DayOfWeek.Tuesday && InfoStoreScanSettings.Read.IsTuesday) ||
                                (dateTime.DayOfWeek == DayOfWeek.Wednesday && InfoStoreScanSettings.Read.IsWednesday) ||
                                (dateTime.DayOfWeek == DayOfWeek.Thursday && InfoStoreScanSettings.Read.IsThursday) ||
                                (dateTime.DayOfWeek == DayOfWeek.Friday && InfoStoreScanSettings.Read.IsFriday) ||
                                (dateTime.DayOfWeek == DayOfWeek.Saturday && InfoStoreScanSettings.Read.IsSaturday) ||
                                (dateTime.DayOfWeek == DayOfWeek.Sunday && InfoStoreScanSettings.Read.IsSunday) ||
                                 InfoStoreScanSettings.Read.IsEveryday)
                            {
                                //Define the schedule window 
                                DateTime start = dateTime.Date.AddHours(InfoStoreScanSettings.Read.ScheduledHour);
                                Log.Info(string.Format("CheckSchedule >> Schedule Time Start: {0}", start.ToString()));

                                DateTime end = start.AddHours(InfoStoreScanSettings.Read.ScanThresholdHours);
                                Log.Info(string.Format("CheckSchedule >> Schedule Time End: {0}", end.ToString()));

                                //Determine if the scheduled time has been reached
                                if (dateTime >= start && dateTime <= end)
                                {
                                    Log.Info("CheckSchedule >> Schedule must be executed");

                                    // Example: now 23:20 and end 02:00 gives 2.67 hours. The cast
                                    // truncates this to 2 and the +1 makes 3. The rounding up
                                    // means the threshold timer fires at or after the window end,
                                    // by up to an hour.
                                    InfoStoreScanSettings.Read.RemainingScanThresholdHours = ((int)(end - dateTime).TotalHours) + 1;

                                    Log.Info(string.Format("CheckSchedule >> Remaining Scanning hours: {0}", InfoStoreScanSettings.Read.RemainingScanThresholdHours));

                                    //execute the schedule
                                    ExecuteSchedule();
                                }
                                else
                                {
                                    Log.Info("CheckSchedule >> Schedule will not be executed");
                                }
                            }
                        }
                        else
                        {
                            // In continuous mode a new scan starts on any tick that finds no scan
                            // running.
                            Log.Info("CheckSchedule >> Continuous Scan will be executed");

                            //Execute the continuous Scan
                            ExecuteSchedule();
                        }
                    }
                }

                Log.Info("Check Schedule >>>");
            }
            catch (OperationCanceledException)
            {
                Log.Warn("Checking schedule >> Cancel Operation detected!");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("CheckSchedule >> Failure encountered: {0}",ex));
            }
            finally
            {
                // Runs even after an exception, so polling never stops; every check after the
                // first waits settingsInterval.
                if (!timer.Enabled)
                {
                    timer.Interval = settingsInterval;
                    timer.Start();
                }
            }
            
        }
        
        /// <summary>
        /// This method will execute the schedule
        /// </summary>
        private void ExecuteSchedule()
        {
            // The order matters. MRE is reset so the mailbox-set pause really waits. The threshold
            // timer starts before mailbox loading, so loading time counts against the limit. A
            // fresh token must exist before LaunchTasks hands this.token to StartNew and the
            // workers copy it.
            Log.Info("CheckSchedule >> Schedule must be executed");

            //initialize the MRE for our scan tasks
            MRE.Reset();
            
            //initial the ItemSourceContext
            InitItemSourceContext();

            //Initialize and Start the Scan Timers
            InitScanTimer();

            //Get Mailboxes from the EWS services
            GetMailboxes();
            
            //Initialize the Cancellation token so that we can cancel tasks when the hours have reached the threshold
            InitCancellationToken();

            //Launch all tasks to perform scan
            LaunchTasks();
        }

        private void InitItemSourceContext()
        {
            // The context is built once and reused by later scans until Stop clears it, so a
            // ScanMode change takes effect only after a Stop.
            if (this.ItemSourceContext == null)
            {
                ItemSourceController controller = new ItemSourceController();
                controller.Init();

                // AttachmentsOnly mode selects the attachments context; every other mode uses the
                // MIME item context.
                if (InfoStoreScanSettings.Read.ScanMode == SCAN_MODE.AttachmentsOnly)
                {
                    this.ItemSourceContext = controller.ISCtxAttachments;
                }
                else
                {
                    this.ItemSourceContext = controller.ISCtxMimeItem;
                }
            }
        }

        /// <summary>
        /// Initialize the Scan Timers
        /// </summary>
        private void InitScanTimer()
        {
            try
            {
                if (InfoStoreScanSettings.Read.IsEnabled)
                {
                    //Get the scheduled scan check before executing the timer
                    //We want to use the RemainingScanThresHoldHours since this is variant based on the ScheduledHour timer
                    if (InfoStoreScanSettings.Read.IsScheduledScan)
                    {
                        // Example: 3 remaining hours gives 3*60*60*1000 = 10,800,000 ms.
                        scanThresholdTimer = new Timer(InfoStoreScanSettings.Read.RemainingScanThresholdHours * 60 * 60 * 1000);
                    }
                    else
                    {
                        scanThresholdTimer = new Timer(Configuration.ContinuousScanInterval * 60 * 60 * 1000);
                    }
                }

                scanThresholdTimer.Elapsed += new ElapsedEventHandler(StopScan);
                // AutoReset true makes the timer keep firing, but the first StopScan call stops
                // and disposes it through UninitScanTimer.
                scanThresholdTimer.AutoReset = true;
                scanThresholdTimer.Start();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Initilaize Scan Timer failure: {0}",e));
            }
        }

        private void UninitScanTimer()
        {
            try
            {
                // The field still refers to the disposed timer afterwards; the next InitScanTimer
                // replaces it.
                if (scanThresholdTimer != null)
                {
                    scanThresholdTimer.Stop();
                    scanThresholdTimer.Close();
                    scanThresholdTimer.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Uninitilaize Scan Timer failure: {0}",e));
            }
        }

        /// <summary>
        /// Initialize the Cancellation token
        /// </summary>
        private void InitCancellationToken()
        {
            // A cancelled token source cannot be reset, so each scan gets a new one.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }

        private void GetMailboxes()
        {
            // Builds the scan order: all mailboxes minus exclusions and filtered accounts, plus an
            // optional public-folder entry, rotated so the scan resumes at the earliest bookmarked
            // mailbox.
            Log.Info("Scan >> Loading Mailboxes...");

            List<string> mailboxes = null;

            //Remove any excluded Mailboxes
            if (InfoStoreScanSettings.Read.ExcludedMailboxes != null && InfoStoreScanSettings.Read.ExcludedMailboxes.Count > 0)
            {
                Log.Info("Scan >> Excluding Mailboxes...");

                // The -1 and null arguments are passed as they stand; the exclusion path and the
                // plain path make the same call.
                mailboxes = GetSId.GetAllNonTrustedMailboxes(-1, null);

                foreach (string mailbox in InfoStoreScanSettings.Read.ExcludedMailboxes)
                {
                    // Removes every case-insensitive match; the exclusion is logged only when at
                    // least one entry was removed.
                    int i = mailboxes.RemoveAll(o => o.Equals(mailbox, StringComparison.OrdinalIgnoreCase));

                    if (i > 0)
                        Log.Info(String.Format("Scan >> Excluding Mailbox: {0}", mailbox));
                }
            }
            else
            {
                mailboxes = GetSId.GetAllNonTrustedMailboxes(-1, null);
            }

            //Do Service Account Filtering
            mailboxes = Utilities.FilterUserList(mailboxes);
            
            //Add the PublicFolders to the Mailbox List
            if (InfoStoreScanSettings.Read.IsScanPublicFolders)
            {
                // A pseudo-entry; it is recognised later by an exact, case-sensitive comparison
                // and turned into a PublicFolder scan location.
                mailboxes.Add("PublicFolders");
            }

            Log.Info("Scan >> Loading Bookmarks...");

            //Determine if any bookmarks exist for continued scan
            List<string> bookMarks = Utilities.LoadBookMarks(this.CookieDir);

            //initialize the queue so that we can ensure that sequence is maintained
            int pos = -1;
            
            //Check if we have any remaining positions to scan in the event that the mailbox scan was stopped
            foreach (string bookMark in bookMarks)
            {
                int currentPos = -1;

                // Bookmarks match case-insensitively, whereas the "PublicFolders" test below is
                // case-sensitive.
                currentPos = mailboxes.FindIndex(x => x.Equals(bookMark, StringComparison.InvariantCultureIgnoreCase));

                if (pos == -1)
                    pos = currentPos;

                if (currentPos > -1 && currentPos < pos)
                    pos = currentPos;
            }

            // Each scan starts with a new queue, replacing whatever an earlier scan left behind.
            MailboxesScanStatus = new ConcurrentQueue<MailboxScanStatus>();

            //If we have a current position - then order the list or add it to the existing in queue
            if (pos > -1)
            {
                Log.Info("Scan >> Ordering of list required. Ordering...");

                SCAN_LOCATION scanLocation = SCAN_LOCATION.Mailbox;

                for (int counter = pos; counter < mailboxes.Count; counter++)
                {
                    scanLocation = SCAN_LOCATION.Mailbox;

                    if (mailboxes[counter].Equals("PublicFolders"))
                    {
                        scanLocation = SCAN_LOCATION.PublicFolder;
                    }

                    MailboxesScanStatus.Enqueue(new MailboxScanStatus(mailboxes[counter], scanLocation, SCAN_STATUS.Idle));
                }

                for (int counter = 0; counter < pos; counter++)
                {
                    scanLocation = SCAN_LOCATION.Mailbox;

                    if (mailboxes[counter].Equals("PublicFolders"))
                    {
                        scanLocation = SCAN_LOCATION.PublicFolder;
                    }

                    MailboxesScanStatus.Enqueue(new MailboxScanStatus(mailboxes[counter], scanLocation, SCAN_STATUS.Idle));
                }
            }
            else
            {
                // Without any matching bookmark the mailboxes are queued in list order.
                SCAN_LOCATION scanLocation = SCAN_LOCATION.Mailbox;

                foreach (string mailBox in mailboxes)
                {
                    scanLocation = SCAN_LOCATION.Mailbox;

                    if (mailBox.Equals("PublicFolders"))
                    {
                        scanLocation = SCAN_LOCATION.PublicFolder;
                    }

                    MailboxesScanStatus.Enqueue(new MailboxScanStatus(mailBox, scanLocation, SCAN_STATUS.Idle));
                }
            }

            Log.Info("Scan >> Loading Mailboxes completed!");
        }
        #endregion

        #region Multithreading

        private void LaunchTasks()
        {
            // The status is set to Scanning before any worker starts, so the next CheckSchedule
            // tick will not launch a second scan.
            UpdateScanStatus(PROCESS_SCAN_STATUS.Scanning);
            UpdateRemotingScanStatus(PROCESS_SCAN_STATUS.Scanning);

            // New collections for each scan; StopScan and the workers read these through the
            // properties.
            ProcessScanItems = new ConcurrentDictionary<string, string>();
            Tasks = new List<Task>();
            SyncCollection = new ConcurrentDictionary<string, Sync>();

            Log.Info(String.Format("Scan >> Scan Concurrent Mailboxes: {0}", InfoStoreScanSettings.Read.ConcurrentMailboxScan));
            
            //launch the tasks
            //Create as many tasks as concurrent threads
            for (int i = 0; i <= InfoStoreScanSettings.Read.ConcurrentMailboxScan - 1; i++)
            {
                Log.Info(String.Format("Scan >> Launching worker thread: {0}", i));

                // LongRunning asks the scheduler for a dedicated thread. Passing the token means a
                // task cancelled before it starts never runs. Called from a timer thread,
                // TaskScheduler.Current is the default scheduler.
                Task t = Task.Factory.StartNew(() => { PerformScan(); }, token, TaskCreationOptions.LongRunning, TaskScheduler.Current);

                Tasks.Add(t);
            }
        }

        private void PerformScan()
        {
            // One worker's loop: it takes a mailbox, traverses it with a new Sync, and puts it
            // back at the tail of the queue, repeating until its scan's token is cancelled.
            MailboxScanStatus mailboxScanStatus = null;
            SyncUtilities syncUtilities = new SyncUtilities();
            bool isDQ = false;
            string syncGuid = null;
            // Local copies tie this worker to the scan that launched it, even if a later scan
            // replaces the fields.
            CancellationTokenSource tokenSource = this.tokenSource;
            CancellationToken token = this.token;
            
            string webServiceURL = String.Empty;

            // With autodiscover on, an empty URL is passed to GetExchangeService.
            if (!InfoStoreScanSettings.Read.IsAutoDiscover)
                webServiceURL = InfoStoreScanSettings.Read.ExchangeWebServiceURL;

            while (!tokenSource.IsCancellationRequested)
            {
                try
                {
                    isDQ = false;
                    syncGuid = null;

                    token.ThrowIfCancellationRequested();

                    //This will pause scanning if we hit our threshold
                    CheckForMailboxSetInterval();

                    if (MailboxesScanStatus != null && !token.IsCancellationRequested)
                    {
                        //get mailbox
                        isDQ = MailboxesScanStatus.TryDequeue(out mailboxScanStatus);
                    }

                    if (isDQ)
                    {
                        mailboxScanStatus.ScanStatus = SCAN_STATUS.Scanning;

                        AddProcessScanItem(mailboxScanStatus.Mailbox);

                        //increment the Mailbox Set Scan count
                        IncMailboxSetCounter();

                        Log.Info(String.Format("Scan >> Entering Scan for mailbox: {0}", mailboxScanStatus.Mailbox));

                        token.ThrowIfCancellationRequested();

                        ExchangeService es = null;

                        //Traverse the Mailbox
                        Sync sync = null;

                        // A new Sync per mailbox. The SyncUtilities instance is shared by every
                        // mailbox this worker handles.
                        sync = new Sync(this.ProductDir,
                                        this.CookieDir,
                                        InfoStoreScanSettings.Read.ScanMode,
                                        this.ItemSourceContext,
                                        Configuration,
                                        syncUtilities,
                                        mailboxScanStatus.ScanLocation);

                        syncGuid = System.Guid.NewGuid().ToString();
                        // Registered so StopScan can set this Sync's MRE while it is traversing.
                        SyncCollection.TryAdd(syncGuid, sync);

                        Autodiscovery autodiscovery = new Autodiscovery();

                        if (mailboxScanStatus.ScanLocation == SCAN_LOCATION.Mailbox)
                        {
                            // Mailbox scans bind the service to the mailbox address; public-folder
                            // scans bind it to ServiceUtils.ServiceUser.User.
                            es = autodiscovery.GetExchangeService(mailboxScanStatus.Mailbox, webServiceURL, true);

                            sync.TraverseMailBox(es, token);
                        }
                        else
                        {
                            es = autodiscovery.GetExchangeService(ServiceUtils.ServiceUser.User, webServiceURL, true);

                            sync.TraversePublicFolder(es, token);
                        }

                        // If cancellation interrupts traversal, the entries added above stay in
                        // SyncCollection and ProcessScanItems; StopScan later clears
                        // ProcessScanItems.
                        token.ThrowIfCancellationRequested();

                        //Remove the Sync instance once we are done
                        SyncCollection.TryRemove(syncGuid, out sync);

                        RemoveProcessScanItem(mailboxScanStatus.Mailbox);

                        token.ThrowIfCancellationRequested();

                        try
                        {
                            // Putting the mailbox back at the tail makes the scan cycle
                            // round-robin through all mailboxes until it is stopped.
                            if (MailboxesScanStatus != null && !token.IsCancellationRequested)
                            {
                                MailboxesScanStatus.Enqueue(new MailboxScanStatus(mailboxScanStatus.Mailbox, mailboxScanStatus.ScanLocation, SCAN_STATUS.Idle));
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(string.Format("Scan >> Mailbox: {0} was not added back to queue with error: {1}", mailboxScanStatus.Mailbox, e));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Warn("Scan >> Cancel Operation detected!");
                }
                catch (Exception e)
                {
                    Log.InfoFailure(String.Format("Scan >> General Failure during Scanning of mailbox: {0}", mailboxScanStatus.Mailbox));
                    Log.Error(string.Format("Scan >> General Failure during Scanning: {0}", e));

                    // Undoes the in-flight registration and re-queues the mailbox, so a mailbox
                    // that fails is tried again later rather than dropped.
                    if (isDQ && mailboxScanStatus != null)
                    {
                        Sync failedSync;
                        if (syncGuid != null && SyncCollection != null)
                            SyncCollection.TryRemove(syncGuid, out failedSync);

                        RemoveProcessScanItem(mailboxScanStatus.Mailbox);

                        // A local copy, because Stop can set the property to null while this runs.
                        ConcurrentQueue<MailboxScanStatus> queue = MailboxesScanStatus;
                        if (queue != null && !token.IsCancellationRequested)
                            queue.Enqueue(new MailboxScanStatus(mailboxScanStatus.Mailbox, mailboxScanStatus.ScanLocation, SCAN_STATUS.Idle));
                    }
                }
            }            
        }

        /// <summary>
        /// This will stop the scan, this occurs if we hit our threshold.
        /// If we have launched tasks, then we will wait up to 30 seconds for each of them to complete
        /// </summary>
        private void StopScan(object sender, ElapsedEventArgs e)
        {
            // Can be called by the threshold timer, by CheckSchedule on an update, or by Stop;
            // STOP_LOCK keeps these calls from overlapping.
            try
            {
                lock (STOP_LOCK)
                {
                    Log.Info("Stopping Scan <<< ");

                    // Once the status is Stopped, later calls only log.
                    if (CurrentScanStatus != PROCESS_SCAN_STATUS.Stopped)
                    {
                        UninitScanTimer();

                        //signal to tasks that we are at threshold
                        if (MRE != null)
                            MRE.Set();

                        if (SyncCollection != null && SyncCollection.Count > 0)
                        {
                            foreach (KeyValuePair<string, Sync> kvp in SyncCollection)
                            {
                                // Each in-flight Sync has its own event, which is signalled as
                                // well.
                                kvp.Value.MRE.Set();
                            }
                        }

                        //Send a cancel token to abort any request being serviced
                        if (tokenSource != null)
                            tokenSource.Cancel(true);

                        //wait till tasks complete
                        if (Tasks != null)
                        {
                            foreach (Task t in Tasks)
                            {
                                try
                                {
                                    // Waits up to 30 seconds per task, so four workers can hold
                                    // this up to two minutes. Any exception from Wait is ignored.
                                    t.Wait(30000);
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (ProcessScanItems != null)
                        {
                            ProcessScanItems.Clear();
                        }

                        // Stopped allows a later CheckSchedule tick to start a new scan.
                        UpdateScanStatus(PROCESS_SCAN_STATUS.Stopped);
                        UpdateRemotingScanStatus(PROCESS_SCAN_STATUS.Stopped);
                    }

                    Log.Info("Scan Stopped! >>> ");
                }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Stop Scan >> General Failure whilst stopping scanning: {0}",ex));
            }
        }

        public void Stop()
        {
            try
            {
                // The polling timer is stopped first, so no new scan can start during shutdown;
                // Start creates a fresh timer.
                if (timer != null)
                    timer.Stop();

                StopScan(null, null);

                if (MailboxesScanStatus != null)
                    MailboxesScanStatus = null;

                // Releasing the context forces InitItemSourceContext to build a new one, with the
                // current ScanMode, on the next scan.
                if (this.ItemSourceContext != null)
                {
                    this.ItemSourceContext.UninitItemSourceContext();
                    this.ItemSourceContext = null;
                }
            }
            catch { }

            Log.Info("Scan::Stop");
        }

        #endregion

        #region Utilities

        private void IncMailboxSetCounter()
        {
            // Several workers increment the counter concurrently, hence Interlocked.
            Interlocked.Increment(ref mailboxSetCounter);
        }

        private void CheckForMailboxSetInterval()
        {
            // Example: with MailboxSetCount 20, the pause starts once 20 or more mailboxes have
            // been dequeued since the last reset.
            if (Configuration.MailboxSetCount <= mailboxSetCounter)
            {
                Log.Info("Entering sleep interval for mailbox set scan <<<");
                // Once StopScan has set MRE, this wait returns at once until ExecuteSchedule
                // resets the event for the next scan.
                MRE.WaitOne(Configuration.MailboxSetInterval * 1000);
                Log.Info("Exiting sleep interval for mailbox set scan >>>");

                // Each paused worker resets the counter after its wait, and the next set starts
                // counting from 0.
                Interlocked.Exchange(ref mailboxSetCounter, 0);
            }
        }

        /// <summary>
        /// Static, so it uses no scan state. It connects to the first mailbox returned and tries a
        /// traversal, mapping each outcome to a status value.
        /// </summary>
        internal static EWS_TEST_STATUS PerformTest(bool isAutoDiscover, string exchangeWebServiceURL)
        {
            try
            {
                Log.Info("Test Scan was triggered");

                // Autodiscover passes an empty URL, the same convention PerformScan uses.
                if (isAutoDiscover)
                    exchangeWebServiceURL = String.Empty;

                // Only the first entry returned for the argument 1 is tested; an empty result is
                // reported as NoMailboxes.
                List<string> mailboxes = GetSId.GetAllNonTrustedMailboxes(1, null);

                if (mailboxes.Count == 0)
                    return EWS_TEST_STATUS.NoMailboxes;

                Autodiscovery autodiscovery = new Autodiscovery();
                ExchangeService es = autodiscovery.GetExchangeServiceTest(mailboxes[0], exchangeWebServiceURL, true);

                if (es == null)
                    return EWS_TEST_STATUS.ConnectionFailed;

                return Sync.TestTraverseMailBox(es);
            }
            catch (Exception e)
            {
                // The failure is logged at Info level and reported to the caller as Failed.
                Log.Info(string.Format("Test Scan >> Test Scan failed with error: {0}", e));
                return EWS_TEST_STATUS.Failed;
            }
        }

        internal String ProductDir
        {
            get { return productDir; }
        }

        internal String CookieDir
        {
            get { return cookieDir; }
        }

        /// <summary>
        /// Null until the first CheckSchedule tick creates the settings, so the scan methods depend
        /// on that tick having run.
        /// </summary>
        internal Settings InfoStoreScanSettings
        {
            get { return settings; }
        }

        internal ItemSourceContext ItemSourceContext
        {
            get
            {
                return itemSourceContext;
            }
            set
            {
                itemSourceContext = value;
            }
        }

        internal ConcurrentQueue<MailboxScanStatus> MailboxesScanStatus
        {
            get
            {
                return mailboxesScanStatus;
            }
            set
            {
                mailboxesScanStatus = value;
            }
        }

        internal PROCESS_SCAN_STATUS CurrentScanStatus
        {
            get
            {
                return scanStatus;
            }
        }

        private ConcurrentDictionary<string, string> ProcessScanItems
        {
            get
            {
                return processScanItems;
            }
            set
            {
                processScanItems = value;
            }
        }

        private List<Task> Tasks
        {
            get
            {
                return tasks;
            }
            set
            {
                tasks = value;
            }
        }

        /// <summary>
        /// Null until Init runs PerformScanConfiguration.
        /// </summary>
        internal ScanConfiguration Configuration
        {
            get;
            set;
        }

        internal ManualResetEvent MRE
        {
            get
            {
                // Created unsignalled on first read, so WaitOne blocks until it is set.
                if (mre == null)
                {
                    mre = new ManualResetEvent(false);
                }

                return mre;
            }

            set
            {
                mre = value;
            }
        }

        internal ConcurrentDictionary<string, Sync> SyncCollection
        {
            get
            {
                return syncCollection;
            }
            set
            {
                syncCollection = value;
            }
        }

        /// <summary>
        /// Remoting failures are only logged, so they never interrupt a scan or a stop.
        /// </summary>
        private void UpdateRemotingScanStatus(PROCESS_SCAN_STATUS status)
        {
            try
            {
                Utilities.RemotingHelper().EWSScanStatus = status;
            }
            catch (Exception e)
            {
                Log.Info(string.Format("Update Remoting Scan Status failed with error: {0}", e));
            }
        }

        private void UpdateScanStatus(PROCESS_SCAN_STATUS status)
        {
            try
            {
                // All writes of scanStatus go through this lock.
                lock (STATUS_LOCK)
                {
                    scanStatus = status;
                }
            }
            catch (Exception e)
            {
                Log.Info(string.Format("Update Scan Status failed with error: {0}", e));
            }
        }

        private void AddProcessScanItem(string item)
        {
            try
            {
                // TryAdd ignores a name that is already present. The whole current list is then
                // republished, not just the change.
                ProcessScanItems.TryAdd(item, item);

                Utilities.RemotingHelper().EWSScanningMailboxes = ProcessScanItems.Values.ToList();
            }
            catch (Exception e)
            {
                Log.Info(string.Format("Add Process Scan Item failed with error: {0}", e));
            }
        }

        private void RemoveProcessScanItem(string item)
        {
            try
            {
                // The removed value is written back into the parameter, which is not used
                // afterwards.
                ProcessScanItems.TryRemove(item, out item);
                Utilities.RemotingHelper().EWSScanningMailboxes = ProcessScanItems.Values.ToList();
            }
            catch (Exception e)
            {
                Log.Info(string.Format("Remove Process Scan Item failed with error: {0}", e));
            }
        }
        #endregion
    }

    /// <summary>
    /// A public entry point for the connection test, forwarding to Scan's internal static
    /// PerformTest.
    /// </summary>
    public class TestPollMailbox
    {
        public static EWS_TEST_STATUS PerformTest(bool isAutoDiscover, string exchangeWebServiceURL)
        {
            return Scan.PerformTest(isAutoDiscover, exchangeWebServiceURL);
        }
    }
}
