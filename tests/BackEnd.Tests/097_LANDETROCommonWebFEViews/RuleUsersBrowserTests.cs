using System;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>The users tabs, lists and actions of the rule editors and the new senders exceptions in a browser: their buttons' scripts.</summary>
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
				foreach (string editor in new[] { "contentchecking", "attachmentchecking", "advancedfiltering" })
				{
					string name = editor + Guid.NewGuid().ToString("N").Substring(0, 6);
					d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/" + editor + ".aspx?rule=new");
					d.FindElement(By.CssSelector("input[id$='RuleName']")).SendKeys(name);
					d.FindElement(By.LinkText("Users")).Click();
					foreach (string user in new[] { "ann@corp.test", "bob@corp.test" })
					{
						d.FindElement(By.CssSelector("input[id$='txtUserOrGroup']")).SendKeys(user);
						d.FindElement(By.CssSelector("input[id$='BTNAddUser'], input[id$='btnAddUser']")).Click();
					}
					d.FindElement(By.CssSelector("input[value='Apply']")).Click();
					Reopen(browser, editor, name, "Users");
					Assert.Equal("ann@corp.test,bob@corp.test", Options(d, "lsbUsers"));
					((IJavaScriptExecutor)d).ExecuteScript("document.querySelector('select[id$=\"lsbUsers\"]').selectedIndex = 0;");
					d.FindElement(By.CssSelector("input[id$='BtnRemove'], input[id$='btnRemoveUser']")).Click();
					d.FindElement(By.CssSelector("input[value='Apply']")).Click();
					Reopen(browser, editor, name, "Users");
					Assert.Equal("bob@corp.test", Options(d, "lsbUsers"));
				}
			}
		}

		// the values of a list of the page, joined by ','
		static string Options(IWebDriver d, string list)
		{
			return (string)((IJavaScriptExecutor)d).ExecuteScript("return Array.prototype.map.call(document.querySelector('select[id$=\"" + list +
				"\"]').options, function (o) { return o.value; }).join(',');");
		}

		// a new rule of the editor named, then the list's link to it again (Apply goes back to the list) and the tab named
		static void Reopen(Browser browser, string editor, string name, string tab)
		{
			browser.Until(x => x.Url.Contains(editor + "list.aspx"));
			browser.Driver.FindElement(By.PartialLinkText(name)).Click();
			if (tab != null)
				browser.Driver.FindElement(By.LinkText(tab)).Click();
		}

		[Fact]
		public void KeywordRuleBodyTabAddsAndRemovesConditionsAndExtensionsThatApplySaves()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				string name = "body" + Guid.NewGuid().ToString("N").Substring(0, 6);
				d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/contentchecking.aspx?rule=new");
				d.FindElement(By.CssSelector("input[id$='TXB_RuleName']")).SendKeys(name);
				d.FindElement(By.LinkText("Body")).Click();
				// each list: two added, the first removed, one more added
				foreach (string[] item in new[] { new[] { "TXB_Condition", "LB_Conditions", "free money", "win AND prize", "cash" }, new[] { "TXB_AddExtension", "LB_Ext", "exe", "bat", "doc" } })
					for (int i = 2; i < 5; i++)
					{
						d.FindElement(By.CssSelector("input[id$='" + item[0] + "']")).SendKeys(item[i]);
						d.FindElement(By.CssSelector("input[onclick^=\"additem(this, '" + item[0] + "'\"]")).Click();
						if (i == 3)
						{
							((IJavaScriptExecutor)d).ExecuteScript("document.querySelector('select[id$=\"" + item[1] + "\"]').selectedIndex = 0;");
							d.FindElement(By.CssSelector("input[onclick^=\"removeitem(this, '" + item[1] + "'\"]")).Click();
						}
					}
				d.FindElement(By.CssSelector("input[value='Apply']")).Click();
				Reopen(browser, "contentchecking", name, "Body");
				Assert.Equal("win AND prize,cash|bat,doc", Options(d, "LB_Conditions") + "|" + Options(d, "LB_Ext"));
				// the saved rule: its first items removed
				((IJavaScriptExecutor)d).ExecuteScript("document.querySelector('select[id$=\"LB_Conditions\"]').selectedIndex = 0; document.querySelector('select[id$=\"LB_Ext\"]').selectedIndex = 0;");
				foreach (IWebElement remove in d.FindElements(By.CssSelector("input[onclick^='removeitem']")))
					remove.Click();
				d.FindElement(By.CssSelector("input[value='Apply']")).Click();
				Reopen(browser, "contentchecking", name, "Body");
				Assert.Equal("cash|doc", Options(d, "LB_Conditions") + "|" + Options(d, "LB_Ext"));
			}
		}

		[Fact]
		public void AttachmentRuleAddsAndRemovesNamesThatApplySavesAndRefusesASizeNotANumber()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				string name = "att" + Guid.NewGuid().ToString("N").Substring(0, 6);
				d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/attachmentchecking.aspx?rule=new");
				d.FindElement(By.CssSelector("input[id$='TXB_RuleName']")).SendKeys(name);
				foreach (string file in new[] { "payroll.xls", "exe" })
				{
					d.FindElement(By.CssSelector("input[id$='TXB_AddExtension']")).SendKeys(file);
					d.FindElement(By.Id("BTNAdd")).Click();
				}
				d.FindElement(By.CssSelector("input[value='Apply']")).Click();
				Reopen(browser, "attachmentchecking", name, null);
				Assert.Equal("exe,payroll.xls", Options(d, "LB_Ext")); // read back in order
				((IJavaScriptExecutor)d).ExecuteScript("document.querySelector('select[id$=\"LB_Ext\"]').selectedIndex = 0;");
				d.FindElement(By.Id("BTNRemove")).Click();
				// a size that is no number: the page's own check refuses it, the editor stays
				d.FindElement(By.CssSelector("input[id$='CHK_FileSize']")).Click();
				d.FindElement(By.CssSelector("input[id$='TXB_FileSize']")).Clear();
				d.FindElement(By.CssSelector("input[id$='TXB_FileSize']")).SendKeys("abc");
				d.FindElement(By.CssSelector("input[value='Apply']")).Click();
				IAlert alert = browser.UntilAlert();
				Assert.Equal("Enter a whole number for the attachment size.", alert.Text);
				alert.Accept();
				d.FindElement(By.CssSelector("input[id$='CHK_FileSize']")).Click();
				d.FindElement(By.CssSelector("input[value='Apply']")).Click();
				Reopen(browser, "attachmentchecking", name, null);
				Assert.Equal("payroll.xls", Options(d, "LB_Ext"));
			}
		}

		[Fact]
		public void AdvancedRuleSavesTheActionClicked()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				IWebDriver d = browser.Driver;
				// one action clicked after the other: the last one clicked is saved
				foreach (string[] actions in new[] { new[] { "rbQuarantine", "rbDelMail" }, new[] { "rbDelMail", "rbQuarantine" } })
				{
					string name = "adv" + Guid.NewGuid().ToString("N").Substring(0, 6);
					d.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/advancedfiltering.aspx?rule=new");
					d.FindElement(By.CssSelector("input[id$='txtRuleName']")).SendKeys(name);
					d.FindElement(By.LinkText("Actions")).Click();
					foreach (string action in actions)
						d.FindElement(By.CssSelector("input[id$='" + action + "']")).Click();
					d.FindElement(By.CssSelector("input[value='Apply']")).Click();
					Reopen(browser, "advancedfiltering", name, "Actions");
					Assert.Equal(actions[1], d.FindElement(By.CssSelector("input[id$='rbQuarantine']:checked, input[id$='rbDelMail']:checked")).GetAttribute("value"));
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
