using System;
using System.IO;
using MEC.Configuration.Base;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The anti-spam pages of the admin site (109 code-behind, markup under Configuration/Pages/MailSecurity), served
	/// by the Cassini plug-in and logged in as a full administrator. One test a page group.
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void AntiSpamCategoryPagesLinkEveryAntiSpamPage()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "AntiSpamCategory.aspx");
			Assert.Contains("<a href=\"AntiSpamSettings.aspx\"><span id=\"ctl00_ContentPlaceHolder1_lbAntiSpamSettigns\">Anti-Spam Settings</span></a>", page);
			page = Page(port, "AntiSpamFilterCategory.aspx");
			Assert.Contains("<a href=\"BayesianAnalysis.aspx\"><span id=\"ctl00_ContentPlaceHolder1_LbBayesiananalysis\">Bayesian Analysis</span></a>", page);
			Assert.Contains("Anti-Spam Filters</td>", page); // the header the code builds
		}

		[Fact]
		public void AntiSpamSettingsPageShowsTheBackEndsSettingsAndTheRefusedLicenceKeepsThemUnsaved()
		{
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			helper.SetDNSInfo(new DNSServerObj { DNSType = DNSType.Specified, SpecifiedDNS = "127.0.0.1" });
			AntiSpamLoggingObj logging = helper.GetLoggingInfo();
			logging.IsRotationEnabled = true;
			logging.RotationMB = 25;
			helper.SetLoggingInfo(logging);
			int port = Start();
			LogIn(port, "root", "secret");

			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/AntiSpamSettings.aspx";
			string page = Get(ref url);
			Assert.Contains("value=\"rdbSpecifiedDNS\" checked=\"checked\"", page);
			Assert.Contains("value=\"127.0.0.1\" name=\"ctl00$ContentPlaceHolder1$pv3$txtDNSServer\"", page);
			Assert.Matches("value=\"25\"[^>]*pv4\\$txtSize", page);
			Assert.Contains("pv2_rdbDelete\" type", page); // global actions only with Exchange, which the rules database names (MODEXCH 3)
			// The licence stand-in refuses: the tabs are disabled and Apply writes nothing.
			Assert.Contains("disabled=\"disabled\" id=\"ctl00_ContentPlaceHolder1_RadMultiPage1\"", page);
			page = PostBack(ref url, page, "ctl00$ContentPlaceHolder1$pv3$dns", "rdbDefaultDNS", "ctl00$ContentPlaceHolder1$pv4$txtSize", "50",
				"ctl00$ContentPlaceHolder1$btnApply", "Apply");
			Assert.DoesNotContain("Settings saved.", page);
			Assert.Equal(DNSType.Specified, helper.GetDNSInfo().DNSType);
			Assert.Equal(25, helper.GetLoggingInfo().RotationMB);
		}

		[Fact]
		public void FilterPagesShowTheBackEndsSettingsAndAntiSpoofingTheAntiSpamDatabase()
		{
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			BayesianAnalysisObj bayesian = helper.GetBayesianInfo();
			bayesian.IsAutoLearn = true;
			bayesian.HAMCount = 1234;
			helper.SetBayesianInfo(bayesian);
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "BayesianAnalysis.aspx");
			Assert.Contains("<span id=\"ctl00_ContentPlaceHolder1_pv1_lblHAM\">1234</span>", page);
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv1_chkAutoLearn\" type=\"checkbox\" name=\"ctl00$ContentPlaceHolder1$pv1$chkAutoLearn\" checked=\"checked\"", page);
			page = Page(port, "SpamRazer.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv3_RB_Quarantine\"", page);
			// The anti-spoofing settings and address list are in the anti-spam database: shown read-only (the licence is refused).
			page = Page(port, "AntiSpoofing.aspx");
			Assert.Contains("Block e-mails from outside that claim a local domain as sender", page);
			Assert.DoesNotContain("an error occurred", page);
		}

		[Fact]
		public void LanguageAndSenderPolicyPagesShowTheBackEndsListsAndHeaderCheckingNeedsWindowsLanguageGroups()
		{
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			LanguageDetectionObj languages = helper.GetLanguageDetectionInfo();
			languages.IsEnabled = true;
			languages.LocaleIDs.Add(new LanguageDetectionLocale(1049, true));
			helper.SetLanguageDetectionInfo(languages);
			SenderPolicyFrameworkObj spf = helper.GetSenderPolicyInfo();
			spf.SenderPolicyBlockLevel = SenderPolicyBlockLevel.DISABLED;
			spf.IPExceptions.Add(new SenderPolicyExceptionObj(0, "192.0.2.7", "relay"));
			helper.SetSenderPolicyInfo(spf);
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "LanguageDetection.aspx");
			Assert.Contains("checked=\"checked\" value=\"1049\" /><label for=\"ctl00_ContentPlaceHolder1_Pv1_cblLanguages_9\">Russian</label>", page);
			page = Page(port, "SenderPolicyFramework.aspx");
			Assert.Contains("value=\"rdbDisabled\" checked=\"checked\"", page);
			Assert.Contains(">192.0.2.7</td><td style=\"WORD-BREAK:BREAK-ALL;\">relay</td>", page); // the exception in the grid
			// The languages tab lists the system's language groups through a Windows call (its stand-in: the 17 groups).
			Assert.Equal(17, System.Text.RegularExpressions.Regex.Matches(Page(port, "HeaderChecking.aspx"), "pv2\\$cblLanguages\\$\\d+\" value=\"").Count);
		}

		[Fact]
		public void GreylistAndNewSendersPagesShowTheBackEndsSettings()
		{
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			GreylistObj greylist = helper.GetGreylistInfo();
			greylist.IsEnabled = true;
			greylist.EmailExclusions.Add(new GreyListExclusion("partner.example", GreyListExclusionDirection.Sender));
			helper.SetGreylistInfo(greylist);
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "GreyList.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv1_chkGreyList\" type=\"checkbox\" name=\"ctl00$ContentPlaceHolder1$pv1$chkGreyList\" checked=\"checked\"", page);
			Assert.Contains(">partner.example</td>", page);
			// New senders can be turned on only with the auto whitelist, which is off here.
			page = Page(port, "NewSender.aspx");
			Assert.Matches("disabled=\"disabled\"[^>]*pv1_chkNewSenders|pv1_chkNewSenders\" type=\"checkbox\"[^>]*disabled=\"disabled\"", page);
		}

		[Fact]
		public void PhishingAndKeywordCheckingPagesShowTheBackEndsSettingsAndThePhishingExportListsTheKeywords()
		{
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			PhishingObj phishing = helper.GetPhishingInfo();
			phishing.IsEnabled = true;
			phishing.Keywords.Add("verify-account");
			helper.SetPhishingInfo(phishing);
			SpamContentCheckingObj keywords = helper.GetSpamContentCheckingInfo();
			keywords.IsBlockBody = true;
			keywords.BodyItems.Add(new SpamContentCheckingConditionObj(false, "cheap pills"));
			helper.SetSpamContentCheckingInfo(keywords);
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "Phishing.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv1_chkCheckURI\" type=\"checkbox\" name=\"ctl00$ContentPlaceHolder1$pv1$chkCheckURI\" checked=\"checked\"", page);
			Assert.Contains("<option value=\"verify-account\">verify-account</option>", page);
			Assert.Contains("<z:row entry='verify-account'/>", Page(port, "PhishingExport.aspx")); // the keywords tab left them in the session
			page = Page(port, "ASKeywordChecking.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pvGeneral_CHK_CCBody\" type=\"checkbox\" name=\"ctl00$ContentPlaceHolder1$pvGeneral$CHK_CCBody\" checked=\"checked\"", page);
			Assert.Contains(">cheap pills</td>", page);
		}

		[Fact]
		public void BlocklistPageListsAndExportsTheEntriesOfTheControlListsDatabase()
		{
			MailEssentials.ControlLists.GBL.CGBL_DBHandler blocklist = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.Server).GetGlobalBlacklistDB();
			Assert.True(blocklist.Init(backEnd.Dir + "Antispam/Data/")); // the back end's MEProductFolder, where the page reads
			blocklist.AddOrUpdate(new System.Collections.Generic.List<MEC.Configuration.Base.ControlLists.GlobalBlacklist> {
				new MEC.Configuration.Base.ControlLists.GlobalBlacklist { Email = "spam.example", Type = 1, Description = "block one" },
				new MEC.Configuration.Base.ControlLists.GlobalBlacklist { Email = "bad@junk.example", Type = 3, Description = "block two" } });
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "Blocklist.aspx");
			Assert.Contains(">E-mail address or domain</th>", page); // the titles its DataBound handler sets, on a plain opening
			Assert.Contains(">spam.example</td><td>block one</td>", page);
			Assert.Contains(">bad@junk.example</td><td>block two</td>", page);
			Assert.Contains("<z:row description='block two' entry='bad@junk.example' type='3'/>", Page(port, "BlocklistExport.aspx"));
		}

		[Fact]
		public void WhitelistPageShowsTheBackEndsKeywordsAndTheFilterPagesWithoutCodeOnlyHoldTheirTabs()
		{
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			WhitelistObj whitelist = helper.GetWhiteListInfo();
			whitelist.IsSubjectKeywordWhitelistEnabled = true;
			whitelist.SubjectKeywords.Add(new WhitelistKeywordObj { Keyword = "order confirmation" });
			helper.SetWhitelistInfo(whitelist);
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "Whitelist.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv3_chkSubjectKeywordEnabled\" type=\"checkbox\" name=\"ctl00$ContentPlaceHolder1$pv3$chkSubjectKeywordEnabled\" checked=\"checked\"", page);
			Assert.Contains(">order confirmation</td>", page);
			Assert.Contains(">Keyword Whitelist</a>", page);
			Assert.Equal("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'><rs:data></rs:data></xml>", Page(port, "WhitelistExport.aspx"));
			Assert.Contains("ctl00_ContentPlaceHolder1_RadMultiPage1", Page(port, "IPBlocklist.aspx"));
			// The DNS blocklist pages have no code: their tabs open with nothing loaded.
			page = Page(port, "ipdnsblocklist.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv1_chkIPDNSBlocklist\" type=\"checkbox\"", page);
			Assert.DoesNotContain("checked=\"checked\"", page);
		}

		[Fact]
		public void WhitelistBoxEnablesAndDisablesTheWhitelistTabsControls()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/Whitelist.aspx");
				IWebElement box = d.FindElement(By.CssSelector("input[id$='chkWhitelistEnabled']"));
				for (int i = 0; i < 2; i++)
				{
					box.Click();
					foreach (string control in new[] { "txtDomain", "btnAddDomain", "txtSearch", "btnRemove", "btnImport" })
						Assert.Equal(box.Selected, d.FindElement(By.CssSelector("[id$='pv1_" + control + "']")).Enabled);
				}
			}
		}
	}
}
