using System;
using System.IO;
using System.Text.RegularExpressions;
using MEC.Configuration.Base;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The content filtering and e-mail management pages (109 code-behind, markup under Configuration/Pages/MailSecurity),
	/// served by the Cassini plug-in and logged in as a full administrator, as the other site tests run.
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void AutoReplyPagesSaveAReplyAndTheListSwitch()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "AutoReplyList.aspx");
			Assert.Contains("Auto Replies", page);
			Assert.Contains("\"IsEnabled\":true", PageMethod(port, "AutoReplyList.aspx", "SaveAutoReplies", "{\"isEnabled\":true}"));

			page = Page(port, "AutoReply.aspx?Id=new");
			Assert.Contains("<option value=\"[Tracking_No]\">Tracking number</option>", page);
			PageMethod(port, "AutoReply.aspx", "Save", "{\"sentTo\":\"sales%40example.com\",\"isSubjectContains\":true,\"subjectContains\":\"order\"," +
				"\"from\":\"noreply%40example.com\",\"subject\":\"Thanks\",\"text\":\"We+got+it\",\"attachments\":\"a.pdf,,b.txt\"," +
				"\"isIncludeTrackingNumber\":true,\"isIncludeEmailSent\":false}");
			Assert.Equal("{\"d\":{\"IsEnabled\":true,\"AutoReplies\":[{\"Id\":1,\"SentTo\":\"sales@example.com\",\"IsSubjectContains\":true,\"SubjectContainsText\":\"order\"," +
				"\"From\":\"noreply@example.com\",\"Subject\":\"Thanks\",\"Text\":\"We got it\",\"Attachments\":[\"a.pdf\",\"b.txt\"]," +
				"\"IsIncludeEmailSent\":false,\"IsGenerateTrackingNumber\":true}]}}", PageMethod(port, "AutoReplyList.aspx", "LoadList", "{}"));

			// Opened again, the reply is read back and saved in place; its text goes out as a .txt file.
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/AutoReply.aspx?Id=1";
			page = Get(ref url);
			Assert.Contains("\"Subject\":\"Thanks\"", PageMethod(port, "AutoReply.aspx", "Load", "{}"));
			PageMethod(port, "AutoReply.aspx", "Save", "{\"sentTo\":\"sales%40example.com\",\"isSubjectContains\":false,\"subjectContains\":\"\"," +
				"\"from\":\"noreply%40example.com\",\"subject\":\"Thank+you\",\"text\":\"line1%0Aline2\",\"attachments\":\"\"," +
				"\"isIncludeTrackingNumber\":false,\"isIncludeEmailSent\":true}");
			string reply = PageMethod(port, "AutoReply.aspx", "Load", "{}");
			Assert.Contains("\"Id\":1,", reply);
			Assert.Contains("\"IsSubjectContains\":false,", reply);
			Assert.Contains("\"Subject\":\"Thank you\",\"Text\":\"line1\\r\\nline2\",\"Attachments\":[],\"IsIncludeEmailSent\":true", reply);
			Assert.Equal("Hello [Name_From]", PostBack(ref url, page, "ctl00$ContentPlaceHolder1$pv1$txtText", "Hello [Name_From]",
				"ctl00$ContentPlaceHolder1$pv1$btnExport", "Export"));

			Assert.Equal("{\"d\":{\"IsEnabled\":true,\"AutoReplies\":[]}}", PageMethod(port, "AutoReplyList.aspx", "DeleteAutoReply", "{\"id\":1}"));
		}
		[Fact]
		public void DisclaimerIsAddedAndEditedInTheConfigurationDatabase()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			Assert.Contains("style=\"font-weight:bold;\">Disclaimers</a>", Page(port, "DisclaimerList.aspx"));
			Assert.Equal("{\"d\":[]}", PageMethod(port, "DisclaimerList.aspx", "LoadList", "{}"));
			Assert.Contains("Name of the disclaimer", Page(port, "Disclaimer.aspx?Id=new"));
			Assert.Contains("\"Name\":\"New disclaimer\"", PageMethod(port, "Disclaimer.aspx", "Load", "{}"));
			PageMethod(port, "Disclaimer.aspx", "Save", "{\"name\":\"Legal\",\"type\":0," +
				"\"userGroupOrDomain\":\"example.com\",\"position\":2,\"html\":\"x\",\"HTMLEncoding\":2,\"plainText\":\"y\",\"plainTextEncoding\":1,\"exclusions\":\"\"}");
			string list = PageMethod(port, "DisclaimerList.aspx", "LoadList", "{}");
			Assert.Contains("\"Name\":\"Legal\"", list);
			// the encodings chosen (the page's radio indexes: HTML as the e-mail, text as the e-mail) are read back
			Page(port, "Disclaimer.aspx?Id=" + Regex.Match(list, "\"Id\":(\\d+)").Groups[1].Value);
			string legal = PageMethod(port, "Disclaimer.aspx", "Load", "{}");
			Assert.Contains("\"HTMLEncoding\":2,", legal);
			Assert.Contains("\"TextEncoding\":1,", legal);
		}
		[Fact]
		public void DisclaimerKeepsTheUserAddressTypedBeforeAnImport()
		{
			int port = Start();
			string file = Path.Combine(Path.GetTempPath(), "signature" + Guid.NewGuid().ToString("N") + ".html");
			File.WriteAllText(file, "<p>Imported signature</p>");
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/Disclaimer.aspx?Id=new");
				browser.Until(x => x.FindElement(By.CssSelector("input[id$='hdnLoaded']")).GetAttribute("value") == "1");
				d.FindElement(By.CssSelector("input[id$='txtName']")).SendKeys(" for ann");
				d.FindElement(By.CssSelector("input[id$='rdbUser']")).Click();
				d.FindElement(By.CssSelector("input[id$='txtUserAddress']")).SendKeys("ann@corp.test");
				d.FindElement(By.LinkText("HTML")).Click();
				d.FindElement(By.CssSelector("input[id$='FuHTML']")).SendKeys(file);
				d.FindElement(By.CssSelector("input[id$='Pv2_btnImport']")).Click();
				browser.Until(x => x.FindElement(By.CssSelector("textarea[id$='Pv2_content']")).GetAttribute("value").Contains("Imported signature"));
				d.FindElement(By.Id("btnSave")).Click();
				browser.Until(x => x.Url.Contains("DisclaimerList.aspx"));
			}
			File.Delete(file);
			DisclaimerObj saved = backEnd.Get<IRemotingHelper>("RemotingHelper").GetDisclaimerList().Find(x => x.Name.EndsWith(" for ann"));
			Assert.Equal(DisclaimerType.UserGroup, saved.Type);
			Assert.Equal("ann@corp.test", saved.UserOrGroupOrDomain);
			backEnd.Get<IRemotingHelper>("RemotingHelper").DeleteDisclaimerInfo(saved.Id); // the other disclaimer test starts from none
		}
		[Fact]
		public void ContentFilteringPagesCheckAndSaveRulesOfTheRulesDatabase()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "ContenFiltering.aspx");
			Assert.Contains("<a href=\"advancedfilteringlist.aspx\"><span id=\"ctl00_ContentPlaceHolder1_lbAdvanceContentFiltering\">Advanced Content Filtering</span></a>", page);
			// The rules come from the rules database: the list, shown disabled (the licence is refused).
			page = Page(port, "contentcheckinglist.aspx");
			Assert.DoesNotContain("an error occurred", page);
			Assert.Contains("disabled=\"disabled\" id=\"ctl00_ContentPlaceHolder1_RadMultiPage1\"", page);
			// The six decompression checks; a check's page saves its switch, action and limit (a size above 2047 MB is kept as 2047).
			Assert.Contains("deqoptions.aspx?deqrule=4'>Size of the uncompressed files</a></td><td class=\"aspNetDisabled\">Disabled<", Page(port, "decompression.aspx"));
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/deqoptions.aspx?deqrule=4";
			page = Get(ref url);
			Assert.Contains("value=\"100\" name=\"ctl00$ContentPlaceHolder1$Pv2$TXB_Value\"", page);
			const string deq = "ctl00$ContentPlaceHolder1$Pv2$";
			page = PostBack(ref url, page, deq + "CHK_Enable", "on", deq + "TXB_Value", "5000", deq + "action", "RB_Delete", "ctl00$ContentPlaceHolder1$BTNApply", "Apply");
			Assert.EndsWith("/decompression.aspx", url);
			Assert.Matches("Size of the uncompressed files</a></td><td[^>]*>Enabled<", page);
			page = Page(port, "deqoptions.aspx?deqrule=4");
			Assert.Contains("value=\"2047\" name=\"ctl00$ContentPlaceHolder1$Pv2$TXB_Value\"", page);
			Assert.Contains("value=\"RB_Delete\" checked=\"checked\"", page);

			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/advancedfiltering.aspx?rule=new";
			string form = Get(ref url);
			const string tab = "ctl00$ContentPlaceHolder1$pv1$";
			page = PostBack(ref url, form, tab + "txtRuleName", "Invoices", tab + "ddlEmailPart", "Subject", tab + "ddlTextPart", "Matches Regex",
				tab + "txtFreeText", "([0-9", "ctl00$ContentPlaceHolder1$btnApply", "Apply");
			Assert.Contains("<b>The regular expression is not valid:</b> ", page);
			page = PostBack(ref url, form, tab + "txtRuleName", " ", "ctl00$ContentPlaceHolder1$btnApply", "Apply");
			Assert.Contains("<b>Rule name contains invalid characters.</b>", page);
			// A valid rule is written to a new rule of the rules database, and the editor leads to the list.
			page = PostBack(ref url, form, tab + "txtRuleName", "Invoices", tab + "ddlEmailPart", "Subject", tab + "ddlTextPart", "Matches Regex",
				tab + "txtFreeText", "^[0-9]+$", "ctl00$ContentPlaceHolder1$btnApply", "Apply");
			Assert.EndsWith("/advancedfilteringlist.aspx", url);
			Assert.Matches("Invoices</a></td><td[^>]*>Disabled<", page); // a new rule is off until enabled
			// New keyword and attachment rules (their editors leave the rule's switch unset) are listed, off.
			foreach (string editor in new[] { "contentchecking", "attachmentchecking" })
			{
				url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/" + editor + ".aspx?rule=new";
				// (the keyword rule's body tab posts its list choice, ticked as the page shows it)
				page = PostBack(ref url, Get(ref url), tab + "TXB_RuleName", "Payroll", "ctl00$ContentPlaceHolder1$Pv5$list", "RB_ThisList", "ctl00$ContentPlaceHolder1$BTNApply", "Apply");
				Assert.EndsWith("/" + editor + "list.aspx", url);
				Assert.Matches("Payroll</a></td><td[^>]*>Disabled<", Page(port, editor + "list.aspx"));
			}
			// the keyword rule, saved with its attachment check off, keeps it off (mode 0)
			MEC.ConfigurationServices.IEnumRules rules = backEnd.Get<MEC.ConfigurationServices.IRuleDb>("ConfigurationServices").EnumRules("", "contentchecking");
			while (rules.MoveNext())
				if (rules.CurrentRule.GetValue("DISPLAYNAME").ToString() == "Payroll")
					Assert.Equal(0, Convert.ToInt32(rules.CurrentRule.GetValue("ATTCHECKINGMODE")));
		}
	}
}
