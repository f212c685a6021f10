using System;
using System.IO;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The e-mail security pages and the SMTP relay pages of the admin site (109 code-behind, markup under
	/// Configuration/Pages/MailSecurity), served by the Cassini plug-in and logged in as a full administrator.
	/// Their settings live in the Jet stores here: the pages open and end where the code reaches them.
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void EmailSecurityPagesOpenAndEndWhereTheirSettingsAreReadFromTheJetStores()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "EmailSecurityCategory.aspx");
			Assert.Contains("<a href=\"trojanengine.aspx\">", page);
			Assert.Contains("<a href=\"OutgoingEmailSecurityList.aspx\">", page);
			// The engine rules come back empty from the Jet rules database, and the pages stop on the missing values.
			Assert.Contains("at SelraNix.Configuration.VirusscanList.Page_Load", Page(port, "virusscanlist.aspx"));
			Assert.Contains("at SelraNix.Configuration.VirusScan3.GetCurrentState", Page(port, "virusscan.aspx?engine=avira"));
			Assert.Contains("at SelraNix.Configuration.TrojanEngine.GetCurrentState", Page(port, "trojanengine.aspx"));
			Assert.Contains("at SelraNix.Configuration.IsOptions.GetCurrentState", Page(port, "isoptions.aspx"));
			// The DKIM domains are the local domains of the Jet configuration: the list sends the failure to error.aspx, which the site lacks.
			Assert.Contains("The file '/Configuration/Pages/MailSecurity/error.aspx' does not exist.", Page(port, "OutgoingEmailSecurityList.aspx"));
			// A domain's page logs its failed Jet read and shows the DKIM form empty.
			Assert.Contains("<option value=\"localFolder\">", Page(port, "OutgoingEmailSecurity.aspx?Id=1"));
		}

		[Fact]
		public void SmtpRelayPagesReachTheRelayTablesOfTheJetAntiSpamDatabase()
		{
			string ini = Path.Combine(backEnd.Dir, "registrykey.ini"); // names the suite key that holds the relay mode
			File.Copy(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "registrykey.ini"), ini, true);
			try
			{
				int port = Start();
				LogIn(port, "root", "secret");

				Assert.Contains("Failed to initialize SMTP configuration: Anti-spam database not found", Page(port, "SmtpServerConfiguration.aspx"));
				Assert.Contains("Failed to load history: Anti-spam database not found", Page(port, "SmtpHistoryDialog.aspx"));
				Assert.Contains("Failed to load snapshots: Anti-spam database not found", Page(port, "SmtpSnapshotsDialog.aspx"));
				Assert.Contains("Error loading configuration: Anti-spam database not found", Page(port, "SmtpTestDialog.aspx"));
				Assert.Contains("Failed to load configuration: Anti-spam database not found", Page(port, "SmtpCurrentConfigDialog.aspx"));
				// The import dialog checks the file first.
				string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SmtpImportDialog.aspx";
				string page = Get(ref url);
				page = PostBack(ref url, page, "txtIniPath", "/nonexistent/smtprelay.ini", "btnValidate", "Preview");
				Assert.Contains("File not found", page);
			}
			finally
			{
				File.Delete(ini);
			}
		}
	}
}
