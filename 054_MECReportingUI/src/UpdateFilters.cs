/*
 * Answers the report page's script with a JSON Report whose date filter defaults are milliseconds
 * since 1970-01-01, the form a JavaScript Date accepts. A LbReportList query value loads a stored
 * report's defaults through the remote report manager; otherwise a DdlDateRange value selects a
 * preset range. The first branch returns, so it wins when both are present, and a request with
 * neither writes nothing.
 */
using System;
using System.Web;
using MEC.Reporting.Base;
using System.Web.Script.Serialization;

namespace MEC.Reporting.UI
{
    public class UpdateFilters : IHttpHandler
    {

        // This handler is used by the report javascript to update dates in the filter fields.
        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.QueryString["LbReportList"] != null)
            {
                string caseSelected = context.Request.QueryString["LbReportList"];
                IReporting reportMgr = RemotingHelper.GetReportManagerInstant();
                JavaScriptSerializer js = new JavaScriptSerializer();
                Report objReport = reportMgr.GetReport(caseSelected);
                DateTime fromDate = reportMgr.ConvertToDate(objReport.FilterDefaults.Date.FromDate);
                // Converts the stored date value to a DateTime and subtracts the epoch without
                // time-zone conversion; for example, 1970-01-02 00:00 gives "86400000".
                objReport.FilterDefaults.Date.FromDate = (fromDate - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                DateTime toDate = reportMgr.ConvertToDate(objReport.FilterDefaults.Date.ToDate);
                // Only the end date is cut to midnight; the start date keeps its time of day.
                toDate = new DateTime(toDate.Year, toDate.Month, toDate.Day, 0, 0, 0, 0);
                objReport.FilterDefaults.Date.ToDate = (toDate - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                string dataToReturn = js.Serialize(objReport);
                context.Response.ContentType = "application/json";
                context.Response.Write(dataToReturn);
                return;
            }

            if (context.Request.QueryString["DdlDateRange"] != null)
            {
                Report objReport = new Report();
                string caseSelected = context.Request.QueryString["DdlDateRange"];
                IReporting reportMgr = RemotingHelper.GetReportManagerInstant();
                switch (caseSelected)
                {
                    // Cases "0" and "1" both give today to today, "2" gives yesterday only, "3"
                    // the seven days ending today (Today-6), and "4" the thirty days ending today
                    // (Today-29); any other value leaves a new Report's dates as constructed.
                    case "0":
                    case "1":
                        objReport.FilterDefaults.Date.FromDate = (DateTime.Today - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                        objReport.FilterDefaults.Date.ToDate = objReport.FilterDefaults.Date.FromDate;
                        break;
                    case "2":
                        objReport.FilterDefaults.Date.FromDate = (DateTime.Today.AddDays(-1) - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                        objReport.FilterDefaults.Date.ToDate = objReport.FilterDefaults.Date.FromDate;
                        break;
                    case "3":
                        objReport.FilterDefaults.Date.ToDate = (DateTime.Today - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                        objReport.FilterDefaults.Date.FromDate = (DateTime.Today.AddDays(-6) - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                        break;
                    case "4":
                        objReport.FilterDefaults.Date.ToDate = (DateTime.Today - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                        objReport.FilterDefaults.Date.FromDate = (DateTime.Today.AddDays(-29) - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString();
                        break;
                    default:
                        break;
                }
                JavaScriptSerializer js = new JavaScriptSerializer();
                string dataToReturn = js.Serialize(objReport);
                context.Response.ContentType = "application/json";
                context.Response.Write(dataToReturn);
            }
        }

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET use a fresh handler instance for each request.
                return false;
            }
        }
    }
}
