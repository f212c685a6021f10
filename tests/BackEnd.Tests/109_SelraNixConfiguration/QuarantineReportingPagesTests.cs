using System;
using System.Collections.Generic;
using System.IO;
using MEC.Configuration.Base;
using OpenQA.Selenium;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The quarantine, spam digest, reporting and RSS pages of the admin site (109 code-behind, markup under
	/// Configuration/Pages/MailSecurity), served by the Cassini plug-in and logged in as a full administrator.
	/// </summary>
	public partial class SiteTests
	{
		const string Tabs = "ctl00$ContentPlaceHolder1$";

		[Fact]
		public void QuarantineSettingsPageKeepsRetentionAndUserReportSettings()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			Assert.Contains("<a href=\"QuarantineSettings.aspx\"><span id=\"ctl00_ContentPlaceHolder1_LbSpamOptions\">Spam Quarantine</span></a>", Page(port, "QuarantineOptionsCategory.aspx"));
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			QuarantineSettingsObj installed = helper.GetQuarantineSettings();
			installed.UserSettingsObj.QuarantineUrl = "http://127.0.0.1:49000/Configuration/"; // as setup writes it
			helper.SaveQuarantineSettings(installed);
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/QuarantineSettings.aspx";
			string page = Get(ref url);
			page = PostBack(ref url, page, Tabs + "QuarantineSettingsGeneral1$TxtDaysToHoldQuarantine", "45",
				Tabs + "QuarantineSettingsUserSettings1$CbSendAtIntervals", "on", Tabs + "QuarantineSettingsUserSettings1$RblWhoReceivedReports", "1",
				Tabs + "BTNApply", "Apply");
			Assert.Contains("Settings saved.", page);

			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/QuarantineSettings.aspx";
			page = Get(ref url);
			Assert.Contains("value=\"45\"", page);
			Assert.Matches("QuarantineSettingsUserSettings1_CbSendAtIntervals\" type=\"checkbox\"[^>]*checked=\"checked\"", page);
			QuarantineSettingsObj saved = helper.GetQuarantineSettings();
			Assert.Equal(45, saved.GeneralSettings.EmailRetention);
			Assert.Equal(1, saved.UserSettingsObj.UserToReceiveReport);
			Assert.Equal("http://127.0.0.1:49000/Configuration/", saved.UserSettingsObj.QuarantineUrl); // the page has no field for it
			Assert.Matches("value=\"1\" checked=\"checked\" /><label [^>]*>Only the users in the list<", page); // as the digest reads 1

			// two addresses saved, one removed (the page's script lists it in HfDeleteEmails): the other stays
			const string User = Tabs + "QuarantineSettingsUserSettings1$";
			page = PostBack(ref url, page, User + "RlbEmails_items", "Add\tann@example.com\nAdd\tbob@example.com\n", Tabs + "BTNApply", "Apply");
			page = PostBack(ref url, Get(ref url), User + "RlbEmails_items", "Add\tann@example.com\n", User + "HfDeleteEmails", "bob@example.com;", Tabs + "BTNApply", "Apply");
			Assert.Contains("Settings saved.", page);
			page = Get(ref url);
			Assert.Matches(">\\s*ann@example.com\\s*</option>", page);
			Assert.DoesNotContain("bob@example.com", page);
		}

		[Fact]
		public void QuarantineSettingsOfAFreshInstallAreAppliedInTheBrowser()
		{
			int port = Start();
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			QuarantineSettingsObj fresh = helper.GetQuarantineSettings();
			fresh.GeneralSettings.EmailRetention = 0; // the int default that a fresh install's settings hold
			helper.SaveQuarantineSettings(fresh);
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/QuarantineSettings.aspx");
				browser.Driver.FindElement(OpenQA.Selenium.By.CssSelector("input[id$='BTNApply']")).Click();
				browser.Until(d => d.PageSource.Contains("Settings saved."));
			}
			Assert.Equal(1, helper.GetQuarantineSettings().GeneralSettings.EmailRetention); // the least the page's box takes
		}

		[Fact]
		public void SpamDigestPageKeepsTheDigestSettingsAndRefusesAnInvalidRecipient()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SpamDigest.aspx";
			string page = Get(ref url);
			page = PostBack(ref url, page, Tabs + "Pv3$DigestList", "rdbOnlyList", Tabs + "Pv3$txtEmailAddress", "not-an-address", Tabs + "Pv3$btnAddEmailAddress", "Add");
			Assert.Contains("The e-mail address is not valid.", page);
			page = PostBack(ref url, page, Tabs + "pv1$chkEnableAdminDigest", "on", Tabs + "pv1$ddlAdminTime", "7",
				Tabs + "pv1$chkTotalAdminCount", "on", Tabs + "Pv3$DigestList", "rdbOnlyList", Tabs + "Pv3$txtEmailAddress", "bob@example.com", Tabs + "Pv3$btnAddEmailAddress", "Add");
			page = PostBack(ref url, page, Tabs + "pv1$chkEnableAdminDigest", "on", Tabs + "pv1$ddlAdminTime", "7",
				Tabs + "pv1$chkTotalAdminCount", "on", Tabs + "Pv3$DigestList", "rdbOnlyList", Tabs + "btnApply", "Apply");
			Assert.Contains("Settings saved.", page);

			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SpamDigest.aspx";
			page = Get(ref url);
			Assert.Contains("<option selected=\"selected\" value=\"7\">07:00</option>", page);
			Assert.Contains(">bob@example.com</option>", page);
			page = PostBack(ref url, page, Tabs + "Pv3$DigestList", "rdbOnlyList", Tabs + "Pv3$btnExport", "Export");
			Assert.Contains("<z:row email='bob@example.com' id='-1'/>", page); // SpamDigestRecipListExport.aspx
			SpamDigestObj saved = backEnd.Get<IRemotingHelper>("RemotingHelper").GetSpamDigestInfo();
			Assert.True(saved.IsSendAdminDigest);
			Assert.Equal(7, saved.HourFrequencyForAdmin);
			Assert.Equal(SpamDigestSendToList.ArchivingSendTo_Only, saved.SendToList);
		}

		[Fact]
		public void SpamDigestApplyWithNoRecipientListChoiceTickedSaves()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SpamDigest.aspx";
			string page = Get(ref url);
			// as a fresh install's form posts it: no button of the recipient list group (DigestList) ticked
			page = PostBack(ref url, page, Tabs + "pv1$chkEnableAdminDigest", "on", Tabs + "pv1$ddlAdminTime", "5", Tabs + "btnApply", "Apply");
			Assert.Contains("Settings saved.", page);
			Assert.Equal(5, backEnd.Get<IRemotingHelper>("RemotingHelper").GetSpamDigestInfo().HourFrequencyForAdmin);
		}

		[Fact]
		public void ReportingPageShowsItsDatabaseAndRssPageKeepsAFoldersFeed()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/reportingnew.aspx";
			string page = Get(ref url);
			Assert.Contains("value=\"Data/REPORTS.FDB\"", page); // the reporting settings of the configuration database
			// The RSS switch is a rule of the rules database; a folder's feed is kept by the quarantine store.
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/rss.aspx";
			page = Get(ref url);
			// Apply writes the switch (it stays as it was: the refused licence keeps it read-only) and says so
			PostBack(ref url, page, Tabs + "CHK_EnableRSS", "on", Tabs + "BtnApply", "Apply");
			Assert.EndsWith("rss.aspx?message=saved", url);
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/rss.aspx";
			page = Get(ref url);
			IQuarFilterManager filters = backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager();
			IQuarFilterDef def;
			filters.createFilterDef(out def);
			def.FilterDisplayName = "Feed " + Guid.NewGuid().ToString("N");
			filters.saveFilterDef(def);
			string id = def.FilterId;
			page = PostBack(ref url, page, Tabs + "hId", id, Tabs + "hEnabled", "True", Tabs + "hInterval", "30", Tabs + "hMaximums", "50",
				Tabs + "BTN_SubmitPostback", "");
			filters.loadFilterDef(id, out def);
			Assert.True(def.RssFeedEnabled);
			Assert.Equal(30, def.RssFeedUpdateInterval);
			Assert.Equal(50, def.RssFeedMaxItems);
		}
	
		[Fact]
		public void NewMailMonitoringRulesSavedInABrowserKeepTheUserTypeChosen()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				foreach (string type in new[] { "2", "1" })
				{
					d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/MailMonitoring.aspx?Id=new");
					IWebElement name = d.FindElement(By.CssSelector("input[id$='txtName']"));
					browser.Until(x => name.GetAttribute("value") != ""); // Load has filled the rule
					Assert.Equal("2", d.FindElement(By.CssSelector("select[id$='ddlUserType']")).GetAttribute("value")); // the type Load gives a new rule
					name.Clear();
					name.SendKeys("Copy type " + type);
					d.FindElement(By.CssSelector("select[id$='ddlUserType'] option[value='" + type + "']")).Click();
					d.FindElement(By.CssSelector("input[id$='txtUserOrGroup']")).SendKeys("legal@corp.test");
					d.FindElement(By.Id("btnSave")).Click();
					browser.Until(x => x.Url.Contains("MailMonitoringList.aspx"));
				}
				List<MailMonitoringObj> rules = backEnd.Get<IRemotingHelper>("RemotingHelper").GetMailMonitoringList().FindAll(m => m.Name.StartsWith("Copy type "));
				Assert.Equal(2, rules.Count);
				foreach (MailMonitoringObj rule in rules)
				{
					d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/MailMonitoring.aspx?Id=" + rule.Id);
					browser.Until(x => x.FindElement(By.CssSelector("input[id$='txtName']")).GetAttribute("value") == rule.Name);
					Assert.Equal(rule.Name.Substring(10), d.FindElement(By.CssSelector("select[id$='ddlUserType']")).GetAttribute("value"));
				}
			}
		}

		[Fact]
		public void ServicePagesKeepWhatTheirPageMethodsSave()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			Assert.Contains("Pv1_txtCheckPeriod", Page(port, "POP2Exchange.aspx"));
			PageMethod(port, "POP2Exchange.aspx", "Save", "{\"isPOPEnabled\":true,\"popServers\":\"pop.example.com|alice|pw|alice%40example.com|0|995|true|false\"," +
				"\"checkPeriod\":15,\"maxSize\":2048,\"ifLarger\":\"0\",\"isDialupEnabled\":false,\"profile\":\"\",\"option\":\"\",\"username\":\"\"," +
				"\"password\":\"\",\"schedules\":\"1|8\",\"isRestartService\":false}");
			string pop = PageMethod(port, "POP2Exchange.aspx", "Load", "{}");
			Assert.Contains("\"CheckPeriod\":15,\"MaxSize\":2048", pop);
			Assert.Contains("\"PopServer\":\"pop.example.com\"", pop);

			Assert.Contains("pv1_txtName", Page(port, "MailMonitoring.aspx?Id=new"));
			PageMethod(port, "MailMonitoring.aspx", "Save", "{\"name\":\"Watch%20alice\",\"direction\":1,\"userType\":1,\"userGroupOrEmail\":\"alice%40example.com\"," +
				"\"rules\":\"\",\"senderExceptions\":\"\",\"recipientExceptions\":\"\"}");
			string list = PageMethod(port, "MailMonitoringList.aspx", "LoadList", "{}");
			Assert.Contains("\"Name\":\"Watch alice\"", list);
			MailMonitoringObj saved = backEnd.Get<IRemotingHelper>("RemotingHelper").GetMailMonitoringList().Find(m => m.Name == "Watch alice");
			Page(port, "MailMonitoring.aspx?Id=" + saved.Id);
			string rule = PageMethod(port, "MailMonitoring.aspx", "Load", "{}");
			Assert.Contains("alice@example.com", rule);
			Assert.Equal(MailMonitoringDirection.Outbound, saved.Direction);

			Assert.Contains("Pv1_chkIsAddToSpamEnabled", Page(port, "OutlookPlugin.aspx"));
			PageMethod(port, "OutlookPlugin.aspx", "Save", "{\"isMoveToJunkEnabled\":true,\"isAddToSpamEnabled\":true,\"isAddSenderToPBLEnabled\":false," +
				"\"isAddDomainToPBLEnabled\":false,\"isMoveToInboxEnabled\":true,\"isAddToLegitEnabled\":true,\"isAddSenderToPWLEnabled\":false," +
				"\"isAddDomainToPWLEnabled\":false,\"isAddEmailToDiscussionEnabled\":false,\"isShowConsoleButton\":false,\"isOverrideOutlookJunk\":true," +
				"\"isOutlookJunkSettingToME\":false,\"isOutlookContactsToMEPWL\":true}");
			string outlook = PageMethod(port, "OutlookPlugin.aspx", "Load", "{}");
			Assert.Contains("\"IsMoveToJunkEnabled\":true", outlook);
			Assert.Contains("\"IsOutlookContactsToMEPWL\":true", outlook);
			Assert.Contains("\"IsAddToGlobalBLEnabled\":false", outlook); // the refused licence keeps the global lists out

			// The list server's general tab lists the local domains of the configuration database, its footer tab the variables; the page method hands a new
			// list (its subscribers would go to an Access file or SQL Server).
			Assert.Contains("pv1_PrefixContainer", Page(port, "ListServerList.aspx"));
			Assert.Contains("<option value=\"[Company]\">", Page(port, "ListServer.aspx?Id=new"));
			Assert.Contains("\"Name\":\"New list server\"", PageMethod(port, "ListServer.aspx", "Load", "{}"));
		}
	}
}
