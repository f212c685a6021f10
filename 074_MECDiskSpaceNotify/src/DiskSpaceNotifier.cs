/*
 * Watches free space on the volumes that hold the malware and spam quarantine stores, and mails
 * the administrator when space runs low. The host calls Init, then Start, which launches a
 * background thread. That thread waits on a stop event with a timeout and, each time the wait
 * expires, refreshes the configuration service and remoting helper and then runs the checks. The
 * checks use license and enabled-plugin state to decide which stores to inspect, classify each
 * volume's free space, and pass any problem through lap counters that throttle the e-mails. Stop
 * signals the event and waits for the thread to finish.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Configuration;
using System.Runtime.Remoting;
using ML.Svc;
using MEC.NotificationServices;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using LANDETRO.Common.Win.Localization;

namespace MEC.DiskSpaceNotify
{
    /// <summary>
    /// Picks the template and its data. ME values report the spam quarantine path, MSEC values
    /// report the malware quarantine path, and Common values report both paths when the two stores
    /// share one volume. None sends nothing.
    /// </summary>
    public enum NotificationType
    {
        None,
        MELowDiskSpace,
        MENoDiskSpace,
        MSECLowDiskSpace,
        MSECNoDiskSpace,
        CommonLowDiskSpace,
        CommonNoDiskSpace
    };

    /// <summary>
    /// Result of classifying one volume: OutOfSpace under 512 MB free, LowDiskSpace from 512 MB up
    /// to just under 1024 MB, and None otherwise or when the free-space query fails.
    /// </summary>
    public enum DiskSpaceProblem
    {
        None,
        LowDiskSpace,
        OutOfSpace
    };

    /// <summary>
    /// Derives from MarshalByRefObject so the host can drive it through remoting. Init, Start and
    /// Stop are called by the host, while all checking runs on checkUpThread.
    /// </summary>
    public class DiskSpaceNotifier : MarshalByRefObject, IServicePlugin
    {
        private IServiceHost host;
        /// <summary>
        /// Both quarantine paths are reloaded from the remoting helper before every check cycle.
        /// </summary>
        private string malwareQuarPath;
        private string spamQuarPath;
        private Thread checkUpThread = null;
        private ManualResetEvent stopEvent = null;
        /// <summary>
        /// Milliseconds the worker waits before its next cycle; 0 makes the first wait end at once.
        /// </summary>
        private int timer;
        private static string CATEGORY = "DiskSpaceNotifier";
        private static string PLUGINNAME = "DiskSpaceNotifier";
        private string msgSender;
        /// <summary>
        /// Always set to the same address as msgSender when configuration is read.
        /// </summary>
        private string msgRecipient;
        /// <summary>
        /// These count checks that found a problem. Starting at 6 makes the first problem send a
        /// mail at once. timerLaps serves the ME and Common types and malwareTimerLaps serves the
        /// MSEC types, so throttling one kind never delays the other.
        /// </summary>
        private int timerLaps = 6;
        private int malwareTimerLaps = 6;
        private ConfigurationService configurationServices = null;
        private IRemotingHelper remotingHelper = null;
        /// <summary>
        /// Last configuration update sequence number seen. Starting at -1 forces the first refresh
        /// to read settings, unless the stored value is also -1.
        /// </summary>
        private int cfgUSN = -1;
        /// <summary>
        /// Win32 call that returns free and total bytes for a volume. SetLastError lets the failure
        /// path read the error code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
           out ulong lpFreeBytesAvailable,
           out ulong lpTotalNumberOfBytes,
           out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Constructor
        /// </summary>
        public DiskSpaceNotifier()
        {
        }

        /// <summary>
        /// Make it statefull so it wouldn't be rehosted all the time
        /// </summary>
        /// <returns>This class instance is not rehosted</returns>
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting runtime never expires this object, so the host keeps
            // talking to the same instance and its lap counters.
            return null;
        }

        /// <summary>
        /// Set instance of configuration service
        /// </summary>
        private void SetConfigurationServiceInstance()
        {
            // The proxy is created lazily once and reused on later cycles; Stop releases it with
            // UnInit.
            if (configurationServices == null)
            {
                Trace.WriteLine("Creating Configuration Service instance...", CATEGORY);
                RemotingActivator ra = new RemotingActivator();
                this.configurationServices = (ConfigurationService)ra.GetObject(typeof(ConfigurationService));
            }

            //compare usn and get values when config has changed
            if (cfgUSN != (int)this.configurationServices.GetDBValue(1))
            {
                // Settings are reread only when the sequence number has changed, so the e-mail
                // address stays cached across unchanged cycles.
                Trace.WriteLine("Configuration change detected.", CATEGORY);
                int newUSN = (int)this.configurationServices.GetDBValue(1);

                //change status
                IRule rule = this.configurationServices.Read("Rule://general/<General>");

                // Sender and recipient both take the manager address, so notifications go from and
                // to the same mailbox.
                this.msgSender = rule.GetValue("MANAGEREMAIL").ToString();
                this.msgRecipient = this.msgSender;

                // The rule is closed once its value is copied out.
                rule.Close();
                cfgUSN = newUSN;

                Trace.WriteLine(String.Format("GetConfigService: Administrator email address: [{0}].", msgRecipient), CATEGORY);
            }
        }

        /// <summary>
        /// Set instance of remoting helper
        /// </summary>
        private void SetRemotingHelperInstance()
        {
            if (remotingHelper == null)
            {
                Trace.WriteLine("Creating IRemotingHelper instance...", CATEGORY);
                RemotingActivator ra = new RemotingActivator();
                remotingHelper = (IRemotingHelper)ra.GetObject(typeof(IRemotingHelper));
            }

            // Paths are reread every cycle, so a relocated quarantine store is picked up at the
            // next check.
            malwareQuarPath = remotingHelper.GetMSECQuarantineStorePath();
            spamQuarPath = remotingHelper.SelectFromQuarantine().GeneralSettings.SpamQuarantineStoreFolder;
            Trace.WriteLine("malwareQuarPath - " + malwareQuarPath, CATEGORY);
            Trace.WriteLine("spamQuarPath - " + spamQuarPath, CATEGORY);
        }

        /// <summary>
        /// Send notification only every 6 hours
        /// </summary>
        /// <param name="notificationType">notification information</param>
        /// <param name="location">problem location</param>
        private void SendNotificationCheck(NotificationType notificationType, string location)
        {
            // MSEC types use the malware counter; ME and Common types share the other counter.
            bool isMalware = notificationType == NotificationType.MSECLowDiskSpace || notificationType == NotificationType.MSECNoDiskSpace;
            int laps = isMalware ? malwareTimerLaps : timerLaps;

            // Trace: the counter is 6, so a mail is sent and the counter resets to 1. The next
            // five problem calls raise it through 2 to 6 without sending, and the seventh sends
            // again. With the hourly cycle, a lasting problem mails at hours 0, 6, 12 and so on.
            // The counter moves only when this is called, that is, only when a problem was found.
            if (laps == 6)
            {
                laps = 1;
                SendNotification(notificationType, location);
            }
            else
            {
                laps++;
            }

            // laps is a local copy, so the new value must be written back to the field it came
            // from.
            if (isMalware)
                malwareTimerLaps = laps;
            else
                timerLaps = laps;
        }

        /// <summary>
        /// Send notification
        /// </summary>
        /// <param name="notificationType">notification information</param>
        /// <param name="location">problem location</param>
        private void SendNotification(NotificationType notificationType, string location)
        {
            // Every failure is traced and swallowed, so a mail error never stops the disk checks
            // that call this.
            try
            {
                INotificationServices notifications = MEC.NotificationServices.NotificationServices.CreateInstance();

                NotificationSubsystem notification = notifications.GetNotifications();

                Trace.WriteLine($@">>> SendNotification notificationType - {notificationType}", CATEGORY);

                switch (notificationType)
                {
                    case NotificationType.MELowDiskSpace:
                        // The template name is the localized "MEComplete" prefix plus a suffix for
                        // each type. The location goes into the quarlocation element,
                        // ResolveTemplates fills the template, and Submit sends it with the
                        // envelope.
                        int message1 = notification.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "LowDiskSpace_ME");

                        MessageEnvelope envelope1 = new MessageEnvelope();
                        envelope1.Sender = this.msgSender;
                        envelope1.AddRecipient(msgRecipient);

                        String templateData1 = string.Format("<quarantine><quarlocation>{0}</quarlocation></quarantine>", location);

                        //Resolve the template and submit the message
                        notification.ResolveTemplates(message1, templateData1);
                        notification.Submit(message1, envelope1);
                        break;
                    case NotificationType.MENoDiskSpace:
                        int message2 = notification.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "outofspace_ME");

                        MessageEnvelope envelope2 = new MessageEnvelope();
                        envelope2.Sender = this.msgSender;
                        envelope2.AddRecipient(msgRecipient);

                        String templateData2 = string.Format("<quarantine><quarlocation>{0}</quarlocation></quarantine>", location);

                        notification.ResolveTemplates(message2, templateData2);
                        notification.Submit(message2, envelope2);

                        break;
                    case NotificationType.MSECLowDiskSpace:
                        int message3 = notification.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "LowDiskSpace_MSEC");

                        MessageEnvelope envelope3 = new MessageEnvelope();
                        envelope3.Sender = this.msgSender;
                        envelope3.AddRecipient(msgRecipient);

                        String templateData3 = string.Format("<quarantine><quarlocation>{0}</quarlocation></quarantine>", location);

                        notification.ResolveTemplates(message3, templateData3);
                        notification.Submit(message3, envelope3);
                        break;
                    case NotificationType.MSECNoDiskSpace:
                        int message4 = notification.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "outofspace_MSEC");

                        MessageEnvelope envelope4 = new MessageEnvelope();
                        envelope4.Sender = this.msgSender;
                        envelope4.AddRecipient(msgRecipient);

                        String templateData4 = string.Format("<quarantine><quarlocation>{0}</quarlocation></quarantine>", location);

                        notification.ResolveTemplates(message4, templateData4);
                        notification.Submit(message4, envelope4);

                        break;
                    // Common cases ignore the location argument and insert both stored quarantine
                    // paths, because one volume serves both stores.
                    case NotificationType.CommonLowDiskSpace:
                        int message5 = notification.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "LowDiskSpace");

                        MessageEnvelope envelope5 = new MessageEnvelope();
                        envelope5.Sender = this.msgSender;
                        envelope5.AddRecipient(msgRecipient);

                        String templateData5 = string.Format("<quarantine><msecquarlocation>{0}</msecquarlocation><mequarlocation>{1}</mequarlocation></quarantine>",
                            this.malwareQuarPath, this.spamQuarPath);

                        notification.ResolveTemplates(message5, templateData5);
                        notification.Submit(message5, envelope5);
                        break;
                    case NotificationType.CommonNoDiskSpace:
                        int message6 = notification.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "outofspace");

                        MessageEnvelope envelope6 = new MessageEnvelope();
                        envelope6.Sender = this.msgSender;
                        envelope6.AddRecipient(msgRecipient);

                        String templateData6 = string.Format("<quarantine><msecquarlocation>{0}</msecquarlocation><mequarlocation>{1}</mequarlocation></quarantine>",
                            this.malwareQuarPath, this.spamQuarPath);

                        notification.ResolveTemplates(message6, templateData6);
                        notification.Submit(message6, envelope6);

                        break;
                    // None and any unlisted value send nothing.
                    default:
                        break;
                }

                Trace.WriteLine("<<< SendNotification submitted", CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: General Execption in SendNotification: " + ex, CATEGORY);
            }
        }

        private DiskSpaceProblem DiskSpaceNotificationCheck(string path)
        {
            try
            {
                ulong FreeBytesAvailable = 0;
                ulong TotalNumberOfBytes = 0;
                ulong TotalNumberOfFreeBytes = 0;

                // The path is reduced to its volume root, for example "D:\Quarantine\Spam" becomes
                // "D:\", so the query measures the whole volume.
                path = Path.GetPathRoot(path);
                Trace.WriteLine("Checking Disk space of: " + path, CATEGORY);
                bool result = GetDiskFreeSpaceEx(path,
                    out FreeBytesAvailable,
                    out TotalNumberOfBytes,
                    out TotalNumberOfFreeBytes);

                // On failure the error code is traced and the method falls through to None, so a
                // failed query never triggers a mail.
                if (!result)
                {
                    int er = Marshal.GetLastWin32Error();
                    Trace.WriteLine("Error:  GetDiskFreeSpaceEx - error - " + er, CATEGORY);
                }
                else
                {
                    // The divisor is 1024 × 1024 = 1,048,576, so the quotient below is in
                    // megabytes.
                    ulong uLongBytePerMb = 1024;
                    ulong uLongBytePerGb = (uLongBytePerMb * 1024);

                    // Uses total free bytes on the volume rather than FreeBytesAvailable. Example:
                    // 805,306,368 free bytes / 1,048,576 = 768 MB, which gives LowDiskSpace; 300
                    // MB gives OutOfSpace; 2048 MB gives None.
                    double mB_disk_space_left = (double)TotalNumberOfFreeBytes / uLongBytePerGb;
                    Trace.WriteLine("MB Left: " + mB_disk_space_left, CATEGORY);

                    if (mB_disk_space_left < 512)
                    {
                        Trace.WriteLine("Warn: Less than 512MB is left", CATEGORY);
                        return DiskSpaceProblem.OutOfSpace;
                    }
                    else if (mB_disk_space_left < 1024)
                    {
                        Trace.WriteLine("Warn: Less than 1024MB is left", CATEGORY);
                        return DiskSpaceProblem.LowDiskSpace;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: General Execption in DiskSpaceNotificationCheck: " + ex, CATEGORY);
            }

            return DiskSpaceProblem.None;
        }

        /// <summary>
        /// Check for notifications
        /// </summary>
        private void CheckForNotifications()
        {
            // The outer try catches failures the inner sections don't cover, such as the license
            // lookups.
            try
            {
                Trace.WriteLine(">>>>>>> CheckForNotifications", CATEGORY);

                // License page info is read first; its grace-period statuses feed both check flags
                // below.
                LicensingPageObj licensingObject = remotingHelper.GetLicensePageInfo();

                ScanningGroupsManagerObj scanningGroupsManagerObj = new ScanningGroupsManagerObj();

                try
                {
                    // The helper fills the antispam flag. The two rule reads then override the
                    // antimalware and content-filtering flags from configuration. Any failure here
                    // ends the cycle with no disk checks.
                    remotingHelper.GetScanningGroupsInfo(ref scanningGroupsManagerObj);

                    IRule pluginIRule = this.configurationServices.Read("Rule://plugingroups/<AntiMalware>");
                    try
                    {
                        scanningGroupsManagerObj.IsAntiMalwareEnabled = Convert.ToBoolean(pluginIRule.GetValue("ENABLED"));
                    }
                    finally
                    {
                        // finally closes the rule even when the value conversion throws.
                        pluginIRule.Close();
                    }

                    pluginIRule = this.configurationServices.Read("Rule://plugingroups/<ContentFiltering>");
                    try
                    {
                        scanningGroupsManagerObj.IsContentFilteringEnabled = Convert.ToBoolean(pluginIRule.GetValue("ENABLED"));
                    }
                    finally
                    {
                        //close rule
                        pluginIRule.Close();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR: General Execption in CheckForNotifications [scanningGroupInfo]: " + ex, CATEGORY);
                    return;
                }

                LicenseType nLicenseType = remotingHelper.GetLicenseType(remotingHelper.GetLicenseKey());

                // Roots are compared as ordinal strings, so "C:\" and "c:\" count as different
                // volumes.
                bool isSameDisk = Path.GetPathRoot(malwareQuarPath) == Path.GetPathRoot (spamQuarPath);
                Trace.WriteLine(@"isSameDisk - " + isSameDisk, CATEGORY);

                bool isCommonCheck = false;

                // The spam store is checked only when antispam is enabled and either the license
                // covers antispam or antispam status is in expired grace.
                bool isMECheck = ((nLicenseType == LicenseType.ANTISPAM || nLicenseType == LicenseType.ANTIMALWAREANDANTISPAM) && scanningGroupsManagerObj.IsAntiSpamEnabled) || 
                    ((licensingObject.AntiSpamStatus == EngineLicenseStatus.EXPIREDGRACE) && scanningGroupsManagerObj.IsAntiSpamEnabled);

                Trace.WriteLine("Check for ME - " + isMECheck, CATEGORY);

                // The malware store is checked under the same pattern, using antimalware
                // enablement and the email security status.
                bool isMSECheck = ((nLicenseType == LicenseType.ANTIMALWARE || nLicenseType == LicenseType.ANTIMALWAREANDANTISPAM) && scanningGroupsManagerObj.IsAntiMalwareEnabled) || 
                    ((licensingObject.EmailSecurityStatus == EngineLicenseStatus.EXPIREDGRACE) && scanningGroupsManagerObj.IsAntiMalwareEnabled);

                Trace.WriteLine("Check for MSEC - " + isMSECheck, CATEGORY);
                
                DiskSpaceProblem diskSpaceProblem;

                #region ME checks
                try
                {
                    if (isMECheck)
                    {
                        // The spam store is checked first; its result decides whether one combined
                        // notification covers both stores.
                        diskSpaceProblem = DiskSpaceNotificationCheck(spamQuarPath);
                        Trace.WriteLine("diskSpaceProblem - " + diskSpaceProblem, CATEGORY);

                        switch (diskSpaceProblem)
                        {
                            case DiskSpaceProblem.None:
                                break;
                            case DiskSpaceProblem.LowDiskSpace:
                                // When both stores share the volume and the MSEC check is on, one
                                // Common mail replaces the two separate ones. isCommonCheck then
                                // suppresses the MSEC section, and the break inside the if leaves
                                // the switch before the ME-only send.
                                if (isSameDisk)
                                {
                                    if (isMSECheck)
                                    {
                                        isCommonCheck = true;
                                        SendNotificationCheck(NotificationType.CommonLowDiskSpace, spamQuarPath);
                                        break;
                                    }
                                }

                                SendNotificationCheck(NotificationType.MELowDiskSpace, spamQuarPath);
                                break;
                            case DiskSpaceProblem.OutOfSpace:
                                // Same rule for out of space: a shared volume with the MSEC check
                                // on gets one Common mail; otherwise the ME-only mail is used.
                                if (isSameDisk && (isMSECheck == true))
                                {
                                    isCommonCheck = true;
                                    SendNotificationCheck(NotificationType.CommonNoDiskSpace, spamQuarPath);
                                }
                                else
                                {
                                    SendNotificationCheck(NotificationType.MENoDiskSpace, spamQuarPath);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Returning here skips the MSEC section for this cycle.
                    Trace.WriteLine("ERROR: General Execption in CheckForNotifications [isMECheck]: " + ex, CATEGORY);
                    return;
                }
                #endregion

                #region MSEC checks
                try
                {
                    if (isMSECheck)
                    {
                        // isCommonCheck is set only on a shared volume, so this skips only a
                        // volume already reported by a Common mail. If the shared volume had no
                        // problem, it is queried again here.
                        if (!isCommonCheck || !isSameDisk)
                        {
                            diskSpaceProblem = DiskSpaceNotificationCheck(malwareQuarPath);
                            Trace.WriteLine("diskSpaceProblem - " + diskSpaceProblem, CATEGORY);

                            switch (diskSpaceProblem)
                            {
                                case DiskSpaceProblem.None:
                                    break;
                                case DiskSpaceProblem.LowDiskSpace:
                                    SendNotificationCheck(NotificationType.MSECLowDiskSpace, malwareQuarPath);
                                    break;
                                case DiskSpaceProblem.OutOfSpace:
                                    SendNotificationCheck(NotificationType.MSECNoDiskSpace, malwareQuarPath);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR: General Execption in CheckForNotifications [isMSECCheck]: " + ex, CATEGORY);
                    return;
                }
                #endregion
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: General Execption in CheckForNotifications: " + ex, CATEGORY);
                return;
            }

            Trace.WriteLine("<<<<<<< CheckForNotifications", CATEGORY);
        }

        /// <summary>
        /// Check up timer thread - always going after main service.
        /// </summary>
        private void CheckUpTimer()
        {
            Trace.WriteLine("CheckUpTimer started.", CATEGORY);

            // WaitOne returns true once Stop sets the event, which ends the loop; a timeout
            // returns false and runs one cycle. With timer at 0, the first cycle runs immediately.
            while (!stopEvent.WaitOne(timer, false))
            {
                // timer is set to one hour before the work starts, so a cycle that throws still
                // waits a full hour before retrying.
                try
                {
                    // Following checks run once an hour
                    timer = 60 * 60 * 1000;

                    // Order matters: configuration first sets configurationServices and the
                    // addresses, then the helper sets remotingHelper and the paths that
                    // CheckForNotifications uses.
                    SetConfigurationServiceInstance();
                    SetRemotingHelperInstance();
                    CheckForNotifications();
                }
                catch (Exception ex)
                {
                    // Exceptions are only traced and the loop keeps running until the stop event
                    // is set.
                    Trace.WriteLine("ERROR: General Execption in CheckUpTimer: " + ex, CATEGORY);
                }
            }

            Trace.WriteLine("CheckUpTimer: stopped.", CATEGORY);
        }

        public string GetPluginName()
        {
            return PLUGINNAME;
        }

        /// <summary>
        /// Must run before Start and Stop, because it creates the stop event the worker waits on
        /// and that Stop checks. Clearing configurationServices makes the next cycle create a fresh
        /// proxy.
        /// </summary>
        public bool Init(IServiceHost host)
        {
            Trace.WriteLine("Init signal detected.", CATEGORY);

            try
            {
                Trace.WriteLine("Initializing...", CATEGORY);

                msgSender = String.Empty;
                msgRecipient = String.Empty;
                timer = 0;
                configurationServices = null;

                stopEvent = new ManualResetEvent(false);

                Trace.WriteLine("Init, host: " + (host == null ? "No host" : host.ToString()), CATEGORY);

                this.host = host;

                // Registers remoting settings from the app domain's configuration file before the
                // worker requests any remote object. If this throws, Init returns false.
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

                Trace.WriteLine("Initializing...ok", CATEGORY);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("ERROR: Initializion falied: [{0}]", ex), CATEGORY);
            }
            return false;
        }

        public bool Start()
        {
            Trace.WriteLine("Start signal detected.", CATEGORY);

            try
            {
                // A missing setting converts to false, so the first run comes an hour later. A
                // value that is neither true nor false throws, Start returns false, and no thread
                // is started.
                bool runAtStart = Convert.ToBoolean(ConfigurationManager.AppSettings["DiskSpaceNotifierRunAtStart"]);

                if (runAtStart)
                    timer = 0;
                else //first run is only an hour later
                    timer = 60 * 60 * 1000;

                checkUpThread = new Thread(new ThreadStart(CheckUpTimer));
                checkUpThread.Start();

                Trace.WriteLine("Plugin started.", CATEGORY);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("ERROR: Start failed: [{0}]", ex), CATEGORY);
            }
            return false;
        }

        public void Stop()
        {
            Trace.WriteLine("Stop signal detected.", CATEGORY);

            try
            {
                // If Init never ran, the event is null and Stop only traces.
                if (stopEvent != null)
                {
                    stopEvent.Set();

                    // Waits up to 6 seconds for the loop to see the event, for example while a
                    // cycle is still finishing a remote call, then aborts the thread.
                    if (checkUpThread != null && !checkUpThread.Join(6000))
                    {
                        checkUpThread.Abort();
                        Trace.WriteLine("CheckUpThread was terminated.", CATEGORY);
                    }

                    // UnInit runs after the worker has stopped, so the worker no longer uses the
                    // proxy it releases.
                    if (configurationServices != null)
                    {
                        // Inform configuration services that remoting client is not needed
                        configurationServices.UnInit();
                    }
                }

                Trace.WriteLine("Plugin uninitialized.", CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("ERROR: Stop failed: [{0}]", ex), CATEGORY);
            }
        }

    }
}
