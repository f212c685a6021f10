/*
 * Removes expired or failed jobs from the shared report and search status lists and stops their
 * registered threads. GeneratedReportsCleanUp takes a time to live in hours and takes one UTC
 * timestamp for both passes, so reports and searches are judged against the same moment. Each pass
 * tries its lock for up to 3000 ms and skips that round if it cannot get the lock. The two static
 * locks here are separate instances from those held by ReportTaskWorker and SearchTaskWorker.
 */
using System;

using MEC.Reporting.Base;
using MEC.Reporting.Utilities;
using System.Threading;

namespace MEC.Reporting.ReportHelper
{
    internal class TaskWorkerManager
    {
        private static readonly ReaderWriterLockSlim ReportLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private static readonly ReaderWriterLockSlim SearchLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Perform clean up of the generated reports by taking into account reports TTL stored correctly
        /// </summary>
        internal void GeneratedReportsCleanUp(double reportTtl)
        {
            try
            {
                DateTime utcNow = DateTime.UtcNow;
                
                CleanUpReports(reportTtl, utcNow);
                CleanUpSearches(reportTtl, utcNow);
                
                return;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst performing CleanUp of Generated Reports at GeneratedReportsCleanUp(): {ex}");
                return;
            }
            finally
            {
                // Each pass releases its lock on the normal path. These checks release a lock only
                // when an exception left it held by this thread.
                if (ReportLock.IsWriteLockHeld) ReportLock.ExitWriteLock();
                if (SearchLock.IsWriteLockHeld) SearchLock.ExitWriteLock();
            }
        }

        private void CleanUpReports(double reportTtl, DateTime utcNow)
        {
            Log.SaveToLog("Entering Reporting clean up...");

            // An empty list returns before any attempt to take the lock.
            if (SharedProcess.GeneratedReports().Count <= 0)
            {
                Log.SaveToLog("No Reports to clean up...");
                return;
            }

            if (!ReportLock.TryEnterWriteLock(3000)) return;

            for (int i = SharedProcess.GeneratedReports().Count - 1; i >= 0; i--)
            {
                Guid id = SharedProcess.GeneratedReports()[i].Id;

                DateTime submitTime = SharedProcess.GeneratedReports()[i].SubmitTime;
                PROGRESS progress = SharedProcess.GeneratedReports()[i].Progress;

                Log.SaveToLog($"Report Guid: {id}");
                Log.SaveToLog($"Report Submit Time: {submitTime}");
                Log.SaveToLog($"Report progress: {Enum.GetName(typeof(PROGRESS), progress)}");

                // Example: with reportTtl 2, an entry submitted at 09:00 is removed by the first
                // run after 11:00. Error entries are removed whatever their age. SubmitTime is
                // compared with UtcNow, so it must be stored in UTC for the age to come out right.
                if ((submitTime.AddHours(reportTtl) < utcNow) || progress == PROGRESS.Error)
                {
                    SharedProcess.GeneratedReports().RemoveAt(i);
                    // The thread registered under the same guid is aborted and removed from
                    // GeneratedThreads.
                    KillThreadReport(id);

                    Log.SaveToLog($"Cleaned Report with Guid: {id}");
                }
            }
            
            ReportLock.ExitWriteLock();
        }

        private void CleanUpSearches(double reportTtl, DateTime utcNow)
        {
            Log.SaveToLog("Entering Searches clean up...");

            if (SharedProcess.Searches().Count <= 0)
            {
                Log.SaveToLog("No Searches to clean up...");
                return;
            }

            if (!SearchLock.TryEnterWriteLock(3000)) return;

            for (int i = SharedProcess.Searches().Count - 1; i >= 0; i--)
            {
                Guid id = SharedProcess.Searches()[i].Id;

                DateTime submitTime = SharedProcess.Searches()[i].SubmitTime;
                PROGRESS progress = SharedProcess.Searches()[i].Progress;

                Log.SaveToLog($"Search Guid: {id}");
                Log.SaveToLog($"Search Submit Time: {submitTime}");
                Log.SaveToLog($"Search progress: {Enum.GetName(typeof(PROGRESS), progress)}");

                if ((submitTime.AddHours(reportTtl) < utcNow) || progress == PROGRESS.Error)
                {
                    SharedProcess.Searches().RemoveAt(i);
                    // Searches use the same guid-keyed thread registry, so the same kill routine
                    // applies to them.
                    KillThreadReport(id);
                    
                    Log.SaveToLog($"Cleaned Search with Guid: {id}");
                }
            }
            
            SearchLock.ExitWriteLock();
        }
        
        /// <summary>
        /// Aborts and unregisters the thread for a guid. Any exception other than
        /// ThreadAbortException skips the Remove and is only logged by the outer catch.
        /// </summary>
        private void KillThreadReport(Guid id)
        {
            try
            {
                Log.SaveToLog("Entering Reporting thread kill procedure...");

                try
                {
                    LocalProcess.GeneratedThreads()[id].Abort();
                }
                catch (ThreadAbortException threadAbortException)
                {
                    Log.SaveToLog($"Reporting thread failed to be killed with error: {threadAbortException.Message}");
                }

                LocalProcess.GeneratedThreads().Remove(id);

                Log.SaveToLog("Reporting thread was killed");
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Reporting thread failed to be killed or local process clean failed: {ex}");
            }
        }
    }
}
