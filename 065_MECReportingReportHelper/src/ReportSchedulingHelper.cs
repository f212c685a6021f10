/*
 * Polls background generation for scheduled reports and finishes each job that is no longer
 * running. For each finished job it rebuilds the report object from its definition, binds the
 * generated data, exports it to a file in the requested format and, when the schedule asks for it,
 * mails the file as an attachment and then deletes it. The static RunningScheduledReports list
 * holds the pending jobs for every instance, and ScheduledReportTick is the only method here that
 * removes entries from it. SetLanguage fills an empty culture from the installed language and
 * applies it to the calling thread. The tick applies the stored culture again on its own thread
 * before building output. StoreReport and SendReport are called only from the tick, in that order,
 * and GetStreamBytes feeds SendReport the file in chunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using MEC.Reporting.Base;
using MEC.Reporting.Utilities;
using MEC.NotificationServices;
using MEC.Configuration.Base;

using DevExpress.XtraPrinting;

using LANDETRO.Common.Win.Localization;

namespace MEC.Reporting.ReportHelper
{
    #region Class: ReportSchedulingHelper

    internal class ReportSchedulingHelper
    {
        /// <summary>
        /// Looks up custom report and report definitions by id for the tick.
        /// </summary>
        private ReportUtils reportUtils;

        /// <summary>
        /// Culture name applied to the thread before report output. The value "en" skips the
        /// change, and an empty value is filled in by SetLanguage.
        /// </summary>
        private string culture = string.Empty;
        
        /// <summary>
        /// Chunk size for streaming the attachment: 4096 * 20 = 81,920 bytes per read.
        /// </summary>
        private const int BUFFER_SIZE = 4096 * 20;

        /// <summary>
        /// Fallback folder for report files when the schedule's path is empty, cannot be created,
        /// or throws while being checked.
        /// </summary>
        private string configDir = string.Empty;

        /// <summary>
        /// Static, so the pending list is one list shared by every instance in the process.
        /// </summary>
        private static readonly List<RunScheduledReport> runningScheduledReports = new List<RunScheduledReport>();

        public static List<RunScheduledReport> RunningScheduledReports
        {
            get { return runningScheduledReports; }
        }

        public ReportSchedulingHelper(ReportUtils reportUtils, string culture, string configDir)
        {
            this.reportUtils = reportUtils;
            this.culture = culture;
            this.configDir = configDir;
        }

        #region ScheduledTick

        /// <summary>
        /// Checks every pending job once per call. A job stays in the list only while its status is
        /// InProgress. Every other outcome removes it, even when exporting or sending fails.
        /// </summary>
        public void ScheduledReportTick()
        {
            // Walking from the last index down lets RemoveAt(i) drop the current entry without
            // shifting the entries still to be visited.
            for (int i = runningScheduledReports.Count - 1; i >= 0; i--)
            {
                // The status is looked up by the job's Id, which is the generation guid, not its
                // ReportId.
                ReportStatus status = GetStatus(runningScheduledReports[i].Id);

                // Still running, so the job is left for a later tick.
                if (status.Progress == PROGRESS.InProgress)
                {
                    continue;
                }

                if (status.Progress == PROGRESS.Error)
                {
                    Log.SaveToLog("Error: Scheduled report generation failed at ScheduledReportTick(). Check reporting logs.");
                    runningScheduledReports.RemoveAt(i);
                }
                else
                {
                    Log.SaveToLog("Scheduled report generation is Done.");

                    // The culture is set on the thread running the tick, so the dates in the mail
                    // period and the export use it. CultureInfo(culture, false) ignores the user's
                    // overrides of that culture.
                    if (culture != "en")
                    {
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(culture, false);
                        System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                        System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

                        Log.SaveToLog($"Thread culture for scheduled report tick event set to: [{culture}]");
                    }

                    // Any failure from the lookups through to mailing is logged here, and the job
                    // is still removed below, so a failed scheduled report is not retried.
                    try
                    {
                    //get scheduled report
                    CustomReport scheduledReport = reportUtils.GetCustomReport(runningScheduledReports[i].ReportId.ToString());

                    //get report
                    Report report = reportUtils.GetReport(scheduledReport.ReportId);

                    //get report reference
                    DevExpress.XtraReports.UI.XtraReport rep = Activator.CreateInstance(report.GetReportType(report.ReportType)) as DevExpress.XtraReports.UI.XtraReport;

                    //assign data source
                    rep.DataSource = status.Report;

                    //store report to disk
                    string reportFilePath = StoreReport(scheduledReport, rep);

                    // The report object is disposed once the file has been written, before any
                    // mailing starts.
                    rep.Dispose();

                    // StoreReport returns an empty string on failure, which File.Exists rejects,
                    // so a failed export never reaches mailing.
                    if (File.Exists(reportFilePath) && scheduledReport.SendReport)
                    {
                        try
                        {
                            //get the report for period reporting
                            DateTime from = DateTime.Now;
                            DateTime to = DateTime.Now;

                            // The mail period is built from the schedule's date filter: the two
                            // dates in the thread culture's short date pattern, joined by " - ".
                            from = SupportUtils.ConvertToDate(scheduledReport.FilterValues.Date.FromDate);
                            to = SupportUtils.ConvertToDate(scheduledReport.FilterValues.Date.ToDate);

                            string period = string.Format("{0} - {1}", from.ToShortDateString(), to.ToShortDateString());

                            SendReport(scheduledReport, reportFilePath, period);
                        }
                        catch (Exception ex)
                        {
                            // A send failure is logged on its own. SendReport deletes the file
                            // only after Submit returns, so in this case the file stays on disk.
                            Log.SaveToLog($"Error: Failure when sending scheduled report at ScheduledReportTick(): {ex}");
                        }
                    }

                    }
                    catch (Exception ex)
                    {
                        Log.SaveToLog($"Error: Failure when processing scheduled report at ScheduledReportTick(): {ex}");
                    }

                    // Removal happens whether or not processing succeeded.
                    runningScheduledReports.RemoveAt(i);
                }

            }
        }

        #region GetSatus

        /// <summary>
        /// Delegates to ReportWorker.GetStatus. The Report it returns is what the tick binds as the
        /// data source.
        /// </summary>
        public ReportStatus GetStatus(Guid guid)
        {
            return ReportWorker.GetStatus(guid);
        }

        #endregion

        #endregion
        
        #region StoreReport

        /// <summary>
        /// Picks a target folder, builds a timestamped file name and exports the report into a new
        /// file in the schedule's format. Returns the full path, or an empty string if anything
        /// after the folder choice throws.
        /// </summary>
        private string StoreReport(CustomReport scheduledReport, DevExpress.XtraReports.UI.XtraReport xtraReport)
        {
            string dir = string.Empty;
            string path = string.Empty;

            try
            {
                // Folder choice: an empty path uses configDir, an existing folder is used as it
                // is, and any other path is created. An exception here also falls back to
                // configDir, so the export still goes ahead.
                try
                {
                    if (String.IsNullOrWhiteSpace(scheduledReport.FilePath))
                    {
                        dir = configDir;
                        Log.SaveToLog($"Scheduled Report File Path is empty. Defaulted to location {dir}.");
                    }
                    else if (Directory.Exists(scheduledReport.FilePath))
                    {
                        dir = scheduledReport.FilePath;
                        Log.SaveToLog($"Location {dir} exists.");
                    }
                    else
                    {
                        Log.SaveToLog($"Location {scheduledReport.FilePath} does not exist.");

                        DirectoryInfo di = Directory.CreateDirectory(scheduledReport.FilePath);
                        if (di.Exists)
                        {
                            dir = scheduledReport.FilePath;
                            Log.SaveToLog($"Location {dir} created successfully.");
                        }
                        else
                        {
                            dir = configDir;
                            Log.SaveToLog($"Defaulted to location {dir}.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    dir = configDir;
                    Log.SaveToLog($"Error: Writing report to disk failed at StoreReport(): {ex}");
                }

                // Invalid file name characters are removed by splitting on them and joining the
                // pieces with "_". For example, the name "A/B" becomes "ME_Rep_A_B_" followed by
                // the 14-digit local timestamp. Two runs of the same schedule only get different
                // names if they fall in different seconds.
                string fileName = $"ME_Rep_{string.Join("_", scheduledReport.Name.Split(Path.GetInvalidFileNameChars()))}_{DateTime.Now.ToString("yyyyMMddHHmmss")}";

                // ReportFullname combines the base name with the file type. The same FileType also
                // selects the exporter below.
                fileName = SupportUtils.ReportFullname(fileName, scheduledReport.FileType);

                path = System.IO.Path.Combine(dir, fileName);

                // FileMode.CreateNew throws if the file already exists, so a leftover file with
                // the same name is deleted first.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                
                using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.ReadWrite))
                {
                    switch (scheduledReport.FileType)
                    {
                        case FILETYPE.CSV:
                            CsvExportOptions csvExportOptions = new CsvExportOptions();
                            // CSV is written as UTF-16 (Encoding.Unicode).
                            csvExportOptions.Encoding = Encoding.Unicode;
                            xtraReport.ExportToCsv(fileStream, csvExportOptions);
                            break;
                        case FILETYPE.HTML:
                            xtraReport.ExportToHtml(fileStream);
                            break;
                        case FILETYPE.IMG:
                            xtraReport.ExportToImage(fileStream);
                            break;
                        case FILETYPE.MHTML:
                            xtraReport.ExportToMht(fileStream);
                            break;
                        case FILETYPE.TIFF:
                            //if we are getting the size of stream wrong when reports are ultra large or there is some constraint on
                            //DevExpress side to handle large variables, try checking the size of the filestream
                            if (fileStream.Length > 8388608)
                            {
                                ImageExportOptions options = new ImageExportOptions();
                                options.ExportMode = ImageExportMode.DifferentFiles;
                                xtraReport.ExportToImage(fileStream, options);
                            }
                            else
                            {
                                // TIFF output uses the image exporter with the TIFF image format,
                                // whereas IMG uses the exporter's default image settings.
                                xtraReport.ExportToImage(fileStream, new ImageExportOptions(System.Drawing.Imaging.ImageFormat.Tiff));
                            }
                            break;
                        case FILETYPE.RTF:
                            xtraReport.ExportToRtf(fileStream);
                            break;
                        case FILETYPE.XLSX:
                            xtraReport.ExportToXlsx(fileStream);
                            break;
                        case FILETYPE.PDF:
                            xtraReport.ExportToPdf(fileStream);
                            break;
                        // Unknown file types fall back to PDF.
                        default:
                            xtraReport.ExportToPdf(fileStream);
                            break;
                    }
                }
                
                Log.SaveToLog("Report successfully saved to disk.");
                
                return path;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null report name or a folder that cannot be written to,
                // is logged and returned to the caller as an empty path.
                Log.SaveToLog($"Error: Writing report to disk failed at StoreReport(): {ex}");
                return string.Empty;
            }
        }

        #endregion

        #region SendReport

        /// <summary>
        /// Builds a notification from a localized template and sets the administrator as sender and
        /// the schedule's recipients as receivers. It then streams the file in as a base64
        /// attachment, fills the template with the report name and period, submits it and deletes
        /// the file. Exceptions are not caught here; they reach the send catch in
        /// ScheduledReportTick.
        /// </summary>
        private void SendReport(CustomReport scheduledReport, string reportFilePath, string period)
        {
            Log.SaveToLog("Report must be sent attached via a Notification.");
            
            using (NotificationObject notificationObject = new NotificationObject(LocalizationProvider.GetLocalizedTemplateName("MEComplete").ToString() + "scheduledreport"))
            {
                Log.SaveToLog($"Notification created...");
                
                MessageEnvelope messageEnvelope = new MessageEnvelope();
                
                Log.SaveToLog("Getting Administrator Email");

                messageEnvelope.Sender = SupportUtils.GetAdministratorEmail();

                Log.SaveToLog("Adding Recipients");

                // Recipients are separated by ';' and each piece is added as it is, with no
                // trimming, so "a;b;" also adds an empty entry.
                if (scheduledReport.Recipient.Contains(";"))
                {
                    string[] recipients = scheduledReport.Recipient.Split(';');

                    foreach (string recipient in recipients)
                    {
                        messageEnvelope.AddRecipient(recipient);
                        Log.SaveToLog($"Added recipient: [{recipient}] ");
                    }
                }
                else
                {
                    messageEnvelope.AddRecipient(scheduledReport.Recipient);
                    Log.SaveToLog($"Added recipient: [{scheduledReport.Recipient}] ");
                }

                // The MIME type is derived from the same FileType that StoreReport used for the
                // export.
                string mime = SupportUtils.ReportMime(scheduledReport.FileType);

                Log.SaveToLog($"Setting report to Mime: [{mime}] and attaching report: [{reportFilePath}]");

                using (System.IO.FileStream fileStream = new System.IO.FileStream(reportFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // lPosition and isRead carry the read state from one GetStreamBytes call to
                    // the next. The loop stops once a call reports the end of the file.
                    long lPosition = 0;
                    bool isRead = true;
                    
                    using (AttachmentObject attachmentObject = notificationObject.AddAttachment(mime, Path.GetFileName(reportFilePath)))
                    {
                        attachmentObject["Content-Transfer-Encoding"] = "base64";

                        // Worked example: a 200,000-byte file is written as chunks of 81,920,
                        // 81,920 and 36,160 bytes. An empty file yields a null buffer on the first
                        // call, so nothing is written.
                        while (isRead)
                        {
                            byte[] buffer = GetStreamBytes(fileStream, ref lPosition, ref isRead);

                            if (buffer != null)
                            {
                                attachmentObject.Write(buffer);
                                fileStream.Position = lPosition;
                            }
                        }

                        attachmentObject.Flush();
                    }
                }
                
                // The report name is XML-escaped so that characters such as & or < keep the
                // template document well formed. The period is inserted exactly as formatted.
                string resolve = $"<report><reportname>{System.Security.SecurityElement.Escape(scheduledReport.Name)}</reportname><reportperiod>{period}</reportperiod></report>";

                notificationObject.ResolveTemplates(resolve);

                // Recipients has at least one entry here, because both branches above add at least
                // one.
                Log.SaveToLog($"Sending notification from [{messageEnvelope.Sender}] to at least [{messageEnvelope.Recipients[0]}]...");

                notificationObject.Submit(messageEnvelope);
                
                Log.SaveToLog($"Notification sent.");

                // The file is deleted only after Submit returns, which makes it a temporary file
                // whenever the report is mailed.
                File.Delete(reportFilePath);

                Log.SaveToLog($"Report file deleted.");
            }
        }

        #endregion

        #region SetLanguage

        /// <summary>
        /// Resolves the culture only when none was given, by asking the remoting helper for the
        /// installed language. If that throws, "en" is used instead. Any culture other than "en" is
        /// then applied to the calling thread.
        /// </summary>
        public void SetLanguage()
        {
            try
            {
                if (string.IsNullOrEmpty(culture))
                {
                    RemotingActivator activator = new RemotingActivator();
                    IRemotingHelper helper = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));

                    culture = helper.GetInstalledLanguage();
                    Log.SaveToLog($"Setting language to: [{culture}]");
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog($"Error: Failure when setting the language at SetLanguage(): {ex}");
                culture = "en";
            }

            if (culture != "en")
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(culture, false);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            }
        }
        
        #endregion

        #region Helpers

        /// <summary>
        /// Read seperate block
        /// </summary>
        /// <param name="stream">Memory read stream</param>
        /// <param name="lPosition">Initial Position of the first byte in cache（Pass out of the last read to the end of the byte）</param>
        /// <param name="readFlag">Whether to read on the first read failure check the process。true：When completing a read，false：Indicates that the read complete </param>
        /// <returns>Seperate binary stream </returns>
        private byte[] GetStreamBytes(Stream stream, ref long lPosition, ref bool readFlag)
        {
            byte[] buffer = null;
            readFlag = false;
            //Set the current position from the start read
            stream.Position = lPosition;
            //Calculate the unread length
            long availableLength = stream.Length - lPosition;

            //When the unread length is less than or equal to 81,920 byte in (4096 * 20)
            if (availableLength == 0)
            {
                buffer = null;
                readFlag = false;
            }
            else if (availableLength <= BUFFER_SIZE)
            {
                buffer = new byte[availableLength];
                stream.Read(buffer, 0, (int)availableLength);
                readFlag = false;
            }
            else//When the remaining unread length is greater than 81,920 byte
            {
                // lPosition is taken from the stream after the read, so if Read returns fewer
                // bytes than requested, the next call resumes where the read actually stopped.
                buffer = new byte[BUFFER_SIZE];
                stream.Read(buffer, 0, BUFFER_SIZE);
                readFlag = true;
            }
            //Save current position
            lPosition = stream.Position;
            return buffer;
        }

        #endregion
    }

    #endregion
}
