/*
 * Polls two failed-mail folders under a suite path and emails the administrator when new text
 * files appear in them. Init reads the suite path and the host's settings, Start launches a thread
 * running CheckUpTimer, and Stop signals that thread through a ManualResetEvent and waits for it.
 * Each polling pass refreshes the administrator address only when the configuration change number
 * moves, counts new files per folder with FailedMailsList, and sends one notification per folder
 * that had any. Counts and last-check times live in fields shared by these steps, so the listing
 * must run before the notifications that read the counts.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using ML.Svc;
using MEC.ConfigurationServices;
using MEC.ConfigurationServices.Base;
using MEC.NotificationServices;

namespace MEC.FailedMailsNotify
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets the plugin host reach this object across remoting
	/// boundaries by reference instead of receiving a serialized copy.
	/// </summary>
	public class FailedMailsNotifier: MarshalByRefObject, IServicePlugin
	{
        private static string CATEGORY = "FailedMailsNotifier";
        private static string PLUGINNAME = "FailedMailsNotifier";
        private string settingsDir;
        private IServiceHost host;
        private string AVFailedMailsFolder;
        private string ASFailedMailsFolder;
        /// <summary>
        /// Written by FailedMailsList and read by CheckUpTimer for the notification text, so they
        /// only ever hold the result of the latest pass.
        /// </summary>
        private int AVFailedMailsCount;
        private int ASFailedMailsCount;
        /// <summary>
        /// DateTime.MinValue means no successful listing has run for that folder yet, which makes
        /// the next listing count every file present.
        /// </summary>
        private DateTime lastAVProcessExec;
        private DateTime lastASProcessExec;
        private Thread checkUpThread;
        private ManualResetEvent stopEvent;
        /// <summary>
        /// Milliseconds to wait before the next pass; Init sets 0 so the first pass runs at once,
        /// and CheckUpTimer then raises it to one hour.
        /// </summary>
        private int timer;
        private string msgSender;
        private string msgRecipient;
        private ConfigurationService cfg = null;
        /// <summary>
        /// Last configuration change number seen; starting at -1 means the rule is read on the
        /// first call unless the stored number is also -1.
        /// </summary>
        private int cfgUSN = -1;

		public FailedMailsNotifier()
		{
        }

        public override object InitializeLifetimeService()
        {
            // Returning null holds the object alive until it is explicitly destroyed
            return null;
        }

        /// <summary>
        /// Retrieves administration email value
        /// </summary>
        private void GetConfigService()
        {
            // Set up object with configurations data
            if (cfg == null)
            {
                Trace.WriteLine("Creating Configuration Service instance...", CATEGORY);
                // Created lazily on the first pass and reused afterwards; Stop releases it with
                // UnInit.
                cfg = ConfigurationService.CreateInstance();
            }

            // Retrieve administration email address if configuration change detected
            if (cfgUSN != (int)cfg.GetDBValue(DBQUERY.CONFIG_USN))
            {
                Trace.WriteLine("Configuration change detected.", CATEGORY);
                int newUSN = (int)cfg.GetDBValue(DBQUERY.CONFIG_USN);

                // The manager address from the general rule is used as both sender and recipient
                // of every notification.
                IRule r = cfg.Read("Rule://general/<General>");
                msgSender = r.GetValue("MANAGEREMAIL").ToString();
                msgRecipient = msgSender;
                r.Close();
                // Stored only after the rule was read, so if Read or GetValue throws, the
                // exception reaches CheckUpTimer and the next pass tries again.
                cfgUSN = newUSN;
                Trace.WriteLine(string.Format("GetConfigService: Administrator email address: [{0}].", msgRecipient),
                    CATEGORY); 
            }
        }

        /// <summary>
        /// Lists all the AV and AS Failed mails folder to discover the failed mails
        /// </summary>
        /// <param name="failedAVMailsFound">AV failed mails found flag</param>
        /// <param name="failedASMailsFound">AS failed mails found flag</param>
        private void FailedMailsList(out bool failedAVMailsFound, out bool failedASMailsFound)
        {
            // Flags and counts are cleared first, so a missing folder or an empty one reports no
            // new mails.
            failedAVMailsFound = false;
            failedASMailsFound = false;
            AVFailedMailsCount = 0;
            ASFailedMailsCount = 0;

            DirectoryInfo avfolder = new DirectoryInfo(AVFailedMailsFolder);
            DirectoryInfo asfolder = new DirectoryInfo(ASFailedMailsFolder);

            if (avfolder.Exists)
            {
                // Only .txt files directly in the folder are counted; subfolders are not searched.
                FileInfo[] avfiles = avfolder.GetFiles("*.txt");
                // First time   
                if ((avfiles.Length > 0) && (lastAVProcessExec == DateTime.MinValue))
                {
                    // On the first pass every file counts regardless of age, e.g. three files
                    // present gives a count of 3.
                    failedAVMailsFound = true;
                    AVFailedMailsCount = avfiles.Length;
                }
                // Files created after the latest execution
                else if ((avfiles.Length > 0) && (lastAVProcessExec < DateTime.Now))
                {
                    // Later passes count only files created at or after the previous pass's
                    // timestamp, e.g. previous pass at 10:00 with files created at 09:30 and 10:20
                    // gives a count of 1.
                    foreach (FileInfo file in avfiles)
                    {
                        if (file.CreationTime >= lastAVProcessExec)
                        {
                            AVFailedMailsCount += 1;
                            failedAVMailsFound = true;
                        }
                    }
                }
                else
                {
                    // Reached when the folder holds no .txt files.
                    failedAVMailsFound = false;
                    AVFailedMailsCount = 0;
                }
                // Set the latest execution flag
                lastAVProcessExec = DateTime.Now;
                // Trace COUNT, FOUND Flag and LAST EXEC time
                Trace.WriteLine(string.Format("AVFailedMailsList: New failedmails discovered: [{0}].", 
                    AVFailedMailsCount.ToString()), CATEGORY); 
                Trace.WriteLine(string.Format("AVFailedMailsList: Failedmails found flag set: [{0}].", 
                    failedAVMailsFound.ToString()), CATEGORY); 
                Trace.WriteLine(string.Format("AVFailedMailsList: Last execution time set: [{0}].", 
                    lastAVProcessExec.ToString()), CATEGORY); 
            }
            else
            {
                // The timestamp is left untouched here, so a folder that appears later is still
                // treated as a first listing if it never existed before.
                Trace.WriteLine(string.Format(
                    "AVFailedMailsList: Error whilst listing the failed mails. Failedmails folder not found.", 
                    new object[0]), CATEGORY);

                failedAVMailsFound = false;
                AVFailedMailsCount = 0;

            }

            // ANTISPAM
            if (asfolder.Exists)
            {
                // Same counting rules as the antivirus folder, with its own timestamp and count.
                FileInfo[] asfiles = asfolder.GetFiles("*.txt");
                // First time   
                if ((asfiles.Length > 0) && (lastASProcessExec == DateTime.MinValue))
                {
                    failedASMailsFound = true;
                    ASFailedMailsCount = asfiles.Length;
                }
                // Files created after the latest execution
                else if ((asfiles.Length > 0) && (lastASProcessExec < DateTime.Now))
                {
                    foreach (FileInfo file in asfiles)
                    {
                        if (file.CreationTime >= lastASProcessExec)
                        {
                            ASFailedMailsCount += 1;
                            failedASMailsFound = true;
                        }
                    }
                }
                else
                {
                    failedASMailsFound = false;
                    ASFailedMailsCount = 0;
                }
                // Set the latest execution flag
                lastASProcessExec = DateTime.Now;
                // Trace COUNT, FOUND Flag and LAST EXEC time
                Trace.WriteLine(string.Format("ASFailedMailsList: New failedmails discovered: [{0}].", 
                    ASFailedMailsCount.ToString()), CATEGORY); 
                Trace.WriteLine(string.Format("ASFailedMailsList: Failedmails found flag set: [{0}].", 
                    failedASMailsFound.ToString()), CATEGORY); 
                Trace.WriteLine(string.Format("ASFailedMailsList: Last execution time set: [{0}].", 
                    lastASProcessExec.ToString()), CATEGORY); 
            }
            else
            {
                Trace.WriteLine(string.Format(
                    "ASFailedMailsList: Error whilst listing the failed mails. Failedmails folder not found.", 
                    new object[0]), CATEGORY);

                failedASMailsFound = false;
                ASFailedMailsCount = 0;

            }
        }

        /// <summary>
        /// Sends email notification to administrator if there are new mails found in the suspected mails folder
        /// </summary>
        /// <param name="failedMailsFolder">Failed mails folder</param>
        /// <param name="failedMailsCount">Failed mails count</param>
        private void SendNotification(string failedMailsFolder, string failedMailsCount)
		{
            // The folder path and count travel as strings under bracketed keys handed to
            // ResolveTemplates.
            Hashtable tags = new Hashtable();
			tags["[FAILEDMAILSFOLDER]"] = failedMailsFolder;
            tags["[FAILEDMAILSCOUNT]"] = failedMailsCount;
			string templateName = "http://templates.landetro.com/failedmails";

			// The using block disposes the notification object even when Submit throws; such
			// exceptions propagate to CheckUpTimer's handler.
			using (NotificationObject no = new NotificationObject(templateName)) 
			{
				MessageEnvelope message = new MessageEnvelope();
                message.Sender = msgSender;
                message.AddRecipient(msgRecipient);
                Trace.WriteLine("Resolving template", CATEGORY);
				no.ResolveTemplates(tags);
                Trace.WriteLine("Sending...", CATEGORY);
				no.Submit(message);
			}
            // Logged only when Submit returned without throwing.
            Trace.WriteLine("SendNotification action executed successfully", CATEGORY);
		}

        /// <summary>
        /// Checks for new failed mails in suspected mails AV and AS folders
        /// </summary>
        private void CheckUpTimer()
        {
            Trace.WriteLine("CheckUpTimer started.", CATEGORY);
            // Timer control while service is running
            while (!stopEvent.WaitOne(timer, false))
            {
                // Each pass is wrapped on its own so one failure is logged and the loop keeps
                // waiting for the next pass instead of ending the thread.
                try
                {
                    // Set the timer polling interval: 1 hour
                    timer = 3600000;

                    // Must run before any SendNotification call, because it fills the sender and
                    // recipient fields those calls use.
                    GetConfigService();
                    // Check for mails
                    bool AVfailedMailsFound = false;
                    bool ASfailedMailsFound = false;
                    FailedMailsList(out AVfailedMailsFound, out ASfailedMailsFound);
                    if (AVfailedMailsFound)
                    {
                        // One message per folder, so a pass with new files in both folders sends
                        // two notifications.
                        SendNotification(AVFailedMailsFolder, AVFailedMailsCount.ToString());
                    }
                    if (ASfailedMailsFound)
                    {
                        SendNotification(ASFailedMailsFolder, ASFailedMailsCount.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // The interval was already raised to one hour before the failing step, so a
                    // failed pass is retried an hour later rather than immediately.
                    Trace.WriteLine("ERROR: General Execption in CheckUpTimer: " + ex, CATEGORY);
                }
            }
            // Reached once WaitOne returns true, which happens only after Stop sets the event.
            Trace.WriteLine("CheckUpTimer: stopped.", CATEGORY);
        }  

		/// <summary>
		/// Retrieves the name of the plugin
		/// </summary>
		public string GetPluginName()
		{
            return PLUGINNAME;
		}

		/// <summary>
		/// This method retrieves a configuration value from a configuration file
		/// </summary>
		protected virtual string GetConfiguration(string key)
		{
			// Yields null when the key is absent; Init then passes null to Path.Combine, which
			// throws, and Init returns false.
			string val = ConfigurationManager.AppSettings[key];
			
			return val;
		}

		/// <summary>
		/// Init method for the plugin
		/// </summary>
		/// <param name="host">Instance of the engine</param>
		/// <returns>True if init successfully, false otherwise</returns>
		public bool Init(IServiceHost host)
		{
            Trace.WriteLine("Init signal detected.", CATEGORY);
			try
			{
                Trace.WriteLine("Initializing...", CATEGORY);
                // Default paths and objects
                msgSender = string.Empty;
                msgRecipient = string.Empty;
                lastAVProcessExec = DateTime.MinValue;
                AVFailedMailsFolder = string.Empty;
                ASFailedMailsFolder = string.Empty;
                AVFailedMailsCount = 0;
                ASFailedMailsCount = 0;
                // Zero makes the first WaitOne in CheckUpTimer return at once, so the first check
                // happens right after Start.
                timer = 0;
                settingsDir = string.Empty;
                cfg = null;

                // Get suite path from configuration file
                string SuitePath = GetConfiguration("SuitePath");
                // Set up paths and objects
                AVFailedMailsFolder = Path.Combine(SuitePath, 
                    @"EmailSecurity\FailedMails");
                // Both folders hang off the same suite path read from the configuration file.
                ASFailedMailsFolder = Path.Combine(SuitePath,
                    @"Antispam\FailedMails");

                // Created unsignaled; Init must run before Start, since CheckUpTimer waits on this
                // event from its first iteration.
                stopEvent = new ManualResetEvent(false);

                // init the host
                Trace.WriteLine("Init, host: " + (host == null ? "No host" : host.ToString()), 
                    CATEGORY);
                this.host = host;
                // Throws when host is null; the handler below logs it and Init returns false.
                settingsDir = this.host.GetConfigDir();

                // remoting config
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, 
                    false);

                Trace.WriteLine("Initializing...ok", CATEGORY);
                return true;
			}
            catch (Exception ex)
			{
                // Any failure during setup reports false to the host rather than propagating.
                Trace.WriteLine(string.Format("ERROR: Initializion falied: [{0}]", ex), CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Begin listening for connections
		/// </summary>
		/// <returns>True if start successfully, false otherwise</returns>
		public bool Start()
		{
            Trace.WriteLine("Start signal detected.", CATEGORY);
			try
			{
                // A new thread is created on each call; it is a foreground thread by default, so
                // it keeps the process alive until Stop ends its loop.
                checkUpThread = new Thread(new ThreadStart(CheckUpTimer));
                checkUpThread.Start();
                Trace.WriteLine("Plugin started.", CATEGORY);
                return true;
            }
            catch (Exception ex)
			{
                Trace.WriteLine(string.Format("ERROR: Start falied: [{0}]", ex), CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Stop incoming connections
		/// </summary>
		public void Stop()
		{
            Trace.WriteLine("Stop signal detected.", CATEGORY);
			try
			{
				// Skips all shutdown work when Init never created the event, so Stop is harmless
				// before Init.
				if (stopEvent != null)
				{
					// stop the polling thread
					stopEvent.Set();

					// stop the check up service
					if (checkUpThread != null && !checkUpThread.Join(6*1000))
					{
						// Setting the event wakes a waiting thread at once, so Abort is reached
						// only when a pass is still busy after six seconds.
						checkUpThread.Abort();
                        Trace.WriteLine("CheckUpThread was terminated.", CATEGORY);
					}
                    // Close configuration
                    if (cfg != null)
                        cfg.UnInit();
				}
                // Logged on every path that did not throw, including the one where Init never ran.
                Trace.WriteLine("Plugin uninitialized.", CATEGORY);
			}
			catch (Exception ex)
			{
                // Errors during shutdown are logged and swallowed, so Stop never throws to the
                // host.
                Trace.WriteLine(string.Format("ERROR: Stop failed: [{0}]", ex), CATEGORY);
			}
		}
	}
}
