using System;
using System.IO;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The e-mail security pages and the SMTP relay pages of the admin site (109 code-behind, markup under
	/// Configuration/Pages/MailSecurity), served by the Cassini plug-in and logged in as a full administrator.
	/// Their settings live in the rules and configuration databases that the back end's fixture lays.
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void EmailSecurityPagesOpenOverTheDatabasesAndADomainKeepsItsDkimHeaders()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "EmailSecurityCategory.aspx");
			Assert.Contains("<a href=\"trojanengine.aspx\"><span id=\"ctl00_ContentPlaceHolder1_LbTrojanengine\">Trojan and Executable Scanner</span></a>", page);
			Assert.Contains("<a href=\"OutgoingEmailSecurityList.aspx\">", page);
			// The engines' rules are not among the rules the rules database is laid with: the pages stop on the missing values.
			Assert.Contains("at SelraNix.Configuration.VirusscanList.Page_Load", Page(port, "virusscanlist.aspx"));
			Assert.Contains("at SelraNix.Configuration.VirusScan3.GetCurrentState", Page(port, "virusscan.aspx?engine=avira"));
			Assert.Contains("at SelraNix.Configuration.TrojanEngine.GetCurrentState", Page(port, "trojanengine.aspx"));
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv1_CHK_Enable\"", Page(port, "isoptions.aspx"));
			// The DKIM domains are the local domains of the anti-spam configuration database; a domain's page saves its signed headers.
			using (System.Diagnostics.Process sqlite = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sqlite3", "\"" + backEnd.Dir +
				"Antispam/config.mdb\" \"INSERT INTO domain_list VALUES (7, 'dkim.example', 'Signed', 0, '', '', '', 604800, 0, 0, 0, 0, 0)\"") { UseShellExecute = false }))
				sqlite.WaitForExit();
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			int id = helper.GetDomainDKIMSettings().Find(d => d.Entry == "dkim.example").ID;
			Assert.Contains("<a href='OutgoingEmailSecurity.aspx?Id=" + id + "'>dkim.example</a>", Page(port, "OutgoingEmailSecurityList.aspx"));
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/OutgoingEmailSecurity.aspx?Id=" + id;
			page = Get(ref url);
			const string Pv1 = "ctl00$ContentPlaceHolder1$Pv1$";
			page = PostBack(ref url, page, Pv1 + "chkSignFrom", "on", Pv1 + "chkSignSubject", "on", Pv1 + "ddlKeySource", "windowsCertificateStore",
				"ctl00$ContentPlaceHolder1$BtnApply", "Apply");
			Assert.EndsWith("OutgoingEmailSecurityList.aspx", url);
			MELocalDomain saved = helper.GetDomainDKIMSetting(id);
			Assert.True(saved.DkimHeadersFrom && saved.DkimHeadersSubject && !saved.DkimHeadersTo);
			// a domain id that is no number: the site's error page
			Assert.Contains("at SelraNix.Configuration.OutgoingEmailSecurity.Page_Load", Page(port, "OutgoingEmailSecurity.aspx?Id=x"));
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
