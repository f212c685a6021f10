using System;
using System.IO;
using System.Threading;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>The admin site in a browser (headless chromium): its pages' scripts as a user runs them.</summary>
	public partial class SiteTests
	{
		[Fact]
		public void ClickingANavigationNodeShowsItsPageInTheContentFrame()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx");
				browser.Driver.FindElement(By.LinkText("Anti-Spam")).Click(); // its Value: MailSecurity/AntiSpamCategory.aspx
				browser.Driver.SwitchTo().Frame("fraMainFrame");
				browser.Until(d => d.FindElement(By.TagName("body")).Text.Contains("Anti-Spam Filters"));
				Assert.EndsWith("/Configuration/Pages/MailSecurity/AntiSpamCategory.aspx", (string)browser.Driver.ExecuteScript("return location.href;"), StringComparison.OrdinalIgnoreCase);
			}
		}

		[Fact]
		public void SiteAddressOpensTheConsoleAfterLogin()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/"); // the README's address: the login first
				browser.Driver.FindElement(By.Name("txtUsername")).SendKeys("root");
				browser.Driver.FindElement(By.Name("txtPassword")).SendKeys("secret");
				browser.Driver.FindElement(By.Name("btnSubmit")).Click();
				browser.Until(d => d.Url.EndsWith("/Configuration/Pages/Default.aspx", StringComparison.OrdinalIgnoreCase));
				Assert.Equal("root", browser.Driver.FindElement(By.Id("lblUsername")).Text);
			}
		}

		[Fact]
		public void SenderPolicyApplyRunsThePageChecksWithoutAScriptError()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/SenderPolicyFramework.aspx");
				browser.Driver.ExecuteScript("window.before = 1;");
				browser.Driver.FindElement(By.CssSelector("input[id$='btnApply']")).Click();
				// its checks (trm, EnableDisableChildren, ... of the site's common script) ran: no alert of an error, the page posted
				browser.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return window.before;") == null);
				Assert.Contains("IP Exceptions", browser.Driver.PageSource);
			}
		}

		[Fact]
		public void OutlookPluginPageSavesAFieldTickedBeforeATabSwitchAndLoadsItBack()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/OutlookPlugin.aspx";
				browser.Driver.Navigate().GoToUrl(url);
				browser.Driver.FindElement(By.LinkText("Synchronize")).Click(); // the tab of the check boxes a refused licence leaves enabled
				browser.Until(d => d.FindElement(By.Id("btnSave")).Enabled); // Load answered
				IWebElement box = browser.Driver.FindElement(By.CssSelector("input[id$='chkOverrideOutlookJunk']"));
				bool before = box.Selected;
				box.Click();
				browser.Driver.FindElement(By.LinkText("Buttons")).Click(); // switched in the browser: no postback loads the stored value over it
				Assert.False(box.Displayed);
				browser.Driver.FindElement(By.Id("btnSave")).Click();
				browser.Until(d => d.FindElement(By.Id("lblSaved")).Text == "Saved.");
				browser.Driver.Navigate().GoToUrl(url);
				browser.Until(d => d.FindElement(By.Id("btnSave")).Enabled);
				Assert.Equal(!before, browser.Driver.FindElement(By.CssSelector("input[id$='chkOverrideOutlookJunk']")).Selected);
			}
		}

		[Fact]
		public void RuleEditorsOfferOnlyTheActionsTheCodeSavesEachWithItsText()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				foreach (string editor in new[] { "contentchecking", "attachmentchecking" })
				{
					browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/" + editor + ".aspx?rule=new");
					// the actions tab's radio buttons and the text of each one's label
					string radios = (string)browser.Driver.ExecuteScript("return Array.prototype.map.call(document.querySelectorAll('input[name$=\"$action\"]'), " +
						"function (r) { var l = document.querySelector('label[for=\"' + r.id + '\"]'); return r.value + '=' + (l ? l.textContent : ''); }).join('|');");
					Assert.Equal("RB_Quarantine=Quarantine the e-mail|RB_DelMail=Delete the e-mail|RB_MoveToFolder=Move to this folder:", radios);
				}
			}
		}

		[Fact]
		public void AntiSpoofingActionsInRelayModeHideTheExchangeMailboxFolders()
		{
			int port = Start();
			string ini = Path.Combine(backEnd.Dir, "registrykey.ini"); // the suite key of ./setup.sh, whose Config\use_local_smtp is 1
			File.Copy(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "registrykey.ini"), ini);
			try
			{
				using (Browser browser = new Browser())
				{
					browser.LogIn(port, "root", "secret");
					browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/AntiSpoofing.aspx");
					browser.Driver.FindElement(By.LinkText("Actions")).Click();
					Assert.True(browser.Driver.FindElement(By.CssSelector("input[id$='RB_Inbox']")).Displayed);
					Assert.False(browser.Driver.FindElement(By.CssSelector("input[id$='RB_ExchangeJunk']")).Displayed);
				}
			}
			finally
			{
				File.Delete(ini);
			}
		}

		[Fact]
		public void AttachmentRuleFileBoxDropsAFileThatIsNoXmlList()
		{
			int port = Start();
			string file = Path.Combine(Path.GetTempPath(), "extensions" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(file, "exe");
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/attachmentchecking.aspx?rule=new");
				browser.Driver.FindElement(By.CssSelector("input[id$='RB_BlockList']")).Click(); // enables the file box
				browser.Driver.FindElement(By.CssSelector("input[id$='FuExtensions']")).SendKeys(file);
				browser.UntilAlert().Accept(); // the check's alert, then jQuery empties the box
				Assert.Equal("", browser.Driver.FindElement(By.CssSelector("input[id$='FuExtensions']")).GetAttribute("value"));
			}
			File.Delete(file);
		}

		/// <summary>Opens an edit page, shows a tab, types into a box, imports a file through its file box and button (a
		/// postback), and waits each time until the page's script has had the answer of the page method Load.</summary>
		static void Import(Browser browser, string url, string tab, string typedBox, string typed, string fileBox, string button, string extension, string text)
		{
			string file = Path.Combine(Path.GetTempPath(), "import" + Guid.NewGuid().ToString("N") + extension);
			File.WriteAllText(file, text);
			Func<IWebDriver, bool> loaded = d => (bool)((IJavaScriptExecutor)d).ExecuteScript("return document.readyState == 'complete' && (typeof PageMethods == 'undefined' || " +
				"performance.getEntriesByType('resource').some(function (e) { return /\\/Load$/.test(e.name); }));");
			browser.Driver.Navigate().GoToUrl(url);
			browser.Until(loaded);
			Thread.Sleep(500);
			if (tab != null) browser.Driver.FindElement(By.LinkText(tab)).Click();
			browser.Driver.FindElement(By.CssSelector("[id$='" + typedBox + "']")).SendKeys(typed);
			browser.Driver.FindElement(By.CssSelector("input[id$='" + fileBox + "']")).SendKeys(file);
			browser.Driver.FindElement(By.CssSelector("input[id$='" + button + "']")).Click();
			browser.Until(loaded);
			Thread.Sleep(500);
			File.Delete(file);
		}

		[Fact]
		public void AutoReplyImportShowsTheFileTextAndKeepsWhatWasTyped()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				Import(browser, "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/AutoReply.aspx?Id=new", null, "txtSubject", "Thanks", "fuImport", "btnUpload", ".txt", "Thanks,\nwe reply soon.");
				Assert.Equal("Thanks,\nwe reply soon.", browser.Driver.FindElement(By.CssSelector("textarea[id$='txtText']")).GetAttribute("value"));
				Assert.Equal("Thanks", browser.Driver.FindElement(By.CssSelector("input[id$='txtSubject']")).GetAttribute("value"));
			}
		}

		[Fact]
		public void DisclaimerHtmlImportPostsTheHtmlTabAndShowsTheFileThere()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				Import(browser, "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/Disclaimer.aspx?Id=new", "HTML", "Pv2_content", "<p>Draft</p>", "FuHTML", "Pv2_btnImport", ".html", "<p>Sent by <b>us</b></p>");
				IWebElement html = browser.Driver.FindElement(By.CssSelector("textarea[id$='Pv2_content']"));
				Assert.True(html.Displayed);
				Assert.Equal("<p>Sent by <b>us</b></p>", html.GetAttribute("value"));
			}
		}
	}
}
