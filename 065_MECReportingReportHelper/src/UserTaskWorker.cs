/*
 * Runs user retrieval on background threads and tracks each job in SharedProcess.UsersRetrieval,
 * keyed by the guid in the caller's UsersStatus. SubmitUsersRetrieval registers the entry and the
 * thread before starting the thread. UpdateUsersStatus stores progress and the resulting DataSet.
 * GetUsersStatus returns the result and removes the entry once the job is Done.
 */
using System;
using System.Data;
using System.Threading;

using MEC.Reporting.Base;
using MEC.Reporting.Utilities;
using MEC.Reporting.Generator;

namespace MEC.Reporting.ReportHelper
{
    internal class UserTaskWorker
    {
        /// <summary>
        /// Culture passed to each Search object that the worker threads create.
        /// </summary>
        private readonly string _culture;

        internal UserTaskWorker(string culture)
        {
            _culture = culture;
        }

        /// <summary>
        /// Submit task for retrievel of users to the background thread
        /// </summary>
        /// <param name="properties"></param>
        /// <returns>Success of task creation</returns>
        internal bool SubmitUsersRetrieval(UsersProperties properties)
        {
            try
            {
                Thread thread = new Thread(SubmitUsersTask)
                {
                    IsBackground = true
                };

                // Registered before Start, so GetUsersStatus can see the job immediately. A failed
                // registration leaves the thread unstarted.
                bool result = InsertUsersStatus(properties.UsersStatus.Id, thread);

                Log.SaveToLog($"Updating of Users retrieval status with Guid {properties.UsersStatus.Id}: {result}");

                if (result)
                {
                    thread.Start(properties);
                    Log.SaveToLog($"Submitted Users retrieval with parameter [Start Date={properties.UsersParams.StartDate}] and [End Date={properties.UsersParams.EndDate}]");
                }
                else
                {
                    Log.SaveToLog($"Warning: Updating of Users retrieval status failed!");
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Submit Search failure at SubmitSearch(): {ex}");
            }

            // Reached only after an exception, which has already been logged.
            return false;
        }

        /// <summary>
        /// Update the Status of the running Users retrieval task/process
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="progress"></param>
        /// <param name="users"></param>
        /// <returns>True is successfully updated</returns>
        internal static bool UpdateUsersStatus(Guid guid, PROGRESS progress, DataSet users)
        {
            // Updates the first entry with this guid and returns whether one was found. Any
            // exception gives false.
            try
            {
                bool updated = false;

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
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst updating status of Users retrieval at UpdateUsersStatus(): {ex}");
                return false;
            }
        }

        /// <summary>
        /// Insert the status of the submitted report for generation
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="thread"></param>
        /// <returns>True if the report status was successfully inserted</returns>
        internal bool InsertUsersStatus(Guid guid, Thread thread)
        {
            try
            {
                // A new UsersStatus built from the guid is stored. If adding the thread afterwards
                // throws, that entry stays in the list and false is returned.
                UsersStatus us = new UsersStatus(guid);
                SharedProcess.UsersRetrieval().Add(us);
                LocalProcess.GeneratedThreads().Add(guid, thread);

                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst inserting status of Users retrieval at InsertUsersStatus(): {ex}");
                return false;
            }
        }

        /// <summary>
        /// Gets the status of the users retrieval by guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns>Users retrieval status</returns>
        internal static UsersStatus GetUsersStatus(Guid guid)
        {
            // Starts as Error with no data, so an unknown or already collected guid reports Error.
            // Exceptions are logged and this default is returned.
            UsersStatus getStatus = new UsersStatus(guid, PROGRESS.Error, null);

            try
            {
                for (int i = SharedProcess.UsersRetrieval().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.UsersRetrieval()[i].Id == guid)
                    {
                        getStatus.Progress = SharedProcess.UsersRetrieval()[i].Progress;

                        // A job that is not Done is reported without data and stays in the list.
                        if (getStatus.Progress != PROGRESS.Done)
                            break;

                        // A Done result is returned only once: its entry is removed, so a second
                        // call for the same guid gives Error.
                        getStatus.Users = SharedProcess.UsersRetrieval()[i].Users;
                        SharedProcess.UsersRetrieval().RemoveAt(i);

                        Log.SaveToLog($"Users retrieval {guid} returned as completed and removed from shared process");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst returning status of submitted Users retrieval at GetUsersStatus(): {ex}");
            }

            return getStatus;
        }

        /// <summary>
        /// Thread entry point. The Search object is created on the worker thread with the stored
        /// culture, and param is the UsersProperties passed to Start.
        /// </summary>
        private void SubmitUsersTask(object param)
        {
            Search search = new Search(_culture);
            UsersProperties properties = (UsersProperties)param;
            search.TriggerUsersRetrieval(properties);
        }
    }
}
