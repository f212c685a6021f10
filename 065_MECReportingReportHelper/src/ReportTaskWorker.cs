/*
 * Starts report generation on background threads and tracks each job's progress in
 * SharedProcess.GeneratedReports, keyed by a guid the caller supplies. A submit method registers
 * the status entry, and the thread in LocalProcess.GeneratedThreads, before starting the thread,
 * so a status poll can find the job straight away. UpdateStatus records progress and the result
 * for a guid. GetStatus reads that record, handing over the result and removing the entry once the
 * job is Done. Every access to the list here goes through one static ReaderWriterLockSlim.
 */
using MEC.Reporting.Base;
using MEC.Reporting.Utilities;
using MEC.Reporting.Generator;

using System;
using System.Collections.Generic;
using System.Threading;

namespace MEC.Reporting.ReportHelper
{
    internal class ReportTaskWorker
    {
        /// <summary>
        /// Static, so every instance uses the same lock. Recursion is allowed, so a thread that
        /// already holds the lock can enter it again.
        /// </summary>
        private static readonly ReaderWriterLockSlim ReportLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Culture passed to each ReportGenerator that the worker threads create.
        /// </summary>
        private readonly string _culture;

        internal ReportTaskWorker(string culture)
        {
            _culture = culture;
        }

        /// <summary>
        /// Submit report generation task to the background thread
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="customReport"></param>
        /// <param name="guid"></param>
        /// <returns>Success of task creation</returns>
        internal bool SubmitReport(string reportId, bool customReport, Guid guid)
        {
            try
            {
                ReportGeneratorParams reportParams = new ReportGeneratorParams
                {
                    CustomReport = customReport,
                    ReportId = reportId,
                    ReportGuid = guid
                };

                // The thread is created but not started, so its id and object can be registered
                // first.
                Thread thread = new Thread(SubmitReportTask)
                {
                    IsBackground = true
                };

                bool result = InsertStatus(guid, thread.ManagedThreadId, thread);

                Log.SaveToLog($"Updating of Report status with Guid {guid}: {result}");

                // If registration failed, the thread is never started and the caller gets false.
                if (result)
                {
                    thread.Start(reportParams);
                    Log.SaveToLog($"Submitted Report with parameters [ReportId={reportId}]; [CustomReport={customReport}]; [culture={_culture}]; [ReportGuid={guid}]");
                }
                else
                {
                    Log.SaveToLog($"Warning: Updating of Report status failed!");
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Submit Report for generation failure at SubmitReport(): {ex}");

                return false;
            }
        }

        /// <summary>
        /// Same submit pattern as SubmitReport, for the mail insights report. If emails is null,
        /// the log line throws after the thread has already started, and the method then returns
        /// false.
        /// </summary>
        internal bool SubmitMailInsightsReport(Guid guid, List<string> emails)
        {
            try
            {
                MailInsightsParams reportParams = new MailInsightsParams
                {
                    ReportGuid = guid,
                    Emails = emails
                };

                Thread thread = new Thread(SubmitMailInsightsReportTask)
                {
                    IsBackground = true
                };

                bool result = InsertStatus(guid, thread.ManagedThreadId, thread);

                Log.SaveToLog($"Updating of Mail Insights Report status with Guid {guid}: {result}");

                if (result)
                {
                    thread.Start(reportParams);
                    Log.SaveToLog($"Submitted Mail Insights Report with parameters [ReportGuid={guid}] [culture={_culture}] [Emails={emails.Count}]");
                }
                else
                {
                    Log.SaveToLog($"Warning: Updating of Mail Insights Report status failed!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Submit Report for generation failure at SubmitReport(): {ex}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update the Status of the running Report generation task/process
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="progress"></param>
        /// <param name="report"></param>
        /// <returns>True is successfully updated</returns>
        internal static bool UpdateStatus(Guid guid, PROGRESS progress, Object report)
        {
            // Sets progress and result on the first entry with this guid while holding the write
            // lock. Returns false when no entry matches, for example after GetStatus has removed a
            // Done entry or cleanup has dropped it.
            bool updated = false;

            try
            {
                ReportLock.EnterWriteLock();

                for (int i = 0; i < SharedProcess.GeneratedReports().Count; i++)
                {
                    if (guid == SharedProcess.GeneratedReports()[i].Id)
                    {
                        SharedProcess.GeneratedReports()[i].Report = report;
                        SharedProcess.GeneratedReports()[i].Progress = progress;
                        updated = true;

                        break;
                    }
                }

                return updated;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst updating status of submitted report for generation at UpdateStatus(): {ex}");
                return updated;
            }
            finally
            {
                // The lock is released only if this thread holds it, so a failure before or inside
                // EnterWriteLock does not raise a second exception here.
                if (ReportLock.IsWriteLockHeld) ReportLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Insert the status of the submitted report for generation
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="threadId"></param>
        /// <returns>True if the report status was successfully inserted</returns>
        internal bool InsertStatus(Guid guid, int threadId, Thread thread)
        {
            try
            {
                // The status entry is added to the shared list first, and then the thread is added
                // under the guid. If the second Add throws, false is returned, but the status
                // entry that was already added stays in the list.
                ReportStatus status = new ReportStatus(guid, threadId);
                ReportLock.EnterWriteLock();
                SharedProcess.GeneratedReports().Add(status);
                LocalProcess.GeneratedThreads().Add(guid, thread);

                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst inserting status of submitted report for generation at InsertStatus(): {ex}");
                return false;
            }
            finally
            {
                if (ReportLock.IsWriteLockHeld) ReportLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the reporting servers list filter list
        /// </summary>
        /// <returns>List of FilterReportingServer objects</returns>
        internal List<FilterReportingServer> CallGetReportingServers()
        {
            // A failure gives an empty list rather than an exception.
            List<FilterReportingServer> reportingServers;
            try
            {
                MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator();
                reportingServers = reportGenerator.GetReportingServers();
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Getting reporting servers failure at CallGetReportingServers(): {ex}");
                reportingServers = new List<FilterReportingServer>();
            }
            return reportingServers;
        }

        /// <summary>
        /// Gets the status of the report generation by guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns>Report generation status</returns>
        internal static ReportStatus GetStatus(Guid guid)
        {
            // The result starts as Error with no report, so an unknown guid, or one whose result
            // has already been handed over, reads as Error.
            ReportStatus getStatus = new ReportStatus(guid, PROGRESS.Error, null);

            try
            {
                // Takes the write lock rather than a read lock because a Done entry is removed
                // below. The wait is capped at 3000 ms.
                ReportLock.TryEnterWriteLock(3000);

                // Searching from the end finds the most recently added entry for a guid.
                for (int i = SharedProcess.GeneratedReports().Count - 1; i >= 0; i--)
                {
                    if (SharedProcess.GeneratedReports()[i].Id == guid)
                    {
                        getStatus.Progress = SharedProcess.GeneratedReports()[i].Progress;

                        // Any state other than Done is reported without the report, and the entry
                        // is kept.
                        if (getStatus.Progress != PROGRESS.Done)
                            break;

                        // A Done result is handed over only once: the entry is removed, so a later
                        // call for the same guid returns Error.
                        getStatus.Report = SharedProcess.GeneratedReports()[i].Report;
                        SharedProcess.GeneratedReports().RemoveAt(i);

                        break;
                    }
                }

                ReportLock.ExitWriteLock();

                return getStatus;
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure encountered whilst returning status of submitted report for generation at GetStatus(): {ex}");
                return getStatus;
            }
            finally
            {
                if (ReportLock.IsWriteLockHeld) ReportLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Thread entry point. param is the ReportGeneratorParams passed to Start, and a new
        /// generator is built on the worker thread with the stored culture.
        /// </summary>
        private void SubmitReportTask(object param)
        {
            MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator(_culture);
            ReportGeneratorParams reportParams = (ReportGeneratorParams)param;
            reportGenerator.Trigger(reportParams);
        }

        private void SubmitMailInsightsReportTask(object param)
        {
            MEC.Reporting.Generator.ReportGenerator reportGenerator = new MEC.Reporting.Generator.ReportGenerator(_culture);
            MailInsightsParams reportParams = (MailInsightsParams)param;
            reportGenerator.GenerateMailInsightsReport(reportParams);
        }
    }
}
