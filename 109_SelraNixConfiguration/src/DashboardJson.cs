/*
 * Data shapes for the dashboard's JSON. DashboardEmails holds a set of DashboardEmailLog rows and
 * a total count, and FormatedList flattens those rows into lists of strings in the order named by
 * sColumns. FormatedEventList does the same for EventLogs, adding icon and details markup and the
 * past-hour error and warning flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Web;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
namespace SelraNix.Configuration
{


    public class DashboardEmailLog
    {
        public string ResultIcon { get; set; }
        public string DateTime { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string Subject { get; set; }
        public string ScanResult { get; set; }
        public string ViewLink { get; set; }
    }

    public class DashboardEmails
    {
        public int TotalLogsCount { get; set; }
        /// <summary>
        /// A new object has an empty list rather than null, so FormatedList.SetData can read its
        /// Count directly.
        /// </summary>
        List<DashboardEmailLog> logs = new List<DashboardEmailLog>();

        public List<DashboardEmailLog> Logs
        {
            get { return this.logs; }
            set { this.logs = value; }
        }
    }

    public class FormatedList
    {
        public FormatedList()
        {
            aaData = new List<List<string>>();
        }
        public int sEcho { get; set; }
        public int iTotalRecords { get; set; }
        public int iTotalDisplayRecords { get; set; }
        public List<List<string>> aaData { get; set; }
        /// <summary>
        /// Each row in aaData holds exactly these seven values in this order, so a change here must
        /// be matched in SetData.
        /// </summary>
        public string sColumns { get { return "icon,date,sender,recipient,subject,result,viewcolumn"; } }

        /// <summary>
        /// Appends one row per log and leaves sEcho and the two record counts untouched; a null or
        /// empty input adds nothing. Calling it twice appends the rows again rather than replacing
        /// them.
        /// </summary>
        public void SetData(DashboardEmails ds)
        {
            if (ds != null && ds.Logs.Count > 0)
            {
                foreach (DashboardEmailLog d in ds.Logs)
                {
                    List<string> row = new List<string>();
                    row.Add(d.ResultIcon);
                    row.Add(d.DateTime);
                    row.Add(d.Sender);
                    row.Add(d.Recipients);
                    row.Add(d.Subject);
                    row.Add(d.ScanResult);
                    row.Add(d.ViewLink);

                    aaData.Add(row);
                }
            }

        }
    }

    public class FormatedEventList
    {
        public FormatedEventList()
        {
            aaData = new List<List<string>>();
        }
        public int sEcho { get; set; }
        public int iTotalRecords { get; set; }
        public int iTotalDisplayRecords { get; set; }
        public bool hasErrorsInPastHour { get; set; }
        public bool hasWarningInLastHour { get; set; }
        public List<List<string>> aaData { get; set; }
        public string sColumns { get { return "icon,date,eventid,subject,details"; } }

        public void SetData(EventLogs ds, MEStringsProvider stringsProvider)
        {
            string icon = string.Empty;
            // The two flags are set only when entries exist. With a null or empty input they stay
            // false and no rows are added.
            if (ds != null && ds.EventLogConfigs.Count > 0)
            {
                hasErrorsInPastHour = ds.HasErrorInLastHour;
                hasWarningInLastHour = ds.HasWarningInLastHour;
                int logCounter = 0;
                foreach (EventLogConfig e in ds.EventLogConfigs)
                {
                    // Reset on each pass so an entry type without its own icon, such as an audit
                    // type, gets an empty cell instead of the previous entry's image.
                    icon = "";                   
                    switch (e.EntryType)
                    {
                        case EventLogEntryType.Error:
                            icon = "<img src='../../img/EventError.gif' />";
                            break;
                        case EventLogEntryType.Information:
                            icon = "<img src='../../img/EventInfo.gif' />";
                            break;
                        case EventLogEntryType.Warning:
                            icon = "<img src='../../img/EventWarn.gif' />";
                            break;
                        default:
                            break;
                    }

                    // logCounter ties the clickable text to its hidden body: the third entry calls
                    // ShowEventInformation(2), and its log text sits in the hidden span with id
                    // lblBody2. The link text is JavaScript-string-encoded and the body is
                    // HTML-encoded.
                    string view = @"<span style=""text-decoration:underline;cursor:pointer;"" onclick=""ShowEventInformation(" + logCounter + @");"">" + HttpUtility.JavaScriptStringEncode(stringsProvider.GetString("/DashboardEvents_ascx.LogDetailsLink")) + @"</span>";
                    view += @"<span style=""display:none"" id=""lblBody" + logCounter + @""">" + HttpUtility.HtmlEncode(e.Log) + @"</span>";





                    // Cells follow the sColumns order. The date is taken from DateString as it
                    // stands, while the subject is HTML-encoded.
                    List<string> row = new List<string>();
                    row.Add(icon);
                    row.Add(e.DateString);
                    row.Add(e.EventID.ToString());
                    row.Add(HttpUtility.HtmlEncode(e.Subject));
                    row.Add(view);

                    aaData.Add(row);
                    logCounter++;
                }
            }

        }
    }




    #region Summary Overview
    public class DashboardService
    {
        public string Id { get; set; }
        public string ServiceName { get; set; }
        public string ImageUrl { get; set; }
        public System.Drawing.Color ForeColor { get; set; }

        /// <summary>
        /// Maps style names to values and starts empty rather than null.
        /// </summary>
        private Dictionary<string, string> style = new Dictionary<string, string>();
        public Dictionary<string, string> Styles
        {
            get { return this.style; }
            set { this.style = value; }
        }

        public string InternalServiceName { get; set; }
        public string ToolTip { get; set; }

    }

    public class DashboardQuarantine
    {
        public string MalwareQuarantineStoreSize { get; set; }
        public string SpamQuarantineStoreSize { get; set; }
        public string DiskSpace { get; set; }
        public string MalwareEmailQuarantineInStore { get; set; }
        public string SpamEmailQuarantineInStore { get; set; }
    }
    #endregion
}
