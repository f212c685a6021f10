/*
 * Static helpers for report handling: reading the administrator email from a configuration
 * service, mapping a FILETYPE to a MIME type or file extension, converting dates to and from
 * universal sortable text, and handing out one cached reporting helper from a remoting activator.
 * The MIME and extension switches list the same cases, so a new FILETYPE needs an entry in both;
 * unlisted values fall to PDF in each.
 */
using System;
using System.IO;
using System.Security.Principal;
using MEC.Configuration;
using MEC;
using SelraNix.ML.MECS;
using MEC.Reporting.Base;
using System.Globalization;

namespace MEC.Reporting.Utilities
{
    using SelraNix.ML.MECS;
    using MEC.Reporting.Base;
    using System;
    using System.Globalization;
    using System.IO;

    public static class SupportUtils
    {
        /// <summary>
        /// Filled by GetReportingHelperInstance and reused from then on.
        /// </summary>
        private static MEC.Reporting.Base.IReporting reportingHelper = null;

        public static string GetAdministratorEmail()
        {
            SelraNix.ML.MECS.Configuration config = null;

            try
            {
                Log.SaveToLog("Getting Administrator Email");
                config = new SelraNix.ML.MECS.Configuration();
                string retVal = config.GetAdministrator();
                if (config != null)
                {
                    config = null;
                }
                return retVal;
            }
            catch (Exception ex)
            {
                // Any failure, whether in the Configuration constructor or in GetAdministrator, is
                // logged and turned into an empty string rather than thrown, so callers must treat
                // an empty result as no address.
                Log.SaveToLog(String.Format("Error: Failure when getting administrator email from configuration service at GetAdministratorEmail(): {0}", ex.Message));
                return string.Empty;
            }
            finally
            {
                if (config != null)
                {
                    config = null;
                }
            }

        }

        public static String ReportMime(MEC.Reporting.Base.FILETYPE fileType)
        {
            switch (fileType)
            {
                case FILETYPE.EXCEL:
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

                case FILETYPE.DOC:
                    return "text/richtext";

                case FILETYPE.MHTML:
                    return "message/rfc822";

                case FILETYPE.HTML:
                    return "text/HTML";

                case FILETYPE.CSV:
                    return "text/csv";

                case FILETYPE.IMAGE:
                case FILETYPE.IMAGE_COLOR:
                    return "image/png";

                case FILETYPE.PDF:
                default:
                    return "application/pdf";

            }
        }

        public static String ReportFullname(String file, MEC.Reporting.Base.FILETYPE fileType)
        {
            switch (fileType)
            {
                case FILETYPE.EXCEL:
                    return Path.ChangeExtension(file, ".xlsx");

                case FILETYPE.DOC:
                    return Path.ChangeExtension(file, ".rtf");

                case FILETYPE.MHTML:
                    return Path.ChangeExtension(file, ".mht");

                case FILETYPE.HTML:
                    return Path.ChangeExtension(file, ".html");

                case FILETYPE.CSV:
                    return Path.ChangeExtension(file, ".csv");

                case FILETYPE.IMAGE:
                case FILETYPE.IMAGE_COLOR:
                    return Path.ChangeExtension(file, ".png");

                // Path.ChangeExtension replaces an existing extension, so "report.tmp" becomes
                // "report.pdf", while a name without an extension simply gains one.
                case FILETYPE.PDF:
                default:
                    return Path.ChangeExtension(file, ".pdf");

            }
        }

        #region date converters

        public static String ConvertFromDate(DateTime dateTime)
        {
            // Uses the invariant universal sortable pattern, the same form as the "u" specifier
            // that ConvertToDate parses, so the two round-trip; the value is written as given,
            // with no conversion to UTC first.
            return dateTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
        }


        /// <summary>
        /// ParseExact throws on text that is not in the "u" form; the parsed value is then marked
        /// Utc explicitly.
        /// </summary>
        public static DateTime ConvertToDate(string dateTime)
        {
            //uSort
            return DateTime.SpecifyKind(DateTime.ParseExact(dateTime, "u", null), DateTimeKind.Utc);
        }

        #endregion

        /// <summary>
        /// Returns the cached helper if there is one; otherwise asks a RemotingActivator for an
        /// IReporting object, casts it and caches it. If GetObject returns null, the cast yields
        /// null and the next call tries again.
        /// </summary>
        public static MEC.Reporting.Base.IReporting GetReportingHelperInstance()
        {
            if (reportingHelper != null)
            {
                return reportingHelper;
            }

            var remoteObject = new RemotingActivator();
            reportingHelper = (MEC.Reporting.Base.IReporting)remoteObject.GetObject(typeof(MEC.Reporting.Base.IReporting));

            return reportingHelper;
        }
    }
}
