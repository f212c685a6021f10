/*
 * Moves reporting data from an Access .mdb file into a reporting writer, one property bag per
 * processed email. StartMerge works on a temporary copy of the file. It drops the copy's
 * constraints, compacts it, and then runs LoadAllDetails, which reads the users, recipients, spam
 * and malware tables into four dictionary fields and empties each table after reading it.
 * ParceAndSubmit then reads meces_processed row by row and joins each row to those dictionaries by
 * its unique GUID. It also pauses at set intervals while GetQueueSize reports a long message
 * queue. Compaction goes through the ODBC installer API.
 */
using System.Data.OleDb;
namespace ReportsMigration
{
    #region NameSpaces

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Text;
    using LANDETRO.ML.MiddleMan;
    using MailEssentials.Reporting.Model;
    using MailEssentials.Utilities.NativeWrappers;
    using MEC;
    using MEC.QAS;
    using MailEssentials.Logger;
using System.Diagnostics;
    using IPropertyBag = MailEssentials.Utilities.NativeWrappers.IPropertyBag;
    using PropertyBag = MailEssentials.Utilities.NativeWrappers.PropertyBag;

    #endregion

    /// <summary>
    /// Each instance handles one source file. Its dictionary fields are filled by LoadAllDetails
    /// and read by ParceAndSubmit, so those two methods must run in that order on the same
    /// instance.
    /// </summary>
    internal class CFirebirdMerge : IDbMerge
    {
        /// <summary>
        /// Stores only the path; no file or database work happens until StartMerge.
        /// </summary>
        public CFirebirdMerge(string srcPath)
        {
            // This field is later replaced with the path of the temporary copy, so every helper
            // that reads it works on the copy.
            this.srcDbPath = srcPath;
        }

        /// <summary>
        /// Runs the whole migration: it initializes the writer, copies the file, drops constraints,
        /// compacts, loads the lookup tables, then parses and submits. A failed writer
        /// initialization or a failed first compaction ends the run early. Any exception is printed
        /// to the console and not rethrown.
        /// </summary>
        public void StartMerge()
        {
            // Initializing middle man helper
            if (!MiddleManHelper.InitializeWriter(out this.middleManTx))
            {
                // No copy has been made yet at this point, so returning here leaves nothing to
                // clean up.
                Log.Error("Failed to initialize middle man helper...returning");
                Console.WriteLine("An error occured. Stopping Merge Process");
                return;
            }

            // Getting source DB file name
            string tempDbPath = srcDbPath.Substring(srcDbPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            // Create target DB file path
            string targetDbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + tempDbPath);

            // Example of the copy's path: a source of C:\data\reports.mdb is copied to the temp
            // folder as a new GUID followed by "reports.mdb", so repeated runs never collide on
            // the name.
            try
            {
                // Copy source DB to temp location
                Console.WriteLine("Copying DB...");
                // File.Copy without an overwrite flag throws if the target exists; the GUID prefix
                // makes that unlikely.
                File.Copy(this.srcDbPath, targetDbPath);
                // From here on every method opens the copy, so the DELETE statements in
                // LoadAllDetails never touch the original file.
                this.srcDbPath = targetDbPath;

                // The constraints are dropped first so that the later DELETE statements can empty
                // each table on its own without relationship checks between tables.
                Console.WriteLine("Dropping relationships...");
                DropRelationship();

                Console.WriteLine("Compacting DB...");
                // If compaction fails, the method returns early, but the finally block still
                // removes the temporary copy.
                if (!CompactAccessDb(this.srcDbPath))
                    return;
                // LoadAllDetails has to finish before ParceAndSubmit, because ParceAndSubmit looks
                // up recipients, users, spam and malware in the dictionaries it fills.
                LoadAllDetails();
                ParceAndSubmit();
                Console.WriteLine("Deleting copied DB...");
                // This deletes the copy on success; the finally block covers the exception and
                // early-return paths.
                File.Delete(this.srcDbPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                // This runs on every exit after the copy path is built, including the
                // compaction-failure return, so no temporary database is left behind.
                if (File.Exists(targetDbPath))
                    File.Delete(targetDbPath);
            }
        }

        /// <summary>
        /// Reads four tables from the copy into dictionaries and deletes every row from each table
        /// after reading it. The file is compacted twice along the way, once after the spam table
        /// is emptied and once after the malware table, which shrinks the copy as rows are removed.
        /// Columns are read by position because the queries use SELECT *, so the results depend on
        /// each table's column order.
        /// </summary>
        private void LoadAllDetails()
        {

            // Maps an email's unique GUID to all of its user links. One email can have several
            // senders and recipients, so each key holds a list.
            dicEmailUsers = new Dictionary<string, List<EmailUser>>();

            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                Console.WriteLine("Loading email senders and recipients...");

                conn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM meces_emailusers", conn))
                {
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Column 1 holds the GUID that ParceAndSubmit later matches against
                            // meces_processed.uniqueguid, even though the variable is called
                            // email.
                            string email = dr[1].ToString();

                            EmailUser eu = new EmailUser();

                            eu.Id = new EmailUserId();
                            eu.Id.EmailId = email;
                            // Column 0 is the user id, which is resolved to an address through
                            // dicUsers; column 2 is cast to EmailUserType.
                            eu.Id.UserId = Convert.ToInt32(dr[0]);
                            eu.Type = (EmailUserType)(Convert.ToInt32(dr[2]));

                            // Grouping by key: three rows with the same GUID produce one entry
                            // holding a list of three EmailUser objects.
                            if (dicEmailUsers.ContainsKey(email))
                            {
                                dicEmailUsers[email].Add(eu);
                            }
                            else
                            {
                                List<EmailUser> le = new List<EmailUser>();
                                le.Add(eu);
                                dicEmailUsers.Add(email, le);
                            }
                        }
                        dr.Close();
                    }
                }

                // Clean up parsed data
                using (OleDbCommand cmd = new OleDbCommand("DELETE FROM meces_emailusers", conn))
                {
                    // The table has already been read into memory, so its rows are removed from
                    // the copy to free space before compaction.
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }

            // Loading user data

            dicUsers = new Dictionary<int, string>();
            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                Console.WriteLine("Loading users...");
                conn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT id, emailaddress FROM meces_users", conn))
                {
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Column 0 is id and column 1 is emailaddress, in the order the query
                            // lists them.
                            dicUsers.Add(Convert.ToInt32(dr[0]), dr[1].ToString());
                        }

                        dr.Close();
                    }
                }

                // Clean up parsed data
                using (OleDbCommand cmd = new OleDbCommand("DELETE FROM meces_users", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }

            // Loading Spam info

            dicSpam = new Dictionary<string, List<SpamEmail>>();
            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                Console.WriteLine("Loading spam...");

                conn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM meces_spam", conn))
                {
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string email = dr[0].ToString();

                            SpamEmail spEmail = new SpamEmail();

                            spEmail.Id = new SpamEmailId();
                            spEmail.Id.EmailId = email;
                            // Spam columns are read as GUID at 0, plugin id at 1 and block reason
                            // id at 2.
                            spEmail.Id.PluginId = Convert.ToInt32(dr[1]);
                            spEmail.BlockReasonId = Convert.ToInt32(dr[2]);

                            if (dicSpam.ContainsKey(email))
                            {
                                dicSpam[email].Add(spEmail);
                            }
                            else
                            {
                                List<SpamEmail> lEm = new List<SpamEmail>();
                                lEm.Add(spEmail);
                                dicSpam.Add(email, lEm);
                            }
                        }
                        dr.Close();
                    }
                }

                // Clean up parsed data
                using (OleDbCommand cmd = new OleDbCommand("DELETE FROM meces_spam", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }

            Console.WriteLine("Compacting DB...");
            // The result is ignored here, unlike in StartMerge, so a failed compaction at this
            // point does not stop the load.
            CompactAccessDb(this.srcDbPath);

            // Loading Malware info

            dicMalware = new Dictionary<string, List<MalwareEmail>>();
            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                Console.WriteLine("Loading malware...");

                conn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM meces_malware", conn))
                {
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string email = dr[0].ToString();

                            MalwareEmail malEmail = new MalwareEmail();

                            malEmail.Id = new MalwareEmailId();
                            malEmail.Id.EmailId = email;
                            // The malware table's column order differs from the spam table's:
                            // plugin id is at index 2, the top-threat flag at 1 and the block
                            // reason id at 3.
                            malEmail.Id.PluginId = Convert.ToInt32(dr[2]);
                            malEmail.IsTopThreat = Convert.ToBoolean(dr[1]);
                            malEmail.BlockReasonId = Convert.ToInt32(dr[3]);

                            if (dicMalware.ContainsKey(email))
                            {
                                dicMalware[email].Add(malEmail);
                            }
                            else
                            {
                                List<MalwareEmail> lEm = new List<MalwareEmail>();
                                lEm.Add(malEmail);
                                dicMalware.Add(email, lEm);
                            }
                        }
                        dr.Close();
                    }
                }

                // Clean up parsed data
                using (OleDbCommand cmd = new OleDbCommand("DELETE FROM meces_malware", conn))
                {
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }

            Console.WriteLine("Compacting DB...");
            CompactAccessDb(this.srcDbPath);
        }


        /// <summary>
        /// Submits one item per row of meces_processed and adds sender, recipient and detection
        /// data from the dictionaries filled by LoadAllDetails. Each dictionary entry is removed
        /// once it has been used, so memory shrinks as the loop goes on. Progress is drawn at fixed
        /// console rows, and every EMAILS_MIGRATED_BEFORE_CHECK items the loop waits on the
        /// reporting queue's length.
        /// </summary>
        private void ParceAndSubmit()
        {
            // These are doubles so that the percentage below uses floating-point division: 250 of
            // 1000 gives 25.00 rather than an integer result.
            double totalEmails = 0;
            double currEmails = 0;

            #region Getting Total count

            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                conn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT COUNT (uniqueguid) FROM meces_processed", conn))
                {
                    // The total comes from a separate query before the main read; it is used only
                    // for the progress display.
                    totalEmails = Convert.ToInt32(cmd.ExecuteScalar());
                }
                conn.Close();
            }

            #endregion

            #region Parsing

            Console.WriteLine("Total number of emails: " + totalEmails);
            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                conn.Open();
                using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM meces_processed", conn))
                {
                    using (OleDbDataReader dr = cmd.ExecuteReader())
                    {
                        Stopwatch watch = new Stopwatch();
                        while (dr.Read())
                        {
                            // This GUID is the join key for all four dictionaries.
                            string uniqueGUID = dr["uniqueguid"].ToString();

                            // Setup CreateItem

                            IPropertyBag pb = PropertyBag.CreatePropertyBag();
                            object propValue;

                            propValue = uniqueGUID;
                            pb.Write(MEC.ItemSchema.PROPID_ItemUniqueEmailId, ref propValue);
                            propValue = dr["datetime"];
                            pb.Write(MEC.ItemSchema.PROPID_ItemScanDateTime, ref propValue);
                            propValue = dr["subject"];
                            pb.Write(MEC.ItemSchema.PROPID_ItemSubject, ref propValue);
                            propValue = dr["messageid"];
                            pb.Write(MEC.ItemSchema.PROPID_ItemMessageId, ref propValue);
                            propValue = dr["size"];
                            pb.Write(MEC.ItemSchema.PROPID_ItemSize, ref propValue);
                            propValue = dr["direction"];
                            pb.Write(MEC.ItemSchema.PROPID_ItemScanDirection, ref propValue);

                            string emailTo = string.Empty;
                            string emailFrom = string.Empty;

                            watch.Restart();
                            // An email with no recipient rows gets an empty list, so the sender
                            // and recipient stay empty strings instead of causing a lookup
                            // failure.
                            foreach (EmailUser eId in dicEmailUsers.ContainsKey(uniqueGUID) ? dicEmailUsers[uniqueGUID] : new List<EmailUser>())
                            {
                                if (eId.Type == EmailUserType.From || eId.Type == EmailUserType.Sender)
                                {
                                    // If several From or Sender rows exist, the last one read
                                    // wins. A user id missing from dicUsers throws
                                    // KeyNotFoundException, which aborts the whole loop.
                                    emailFrom = dicUsers[eId.Id.UserId];
                                }
                                else
                                {
                                    // Every other type is added to a comma-separated recipient
                                    // list: users 5 and 7 give "a@x,b@x," and the trailing comma
                                    // is removed below.
                                    emailTo += dicUsers[eId.Id.UserId] + ",";
                                }
                            }
                            watch.Stop();
                            Log.Info("Time taken to extract users: [{0}] ms", watch.ElapsedMilliseconds);

                            propValue = emailFrom;
                            pb.Write(MEC.ItemSchema.PROPID_ItemSenderEmailAddress, ref propValue);
                            if (emailTo.EndsWith(","))
                            {
                                emailTo = emailTo.Substring(0, emailTo.Length - 1);
                            }
                            propValue = emailTo;
                            pb.Write(MEC.ItemSchema.PROPID_ItemAddrTo, ref propValue);
                            dicEmailUsers.Remove(uniqueGUID);

                            // With more than one spam detection, the first detection is stored on
                            // the main bag. Each remaining detection is submitted as its own bag
                            // that carries the same email fields. An email with two plugins that
                            // blocked it therefore produces two submitted items.
                            if (dicSpam.ContainsKey(uniqueGUID) && dicSpam[uniqueGUID].Count > 0x1)
                            {
                                using (OleDbCommand subCmd = new OleDbCommand("SELECT blockreason FROM meces_blockreasons WHERE id = ?", conn))
                                {
                                    subCmd.Parameters.AddWithValue("@id", dicSpam[uniqueGUID][0].BlockReasonId);
                                    // The block reason id is turned into its text by a query on
                                    // the same open connection the outer reader is using.
                                    propValue = subCmd.ExecuteScalar().ToString();
                                    pb.Write(MEC.ItemSchema.PROPID_ReportingBlockReason, ref propValue);
                                }
                                propValue = dicSpam[uniqueGUID][0].Id.PluginId;
                                pb.Write(MEC.ItemSchema.PROPID_ReportingPluginId, ref propValue);

                                watch.Restart();
                                // The loop starts at 1 because index 0 has already been written to
                                // the main bag above.
                                for (int i = 1; i < dicSpam[uniqueGUID].Count; i++)
                                {
                                    IPropertyBag tempPb = PropertyBag.CreatePropertyBag();

                                    propValue = uniqueGUID;
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemUniqueEmailId, ref propValue);
                                    propValue = dr["datetime"];
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemScanDateTime, ref propValue);
                                    propValue = dr["subject"];
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemSubject, ref propValue);
                                    propValue = dr["messageid"];
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemMessageId, ref propValue);
                                    propValue = dr["size"];
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemSize, ref propValue);
                                    propValue = dr["direction"];
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemScanDirection, ref propValue);
                                    propValue = emailFrom;
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemSenderEmailAddress, ref propValue);
                                    propValue = emailTo;
                                    tempPb.Write(MEC.ItemSchema.PROPID_ItemAddrTo, ref propValue);

                                    using (OleDbCommand subCmd = new OleDbCommand("SELECT blockreason FROM meces_blockreasons WHERE id = ?", conn))
                                    {
                                        subCmd.Parameters.AddWithValue("@id", dicSpam[uniqueGUID][i].BlockReasonId);
                                        propValue = subCmd.ExecuteScalar().ToString();
                                        tempPb.Write(MEC.ItemSchema.PROPID_ReportingBlockReason, ref propValue);
                                    }
                                    propValue = dicSpam[uniqueGUID][i].Id.PluginId;
                                    tempPb.Write(MEC.ItemSchema.PROPID_ReportingPluginId, ref propValue);
                                    // These extra items are submitted once, without the retry loop
                                    // that the main bag uses below.
                                    this.middleManTx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)tempPb, null);

                                }
                                watch.Stop();
                                Log.Info("Time take for Spam 1: [{0}]", watch.ElapsedMilliseconds);
                                // Removing the entry after use keeps the dictionary shrinking as
                                // emails are processed.
                                dicSpam.Remove(uniqueGUID);
                            }
                            else if (dicSpam.ContainsKey(uniqueGUID) && dicSpam[uniqueGUID].Count == 0x1)
                            {
                                watch.Restart();
                                using (OleDbCommand subCmd = new OleDbCommand("SELECT blockreason FROM meces_blockreasons WHERE id = ?", conn))
                                {
                                    subCmd.Parameters.AddWithValue("@id", dicSpam[uniqueGUID][0].BlockReasonId);
                                    propValue = subCmd.ExecuteScalar().ToString();
                                    pb.Write(MEC.ItemSchema.PROPID_ReportingBlockReason, ref propValue);
                                }
                                propValue = dicSpam[uniqueGUID][0].Id.PluginId;
                                pb.Write(MEC.ItemSchema.PROPID_ReportingPluginId, ref propValue);
                                watch.Stop();
                                Log.Info("Time take for Spam 2: [{0}]", watch.ElapsedMilliseconds);
                                dicSpam.Remove(uniqueGUID);
                            }
                            else if (dicMalware.ContainsKey(uniqueGUID) && dicMalware[uniqueGUID].Count > 0x0)
                            {
                                using (ThreatReport tr = new ThreatReport())
                                {
                                    using (StringWriter sw = new StringWriter())
                                    {
                                        watch.Restart();
                                        foreach (MalwareEmail malwareEmail in dicMalware[uniqueGUID])
                                        {
                                            using (OleDbCommand subCmd = new OleDbCommand("SELECT blockreason FROM meces_blockreasons WHERE id = ?", conn))
                                            {
                                                subCmd.Parameters.AddWithValue("@id", malwareEmail.BlockReasonId);
                                                // Only the plugin id and the block reason text are
                                                // filled in for each threat row; the remaining text
                                                // fields are empty and the flag is false.
                                                tr.threat.AddthreatRow(malwareEmail.Id.PluginId, string.Empty, subCmd.ExecuteScalar().ToString(), string.Empty, string.Empty, false);
                                            }
                                        }
                                        watch.Stop();
                                        Log.Info("Time take for Malware: [{0}]", watch.ElapsedMilliseconds);

                                        tr.WriteXml(sw);
                                        propValue = sw.ToString();
                                        pb.Write(MEC.ItemSchema.PROPID_ItemThreatReport, ref propValue);
                                    }
                                }
                                dicMalware.Remove(uniqueGUID);
                            }


                            // The retry loop allows at most MAX_RETRY_LIMIT attempts. After the
                            // tenth failure count reaches 10, the loop ends with retry still true,
                            // and the email is skipped with only the logged errors.
                            bool retry;
                            int count = 0;
                            do
                            {
                                try
                                {
                                    this.middleManTx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)pb, null);
                                    retry = false;
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Failed to submit item [{0}]: {1}", uniqueGUID, ex.Message);
                                    retry = true;
                                    // Each failure, including the last one, waits 5 seconds before
                                    // the loop condition is checked.
                                    System.Threading.Thread.Sleep(5000);
                                }

                            } while (retry && ++count < MAX_RETRY_LIMIT);

                            // The progress lines are rewritten in place at fixed rows 19 to 21,
                            // not appended, so the console shows one live status block.
                            Console.SetCursorPosition(0, ROW_1);
                            // currEmails is incremented here, before it is used, so the first
                            // email shows as 1 of N.
                            double percentage = ++currEmails / totalEmails * 100;
                            Console.WriteLine("Migrating...{0:0.00}%", percentage);
                            Console.SetCursorPosition(0, ROW_2);
                            Console.WriteLine("Emails Processed: {0} of {1}", currEmails, totalEmails);

                            // Wait until the queue has free resources when it's reached 10K
                            if (currEmails % EMAILS_MIGRATED_BEFORE_CHECK == 0)
                            {
                                // GetQueueSize returns -1 when the queue or its counter is
                                // missing. That value never exceeds the limit, so in that case the
                                // loop continues without waiting.
                                int queueSize = GetQueueSize();
                                while (queueSize > 10000)
                                {
                                    Console.SetCursorPosition(0, ROW_3);
                                    Console.WriteLine("Waiting for the reporting queues to free up resources before continuing...");
                                    System.Threading.Thread.Sleep(30 * 1000); // Check every 30 seconds
                                    queueSize = GetQueueSize();
                                }
                            }
                            else
                            {
                                // This clears any leftover waiting message on the rows between
                                // checks.
                                Console.SetCursorPosition(0, ROW_3);
                                Console.WriteLine("                                                                          ");
                            }
                        }
                        dr.Close();
                    }
                }
                conn.Close();
            }

            #endregion
        }

        #region Helper Functions
        /// <summary>
        /// Returns the current message count of a private message queue on the local machine. It
        /// reads the MSMQ performance counters through WMI and returns -1 if the queue does not
        /// exist or no counter instance matches.
        /// </summary>
        private int GetQueueSize()
        {
            // The path is lowercased so that it can be compared with the lowercased counter
            // instance names below.
            string queuePath = String.Format(@"{0}\private$\gfimereportq@0", Environment.MachineName).ToLowerInvariant();

            if (System.Messaging.MessageQueue.Exists(queuePath))
            {
                // This connects to the local machine's root\CIMv2 namespace, where the formatted
                // MSMQ queue performance classes are exposed.
                string scope = string.Format(@"\\{0}\root\CIMv2", Environment.MachineName);
                ObjectQuery objQuery = new ObjectQuery(@"SELECT * FROM Win32_PerfFormattedData_msmq_MSMQQueue");

                ManagementScope mngScope = new ManagementScope(scope);

                mngScope.Connect();

                using (ManagementObjectSearcher prcObj = new ManagementObjectSearcher(mngScope, objQuery))
                using (ManagementObjectCollection results = prcObj.Get())
                {
                // The filter keeps only the counter instance whose Name matches the queue path and
                // projects its MessagesInQueue value. The query runs lazily when FirstOrDefault is
                // called.
                IEnumerable<object> matchingResult = results
                                                          .Cast<ManagementObject>()
                                                          .Where(q => q.GetPropertyValue("Name").ToString().ToLowerInvariant().Equals(queuePath))
                                                          .Select(q => q.GetPropertyValue("MessagesInQueue"));
                if (matchingResult != null)
                {
                    object result = matchingResult.FirstOrDefault();
                    if (result != null)
                    {
                        return Convert.ToInt32(result);
                    }
                }
                }
            }

            // -1 is below every threshold the caller checks, so a missing queue never causes a
            // wait.
            return -1;
        }

        /// <summary>
        /// Drops every constraint reported for the listed tables in the temporary copy so that
        /// their rows can be deleted independently later.
        /// </summary>
        private void DropRelationship()
        {
            using (OleDbConnection conn = new OleDbConnection(CFirebirdMerge.dbProvider + this.srcDbPath))
            {
                // Only these fixed table names are put into the row filter and the SQL text below.
                string[] cDbj = {"landetro_dle_db_version", "meces_emailusers", "meces_malware", "meces_spam", "meces_users", "meces_processed", "meces_blockreasons"};
                conn.Open();
                // A one-element restrictions array whose only entry is null applies no filter, so
                // the schema table lists constraint columns for every table in the file.
                DataView dv = new DataView(conn.GetOleDbSchemaTable(OleDbSchemaGuid.Constraint_Column_Usage, new object[1]));
                string cc = "ALTER TABLE ? DROP CONSTRAINT ?";
                // The placeholder text is never executed; CommandText is replaced with a concrete
                // statement before each ExecuteNonQuery, and a timeout of 0 means no time limit.
                OleDbCommand cmdX = new OleDbCommand(cc, conn);
                cmdX.CommandTimeout = 0;
                cmdX.CommandText = cc;

                // The schema has one row per constraint column, so a constraint over two columns
                // appears twice. This set makes sure each constraint name is dropped only once.
                Dictionary<string, int> dropLog = new Dictionary<string, int>();

                foreach (string dbj in cDbj)
                {
                    // The view is filtered to one table at a time, and dv.Count is read again for
                    // each table.
                    dv.RowFilter = "TABLE_NAME = '" + dbj + "'";
                    for (int i = 0; i < dv.Count; i++)
                    {
                        if (!dropLog.ContainsKey(dv[i]["CONSTRAINT_NAME"].ToString()))
                        {
                            cmdX.CommandText = "ALTER TABLE [" + dbj + "] DROP CONSTRAINT [" + dv[i]["CONSTRAINT_NAME"].ToString() + "]";
                            cmdX.ExecuteNonQuery();
                            dropLog.Add(dv[i]["CONSTRAINT_NAME"].ToString(), 1);
                        }
                    }
                }
                conn.Close();
            }
        }
        #endregion

        #region Static Funcitons
        /// <summary>
        /// Logs the first queued ODBC installer error after a failed SQLConfigDataSource call. The
        /// numeric error code is cast to SQL_Installer_Error so the log shows its symbolic name.
        /// </summary>
        private static void GetSqlInstallerError()
        {
            StringBuilder sbMessage = new StringBuilder(4096);
            int nCode = 0, pcbErrorMsg = 0;

            // Error index 1 asks for the first error record. The 4096-character buffer holds the
            // message, and its capacity is passed as the maximum length.
            SQL_RETURN_CODE ret = CFirebirdMerge.SQLInstallerError(1, ref nCode, sbMessage, sbMessage.Capacity, ref pcbErrorMsg);

            Log.Error("Return Code [{0}] Error Code [{1}]", ret, (SQL_Installer_Error)nCode);
            Log.Error("Error Message [{0}]", sbMessage.ToString());
        }

        /// <summary>
        /// Compacts an .mdb file in place through the ODBC Access driver and returns whether the
        /// installer call succeeded. On failure it logs the installer's error detail.
        /// </summary>
        private static bool CompactAccessDb(string dbPath)
        {
            Log.Info("CompactAccessDb - DB Path = [" + dbPath + "]");

            StringBuilder shortpath = new StringBuilder(2048);
            // The short 8.3 path is used because the attribute string below separates the source
            // and destination paths with a space, and short paths contain no spaces.
            GetShortPathName(dbPath, shortpath, shortpath.Capacity);

            Log.Info("CompactAccessDb - DB Path = [" + shortpath + "]");

            dbPath = shortpath.ToString();

            // COMPACT_DB is given the same path as both source and destination, so the file is
            // compacted in place. The attribute list ends with a double null, as the ODBC
            // installer expects.
            string attributes = String.Format("COMPACT_DB={0} {0}\0\0", dbPath);
            // No parent window is passed, so the call does not need a window handle.
            bool result = CFirebirdMerge.SQLConfigDataSource((IntPtr)0, 1, "Microsoft Access Driver (*.mdb)", attributes);

            if (!result)
            {
                Log.Error("CompactAccessDb - Success = [" + result + "]");
                GetSqlInstallerError();
            }
            else
            {
                Log.Info("CompactAccessDb - Success = [" + result + "]");
            }
            return result;
        }
        #endregion

        #region Variables
        /// <summary>
        /// A Jet OLE DB connection string prefix; each method appends srcDbPath to it to open the
        /// current copy.
        /// </summary>
        private const string dbProvider = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";

        /// <summary>
        /// The total number of submit attempts for each main item, including the first.
        /// </summary>
        private const int MAX_RETRY_LIMIT = 10;
        /// <summary>
        /// Fixed console rows for the progress percentage, the processed count and the queue-wait
        /// message.
        /// </summary>
        private const int ROW_1 = 19;
        private const int ROW_2 = 20;
        private const int ROW_3 = 21;
        /// <summary>
        /// The queue length is checked once every 1000 processed emails rather than after every
        /// item.
        /// </summary>
        private const int EMAILS_MIGRATED_BEFORE_CHECK = 1000;

        /// <summary>
        /// Holds the original path until StartMerge copies the file, and the temporary copy's path
        /// afterwards.
        /// </summary>
        private string srcDbPath;

        /// <summary>
        /// Set by MiddleManHelper.InitializeWriter in StartMerge and used for every submission.
        /// </summary>
        private IMiddleManTx middleManTx;
        /// <summary>
        /// Maps user id to email address; filled by LoadAllDetails.
        /// </summary>
        private Dictionary<int, string> dicUsers;
        /// <summary>
        /// Maps email GUID to its user links. ParceAndSubmit removes each entry once that email has
        /// been processed.
        /// </summary>
        private Dictionary<string, List<EmailUser>> dicEmailUsers;
        /// <summary>
        /// Maps email GUID to its spam detections, removed after use.
        /// </summary>
        private Dictionary<string, List<SpamEmail>> dicSpam;
        /// <summary>
        /// Maps email GUID to its malware detections; an entry is removed only when the malware
        /// branch handles that email.
        /// </summary>
        private Dictionary<string, List<MalwareEmail>> dicMalware;

        #endregion

        #region Declarations

        /// <summary>
        /// This static logger is shared by all instances and by the static helpers.
        /// </summary>
        public static ILoggerEx Log = LogManager.GetLogger("ReportsMigration");


        /// <summary>
        /// ODBC installer error codes numbered from 1 in declaration order, used only to name the
        /// code in the log.
        /// </summary>
        enum SQL_Installer_Error
        {
            ODBC_ERROR_GENERAL_ERR = 1,
            ODBC_ERROR_INVALID_BUFF_LEN,
            ODBC_ERROR_INVALID_HWND,
            ODBC_ERROR_INVALID_STR,
            ODBC_ERROR_INVALID_REQUEST_TYPE,
            ODBC_ERROR_COMPONENT_NOT_FOUND,
            ODBC_ERROR_INVALID_NAME,
            ODBC_ERROR_INVALID_KEYWORD_VALUE,
            ODBC_ERROR_INVALID_DSN,
            ODBC_ERROR_INVALID_INF,
            ODBC_ERROR_REQUEST_FAILED,
            ODBC_ERROR_INVALID_PATH,
            ODBC_ERROR_LOAD_LIB_FAILED,
            ODBC_ERROR_INVALID_PARAM_SEQUENCE,
            ODBC_ERROR_INVALID_LOG_FILE,
            ODBC_ERROR_USER_CANCELED,
            ODBC_ERROR_USAGE_UPDATE_FAILED,
            ODBC_ERROR_CREATE_DSN_FAILED,
            ODBC_ERROR_WRITING_SYSINFO_FAILED,
            ODBC_ERROR_REMOVE_DSN_FAILED,
            ODBC_ERROR_OUT_OF_MEM,
            ODBC_ERROR_OUTPUT_STRING_TRUNCATED
        }

        /// <summary>
        /// Return codes of SQLInstallerError, which GetSqlInstallerError writes to the log.
        /// </summary>
        enum SQL_RETURN_CODE
        {
            SQL_ERROR = -1,
            SQL_INVALID_HANDLE = -2,
            SQL_SUCCESS = 0,
            SQL_SUCCESS_WITH_INFO = 1,
            SQL_STILL_EXECUTING = 2,
            SQL_NEED_DATA = 99,
            SQL_NO_DATA = 100
        }

        /// <summary>
        /// Used with the COMPACT_DB attribute to compact an Access file; returns false on failure,
        /// and the error details are then read with SQLInstallerError.
        /// </summary>
        [DllImport("ODBCCP32.dll", CharSet = CharSet.Unicode)]
        static extern bool SQLConfigDataSource(IntPtr parent, Int32 request, string driver, String attributes);

        /// <summary>
        /// Reads a queued installer error by index into the supplied buffer and reports the message
        /// length through pcbErrorMsg.
        /// </summary>
        [DllImport("ODBCCP32.DLL", CharSet = CharSet.Unicode)]
        static extern SQL_RETURN_CODE SQLInstallerError(int iError, ref int pfErrorCode, StringBuilder lpszErrorMsg, int cbErrorMsgMax, ref int pcbErrorMsg);


        /// <summary>
        /// Fills shortPath with the 8.3 form of path, so that CompactAccessDb can pass a path
        /// without spaces.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetShortPathName(string path, StringBuilder shortPath, int shortPathLength);
        #endregion
    }
}
