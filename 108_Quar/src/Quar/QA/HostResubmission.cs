/*
 * Moves locally quarantined items to the central quarantine host when this server is configured as
 * a client of that host. A timer started in the constructor calls CheckForResubmission at a
 * configurable period. The timer's handler stops it for the length of a run and restarts it
 * afterwards, and a volatile flag makes an overlapping call return at once. Each run pages through
 * a snapshot of the local quarantine and rebuilds each entry as a QuarantineItem with its stored
 * content. It asks the plugin to save that item on the host and deletes the local copy only after
 * the host reports success; the first refusal, exception or stop request ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Configuration;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using System.IO;
using SelraNix.ML.Quar;
using SelraNix.ML.Quar.Base;
using MEC.ML.QuarFilterManager;
using MEC.NotificationServices;
using MEC.Configuration.Base;
using System.Net.Mail;
using System.Net.Mime;
namespace Quar.QA
{
    public class HostResubmission
    {
      
        /// <summary>
        /// Lets CheckForResubmission return at once while another run is in progress, for example
        /// when a direct public call overlaps a timer run; volatile makes each write visible to
        /// other threads.
        /// </summary>
        private volatile bool isInResubmission = false;
        /// <summary>
        /// Trace category shared by every message written from this class.
        /// </summary>
        private static string _cat = "QuarQA";

        /// <summary>
        /// Supplies the centralization settings, the isStopping flag and the IsSavedOnHost call; it
        /// is assigned before the timer is started.
        /// </summary>
        public QuarantineAction Plugin { get; set; }

        /// <summary>
        /// The first check happens one full interval after construction, not at once. A
        /// QASubmissionMinutes value that is not a whole number makes Int32.Parse throw, so
        /// construction fails.
        /// </summary>
        public HostResubmission(QuarantineAction plugin)
        {
            Plugin = plugin;
            string interval = ConfigurationManager.AppSettings["QASubmissionMinutes"];

            System.Timers.Timer resubmissionTimer;
            if (interval != null)
            {
                Trace.WriteLine(string.Format("QASubmissionMinutes set in config for {0} minutes.", interval), _cat);
                // The setting is read as minutes, e.g. "15" gives 900000 ms; with the key absent
                // the period below is one hour, 3600000 ms.
                resubmissionTimer = new System.Timers.Timer(new TimeSpan(0, 0, Int32.Parse(interval), 0, 0).TotalMilliseconds);
            }
            else
            {
                resubmissionTimer = new System.Timers.Timer(new TimeSpan(0, 1, 0, 0, 0).TotalMilliseconds);
            }
            resubmissionTimer.Elapsed += new ElapsedEventHandler(resubmissionTimer_Elapsed);
            resubmissionTimer.Start();
        }

        /// <summary>
        /// Stopping before the check and restarting in finally counts the next interval from the
        /// end of a run, so slow runs do not stack up, and the timer keeps running even if the
        /// check throws.
        /// </summary>
        private void resubmissionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
            try
            {
                CheckForResubmission();
            }
            finally
            {
                ((System.Timers.Timer)sender).Start();
            }
        }
        /// <summary>
        /// Public, so it can also be called outside the timer. It does nothing unless the
        /// quarantine status is Client. Every exception is traced and swallowed, and the busy flag
        /// is cleared in finally on every path, including the early return.
        /// </summary>
        public void CheckForResubmission()
        {
            if (isInResubmission)
            {
                Trace.WriteLine("Already in Resubmission... skipping", _cat);
                return;
            }

            isInResubmission = true;
            // Receives each item's content through the ref argument of GetItemData; the using
            // block below disposes each stream once its item is handled.
            Stream itemData = null;
            try
            {
                if (Plugin.CentralizationSettings.QuarantineSettings.Status == CentralizationStatus.Client)
                {
                    Trace.WriteLine("Checking if in need of transferring local quarantine...", _cat);

                    // A client whose master resolves to this machine would be resubmitting to
                    // itself, so the run stops here.
                    if (Plugin.IsLocalMachine(Plugin.CentralizationSettings.QuarantineSettings.RemoteServer))
                    {
                        Trace.WriteLine("Warning: The master is this very own server! Resubmission aborted!", _cat);
                        return;
                    }

                    // Proxy to the local quarantine, used to fetch item content, list item users
                    // and delete items.
                    MEC.RemotingActivator activator = new MEC.RemotingActivator();
                    IQuar quar = (IQuar)activator.GetObject(typeof(IQuar));
                    // Serves as the paging loop's condition: an empty snapshot, a refused item, an
                    // exception, a stop request or reaching the total sets it false.
                    bool submissionSuccess = true;
                    Trace.WriteLine("Get quar snapshot...", _cat);
                    IQuarSnapshot snapshot = null;
                                  string filterXml;
                    FilterManager filter;
                    filterXml = FilterDefinitionXML.Serialize(new FilterDefinitionXML());
                    filter = new FilterManager();
                    try
                    {
                        snapshot = filter.GetSnapshotWithXML(filterXml, 100);
                    }
                    catch (ESE.JetException ex)
                    {
                        if (ex.ErrorCode == -1603)
                        {
                            Trace.WriteLine("Number of pages are 0", _cat);
                            submissionSuccess = false;
                        }
                        else
                            throw;
                    }

                    // A null snapshot or zero TotalItems leaves nothing to page through; the "ok"
                    // trace below is still written in these cases.
                    if (snapshot == null)
                    {
                        Trace.WriteLine("ERROR: Failed to get snapshot", _cat);
                        submissionSuccess = false;
                    }
                    else if (snapshot.TotalItems == 0)
                    {
                        Trace.WriteLine("Number of pages are 0", _cat);
                        submissionSuccess = false;
                    }

                    Trace.WriteLine("Get quar snapshot...ok", _cat);

                    // Pages are numbered from 1. totalCounter counts handled items across pages,
                    // so with TotalItems 250 paging stops right after the page holding the 250th
                    // item, without requesting another.
                    int page = 1;
                    int totalCounter = 0;
                    while (submissionSuccess)
                    {
                        QuarItemProps[] itemProps = snapshot.GetPage(page);
                        try
                        {
                            // A null or empty page also ends paging, which covers a snapshot that
                            // returns fewer items than TotalItems.
                            if (itemProps == null || itemProps.Count() == 0)
                                break;

                            foreach (QuarItemProps p in itemProps)
                            {
                                // Checked before each item, so a service stop ends the run between
                                // items; items already handled stay deleted locally.
                                if (Plugin.isStopping)
                                {
                                    submissionSuccess = false;
                                    break;
                                }
                                // Defaults for values the snapshot entry lacks. Direction is
                                // always IN, and size, part count and multipart type are always
                                // sent as 0.
                                string sourceMsgId = string.Empty;
                                MEC.Configuration.Base.QuarantineEmailAddress sender = new MEC.Configuration.Base.QuarantineEmailAddress();
                                List<MEC.Configuration.Base.QuarantineEmailAddress> recipients = new List<MEC.Configuration.Base.QuarantineEmailAddress>();
                                string subject = string.Empty;
                                string itemId = string.Empty;
                                SCANDIRECTION direction = SCANDIRECTION.IN;
                                DateTime timestmp = DateTime.Now;
                                int multiPartType = 0;
                                int partCount = 0;
                                int type = 0;
                                int size = 0;
                                string serverName = string.Empty;

                                if (p.MsgID != null)
                                    sourceMsgId = p.MsgID;
                                if (p.Received != null)
                                {
                                    timestmp = (DateTime)p.Received;
                                }
                                if (p.ID != null)
                                    itemId = p.ID;

                                if (p.Sender != null)
                                {
                                    sender.Address = p.Sender;
                                    sender.Type = AddressType.Envelope;
                                }
                                if (p.Subject != null)
                                    subject = p.Subject.ToString().Replace("<", "").Replace(">", "");
                                if (p.Module != null)
                                    type = (int)p.Module;

                                serverName = Environment.MachineName;

                                QuarantineItem item1 = new QuarantineItem();

                                // The returned stream is rewound to position 0 so the whole
                                // message is read as content.
                                quar.GetItemData(p.ID, ref itemData);
                                itemData.Position = 0;
                                using (itemData)
                                {
                                    item1.MessageId = sourceMsgId;
                                    item1.Sender = sender;
                                    item1.Subject = subject;
                                    // Guid.Parse throws when the ID is missing (itemId stays
                                    // empty) or is not a GUID; the exception reaches the page
                                    // catch and ends the run.
                                    item1.Id = Guid.Parse(itemId);
                                    item1.Direction = direction;
                                    item1.DeliveryTime = timestmp;
                                    // Scan time repeats the delivery time, and SourceId and
                                    // ThreatsPlugin repeat the module number.
                                    item1.ScanTime = item1.DeliveryTime;
                                    item1.ScanResult = 0;
                                    item1.Size = size;
                                    item1.SourceClassId = type;
                                    item1.SourceId = item1.SourceClassId;
                                    item1.Content = itemData;
                                    item1.Type = ItemType.RECEIVED;
                                    item1.MultiPartType = multiPartType;
                                    item1.PartCount = partCount;
                                    item1.ServerName = serverName;
                                    item1.ThreatsPlugin = item1.SourceId;
                                    item1.ThreatsDetail = p.ThreatReport;
                                    // Recipients is split on ';' without trimming, e.g. "a@x;b@y;"
                                    // yields three entries, the last one empty; a null Recipients
                                    // throws into the page catch.
                                    string[] recipientSp = p.Recipients.Split(';');
                                    foreach (string receipt in recipientSp)
                                    {
                                        QuarantineEmailAddress q = new QuarantineEmailAddress();
                                        q.Type = AddressType.Envelope;
                                        q.Address = receipt;
                                        item1.Recipients.Add(q);
                                    }

                                    // Local deletion happens only after the host confirms the
                                    // save. A refusal ends the whole run, so later items wait for
                                    // the next tick rather than being skipped.
                                    if (Plugin.IsSavedOnHost(null, null, item1, true))
                                    {
                                        Trace.WriteLine("Item saved on host. Deleting locally...", _cat);
                                        // An item with no recorded users is deleted once with a
                                        // null user; otherwise it is deleted once per user. A
                                        // failed delete is only traced and does not stop the run.
                                        string[] users = quar.GetQuarItemUsers(itemId);
                                        if (users == null || users.Length == 0)
                                        {
                                            bool deleted = quar.DeleteQuarItem(itemId, null);
                                            if (!deleted)
                                            {
                                                Trace.WriteLine("Error: Item saved on host. Deleting locally failed! Check the quarantine logs.", _cat);
                                            }
                                            else
                                            {
                                                Trace.WriteLine("Item saved on host. Deleting locally...ok", _cat);
                                            }
                                        }
                                        else
                                        {
                                            foreach (string user in users)
                                            {
                                                bool deleted = quar.DeleteQuarItem(itemId, user);
                                                if (!deleted)
                                                {
                                                    Trace.WriteLine("Error: Item saved on host. Deleting locally failed! Check the quarantine logs.", _cat);
                                                }
                                                else
                                                {
                                                    Trace.WriteLine("Item saved on host. Deleting locally...ok", _cat);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Trace.WriteLine("Error: Item not saved on host.", _cat);
                                        submissionSuccess = false;
                                    }
                                }
                                GC.Collect();
                                // The counter also rises for an item the host refused, but that
                                // refusal already ends the loop.
                                totalCounter++;
                            }

                            // Leaves paging after a stop request or a refused item.
                            if (!submissionSuccess)
                                break;
                        }
                        catch (Exception ex)
                        {
                            // Any exception while handling a page, such as a content fetch, GUID
                            // parse or host call failure, ends the run; items handled before it
                            // stay deleted locally.
                            Trace.WriteLine("Error: while parsing the items: " + ex, _cat);
                            submissionSuccess = false;
                            break;
                        }
                        page++;
                        if (totalCounter >= snapshot.TotalItems)
                            submissionSuccess = false;
                    }
                    // Only a concrete QuarSnapshot is disposed; a null snapshot or another
                    // IQuarSnapshot implementation is left as it is.
                    QuarSnapshot quarShot = snapshot as QuarSnapshot;
                    if (quarShot != null)
                    {
                        Trace.WriteLine("Disposing snapshot ...", _cat);
                        quarShot.Dispose();
                    }

                    Trace.WriteLine("Checking if in need of transferring local quarantine...ok", _cat);

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: CheckForResubmission() - " + ex, _cat);
            }
            finally
            {
                isInResubmission = false;
            }
        }
    }
}
