/*
 * Moves email records from the meces_processed table into the reporting pipeline. It builds one
 * property bag per row and submits it through middleManTx. Derived classes supply the connection,
 * commands and reader, and must fill the four dictionaries before ParseAndSubmit runs, since every
 * row is looked up in them by its uniqueguid. For each row the code copies the scan fields,
 * resolves sender and recipients, adds either spam block reasons or a malware threat report, and
 * submits with retries. Progress is drawn at fixed console rows, and every 1000 rows the run
 * pauses while the local reporting queue, read through WMI, holds more than 10000 messages.
 */
using LANDETRO.ML.MiddleMan;
using MailEssentials.Logger;
using MailEssentials.Reporting.Model;
using MailEssentials.Utilities.NativeWrappers;
using MEC;
using MEC.QAS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Messaging;
using System.Text;
using System.Threading;
using IPropertyBag = MailEssentials.Utilities.NativeWrappers.IPropertyBag;

namespace ReportsMigration
{
    internal abstract class DbServerMergeBase : IDbMerge
    {
        /// <summary>
        /// Receives only the per-row timing messages written by ParseAndSubmit.
        /// </summary>
        private static readonly ILoggerEx Log = LogManager.GetLogger("ReportsMigration");

        /// <summary>
        /// Transaction every built bag is submitted through; it must be set before ParseAndSubmit
        /// runs.
        /// </summary>
        protected IMiddleManTx middleManTx;
        /// <summary>
        /// Maps a user id to the address string that is written as the sender or appended to the
        /// recipient list; a missing id throws when a row references it.
        /// </summary>
        protected Dictionary<int, string> dicUsers;
        /// <summary>
        /// Keyed by the email's uniqueguid; each row's entry is removed once used, so a later row
        /// with the same id would find no users.
        /// </summary>
        protected Dictionary<string, List<EmailUser>> dicEmailUsers;
        /// <summary>
        /// Keyed by uniqueguid; the list length decides whether a row gets one block reason or also
        /// has extra duplicate bags submitted.
        /// </summary>
        protected Dictionary<string, List<SpamEmail>> dicSpam;
        /// <summary>
        /// Keyed by uniqueguid; consulted only when the row has no spam entry with at least one
        /// item.
        /// </summary>
        protected Dictionary<string, List<MalwareEmail>> dicMalware;

        public abstract void StartMerge();

        /// <summary>
        /// Called twice by ParseAndSubmit, which opens and disposes each result, so every call must
        /// return a new, unopened connection.
        /// </summary>
        protected abstract IDbConnection GetConnection();

        protected abstract IDbCommand GetCommand(string query, IDbConnection dbConnection);

        protected abstract IDbCommand GetCommand(string query, IDbConnection dbConnection, int timeout);

        protected abstract IDataReader ExecuteReader(IDbCommand command);

        /// <summary>
        /// Counts the rows first so progress can be shown as a percentage. It then streams every
        /// row through a single reader and submits one bag per row. A row with several spam entries
        /// yields extra bags as well.
        /// </summary>
        protected void ParseAndSubmit()
        {
            int totalEmails;
            int processedEmails = 0;
            // The count runs on its own short-lived connection, which is closed before the
            // long-running full read begins.
            using (IDbConnection dbConnection = GetConnection())
            {
                dbConnection.Open();
                using (IDbCommand cmd = GetCommand("SELECT COUNT (uniqueguid) FROM meces_processed", dbConnection))
                {
                    totalEmails = Convert.ToInt32(cmd.ExecuteScalar());
                }
                dbConnection.Close();
            }
            Console.WriteLine("Total number of emails: " + totalEmails);

            using (IDbConnection dbConnection = GetConnection())
            {
                dbConnection.Open();
                // The full table scan passes 0 as the timeout, unlike the count query, which uses
                // the two-argument overload.
                using (IDbCommand cmd = GetCommand("SELECT * FROM meces_processed", dbConnection, 0))
                {
                    using (IDataReader dataReader = ExecuteReader(cmd))
                    {
                        // One stopwatch is reused and restarted around each phase only to log how
                        // long that phase took.
                        Stopwatch timer = new Stopwatch();

                        while (dataReader.Read())
                        {
                            #region SendReportingData

                            string uniqueId = dataReader["uniqueguid"].ToString();

                            IPropertyBag bag = PropertyBag.CreatePropertyBag();
                            object value = uniqueId;
                            bag.Write(ItemSchema.PROPID_ItemUniqueEmailId, ref value);
                            value = dataReader["datetime"];
                            bag.Write(ItemSchema.PROPID_ItemScanDateTime, ref value);
                            value = dataReader["subject"];
                            bag.Write(ItemSchema.PROPID_ItemSubject, ref value);
                            value = dataReader["messageid"];
                            bag.Write(ItemSchema.PROPID_ItemMessageId, ref value);
                            value = dataReader["size"];
                            bag.Write(ItemSchema.PROPID_ItemSize, ref value);
                            value = dataReader["direction"];
                            bag.Write(ItemSchema.PROPID_ItemScanDirection, ref value);
                            string internalSender = string.Empty;
                            StringBuilder recipientString = new StringBuilder();
                            timer.Restart();
                            // Rows without an entry in dicEmailUsers iterate an empty list,
                            // leaving the sender empty and the recipient string empty.
                            foreach (EmailUser emailUser in dicEmailUsers.ContainsKey(uniqueId) ? dicEmailUsers[uniqueId] : new List<EmailUser>())
                            {
                                if ((emailUser.Type == EmailUserType.EmailSender || emailUser.Type == EmailUserType.IISSender))
                                {
                                    // If a row has several sender-type users, the last one
                                    // enumerated wins.
                                    internalSender = dicUsers[emailUser.Id.UserId];
                                }
                                else
                                {
                                    recipientString.Append(string.Format("{0},", dicUsers[emailUser.Id.UserId]));
                                }
                            }
                            timer.Stop();

                            Log.Info("Time taken to extract users: [{0}] ms", timer.ElapsedMilliseconds);

                            value = internalSender;
                            bag.Write(ItemSchema.PROPID_ItemSenderEmailAddress, ref value);

                            // Strips the trailing separator, so users "a" and "b" give "a,b," and
                            // then "a,b".
                            if (recipientString.Length > 0 && recipientString[recipientString.Length - 1] == ',')
                            {
                                recipientString.Length--;
                            }
                            value = recipientString.ToString();
                            bag.Write(ItemSchema.PROPID_ItemAddrTo, ref value);

                            dicEmailUsers.Remove(uniqueId);

                            // With two or more spam entries, entry 0 fills the main bag. Entries 1
                            // onward each go into a separate copy of the row's fields, which is
                            // submitted at once. For three entries, two extra bags are sent before
                            // the main one.
                            if (dicSpam.ContainsKey(uniqueId) && dicSpam[uniqueId].Count > 1)
                            {
                                // The block-reason text is looked up on the same connection whose
                                // reader is still open, one query per spam or malware entry.
                                using (IDbCommand cmdBlockReasons = GetCommand(string.Format("SELECT blockreason FROM meces_blockreasons WHERE id = {0}", dicSpam[uniqueId][0].BlockReasonId), dbConnection))
                                {
                                    value = cmdBlockReasons.ExecuteScalar().ToString();
                                    bag.Write(ItemSchema.PROPID_ReportingBlockReason, ref value);
                                }
                                value = dicSpam[uniqueId][0].Id.PluginId;
                                bag.Write(ItemSchema.PROPID_ReportingPluginId, ref value);

                                timer.Restart();
                                for (int i = 1; i < dicSpam[uniqueId].Count; i++)
                                {
                                    IPropertyBag dupBag = PropertyBag.CreatePropertyBag();
                                    value = uniqueId;
                                    dupBag.Write(ItemSchema.PROPID_ItemUniqueEmailId, ref value);
                                    value = dataReader["datetime"];
                                    dupBag.Write(ItemSchema.PROPID_ItemScanDateTime, ref value);
                                    value = dataReader["subject"];
                                    dupBag.Write(ItemSchema.PROPID_ItemSubject, ref value);
                                    value = dataReader["messageid"];
                                    dupBag.Write(ItemSchema.PROPID_ItemMessageId, ref value);
                                    value = dataReader["size"];
                                    dupBag.Write(ItemSchema.PROPID_ItemSize, ref value);
                                    value = dataReader["direction"];
                                    dupBag.Write(ItemSchema.PROPID_ItemScanDirection, ref value);
                                    value = internalSender;
                                    dupBag.Write(ItemSchema.PROPID_ItemSenderEmailAddress, ref value);
                                    value = recipientString.ToString();
                                    dupBag.Write(ItemSchema.PROPID_ItemAddrTo, ref value);
                                    using (IDbCommand cmdBlockReasons = GetCommand(string.Format(
                                                                                      "SELECT blockreason FROM meces_blockreasons WHERE id = {0}",
                                                                                      dicSpam[uniqueId][i].BlockReasonId), dbConnection))
                                    {
                                        value = cmdBlockReasons.ExecuteScalar().ToString();
                                        dupBag.Write(ItemSchema.PROPID_ReportingBlockReason, ref value);
                                    }
                                    value = dicSpam[uniqueId][i].Id.PluginId;
                                    dupBag.Write(ItemSchema.PROPID_ReportingPluginId, ref value);
                                    // Duplicate bags are submitted once, without the retry loop
                                    // used for the main bag.
                                    middleManTx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)dupBag, null);
                                }
                                timer.Stop();

                                Log.Info("Time take for Spam 1: [{0}]", timer.ElapsedMilliseconds);

                                // Removing the entry frees memory as the migration advances and
                                // stops a repeated uniqueguid from reusing it.
                                dicSpam.Remove(uniqueId);
                            }
                            else if (dicSpam.ContainsKey(uniqueId) && dicSpam[uniqueId].Count == 1)
                            {
                                timer.Restart();
                                using (IDbCommand cmdBlockReasons = GetCommand(string.Format("SELECT blockreason FROM meces_blockreasons WHERE id = {0}", dicSpam[uniqueId][0].BlockReasonId), dbConnection))
                                {
                                    value = cmdBlockReasons.ExecuteScalar().ToString();
                                    bag.Write(ItemSchema.PROPID_ReportingBlockReason, ref value);
                                }
                                value = dicSpam[uniqueId][0].Id.PluginId;
                                bag.Write(ItemSchema.PROPID_ReportingPluginId, ref value);
                                timer.Stop();

                                Log.Info("Time take for Spam 2: [{0}]", timer.ElapsedMilliseconds);

                                dicSpam.Remove(uniqueId);
                            }
                            else if (dicMalware.ContainsKey(uniqueId) && dicMalware[uniqueId].Count > 0)
                            {
                                // Each malware entry becomes one threat row holding its plugin id
                                // and block-reason text. The whole report is then serialized to
                                // XML and stored as a single property.
                                using (ThreatReport threatReport = new ThreatReport())
                                {
                                    using (StringWriter stringWriter = new StringWriter())
                                    {
                                        timer.Restart();
                                        foreach (MalwareEmail email in dicMalware[uniqueId])
                                        {
                                            using (IDbCommand cmdBlockReasons = GetCommand(string.Format("SELECT blockreason FROM meces_blockreasons WHERE id = {0}", email.BlockReasonId), dbConnection))
                                            {
                                                threatReport.threat.AddthreatRow(email.Id.PluginId, string.Empty, cmdBlockReasons.ExecuteScalar().ToString(), string.Empty, string.Empty, false);
                                            }
                                        }
                                        timer.Stop();

                                        Log.Info("Time take for Malware: [{0}]", timer.ElapsedMilliseconds);

                                        threatReport.WriteXml(stringWriter);
                                        value = stringWriter.ToString();
                                        bag.Write(ItemSchema.PROPID_ItemThreatReport, ref value);
                                    }
                                }
                                dicMalware.Remove(uniqueId);
                            }

                            // Tries the submit up to 10 times, sleeping 5 seconds after each
                            // failure. After the tenth failure the row is skipped and migration
                            // continues.
                            int retryCount = 0;
                            while (true)
                            {
                                try
                                {
                                    middleManTx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)bag, null);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("Exception occurred on SubmitItem. Exception:{0}", ex);
                                    Thread.Sleep(5000);
                                }
                                if (++retryCount >= 10)
                                    break;
                            }
                            #endregion

                            // Progress lines overwrite rows 19 to 21 in place instead of
                            // scrolling; for 250 of 1000 rows this shows 25.00%.
                            Console.SetCursorPosition(0, 19);
                            double fPercent = (++processedEmails * 1.0) / totalEmails * 100.0;
                            Console.WriteLine("Migrating...{0:0.00}%", fPercent);
                            Console.SetCursorPosition(0, 20);
                            Console.WriteLine(string.Format("Emails Processed: {0} of {1}", processedEmails, totalEmails));
                            // Every 1000th row checks the queue backlog and blocks in 30-second
                            // steps while it exceeds 10000. A result of -1 from GetQueueSize never
                            // blocks.
                            if (processedEmails % 1000 == 0)
                            {
                                while (GetQueueSize() > 10000)
                                {
                                    Console.SetCursorPosition(0, 21);
                                    Console.WriteLine("Waiting for the reporting queues to free up resources before continuing...");
                                    Thread.Sleep(30 * 1000);
                                }
                            }
                            else
                            {
                                // Overwrites row 21 with spaces so a leftover waiting message
                                // disappears once processing resumes.
                                Console.SetCursorPosition(0, 21);
                                Console.WriteLine(new string(' ', 74));
                            }
                        }

                        dataReader.Close();
                    }
                }
                dbConnection.Close();
            }
        }

        /// <summary>
        /// Returns the MessagesInQueue count for the local private reporting queue, or -1 when the
        /// queue does not exist or WMI returns no matching entry.
        /// </summary>
        private static int GetQueueSize()
        {
            // Lowercased so it can be compared against the WMI queue names, which are lowercased
            // the same way below.
            string queueName = string.Format("{0}\\private$\\gfimereportq@0", Environment.MachineName).ToLowerInvariant();
            if (MessageQueue.Exists(queueName))
            {
                string scope = string.Format(@"\\{0}\root\CIMv2", Environment.MachineName);
                // Reads the formatted MSMQ performance counters for every queue on this machine,
                // then filters them in memory by name.
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PerfFormattedData_msmq_MSMQQueue");
                ManagementScope managementScope = new ManagementScope(scope);
                managementScope.Connect();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    // Takes the first queue whose name matches; a missing match leaves size null,
                    // and the method falls through to -1.
                    object size = results
                        .Cast<ManagementObject>()
                        .Where(q => q.GetPropertyValue("Name").ToString().ToLowerInvariant().Equals(queueName))
                        .Select(q => q.GetPropertyValue("MessagesInQueue"))
                        .FirstOrDefault();

                    if (size != null)
                    {
                        return Convert.ToInt32(size);
                    }
                }
            }
            return -1;
        }
    }
}
