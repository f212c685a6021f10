/*
 * Moves every item in the local quarantine to a central quarantine server on a recurring timer,
 * then deletes each local copy once that server has accepted it. The constructor starts the timer.
 * Each tick calls CheckForResubmission, which does nothing unless centralization is enabled and
 * the remote server is another machine. It then walks a fresh snapshot of all local items page by
 * page, sorted by short id. For each item it builds a QuarantineItem from three property sets, the
 * stored content stream and the threat report, and hands it to the plugin to save on the host. A
 * volatile flag keeps passes from overlapping, and a finally block always clears it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using SelraNix.ML.QSS;
using LANDETRO.MimeCOM;
using MailEssentials.Utilities.NativeWrappers;
using MEC.Configuration.Base;
using MEC.QAS;
using System.Configuration;
using QSSRESULT = SelraNix.ML.QSS.QSSRESULT;

namespace MEC.QAS
{
    /// <summary>
    /// QA will resubmit local quarantined items to configured host
    /// </summary>
    public class HostResubmission
    {
        /// <summary>
        /// Trace category
        /// </summary>
        private static String _cat = "QAPlugin";
        /// <summary>
        /// Set for the length of one pass so that overlapping timer ticks or direct calls return at
        /// once; volatile so that a read on another thread-pool thread sees the latest value.
        /// </summary>
        private volatile bool isInResubmission = false;

        /// <summary>
        /// Gets or sets Plugin
        /// </summary>
        public QAPlugin Plugin { get; set; }

        /// <summary>
        /// Initializes a new instance of the HostResubmission class.
        /// </summary>
        /// <param name="plugin"></param>
        public HostResubmission(QAPlugin plugin)
        {
            // CheckForResubmission reads CentralizationSettings and the helper methods through
            // this property, so it must be set before the first tick fires.
            Plugin = plugin;

            // The setting is a whole number of minutes. Without it the interval is one hour:
            // TimeSpan(0,1,0,0,0) is 1 hour, or 3,600,000 ms. A value of "15" becomes
            // TimeSpan(0,0,15,0,0), or 900,000 ms. A non-numeric value makes int.Parse throw, so
            // the constructor fails.
            String interval = ConfigurationManager.AppSettings["QASubmissionMinutes"];
            System.Timers.Timer resubmissionTimer = interval == null
                ? new System.Timers.Timer(new TimeSpan(0, 1, 0, 0, 0).TotalMilliseconds)
                : new System.Timers.Timer(new TimeSpan(0, 0, int.Parse(interval), 0, 0).TotalMilliseconds);

            // System.Timers.Timer repeats by default, so the handler runs once per interval on a
            // thread-pool thread. The first run comes one full interval after construction, not at
            // once.
            resubmissionTimer.Elapsed += resubmissionTimer_Elapsed;
            resubmissionTimer.Start();
        }

        /// <summary>
        /// Checks every x minutes for resubmission, if enabled with local quarantine 
        /// and host configured
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void resubmissionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Exceptions never reach the timer thread, because CheckForResubmission catches and
            // traces everything itself.
            CheckForResubmission();
        }

        /// <summary>
        /// Checks if ok for resubmission and resubmits local quarantined items.
        /// </summary>
        public void CheckForResubmission()
        {
            // Guards against a tick arriving while an earlier pass is still sending items; that
            // earlier pass clears the flag when it ends.
            if (isInResubmission)
            {
                Trace.WriteLine("Already in Resubmission... skipping", _cat);
                return;
            }

            isInResubmission = true;
            try
            {
                // With centralization disabled the method falls straight through to finally, so
                // nothing is moved or deleted.
                if (Plugin.CentralizationSettings.QuarantineSettings.Status ==
                    CentralizationStatus.Enabled)
                {
                    Trace.WriteLine("Checking if in need of transferring local quarantine...", _cat);

                    // Moving items to this same machine would send each item to its own store and
                    // then discard it locally. This return still runs the finally block, so the
                    // flag is cleared.
                    if (Plugin.IsLocalMachine(Plugin.CentralizationSettings.QuarantineSettings.RemoteServer))
                    {
                        Trace.WriteLine("Warning: The master is this very own server! Resubmission aborted!", _cat);
                        return;
                    }

                    QuarantineStoreServices qss = new QuarantineStoreServices();
                    Trace.WriteLine("Getting filter manager...", _cat);
                    // qmi reads item data and properties and discards items. filterManager
                    // produces the snapshots that list the items.
                    var qmi = qss.getQuarManageItem();
                    var filterManager = qss.getQuarFilterManager();
                    var remotingHelper = Plugin.GetRemotingHelperInstance();
                    Trace.WriteLine("Getting filter manager...ok", _cat);

                    Trace.WriteLine("Getting filter definition for all items...", _cat);
                    var filterDef = default(IQuarFilterDef);
                    // loadFilterDef fills filterDef through its ref argument with the stored
                    // "allitems" definition, so every local item is considered.
                    filterManager.loadFilterDef("allitems", out filterDef);
                    Trace.WriteLine("Getting filter definition for all items...ok", _cat);

                    Trace.WriteLine("Preparing to sort by id...", _cat);
                    var qspc = new QuarSortPropsCollection();
                    // Ascending short-id order keeps the item order stable between snapshots,
                    // which the page-advance rule below relies on.
                    qspc.addSortProp(new QuarSortProp("ItemIdShort", SORTDIRECTION.ASC));
                    Trace.WriteLine("Preparing to sort by id...ok", _cat);

                    // page is 1-based. It advances only when a whole page moved nothing, because
                    // items that were moved drop out of the next snapshot.
                    bool resubmitted = true;
                    int page = 1;
                    while (resubmitted)
                    {
                        Trace.WriteLine("Get quar snapshot...", _cat);
                        // A new snapshot is taken on every pass of the loop, so it reflects items
                        // discarded in the previous pass.
                        var quarSpshot = filterManager.getQuarSnapShotFromFilter(filterDef, qspc, 100);
                        int iNumPages = 0;
                        var result = quarSpshot.getNumPages(out iNumPages);
                        if (result != QSSRESULT.QSS_OK)
                        {
                            Trace.WriteLine("ERROR: Failed to get number of pages in snapshot", _cat);
                            resubmitted = false;
                            break;
                        }

                        // Zero pages means the local quarantine is empty. This is the normal way
                        // the loop ends once everything has moved. A page past the last one means
                        // only items that stay local are left.
                        if (iNumPages == 0 || page > iNumPages)
                        {
                            Trace.WriteLine("Number of pages are 0", _cat);
                            resubmitted = false;
                            break;
                        }

                        Trace.WriteLine("Get quar snapshot...ok", _cat);

                        var alMessages = new ArrayList();

                        // alMessages is filled with one Hashtable of item properties per item on
                        // the requested page.
                        result = quarSpshot.getPage(page, out alMessages);

                        if (result != QSSRESULT.QSS_OK)
                        {
                            Trace.WriteLine("ERROR: Failed to snapshot page", _cat);
                            resubmitted = false;
                            break;
                        }

                        try
                        {
                            int iCount = 0;

                            foreach (Hashtable htMessage in alMessages)
                            {
                                try
                                {
                                // A stopping plugin ends the foreach. The cleared flag then also
                                // ends the outer while through the check after the page.
                                if (Plugin.isStopping)
                                {
                                    resubmitted = false;
                                    break;
                                }

                                // If the item has no delivery time, the time of this pass is used
                                // instead.
                                DateTime deliveryTime = DateTime.Now;

                                // Every text property defaults to empty, so missing keys leave
                                // blanks rather than nulls.
                                string displayDest = String.Empty,
                                       displaySource = String.Empty,
                                       guidEntity = String.Empty,
                                       quarStoreTime = String.Empty,
                                       senderType = String.Empty,
                                       senderAddress = String.Empty,
                                       subject = String.Empty,
                                       topThreatError = String.Empty,
                                       topThreatPluginDisplayName = String.Empty ;

                                int topThreatPlugInId = 0,
                                    parentTopThreatPlugInId = 0,
                                    sourceClassId = 0;

                                string feature = String.Empty, fileName = String.Empty,fileContent = String.Empty;
								
                                if (htMessage["ItemDeliveryTime"] != null)
                                {
                                    deliveryTime = Convert.ToDateTime(htMessage["ItemDeliveryTime"]);
                                }

                                if (htMessage["ItemDisplayDstAddr"] != null)
                                {
                                    displayDest = htMessage["ItemDisplayDstAddr"].ToString();
                                }

                                if (htMessage["ItemDisplaySrcAddr"] != null)
                                {
                                    displaySource = htMessage["ItemDisplaySrcAddr"].ToString();
                                  
                                    // Keeps only the address inside the first tag such as [SMTP:
                                    // or [EX:. The closing bracket must end the string or be
                                    // followed by another tag. For "Desk [SMTP:abc]" the match is
                                    // "abc", and for "[EX:a];[SMTP:b]" it is "a". When there is no
                                    // tag, the result is empty.
                                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"((?<=(\[EX:))|(?<=(\[SMTP:))|(?<=(\[X-UPN:))|(?<=(\[X-ML:))|(?<=(\[X-DN:)))(.*?)((?=\]\s*?;?\s*?\Z)|(?=\]\s*?;?\s*?\[EX:)|(?=\]\s*?;?\s*?\[SMTP:)|(?=\]\s*?;?\s*?\[X-UPN:)|(?=\]\s*?;?\s*?\[X-ML:)|(?=\]\s*?;?\s*?\[X-DN:))");
                                    System.Text.RegularExpressions.Match match = rg.Match(displaySource);
                                    displaySource = match.Value;
                                 }

                                if (htMessage["ItemId"] != null)
                                {
                                    guidEntity = htMessage["ItemId"].ToString();
                                }

                                if (htMessage["ItemQuarStoreTime"] != null)
                                {
                                    quarStoreTime = htMessage["ItemQuarStoreTime"].ToString();
                                }

                                if (htMessage["itemsenderaddrtype"] != null)
                                {
                                    senderType = htMessage["itemsenderaddrtype"].ToString();
                                }

                                if (htMessage["itemsenderemailaddress"] != null)
                                {
                                    senderAddress = htMessage["itemsenderemailaddress"].ToString();
                                    // This uses the same tag pattern as the display source. When
                                    // no tag is found, the raw property value is used as the
                                    // sender address instead of a blank.
                                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"((?<=(\[EX:))|(?<=(\[SMTP:))|(?<=(\[X-UPN:))|(?<=(\[X-ML:))|(?<=(\[X-DN:)))(.*?)((?=\]\s*?;?\s*?\Z)|(?=\]\s*?;?\s*?\[EX:)|(?=\]\s*?;?\s*?\[SMTP:)|(?=\]\s*?;?\s*?\[X-UPN:)|(?=\]\s*?;?\s*?\[X-ML:)|(?=\]\s*?;?\s*?\[X-DN:))");
                                    System.Text.RegularExpressions.Match match = rg.Match(senderAddress);
                                    senderAddress = match.Value;
                                    if (string.IsNullOrEmpty(senderAddress.Trim()))
                                        senderAddress = htMessage["itemsenderemailaddress"].ToString();
                                }

                                if (htMessage["ItemSubject"] != null)
                                {
                                    // Angle brackets are removed from the subject before it is
                                    // sent.
                                    subject = htMessage["ItemSubject"].ToString().Replace("<", "").Replace(">", "");
                                }

                                if (htMessage["ItemTopThreatError"] != null)
                                {
                                    topThreatError = htMessage["ItemTopThreatError"].ToString();
                                }

                                if (htMessage["ItemTopThreatPlugInDisplayName"] != null)
                                {
                                    topThreatPluginDisplayName = htMessage["ItemTopThreatPlugInDisplayName"].ToString();
                                }

                                if (htMessage["ItemTopThreatPlugInId"] != null)
                                {
                                    // This is an unboxing cast, so the stored value must be a
                                    // boxed int. Any other type throws InvalidCastException, which
                                    // the per-item catch turns into skipping that item.
                                    topThreatPlugInId = (int)htMessage["ItemTopThreatPlugInId"]; //this returns int 
                                }

                                if (htMessage["ItemTopThreatParentPlugInId"] != null)
                                {
                                    parentTopThreatPlugInId = (int)htMessage["ItemTopThreatParentPlugInId"]; //this return int 
                                }
                                // Only the exact strings "1", "10" and "20" are recognized. Any
                                // other value leaves sourceClassId at 0.
                                if (htMessage[ItemSchema.PROPID_ItemSourceClassId] != null)
                                {
                                    string SourceClassIds = htMessage[ItemSchema.PROPID_ItemSourceClassId].ToString();
                                        if (SourceClassIds.Equals("1")) {
                                        sourceClassId = 1;
                                    }
                                        else if (SourceClassIds.Equals("10"))
                                    {
                                        sourceClassId = 10;
                                    }
                                        else if (SourceClassIds.Equals("20"))
                                    {
                                        sourceClassId = 20;
                                    }
                                }
                                String strIdShort = "";

                                // The short id is used only in the trace message when the content
                                // stream cannot be read.
                                if (htMessage["ItemIdShort"] != null)
                                {
                                    strIdShort = htMessage["ItemIdShort"].ToString();
                                }

                                String strFullPath = qss.getQuarManageItem().getFullFilename(guidEntity);
                                // The sending server's name goes with the item as its ServerName.
                                String mec_server = Environment.MachineName;

                                //CREATE the QuarantineItem object
                                var item = new QuarantineItem();
                                //start grabbing the stream
                                Stream stream = null;
                                // When the content cannot be read, the item is skipped and stays
                                // local. resubmitted is not cleared, so the rest of the page is
                                // still processed.
                                var result2 = qmi.getItemData(guidEntity, out stream);
                                if (result2 != QSSRESULT.QSS_OK)
                                {
                                    Trace.WriteLine("Error: Cannot get stream. Check Quar Logs. itemIdShort: " + strIdShort, _cat);
                                    continue;
                                }

                                // The stream is disposed only after IsSavedOnHost returns, because
                                // item.Content points at it during the send.
                                using (stream)
                                {
                                    stream.Position = 0;

                                    using (var managedIStream = new ManagedIStream(stream))
                                    {
                                        var htMessage1 = new Hashtable();
                                        var htMessage2 = new Hashtable();

                                        // htMessage1 supplies the sender type, scan direction,
                                        // scan result and the To/Cc lists. htMessage2 supplies the
                                        // source id, multipart type, part count and raw threat
                                        // report.
                                        qmi.getMsecItemData(guidEntity, out htMessage1);
                                        qmi.getItemProps(guidEntity, out htMessage2);

                                        // Each send gets a new MessageId, while item.Id keeps the
                                        // local item's GUID.
                                        item.MessageId = System.Guid.NewGuid().ToString("N");

                                        item.Sender = new QuarantineEmailAddress();
                                        item.Sender.Address = senderAddress;
                                        // Only the exact value "SMTP" maps to an SMTP sender.
                                        // Every other type value is treated as Exchange.
                                        if (htMessage1["itemsenderaddrtype"].ToString() == "SMTP")
                                        {
                                            item.Sender.Type = AddressType.SMTP;
                                        }
                                        else
                                        {
                                            item.Sender.Type = AddressType.Exchange;
                                        }

                                        //reset position to we start reading from a known start
                                        stream.Position = 0;
                                        item.Subject = subject;
                                        // Guid.Parse throws FormatException if ItemId was missing
                                        // and guidEntity stayed empty. That exception skips the
                                        // item through the per-item catch.
                                        item.Id = System.Guid.Parse(guidEntity);
                                        item.Direction = (SCANDIRECTION)Convert.ToInt32(htMessage1["itemscandirection"]);
                                        item.DeliveryTime = deliveryTime;
                                        item.ScanTime = deliveryTime;
                                        item.ScanResult = Convert.ToInt32(htMessage1["itemscanresult"]);
                                        // The size is the full stored content length, taken from
                                        // the stream itself rather than from a property.
                                        item.Size = stream.Length;
                                        item.SourceClassId = sourceClassId;
                                        item.SourceId = Convert.ToInt32(htMessage2[ItemSchema.PROPID_ItemSourceId]);
                                        item.Content = stream;
                                        item.Type = ItemType.Host;
                                        item.MultiPartType = Convert.ToInt32(htMessage2[ItemSchema.PROPID_ItemMultiPartType]);
                                        item.PartCount = Convert.ToInt32(htMessage2[ItemSchema.PROPID_ItemPartCount]);

                                        // The raw bytes are loaded into a ThreatReport and
                                        // serialized again, so the host receives the report's XML
                                        // form. If the property is absent, the MemoryStream
                                        // constructor throws on the null array.
                                        byte[] threatReportRawData = (byte[])htMessage2[ItemSchema.PROPID_ItemThreatReport];
                                        using (MemoryStream ms = new MemoryStream(threatReportRawData))
                                        {
                                            ThreatReport threatReport = new ThreatReport();
                                            threatReport.ReadXml(ms);
                                            item.ThreatsXML = threatReport.GetXml();
                                        }

                                        item.ServerName = mec_server;

                                        StringBuilder addresses = new StringBuilder();

                                        // Builds one ';'-separated list from To and Cc. For To
                                        // "SMTP:a;EX:b" and Cc "SMTP:c;", a ';' is appended after
                                        // To, giving "SMTP:a;EX:b;SMTP:c;". The trailing ';' is
                                        // then removed, and the split below yields three entries.
                                        // A null To appends nothing.
                                        addresses.Append(htMessage1["itemaddrto"]);

                                        // sometimes itemaddrto may not end with ';'.
                                        // for example: If there is a 3rd party pad-locking product, we will not be able to parse and filter the recipients. 
                                        //  In such case, qscore, qddr and email scan will get all the recipients, and we will be getting duplicated recipients.
                                        if (addresses.Length > 0 && addresses[addresses.Length - 1] != ';')
                                            addresses.Append(';');

                                        // Cc is optional. Without it, the list holds only the To
                                        // recipients.
                                        if (htMessage1["itemaddrcc"] != null)
                                            addresses.Append(htMessage1["itemaddrcc"]);

                                        // remove last delimiter ';'
                                        if (addresses.Length > 0 && addresses[addresses.Length - 1] == ';')
                                            addresses.Remove(addresses.Length - 1, 1);

                                        // Entries are split on ';' without trimming, so each entry
                                        // still carries its EX: or SMTP: prefix.
                                        string[] recpients = addresses.ToString().Split(';');
                                        foreach (string formatedEmail in recpients)
                                        {
                                            // The EX: prefix is matched in any case. Every other
                                            // entry is treated as SMTP. The address is lower-cased
                                            // before the prefix is removed, so "SMTP:Box@Host"
                                            // becomes "box@host".
                                            if (formatedEmail.StartsWith("EX:", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                QuarantineEmailAddress recipient = new QuarantineEmailAddress();
                                                recipient.Type = AddressType.Exchange;
                                                recipient.Address = formatedEmail.ToLowerInvariant().Replace("ex:", string.Empty);
                                                item.Recipients.Add(recipient);
                                            }
                                            else
                                            {
                                                QuarantineEmailAddress recipient = new QuarantineEmailAddress();
                                                recipient.Type = AddressType.SMTP;
                                                recipient.Address = formatedEmail.ToLowerInvariant().Replace("smtp:", string.Empty);
                                                item.Recipients.Add(recipient);
                                            }
                                        }

                                        string errMsg;

                                        // The local copy is discarded only when the host reports
                                        // the item saved. Otherwise it stays in the local
                                        // quarantine for a later tick.
                                        if (Plugin.IsSavedOnHost(out errMsg, null, null, item, true))
                                        {
                                            Trace.WriteLine("Item saved on host. Deleting locally...", _cat);

                                            // A failed discard leaves the item both on the host
                                            // and locally. It is not counted as moved.
                                            QSSRESULT qssRes = qmi.discardItem(guidEntity);

                                            if (qssRes != QSSRESULT.QSS_OK)
                                            {
                                                Trace.WriteLine(
                                                    "Error: Item saved on host. Deleting locally failed! Check the quarantine logs.",
                                                    _cat);
                                            }
                                            else
                                            {
                                                Trace.WriteLine("Item saved on host. Deleting locally...ok", _cat);
                                                // Counts items actually removed from this page, and
                                                // drives the page-advance decision below.
                                                iCount++;
                                            }
                                        }
                                        else
                                        {
                                            Trace.WriteLine("Error: Item not saved on host.", _cat);
                                            // A failed save does not stop the rest of this page.
                                            // It only ends the outer loop after the page is done.
                                            resubmitted = false;
                                        }
                                    }
                                }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine("Error: while parsing the item: " + ex, _cat);
                                }
                            }

                            // When a page had items but none were removed, they would fill the
                            // same page again in the next snapshot. Moving on to the next page
                            // avoids retrying them forever. For example, 100 items with 0 removed
                            // means page 2 is read next.
                            if (alMessages.Count > 0 && iCount == 0)
                                page++;

                            // Stops the pass after a stop request or a failed save, leaving the
                            // remaining items for the next tick.
                            if (!resubmitted)
                                break;
                        }
                        catch (Exception ex)
                        {
                            // Any other exception while handling the page ends the whole pass.
                            // Items not yet handled stay local until the next tick.
                            Trace.WriteLine("Error: while parsing the items: " + ex, _cat);
                            resubmitted = false;
                            break;
                        }

                    } // Loop :)

                    // This message is reached only when the loop ends without an exception,
                    // including when the quarantine was already empty.
                    Trace.WriteLine("Checking if in need of transferring local quarantine...ok", _cat);
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the page loop, such as loading the filter or taking a
                // snapshot, so nothing escapes to the timer thread.
                Trace.WriteLine("Error: CheckForResubmission() - " + ex, _cat);
            }
            finally
            {
                // Clears the flag on every exit path, including the early return for a local
                // master, so the next tick can run.
                isInResubmission = false;
            }
        }

        /// <summary>
        /// Helper function to retrieve mime headers
        /// </summary>
        /// <param name="mimeEntity">The imime entity</param>
        /// <param name="sHeader">The name of the header to retrieve</param>
        /// <returns>The header value, null if header not found or is empty</returns>
        private string GetMIMEHeader(IMimeEntity mimeEntity, string sHeader)
        {
            // Returns the first value of the named header. It returns null when the entity is
            // null, the header is absent, its first entry is null or its value is empty, and
            // GetHeader is called once for each check.
            if (mimeEntity != null && mimeEntity.GetHeader(sHeader) != null &&
                mimeEntity.GetHeader(sHeader)[0] != null)
            {
                string strVal = mimeEntity.GetHeader(sHeader)[0].Value;
                if (!string.IsNullOrEmpty(strVal))
                    return strVal;
            }
            return null;
        }
    }
}
