/*
 * Exposes reporting operations over remoting and runs scheduled report generation in the
 * background. Most public methods create a new ReportGenerator or use ReportUtils or SupportUtils
 * for a single call, using the installed culture, and turn any exception into a log entry and a
 * fallback return value. Init starts two timers. CheckSchedule submits scheduled reports near the
 * top of each hour and records their guids in a static list. ScheduledReportTick polls that list,
 * renders each finished report to a file and can email it. Both handlers take the static padLock,
 * so they never run at the same time, and the list and cleanup counters are shared by every
 * instance in the process.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;

using LANDETRO.Common.Win.Localization;
using MEC.Configuration;
using MEC.NotificationServices;
using ML.Remoting;
using MEC.Reporting.Base;
using MEC.Reporting.Generator;
using MEC.Reporting.Utilities;
using dsDefault = MEC.Reporting.Base.dsDefault;
using System;
using System.Configuration;
using System.Globalization;
using System.Timers;
using Timer = System.Timers.Timer;


namespace MEC.Reporting.ReportHelper
{
    /// <summary>
    /// This class will manage all the reporting requests
    /// </summary>
    public partial class ReportManager : MarshalByRefObject, IRemotingComponent, IReporting
    {
        #region Constants

        /// <summary>
        /// Default read buffer size
        /// </summary>
        private const int BUFFER_SIZE = 81920;


        /// <summary>
        /// Timer count miliseconds 
        /// </summary>
        private const int timeInterval = 240000; // every 4 minutes

        /// <summary>
        /// Timer count minutes 
        /// </summary>
        private const int timeIntervalMins = 4;
        #endregion

        /// <summary>
        /// Number of hourly schedule passes between clean-up runs of generated reports. Init can
        /// replace it with a positive CleanUpHours app setting.
        /// </summary>
        private static int CLEANUP_HOURS = 1;
        /// <summary>
        /// Counts hourly schedule passes since the last clean-up. CheckSchedule resets it to zero
        /// once it reaches CLEANUP_HOURS.
        /// </summary>
        private static int CLEANUP_TICKS = 0;
        #region Private data members
        /// <summary>
        /// Shared instance used by the setup methods and by ScheduledReportTick to look up base
        /// reports.
        /// </summary>
        private MEC.Reporting.Utilities.ReportUtils reportUtils;

        /// <summary>
        /// Scheduler Timer
        /// </summary>
        private Timer timer;

        /// <summary>
        /// The configuration directory
        /// </summary>
        private string configDir = string.Empty;

        /// <summary>
        /// The culture
        /// </summary>
        private string culture = string.Empty;
        private string productConfig = string.Empty;

        /// <summary>
        /// The padlock
        /// </summary>
        private static object padLock = new object();
        #endregion

        /// <summary>
        /// Guards runningScheduledReports while ScheduledReportTick walks the list and removes
        /// entries from it.
        /// </summary>
        private static ReaderWriterLockSlim PADLOCK = new ReaderWriterLockSlim();
        /// <summary>
        /// Running Reports status and information.
        /// </summary>
        private static List<RunScheduledReport> runningScheduledReports = new List<RunScheduledReport>();

        /// <summary>
        /// This timer will be count upto the time specified
        /// and accordingly it will raise the reportTick event.
        /// </summary>
        private Timer timerReport;
        /// <summary>
        /// Timer tick specify the time value in miliseconds
        /// </summary>
        private const int timeReportInterval = 480000; // every 8 minutes

        #region Constructor(s)
        /// <summary>
        /// Returning null gives the remoted object an infinite lease, so it stays alive as long as
        /// the host does.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        /// <summary>
        /// GetFullReporting catches and logs its own errors and its result is discarded, so
        /// construction succeeds even when the reporting data cannot be loaded.
        /// </summary>
        public ReportManager()
        {
            reportUtils = new Utilities.ReportUtils();
            GetFullReporting();
        }
        #endregion
        
        #region IReporting Members
  
        /// <summary>
        /// culture stays empty until Init has called SetLanguage, so calls made before Init pass an
        /// empty culture to the generator.
        /// </summary>
        public void SubmitReport(string reportId, bool customReport, Guid guid)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                reportGenerator.SubmitReport(reportId, customReport, guid);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Submission for Report generation failed at SubmitReport(): {0}", ex));
            }
        }

        public void SubmitMailInsightsReport(Guid guid, List<string> emails)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                reportGenerator.SubmitMailInsightsReport(guid, emails);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error during submission of MailInsights Report. Error Message: {0}", ex.Message));                
                Log.SaveToLog(string.Format("Full Error Details: {0}", ex));
            }  
        }

        /// <summary>
        /// Gets the status of the report being generated.
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public ReportStatus GetStatus(Guid guid)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                return reportGenerator.GetStatus(guid);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst return status of submitted report for generation at GetStatus(): {0}", ex));
                // A null status is treated by ScheduledReportTick the same way as an ERROR status,
                // and the entry is dropped.
                return null;
            }
        }

        /// <summary>
        /// Updates status of report.
        /// This will be called when it is not the report manager 
        /// which is responsible for creating the report.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="progress"></param>
        /// <param name="report"></param>
        /// <param name="insert"></param>
        /// <returns></returns>
        public bool UpdateStatus(Guid guid, PROGRESS progress, object report, bool insert)
        {
            try
            {
                Log.SaveToLog(string.Format("Updating Status of Report [{0}] as [{1}]", guid, progress));
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                reportGenerator.UpdateStatus(guid, progress, report);
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure encountered whilst return status of submitted report for generation at GetStatus(): {0}", ex));
                return false;
            }
        }

        public DataSet GetUsers(DateTime startDate, DateTime endDate)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                return reportGenerator.GetUsers(startDate, endDate);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting users at GetUsers(): {0}", ex));
                return null;
            }
        }

        public dsDefault.MECES_ProcessedDataTable GetEmails(string from, DateTime startDate, DateTime endDate)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                return reportGenerator.GetEmails(from, startDate, endDate, null);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting emails at GetEmails() returning MECES_ProcessedDataTable: {0}", ex));
                return null;
            }
        }


        public bool GetEmails(string requestedUser, string from, List<UserCommunicationReportFilter> filters, DateTime startDate, DateTime endDate, SearchSorting sortBy, string extension)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                return reportGenerator.GetEmails(requestedUser, from, filters, startDate, endDate, sortBy, extension);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting emails at GetEmails() returning bool: {0}", ex));
                return false;
            }
        }

        public UcrResult ReportGenerationInProgress(string requestedUser)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                return reportGenerator.ReportGenerationInProgress(requestedUser);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting UcrResult at ReportGenerationInProgress(): {0}", ex));
                // On any exception the caller gets UcrResult.Failed instead of an exception.
                return UcrResult.Failed;
            }
        }

        public byte[] GetReportGenerated(string requestedUser)
        {
            try
            {
                ReportGenerator reportGenerator = new ReportGenerator(culture);
                return reportGenerator.GetReportGenerated(requestedUser);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting generated report at GetReportGenerated(): {0}", ex));
                return null;
            }
        }

        #endregion

        #region IRemotingComponent Members

        /// <summary>
        /// Both timers are started before the language is resolved. The method returns true even
        /// when part of the setup throws.
        /// </summary>
        public bool Init(string configDir)
        {
            try
            {
                Log.SaveToLog("Started Reporting using the configDir " + configDir);
                productConfig = configDir;
                this.configDir = configDir;

                // Fires every 4 minutes. CheckSchedule acts only in the first timeIntervalMins
                // minutes of an hour, so normally one tick per hour does the work.
                timer = new Timer(timeInterval);
                timer.Elapsed += new ElapsedEventHandler(CheckSchedule);
                timer.AutoReset = true;
                timer.Start();

                // Fires every 8 minutes to collect results of scheduled reports submitted by
                // CheckSchedule.
                timerReport = new Timer(timeReportInterval);
                timerReport.Elapsed += new ElapsedEventHandler(ScheduledReportTick);
                timerReport.AutoReset = true;
                timerReport.Start();
                // A missing setting converts to 0 and keeps the default of 1. A non-numeric value
                // throws, and the catch below then skips SetLanguage, so culture stays empty.
                int CLEANUP_HOURS_INTERVAL = Convert.ToInt32(ConfigurationSettings.AppSettings["CleanUpHours"]);
                if (CLEANUP_HOURS_INTERVAL > 0)
                {
                    CLEANUP_HOURS = CLEANUP_HOURS_INTERVAL;
                }
                Log.SaveToLog(string.Format("Cleanup will be executed every {0} hours", CLEANUP_HOURS));

                // This sets the culture for the calling thread only. The timer handlers run on
                // other threads and set their own culture where it is needed.
                SetLanguage();

                Log.SaveToLog("Reporting Scheduling timer started...");
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when initializing at Init(): {0}", ex));
            }

            return true;
        }

        /// <summary>
        /// Stops and releases both timers. Entries in runningScheduledReports are left in place.
        /// </summary>
        public void UnInit()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Close();
            }

            if (timerReport != null)
            {
                timerReport.Stop();
                timerReport.Close();
            }
       }

        #endregion

        /// <summary>
        /// Occurs when [scheduled tick].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void CheckSchedule(object sender, ElapsedEventArgs e)
        {
            // Shares padLock with ScheduledReportTick, so the two handlers never run at the same
            // time.
            Monitor.Enter(padLock);
            try
            {
                Log.SaveToLog("Report Scheduler Timer Lapsed...");
                DateTime now = DateTime.Now;

                // Ticks come 4 minutes apart and the window is 4 minutes wide, so normally only
                // one tick per hour passes this test. Example: ticks at 10:02, 10:06 and so on up
                // to 10:58 act only at 10:02.
                if (now.Minute < timeIntervalMins)
                {
                    Log.SaveToLog("Schedule must be executed...");

                    ReportGenerator reportGenerator;
                    // This counts only hourly passes, not every 4-minute tick, so CLEANUP_HOURS is
                    // measured in hours.
                    CLEANUP_TICKS += 1;

                    MEC.Reporting.Utilities.ReportUtils reportUtils = new MEC.Reporting.Utilities.ReportUtils();
                    List<CustomReport> customReports = reportUtils.GetScheduledReports();
                    if (customReports.Count() > 0)
                    {
                        Log.SaveToLog("Scheduled reports found. Report Scheduler Timer will be stopped.");
                        // Stopping here prevents another tick from starting while this pass
                        // submits reports. The finally block restarts the timer.
                        timer.Stop(); //temporary stop scheduler so that reports wont be generated a second time.
                        foreach (CustomReport customReport in customReports)
                        {
                            Log.SaveToLog("Testing report id: " + customReport.Id);
                            // The schedule for today is a string indexed by hour. Any character
                            // other than '0' at position now.Hour means the report is due.
                            // Example: at 14:01 the character at index 14 is checked. A string
                            // shorter than now.Hour+1 throws, the outer catch logs it, and the
                            // remaining reports in this pass are skipped.
                            string currentSchedule = customReport.Schedule.GetSchedule(now.DayOfWeek);
                            Log.SaveToLog(string.Format("Schedule for {0} is {1}",now.DayOfWeek, currentSchedule));
                            char[] reportSchedule = currentSchedule.ToCharArray();
                            if (reportSchedule[now.Hour] != '0')
                            {
                                Log.SaveToLog(string.Format("Scheduled report id: {0} must be generated.", customReport.Id));
                                //time to generate this report.
                                SubmitScheduledReport(customReport);
                            }
                        }
                    }
                    else
                    {
                        Log.SaveToLog("No scheduled reports found.");
                    }
                    // Example: with CleanUpHours=3, clean-up runs on the third hourly pass, and
                    // the finally block then resets the counter to 0.
                    if (CLEANUP_TICKS == CLEANUP_HOURS)
                    {
                        reportGenerator = new ReportGenerator(culture);
                        reportGenerator.GeneratedReportsCleanUp();
                    }
                }
   
            }
            catch(Exception ex)
            {
                Log.SaveToLog(String.Format("Error: General failure for report creation at CheckScedule(): {0}", ex));
            }
            finally
            {
                // The timer is restarted even when the pass threw, so scheduling continues.
                if (!timer.Enabled)
                {
                    timer.Start();  //re-start the timer so that it does not stop.
                    Log.SaveToLog("Report Scheduler Timer was re-started...");
                }
                // The reset is done in the finally block so the counter still returns to 0 when
                // the clean-up call throws.
                if (CLEANUP_TICKS == CLEANUP_HOURS)
                {
                    CLEANUP_TICKS = 0;
                }
                Monitor.Exit(padLock);
            }
        }

        /// <summary>
        /// Submits the scheduled report for generation.
        /// </summary>
        /// <param name="scheduledReport">The scheduled report.</param>
        private void SubmitScheduledReport(CustomReport scheduledReport)
        {
            // The guid is recorded before submission whether or not it succeeds.
            // ScheduledReportTick removes the entry once its status is no longer IN_PROGRESS. The
            // list is changed here only under padLock, which CheckSchedule holds.
            Guid customReportGuid = Guid.NewGuid();
            runningScheduledReports.Add(new RunScheduledReport(customReportGuid, scheduledReport.Id));
            ReportGenerator reportGenerator = new ReportGenerator(culture);
            if (reportGenerator.SubmitReport(scheduledReport.Id.ToString(), true, customReportGuid))
            {
                Log.SaveToLog("Report Generation successfully submitted from the Scheduling at CheckSchedule()");
            }
            else
            {
                Log.SaveToLog("Error: Report Generation failed to be submitted from the Scheduling at CheckSchedule()");
            }
        }

        /// <summary>
        /// Scheduled Report Timer Event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void ScheduledReportTick(object sender, ElapsedEventArgs e)
        {
            // This timer is stopped before the try block and restarted in the finally block, so a
            // slow pass never overlaps the next tick.
            Monitor.Enter(padLock);
            //temporary stop this timer in order to process generation.
            timerReport.Stop();
            Log.SaveToLog("Checking for scheduled report which are being generated...");

            ReportStatus reportStatus = null;
            try
            {
                PADLOCK.EnterWriteLock();
                // The loop walks backwards so that RemoveAt(i) shifts only entries already
                // visited. Example: with 3 entries, removing index 2 leaves indexes 0 and 1
                // unchanged for the next steps.
                for (int i = runningScheduledReports.Count - 1; i >= 0; i--)
                {
                    reportStatus = GetStatus(runningScheduledReports[i].Id);
                    // Entries still IN_PROGRESS stay in the list for the next tick. Every other
                    // status removes the entry in this pass.
                    if (reportStatus == null || reportStatus.Progress != PROGRESS.IN_PROGRESS)
                    {
                        if (reportStatus == null || reportStatus.Progress == PROGRESS.ERROR)
                        {
                            Log.SaveToLog(
                                "Error: Scheduled report generation failed at ScheduledReportTick(). Check reporting logs.");
                            runningScheduledReports.RemoveAt(i);
                        }
                        else
                        {
                            Log.SaveToLog("Scheduled report generation is Done.");
                            CultureInfo ci;
                            // Timer callbacks run on pool threads, so the installed culture must
                            // be applied here for the rendered report to use it. "en" keeps the
                            // thread's current culture.
                            if (culture != "en")
                            {
                                ci = new CultureInfo(culture, false);
                                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                                Log.SaveToLog(string.Format("Thread culture for scheduled report tick event set to: [{0}]", culture));
                            }

                            try
                            {
                            ReportGenerator reportGenerator = new ReportGenerator(culture);
                            CustomReport customReport = GetCustomReport(runningScheduledReports[i].ReportId.ToString());
                            if (customReport == null)
                            {
                                Log.SaveToLog("Error: Scheduled custom report could not be found at ScheduledReportTick().");
                                runningScheduledReports.RemoveAt(i);
                                // The entry has already been removed, so the loop skips the
                                // RemoveAt below to avoid removing a second entry.
                                continue;
                            }
                            Report report = reportUtils.GetReport(customReport.ReportId);

                            // The report class comes from the base report's type. Its data source
                            // is the result object returned with the finished status.
                            XtraReport xtraReport = Activator.CreateInstance(report.GetReportType(report.ReportType)) as XtraReport;
                            xtraReport.DataSource = reportStatus.Report;

                            // StoreReport returns an empty string on failure. File.Exists then
                            // fails, so nothing is sent.
                            string reportFilePath = StoreReport(customReport, xtraReport);
                            xtraReport.Dispose();

                            if (File.Exists(reportFilePath) && customReport.SendReport)
                            {
                                try
                                {

                                    DateTime fromDate = DateTime.Now;
                                    DateTime toDate = DateTime.Now;
                                    // The period in the email comes from the custom report's date
                                    // filter values, not from the generation time. The two
                                    // DateTime.Now values above are always overwritten.
                                    fromDate = SupportUtils.ConvertToDate(customReport.FilterValues.Date.FromDate);
                                    toDate = SupportUtils.ConvertToDate(customReport.FilterValues.Date.ToDate);
                                    string period = string.Format("{0} - {1}", fromDate.ToShortDateString(), toDate.ToShortDateString());
                                    SendReport(customReport, reportFilePath, period);
                                }
                                catch (Exception ex)
                                {
                                    Log.SaveToLog(String.Format("Error: Failure when sending scheduled report at ScheduledReportTick(): {0}", ex));
                                }
                            }
                            }
                            catch (Exception ex)
                            {
                                Log.SaveToLog(String.Format("Error: Failure when processing scheduled report at ScheduledReportTick(): {0}", ex));
                            }
                            // A finished entry is removed even when rendering or sending failed,
                            // so a failed report is never retried.
                            runningScheduledReports.RemoveAt(i);
                        }
                    }
                }
                // This is the normal exit. On an exception the finally block releases the lock
                // instead, and the IsWriteLockHeld check prevents a second exit.
                PADLOCK.ExitWriteLock();
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when checking status for scheduled report at ScheduledReportTick(): {0}", ex));
            }
            finally
            {
                timerReport.Start(); //re-start the timer.
                if (PADLOCK.IsWriteLockHeld)
                {
                    PADLOCK.ExitWriteLock();
                }
                Monitor.Exit(padLock);
            }
        }

        /// <summary>
        /// Stores generated scheduled report.
        /// </summary>
        /// <param name="scheduledReport">The scheduled report.</param>
        /// <param name="xtraReport">The XTRA report.</param>
        /// <returns></returns>
        private string StoreReport(CustomReport scheduledReport, XtraReport xtraReport)
        {
            try
            {
                string scheduledReportLocation = string.Empty;

                try
                {
                    #region Set report location
                    // Location order: configDir when FilePath is blank, FilePath when it exists,
                    // otherwise FilePath after creating it. Any exception falls back to configDir.
                    if (string.IsNullOrWhiteSpace(scheduledReport.FilePath))
                    {
                        scheduledReportLocation = configDir;
                        Log.SaveToLog(string.Format("Scheduled Report File Path is empty. Defaulted to location {0}.", scheduledReportLocation));
                    }
                    else
                    {
                        if (Directory.Exists(scheduledReport.FilePath))
                        {
                            scheduledReportLocation = scheduledReport.FilePath;
                            Log.SaveToLog(string.Format("Location {0} exists.", scheduledReportLocation));
                        }
                        else
                        {
                            Log.SaveToLog(string.Format("Location {0} does not exist.", scheduledReport.FilePath));
                            DirectoryInfo directoryinfo = Directory.CreateDirectory(scheduledReport.FilePath);
                            if (directoryinfo.Exists)
                            {
                                scheduledReportLocation = scheduledReport.FilePath;
                                Log.SaveToLog(string.Format("Location {0} created successfully.", scheduledReportLocation));
                            }
                            else
                            {
                                scheduledReportLocation = configDir;
                                Log.SaveToLog(string.Format("Defaulted to location {0}.", scheduledReportLocation));
                            }
                        }
                    }
                    #endregion Set report location
                }
                catch(Exception ex)
                {
                    scheduledReportLocation = configDir;
                    Log.SaveToLog(string.Format("Error: Writing report to disk failed at StoreReport(): {0}", ex));
                }
                

                // Characters that are invalid in file names split the name and are replaced by
                // "_". Example: "Sales/Q1" becomes "Sales_Q1". A timestamp to the second is
                // appended, and ReportFullname builds the final name from that text and the file
                // type.
                string reportFile = SupportUtils.ReportFullname(string.Format("ME_Rep_{0}_{1}", string.Join("_", scheduledReport.Name.Split(Path.GetInvalidFileNameChars())), DateTime.Now.ToString("yyyyMMddHHmmss")), scheduledReport.FileType);
                string reportFilePath = Path.Combine(scheduledReportLocation, reportFile);

                // An existing file of the same name is deleted first, because FileMode.CreateNew
                // would otherwise throw.
                if (File.Exists(reportFilePath))
                {
                    File.Delete(reportFilePath);
                }

                using (FileStream fs = new FileStream(reportFilePath, FileMode.CreateNew, FileAccess.ReadWrite))
                {
                    // CSV is written as Unicode text. JPEG and PDFIMAGE both use the image export,
                    // XLS writes XLSX content, and any unlisted type is written as PDF.
                    switch (scheduledReport.FileType)
                    {
                        case FILETYPE.CSV:
                            CsvExportOptions csvOptiones = new CsvExportOptions();
                            csvOptiones.Encoding = Encoding.Unicode;
                            xtraReport.ExportToCsv(fs, csvOptiones);
                            break;
                        case FILETYPE.HTML:
                            xtraReport.ExportToHtml(fs);
                            break;
                        case FILETYPE.JPEG:
                            xtraReport.ExportToImage(fs);
                            break;
                        case FILETYPE.MHT:
                            xtraReport.ExportToMht(fs);
                            break;
                        case FILETYPE.PDFIMAGE:
                            xtraReport.ExportToImage(fs);
                            break;
                        case FILETYPE.RTF:
                            xtraReport.ExportToRtf(fs);
                            break;
                        case FILETYPE.XLS:
                            xtraReport.ExportToXlsx(fs);
                            break;
                        case FILETYPE.PDF:
                            xtraReport.ExportToPdf(fs);
                            break;
                        default:
                            xtraReport.ExportToPdf(fs);
                            break;
                    }   
                }

                Log.SaveToLog(string.Format("Report successfully saved to disk."));
                return reportFilePath;
            }
            catch(Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Writing report to disk failed at StoreReport(): {0}", ex));
                // The empty path tells ScheduledReportTick that there is no file to send.
                return string.Empty;
            }
        }

        /// <summary>
        /// Sends the report via a notification.
        /// </summary>
        /// <param name="scheduledReport">The scheduled report.</param>
        /// <param name="reportFilePath">The report file path.</param>
        /// <param name="period"></param>
        private void SendReport(CustomReport scheduledReport, string reportFilePath, string period)
        {
            Log.SaveToLog(string.Format("Report must be sent attached via a Notification."));

            // The template name is the localized "MEComplete" template name with "scheduledreport"
            // appended.
            using (NotificationObject notification = new NotificationObject(LocalizationProvider.GetLocalizedTemplateName("MEComplete").ToString() + "scheduledreport"))
            {
                Log.SaveToLog(string.Format("Notification created..."));

                MessageEnvelope env = new MessageEnvelope();
                Log.SaveToLog(string.Format("Getting Administrator Email"));
                env.Sender = SupportUtils.GetAdministratorEmail();

                Log.SaveToLog(string.Format("Adding Recipients"));
                // A semicolon-separated recipient field is split, and each piece is added as it
                // is.
                if (scheduledReport.Recipient.Contains(";"))
                {
                    var recipients = scheduledReport.Recipient.Split(';');
                    foreach (string recipient in recipients)
                    {
                        env.AddRecipient(recipient);
                        Log.SaveToLog(string.Format("Added recipient: [{0}] ", recipient));
                    }
                }
                else
                {
                    env.AddRecipient(scheduledReport.Recipient);
                    Log.SaveToLog(string.Format("Added recipient: [{0}] ", scheduledReport.Recipient));
                }

                string reportMime = SupportUtils.ReportMime(scheduledReport.FileType);
                Log.SaveToLog(string.Format("Setting report to Mime: [{0}] and attaching report: [{1}]", reportMime, reportFilePath));

                // The file is streamed into the attachment in chunks of BUFFER_SIZE.
                // GetStreamBytes returns each chunk and reports through readFlag whether more data
                // remains.
                using (FileStream fs = new FileStream(reportFilePath, FileMode.Open, FileAccess.Read))
                {
                    using (AttachmentObject attachment = notification.AddAttachment(reportMime, Path.GetFileName(reportFilePath)))
                    {
                        attachment["Content-Transfer-Encoding"] = "base64";

                        long lPostion = 0;
                        bool readFlag = true;

                        while (readFlag)
                        {
                            byte[] buffer = GetStreamBytes(fs, ref lPostion, ref readFlag);
                            if (buffer != null)
                            {
                                attachment.Write(buffer);
                                fs.Position = lPostion;
                            }
                        }
                        attachment.Flush();
                    }
                }

                // The name and period are XML-escaped so that characters such as & or < keep the
                // template XML well formed.
                string templateXml = string.Format("<report><reportname>{0}</reportname><reportperiod>{1}</reportperiod></report>", System.Security.SecurityElement.Escape(scheduledReport.Name), System.Security.SecurityElement.Escape(period));
                notification.ResolveTemplates(templateXml);
                Log.SaveToLog(string.Format("Sending notification from [{0}] to at least [{1}]...", env.Sender, env.Recipients[0]));
                notification.Submit(env);
                Log.SaveToLog("Notification sent.");
                // The file is deleted only after Submit returns. If sending throws, the file stays
                // on disk.
                File.Delete(reportFilePath); //delete report after notification is sent.
                Log.SaveToLog("Report file deleted.");
            }
        }

        /// <summary>
        /// Sets the language.
        /// </summary>
        private void SetLanguage()
        {
            try
            {
                // The installed language is fetched only once per instance. Later calls just
                // reapply it to the current thread.
                if (string.IsNullOrEmpty(culture))
                {
                    RemotingHelper configurationManager = new RemotingHelper();
                    configurationManager = configurationManager.CreateInstance();
                    culture = configurationManager.GetInstalledLanguage();
                    configurationManager.UnInit();
                    configurationManager = null;
                    Log.SaveToLog(string.Format("Setting language to: [{0}]", culture));
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when setting the language at SetLanguage(): {0}", ex));
                // Any failure in the lookup falls back to "en", which leaves the thread culture
                // unchanged below.
                culture = "en";
            }

            if (culture != "en")
            {
                CultureInfo ci = new CultureInfo(culture, false);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }
        }

        /// <summary>
        /// Gets the stream bytes.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="lPosition">The l position.</param>
        /// <param name="readFlag">if set to <c>true</c> [read flag].</param>
        /// <returns></returns>
        private byte[] GetStreamBytes(Stream stream, ref long lPosition, ref bool readFlag)
        {
            // Reads at most BUFFER_SIZE bytes starting at lPosition. Example: for a 200,000-byte
            // file, the calls return 81,920 bytes (readFlag true), 81,920 bytes (true), and then
            // 36,160 bytes (false). Zero bytes remaining returns null with readFlag false.
            byte[] buffer = null;
            readFlag = false;
            stream.Position = lPosition;
            long lRemaind = stream.Length - lPosition;

            if (lRemaind == 0)
            {
                buffer = null;
                readFlag = false;
            }
            else if (lRemaind <= BUFFER_SIZE)
            {
                buffer = new byte[lRemaind];
                stream.Read(buffer, 0, (int)lRemaind);
                readFlag = false;
            }
            else
            {
                buffer = new byte[BUFFER_SIZE];
                stream.Read(buffer, 0, BUFFER_SIZE);
                readFlag = true;
            }

            // lPosition takes the stream's actual position after the read, so the next call
            // continues from where this one stopped.
            lPosition = stream.Position;
            return buffer;
        }

        #region Reporting Setup
        public FullReporting GetFullReporting()
        {
            try
            {
                return reportUtils.GetFullReporting();
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when getting the full reporting at GetFullReporting(): {0}", ex));
                return null;
            }
        }

        public List<Report> GetReports()
        {
            try
            {
                // Base reports are returned sorted by Name.
                return reportUtils.GetReports().Select(reportResult => reportResult).OrderBy(x => x.Name).ToList();
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when getting the Base Reports at GetReports(): {0}", ex));
                return null;
            }
        }

        public List<CustomReport> GetCustomReports()
        {
            try
            {
                return reportUtils.GetCustomReports();
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when getting the Custom Reports at GetCustomReports(): {0}", ex));
                return null;
            }
        }

        public List<CustomReport> GetScheduledReports()
        {
            try
            {
                return reportUtils.GetScheduledReports();
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when getting the Scheduled Reports at GetScheduledReports(): {0}", ex));
                return null;
            }
        }

        public Report GetReport(string find)
        {
            try
            {
                return reportUtils.GetReport(find);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when getting the Base Report with Id [{0}] at GetReport(): {1}", find, ex));
                return null;
            }
        }

        public CustomReport GetCustomReport(string find)
        {
            try
            {
                return reportUtils.GetCustomReport(find);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when getting the Custom Report with Id [{0}] at GetCustomReport(): {1}", find, ex));
                return null;
            }
        }

        public bool UpdateCustomReport(CustomReport customReport)
        {
            try
            {
                reportUtils.UpdateCustomReport(customReport);
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when updating the Custom Report with Id [{0}] at UpdateCustomReport(): {1}", customReport.Id, ex));
                return false;
            }
        }

        public bool AddCustomReport(CustomReport customReport)
        {
            try
            {
                reportUtils.AddCustomReport(customReport);
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when adding the Custom Report with Id [{0}] at AddCustomReport(): {1}", customReport.Id, ex));
                return false;
            }
        }

        public bool DeleteCustomReport(string customReportId)
        {
            try
            {
                reportUtils.DeleteCustomReport(customReportId);
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when deleting the Custom Report with Id [{0}] at DeleteCustomReport(): {1}", customReportId, ex));
                return false;
            }
        }

        public bool UpdateReport(Report report)
        {
            try
            {
                reportUtils.UpdateReport(report);
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when updating the Base Report with Id [{0}] at UpdateReport(): {1}", report.Id, ex));
                return false;
            }
        }

        public bool UpdateReporting(FullReporting fullReporting)
        {
            try
            {
                reportUtils.UpdateReporting(fullReporting);
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(String.Format("Error: Failure when updating the Full Reporting at UpdateReporting(): {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Only whether the SupportUtils call threw is returned; the MIME value itself is not
        /// passed back.
        /// </summary>
        public bool ReportMime(MEC.Reporting.Base.FILETYPE fileType)
        {
            try
            {
                SupportUtils.ReportMime(fileType);
                return true;                
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting the MIME of the report at ReportMime(): {0}", ex));
                return false;
            }
        }

        public bool ReportFullname(string file, MEC.Reporting.Base.FILETYPE fileType)
        {
             try
             {
                SupportUtils.ReportFullname(file, fileType);
                return true;
             }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting the full filename of the report at ReportFullname(): {0}", ex));
                return false;
            }
        }

        public string ConvertFromDate(DateTime dateTime)
        {
            try
            {
                return SupportUtils.ConvertFromDate(dateTime);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when trying to Convert Date to the xml saved format at ConvertFromDate(): {0}", ex));
                return string.Empty;
            }
        }

        public DateTime ConvertToDate(string dateTime)
        {
            try
            {
                return SupportUtils.ConvertToDate(dateTime);
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when trying to Convert string to Date as xml saved format at ConvertToDate(): {0}", ex));
                // When conversion fails, the current time is returned instead of an error.
                return DateTime.Now;
            }
        }

        public string GetAdministratorEmail()
        {
            try
            {
                return SupportUtils.GetAdministratorEmail();
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Failure when getting administrator email from configuration service at GetAdministratorEmail(): {0}", ex));
                return String.Empty;
            }
        }
        #endregion
    }
}
