using System;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>The users tabs of the rule editors and the new senders exceptions in a browser: their buttons' scripts.</summary>
	public partial class SiteTests
	{
		[Fact]
		public void RuleEditorsUsersTabsAddAndRemoveUsersThatApplySavesForTheReopenedRule()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				Func<string> users = () => (string)((IJavaScriptExecutor)d).ExecuteScript("return Array.prototype.map.call(document.querySelector(" +
					"'select[id$=\"lsbUsers\"]').options, function (o) { return o.value; }).join(',');");
				foreach (string editor in new[] { "contentchecking", "attachmentchecking", "advancedfiltering" })
				{
					string name = editor + Guid.NewGuid().ToString("N").Substring(0, 6);
					// Apply goes back to the rule list, where the rule's link opens it again
					Action reopen = () => { browser.Until(x => x.Url.Contains(editor + "list.aspx")); d.FindElement(By.PartialLinkText(name)).Click(); d.FindElement(By.LinkText("Users")).Click(); };
					d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/" + editor + ".aspx?rule=new");
					d.FindElement(By.CssSelector("input[id$='RuleName']")).SendKeys(name);
					d.FindElement(By.LinkText("Users")).Click();
					foreach (string user in new[] { "ann@corp.test", "bob@corp.test" })
					{
						d.FindElement(By.CssSelector("input[id$='txtUserOrGroup']")).SendKeys(user);
						d.FindElement(By.CssSelector("input[id$='BTNAddUser'], input[id$='btnAddUser']")).Click();
					}
					d.FindElement(By.CssSelector("input[value='Apply']")).Click();
					reopen();
					Assert.Equal("ann@corp.test,bob@corp.test", users());
					((IJavaScriptExecutor)d).ExecuteScript("document.querySelector('select[id$=\"lsbUsers\"]').selectedIndex = 0;");
					d.FindElement(By.CssSelector("input[id$='BtnRemove'], input[id$='btnRemoveUser']")).Click();
					d.FindElement(By.CssSelector("input[value='Apply']")).Click();
					reopen();
					Assert.Equal("bob@corp.test", users());
				}
			}
		}

		[Fact]
		public void NewSendersExceptionButtonsAddUpdateAndRemoveTheAddressesThatApplySends()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/NewSender.aspx");
				d.FindElement(By.LinkText("Exceptions")).Click();
				IWebElement box = d.FindElement(By.CssSelector("input[id$='TXB_Emails']"));
				foreach (string address in new[] { "one@corp.test", "two@corp.test" })
				{
					box.SendKeys(address);
					d.FindElement(By.CssSelector("input[id$='BTN_EmailsADD']")).Click();
				}
				((IJavaScriptExecutor)d).ExecuteScript("var l = document.querySelector('select[id$=\"LB_Emails\"]'); l.selectedIndex = 1; l.onchange();");
				Assert.Equal("two@corp.test", box.GetAttribute("value")); // editEmail: the chosen address in the box
				box.Clear();
				box.SendKeys("second@corp.test");
				d.FindElement(By.CssSelector("input[id$='BTN_EmailsUPDATE']")).Click();
				((IJavaScriptExecutor)d).ExecuteScript("document.querySelector('select[id$=\"LB_Emails\"]').selectedIndex = 0;");
				d.FindElement(By.CssSelector("input[id$='BTN_EmailsREMOVE']")).Click();
				// what SavePage reads (the refused licence keeps Apply from saving: the README's anti-spam pages)
				Assert.Equal("second@corp.test;||;", d.FindElement(By.CssSelector("input[id$='pv2_hiddenInput1']")).GetAttribute("value"));
			}
		}
	}
}
