using System;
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
		public void OutlookPluginPageSavesAFieldThroughItsPageMethodAndLoadsItBack()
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
				browser.Driver.FindElement(By.Id("btnSave")).Click();
				browser.Until(d => d.FindElement(By.Id("lblSaved")).Text == "Saved.");
				browser.Driver.Navigate().GoToUrl(url);
				browser.Until(d => d.FindElement(By.Id("btnSave")).Enabled);
				Assert.Equal(!before, browser.Driver.FindElement(By.CssSelector("input[id$='chkOverrideOutlookJunk']")).Selected);
			}
		}
	}
}
