using System;
using System.IO;
using MEC.Configuration.Base;
using OpenQA.Selenium;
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
			// The engines as the rules database is laid: listed in their order, read-only under the refused licence.
			page = Page(port, "virusscanlist.aspx");
			Assert.Contains("<a href='virusscan.aspx?engine=avira'>Avira AntiVirus</a>", page);
			Assert.Contains("disabled=\"disabled\" id=\"ctl00_ContentPlaceHolder1_RadMultiPage1\"", page);
			page = Page(port, "isoptions.aspx");
			Assert.Contains("Avira AntiVirus", page);
			// the EWS tab's scan hour (SCHEDULETIME 2 of the rules database) in its time list
			Assert.Contains("<option selected=\"selected\" value=\"2\">02:00</option>", page);
			// An engine's page hands its rules proxy to the back end (GetEngineInfo): Mono's remoting cannot unmarshal it there.
			Assert.Contains("Cannot cast from client type &#39;System.Runtime.Serialization.IObjectReference", Page(port, "virusscan.aspx?engine=avira"));
			string home = "http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx";
			Assert.Contains("MailSecurity/virusscan.aspx?engine=avira", Get(ref home)); // the navigation's engine node opens that page (VSNodes)
			// The trojan scanner shows its rule's level; Apply saves nothing under the refused licence.
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/trojanengine.aspx";
			page = Get(ref url);
			Assert.Contains("value=\"RB_Medium\" checked=\"checked\"", page);
			Assert.Contains("Only notify that updates are available</option>", page);
			PostBack(ref url, page, "ctl00$ContentPlaceHolder1$pv1$level", "RB_High", "ctl00$ContentPlaceHolder1$BTNApply", "Apply");
			Assert.Contains("value=\"RB_Medium\" checked=\"checked\"", Page(port, "trojanengine.aspx"));
			// The DKIM domains are the local domains of the anti-spam configuration database; a domain's page saves its signed headers.
			using (System.Diagnostics.Process sqlite = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sqlite3", "\"" + backEnd.Dir +
				"Antispam/config.mdb\" \"INSERT INTO domain_list VALUES (7, 'dkim.example', 'Signed', 0, '', '', '', 604800, 0, 0, 0, 0, 0)\"") { UseShellExecute = false }))
				sqlite.WaitForExit();
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			// the engine's information from its plug-in row (Rule://virusscan/avira) and its updater
			Assert.Contains("<DISPLAYINFO name=\"Avira AntiVirus\"><ENTRY", helper.GetEngineInfo("avira", null));
			int id = helper.GetDomainDKIMSettings().Find(d => d.Entry == "dkim.example").ID;
			Assert.Contains("<a href='OutgoingEmailSecurity.aspx?Id=" + id + "'>dkim.example</a>", Page(port, "OutgoingEmailSecurityList.aspx"));
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/OutgoingEmailSecurity.aspx?Id=" + id;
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
		public void SmtpRelayPageSavesIntoTheAntiSpamDatabaseAndItsDialogsListTheChanges()
		{
			string ini = Path.Combine(backEnd.Dir, "registrykey.ini"); // names the suite key that holds the relay mode
			File.Copy(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "registrykey.ini"), ini, true);
			try
			{
				int port = Start();
				LogIn(port, "root", "secret");

				// The page's checks (Save runs them too) refuse a relay target whose port is no number and a network that is no address.
				Assert.Contains("\"IsValid\":false", PageMethod(port, "SmtpServerConfiguration.aspx", "ValidateRemotes", "{\"remotes\":\"smtp://mail.example.test:25x\"}"));
				Assert.Contains("\"IsValid\":false", PageMethod(port, "SmtpServerConfiguration.aspx", "ValidateCidrNotation", "{\"cidr\":\"fd00:1/64\"}"));
				string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SmtpServerConfiguration.aspx";
				string page = Get(ref url);
				Assert.Contains("value=\"localhost.localdomain\" name=\"RadPanelBarBasic$i0$i0$BasicSettingsControl$txtHostname\"", page);
				Directory.CreateDirectory(Path.Combine(suite, "smtprelay")); // the product folder's relay folder (MEInstallPath)
				page = PostBack(ref url, page, "RadPanelBarBasic$i0$i0$BasicSettingsControl$txtHostname", "relay.example.test", "btnSave", "Save");
				Assert.Contains("relay.example.test", File.ReadAllText(Path.Combine(suite, "smtprelay", "smtprelay.ini"))); // Save rewrites the relay's ini
				Assert.Contains("value=\"relay.example.test\" name=\"RadPanelBarBasic$i0$i0$BasicSettingsControl$txtHostname\"", Page(port, "SmtpServerConfiguration.aspx"));
				Assert.Contains("relay.example.test", Page(port, "SmtpHistoryDialog.aspx"));
				// a second save: the history lists the change from the first value, the current configuration the second; snapshots are
				// made only on request (history dialog), so there is none
				page = Get(ref url);
				PostBack(ref url, page, "RadPanelBarBasic$i0$i0$BasicSettingsControl$txtHostname", "mx.example.test", "btnSave", "Save");
				Assert.Contains("<td>hostname</td><td>relay.example.test</td><td>mx.example.test</td><td>UPDATE</td>", Page(port, "SmtpHistoryDialog.aspx"));
				Assert.Contains("<td>hostname</td><td>mx.example.test</td><td>String</td>", Page(port, "SmtpCurrentConfigDialog.aspx"));
				Assert.Contains("No snapshots available yet.", Page(port, "SmtpSnapshotsDialog.aspx"));
				// A snapshot taken (history dialog) is listed by its columns and previewed against the current settings.
				backEnd.Get<IRemotingHelper>("RemotingHelper").CreateSmtpConfigSnapshot("root");
				url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SmtpSnapshotsDialog.aspx";
				page = Get(ref url);
				Assert.Matches("<td>[0-9-]+ [0-9:]+</td><td>Snapshot - [0-9-]+ [0-9:]+</td><td>root</td><td>[0-9]+</td>", page);
				page = PostBack(ref url, page, "__EVENTTARGET", "grdSnapshots$ctl00$ctl04$lnkPreview", "__EVENTARGUMENT", "");
				Assert.Contains("<td>hostname</td><td>mx.example.test</td><td>mx.example.test</td><td>NoChange</td>", page);
				// The import dialog previews the relay's file with the help of its strategy, and checks a file first.
				url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SmtpImportDialog.aspx";
				page = Get(ref url);
				Assert.Contains("<strong>Merge (INI Priority):</strong>", page);
				page = PostBack(ref url, page, "txtIniPath", "/nonexistent/smtprelay.ini", "btnValidate", "Preview");
				Assert.Contains("File not found", page);
			}
			finally
			{
				File.Delete(ini);
			}
		}

		[Fact]
		public void SmtpRelayPageSavesTwoAllowedNetworksTypedInABrowser()
		{
			string ini = Path.Combine(backEnd.Dir, "registrykey.ini"); // names the suite key that holds the relay mode
			File.Copy(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "registrykey.ini"), ini, true);
			try
			{
				int port = Start();
				Directory.CreateDirectory(Path.Combine(suite, "smtprelay"));
				using (Browser browser = new Browser())
				{
					browser.LogIn(port, "root", "secret");
					browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SmtpServerConfiguration.aspx");
					IWebElement networks = browser.Driver.FindElement(By.Name("RadPanelBarSecurity$i0$i0$SecuritySettingsControl$txtAllowedNetworks"));
					networks.Clear();
					networks.SendKeys("127.0.0.0/8\n::1/128"); // one network a line, as the check reads them
					browser.Driver.FindElement(By.Name("btnSave")).Click();
					IAlert alert = browser.UntilAlert();
					Assert.StartsWith("Configuration Saved", alert.Text);
					alert.Accept();
				}
				Assert.Equal("127.0.0.0/8\r\n::1/128", backEnd.Get<IRemotingHelper>("RemotingHelper").GetSmtpRelayConfig()["allowed_nets"]);
			}
			finally
			{
				File.Delete(ini);
			}
		}
	}
}
