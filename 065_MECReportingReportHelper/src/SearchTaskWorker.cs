/*
 * Runs searches on background threads and tracks them in SharedProcess.Searches, keyed by the guid
 * in the caller's SearchStatus. SubmitSearch registers a status entry and the thread before
 * starting the thread. UpdateSearchStatus records progress and the result dataset, and
 * GetSearchStatus reads it and removes the entry once it is Done. A static ReaderWriterLockSlim,
 * separate from the report worker's lock, guards the list in the insert, update and get methods.
 */
using System;
using System.Threading;

using MEC.Reporting.Base;
using MEC.Reporting.Utilities;
using MEC.Reporting.Generator;

namespace MEC.Reporting.ReportHelper
{
    internal class SearchTaskWorker
    {
        /// <summary>
        /// Static and recursive, so all instances share it, and a thread that already holds it can
        /// enter it again.
        /// </summary>
        private static readonly ReaderWriterLockSlim SearchLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private readonly string _culture;

        internal SearchTaskWorker(string culture)
        {
            _culture = culture;
        }

        /// <summary>
        /// Submit search task to the background thread
        /// </summary>
        /// <param name="properties"></param>
        /// <returns>Success of task creation</returns>
        internal bool SubmitSearch(SearchProperties properties)
        {
            try
            {
                Thread thread = new Thread(SubmitSearchTask)
                {
                    IsBackground = true
                };

                // Registered before Start, so GetSearchStatus can see the search at once. If
                // registration fails, the thread is never started.
                bool result = InsertSearchStatus(properties.SearchStatus.Id, thread);

                Log.SaveToLog($"Updating of Search status with Guid {properties.SearchStatus.Id}: {result}");

                if (result)
                {
                    thread.Start(properties);
                    Log.SaveToLog($"Submitted Search with parameter [FromEmail={properties.SearchParams.FromEmail}]");
                }
                else
                {
                    Log.SaveToLog($"Warning: Updating of Search status failed!");
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Submit Search failure at SubmitSearch(): {ex}");
            }

            // Reached only after an exception. If the log line after Start threw, the search
            // thread is already running even though false is returned.
            return false;
        }

        /// <summary>
        /// Update the Status of the running Report generation task/process
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="progress"></param>
        /// <param name="report"></param>
        /// <returns>True is successfully updated</returns>
        internal static bool UpdateSearchStatus(Guid guid, PROGRESS progress, dsDefault report)
        {
            // Updates the first entry with this guid. Returns false if no entry matches or if any
            // exception occurs.
            try
            {
                bool updated = false;

                SearchLock.EnterWriteLock();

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
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst updating status of search at UpdateSearchStatus(): {ex}");
                return false;
            }
            finally
            {
                if (SearchLock.IsWriteLockHeld) SearchLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Insert the status of the submitted report for generation
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="thread"></param>
        /// <returns>True if the report status was successfully inserted</returns>
        internal bool InsertSearchStatus(Guid guid, Thread thread)
        {
            try
            {
                SearchLock.EnterWriteLock();
                // A new SearchStatus built from the guid is stored, not the SearchStatus object
                // the caller passed in.
                SearchStatus sr = new SearchStatus(guid);
                SharedProcess.Searches().Add(sr);
                LocalProcess.GeneratedThreads().Add(guid, thread);

                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst inserting status of serach generation at InsertSearchStatus(): {ex}");
                return false;
            }
            finally
            {
                if (SearchLock.IsWriteLockHeld) SearchLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the status of the search generation by guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns>Report generation status</returns>
        internal static SearchStatus GetSearchStatus(Guid guid)
        {
            // Defaults to Error with no report, which is what an unknown or already collected guid
            // returns.
            SearchStatus getStatus = new SearchStatus(guid, PROGRESS.Error, null);

            try
            {
                SearchLock.EnterWriteLock();

                // The loop does not stop at a matching entry that is not Done; it keeps scanning
                // earlier entries. With duplicate guids and none of them Done, the progress
                // returned is that of the earliest match.
                for (int i = SharedProcess.Searches().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.Searches()[i].Id == guid)
                    {
                        getStatus.Progress = SharedProcess.Searches()[i].Progress;

                        // A Done result is handed over once and its entry is removed, so a repeat
                        // call returns Error.
                        if (getStatus.Progress == PROGRESS.Done)
                        {
                            getStatus.Report = SharedProcess.Searches()[i].Report;
                            SharedProcess.Searches().RemoveAt(i);

                            Log.SaveToLog($"Search {guid} returned as completed and removed from shared process");

                            break;
                        }
                    }
                }

                SearchLock.ExitWriteLock();

                return getStatus;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst returning status of submitted Search at GetSearchStatus(): {ex}");
                return getStatus;
            }
            finally
            {
                if (SearchLock.IsWriteLockHeld) SearchLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Thread entry point. param is the SearchProperties passed to Start.
        /// </summary>
        private void SubmitSearchTask(object param)
        {
            Search search = new Search(_culture);
            SearchProperties properties = (SearchProperties)param;
            search.Trigger(properties);
        }
    }
}
