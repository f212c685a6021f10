/*
 * Exports one Windows event log into the target folder, running the work on a background task
 * while the calling thread blocks until that work ends or the token is cancelled. Execute stores
 * the log description and target path in shared properties, then starts LauchTask, which tries
 * three exporters in a fixed order and stops at the first one that succeeds. The continuation
 * FinishTask marks the log Done unless it failed or was cancelled, then sets the shared event that
 * releases Execute. The only results are Status and Message on the log object; failures are
 * logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using EventLog = TroubleShooter.Core.Models.EventLog;

namespace TroubleShooter.Core.EventLogs
{
    /// <summary>
    /// Instance state belongs to a single run: EventLog, TargetFile and the reset event are set up
    /// for one Execute call, and the event is never reset.
    /// </summary>
    public class EventLogExport : IEventLog
    {
        private EventLog EventLog { get; set; }

        /// <summary>
        /// FinishTask signals this event and Execute waits on it. Once set it stays set, so a wait
        /// that starts after the task has ended returns at once.
        /// </summary>
        ManualResetEventSlim MRES = new ManualResetEventSlim(false);
        /// <summary>
        /// Holds the full output path. ExportAsText may switch its extension to .txt, so afterwards
        /// it names the file that was actually written.
        /// </summary>
        private string TargetFile { get; set; }

        /// <summary>
        /// These classic event log API imports are used by ExportWithPoke. A zero handle from
        /// OpenEventLog means the log could not be opened.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr OpenEventLog(string UNCServerName, string sourceName);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool BackupEventLog(IntPtr hEventLog, string backupFile);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CloseEventLog(IntPtr hEventLog);

        public void Execute(ProductModel model, EventLog eventLog, CancellationToken ct)
        {
            Log.Info(string.Format("Eventlog Export starting {0} <<<", eventLog.LogName));
            try
            {
                EventLog = eventLog;
                // The file named in the log description is placed under the model's target folder,
                // e.g. C:\Out and App.evtx give C:\Out\App.evtx.
                TargetFile = Path.Combine(model.TargetFolder, this.EventLog.File);
                ct.ThrowIfCancellationRequested();
                // ContinueWith runs FinishTask however LauchTask ends, whether it completed,
                // faulted or was cancelled before starting, so the event that Execute waits on
                // still gets set.
                Task task = Task.Factory.StartNew(() => LauchTask(), ct).
                    ContinueWith(t => FinishTask());
                // On cancellation, Wait(ct) throws OperationCanceledException, which the catch
                // below turns into Cancelled. FinishTask checks for that status before it writes
                // Done.
                this.MRES.Wait(ct);
                if (ct.IsCancellationRequested)
                {
                    task.Dispose();
                }
            }
            catch (OperationCanceledException)
            {
                EventLog.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                // Message is built from resource format strings and the log name for display. The
                // exception detail goes only to the log file.
                EventLog.Message = string.Format(Properties.Resources.Msg_EventLog
                    , Properties.Resources.Name_EventLog, this.EventLog.LogName);
                EventLog.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Eventlog Export failed with error: {0}", ex));
            }
        }

        /// <summary>
        /// Runs on the worker task. Failure is recorded on the log object instead of being thrown,
        /// so the continuation runs normally either way.
        /// </summary>
        private void LauchTask()
        {
            try
            {
                bool isExportSuccessful = false;
                //First try the new LogMgmt API
                if (Export())
                {
                    isExportSuccessful = true;
                }
                else if (ExportWithPoke()) //Fallback to the old way
                {
                    isExportSuccessful = true;
                }
                else if (ExportAsText()) //Last solution, dump as raw text
                {
                    isExportSuccessful = true;
                }
                // Each exporter swallows its own exceptions and returns false, so getting here
                // means all three returned false. The thrown exception only routes control into
                // the shared failure handling below.
                if (!isExportSuccessful)
                {
                    throw new Exception("All 3 methods of Event Log Export failed.");
                }
            }
            catch (Exception ex)
            {
                EventLog.Message = string.Format(Properties.Resources.Msg_EventLog
                    , Properties.Resources.Name_EventLog, this.EventLog.LogName);
                EventLog.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Eventlog Export failed with error: {0}", ex));
            }
        }

        private void FinishTask()
        {
            if (EventLog.Status != TASK_STATUS.Failed && EventLog.Status != TASK_STATUS.Cancelled)
            {
                Log.Info("Eventlog Export marked as Done >>>");
                EventLog.Status = TASK_STATUS.Done;
            }
            MRES.Set();
        }

        /// <summary>
        /// Uses the EventLogSession API to export the log together with its message text for the
        /// current culture. Any exception makes it return false, so the caller can fall back to the
        /// next exporter.
        /// </summary>
        private bool Export()
        {
            try
            {
                using (EventLogSession session = new EventLogSession())
                {
                    // A positive FilterPeriodDays limits the export to recent events. Zero or less
                    // exports every event through the "*" query.
                    if (EventLog.FilterPeriodDays > 0)
                    {
                        // Converts days to milliseconds for the timediff filter, e.g. 7 days gives
                        // 7 × 86,400,000 = 604,800,000. The long cast makes the product 64-bit, so
                        // 30 days (2,592,000,000) does not overflow Int32.
                        long queryTime = EventLog.FilterPeriodDays * (long)1000 * 60 * 60 * 24;
                        // The true argument tells the export to tolerate query errors.
                        session.ExportLogAndMessages(EventLog.LogName, PathType.LogName, DateQuery(EventLog.LogName, queryTime), TargetFile, true, CultureInfo.CurrentCulture);

                    }
                    else
                    {
                        session.ExportLogAndMessages(EventLog.LogName, PathType.LogName, "*", TargetFile, true, CultureInfo.CurrentCulture);
                    }
                }
                return true;
            }
            catch (Exception)
            { return false; }
        }

        /// <summary>
        /// This is for down level versions of the OS that don't have the new LogMgmt APIs.
        /// </summary>
        /// <returns></returns>
        private bool ExportWithPoke()
        {
            try
            {
                // Opens the log by name on the local machine. A zero handle skips the backup and
                // leaves success false.
                IntPtr handle = OpenEventLog(Environment.MachineName, EventLog.LogName);
                bool success = false;
                if (IntPtr.Zero != handle)
                {
                    success = BackupEventLog(handle, TargetFile);
                    // The handle is closed right after the backup, whether the backup succeeded or
                    // not.
                    CloseEventLog(handle);
                }
                return success;
            }
            catch (Exception)
            { return false; }
        }

        /// <summary>
        /// Last attempt to export the event log.
        /// The messages will not longer be available in the destination file.
        /// This is primarily here for down level operating systems where there is
        /// no eventing API for writing out the file in other formats.
        /// </summary>
        /// <returns></returns>
        private bool ExportAsText()
        {
            try
            {
                // Reads every entry of the named log through System.Diagnostics.EventLog.
                // FilterPeriodDays plays no part in this path.
                using (System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog())
                {
                    eventLog.Log = EventLog.LogName;
                    // The extension is changed on the shared property, so TargetFile names the
                    // text file that is actually written.
                    TargetFile = Path.ChangeExtension(TargetFile, ".txt");
                    using (TextWriter writer = new StreamWriter(TargetFile))
                    {
                        foreach (EventLogEntry eventInstance in eventLog.Entries)
                        {
                            // Writes one tab-separated line per entry: sortable timestamp, entry
                            // type padded to 15, source padded to 20, category, machine and
                            // message. Padding only widens short values and never truncates long
                            // ones.
                            string line =
                                eventInstance.TimeGenerated.ToString("s") +
                                "\t" +
                                eventInstance.EntryType.ToString().PadRight(15) +
                                "\t" +
                                eventInstance.Source.PadRight(20) +
                                "\t" +
                                eventInstance.Category +
                                "\t" +
                                eventInstance.MachineName +
                                "\t" +
                                eventInstance.Message;
                            writer.WriteLine(line);
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            { return false; }
        }

        /// <summary>
        /// Help function for creating a query by date.
        /// </summary>
        /// <param name="logName">Event Log Name</param>
        /// <param name="filterValue">Filter Value in millisec from today</param>
        /// <returns></returns>
        private string DateQuery(string logName, long filterValue)
        {
            // Builds an XML QueryList that selects events created at most filterValue ms before
            // now. The log name fills both Path attributes, and "<=" is written as &lt;= because
            // the text is XML.
            return string.Format(
                @"<QueryList>
                                        <Query Id=""0"" Path=""{0}"">
                                            <Select Path=""{0}"">*[System[TimeCreated[timediff(@SystemTime) &lt;= {1}]]]</Select>
                                        </Query>
                                    </QueryList>", logName, filterValue); ;
        }
    }
}
