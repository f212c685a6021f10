/*
 * Migrates e-mail reporting data from a SQL Server database into a MiddleMan writer, one property
 * bag per processed e-mail. StartMerge first opens the writer, then LoadAllDetails reads the
 * sender/recipient, user, spam and malware tables into in-memory dictionaries keyed by e-mail id
 * or user id. After that, ParceAndSubmit streams meces_processed, builds each bag from that row
 * plus the dictionaries, and submits it. Console progress is printed as it goes, and submission
 * pauses whenever the local report queue grows too large. The dictionaries are shared state
 * between the two phases, so LoadAllDetails must run before ParceAndSubmit.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using LANDETRO.ML.MiddleMan;
using MailEssentials.Logger;
using MailEssentials.Reporting.Model;
using MailEssentials.Utilities.NativeWrappers;
using MEC;
using MEC.QAS;
using IPropertyBag = MailEssentials.Utilities.NativeWrappers.IPropertyBag;

namespace ReportsMigration
{
    /// <summary>
    /// Implements IDbMerge by copying rows from the meces_* tables into MiddleMan submissions; a
    /// single instance holds all loaded lookup data for the duration of one merge.
    /// </summary>
    class CSqlMerge : IDbMerge 
    {
        public static ILoggerEx Log = LogManager.GetLogger("ReportsMigration");
        
        #region Private Variables
        
        /// <summary>
        /// Connection string used to open every SqlConnection in this class; each query phase opens
        /// its own connection from it.
        /// </summary>
        string sqlConn;
        /// <summary>
        /// Writer obtained in StartMerge; it stays null if initialization fails, and ParceAndSubmit
        /// assumes it is set.
        /// </summary>
        IMiddleManTx middleManTx = null;
        /// <summary>
        /// Maps a meces_users id to its email address; used to turn EmailUser user ids into address
        /// strings.
        /// </summary>
        Dictionary<int, string> dicUsers;
        /// <summary>
        /// Groups meces_emailusers rows by email id, so one e-mail can carry several
        /// senders/recipients.
        /// </summary>
        Dictionary<string,List<EmailUser>> dicEmailUsers;
        /// <summary>
        /// Groups meces_spam rows by uniqueguid; an e-mail may have more than one spam entry, each
        /// producing its own submitted item.
        /// </summary>
        Dictionary<string, List<SpamEmail>> dicSpam;
        /// <summary>
        /// Groups meces_malware rows by uniqueguid; all entries for an e-mail go into one threat
        /// report.
        /// </summary>
        Dictionary<string, List<MalwareEmail>> dicMalware;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the connection string; no database work happens until StartMerge.
        /// </summary>
        public CSqlMerge(string dbConn) 
        {
            sqlConn = dbConn;
        }
        #endregion

        #region IDbMerge Members

        /// <summary>
        /// Entry point: initializes the writer, then loads all lookup tables before streaming and
        /// submitting the processed e-mails.
        /// </summary>
        public void StartMerge()
        {
            // If the writer cannot be created, nothing is loaded or submitted and the method
            // simply returns after logging.
            if (!MiddleManHelper.InitializeWriter(out middleManTx))
            {
                Log.Error("Failed to initialize middle man helper...returning");
                Console.WriteLine("An error occured. Stopping Merge Process");
                return;
            }


            // Any exception from loading or submitting stops the whole merge and is only written
            // to the console; items already submitted stay submitted.
            try
            {
                LoadAllDetails();
                ParceAndSubmit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }          
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reads four tables completely into memory, each over its own connection, and must finish
        /// before ParceAndSubmit, which looks up every processed e-mail in these dictionaries.
        /// </summary>
        private void LoadAllDetails() 
        {
            //Sender & Recipient
            dicEmailUsers = new Dictionary<string, List<EmailUser>>();
            using (SqlConnection conn = new SqlConnection(sqlConn))
            {
                Console.WriteLine("Loading email senders and recipients...");
                conn.Open();               
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM meces_emailusers", conn)) 
                {
                    // A CommandTimeout of 0 lets SqlCommand wait indefinitely, so large full-table
                    // reads are not cut off.
                    cmd.CommandTimeout = 0; //no timeout
                    using(SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read()) 
                        {
                            try
                            {
                                string emailID = dr["emailid"].ToString();
                                EmailUser user = new EmailUser() 
                                {
                                    Id = new EmailUserId() 
                                    { 
                                        EmailId = emailID,
                                        UserId = Convert.ToInt32(dr["userid"])
                                    },

                                    Type = (EmailUserType)Convert.ToInt32(dr["type"])

                                };
                                //Add to dictionary
                                if (dicEmailUsers.ContainsKey(emailID))
                                {
                                    // Appends to the existing list for this email id; for example
                                    // two rows with the same emailid and user types Sender and
                                    // Recipient end up as one list of two entries.
                                    dicEmailUsers[emailID].Add(user);
                                }
                                else 
                                {
                                    List<EmailUser> userList = new List<EmailUser>();
                                    userList.Add(user);
                                    dicEmailUsers.Add(emailID, userList);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Prints the exception and the first three columns of the failing
                                // row, then rethrows, so a single malformed row aborts the load
                                // and therefore the merge.
                                Console.WriteLine(ex.ToString());
                                Console.WriteLine("dr[0] = " + dr[0].ToString());
                                Console.WriteLine("dr[1] = " + dr[1].ToString());
                                Console.WriteLine("dr[2] = " + dr[2].ToString());
                                throw ex;
                            }  
                        }
                        dr.Close();
                    }  
                }
                conn.Close();
            }
            //Users
            dicUsers = new Dictionary<int, string>();
            using (SqlConnection conn = new SqlConnection(sqlConn))
            { 
                Console.WriteLine("Loading users...");
                conn.Open();               
                using (SqlCommand cmd = new SqlCommand("SELECT id, emailaddress FROM meces_users", conn))
                {
                    cmd.CommandTimeout = 0; //no timeout
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read()) 
                        {
                            // Dictionary.Add throws on a repeated id, so the ids in meces_users
                            // must be unique for the load to succeed.
                            dicUsers.Add(Convert.ToInt32(dr["id"]), dr["emailaddress"].ToString());
                        }
                        dr.Close();
                    }  
                }
                conn.Close();
            }
            
            //Spam
            dicSpam = new Dictionary<string, List<SpamEmail>>();
            using (SqlConnection conn = new SqlConnection(sqlConn))
            { 
                 Console.WriteLine("Loading spam...");
                conn.Open();               
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM meces_spam", conn))
                {
                    cmd.CommandTimeout = 0; //no timeout
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {

                        // Spam rows use the same group-by-id pattern as the e-mail users, but
                        // without the per-row diagnostic catch.
                        while (dr.Read()) 
                        {
                            string emailID = dr["uniqueguid"].ToString();
                            SpamEmail spam = new SpamEmail()
                            {
                                Id = new SpamEmailId()
                                { 
                                    EmailId = emailID,
                                    PluginId = Convert.ToInt32(dr["pluginid"])
                                },
                                
                                BlockReasonId = Convert.ToInt32(dr["blockreasonid"])

                            };

                            //Add to dictionary
                            if (dicSpam.ContainsKey(emailID))
                            {
                                dicSpam[emailID].Add(spam);
                            }
                            else
                            {
                                List<SpamEmail> spamList = new List<SpamEmail>();
                                spamList.Add(spam);
                                dicSpam.Add(emailID, spamList);
                            }
                        }
                        dr.Close();
                    }  
                }
                conn.Close();
            }

            //Malware
            dicMalware = new Dictionary<string, List<MalwareEmail>>();
            using (SqlConnection conn = new SqlConnection(sqlConn))
            {
                Console.WriteLine("Loading malware...");
                conn.Open();               
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM meces_malware", conn))
                {
                    cmd.CommandTimeout = 0; //no timeout
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read()) 
                        {
                            string emailID = dr["uniqueguid"].ToString();
                            MalwareEmail malware = new MalwareEmail()
                            {
                                Id = new MalwareEmailId()
                                { 
                                    EmailId = emailID,
                                    PluginId = Convert.ToInt32(dr["pluginid"])
                                },

                                IsTopThreat = Convert.ToBoolean(dr["topthreat"]),
                                BlockReasonId = Convert.ToInt32(dr["blockreasonid"])

                            };

                            //Add to dictionary
                            if (dicMalware.ContainsKey(emailID))
                            {
                                dicMalware[emailID].Add(malware);
                            }
                            else
                            {
                                List<MalwareEmail> malwareList = new List<MalwareEmail>();
                                malwareList.Add(malware);
                                dicMalware.Add(emailID, malwareList);
                            }
                        }
                        dr.Close();
                    }  
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Streams meces_processed and, for each row, builds a bag with the scan fields, the sender
        /// and recipients, and either the spam or the malware details, then submits it with retries
        /// and updates progress.
        /// </summary>
        private void ParceAndSubmit() 
        {
            // Declared as double so the percentage below is computed in floating point.
            double total = 0;
            double processed = 0;
            //Get total            
            using(SqlConnection conn = new SqlConnection(sqlConn))
            {
                conn.Open();
                // Counts the rows up front only for the progress display; rows added between this
                // count and the main read would make the percentage pass 100.
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT (uniqueguid) FROM meces_processed", conn))
                    total = Convert.ToInt32(cmd.ExecuteScalar());
                conn.Close();
            }
            Console.WriteLine("Total number of emails: " + total);
            using (SqlConnection conn = new SqlConnection(sqlConn))
            { 
                conn.Open();               
                using (SqlCommand cmd = new SqlCommand("SELECT * FROM meces_processed", conn))
                {
                    cmd.CommandTimeout = 0; //no timeout
                    using (SqlDataReader dr = cmd.ExecuteReader()) 
                    {
                        // One stopwatch is reused to time each lookup phase for the Info log.
                        Stopwatch watch = new Stopwatch();
                        while (dr.Read()) 
                        {
                            string uniqueID = dr["uniqueguid"].ToString();
                            IPropertyBag wItem = PropertyBag.CreatePropertyBag();
                            wItem.Write(ItemSchema.PROPID_ItemUniqueEmailId, uniqueID);
                            wItem.Write(ItemSchema.PROPID_ItemScanDateTime, dr["datetime"]);
                            wItem.Write(ItemSchema.PROPID_ItemSubject, dr["subject"]);
                            wItem.Write(ItemSchema.PROPID_ItemMessageId, dr["messageid"]);
                            wItem.Write(ItemSchema.PROPID_ItemSize, dr["size"]);
                            wItem.Write(ItemSchema.PROPID_ItemScanDirection, dr["direction"]);

                            string recepient = string.Empty;
                            string sender = string.Empty;
                            
                    
                            watch.Restart();
                            // E-mails without user rows iterate over an empty list, so sender and
                            // recipient stay empty strings.
                            foreach (EmailUser item in dicEmailUsers.ContainsKey(uniqueID) ? dicEmailUsers[uniqueID] : new List<EmailUser>())
                            {
                                // Sender and LDAPAlias entries set the sender; if several exist,
                                // the last one read wins. Every other type is treated as a
                                // recipient.
                                if (item.Type == EmailUserType.Sender || item.Type == EmailUserType.LDAPAlias)
                                {
                                    // dicUsers lookups throw KeyNotFoundException when a user id
                                    // has no meces_users row, which ends the merge through
                                    // StartMerge's catch.
                                    sender = dicUsers[item.Id.UserId];
                                }
                                else 
                                {
                                    // Builds a comma-separated list; for example, users a@x and
                                    // b@x give "a@x,b@x," and the trailing comma is trimmed below.
                                    recepient = recepient + dicUsers[item.Id.UserId] + ",";
                                }
                            }

                            watch.Stop();
                            Log.Info("Time taken to extract users: [{0}] ms", watch.ElapsedMilliseconds);

                            wItem.Write(ItemSchema.PROPID_ItemSenderEmailAddress, sender);
                            if (recepient.EndsWith(","))
                            {
                                recepient = recepient.Substring(0, recepient.Length - 1);
                            }
                            wItem.Write(ItemSchema.PROPID_ItemAddrTo, recepient);
                                                        
                            // Entries are removed once used, so the dictionaries shrink as e-mails
                            // are processed.
                            dicEmailUsers.Remove(uniqueID);
                            
                            // The spam branch takes precedence: an e-mail with any spam entries
                            // never receives a threat report, because the malware branch is an
                            // else-if.
                            if (dicSpam.ContainsKey(uniqueID) && dicSpam[uniqueID].Count > 1)
                            {
                                // This runs a second command on conn while the reader on conn is
                                // still open, which SqlClient only allows when the connection
                                // string enables multiple active result sets.
                                using (SqlCommand cmdInner = new SqlCommand("SELECT blockreason FROM meces_blockreasons WHERE id = @id", conn))
                                {
                                    cmdInner.Parameters.AddWithValue("@id", dicSpam[uniqueID][0].BlockReasonId);
                                    // ExecuteScalar returns null when no block reason row matches,
                                    // and ToString on that throws.
                                    wItem.Write(ItemSchema.PROPID_ReportingBlockReason, cmdInner.ExecuteScalar().ToString());
                                }
                                wItem.Write(ItemSchema.PROPID_ReportingPluginId, dicSpam[uniqueID][0].Id.PluginId);
                                
                                watch.Restart();
                                // The first spam entry is written on the main bag, and each
                                // further entry starts at index 1 as a separate bag. For example,
                                // three entries give the main item plus two extra submissions.
                                for(int i = 1; i < dicSpam[uniqueID].Count; i++)
                                {
                
                                // Each extra bag repeats the scan fields, sender and recipients,
                                // and differs only in block reason and plugin id.
                                IPropertyBag wItemInner = PropertyBag.CreatePropertyBag();

                                    wItemInner.Write(ItemSchema.PROPID_ItemUniqueEmailId, uniqueID);
                                    wItemInner.Write(ItemSchema.PROPID_ItemScanDateTime, dr["datetime"]);
                                    wItemInner.Write(ItemSchema.PROPID_ItemSubject, dr["subject"]);
                                    wItemInner.Write(ItemSchema.PROPID_ItemMessageId, dr["messageid"]);
                                    wItemInner.Write(ItemSchema.PROPID_ItemSize, dr["size"]);
                                    wItemInner.Write(ItemSchema.PROPID_ItemScanDirection, dr["direction"]);
                                    wItemInner.Write(ItemSchema.PROPID_ItemSenderEmailAddress, sender);
                                    wItemInner.Write(ItemSchema.PROPID_ItemAddrTo, recepient);
                                    
                                    using (SqlCommand cmdInner = new SqlCommand("SELECT blockreason FROM meces_blockreasons WHERE id = @id", conn))
                                    {
                                        cmdInner.Parameters.AddWithValue("@id", dicSpam[uniqueID][i].BlockReasonId);
                                        wItemInner.Write(ItemSchema.PROPID_ReportingBlockReason, cmdInner.ExecuteScalar().ToString());
                                    }
                                    wItemInner.Write(ItemSchema.PROPID_ReportingPluginId, dicSpam[uniqueID][i].Id.PluginId);

                                    // Extra spam items are submitted once, outside the retry loop
                                    // used for the main item.
                                    middleManTx.SubmitItem(wItemInner as LANDETRO.ML.MiddleMan.IPropertyBag, null);
                                }
                                watch.Stop();
                                Log.Info("Time take for Spam 1: [{0}]", watch.ElapsedMilliseconds);
                                dicSpam.Remove(uniqueID);
                            }                            
                            else if (dicSpam.ContainsKey(uniqueID) && dicSpam[uniqueID].Count == 1) 
                            {

                                watch.Restart();
                                using (SqlCommand cmdInner = new SqlCommand("SELECT blockreason FROM meces_blockreasons WHERE id = @id", conn))
                                {
                                    cmdInner.Parameters.AddWithValue("@id", dicSpam[uniqueID][0].BlockReasonId);
                                    wItem.Write(ItemSchema.PROPID_ReportingBlockReason, cmdInner.ExecuteScalar().ToString());
                                }
                                wItem.Write(ItemSchema.PROPID_ReportingPluginId, dicSpam[uniqueID][0].Id.PluginId);
                                
                                watch.Stop();
                                Log.Info("Time take for Spam 2: [{0}]", watch.ElapsedMilliseconds);

                                dicSpam.Remove(uniqueID);
                            }
                            else if (dicMalware.ContainsKey(uniqueID) && dicMalware[uniqueID].Count > 0)
                            {
                                // All malware entries for this e-mail become rows of one
                                // ThreatReport, which is serialized as XML into a single property.
                                using (ThreatReport t = new ThreatReport())
                                {
                                    using (StringWriter stringWriter = new StringWriter()) 
                                    {
                                        watch.Restart();

                                        foreach (MalwareEmail malware in dicMalware[uniqueID])
                                        {
                                            using (SqlCommand cmdInner = new SqlCommand("SELECT blockreason FROM meces_blockreasons WHERE id = @id", conn))
                                            {
                                                cmdInner.Parameters.AddWithValue("@id", malware.BlockReasonId);
                                                // Only the plugin id and the looked-up block reason
                                                // are filled; the other columns get empty strings
                                                // and false.
                                                t.threat.AddthreatRow(malware.Id.PluginId, string.Empty, cmdInner.ExecuteScalar().ToString(), string.Empty, string.Empty, false);                        
                                            }
                                        }

                                        watch.Stop();
                                        Log.Info("Time take for Malware: [{0}]", watch.ElapsedMilliseconds);

                                        t.WriteXml(stringWriter);
                                        wItem.Write(ItemSchema.PROPID_ItemThreatReport, stringWriter.ToString());
                                    }
                                }
                                dicMalware.Remove(uniqueID);
                            }

                            // Submits the main bag up to 10 times, sleeping 5 seconds after each
                            // failure; when all attempts fail the e-mail is logged as not
                            // submitted and the loop moves on.
                            bool error = false;
                            int attempts = 0;
                            //A retry mechanism on failures submitting to the MiddleMan
                            do
                            {
                                try
                                {
                                    middleManTx.SubmitItem(wItem as LANDETRO.ML.MiddleMan.IPropertyBag, null);
                                    error = false;
                                }
                                catch (Exception ex)
                                {
                                    error = true;
                                    Log.Error("Failed to submit email " + uniqueID + " to the queue (attempt " + (attempts + 1) + "): " + ex.ToString());
                                    //5 sec sleep to wait for MiddleMan to recreate the message queue after it might have failed
                                    Thread.Sleep(5000);
                                }
                                
                                if (!error)
                                    break;
                            } while (++attempts < 10);
                            if (error)
                                Log.Error("Email " + uniqueID + " was not submitted to the queue after all attempts");
                            
                            // Progress is drawn at fixed console rows 19–21, so these calls need a
                            // console window with at least 22 rows of buffer.
                            Console.SetCursorPosition(0, 19);
                            // processed is incremented here; for example, 250 of 1000 prints
                            // "Migrating...25.00%".
                            double percent = (++processed / (double)total) * 100;
                            Console.WriteLine("Migrating...{0:0.00}%", percent);
                            Console.SetCursorPosition(0, 20);
                            Console.WriteLine("Emails Processed: {0} of {1}", processed, total);
                            //Check the queue size after every 1000 emails and pause if needed (10000 msgs in queue)
                            if (processed % 1000 == 0)
                            {
                                // Checks only when processed is a multiple of 1000, then waits in
                                // 30-second steps while the queue holds more than 10000 messages;
                                // GetQueueSize's -1 never triggers a wait.
                                while (GetQueueSize() > 10000)
                                {
                                    Console.SetCursorPosition(0, 21);
                                    Console.WriteLine("Waiting for the reporting queues to free up resources before continuing...");
                                    //Sleep for 30 seconds and then re-check the queue size
                                    Thread.Sleep(30000);
                                }
                            }
                            else
                            {
                                // Clears the waiting message on other rows by overwriting row 21
                                // with spaces.
                                Console.SetCursorPosition(0, 21);
                                Console.WriteLine("                                                                          ");
                            }
                        }                        
                        dr.Close();
                    }  
                }
                conn.Close();
            }
        }
       
        /// <summary>
        /// Returns the MessagesInQueue count of the local private queue named below, read from the
        /// WMI MSMQ performance class; it returns -1 when the queue does not exist or has no
        /// matching WMI entry.
        /// </summary>
        private int GetQueueSize()
        {
            // Lower-cased so it can be compared with the lower-cased WMI Name values below.
            string queuePath = string.Format("{0}\\private$\\gfimereportq@0", Environment.MachineName).ToLowerInvariant();
            if (System.Messaging.MessageQueue.Exists(queuePath))
            {
                // WMI namespace root\CIMv2 on the local machine, addressed by machine name.
                string machine = string.Format(@"\\{0}\root\CIMv2", Environment.MachineName);
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PerfFormattedData_msmq_MSMQQueue");
                ManagementScope scope = new ManagementScope(machine);
                scope.Connect();
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection queueObjectCollection = mos.Get())
                {
                // Filters the performance objects by case-insensitive name match and projects
                // their message counts; only the first match is used.
                var propertyValuesCollection = queueObjectCollection.Cast<ManagementObject>()
                                    .Where(q => q.GetPropertyValue("Name").ToString().ToLowerInvariant().Equals(queuePath))
                                    .Select(q=>q.GetPropertyValue("MessagesInQueue"));
                if (propertyValuesCollection != null)
                {
                    var propertyValue = propertyValuesCollection.FirstOrDefault();
                    if (propertyValue != null)
                    {
                        return Convert.ToInt32(propertyValue);
                    }
                }                
                }
            }
            return -1;
        }

        #endregion
    }
}
