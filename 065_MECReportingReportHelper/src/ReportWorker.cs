/*
 * Runs report generation, mail-insights reports, searches and user retrievals on background
 * threads for remoting callers, and tracks their progress in shared status lists keyed by guid.
 * The submit methods for these four kinds create a thread, register a status entry and the thread
 * handle under a write lock, and only then start the thread. The static Update methods overwrite
 * progress and payload for a guid, and the Get methods read it back, removing the entry once it
 * reads COMPLETED. Three independent static locks guard the report, search and users lists, and
 * GeneratedReportsCleanUp expires old or failed report and search entries and aborts their
 * threads.
 */
using System;
using MEC.Reporting.Base;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using MEC.Reporting.Generator;
using MEC.Reporting.Utilities;
using System.Configuration;
using System.Data;

namespace MEC.Reporting.ReportHelper
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remoting callers work through a proxy and every call
    /// runs in this process, against the static locks and the SharedProcess and LocalProcess
    /// collections used here.
    /// </summary>
    public class ReportWorker : MarshalByRefObject
    {
        /// <summary>
        /// Lifetime in hours of report and search entries before GeneratedReportsCleanUp drops
        /// them. It starts at 1 and is static, so any constructor call that reads a positive
        /// ReportTTL setting changes it for every instance.
        /// </summary>
        private static double REPORT_TTL = 1;
        /// <summary>
        /// The three locks are separate, so report, search and users traffic never block one
        /// another; the report lock covers both normal and mail-insights reports, since both go
        /// into SharedProcess.GeneratedReports.
        /// </summary>
        private static ReaderWriterLockSlim REPORT_LOCK = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private static ReaderWriterLockSlim SEARCH_LOCK = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private static ReaderWriterLockSlim USERS_LOCK = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Returning null gives this remoting object an unlimited lease, so the proxy stays usable
        /// however long clients wait between polls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        private string productPath;
        private string binPath;
        /// <summary>
        /// Culture handed to each ReportGenerator, Search and Export this worker creates for the
        /// threads it starts.
        /// </summary>
        private string culture = "en";
        internal ReportWorker(string culture)
        {
            this.culture = culture;

            //ReportTTL(Hours)
            double var = Convert.ToDouble(ConfigurationSettings.AppSettings["ReportTTL"]);
            if (var > 0)
            {
                REPORT_TTL = var;
            }

            productPath = ConfigurationSettings.AppSettings["ProductPath"];
            // binPath stays null unless both ProductPath and BinariesPath are set; Path.Combine
            // returns BinariesPath alone when that value is a rooted path.
            if (productPath != null && ConfigurationSettings.AppSettings["BinariesPath"] != null)
            {
                binPath = Path.Combine(productPath, ConfigurationSettings.AppSettings["BinariesPath"]);
            }
            Log.SaveToLog(string.Format("Time to Live for Report is set at {0} hours", REPORT_TTL));
            
        }
        /// <summary>
        /// Returns true once the worker thread has started, not when the report is finished;
        /// callers then poll GetStatus with the same guid. It returns false when registration fails
        /// or anything throws, and in that case the thread is never started.
        /// </summary>
        internal bool SubmitReport(string reportId, bool customReport, Guid guid)
        {
            try
            {
                ReportGeneratorParams param = new ReportGeneratorParams();
                param.CustomReport = customReport;
                param.ReportId = reportId;
                param.ReportGuid = guid;
                // A background thread, so a generation still running does not keep the process
                // alive when it exits.
                Thread t = new Thread(new ParameterizedThreadStart(SubmitReportTask));
                t.IsBackground = true;
                // ManagedThreadId is already assigned before Start. Registering first means the
                // status entry and the thread handle exist before any work for this guid begins.
                bool isInserted = InsertStatus(guid, t.ManagedThreadId, t);
                
                Log.SaveToLog(string.Format("Updating of Report status with Guid {0}: {1}", guid, isInserted));

                if (isInserted)
                {
                    t.Start(param);
                    Log.SaveToLog(string.Format("Submitted Report with parameters [ReportId={0}]; [CustomReport={1}]; [culture={2}]; [ReportGuid={3}]", reportId, customReport, culture, guid));
                }
                else
                {
                    Log.SaveToLog("Warning: Updating of Report status failed!");
                    return false;
                }
            }

            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Submit Report for generation failure at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Entry point of the worker thread; the cast matches the ReportGeneratorParams object
        /// passed to Start.
        /// </summary>
        private void SubmitReportTask(object param)
        {
            MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator(culture);
            reportGenerator.Trigger((ReportGeneratorParams)param);
        }

        /// <summary>
        /// Follows the same register-then-start sequence as SubmitReport and uses the same report
        /// list and REPORT_LOCK, so GetStatus and the clean-up treat mail-insights entries like any
        /// other report.
        /// </summary>
        internal bool SubmitMailInsightsReport(Guid guid, List<string> emails)
        {
            try
            {
                MailInsightsParams param = new MailInsightsParams();
                param.ReportGuid = guid;
                param.Emails = emails;
                Thread t = new Thread(new ParameterizedThreadStart(SubmitMailInsightsReportTask));
                t.IsBackground = true;
                bool isInserted = InsertStatus(guid, t.ManagedThreadId, t);

                Log.SaveToLog(string.Format("Updating of Mail Insights Report status with Guid {0}: {1}", guid, isInserted));

                if (isInserted)
                {
                    t.Start(param);
                    Log.SaveToLog(string.Format("Submitted Mail Insights Report with parameters [ReportGuid={0}] [culture={1}] [Emails={2}]", guid, culture, emails.Count));
                }
                else
                {
                    Log.SaveToLog("Warning: Updating of Mail Insights Report status failed!");
                    return false;
                }
            }

            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Submit Report for generation failure at SubmitReport(): {0}", ex));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Entry point of the mail-insights thread; the cast matches the MailInsightsParams object
        /// passed to Start.
        /// </summary>
        private void SubmitMailInsightsReportTask(object param)
        {
            MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator(culture);
            reportGenerator.GenerateMailInsightsReport((MailInsightsParams)param);
        }
        /// <summary>
        /// Scans from the front and changes only the first entry with this guid, replacing both its
        /// progress and its payload. It returns false when no entry matches, for example after
        /// GetStatus removed a completed entry or the clean-up expired it; exceptions are logged
        /// and also give false.
        /// </summary>
        internal static bool UpdateStatus(Guid guid, PROGRESS progress, object report)
        {
            bool updated = false;
            try
            {
                // A write lock, because matching entries are changed in place.
                REPORT_LOCK.EnterWriteLock();
                for ( int i = 0; i < SharedProcess.GeneratedReports().Count; i++)
                {
                    if (guid == SharedProcess.GeneratedReports()[i].Id)
                    {
                        SharedProcess.GeneratedReports()[i].Progress = progress;
                        SharedProcess.GeneratedReports()[i].Report = report;
                        updated = true;
                        break;
                    }
                }
                return updated;
            }

            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst updating status of submitted report for generation at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return updated;
            }
            finally
            {
                // The IsWriteLockHeld check stops finally from exiting a lock that EnterWriteLock
                // never acquired, which would throw SynchronizationLockException and hide the
                // result.
                if (REPORT_LOCK.IsWriteLockHeld)
                {
                    REPORT_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Adds a new ReportStatus for the guid and stores the thread handle under the same guid,
        /// both under REPORT_LOCK; threadId goes only into the status record.
        /// </summary>
        internal bool InsertStatus(Guid guid, int threadId, Thread thread)
        {
            bool isInserted = false;
            try
            {
                ReportStatus rs = new ReportStatus(guid, threadId);
                REPORT_LOCK.EnterWriteLock();
                SharedProcess.GeneratedReports().Add(rs);
                // This thread map is what KillThreadReport later looks up by guid when an entry is
                // cleaned.
                LocalProcess.GeneratedThreads().Add(guid, thread);
                isInserted = true;
                return isInserted;
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst inserting status of submitted report for generation at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return isInserted;
            }
            finally
            {
                if (REPORT_LOCK.IsWriteLockHeld)
                {
                    REPORT_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Start followed by Join keeps this call synchronous for the remoting client while the
        /// lookup itself runs on a short-lived thread; any failure caught here returns an empty
        /// list rather than null.
        /// </summary>
        internal List<FilterReportingServer> CallGetReportingServers()
        {
            try
            {
                MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator();
                // its embedded Firebird connection opened and closed on a thread of its own, as the searches' are: closed on
                // this long-lived remoting thread (or left to the exit's fb_shutdown on the main thread) the engine can spin (README)
                List<FilterReportingServer> servers = null;
                // The lambda writes the captured local, and Join makes that write visible before
                // servers is returned.
                Thread thread = new Thread(() => servers = reportGenerator.GetReportingServers());
                thread.Start();
                thread.Join();
                return servers;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Getting reporting servers failure at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex));
                return new List<FilterReportingServer>();
            }
        }
        /// <summary>
        /// Returns a new record, which stays ERROR with a null report when no entry has the guid.
        /// It scans from the newest entry and stops at the first match. On COMPLETED the report is
        /// copied out and the entry removed, so a finished report is handed out once and the next
        /// poll for that guid gets ERROR; any other progress leaves the entry in place.
        /// </summary>
        internal static ReportStatus GetStatus(Guid guid)
        {
            ReportStatus rs = new ReportStatus(guid, PROGRESS.ERROR, null);
            try
            {
                // A write lock rather than a read lock, because the entry may be removed.
                REPORT_LOCK.EnterWriteLock();

                for ( int i = SharedProcess.GeneratedReports().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.GeneratedReports()[i].Id == guid)
                    {
                        rs.Progress = SharedProcess.GeneratedReports()[i].Progress;
                        if (rs.Progress == PROGRESS.COMPLETED)
                        {
                            rs.Report = SharedProcess.GeneratedReports()[i].Report;
                            SharedProcess.GeneratedReports().RemoveAt(i);
                        }
                        break;
                    }
                }

                // Released here on the normal path; the finally check then finds the lock no
                // longer held and skips a second exit.
                REPORT_LOCK.ExitWriteLock();

                return rs;
                
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst returning status of submitted report for generation at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return rs;
            }

            finally
            {
                if (REPORT_LOCK.IsWriteLockHeld)
                {
                    REPORT_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Sweeps the report list, then the search list, walking each from the last index down so
        /// that RemoveAt never shifts entries not yet visited. An entry goes when it is older than
        /// REPORT_TTL hours or in ERROR, whether it is still running or completed but never
        /// fetched, and its thread is aborted.
        /// </summary>
        internal void GeneratedReportsCleanUp()
        {
            try
            {
                DateTime currentTime = DateTime.UtcNow;

                Log.SaveToLog("Entering Reporting clean up...");

                // Count is read before the lock is taken and only decides whether to sweep; the
                // loop bounds are read again under the lock.
                if (SharedProcess.GeneratedReports().Count > 0)
                {
                    REPORT_LOCK.EnterWriteLock();

                    for (int i = SharedProcess.GeneratedReports().Count - 1; i >= 0; i--)
                    {
                        Guid id = SharedProcess.GeneratedReports()[i].Id;
                        DateTime submitTime = SharedProcess.GeneratedReports()[i].SubmitTime;
                        PROGRESS progress = SharedProcess.GeneratedReports()[i].Progress;

                        Log.SaveToLog(string.Format("Report Guid: {0}", id));
                        Log.SaveToLog(string.Format("Report Submit Time: {0}", submitTime));
                        Log.SaveToLog(string.Format("Report progress: {0}", Enum.GetName(typeof(PROGRESS), progress)));

                        // Example with a TTL of 1: an entry submitted at 09:00 is removed by a
                        // sweep at 10:00:01 UTC, but kept at 09:59 unless its progress is ERROR.
                        if (submitTime.AddHours(REPORT_TTL) < currentTime || progress == PROGRESS.ERROR)
                        {
                            SharedProcess.GeneratedReports().RemoveAt(i);
                            // Called while REPORT_LOCK is held; KillThreadReport logs its own
                            // failures, so one bad entry does not stop the loop.
                            KillThreadReport(id);
                            Log.SaveToLog(string.Format("Cleaned Report with Guid: {0}", id));
                        }
                    }

                    REPORT_LOCK.ExitWriteLock();
                }
                else
                {
                    Log.SaveToLog("No Reports to clean up...");
                }

                Log.SaveToLog("Entering Searches clean up...");

                if (SharedProcess.Searches().Count > 0)
                {
                    SEARCH_LOCK.EnterWriteLock();

                    for (int i = SharedProcess.Searches().Count - 1; i >= 0; i--)
                    {
                        Guid id = SharedProcess.Searches()[i].Id;
                        DateTime submitTime = SharedProcess.Searches()[i].SubmitTime;
                        PROGRESS progress = SharedProcess.Searches()[i].Progress;

                        Log.SaveToLog(string.Format("Search Guid: {0}", id));
                        Log.SaveToLog(string.Format("Search Submit Time: {0}", submitTime));
                        Log.SaveToLog(string.Format("Search progress: {0}", Enum.GetName(typeof(PROGRESS), progress)));

                        // Searches use the same REPORT_TTL and are killed through the same thread
                        // map, because InsertSearchStatus registers search threads there under
                        // their guid.
                        if (submitTime.AddHours(REPORT_TTL) < currentTime || progress == PROGRESS.ERROR)
                        {
                            SharedProcess.Searches().RemoveAt(i);
                            KillThreadReport(id);
                            Log.SaveToLog(string.Format("Cleaned Search with Guid: {0}", id));
                        }
                    }

                    SEARCH_LOCK.ExitWriteLock();
                }
                else
                {
                    Log.SaveToLog("No Searches to clean up...");
                }
            }

            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst performing CleanUp of Generated Reports at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex));
            }
            finally
            {
                // Releases whichever lock an exception left held, so a failure in one sweep cannot
                // leave the other list blocked.
                if (REPORT_LOCK.IsWriteLockHeld)
                {
                    REPORT_LOCK.ExitWriteLock();
                }

                if (SEARCH_LOCK.IsWriteLockHeld)
                {
                    SEARCH_LOCK.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Same register-then-start pattern as SubmitReport, with the guid taken from
        /// sp.SearchStatus.Id. A null sp or SearchStatus throws before anything is registered, and
        /// false is returned.
        /// </summary>
        internal bool SubmitSearch(SearchProperties sp)
        {
            try
            {
                Thread t = new Thread(new ParameterizedThreadStart(SubmitSearchTask));
                t.IsBackground = true;
                // The list receives a new SearchStatus built from this id, not the sp.SearchStatus
                // object itself.
                bool isInserted = InsertSearchStatus(sp.SearchStatus.Id, t.ManagedThreadId, t);

                Log.SaveToLog(string.Format("Updating of Search status with Guid {0}: {1}", sp.SearchStatus.Id, isInserted));

                if (isInserted)
                {
                    t.Start(sp);
                    Log.SaveToLog(string.Format("Submitted Search with parameter [FromEmail={0}]", sp.SearchParams.FromEmail));
                }
                else
                {
                    Log.SaveToLog("Warning: Updating of Search status failed!");
                    return false;
                }
            }

            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Submit Search failure at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point of the search thread; the cast matches the SearchProperties object passed to
        /// Start.
        /// </summary>
        private void SubmitSearchTask(object param)
        {
            Search search = new Search(culture);
            search.Trigger((SearchProperties)param);
        }

        /// <summary>
        /// Works like UpdateStatus, but on the search list under SEARCH_LOCK with a dsDefault
        /// payload; it returns false when the guid is no longer listed.
        /// </summary>
        internal static bool UpdateSearchStatus(Guid guid, PROGRESS progress, dsDefault report)
        {
            bool updated = false;
            try
            {
                SEARCH_LOCK.EnterWriteLock();
                for (int i = 0; i < SharedProcess.Searches().Count; i++)
                {
                    if (guid == SharedProcess.Searches()[i].Id)
                    {
                        SharedProcess.Searches()[i].Progress = progress;
                        SharedProcess.Searches()[i].Report = report;
                        updated = true;
                        break;
                    }
                }
                return updated;
            }

            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst updating status of search at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return updated;
            }
            finally
            {
                if (SEARCH_LOCK.IsWriteLockHeld)
                {
                    SEARCH_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Adds a new SearchStatus and stores the thread handle under the guid, both under
        /// SEARCH_LOCK; threadId is not stored.
        /// </summary>
        internal bool InsertSearchStatus(Guid guid, int threadId, Thread thread)
        {
            bool isInserted = false;
            try
            {
                SearchStatus ss = new SearchStatus(guid);
                SEARCH_LOCK.EnterWriteLock();
                SharedProcess.Searches().Add(ss);
                LocalProcess.GeneratedThreads().Add(guid, thread);
                isInserted = true;
                return isInserted;
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst inserting status of serach generation at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return isInserted;
            }
            finally
            {
                if (SEARCH_LOCK.IsWriteLockHeld)
                {
                    SEARCH_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Unlike GetStatus, a match that is not completed does not stop the scan, so older entries
        /// with the same guid are also visited and the last one visited sets Progress. The first
        /// COMPLETED match met from the end is returned and removed. With one entry per guid both
        /// methods behave alike.
        /// </summary>
        internal static SearchStatus GetSearchStatus(Guid guid)
        {
            SearchStatus ss = new SearchStatus(guid, PROGRESS.ERROR, null);
            try
            {
                SEARCH_LOCK.EnterWriteLock();

                for (int i = SharedProcess.Searches().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.Searches()[i].Id == guid)
                    {
                        ss.Progress = SharedProcess.Searches()[i].Progress;
                        if (ss.Progress == PROGRESS.COMPLETED)
                        {
                            ss.Report = SharedProcess.Searches()[i].Report;
                            SharedProcess.Searches().RemoveAt(i);
                            Log.SaveToLog(string.Format("Search {0} returned as completed and removed from shared process", guid));
                            break;
                        }
                    }
                }

                SEARCH_LOCK.ExitWriteLock();

                return ss;

            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst returning status of submitted Search at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return ss;
            }

            finally
            {
                if (SEARCH_LOCK.IsWriteLockHeld)
                {
                    SEARCH_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Same register-then-start pattern for user retrieval, keyed by up.UsersStatus.Id, with
        /// its entries in a separate list under USERS_LOCK.
        /// </summary>
        internal bool SubmitUsersRetrieval(UsersProperties up)
        {
            try
            {
                Thread t = new Thread(new ParameterizedThreadStart(SubmitUsersTask));
                t.IsBackground = true;
                bool isInserted = InsertUsersStatus(up.UsersStatus.Id, t.ManagedThreadId, t);

                Log.SaveToLog(string.Format("Updating of Users retrieval status with Guid {0}: {1}", up.UsersStatus.Id, isInserted));

                if (isInserted)
                {
                    t.Start(up);
                    Log.SaveToLog(string.Format("Submitted Users retrieval with parameter [Start Date={0}] and [End Date={1}]", up.UsersParams.StartDate, up.UsersParams.EndDate));
                }
                else
                {
                    Log.SaveToLog("Warning: Updating of Users retrieval status failed!");
                    return false;
                }
            }

            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Submit Search failure at SubmitSearch(): {0}", ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Entry point of the users thread; the cast matches the UsersProperties object passed to
        /// Start.
        /// </summary>
        private void SubmitUsersTask(object param)
        {
            Search search = new Search(culture);
            search.TriggerUsersRetrieval((UsersProperties)param);
        }

        /// <summary>
        /// Works like UpdateStatus, but on the users list under USERS_LOCK, storing the DataSet as
        /// the payload.
        /// </summary>
        internal static bool UpdateUsersStatus(Guid guid, PROGRESS progress, DataSet users)
        {
            bool updated = false;
            try
            {
                USERS_LOCK.EnterWriteLock();
                for (int i = 0; i < SharedProcess.UsersRetrieval().Count; i++)
                {
                    if (guid == SharedProcess.UsersRetrieval()[i].Id)
                    {
                        SharedProcess.UsersRetrieval()[i].Progress = progress;
                        SharedProcess.UsersRetrieval()[i].Users = users;
                        updated = true;
                        break;
                    }
                }
                return updated;
            }

            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst updating status of Users retrieval at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return updated;
            }
            finally
            {
                if (USERS_LOCK.IsWriteLockHeld)
                {
                    USERS_LOCK.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Adds a new UsersStatus and stores the thread handle in the same thread map that reports
        /// and searches use, so all three kinds share one guid-keyed collection.
        /// </summary>
        internal bool InsertUsersStatus(Guid guid, int threadId, Thread thread)
        {
            bool isInserted = false;
            try
            {
                UsersStatus us = new UsersStatus(guid);
                USERS_LOCK.EnterWriteLock();
                SharedProcess.UsersRetrieval().Add(us);
                LocalProcess.GeneratedThreads().Add(guid, thread);
                isInserted = true;
                return isInserted;
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst inserting status of Users retrieval at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return isInserted;
            }
            finally
            {
                if (USERS_LOCK.IsWriteLockHeld)
                {
                    USERS_LOCK.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Behaves like GetStatus: it stops at the first match from the end and hands out a
        /// completed result once. Here the lock is released only in finally.
        /// </summary>
        internal static UsersStatus GetUsersStatus(Guid guid)
        {
            UsersStatus us = new UsersStatus(guid, PROGRESS.ERROR, null);
            try
            {
                USERS_LOCK.EnterWriteLock();
                for (int i = SharedProcess.UsersRetrieval().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.UsersRetrieval()[i].Id == guid)
                    {
                        us.Progress = SharedProcess.UsersRetrieval()[i].Progress;
                        if (us.Progress == PROGRESS.COMPLETED)
                        {
                            us.Users = SharedProcess.UsersRetrieval()[i].Users;
                            SharedProcess.UsersRetrieval().RemoveAt(i);
                            Log.SaveToLog(string.Format("Users retrieval {0} returned as completed and removed from shared process", guid));
                        }
                        break;
                    }
                }
                return us;

            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst returning status of submitted Users retrieval at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, e));
                return us;
            }
            finally
            {
                if (USERS_LOCK.IsWriteLockHeld)
                {
                    USERS_LOCK.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread, with no status entry or thread; the result is
        /// Export.Trigger's value, or false if it throws.
        /// </summary>
        internal bool SubmitExport(ExportProperties ep)
        {
            try
            {
                Log.SaveToLog(string.Format("Submitted Export to File: {0}", ep.FilePath));
                Export export = new Export(culture);
                return export.Trigger(ep);
            }

            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Submit Export To File failure at {0}(): {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, ex));
                return false;
            }
        }
        /// <summary>
        /// Aborts the thread registered under the guid and removes it from the thread map. Any
        /// exception other than ThreadAbortException, such as a failed lookup, skips the Remove and
        /// is logged by the outer catch, so callers never see an exception from here.
        /// </summary>
        private void KillThreadReport(Guid id)
        {
            try
            {
                Log.SaveToLog("Entering Reporting thread kill procedure...");
                try
                {
                    // Thread.Abort raises ThreadAbortException in the target thread, which ends
                    // the generation or search it is running.
                    LocalProcess.GeneratedThreads()[id].Abort();
                }
                catch (ThreadAbortException ex)
                {
                    Log.SaveToLog(string.Format("Reporting thread failed to be killed with error: {0}", ex.Message));
                }

                LocalProcess.GeneratedThreads().Remove(id);
                Log.SaveToLog("Reporting thread was killed");
            }

            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Reporting thread failed to be killed or local process clean failed: {0}", e));
            }
        }
    }
}
