using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using MEC.Reporting.Base;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The reporting pages (054, folder ReportSite/ of the site served as in SiteTests) over the report manager (065) of
	/// the back end, over the reporting database that the configuration names (no rows in it here).
	/// </summary>
	public partial class SiteTests
	{
		string ReportSite(int port, string page)
		{
			return "http://127.0.0.1:" + port + "/Configuration/ReportSite/" + page;
		}

		/// <summary>Posts the custom report page's timer tick until the page leaves the URL or the tries run out.</summary>
		string Tick(ref string url, string page, string timer)
		{
			string start = url;
			for (int i = 0; i < 30 && url == start; i++, Thread.Sleep(1000))
				page = PostBack(ref url, page, "__EVENTTARGET", timer, "__EVENTARGUMENT", "", "output", "rdbSendByEmail");
			return page;
		}

		[Fact]
		public void CustomReportOfAShippedReportIsSavedListedReopenedAndGeneratedWithoutRows()
		{
			IReporting reporting = backEnd.Get<IReporting>("ReportManager");
			FullReporting before = reporting.GetFullReporting();
			try
			{
				int port = Start();
				LogIn(port, "root", "secret");
				string url = ReportSite(port, "CustomReport.aspx");
				string page = Get(ref url);
				Assert.Contains("value=\"EmailDirection\">Email direction</option>", page); // a shipped report of Data/MECES_Reporting.xml
				string name = "Weekly " + Guid.NewGuid().ToString("N");
				string refused = PostBack(ref url, page, "txtReportName", name, "DdlReportList", "EmailDirection", "chkSchedule", "on", "output", "rdbSendByEmail", "txtSendByEmail", "boss", "btnSave", "Save");
				Assert.Contains("<span id=\"lbError\">The e-mail address is not valid.</span>", refused);
				page = PostBack(ref url, page, "txtReportName", name, "DdlReportList", "EmailDirection", "DdlDateRange", "3", "ddlFileType", "4", "output", "rdbSendByEmail", "btnSave", "Save");
				Assert.Contains("/ReportSite/ReportList.aspx?CustomSaved=true", url);
				CustomReport saved = reporting.GetCustomReports().Find(r => r.Name == name);
				Assert.Contains("CustomReport.aspx?id=" + saved.Id + "'>" + name + "</a>", page);
				Assert.Equal(FILTER_RANGE.Last_7_days, saved.FilterValues.Date.DateRange);

				url = ReportSite(port, "CustomReport.aspx?id=" + saved.Id);
				page = Get(ref url);
				Assert.Contains("<option selected=\"selected\" value=\"EmailDirection\">", page); // reopened with its base report
				string sample = ReportSite(port, Regex.Match(page, "src=\"([^\"]+)\" id=\"imgReportSample\"").Groups[1].Value);
				Assert.Contains("reportImages/EmailDirection.png", sample);
				Get(ref sample); // the base report's sample image is served (a 404 throws)
				page = PostBack(ref url, page, "output", "rdbSendByEmail", "BtnGetCustomReport", "Generate");
				page = Tick(ref url, page, "tmrGenerateCustom");
				Assert.Contains("/ReportSite/viewreport.aspx?id=", url);
				Assert.Contains("There is no data to display.", page);
			}
			finally
			{
				reporting.UpdateReporting(before);
			}
		}

		[Fact]
		public void UserCommunicationReportRefusesAnEmptyDateRangeAndSearchesAGivenOne()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = ReportSite(port, "UserCommunicationReport.aspx");
			string page = Get(ref url);
			string refused = PostBack(ref url, page, "TxtStartDate", "", "TxtEndDate", "", "btnUpdateFilter", "Search");
			Assert.Contains("<span id=\"lbError\">Enter a valid date range.</span>", refused);

			page = PostBack(ref url, page, "TxtStartDate", "2024-01-01", "TxtEndDate", "2024-01-31", "btnUpdateFilter", "Search");
			Regex over = new Regex("id=\"ImgReportLoader\"[^>]*display:none");
			for (int i = 0; i < 30 && !over.IsMatch(page); i++, Thread.Sleep(1000))
				page = PostBack(ref url, page, "__EVENTTARGET", "tmrUserSearch", "__EVENTARGUMENT", "");
			Assert.Matches(over, page);
			Assert.Contains("<span id=\"lbError\">The search failed.</span>", page); // no reporting database here: the user count query fails
		}

		[Fact]
		public void UserCommunicationReportRefusesAStartAfterTheEndWithoutSearching()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = ReportSite(port, "UserCommunicationReport.aspx");
			string page = PostBack(ref url, Get(ref url), "TxtStartDate", "2024-01-31", "TxtEndDate", "2024-01-01", "btnUpdateFilter", "Search");
			Assert.Contains("<span id=\"lbError\">The start date is after the end date.</span>", page);
			Assert.Contains("{\"enabled\":false,\"interval\":2000,\"uniqueID\":\"tmrUserSearch\"}", page); // no search submitted
		}

		[Fact]
		public void MailInsightsPageRefusesToGenerateWithoutAUser()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = ReportSite(port, "MIChart.aspx");
			string page = Get(ref url);
			Assert.Contains("<div id=\"divAdmin\">", page); // a full administrator picks the user
			page = PostBack(ref url, page, "txtUserID", "", "btnGenerate", "Generate");
			Assert.Contains("<span id=\"lblGenerateError\">No e-mail address was found for this user.</span>", page);
		}

		[Fact]
		public void GetFileSendsAnExportAndNothingOutsideTheExportFolder()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			File.WriteAllText(Path.Combine(suite, "wwwconf", "ReportSite", "export", "1ucr2.csv"), "dateTime,subject\n");
			string url = ReportSite(port, "GetFile.aspx?filename=1ucr2.csv");
			Assert.Equal("dateTime,subject\n", Get(ref url));
			url = ReportSite(port, "GetFile.aspx?filename=../ReportList.aspx");
			WebException refused = Assert.Throws<WebException>(() => Get(ref url));
			Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);
		}
	}
}
