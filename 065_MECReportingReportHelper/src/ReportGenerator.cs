/*
 * Runs report jobs on background threads and builds user communication reports from email records
 * in a SQLite or other SQL database. SubmitReport and SubmitMailInsightsReport first register a
 * job under its Guid through InsertStatus, then start a worker. Workers report back through
 * UpdateStatus, callers poll GetStatus, and GeneratedReportsCleanUp drops expired or failed
 * entries and aborts their threads, all under one static reader-writer lock. The GetEmails
 * overloads query the message, user and link tables, collapse the joined rows into one row per
 * message, and filter and sort them. The per-user entry point runs that work on a thread, exports
 * the result to a byte array in a static dictionary, and the caller polls
 * ReportGenerationInProgress and collects it once with GetReportGenerated.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using MEC.Reporting.Utilities;
using System.IO;
using System.Configuration;
using System.Globalization;
using MEC.Reporting.Base;
using UserCommunicationReport = MEC.Reporting.Generator.UserCommunicationReport;
using System.Xml.Serialization;
using System.Xml;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;

namespace MEC.Reporting.ReportHelper
{
    /// <summary>
    /// Provides the methods to generate and retreive reports.
    /// </summary>
    public class ReportGenerator : MarshalByRefObject
    {
        /// <summary>
        /// Created lazily by the first query method that needs it and reused after that. Each query
        /// calls CleanUp on it in a finally block, so every call starts from the same manager
        /// object and reads the database kind from its ReportDB.
        /// </summary>
        private ConnectionManager connectionManager;
        /// <summary>
        /// Read from the ProductPath app setting in the constructor. It stays null when the setting
        /// is absent.
        /// </summary>
        private string productPath;
        /// <summary>
        /// Set only when both ProductPath and BinariesPath are configured, by joining them with
        /// Path.Combine. For example, a product path of C:\Prod and a binaries value of bin give
        /// C:\Prod\bin.
        /// </summary>
        private string binPath;
       
        //Initialise remoting store
        public override object InitializeLifetimeService()
        {
            // A null lease in .NET remoting means this marshalled object never expires. It then
            // lives as long as its application domain instead of being collected after the default
            // lease time.
            return null;
        }

        /// <summary>
        /// Static, so one lock covers every instance. It guards SharedProcess.GeneratedReports and
        /// LocalProcess.GeneratedThreads. Writers take it exclusively and GetStatus takes it
        /// shared. Being a default ReaderWriterLockSlim, it does not allow a thread to enter it
        /// again while already holding it.
        /// </summary>
        private static ReaderWriterLockSlim PADLOCK = new ReaderWriterLockSlim();
        /// <summary>
        /// Static, so when any constructor reads a positive ReportTTL setting, the new value
        /// applies to every instance and to later cleanup runs.
        /// </summary>
        private static double REPORT_TTL = 1; //hours (default value) //used to clean up reports that have been held on local and shared resources for more than TTL  
        /// <summary>
        /// Culture name handed to the generator tasks. The per-user report worker uses it to set
        /// the thread culture, which changes resource captions and date strings.
        /// </summary>
        private string culture = "en";
        /// <summary>
        /// Holds at most one entry per requesting user, keyed by that user's name. The dictionary
        /// also serves as its own lock object in every method that reads or changes it.
        /// </summary>
        private static Dictionary<string, Ucr> reportGenerated = new Dictionary<string, Ucr>();

        /// <summary>
        /// Reads configuration once per instance: the report time-to-live and the optional product
        /// and binaries paths.
        /// </summary>
        internal ReportGenerator(string culture)
        {
            this.culture = culture;
            double ttl = Convert.ToDouble(ConfigurationSettings.AppSettings["ReportTTL"]); //to override default setting
            // Zero or negative values are ignored, so the TTL can never be turned off or made
            // negative through configuration.
            if (ttl > 0)
            {
                REPORT_TTL = ttl;
            }

            // Only a present setting is copied. Otherwise productPath keeps its null default,
            // which also stops binPath from being set below.
            if (ConfigurationSettings.AppSettings["ProductPath"] != null)
            {
                productPath = ConfigurationSettings.AppSettings["ProductPath"];
            }
            if (productPath != null && ConfigurationSettings.AppSettings["BinariesPath"] != null)
            {
                binPath = Path.Combine(productPath, ConfigurationSettings.AppSettings["BinariesPath"]);
            }
            Log.SaveToLog(String.Format("Time to Live for Report is set at {0} hours", REPORT_TTL));    
        }

        #region Automated Tasks
        /// <summary>
        /// Returns true only after the job has been registered and its thread started. It returns
        /// false when InsertStatus reports failure or when anything throws. In both of those cases
        /// no thread is started.
        /// </summary>
        internal bool SubmitReport(string reportId, bool customReport, Guid guid)
        {
            try
            {
                ReportGeneratorParams reportParam = new ReportGeneratorParams();
                reportParam.CustomReport = customReport;
                reportParam.ReportId = reportId; //There is no real value for ReportID. But this needed here to create report 
                reportParam.ReportGuid = guid;

                // A background thread does not keep the process alive when it ends. The Thread
                // object is created before registration so that it can be stored with the Guid and
                // later aborted by cleanup.
                Thread reportGenerator = new Thread(new ParameterizedThreadStart(SubmitReportTask));
                reportGenerator.IsBackground = true;

                // Registration comes before Start so that a GetStatus call for this Guid finds the
                // entry as soon as this method returns. If registration fails, the thread is left
                // unstarted.
                bool bInsertStatus = InsertStatus(guid, reportGenerator.ManagedThreadId, reportGenerator);
                Log.SaveToLog(String.Format("Updating of Report status with Guid {0}: {1}", guid, bInsertStatus));

                if (bInsertStatus)
                {
                    // The parameter object reaches SubmitReportTask as its single object argument.
                    reportGenerator.Start(reportParam);
                    Log.SaveToLog(String.Format(
                        "Submitted Report with parameters [ReportId={0}]; [CustomReport={1}]; [culture={2}]; [ReportGuid={3}]",
                        reportId, customReport, culture, guid));
                }
                else
                {
                    Log.SaveToLog("Warning: Updating of Report status failed!");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Error: Submit Report for generation failure at SubmitReport(): {0}", e));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the worker thread. It creates a fresh generator with this instance's culture for
        /// each job, so no generator state is shared between jobs.
        /// </summary>
        private void SubmitReportTask(object param)
        {
            MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator(culture);
            reportGenerator.Trigger((ReportGeneratorParams)param);
        }

        /// <summary>
        /// Follows the same register-then-start sequence as SubmitReport, but for a mail insights
        /// job that carries a list of email addresses. The return value has the same meaning.
        /// </summary>
        internal bool SubmitMailInsightsReport(Guid guid, List<string> emails)
        {
            try
            {
                MailInsightsParams reportParam = new MailInsightsParams();
                reportParam.ReportGuid = guid;
                reportParam.Emails = emails;

                Thread reportGenerator = new Thread(new ParameterizedThreadStart(SubmitMailInsightsReportTask));
                reportGenerator.IsBackground = true;

                // The Guid and Thread are registered before Start, as in SubmitReport, so status
                // queries and cleanup can see the job immediately.
                bool bInsertStatus = InsertStatus(guid, reportGenerator.ManagedThreadId, reportGenerator);
                Log.SaveToLog(String.Format("Updating of Mail Insights Report status with Guid {0}: {1}", guid, bInsertStatus));

                if (bInsertStatus)
                {
                    reportGenerator.Start(reportParam);
                    Log.SaveToLog(String.Format(
                      "Submitted Mail Insights Report with parameters [ReportGuid={0}] [culture={1}] [Emails={2}]",
                      guid, culture, emails.Count));
                }
                else
                {
                    Log.SaveToLog("Warning: Updating of Mail Insights Report status failed!");
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Error: Submit Report for generation failure at SubmitReport(): {0}", e));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Worker entry point for mail insights jobs. It casts the object parameter back to
        /// MailInsightsParams and passes it to a new generator.
        /// </summary>
        private void SubmitMailInsightsReportTask(object param)
        {
            MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator(culture);
            reportGenerator.GenerateMailInsightsReport((MailInsightsParams)param);
        }

        /// <summary>
        /// Sets the report object and progress on every shared entry whose Id matches guid, because
        /// the loop does not stop at the first match. It returns true if at least one entry matched
        /// and false if none did or an exception occurred.
        /// </summary>
        internal bool UpdateStatus(Guid guid, PROGRESS progress, object report)
        {
            bool bUpdated = false;

            try
            {
                //Exclusive writing
                PADLOCK.EnterWriteLock();

                // The shared list is indexed again on each pass rather than cached. The write lock
                // ensures that no other writer changes its length during the loop.
                for (int i = 0; i < SharedProcess.GeneratedReports().Count; i++)
                {
                    if (guid == SharedProcess.GeneratedReports()[i].Id)
                    {
                        SharedProcess.GeneratedReports()[i].Report = report;
                        SharedProcess.GeneratedReports()[i].Progress = progress;

                        bUpdated = true;
                    }
                }

                // The lock is released here on the normal path. The finally block releases it only
                // if it is still held, which happens only when an exception skipped this line, so
                // it is never exited twice.
                PADLOCK.ExitWriteLock();

                return bUpdated;
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Error: Failure encountered whilst updating status of submitted report for generation at UpdateStatus(): {0}", e));
                return bUpdated;
            }
            finally
            {
                //If not already in finally block, this gets exectuted
                //double checking
                if(PADLOCK.IsWriteLockHeld)
                {
                    PADLOCK.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Adds the status entry and the thread handle under a single write lock, so readers never
        /// see one collection updated without the other. Any exception is logged and returns false,
        /// which makes the caller skip Start.
        /// </summary>
        internal bool InsertStatus(Guid guid, int threadId, Thread thread)
        {
            bool bInserted = false;

            try
            {
                //Exclusive writing
                PADLOCK.EnterWriteLock();

                // The status entry records the Guid and the thread id. These are what GetStatus
                // and GeneratedReportsCleanUp later read.
                ReportStatus reportStatus = new ReportStatus(guid, threadId);
                SharedProcess.GeneratedReports().Add(reportStatus);

                LocalProcess.GeneratedThreads().Add(guid, thread);

                bInserted = true;

                PADLOCK.ExitWriteLock();

                return bInserted;
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Error: Failure encountered whilst updating status of submitted report for generation at UpdateStatus(): {0}", e));
                return bInserted;
            }
            finally
            {
                if (PADLOCK.IsWriteLockHeld)
                {
                    PADLOCK.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Starts from an ERROR result with no report, so a Guid that is not in the list reads as
        /// ERROR. The report object is copied only when progress is COMPLETE; for any other
        /// progress the caller gets a null report.
        /// </summary>
        internal ReportStatus GetStatus(Guid guid)
        {
            ReportStatus reportStatus = new ReportStatus(guid, PROGRESS.ERROR, null);
            
            try
            {
                // A shared read lock lets several status queries run at once. It blocks only while
                // InsertStatus, UpdateStatus or cleanup holds the write lock.
                PADLOCK.EnterReadLock();

                // Scans from the end and returns at the first match, so if a Guid appears more
                // than once, the entry added last decides the result.
                for (int i = SharedProcess.GeneratedReports().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.GeneratedReports()[i].Id == guid)
                    {
                        reportStatus.Progress = SharedProcess.GeneratedReports()[i].Progress;

                        if (reportStatus.Progress == PROGRESS.COMPLETE)
                        {
                            reportStatus.Report = SharedProcess.GeneratedReports()[i].Report;
                        }

                        return reportStatus;
                    }
                }
                // Reached when no entry matches, and returns the preset ERROR status.
                return reportStatus;
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Error: Failure encountered whilst returning status of submitted report for generation at GetStatus(): {0}", e));
                return reportStatus;
            }
            finally
            {
                if (PADLOCK.IsReadLockHeld)
                {
                    PADLOCK.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Removes entries that are older than REPORT_TTL hours or marked ERROR, and aborts their
        /// threads. For example, with a TTL of 1 and a submit time of 10:00, the entry is removed
        /// once the UTC clock passes 11:00. The comparison uses UtcNow, so SubmitTime is expected
        /// in UTC.
        /// </summary>
        internal void GeneratedReportsCleanUp()
        {
            try
            {
                Log.SaveToLog("Entering Reporting clean up...");

                // The count is read before taking the lock, so an empty list is logged and skipped
                // without blocking other callers.
                if (SharedProcess.GeneratedReports().Count > 0)
                {
                    //Exclusive writing
                    PADLOCK.EnterWriteLock();

                    //'Cleanup' current time
                    DateTime currTime = DateTime.UtcNow;

                    //loop backwards due to RemoveAt(i)
                    for (int i = SharedProcess.GeneratedReports().Count - 1; i >= 0; i--)
                    {
                        //Log the Reports within the Reports Pool
                        Guid reportGuid = SharedProcess.GeneratedReports()[i].Id;
                        // Submit time and progress are read before the check so that every entry
                        // is logged, whether or not it is removed.
                        DateTime reportSubmitTime = SharedProcess.GeneratedReports()[i].SubmitTime;
                        PROGRESS reportStatus = SharedProcess.GeneratedReports()[i].Progress;

                        Log.SaveToLog(String.Format("Report Guid: {0}", reportGuid));
                        Log.SaveToLog(String.Format("Report Submit Time: {0}", reportSubmitTime));
                        Log.SaveToLog(String.Format("Report progress: {0}", Enum.GetName(typeof(PROGRESS), reportStatus)));

                        // Any entry past its TTL is removed whatever its progress, including one
                        // still running. An ERROR entry is removed at once, regardless of age.
                        if (reportSubmitTime.AddHours(REPORT_TTL) < currTime
                            || reportStatus == PROGRESS.ERROR) //Remove failed reports
                        {
                            int reportId = SharedProcess.GeneratedReports()[i].ReportId;
                            SharedProcess.GeneratedReports().RemoveAt(i);
                            // Runs while the write lock is still held, so the removal from the
                            // shared list and from the local thread table happen as one step for
                            // other lock users.
                            KillThreadReport(reportGuid);
                            Log.SaveToLog(String.Format("Cleaned Report with Guid: {0}", reportGuid));
                        }
                    }
                    // Releases the lock on the normal path. The finally block releases it only if
                    // an exception left it held.
                    PADLOCK.ExitWriteLock();
                }
                else
                {
                    Log.SaveToLog("No Reports to clean!");
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Error: Failure encountered whilst return status of submitted report for generation at GetStatus(): {0}", e));
            }
            finally
            {
                if (PADLOCK.IsWriteLockHeld)
                {
                    PADLOCK.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Aborts the thread stored for the Guid and then drops it from the local table. Every
        /// failure is logged rather than thrown, so one failing entry does not stop the cleanup
        /// loop that calls this method.
        /// </summary>
        private void KillThreadReport(Guid reportId)
        {
            try
            {
                Log.SaveToLog("Entering Reporting thread kill procedure...");

                // The inner catch handles only ThreadAbortException. Any other exception from the
                // lookup or the abort jumps straight to the outer catch, which skips the Remove
                // below and only logs.
                try
                {
                    //Attempt to abort thread
                    LocalProcess.GeneratedThreads()[reportId].Abort();
                }
                catch (ThreadAbortException e)
                {
                    //Log error otherwise
                    //Do not throw error!!!

                    Log.SaveToLog(String.Format(
                        "Reporting thread failed to be killed with error: {0}", e.Message));
                }

                // Reached only when the abort did not throw, or threw ThreadAbortException, so the
                // table entry is removed only on those paths.
                LocalProcess.GeneratedThreads().Remove(reportId);

                Log.SaveToLog("Reporting thread was killed");
            }
            catch (Exception e)
            {
                Log.SaveToLog(String.Format(
                    "Reporting thread failed to be killed or local process clean failed: {0}", e));
            }
        }

        /// <summary>
        /// Counts processed emails per local user address between the start and end days, with both
        /// days included in full. It returns a DataSet whose first table holds the from and Emails
        /// columns. A database error yields an empty table with those columns instead of an
        /// exception.
        /// </summary>
        public DataSet GetUsers(DateTime startDate, DateTime endDate)
        {
            if (connectionManager == null)
                connectionManager = new ConnectionManager();

            DataSet ds = new DataSet();

            DbCommand cmd = connectionManager.Connection.CreateCommand();
 
            #region Query Definitions

            // The two branches differ only in identifier quoting and in how the local-user flag is
            // bound. SQLite takes double-quoted names and has no boolean type, so the flag goes in
            // as the integer 1. The other provider uses bracketed names and a Boolean true.
            if (connectionManager.ReportDB == REPORTDB.SQLITE)
            {
                cmd.CommandText =
                @"SELECT COUNT (""meces_processed"".""uniqueguid"") AS ""Emails"",
                                    ""meces_users"".""emailaddress"" AS ""from""
                                    FROM ""meces_processed"", ""meces_emailusers"", ""meces_users""
                                    WHERE ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid""
                                    AND ""meces_emailusers"".""userid"" = ""meces_users"".""id""
                                    AND ""meces_users"".""islocal"" = @IsLocal
                                    AND ""meces_processed"".""datetime"" BETWEEN @DateFrom AND @DateTo
                                    Group by ""meces_users"".""emailaddress""";

                //Create a dbparameter  @IsLocal also
                DbParameter dbParameterIsLocal = connectionManager.ConnectionFactory.CreateParameter();
                dbParameterIsLocal.ParameterName = "@IsLocal";
                dbParameterIsLocal.DbType = DbType.Int32;
                dbParameterIsLocal.Value = 1;
                cmd.Parameters.Add(dbParameterIsLocal);
            }
            else
            {
                // Bracket quoting is required here because from is a reserved word and is used as
                // a column alias.
                cmd.CommandText =
                @"SELECT COUNT (meces_processed.uniqueguid) AS Emails,
                                    meces_users.emailaddress AS [from]
                                    FROM meces_processed, meces_emailusers, meces_users
                                    WHERE meces_processed.uniqueguid = meces_emailusers.emailid
                                    AND meces_emailusers.userid = meces_users.id
                                    AND meces_users.islocal = @IsLocal
                                    AND meces_processed.datetime BETWEEN @DateFrom AND @DateTo
                                    Group by meces_users.emailaddress";

                //Create a dbparameter  @IsLocal also
                DbParameter dbParameterIsLocal = connectionManager.ConnectionFactory.CreateParameter();
                dbParameterIsLocal.ParameterName = "@IsLocal";
                dbParameterIsLocal.DbType = DbType.Boolean;
                dbParameterIsLocal.Value = true;
                cmd.Parameters.Add(dbParameterIsLocal);
            }

            #endregion

            #region Query Date Parameters

            // Widens the range to whole days. A start of 14:20 becomes 00:00:00 of the same day,
            // and an end of 09:15 becomes 23:59:59 of its day, so BETWEEN covers both dates
            // completely.
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0); //midnight - beginning of date range
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59); //just before midnight - end of date range

            // Both date parameters are typed as DbType.DateTime, so the provider does not have to
            // infer the type from the value.
            DbParameter dbParameterDateFrom = connectionManager.ConnectionFactory.CreateParameter();
            dbParameterDateFrom.ParameterName = "@DateFrom";
            dbParameterDateFrom.Value = startDate;
            dbParameterDateFrom.DbType = DbType.DateTime;

            cmd.Parameters.Add(dbParameterDateFrom);

            DbParameter dbParameterDateTo = connectionManager.ConnectionFactory.CreateParameter();
            dbParameterDateTo.ParameterName = "@DateTo";
            dbParameterDateTo.Value = endDate;
            dbParameterDateTo.DbType = DbType.DateTime;

            cmd.Parameters.Add(dbParameterDateTo);

            #endregion

            cmd.CommandType = CommandType.Text;
            // A CommandTimeout of 0 means the command waits without limit, so a slow aggregation
            // over a long range never times out.
            cmd.CommandTimeout = 0;

            DbDataAdapter dataAdapter = connectionManager.ConnectionFactory.CreateDataAdapter();
            dataAdapter.SelectCommand = cmd;

		    try 
            {
                // Fill adds one result table to ds, which is why the log reads Tables[0].
                // Exceptions other than DbException are not caught, so they reach the caller after
                // CleanUp runs.
                dataAdapter.Fill(ds);
                Log.SaveToLog(String.Format(
                    "UserCommunicationReport GetUsers method was successful using with a total of {0} users.", 
                    ds.Tables[0].Rows.Count));
		    }
		    catch (DbException dbe)
		    {
                Log.SaveToLog(String.Format(
                    "Error: UserCommunicationReport GetUsers Method failed: {0}", dbe));                

                //In case error occurs create an empty table to avoid Exception when accessing Table that does not exist.
                DataTable dt = new DataTable();
                // Column names match the query aliases, so code that reads from and Emails works
                // the same way on the error path.
                dt.Columns.Add("from");
                dt.Columns.Add("Emails");
                ds = new DataSet();
                ds.Tables.Add(dt);
		    }
            finally
            {
                // CleanUp runs after success, after a caught database error and before an uncaught
                // exception leaves the method.
                if (connectionManager != null)
                {
                    connectionManager.CleanUp();
                }
            }
            
            return ds;
        }

        /// <summary>
        /// Provides the method to generate Emails from the database.
        /// </summary>
        /// <param name="startDate">A to determine start date to get emails.</param>
        /// <param name="endDate">A to determine end date to get emails.</param>
        /// <param name="from">A string to determine the users email address.</param>
        /// <returns>Returns a dataset.</returns>
        public dsUserCommunicationReport GetEmails(string from, List<UserCommunicationReportFilter> filters, DateTime startDate, DateTime endDate, SearchSorting sortBy)
        {
            // Loads every participant row of each message involving from, merges those rows into
            // one per message, then filters and sorts them in memory. Finally it adds a User row
            // of header values for the report. Database errors are rethrown and other query errors
            // leave the report with no message rows.
            dsUserCommunicationReport report = new dsUserCommunicationReport();
            Log.SaveToLog("Getting GetEmail for " + from + " from db using Background Thread");

            if (connectionManager == null)
                connectionManager = new ConnectionManager();

            //Create an instance of the dataset.
            dsReportingWebSearch.SqlDataDataTable sqlDataTable = new dsReportingWebSearch.SqlDataDataTable();

            // Only the end date is widened to 23:59:59. The start date is bound exactly as given,
            // so its time of day still limits the range.
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59); //just before midnight - end of date range

            DbCommand cmd = connectionManager.Connection.CreateCommand();


            #region DateTime PARAMETERS

            #region @StartDate
            // The date parameters get no DbType, so the provider infers the type from the DateTime
            // value.
            DbParameter parameter = connectionManager.ConnectionFactory.CreateParameter();
            parameter.ParameterName = "@startDate";
            parameter.Value = startDate;

            cmd.Parameters.Add(parameter);
            #endregion

            #region @EndDate
            parameter = connectionManager.ConnectionFactory.CreateParameter();
            parameter.ParameterName = "@endDate";
            parameter.Value = endDate;

            cmd.Parameters.Add(parameter);
            #endregion

            #endregion
            #region String from
            parameter = connectionManager.ConnectionFactory.CreateParameter();
            parameter.ParameterName = "@from";
            parameter.Value = from;
            parameter.DbType = DbType.String;
            cmd.Parameters.Add(parameter);
            #endregion

            #region Query Definition
            StringBuilder sbQuery = new StringBuilder();
            // In this overload only filters on the subject column are added to the SQL. All other
            // columns are filtered later in memory with DataTable.Select, after messages have been
            // merged.
            if (connectionManager.ReportDB == REPORTDB.SQLITE)
            {
                #region ""
                if (filters != null)
                {
                    foreach (UserCommunicationReportFilter filter in filters)
                    {
                        filter.ReportDB = connectionManager.ReportDB;
                        if (filter.ColumnName == "subject")
                        {
                            // The column name is double-quoted and followed by the text from
                            // GetExpression. The value is bound under a parameter named @ plus the
                            // column name, which is @subject here.
                            sbQuery.Append(" AND \"" + filter.ColumnName + "\"" + filter.GetExpression());
                            DbParameter parameter1 = connectionManager.ConnectionFactory.CreateParameter();
                            parameter1.ParameterName = "@" + filter.ColumnName;
                            parameter1.Value = filter.FilterValue;
                            cmd.Parameters.Add(parameter1);
                        }
                    }
                }

                // The subquery finds the Guids of messages in the range where from appears as any
                // participant. The outer query then returns every participant row of those
                // messages. Ordering by datetime and then uniqueguid keeps the rows of each
                // message together, which the merging loop below needs.
                cmd.CommandText =
                    @"
                SELECT  
                ""meces_processed"".""uniqueguid"" as ""UniqueId"", 
                ""meces_processed"".""datetime"" as ""ProcDateTime"", 
                ""meces_processed"".""subject"" as ""Subject"",
                ""meces_processed"".""direction"" as ""Direction"",
                ""meces_processed"".""size"" as ""Size"",
  	            ""meces_users"".""emailaddress"" as ""EmailAddress"",
                ""meces_emailusers"".""type"" as ""EmailType""
 
                FROM  
                ""meces_processed"",
                ""meces_users"",
                ""meces_emailusers""

                WHERE ""meces_processed"".""uniqueguid"" IN 

                (
                SELECT  
	                ""meces_processed"".""uniqueguid""
	
                FROM  
	                ""meces_processed"",
	                ""meces_users"",
	                ""meces_emailusers""
	
                WHERE 
	                ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid"" AND
	                ""meces_emailusers"".""userid"" = ""meces_users"".""id"" AND
	                ""meces_processed"".""datetime"" BETWEEN @startDate AND @endDate  AND
	                ""meces_users"".""emailaddress"" = @from
                    " + sbQuery + @"
                ) AND
	


                ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid"" AND
                ""meces_emailusers"".""userid"" = ""meces_users"".""id""
                
                ORDER BY
                ""meces_processed"".""datetime"", ""meces_processed"".""uniqueguid"", ""meces_emailusers"".""type"" DESC";
                #endregion
            }
            else
            {
                #region []
                if (filters != null)
                {
                    foreach (UserCommunicationReportFilter filter in filters)
                    {
                        filter.ReportDB = connectionManager.ReportDB;
                        if (filter.ColumnName == "subject")
                        {
                            // Same subject-only rule as the SQLite branch, with the column name in
                            // brackets.
                            sbQuery.Append(" AND [" + filter.ColumnName + "]" + filter.GetExpression());
                            DbParameter parameter1 = connectionManager.ConnectionFactory.CreateParameter();
                            parameter1.ParameterName = "@" + filter.ColumnName;
                            parameter1.Value = filter.FilterValue;
                            cmd.Parameters.Add(parameter1);
                        }
                    }
                }

                // Same query as the SQLite branch, using bracket quoting for the other provider.
                cmd.CommandText =
                                @"
                SELECT  
                [meces_processed].[uniqueguid] as [UniqueId], 
                [meces_processed].[datetime] as [ProcDateTime], 
                [meces_processed].[subject] as [Subject],
                [meces_processed].[direction] as [Direction],
                [meces_processed].[size] as [Size],
  	            [meces_users].[emailaddress] as [EmailAddress],
                [meces_emailusers].[type] as [EmailType]
 
                FROM  
                [meces_processed],
                [meces_users],
                [meces_emailusers]

                WHERE [meces_processed].[uniqueguid] IN 

                (
                SELECT  
	                [meces_processed].[uniqueguid]
	
                FROM  
	                [meces_processed],
	                [meces_users],
	                [meces_emailusers]
	
                WHERE 
	                [meces_processed].[uniqueguid] = [meces_emailusers].[emailid] AND
	                [meces_emailusers].[userid] = [meces_users].[id] AND
	                [meces_processed].[datetime] BETWEEN @startDate AND @endDate  AND
	                [meces_users].[emailaddress] = @from
                    " + sbQuery + @"
                ) AND
	

                [meces_processed].[uniqueguid] = [meces_emailusers].[emailid] AND
                [meces_emailusers].[userid] = [meces_users].[id]
                
                ORDER BY
                [meces_processed].[datetime], [meces_processed].[uniqueguid], [meces_emailusers].[type] DESC";
                #endregion
            }

            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = 0;
            #endregion

            // DbException is logged and rethrown, after the finally block has run CleanUp. Any
            // other exception is logged and swallowed, leaving sqlDataTable empty or partly
            // filled, and the method goes on to build a report from it.
            try
            {
                DbDataAdapter dataAdapter = connectionManager.ConnectionFactory.CreateDataAdapter();
                dataAdapter.SelectCommand = cmd;
                
                //Execute the SQL to return the dataset.
                dataAdapter.Fill(sqlDataTable);
            }
            catch (DbException dbe)
            {
                Log.SaveToLog("error: dbexception UserCommunicationReport GetEmails for Report method have failed when using Connection Type of " + 
                    connectionManager.ConnectionFactory.GetType().Name + " with the error message of " + dbe);
                throw;
            }
            catch (Exception e)
            {
                Log.SaveToLog("error: UserCommunicationReport GetEmails for Report method have failed when using Connection Type of " +
                 connectionManager.ConnectionFactory.GetType().Name + " with the error message of " + e);
            }
            finally
            {
                if (connectionManager != null)
                {
                    connectionManager.CleanUp();
                }
            }
            
            //Transfer Records into datasets MECES_Processed table
            dsUserCommunicationReport.MECES_ProcessedRow newRowMECES_Processed = report.MECES_Processed.NewMECES_ProcessedRow();

            //set all defaults
            newRowMECES_Processed.uniqueguid = Guid.NewGuid();
            // This placeholder row is never added by itself. The first source row always starts a
            // new message unless its UniqueId is empty, and the i > 0 check skips adding the row
            // that came before it.
            newRowMECES_Processed.dateTime = DateTime.Now;
            newRowMECES_Processed.subject = String.Empty;
            newRowMECES_Processed.direction = "Sent";
            newRowMECES_Processed.size = 0;
            newRowMECES_Processed.SenderEmail = String.Empty;
            newRowMECES_Processed.ReceiverEmail = String.Empty;                

            // Holds the UniqueId of the message being built. A change of value marks the boundary
            // where the finished row is written out and a new one begins.
            string prevUniqueId = String.Empty;
            string _ReceiverEmailShortString = String.Empty;

            // Merges consecutive rows into one row per message. For rows A/type 2/alice, A/type
            // 1/bob, A/type 1/carol and then B, message A gets sender alice and receivers bob;
            // carol. That row is added when the first B row arrives.
            for (int i = 0; i < sqlDataTable.Rows.Count; i++)
            {
                if (prevUniqueId != sqlDataTable[i].UniqueId)
                {
                    if (i > 0)
                    {
                        // A receiver list of 70 or more characters is cut to its first 65
                        // characters plus three dots. For example, an 80-character list becomes a
                        // 68-character short form, while a 69-character list is kept whole.
                        if (newRowMECES_Processed.ReceiverEmail.Length >= 70)
                        {
                            _ReceiverEmailShortString = newRowMECES_Processed.ReceiverEmail.Remove(65);
                            _ReceiverEmailShortString += "...";
                            newRowMECES_Processed.ReceiverEmailShort = _ReceiverEmailShortString;
                        }
                        else
                        {
                            newRowMECES_Processed.ReceiverEmailShort = newRowMECES_Processed.ReceiverEmail;
                        }

                        // A subject longer than 75 characters is replaced by its first 70
                        // characters plus three dots, giving 73 characters. A subject of exactly
                        // 75 stays whole. This overload overwrites subject itself rather than a
                        // separate short field.
                        if (newRowMECES_Processed.subject.Length > 75)
                        {
                            _ReceiverEmailShortString = newRowMECES_Processed.subject.Remove(70); //add 10 so that it will be less than SenderEmail
                            _ReceiverEmailShortString += "...";
                            newRowMECES_Processed.subject = _ReceiverEmailShortString;
                        }
                        else
                        {
                            newRowMECES_Processed.subject = newRowMECES_Processed.subject;
                        }

                        // Adds the finished row of the previous message before the current row is
                        // replaced with a new one.
                        report.MECES_Processed.AddMECES_ProcessedRow(newRowMECES_Processed);
                    }

                    // The new row gets the same defaults as the placeholder, and then the
                    // identifying fields are copied from the current source row.
                    newRowMECES_Processed = report.MECES_Processed.NewMECES_ProcessedRow();

                    //set all defaults
                    newRowMECES_Processed.uniqueguid = Guid.NewGuid(); 
                    newRowMECES_Processed.dateTime = DateTime.Now;
                    newRowMECES_Processed.subject = String.Empty;
                    newRowMECES_Processed.direction = "Sent";
                    newRowMECES_Processed.size = 0;
                    newRowMECES_Processed.SenderEmail = String.Empty;
                    newRowMECES_Processed.ReceiverEmail = String.Empty;                
   
                    prevUniqueId = sqlDataTable[i].UniqueId;
                    Guid id = Guid.NewGuid();
                    
                    // When parsing fails, TryParse sets id to Guid.Empty, so the preset new Guid
                    // is lost and an unparsable UniqueId is stored as Guid.Empty.
                    Guid.TryParse(sqlDataTable[i].UniqueId, out id);
                    newRowMECES_Processed.uniqueguid = id;
                    newRowMECES_Processed.dateTime = sqlDataTable[i].ProcDateTime;
                    newRowMECES_Processed.size = sqlDataTable[i].Size;
                    newRowMECES_Processed.subject = sqlDataTable[i].Subject;
                }

                // Once a message is marked SentReceived it keeps that value. Otherwise each row
                // overwrites the direction, so the last row of the message decides it: a code of 1
                // gives Sent and any other code gives Received.
                if (newRowMECES_Processed.direction != "SentReceived")
                {
                    if (sqlDataTable[i].Direction == 1) //EmailDirection.Outgoing)
                    {
                        newRowMECES_Processed.direction = "Sent";
                    }
                    else
                    {
                        newRowMECES_Processed.direction = "Received";
                    }
                }

                // Types 2 and 3 set the sender. Type 3 also replaces the whole receiver list with
                // that same address and marks the message SentReceived. Every other type is
                // appended to the receivers, separated by "; ".
                if (sqlDataTable[i].EmailType == 2 || sqlDataTable[i].EmailType == 3) //EmailUsersType.From
                {
                    newRowMECES_Processed.SenderEmail = sqlDataTable[i].EmailAddress;

                    if (sqlDataTable[i].EmailType != 2) //EmailUsersType.To
                    {
                        newRowMECES_Processed.direction = "SentReceived";
                        newRowMECES_Processed.ReceiverEmail = sqlDataTable[i].EmailAddress;
                    }
                }
                else
                {
                    if (newRowMECES_Processed.ReceiverEmail != String.Empty)
                        newRowMECES_Processed.ReceiverEmail += "; ";

                    newRowMECES_Processed.ReceiverEmail += sqlDataTable[i].EmailAddress;
                }   
            }

            //needed to handle the last record case (for outputting ReceiverEmailShort)
            if (sqlDataTable.Rows.Count > 0)
            {
                // The last message is still held after the loop because rows are only added when a
                // new Guid appears. The outer Rows.Count check makes sure the placeholder is not
                // added when the query returned nothing.
                if (newRowMECES_Processed.ReceiverEmail.Length >= 70)
                {
                    _ReceiverEmailShortString = newRowMECES_Processed.ReceiverEmail.Remove(65);
                    _ReceiverEmailShortString += "...";
                    newRowMECES_Processed.ReceiverEmailShort = _ReceiverEmailShortString;
                }
                else
                {
                    newRowMECES_Processed.ReceiverEmailShort = newRowMECES_Processed.ReceiverEmail;
                }

                if (newRowMECES_Processed.subject.Length > 75)
                {
                    _ReceiverEmailShortString = newRowMECES_Processed.subject.Remove(70); //add 10 so that it will be less than SenderEmail
                    _ReceiverEmailShortString += "...";
                    newRowMECES_Processed.subject = _ReceiverEmailShortString;
                }
                else
                {
                    newRowMECES_Processed.subject = newRowMECES_Processed.subject;
                }

                report.MECES_Processed.AddMECES_ProcessedRow(newRowMECES_Processed);
            }
            
            #region Modify the report in code to add user filters
            // Caption defaults for the report header: NotSpecified for the email and subject
            // fields and All for direction. A filter on the matching column overwrites the
            // caption.
            string strCmbTypeReportAll = MEC.Reporting.Utilities.Resources.ReportFormating_cs_All;
            string strCmbTypeReportNotSpecified = MEC.Reporting.Utilities.Resources.ReportFormating_cs_NotSpecified;
            string emailFieldValue = strCmbTypeReportNotSpecified;
            string cleanEmailFieldValue = strCmbTypeReportNotSpecified;
            string subjectFieldValue = strCmbTypeReportNotSpecified;
            string directionFieldValue = strCmbTypeReportAll;
            // Set again for each filter: true whenever FilterText returns non-empty text, whatever
            // column the filter is on.
            bool emailFilter;//True if a filted has ben applied to the email address (Enders or reciver)
            string filterText;
            #endregion

            try
            {
                // When filters exist, sorting happens only through them: through the sort argument
                // of Select, or through the subject ordering. The ColumnName switch further down
                // runs only when there are no filters.
                if (filters != null && filters.Count > 0)
                {
                    foreach (UserCommunicationReportFilter filter in filters)
                    {
                        filter.ReportDB = connectionManager.ReportDB;

                        try
                        {
                            Log.SaveToLog("Column: " + filter.ColumnName + " .Filter Expression: " + filter.FullFilterExpression + " .Row Count: " + report.MECES_Processed.Count);

                            emailFilter = false;
                            // Turns the filter's Expression into a localized caption, such as the
                            // Contains text. That caption is placed before the value in the header
                            // fields.
                            filterText = FilterText(filter);

                            if (!String.IsNullOrWhiteSpace(filterText))
                                emailFilter = true;

                            // Filters on columns other than subject narrow the rows in memory, one
                            // after another. Each filter works on the result of the previous one,
                            // because report is replaced by the filtered copy every time.
                            if (filter.ColumnName != "subject")
                            {
                                switch (filter.ColumnName)
                                {
                                    case "direction":
                                        if (filter.FilterValue.ToString() == "Received")
                                            directionFieldValue = MEC.Reporting.Utilities.Resources.ReportFormating_cs_Received; //Received
                                        else
                                            directionFieldValue = MEC.Reporting.Utilities.Resources.ReportFormating_cs_Sent; //Sent
                                        break;
                                    case "SenderEmail":
                                        // Percent signs are stripped from the header value. For
                                        // example, %bob% with a Contains filter shows as the
                                        // Contains caption followed by a space and bob.
                                        emailFieldValue = filter.FilterValue.ToString().Replace("%", String.Empty);
                                        if (!emailFilter)
                                            break; //so it won't add +'' in the middle of the report
                                        emailFieldValue = filterText + " " + emailFieldValue;
                                        break;
                                    case "ReceiverEmail":
                                        cleanEmailFieldValue = filter.FilterValue.ToString().Replace("%", String.Empty);
                                        if (!emailFilter)
                                            break; //so it won't add +'' in the middle of the report
                                        cleanEmailFieldValue = filterText + " " + cleanEmailFieldValue;
                                        break;
                                    case "subject":
                                        subjectFieldValue = filter.FilterValue.ToString().Replace("%", String.Empty);
                                        if (!emailFilter)
                                            break; //so it won't add +'' in the middle of the report
                                        subjectFieldValue = filterText + " " + subjectFieldValue;
                                        break;
                                }
                                dsUserCommunicationReport sortedReport = new dsUserCommunicationReport();

                                Log.SaveToLog("Filter applying: " + filter.FullFilterExpression);
                                // Select applies FullFilterExpression and sorts by the sortBy
                                // expression. An invalid expression throws into the per-filter
                                // catch, which leaves report as it was and moves on to the next
                                // filter.
                                DataRow[] rows = report.MECES_Processed.Select(filter.FullFilterExpression, sortBy.GetExpression); //column name/expression
                                // The matching rows are copied into the MECES_Processed table of a
                                // new typed dataset. That dataset then replaces report.
                                DataTableExtensions.CopyToDataTable<DataRow>(rows, sortedReport.MECES_Processed, LoadOption.OverwriteChanges);
                                report = sortedReport;
                            }
                            else//needed since reporting doesn't support like
                            {
                                // The subject filter was already applied in the SQL. This branch
                                // only sets the header caption and orders the rows by subject.
                                subjectFieldValue = filter.FilterValue.ToString().Replace("%", String.Empty);
                                if (emailFilter)//to prevent an empty space being added
                                {
                                    subjectFieldValue = filterText + " " + subjectFieldValue;
                                }
                                // Only the exact text ASC sorts ascending. Any other value,
                                // including lower-case asc, sorts descending, and the subject is
                                // used as the key whatever column sortBy names.
                                if(sortBy.Direction == "ASC")
                                {
                                    var sorted = report.MECES_Processed.OrderBy(srt => srt.subject);
                                    dsUserCommunicationReport sortedReport = new dsUserCommunicationReport();
                                    DataTableExtensions.CopyToDataTable<dsUserCommunicationReport.MECES_ProcessedRow>(sorted, sortedReport.MECES_Processed, LoadOption.OverwriteChanges);
                                    report = sortedReport;
                                }
                                else
                                {
                                    var sorted = report.MECES_Processed.OrderByDescending(srt => srt.subject);
                                    dsUserCommunicationReport sortedReport = new dsUserCommunicationReport();
                                    DataTableExtensions.CopyToDataTable<dsUserCommunicationReport.MECES_ProcessedRow>(sorted, sortedReport.MECES_Processed, LoadOption.OverwriteChanges);
                                    report = sortedReport;
                                }
                            }

                            Log.SaveToLog("Row Count after filter: " + report.MECES_Processed.Count);
                        }
                        catch (Exception e)
                        {
                            Log.SaveToLog("Error when applying filter: " + e);
                        }
                    }
                }
                else//if there are no filter than sort normaly
                {
                    // With no filters, the sort column is matched against bracketed names. A name
                    // outside this list leaves rows null, so the report keeps the SQL order by
                    // date and message.
                    OrderedEnumerableRowCollection<dsUserCommunicationReport.MECES_ProcessedRow> rows = null;
                    switch (sortBy.ColumnName)
                    {
                        case "[dateTime]":
                            // Each key selector returns the field as object, so OrderBy compares
                            // the boxed values through the default comparer of their underlying
                            // type.
                            Func<dsUserCommunicationReport.MECES_ProcessedRow, object> dt = x => x.dateTime;
                            rows = sortBy.Direction == "ASC" ? report.MECES_Processed.OrderBy(dt) : report.MECES_Processed.OrderByDescending(dt);
                            Log.SaveToLog("Sorting By datetime: " + sortBy.GetExpression);
                            break;
                        case "[subject]":
                            Func<dsUserCommunicationReport.MECES_ProcessedRow, object> s = x => x.subject;
                            rows = sortBy.Direction == "ASC" ? report.MECES_Processed.OrderBy(s) : report.MECES_Processed.OrderByDescending(s);
                            Log.SaveToLog("Sorting By Subject: " + sortBy.GetExpression);
                            break;
                        case "[ReceiverEmail]":
                            Func<dsUserCommunicationReport.MECES_ProcessedRow, object> rimec = x => x.ReceiverEmail;
                            rows = sortBy.Direction == "ASC" ? report.MECES_Processed.OrderBy(rimec) : report.MECES_Processed.OrderByDescending(rimec);
                            Log.SaveToLog("Sorting By ReceiverEmail: " + sortBy.GetExpression);
                            break;
                        case "[SenderEmail]":
                            Func<dsUserCommunicationReport.MECES_ProcessedRow, object> semec = x => x.SenderEmail;
                            rows = sortBy.Direction == "ASC" ? report.MECES_Processed.OrderBy(semec) : report.MECES_Processed.OrderByDescending(semec);
                            Log.SaveToLog("Sorting By SenderEmail: " + sortBy.GetExpression);
                            break;
                        case "[direction]":
                            Func<dsUserCommunicationReport.MECES_ProcessedRow, object> direc = x => x.direction;
                            rows = sortBy.Direction == "ASC" ? report.MECES_Processed.OrderBy(direc) : report.MECES_Processed.OrderByDescending(direc);
                            Log.SaveToLog("Sorting By Direction: " + sortBy.GetExpression);
                            break;
                        case "[size]":
                            Func<dsUserCommunicationReport.MECES_ProcessedRow, object> size = x => x.size;
                            rows = sortBy.Direction == "ASC" ? report.MECES_Processed.OrderBy(size) : report.MECES_Processed.OrderByDescending(size);
                            Log.SaveToLog("Sorting By Size: " + sortBy.GetExpression);
                            break;
                    }

                    // Only a matched column produces an ordered sequence to copy into a new
                    // dataset. Otherwise the unsorted report is kept and the unmatched column name
                    // is logged.
                    if (rows != null)
                    {
                        Log.SaveToLog("Sorting done: " + sortBy.GetExpression);
                        dsUserCommunicationReport sortedReport = new dsUserCommunicationReport();
                        DataTableExtensions.CopyToDataTable<dsUserCommunicationReport.MECES_ProcessedRow>(rows, sortedReport.MECES_Processed, LoadOption.OverwriteChanges);
                        report = sortedReport;
                    }
                    else
                    {
                        Log.SaveToLog("sortBy.ColumnName: " + sortBy.ColumnName);
                        Log.SaveToLog("Sorting Was not done: " + sortBy.GetExpression);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception anywhere in filtering or sorting leaves report as it was at that
                // point, so the caller still gets a report with its User row.
                Log.SaveToLog("Error: Sorting of User Communication Report failed: " + e);
            }

            // The header row carries from, the three captions, the direction caption and both
            // dates as long date strings. Those strings are formatted in the current thread
            // culture, and the time of day is not shown.
            report.User.AddUserRow(from, emailFieldValue, cleanEmailFieldValue, directionFieldValue, subjectFieldValue, startDate.ToLongDateString(), endDate.ToLongDateString());

            return report;
        }

        /// <summary>
        /// Maps the filter's Expression name to a localized caption: NotEqualTo, EqualTo, Contains,
        /// StartsWith or EndsWith. Any other name returns an empty string. It reads
        /// connectionManager.ReportDB, so the manager must already exist, as it does in the
        /// GetEmails overload that calls this method.
        /// </summary>
        private string FilterText(UserCommunicationReportFilter filter)
        {
            string filterText = String.Empty;
            filter.ReportDB = connectionManager.ReportDB;
            try
            {
                switch (filter.Expression)
                {
                    case "NotEqualTo":
                        filterText = MEC.Reporting.Utilities.Resources.ReportFormating_Filter_NotEqualTo;
                        break;
                    case "EqualTo":
                        filterText = MEC.Reporting.Utilities.Resources.ReportFormating_Filter_EqualTo;
                        break;
                    case "Contains":
                        filterText = MEC.Reporting.Utilities.Resources.ReportFormating_Filter_Contains;
                        break;
                    case "StartsWith":
                        filterText = MEC.Reporting.Utilities.Resources.ReportFormating_Filter_StartsWith;
                        break;
                    case "EndsWith":
                        filterText = MEC.Reporting.Utilities.Resources.ReportFormating_Filter_EndsWith;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog("Error: Returning empty string. Failed to get Filter Text: " + e);
            }
            
            return filterText;
        }

        /// <summary>
        /// Dataset to GetEmails records from Email Users and Processed table
        /// </summary>
        public dsDefault.MECES_ProcessedDataTable GetEmails(string from, DateTime startDate, DateTime endDate, UserCommunicationReportFilter filter)
        {
            // Single-filter version of the email query that returns a plain table. Every error is
            // logged and swallowed, so the caller gets an empty or partial table instead of an
            // exception. It keeps uniqueguid as text and stores shortened subjects in
            // subjectShort, leaving subject whole.
            dsDefault.MECES_ProcessedDataTable dt = new dsDefault.MECES_ProcessedDataTable();
            try
            {
                if (connectionManager == null)
                    connectionManager = new ConnectionManager();

                if (filter != null)
                {
                    // The filter learns the database kind before its expression text is built
                    // below.
                    filter.ReportDB = connectionManager.ReportDB;
                }

                //Create an instance of the dataset.
                dsReportingWebSearch.SqlDataDataTable sqlDataTable = new dsReportingWebSearch.SqlDataDataTable();

                // As in the other overload, only the end date is widened to the last second of its
                // day.
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59); //just before midnight - end of date range

                DbCommand cmd = connectionManager.Connection.CreateCommand();

                #region DateTime PARAMETERS

                #region @StartDate
                DbParameter parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@startDate";
                parameter.Value = startDate;

                cmd.Parameters.Add(parameter);
                #endregion

                #region @EndDate
                parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@endDate";
                parameter.Value = endDate;

                cmd.Parameters.Add(parameter);
                #endregion

                #endregion
                #region String from
                parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@from";
                parameter.Value = from;
                parameter.DbType = DbType.String;
                cmd.Parameters.Add(parameter);
                #endregion

                #region Query Definition
                if (connectionManager.ReportDB == REPORTDB.SQLITE)
                {
                    #region ""
                    string emailFilter = String.Empty;
                    if (filter != null)
                    {
                        // Unlike the list overload, this filter goes into the SQL for any column.
                        // The column name is double-quoted, with embedded quotes doubled, so a"b
                        // becomes "a""b". A null column name becomes an empty quoted name.
                        emailFilter = " AND \"" + (filter.ColumnName ?? String.Empty).Replace("\"", "\"\"") + "\"" + filter.GetExpression();
                        DbParameter parameter1 = connectionManager.ConnectionFactory.CreateParameter();
                        parameter1.ParameterName = "@" + filter.ColumnName;
                        parameter1.Value = filter.FilterValue;
                        cmd.Parameters.Add(parameter1);
                    }

                    cmd.CommandText = @"
                    SELECT  
                    ""meces_processed"".""uniqueguid"" as ""UniqueId"", 
                    ""meces_processed"".""datetime"" as ""ProcDateTime"", 
                    ""meces_processed"".""subject"" as ""Subject"",
                    ""meces_processed"".""direction"" as ""Direction"",
                    ""meces_processed"".""size"" as ""Size"",
  	                ""meces_users"".""emailaddress"" as ""EmailAddress"",
                    ""meces_emailusers"".""type"" as ""EmailType""
 
                    FROM  
                    ""meces_processed"",
                    ""meces_users"",
                    ""meces_emailusers""


                    WHERE ""meces_processed"".""uniqueguid"" IN 

                    (
                    SELECT  
	                    ""meces_processed"".""uniqueguid""
	
                    FROM  
	                    ""meces_processed"",
	                    ""meces_users"",
	                    ""meces_emailusers""
	
                    WHERE 
	                    ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid"" AND
	                    ""meces_emailusers"".""userid"" = ""meces_users"".""id"" AND
	                    ""meces_processed"".""datetime"" BETWEEN @startDate AND @endDate  AND
	                    ""meces_users"".""emailaddress"" = @from
                        " + emailFilter + @"
                    ) AND
	

                    ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid"" AND
                    ""meces_emailusers"".""userid"" = ""meces_users"".""id""
                
                    ORDER BY
                    ""meces_processed"".""datetime"", ""meces_processed"".""uniqueguid"", ""meces_emailusers"".""type"" DESC";
                    #endregion
                }
                else
                {
                    #region []

                    string emailFilter = String.Empty;
                    if (filter != null)
                    {
                        // Bracket quoting doubles any closing bracket in the column name, so a]b
                        // becomes [a]]b]. The value is bound under a parameter named @ plus the
                        // raw column name.
                        emailFilter = " AND [" + (filter.ColumnName ?? String.Empty).Replace("]", "]]") + "]" + filter.GetExpression();
                        DbParameter parameter1 = connectionManager.ConnectionFactory.CreateParameter();
                        parameter1.ParameterName = "@" + filter.ColumnName;
                        parameter1.Value = filter.FilterValue;
                        cmd.Parameters.Add(parameter1);
                    }

                    cmd.CommandText =
                                    @"
                    SELECT  
                    [meces_processed].[uniqueguid] as [UniqueId], 
                    [meces_processed].[datetime] as [ProcDateTime], 
                    [meces_processed].[subject] as [Subject],
                    [meces_processed].[direction] as [Direction],
                    [meces_processed].[size] as [Size],
  	                [meces_users].[emailaddress] as [EmailAddress],
                    [meces_emailusers].[type] as [EmailType]
 
                    FROM  
                    [meces_processed],
                    [meces_users],
                    [meces_emailusers]


                    WHERE [meces_processed].[uniqueguid] IN 

                    (
                    SELECT  
	                    [meces_processed].[uniqueguid]
	
                    FROM  
	                    [meces_processed],
	                    [meces_users],
	                    [meces_emailusers]
	
                    WHERE 
	                    [meces_processed].[uniqueguid] = [meces_emailusers].[emailid] AND
	                    [meces_emailusers].[userid] = [meces_users].[id] AND
	                    [meces_processed].[datetime] BETWEEN @startDate AND @endDate  AND
	                    [meces_users].[emailaddress] = @from
                        " + emailFilter + @"
                    ) AND
	

                    [meces_processed].[uniqueguid] = [meces_emailusers].[emailid] AND
                    [meces_emailusers].[userid] = [meces_users].[id]
                
                    ORDER BY
                    [meces_processed].[datetime], [meces_processed].[uniqueguid], [meces_emailusers].[type] DESC";
                    #endregion
                }

                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = 0;
                #endregion

                // Here DbException is logged and swallowed as well, unlike the list overload,
                // which rethrows it. A failed fill therefore simply yields no rows.
                DbDataAdapter dataAdapter = null;
                try
                {
                    dataAdapter = connectionManager.ConnectionFactory.CreateDataAdapter();
                    dataAdapter.SelectCommand = cmd;

                    //Execute the SQL to return the dataset.
                    dataAdapter.Fill(sqlDataTable);
                    Log.SaveToLog("DataSet GetEmails Record count: " + sqlDataTable.Rows.Count);
                }
                catch (DbException dbe)
                {
                    Log.SaveToLog("error: dbexception UserCommunicationReport GetEmails for Report method have failed when using Connection Type of " +
                        connectionManager.ConnectionFactory.GetType().Name + " with the error message of " + dbe);
                }
                catch (Exception e)
                {
                    Log.SaveToLog("error: UserCommunicationReport GetEmails for Report method have failed when using Connection Type of " +
                     connectionManager.ConnectionFactory.GetType().Name + " with the error message of " + e);
                }
                finally
                {
                    if (connectionManager != null)
                    {
                        connectionManager.CleanUp();
                    }
                }

                //Transfer Records into datasets MECES_Processed table
                dsDefault.MECES_ProcessedRow newRowMECES_Processed = dt.NewMECES_ProcessedRow();

                //set all defaults
                newRowMECES_Processed.uniqueguid = String.Empty;
                // Same placeholder pattern as the list overload. This table stores uniqueguid as a
                // string, so its default is the empty string rather than a new Guid.
                newRowMECES_Processed.dateTime = DateTime.Now;
                newRowMECES_Processed.subject = String.Empty;
                newRowMECES_Processed.direction = "Sent";
                newRowMECES_Processed.size = 0;
                newRowMECES_Processed.SenderEmail = String.Empty;
                newRowMECES_Processed.ReceiverEmail = String.Empty;

                string prevUniqueId = String.Empty;
                string _ReceiverEmailShortString = String.Empty;

                // Uses the same grouping as the list overload: rows of one message are merged
                // until UniqueId changes, and then the finished row is added.
                for (int i = 0; i < sqlDataTable.Rows.Count; i++)
                {
                    if (prevUniqueId != sqlDataTable[i].UniqueId)
                    {
                        if (i > 0)
                        {
                            if (newRowMECES_Processed.ReceiverEmail.Length >= 70)
                            {
                                _ReceiverEmailShortString = newRowMECES_Processed.ReceiverEmail.Remove(65);
                                _ReceiverEmailShortString += "...";
                                newRowMECES_Processed.ReceiverEmailShort = _ReceiverEmailShortString;
                            }
                            else
                            {
                                newRowMECES_Processed.ReceiverEmailShort = newRowMECES_Processed.ReceiverEmail;
                            }

                            // A subject longer than 75 characters gives a 73-character
                            // subjectShort made of the first 70 characters plus three dots. For
                            // example, a 90-character subject keeps its full subject and gets the
                            // 73-character short form.
                            if (newRowMECES_Processed.subject.Length > 75)
                            {
                                _ReceiverEmailShortString = newRowMECES_Processed.subject.Remove(70); //add 10 so that it will be less than SenderEmail
                                _ReceiverEmailShortString += "...";
                                newRowMECES_Processed.subjectShort = _ReceiverEmailShortString;
                            }
                            else
                            {
                                newRowMECES_Processed.subjectShort = newRowMECES_Processed.subject;
                            }

                            dt.AddMECES_ProcessedRow(newRowMECES_Processed);
                        }

                        newRowMECES_Processed = dt.NewMECES_ProcessedRow();

                        //set all defaults
                        newRowMECES_Processed.uniqueguid = String.Empty;
                        newRowMECES_Processed.dateTime = DateTime.Now;
                        newRowMECES_Processed.subject = String.Empty;
                        newRowMECES_Processed.direction = "Sent";
                        newRowMECES_Processed.size = 0;
                        newRowMECES_Processed.SenderEmail = String.Empty;
                        newRowMECES_Processed.ReceiverEmail = String.Empty;

                        prevUniqueId = sqlDataTable[i].UniqueId;
                        // UniqueId is copied as text without parsing, so no message loses its id
                        // as it can in the Guid-typed overload.
                        newRowMECES_Processed.uniqueguid = sqlDataTable[i].UniqueId;
                        newRowMECES_Processed.dateTime = sqlDataTable[i].ProcDateTime;
                        newRowMECES_Processed.size = sqlDataTable[i].Size;
                        newRowMECES_Processed.subject = sqlDataTable[i].Subject;
                    }

                    if (newRowMECES_Processed.direction != "SentReceived")
                    {
                        if (sqlDataTable[i].Direction == 1) //EmailDirection.Outgoing)
                        {
                            newRowMECES_Processed.direction = "Sent";
                        }
                        else
                        {
                            newRowMECES_Processed.direction = "Received";
                        }
                    }

                    // Same participant rules as the list overload: types 2 and 3 set the sender,
                    // type 3 also replaces the receivers, and other types are appended.
                    if (sqlDataTable[i].EmailType == 2 || sqlDataTable[i].EmailType == 3) //EmailUsersType.From
                    {
                        newRowMECES_Processed.SenderEmail = sqlDataTable[i].EmailAddress;

                        if (sqlDataTable[i].EmailType != 2) //EmailUsersType.To
                        {
                            newRowMECES_Processed.direction = "SentReceived";
                            newRowMECES_Processed.ReceiverEmail = sqlDataTable[i].EmailAddress;
                        }
                    }
                    else
                    {
                        if (newRowMECES_Processed.ReceiverEmail != String.Empty)
                            newRowMECES_Processed.ReceiverEmail += "; ";

                        newRowMECES_Processed.ReceiverEmail += sqlDataTable[i].EmailAddress;
                    }
                }

                //needed to handle the last record case (for outputting ReceiverEmailShort)
                if (sqlDataTable.Rows.Count > 0)
                {
                    // Finishes and adds the last message, which the loop leaves pending because no
                    // later Guid change closes it.
                    if (newRowMECES_Processed.ReceiverEmail.Length >= 70)
                    {
                        _ReceiverEmailShortString = newRowMECES_Processed.ReceiverEmail.Remove(65);
                        _ReceiverEmailShortString += "...";
                        newRowMECES_Processed.ReceiverEmailShort = _ReceiverEmailShortString;
                    }
                    else
                    {
                        newRowMECES_Processed.ReceiverEmailShort = newRowMECES_Processed.ReceiverEmail;
                    }

                    if (newRowMECES_Processed.subject.Length > 75)
                    {
                        _ReceiverEmailShortString = newRowMECES_Processed.subject.Remove(70); //add 10 so that it will be less than SenderEmail
                        _ReceiverEmailShortString += "...";
                        newRowMECES_Processed.subjectShort = _ReceiverEmailShortString;
                    }
                    else
                    {
                        newRowMECES_Processed.subjectShort = newRowMECES_Processed.subject;
                    }

                    dt.AddMECES_ProcessedRow(newRowMECES_Processed);
                }


            }
            catch (Exception ex1)
            {
                Log.SaveToLog("Error: GetEmails - " + ex1);
            }
            Log.SaveToLog("Row count - " + dt.Rows.Count);
            return dt;
        }

        /// <summary>
        /// Starts report generation for requestedUser and returns at once. It returns false while
        /// that user's previous report is still in progress. A finished but uncollected entry is
        /// discarded and replaced by the new request.
        /// </summary>
        public bool GetEmails(string requestedUser, string from, List<UserCommunicationReportFilter> filters, DateTime startDate, DateTime endDate, SearchSorting sortBy, string extension)
        {
            lock (reportGenerated)
            {
                if (reportGenerated.ContainsKey(requestedUser))
                {
                    // Any code other than UCR_IN_PROGRESS counts as finished, including the error
                    // codes, so a failed report never blocks a new request.
                    if (ReportGenerationInProgress(requestedUser) != UcrResult.UCR_IN_PROGRESS)
                    {
                        reportGenerated.Remove(requestedUser);
                    }
                    else
                    {
                        return false;
                    }
                }
                ReportGenSettings rSettings = new ReportGenSettings(requestedUser, from, filters, startDate, endDate, sortBy, extension);
                // The entry is added before the thread starts, so the worker's later lookup by
                // requestedUser finds it. ReportGenerationInProgress reads this entry until the
                // worker changes its ReturnCode.
                reportGenerated.Add(requestedUser, new Ucr(true));
                // Unlike the submit methods, this thread is not marked as a background thread, so
                // it keeps the process alive until the export finishes.
                Thread reportGenerator = new Thread(new ParameterizedThreadStart(GetEmails));

                reportGenerator.Start(rSettings);

                return true;
            }
        }

        /// <summary>
        /// Worker for the per-user report. It builds the dataset, exports it in the requested
        /// format and stores the bytes and result code in reportGenerated under its lock.
        /// </summary>
        private void GetEmails(object parameter)
        {
            // The thread culture is switched only for a culture other than en. Passing false to
            // CultureInfo ignores user overrides from the machine settings, so formatting follows
            // the plain culture.
            if (culture != "en")
            {
                CultureInfo ci = new CultureInfo(culture, false);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }

            Log.SaveToLog("Creating Report In Background Thread");

            ReportGenSettings rSettings = (ReportGenSettings)parameter;

            dsUserCommunicationReport ds = null;

            try
            {
                // A DbException rethrown by this overload lands in the general catch below and
                // sets UCR_UNKNOWN.
                ds = GetEmails(rSettings.From, rSettings.Filters, rSettings.StartDate, rSettings.EndDate, rSettings.SortBy);
                UserCommunicationReport r = new UserCommunicationReport();
                r.DataSource = ds;

                // Extension names match only in exact lower case. Anything unmatched, including
                // upper-case names, is exported as PDF.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    switch (rSettings.Extension)
                    {
                        case "pdf":
                            r.ExportToPdf(memoryStream);
                            break;
                        case "xlsx":
                            r.ExportToXlsx(memoryStream);
                            break;
                        case "rtf":
                            r.ExportToRtf(memoryStream);
                            break;
                        case "mht":
                            r.ExportToMht(memoryStream);
                            break;
                        case "html":
                            // Page-by-page single-file HTML with embedded images keeps the whole
                            // export in one stream, with no separate image files.
                            HtmlExportOptions htmlOptions = r.ExportOptions.Html;
                            htmlOptions.EmbedImagesInHTML = true;
                            htmlOptions.ExportMode = HtmlExportMode.SingleFilePageByPage;
                            r.ExportToHtml(memoryStream, htmlOptions);
                            break;
                        case "csv":
                            // Encoding.Unicode in .NET is UTF-16 little-endian, so the CSV bytes
                            // use two bytes per basic character.
                            CsvExportOptions csvOptions = new CsvExportOptions();
                            csvOptions.Encoding = System.Text.Encoding.Unicode;
                            r.ExportToCsv(memoryStream, csvOptions);
                            break;
                        case "png":
                            r.ExportToImage(memoryStream);//not sure if this will work on a server without a display card
                            break;
                        default:
                            r.ExportToPdf(memoryStream);
                            break;
                    }

                    // ToArray copies the stream contents before the using block disposes it. The
                    // bytes and UCR_UPDATE are set together under the lock, so a poller never sees
                    // one without the other.
                    lock (reportGenerated)
                    {
                        reportGenerated[rSettings.RequestedUser].ReportData = memoryStream.ToArray();
                        reportGenerated[rSettings.RequestedUser].ReturnCode = UcrResult.UCR_UPDATE;
                    }
                }
                Log.SaveToLog("Report Generated");
            }
            catch (OutOfMemoryException oeExcpt)
            {
                // Running out of memory gets its own result code. The log records how many message
                // rows were built, or 0 if the dataset was never created.
                lock (reportGenerated)
                {
                    reportGenerated[rSettings.RequestedUser].ReturnCode = UcrResult.UCR_INSUFFICIENT_MEMORY;
                }
                Log.SaveToLog("Error: generating report out of memory: " + oeExcpt + " number or records being processed: " + (ds != null ? ds.MECES_Processed.Count : 0));
            }
            catch (Exception e)
            {
                lock (reportGenerated)
                {
                    reportGenerated[rSettings.RequestedUser].ReturnCode = UcrResult.UCR_UNKNOWN;
                }
                Log.SaveToLog("Error: generating report: " + e);
            }
        }

        /// <summary>
        /// Returns the stored code for the user's entry. A user with no entry reads as
        /// UCR_REPORT_READY, which includes a user whose report has already been collected.
        /// </summary>
        public UcrResult ReportGenerationInProgress(string requestedUser)
        {
            lock (reportGenerated)
            {
                if (reportGenerated.ContainsKey(requestedUser))
                {
                    return reportGenerated[requestedUser].ReturnCode;
                }
                else
                {
                    return UcrResult.UCR_REPORT_READY;
                }
            }
        }

        /// <summary>
        /// One-time retrieval: returns the stored bytes and removes the entry, so a second call
        /// returns null. The entry is removed whatever its state, so calling this before the worker
        /// finishes returns whatever ReportData holds at that moment.
        /// </summary>
        public byte[] GetReportGenerated(string requestedUser)
        {
            lock (reportGenerated)
            {
                if (reportGenerated.ContainsKey(requestedUser))
                {
                    byte[] returnByte = reportGenerated[requestedUser].ReportData;
                    reportGenerated.Remove(requestedUser);
                    return returnByte;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
