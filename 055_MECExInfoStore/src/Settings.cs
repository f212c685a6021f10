/*
 * Loads the mail-store protection rule from a remote configuration service and passes changes on
 * in two steps. RetrieveSettings checks a change number shared by every instance; when it differs,
 * it rereads every field of the rule into Load. IsUpdateAvailable then compares Load with the Read
 * snapshot and, on any difference, replaces Read with a fresh copy of Load and returns true. A
 * change therefore reaches Read only after RetrieveSettings is followed by IsUpdateAvailable. The
 * service proxy is cached statically for all instances.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using ML.Svc.Base;
using SelraNix.RemotingActivator;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography;
using System.Security;
using ML.Svc.Base.CS;
using MEC.ConfigurationServices;
using MEC.NotificationServices;
using SelraNix.ML.MECS;
using MEC.Configuration.Base;
using MEC;
using MEC.Sid;
using System.Xml.Serialization;



namespace MEC.ExInfoStore
{
    internal class Settings
    {
        /// <summary>
        /// Cached remote proxy shared by all instances, set on the first successful
        /// GetConfigurationServiceInstance call.
        /// </summary>
        static IRuleDb CONFIG_SERVICE = null;
        /// <summary>
        /// Change number of the settings last loaded, shared by all instances. Starting at -1 makes
        /// the first RetrieveSettings reload unless the service itself reports -1.
        /// </summary>
        static int USN = -1;

        /// <summary>
        /// Read starts as an empty Values, so its ExcludedMailboxes is null until the first update
        /// copies Load into it.
        /// </summary>
        internal Settings()
        {
            Load = new Values();
            Read = new Values();
        }

        internal void RetrieveSettings()
        {
            try
            {
                Log.Info("Retrieving settings <<<");

                // A null service instance throws here and lands in the outer catch, which only
                // logs; nothing is reloaded and USN keeps its old value.
                int newUSN = (int)GetConfigurationServiceInstance().GetDBValue(1);
                if (USN != newUSN)
                {
                    Log.Info("Settings >> USN was changed. Retrieving all settings");
                    //***************     Get Rule                      ***
                    IRule rule = GetConfigurationServiceInstance().Read("Rule://ews/default");
                    IRuleValueList mailboxList = rule.GetValueEx("EWSEXCLUSIONLIST");
                    // A failure inside this block leaves USN unchanged, so the next call retries
                    // the whole reload; fields assigned before the failure keep their new values
                    // in Load. The finally block closes the list and the rule either way.
                    try
                    {
                        // Only the value 1 enables; 0, 2 or any other number means disabled.
                        int isEnabled = Convert.ToInt32(rule.GetValue("ENABLED"));
                        this.Load.IsEnabled = isEnabled == 1;
                        Log.Info(String.Format("Settings >> Is EWS Info Store Protection Enabled: {0}", this.Load.IsEnabled));

                        this.Load.ExchangeWebServiceURL = Convert.ToString(rule.GetValue("URL"));
                        Log.Info(String.Format("Settings >> Exchange WebService URL: {0}", this.Load.ExchangeWebServiceURL));

                        // URLTYPE 0 sets IsAutoDiscover; any other value clears it.
                        int urlType = Convert.ToInt32(rule.GetValue("URLTYPE"));
                        Load.IsAutoDiscover = urlType == 0 ? true : false;
                        Log.Info(String.Format("Settings >> Is Auto Discover: {0}", this.Load.IsAutoDiscover));

                        int scanPublicFolders = Convert.ToInt32(rule.GetValue("SCANPUBLICFOLDERS"));
                        this.Load.IsScanPublicFolders = scanPublicFolders == 1;
                        Log.Info(String.Format("Settings >> Is Scan Public Folders: {0}", this.Load.IsScanPublicFolders));

                        int scheduleType = Convert.ToInt32(rule.GetValue("SCHEDULETYPE"));
                        this.Load.IsScheduledScan = scheduleType == 1 ? true : false;
                        Log.Info(String.Format("Settings >> Is Scheduled Scan: {0}", this.Load.IsScheduledScan));

                        // SCHEDULEDAY is a bit mask with one bit per day, from Monday at 1 to
                        // Sunday at 64, plus 128 for every day. For example, 5 sets Monday and
                        // Wednesday, and 129 sets Monday and Everyday.
                        int scheduleDay = Convert.ToInt32(rule.GetValue("SCHEDULEDAY"));
                        Load.IsMonday = (scheduleDay & 1) == 1;
                        Log.Info(String.Format("Settings >> Is Monday Scan: {0}", this.Load.IsMonday));
                        Load.IsTuesday = (scheduleDay & 2) == 2;
                        Log.Info(String.Format("Settings >> Is Tuesday Scan: {0}", this.Load.IsTuesday));
                        Load.IsWednesday = (scheduleDay & 4) == 4;
                        Log.Info(String.Format("Settings >> Is Wednesday Scan: {0}", this.Load.IsWednesday));
                        Load.IsThursday = (scheduleDay & 8) == 8;
                        Log.Info(String.Format("Settings >> Is Thursday Scan: {0}", this.Load.IsThursday));
                        Load.IsFriday = (scheduleDay & 16) == 16;
                        Log.Info(String.Format("Settings >> Is Friday Scan: {0}", this.Load.IsFriday));
                        Load.IsSaturday = (scheduleDay & 32) == 32;
                        Log.Info(String.Format("Settings >> Is Saturday Scan: {0}", this.Load.IsSaturday));
                        Load.IsSunday = (scheduleDay & 64) == 64;
                        Log.Info(String.Format("Settings >> Is Sunday Scan: {0}", this.Load.IsSunday));
                        Load.IsEveryday = (scheduleDay & 128) == 128;
                        Log.Info(String.Format("Settings >> Is Everyday Scan: {0}", this.Load.IsEveryday));

                        this.Load.ScheduledHour = Convert.ToInt32(rule.GetValue("SCHEDULETIME"));
                        this.Load.ScanThresholdHours = Convert.ToInt32(rule.GetValue("STOPSCANNINGHRS"));
                        Log.Info(String.Format("Settings >> Scheduled Hour: {0}", this.Load.ScheduledHour));
                        Log.Info(String.Format("Settings >> Scan Threshold Hours: {0}", this.Load.ScanThresholdHours));

                        // A new list is built on every reload instead of clearing the old one, so
                        // a list already shared with Read is not changed by this loop.
                        Load.ExcludedMailboxes = new List<String>();
                        for (int index = 0; index < mailboxList.Count; index++)
                        {
                            String mailbox = Convert.ToString(mailboxList.GetValue("EWSEXCLUSIONLIST", index));
                            Load.ExcludedMailboxes.Add(mailbox);
                            Log.Info(String.Format("Settings >> Excluded mailbox: {0}", mailbox));
                        }
                        Load.ConcurrentMailboxScan = Convert.ToInt32(rule.GetValue("SIMULTANEOUSMAILBOXES"));
                        Log.Info(String.Format("Settings >> Concurrent Mailbox Scan: {0}", this.Load.ConcurrentMailboxScan));
                        USN = newUSN;
                        Log.Info("Retrieving settings Finished! >>>");
                    }
                    finally
                    {
                        mailboxList.Close();
                        rule.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Failed to Get Settings: {0}", ex));
            }
        }

        /// <summary>
        /// One full set of rule values. Settings keeps two of them: Load for what was last read
        /// from the service and Read for what consumers see.
        /// </summary>
        internal class Values
        {
            internal bool IsEnabled { get; set; }
            internal bool IsMonday { get; set; }
            internal bool IsTuesday { get; set; }
            internal bool IsWednesday { get; set; }
            internal bool IsThursday { get; set; }
            internal bool IsFriday { get; set; }
            internal bool IsSaturday { get; set; }
            internal bool IsSunday { get; set; }
            internal bool IsEveryday { get; set; }
            internal int ScanThresholdHours { get; set; }
            internal bool IsAutoDiscover { get; set; }
            internal string ExchangeWebServiceURL { get; set; }
            internal bool IsScheduledScan { get; set; }
            internal int ScheduledHour { get; set; }
            internal bool IsScanPublicFolders { get; set; }
            internal List<string> ExcludedMailboxes { get; set; }
            internal int ConcurrentMailboxScan { get; set; }
            /// <summary>
            /// Fixed at AttachmentsOnly rather than read from the rule, so Load and Read always
            /// agree on it.
            /// </summary>
            internal SCAN_MODE ScanMode
            {
                get
                {
                    return SCAN_MODE.AttachmentsOnly;
                }
            }

            /// <summary>
            /// Not set from the rule, not copied by UpdateSettings and not compared. When an update
            /// replaces Read with a new Values, it drops back to 0.
            /// </summary>
            internal int RemainingScanThresholdHours { get; set; }
        }

        /// <summary>
        /// Check to see whether there are any changes to the protection settings.
        /// </summary>
        /// <returns></returns>
        internal bool IsUpdateAvailable()
        {
            try
            {
                // Read is replaced rather than updated in place, so code still holding the old
                // Read object keeps the old values.
                if (Read == null || RequiresUpdate())
                {
                    Read = new Values();
                    UpdateSettings();
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                
                Log.Error(String.Format("Settings >> Check for Update Available failed: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Copies every stored field from Load into Read. ExcludedMailboxes is copied by reference,
        /// so both objects share one list until the next reload gives Load a new one.
        /// </summary>
        private void UpdateSettings()
        {
            Log.Info("Updating settings <<<");
            Read.ConcurrentMailboxScan = Load.ConcurrentMailboxScan;
            Read.ExchangeWebServiceURL = Load.ExchangeWebServiceURL;
            Read.ExcludedMailboxes = Load.ExcludedMailboxes;
            Read.IsAutoDiscover = Load.IsAutoDiscover;
            Read.IsEnabled = Load.IsEnabled;
            Read.IsEveryday = Load.IsEveryday;
            Read.IsFriday = Load.IsFriday;
            Read.IsMonday = Load.IsMonday;
            Read.IsSaturday = Load.IsSaturday;
            Read.IsScanPublicFolders = Load.IsScanPublicFolders;
            Read.IsScheduledScan = Load.IsScheduledScan;
            Read.IsSunday = Load.IsSunday;
            Read.IsThursday = Load.IsThursday;
            Read.IsTuesday = Load.IsTuesday;
            Read.IsWednesday = Load.IsWednesday;
            Read.ScanThresholdHours = Load.ScanThresholdHours;
            Read.ScheduledHour = Load.ScheduledHour;

            Log.Info("Updating settings Finished! >>>");
        }

        /// <summary>
        /// Returns true at the first field that differs; the order of the checks does not change
        /// the result. A null ExcludedMailboxes on either side makes Except throw
        /// ArgumentNullException, which IsUpdateAvailable catches and turns into false.
        /// </summary>
        private bool RequiresUpdate()
        {

            if (Read.ConcurrentMailboxScan != Load.ConcurrentMailboxScan)
                return true;

            if (Read.ExchangeWebServiceURL != Load.ExchangeWebServiceURL)
                return true;

            if (!ContainsAllItems(Read.ExcludedMailboxes, Load.ExcludedMailboxes))
                return true;

            if (Read.IsAutoDiscover != Load.IsAutoDiscover)
                return true;

            if (Read.IsEnabled != Load.IsEnabled)
                return true;

            if (Read.IsEveryday != Load.IsEveryday)
                return true;

            if (Load.IsFriday != Read.IsFriday)
                return true;

            if (Load.IsMonday != Read.IsMonday)
                return true;

            if (Load.IsSaturday != Read.IsSaturday)
                return true;

            if (Load.IsScanPublicFolders != Read.IsScanPublicFolders)
                return true;

            if (Load.IsScheduledScan != Read.IsScheduledScan)
                return true;

            if (Load.IsSunday != Read.IsSunday)
                return true;

            if (Load.IsThursday != Read.IsThursday)
                return true;

            if (Load.IsTuesday != Read.IsTuesday)
                return true;

            if (Load.IsWednesday != Read.IsWednesday)
                return true;

            if (Load.ScanMode != Read.ScanMode)
                return true;

            if (Load.ScanThresholdHours != Read.ScanThresholdHours)
                return true;

            if (Load.ScheduledHour != Read.ScheduledHour)
                return true;

            return false;
        }

        /// <summary>
        /// Treats both lists as sets: true when each holds every string of the other, ignoring
        /// order and duplicates, with a case-sensitive comparison. For example, [a, b, b] and [b,
        /// a] count as equal, while [a] and [A] do not.
        /// </summary>
        private static bool ContainsAllItems(List<String> read, List<String> load)
        {
            bool containsFirst = !load.Except(read).Any();
            bool containsSecond = !read.Except(load).Any();
            return (containsFirst && containsSecond);
        }

        /// <summary>
        /// Creates the remote proxy once and reuses it afterwards. On failure it logs, returns null
        /// and leaves the cache empty, so the next call tries again.
        /// </summary>
        internal static IRuleDb GetConfigurationServiceInstance()
        {
            try
            {
                if (CONFIG_SERVICE != null)
                    return CONFIG_SERVICE;

                RemotingActivator remotingActivator = new RemotingActivator();
                CONFIG_SERVICE = (IRuleDb)remotingActivator.GetObject(typeof(IRuleDb));
                return CONFIG_SERVICE;

            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Failed to get Configuration Service Instance: {0}", ex));
                return null;
            }
        }

        internal Values Load { get; set; }
        internal Values Read { get; set; }
    }
}
