/*
 * Merges several pwlbl*.xml files in one folder into a single pwlbl.xml. The first file found is
 * loaded into a keyed six-table DataSet, and a PWLBL_Data object wraps that DataSet as the merge
 * target. Every other file is then read in three phases, each run on worker threads that
 * StartMerge polls until all have ended. First, users and emails are added by SID and address.
 * Next, whitelist, blacklist and their delete lists are copied after each file's own IDs are
 * translated into the target's IDs. Last, the two delete lists are applied. All workers share the
 * one data field, and the phases must run in this order because the list phase looks up IDs that
 * the first phase added; the result, or the first file alone when no other file has users, is
 * saved and the inputs are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Threading;

using LANDETRO.Common;

namespace NPWLBL_DBHandler
{
    /// <summary>
    /// Keeps no state between calls except data, which StartMerge replaces on each run that has
    /// more than one file.
    /// </summary>
    class CMergePWLBL
    {
        /// <summary>
        /// Pause in milliseconds that the user and email workers take every 100 rows, so a table of
        /// 250 rows costs two one-second pauses.
        /// </summary>
        private const int m_sleepTime1 = 1000;
        /// <summary>
        /// Pause in milliseconds that the four list workers take every m_sleepFrequency rows; with
        /// 10, a list of 25 rows pauses twice, six seconds in all.
        /// </summary>
        private const int m_sleepTime2 = 3000;
        /// <summary>
        /// Row count between pauses for the list workers only; the user and email workers use a
        /// fixed 100 instead.
        /// </summary>
        private const int m_sleepFrequency = 10;

        /// <summary>
        /// Trace category passed with most trace lines here.
        /// </summary>
        private const string cmCategory = "PWLBL-DBHandling";

        /// <summary>
        /// Merge target shared by every worker thread that StartMerge starts; it wraps the DataSet
        /// loaded from the first file and is what gets saved.
        /// </summary>
        private PWLBL_Data data;
        
		public CMergePWLBL()
		{
		}

        /// <summary>
        /// Looks only in xmlPath itself and does nothing when no file matches. The output name
        /// pwlbl.xml matches the same pattern, so a previous result becomes one of the inputs on
        /// the next call.
        /// </summary>
        public void StartMerge(string xmlPath, DirectoryListener dirListener)
        {
            string[] xmlFiles = Directory.GetFiles(xmlPath, "pwlbl*.xml");
            if (xmlFiles.Length > 0)
            {
                // show the files
                foreach (string xmlFile in xmlFiles)
                    System.Diagnostics.Trace.WriteLine("Xml Files - "+xmlFile, cmCategory );

                // With one file there is nothing to merge, so the file is only renamed to the
                // output name.
                if (xmlFiles.Length == 1)
                {
                    //Move the file to the xml path and return
                    File.Move(xmlFiles[0], xmlPath + "\\pwlbl.xml");
                    return;
                }
                    
                    #region Creation of DataSets
                    // The target schema is built before the first file is read so that its rows
                    // land in typed int and string columns with keys, rather than in a schema
                    // inferred from the XML.
                    DataSet dsExist = new DataSet("PWLBL");
                    
                    dsExist.Tables.Add(new DataTable("Users"));
                    dsExist.Tables.Add(new DataTable("Emails"));
                    dsExist.Tables.Add(new DataTable("Whitelist"));
                    dsExist.Tables.Add(new DataTable("Blacklist"));
                    dsExist.Tables.Add(new DataTable("Whitelist_Delete"));
                    dsExist.Tables.Add(new DataTable("Blacklist_Delete"));

                    // first table Users
                    DataColumnCollection dc = dsExist.Tables["Users"].Columns;

                    // ID (int32)
                    // Sid (varchar)
                    dc.AddRange(new DataColumn[]{new DataColumn("UserID", typeof(int)),
                                                 new DataColumn("Sid", typeof(string))});

                    // second table Emails
                    dc = dsExist.Tables["Emails"].Columns;

                    // ID (int32)
                    // Email (varchar)
                    dc.AddRange(new DataColumn[]{new DataColumn("EmailID", typeof(int)),
                                                 new DataColumn("EmailAddress", typeof(string))});

                    // third table Whitelist
                    dc = dsExist.Tables["Whitelist"].Columns;

                    // EmailID (int32)
                    // UserID (int32)
                    dc.AddRange(new DataColumn[] { new DataColumn("EmailID", typeof(int)),
                                                 new DataColumn("UserID", typeof(int))});
                    
                    // fourth table Blacklist
                    dc = dsExist.Tables["Blacklist"].Columns;

                    // EmailID (int32)
                    // UserID (int32)
                    dc.AddRange(new DataColumn[] { new DataColumn("EmailID", typeof(int)),
                                                 new DataColumn("UserID", typeof(int))});

                    // fifth table Whitelist_Delete
                    dc = dsExist.Tables["Whitelist_Delete"].Columns;

                    // EmailID (int32)
                    // UserID (int32)
                    dc.AddRange(new DataColumn[] { new DataColumn("EmailID", typeof(int)),
                                                 new DataColumn("UserID", typeof(int))});

                    // sixth table Blacklist_Delete
                    dc = dsExist.Tables["Blacklist_Delete"].Columns;

                    // EmailID (int32)
                    // UserID (int32)
                    dc.AddRange(new DataColumn[] { new DataColumn("EmailID", typeof(int)),
                                                 new DataColumn("UserID", typeof(int))});

                    // These keys forbid two users or two emails with the same ID, and a repeated
                    // (EmailID, UserID) pair in any of the four list tables.
                    dsExist.Tables["Users"].PrimaryKey = new DataColumn[] {dsExist.Tables["Users"].Columns[0]};
                    dsExist.Tables["Emails"].PrimaryKey = new DataColumn[] { dsExist.Tables["Emails"].Columns[0] };
                    dsExist.Tables["Whitelist"].PrimaryKey = new DataColumn[] { dsExist.Tables["Whitelist"].Columns[0], dsExist.Tables["Whitelist"].Columns[1] };
                    dsExist.Tables["Blacklist"].PrimaryKey = new DataColumn[] { dsExist.Tables["Blacklist"].Columns[0], dsExist.Tables["Blacklist"].Columns[1] };
                    dsExist.Tables["Whitelist_Delete"].PrimaryKey = new DataColumn[] { dsExist.Tables["Whitelist_Delete"].Columns[0], dsExist.Tables["Whitelist_Delete"].Columns[1] };
                    dsExist.Tables["Blacklist_Delete"].PrimaryKey = new DataColumn[] { dsExist.Tables["Blacklist_Delete"].Columns[0], dsExist.Tables["Blacklist_Delete"].Columns[1] };

                    // Whichever path GetFiles returns first becomes the base, and every other file
                    // is merged into it.
                    dsExist.ReadXml(xmlFiles[0]);

                    // Create the data class
                    data = new PWLBL_Data();
                    data.MergedData = dsExist;

                    // Sized for the most threads one phase can start, which is up to four per
                    // extra file in the list phase. For example, 3 files give (3-1)*4 = 8, and 2
                    // files give the default 4, which the formula would also give.
                    int TotalThreads = 4;
			        if ( xmlFiles.Length > 2 )
				        TotalThreads = (xmlFiles.Length-1) * 4;

                    Thread[] threads = new Thread[TotalThreads];

                    // initialize N-Threads to compare each child separately
                    // start the threads now
                    int maxThread = -1;

                    // Phase one reads each extra file with an inferred schema and adds its users
                    // and emails to data by value, so the list phase can resolve them to IDs in
                    // data.
                    for (int i = 1; i < xmlFiles.Length; i++)
                    {
                        DataSet ds = new DataSet ();
                        ds.ReadXml(xmlFiles[i]);
                        System.Diagnostics.Trace.WriteLine("Checking file: [" + xmlFiles[i] + "]", cmCategory );
                        if (ds.Tables["Users"] != null)
                            if (ds.Tables["Users"].Rows.Count > 0)
                            {
                                threads[++maxThread] = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(CheckUsers));
                                threads[maxThread].Start(ds.Tables["Users"]);

                                // Emails are taken only from a file whose Users table has rows; a
                                // file with emails but no users adds none.
                                if (ds.Tables["Emails"] != null)
                                if (ds.Tables["Emails"].Rows.Count > 0)
                                {
                                    threads[++maxThread] = new Thread(new ParameterizedThreadStart(CheckEmails));
                                    threads[maxThread].Start(ds.Tables["Emails"]);
                                }
                            }

                    }
                    // No extra file had any users, so nothing is merged and the first file's
                    // content is written out as the result.
                    if (maxThread == -1)
                    {
                        System.Diagnostics.Trace.WriteLine("There is not enough data to synchronize (PWLBL disabled?)...returning", cmCategory);
                        System.Diagnostics.Trace.WriteLine("Saving the unmerged xml to: " + xmlPath + "\\pwlbl.xml", cmCategory);

                        // The output path is left out of the deletion below because pwlbl.xml
                        // matches the search pattern and may itself have been one of the inputs.
                        data.SaveXml(xmlPath + "\\pwlbl.xml");
                        // Lets erase the files, since we already check directory content
                        foreach (string FileName in xmlFiles)
                            if (!string.Equals(Path.GetFullPath(FileName), Path.GetFullPath(xmlPath + "\\pwlbl.xml"), StringComparison.OrdinalIgnoreCase))
                                File.Delete(FileName);

                        return;
                    }

                    // Main thread closing code
                    System.Diagnostics.Trace.WriteLine("Users and Emails threads created...Waiting for them to finish...", cmCategory);
                    // Joins by polling IsAlive every two seconds. The list phase must not start
                    // until every user and email is in data, or its ID lookups would miss them.
                    for (int i = 0; i <= maxThread; i++)
                    {
                        while (threads[i].IsAlive)
                            Thread.Sleep(2000);
                    }

                    System.Diagnostics.Trace.WriteLine("Threads Closed", cmCategory);
                    // lets free couple of unused vars and do the rest
                    System.GC.Collect();

                    // The thread array is reused from index zero for the next phase.
                    maxThread = -1;

                    #endregion

                    #region Checking Files
                    // Phase two reads each extra file again and starts one worker for each list
                    // table present in it, up to four per file.
                    for (int i = 1; i < xmlFiles.Length; i++)
                    {

                        // If we are in the second level of merge
                        DataSet dsComp = new DataSet();

                        dsComp.ReadXml(xmlFiles[i]);
                        System.Diagnostics.Trace.WriteLine("StartMerge() - XmlFile = " + xmlFiles[i], cmCategory);
                        if (dsComp.Tables["Whitelist"] != null)
                        {
                            threads[++maxThread] = new Thread(new ParameterizedThreadStart(CheckWhitelist));
                            threads[maxThread].Start(dsComp);
                            System.Diagnostics.Trace.WriteLine("StartMerge() - Started Whitelist", cmCategory);
                        }
                        
                        // The Whitelist worker is given dsComp itself while the other three get
                        // copies, so no two concurrent workers share one DataSet instance.
                        if (dsComp.Tables["Blacklist"] != null)
                        {
                            threads[++maxThread] = new Thread(new ParameterizedThreadStart(CheckBlacklist));
                            threads[maxThread].Start(dsComp.Copy());
                            System.Diagnostics.Trace.WriteLine("StartMerge() - Started Blacklist", cmCategory);
                        }
                        
                        if (dsComp.Tables["Whitelist_Delete"] != null)
                        {
                            threads[++maxThread] = new Thread(new ParameterizedThreadStart(CheckWhitelistDelete)); ;
                            threads[maxThread].Start(dsComp.Copy());
                            System.Diagnostics.Trace.WriteLine("StartMerge() - Started Whitelist_Delete", cmCategory);
                        }

                        if (dsComp.Tables["Blacklist_Delete"] != null)
                        {
                            threads[++maxThread] = new Thread(new ParameterizedThreadStart(CheckBlacklistDelete));
                            threads[maxThread].Start(dsComp.Copy());
                            System.Diagnostics.Trace.WriteLine("StartMerge() - Started Blacklist_Delete", cmCategory);
                        }
                    }

                    System.Diagnostics.Trace.WriteLine("Whitelist/Blacklist/Delete threads created...Waiting for them to finish...", cmCategory);
                    // Same polling join as phase one; the per-thread trace line carries no
                    // category.
                    for (int i = 0; i <= maxThread; i++)
                    {
                        while (threads[i].IsAlive)
                            Thread.Sleep(2000);
                        System.Diagnostics.Trace.WriteLine("Thread [" +i+ "] is ready...");
                    }

                    System.Diagnostics.Trace.WriteLine("All Threads Closed", cmCategory);
                    // lets free couple of unused vars and do the rest
                    System.GC.Collect();

                    // do final step of checking the Remove List
                    // only remove if everyone agrees

                    maxThread = 1;
                    // Phase three starts only after all list workers end, so every file's delete
                    // entries are already in data when the removals run; the whitelist and
                    // blacklist removals run side by side.
                    threads[0] = new Thread(new ThreadStart(this.RemoveDeleteWhitelist));
                    threads[0].Start();
                    threads[1] = new Thread(new ThreadStart(this.RemoveDeleteBlacklist));
                    threads[1].Start();

                    System.Diagnostics.Trace.WriteLine("Whitelist/Blacklist/Remove threads created...Waiting for them to finish...", cmCategory);
                    for (int i = 0; i <= maxThread; i++)
                    {
                        // Polls every millisecond here instead of every two seconds.
                        while (threads[i].IsAlive)
                            Thread.Sleep(1);
                    }

                    System.Diagnostics.Trace.WriteLine("All Threads Closed", cmCategory);

                    System.Diagnostics.Trace.WriteLine("Saving the merged xml to: " + xmlPath + "\\pwlbl.xml", cmCategory);
                    // Saving comes before deleting the inputs, so an exception while saving leaves
                    // every source file in place.
                    data.SaveXml(xmlPath + "\\pwlbl.xml");

                    // Lets erase the source files, the merged output is already saved
                    foreach (string FileName in xmlFiles)
                        if (!string.Equals(Path.GetFullPath(FileName), Path.GetFullPath(xmlPath + "\\pwlbl.xml"), StringComparison.OrdinalIgnoreCase))
                            File.Delete(FileName);

                    #endregion
            }
        }
        
        /// <summary>
        /// Phase-one worker that adds each SID not yet in data. It reads the second column of each
        /// row, and in an inferred schema that order follows the XML element order, so the Sid must
        /// be the row's second element.
        /// </summary>
        private void CheckUsers (Object param)
        {
            // get xml and import to DBPWLBL
            DataTable dtbl = (DataTable) param;

            int SleepCounter = 0;
            System.Diagnostics.Trace.WriteLine("Checking User <<", cmCategory);
            foreach (System.Data.DataRow dr in dtbl.Rows)
            {
                    // Pauses one second on every 100th row, then restarts the counter.
                    if (++SleepCounter == 100)
                    {
                        System.Threading.Thread.Sleep(m_sleepTime1 );
                        SleepCounter = 0;
                    }

                    if (!data.ExistsUser(dr[1].ToString()))
                        data.AddUser(dr[1].ToString());
            }
                        
            System.GC.Collect();
            System.Diagnostics.Trace.WriteLine("Checking User >>", cmCategory);
        }

        /// <summary>
        /// Same as CheckUsers, for the email address in the second column of each row.
        /// </summary>
        private void CheckEmails(Object param)
        {
            // get xml and import to DBPWLBL
            DataTable dtbl = (DataTable) param;

            int SleepCounter = 0;
            System.Diagnostics.Trace.WriteLine("Checking Email <<", cmCategory);
            foreach (System.Data.DataRow dr in dtbl.Rows)
            {
                    if (++SleepCounter == 100)
                    {
                        System.Threading.Thread.Sleep(m_sleepTime1);
                        SleepCounter = 0;
                    }

                    if (!data.ExistsEmail(dr[1].ToString()))
                        data.AddEmail(dr[1].ToString());
             }
                        
            System.GC.Collect();
            System.Diagnostics.Trace.WriteLine("Checking Email >>", cmCategory);
        }
        
        /// <summary>
        /// Maps each whitelist pair from the file's own IDs to data's IDs. For example, a row
        /// (EmailID 7, UserID 3) is resolved through this file's Emails row 7 and Users row 3 to an
        /// address and a SID. If data returns 12 and 5 for those, the pair (12, 5) is added unless
        /// it is already there.
        /// </summary>
        private void CheckWhitelist(Object param)
        {
            System.Diagnostics.Trace.WriteLine("CheckWhitelist >>", cmCategory);

            // get xml and import to DataSet
            DataSet dst = (DataSet)param;
            // Views over this file's own tables; the RowFilter is reset for every row to find the
            // single entry with the given ID.
            DataView dtv = new DataView(dst.Tables["Emails"]);
            DataView dtu = new DataView(dst.Tables["Users"]);

            int SleepCounter = 0;
            foreach (System.Data.DataRow dr in dst.Tables["Whitelist"].Rows)
            {
                    // Sleeps m_sleepTime2 before every m_sleepFrequency-th row to throttle the
                    // worker.
                    if (++SleepCounter == m_sleepFrequency)
                    {
                        System.Threading.Thread.Sleep(m_sleepTime2);
                        SleepCounter = 0;
                    }

                    // Each DataRow comes with new email and user id
                    int OldEmailID = Convert.ToInt32(dr[0]);
                    int OldUserID  = Convert.ToInt32(dr[1]);

                    // translate them to email and sid in data from the xml
                    dtv.RowFilter = "EmailID = " + OldEmailID;
                    // A pair whose email ID or user ID has no row in this file is skipped without
                    // a trace line.
                    if (dtv.Count > 0)
                    {
                        // Takes the second column, the address, of the first matching row.
                        String Email = dtv[0][1].ToString();

                        dtu.RowFilter = "UserID = " + OldUserID;
                        if (dtu.Count > 0)
                        {
                            String SID = dtu[0][1].ToString();

                            // translate email & sid to new id's to compare with data (PWLBL)
                            OldEmailID = data.GetEmailID(Email);
                            OldUserID  = data.GetUserID(SID);
                            // add the results into the 'data'
                            if (!data.ExistsWhitelist(OldEmailID, OldUserID))
                                data.AddWhitelist(OldEmailID, OldUserID);
                        }
                    }
            }
                        
            System.GC.Collect();
            System.Diagnostics.Trace.WriteLine("CheckWhitelist <<", cmCategory);
        }

        /// <summary>
        /// Same lookup as CheckWhitelist, but it reads the Whitelist_Delete table and fills data's
        /// whitelist delete list.
        /// </summary>
        private void CheckWhitelistDelete(Object param)
        {
            System.Diagnostics.Trace.WriteLine("CheckWhitelistDelete >>", cmCategory);

            // get xml and import to DataSet
            DataSet dst = (DataSet)param;
            DataView dtv = new DataView(dst.Tables["Emails"]);
            DataView dtu = new DataView(dst.Tables["Users"]);

            int SleepCounter = 0;
            foreach (System.Data.DataRow dr in dst.Tables["Whitelist_Delete"].Rows)
            {
                    if (++SleepCounter == m_sleepFrequency)
                    {
                        System.Threading.Thread.Sleep(m_sleepTime2);
                        SleepCounter = 0;
                    }

                    // Each DataRow comes with new email and user id
                    int OldEmailID = Convert.ToInt32(dr[0]);
                    int OldUserID  = Convert.ToInt32(dr[1]);

                    // translate them to email and sid in data from the xml
                    dtv.RowFilter = "EmailID = " + OldEmailID;
                    if (dtv.Count > 0)
                    {
                        String Email = dtv[0][1].ToString();

                        dtu.RowFilter = "UserID = " + OldUserID;
                        if (dtu.Count > 0)
                        {
                            String SID = dtu[0][1].ToString();

                            // translate email & sid to new id's to compare with data (PWLBL)
                            OldEmailID = data.GetEmailID(Email);
                            OldUserID  = data.GetUserID(SID);
                            // add the results into the 'data'
                            if (!data.ExistsWhitelistDelete(OldEmailID, OldUserID))
                                data.AddWhitelistDelete(OldEmailID, OldUserID);
                        }
                    }
            }
                        
            System.GC.Collect();
            System.Diagnostics.Trace.WriteLine("CheckWhitelistDelete <<", cmCategory);
        }

        /// <summary>
        /// Same lookup as CheckWhitelist, but it reads the Blacklist table and fills data's
        /// blacklist; it runs on its own copy of the file's DataSet.
        /// </summary>
        private void CheckBlacklist(Object param)
        {
            System.Diagnostics.Trace.WriteLine("CheckBlacklist >>", cmCategory);

            // get xml and import to DataSet
            DataSet dst = (DataSet)param;
            DataView dtv = new DataView(dst.Tables["Emails"]);
            DataView dtu = new DataView(dst.Tables["Users"]);

            int SleepCounter = 0;
            foreach (System.Data.DataRow dr in dst.Tables["Blacklist"].Rows)
            {
                    if (++SleepCounter == m_sleepFrequency)
                    {
                        System.Threading.Thread.Sleep(m_sleepTime2);
                        SleepCounter = 0;
                    }

                    // Each DataRow comes with new email and user id
                    int OldEmailID = Convert.ToInt32(dr[0]);
                    int OldUserID  = Convert.ToInt32(dr[1]);

                    // translate them to email and sid in data from the xml
                    dtv.RowFilter = "EmailID = " + OldEmailID;
                    if (dtv.Count > 0)
                    {
                        String Email = dtv[0][1].ToString();

                        dtu.RowFilter = "UserID = " + OldUserID;
                        if (dtu.Count > 0)
                        {
                            String SID = dtu[0][1].ToString();

                            // translate email & sid to new id's to compare with data (PWLBL)
                            OldEmailID = data.GetEmailID(Email);
                            OldUserID  = data.GetUserID(SID);
                            // add the results into the 'data'
                            if (!data.ExistsBlacklist(OldEmailID, OldUserID))
                                data.AddBlacklist(OldEmailID, OldUserID);
                        }
                    }
            }
                        
            System.GC.Collect();
            System.Diagnostics.Trace.WriteLine("CheckBlacklist <<", cmCategory);
        }

        /// <summary>
        /// Same lookup as CheckWhitelist, but it reads the Blacklist_Delete table and fills data's
        /// blacklist delete list.
        /// </summary>
        private void CheckBlacklistDelete(Object param)
        {
            System.Diagnostics.Trace.WriteLine("CheckBlacklistDelete >>", cmCategory);

            // get xml and import to DataSet
            DataSet dst = (DataSet)param;
            DataView dtv = new DataView(dst.Tables["Emails"]);
            DataView dtu = new DataView(dst.Tables["Users"]);

            int SleepCounter = 0;
            foreach (System.Data.DataRow dr in dst.Tables["Blacklist_Delete"].Rows)
            {
                    if (++SleepCounter == m_sleepFrequency)
                    {
                        System.Threading.Thread.Sleep(m_sleepTime2);
                        SleepCounter = 0;
                    }

                    // Each DataRow comes with new email and user id
                    int OldEmailID = Convert.ToInt32(dr[0]);
                    int OldUserID  = Convert.ToInt32(dr[1]);

                    // translate them to email and sid in data from the xml
                    dtv.RowFilter = "EmailID = " + OldEmailID;
                    if (dtv.Count > 0)
                    {
                        String Email = dtv[0][1].ToString();

                        dtu.RowFilter = "UserID = " + OldUserID;
                        if (dtu.Count > 0)
                        {
                            String SID = dtu[0][1].ToString();

                            // translate email & sid to new id's to compare with data (PWLBL)
                            OldEmailID = data.GetEmailID(Email);
                            OldUserID = data.GetUserID(SID);
                            // add the results into the 'data'
                            if (!data.ExistsBlacklistDelete(OldEmailID, OldUserID))
                                data.AddBlacklistDelete(OldEmailID, OldUserID);
                        }
                    }
            }
                        
            System.GC.Collect();
            System.Diagnostics.Trace.WriteLine("CheckBlacklistDelete <<", cmCategory);
        }

        /// <summary>
        /// Phase-three thread entry that wraps the data call to fit ThreadStart; it runs alongside
        /// RemoveDeleteBlacklist on the same data.
        /// </summary>
        private void RemoveDeleteWhitelist()
        {
            data.RemoveDeleteWhitelist();
        }

        /// <summary>
        /// Blacklist counterpart of RemoveDeleteWhitelist, started as the second phase-three
        /// thread.
        /// </summary>
        private void RemoveDeleteBlacklist()
        {
            data.RemoveDeleteBlacklist();
        }
    }
}
