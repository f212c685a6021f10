/*
 * Turns the data in an ExportProperties into a report file of a requested format and says whether
 * it worked. Trigger first sets the current thread's culture when needed. It then binds ep.Report
 * as the data source of a new UserCommunicationReport and renders it into an in-memory stream
 * chosen by ep.FileExtension. Finally it copies that buffer to ep.FilePath. Exceptions during
 * rendering or writing are logged through Log.SaveToLog and returned as false instead of being
 * thrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using DevExpress.XtraPrinting;
using MEC.Reporting.Base;

namespace MEC.Reporting.Generator
{
    public class Export
    {
        /// <summary>
        /// With "en", Trigger leaves the thread culture untouched; the constructor always
        /// overwrites this value.
        /// </summary>
        string culture = "en";

        public Export(string culture)
        {
            this.culture = culture;
        }

        public bool Trigger(Base.ExportProperties ep)
        {
            // The CultureInfo is built outside the try, so an unknown culture name throws to the
            // caller instead of returning false.
            if (culture != "en")
            {
                var c = new CultureInfo(culture, false);
                // Both cultures change, so formatting and localized resources follow it; neither
                // is restored afterwards.
                Thread.CurrentThread.CurrentCulture = c;
                Thread.CurrentThread.CurrentUICulture = c;
            }
         

            try
            {
                
                UserCommunicationReport newRep = new UserCommunicationReport();
                newRep.DataSource = ep.Report;

                // Rendering into memory first means a failed export never creates or truncates the
                // target file.
                using (MemoryStream stream = new MemoryStream())
                {
                    // Matching is exact and dot-less, so "PDF" or ".pdf" falls to the default and
                    // produces a PDF.
                    switch (ep.FileExtension)
                    {
                        case "pdf":
                            newRep.ExportToPdf(stream);
                            break;
                        case "xlsx":
                            newRep.ExportToXlsx(stream);
                            break;
                        case "rtf":
                            newRep.ExportToRtf(stream);
                            break;
                        case "mht":
                            newRep.ExportToMht(stream);
                            break;
                        case "html":
                            // Embedded images and single-file page-by-page mode keep the whole
                            // HTML output in the one stream.
                            var ho = newRep.ExportOptions.Html;
                            ho.EmbedImagesInHTML = true;
                            ho.ExportMode = HtmlExportMode.SingleFilePageByPage;
                            newRep.ExportToHtml(stream, ho);
                            break;
                        case "csv":
                            var co = new CsvExportOptions();
                            // CSV is written as UTF-16.
                            co.Encoding = Encoding.Unicode;
                            newRep.ExportToCsv(stream, co);
                            break;
                        case "png":
                            newRep.ExportToImage(stream);
                            break;
                        default:
                            newRep.ExportToPdf(stream);
                            break;
                    }


                    Log.SaveToLog("Report for Export Generated. Writing file on disk...");

                    try
                    {
                        // FileMode.Create replaces an existing file at this path or creates a new
                        // one.
                        using (FileStream file = new FileStream(ep.FilePath, FileMode.Create, System.IO.FileAccess.Write))
                        {
                            stream.WriteTo(file);
                            Log.SaveToLog(string.Format("Report for export success at: {0}", ep.FilePath));
                        }
                    }
                    catch (Exception ex)
                    {

                        // A failed disk write is logged apart from rendering failures.
                        Log.SaveToLog(string.Format("Error: Generating report for export out faile when writing to disk: {0}", ex));
                        return false;
                    }


                }
                return true;
            }
            catch (OutOfMemoryException ex)
            {

                Log.SaveToLog(string.Format("Error: Generating report for export out of memory: {0}", ex));
                return false;
            }

            catch (Exception ex)
            {

                Log.SaveToLog(string.Format("Error: Generating report for export failed: {0}", ex));
                return false;
            }

        }
    }
}
