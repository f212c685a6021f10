using System;
using System.IO;
using System.Linq;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>general.aspx (109 General3 with its tabs) over the rules database, logged in as a full administrator.</summary>
	public partial class SiteTests
	{
		[Fact]
		public void GeneralPageAddsALocalDomainAndSavesTheProxy()
		{
			string ini = Path.Combine(backEnd.Dir, "registrykey.ini"); // names the suite key that holds the relay mode (no SMTP binding tab)
			File.Copy(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "registrykey.ini"), ini, true);
			try
			{
				// the anti-spam refresh counter, read as the reporting activity reads it (Mono's Registry.GetValue keeps the key it read)
				System.Func<int> refresh = () => { using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\MailEssentials\antispam\Engines\ENGCFG")) return (int)key.GetValue("Refresh"); };
				int before = refresh();
				int port = Start();
				LogIn(port, "root", "secret");
				string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/general.aspx";
				string page = Get(ref url);
				Assert.Contains("value=\"8080\" size=\"6\" name=\"ctl00$ContentPlaceHolder1$pv2$TXB_ProxyPort\"", page); // as the rules database is laid
				Assert.DoesNotContain("<td>mail.example.test</td>", page);
				Assert.Contains(">http://127.0.0.1/updates/</option>", page); // the global update rule's site, named by the centralized constants

				// The tabs that the first request removed stay removed on the postbacks (their view state is the page's).
				const string Ld = "ctl00$ContentPlaceHolder1$pv3$", Up = "ctl00$ContentPlaceHolder1$pv2$";
				page = PostBack(ref url, page, Ld + "txtDomain", "localhost", Ld + "btnAddDomain", "Add");
				Assert.Contains("class=\"error\">Enter a valid domain.</span>", page);
				page = PostBack(ref url, page, Ld + "txtDomain", "mail.example.test", Ld + "txtDescription", "Head office", Ld + "btnAddDomain", "Add");
				Assert.Contains("<td>mail.example.test</td>", page);
				// the Microsoft 365 tab is saved too and needs the gateway's public address; the general tab holds the administrator's
				// address and the scanning groups
				const string Gen = "ctl00$ContentPlaceHolder1$pv1$";
				page = PostBack(ref url, page, Up + "TXB_ProxyServer", "proxy.example.test", Up + "TXB_ProxyPort", "3128",
					"ctl00$ContentPlaceHolder1$pv6$TxbGatewayIps", "8.8.8.8", Gen + "TXB_AdminEmail", "postmaster@example.test",
					Gen + "CHK_AntiMalware", "on", Gen + "CHK_ContentFiltering", "on", Gen + "CHK_AntiSpam", "on", "ctl00$ContentPlaceHolder1$BTNApply", "Apply");
				Assert.Contains(">Settings saved.</span>", page);
				// the running plug-ins that keep the local domains reload them when the counter rises (Mono writes a changed key 3 s later)
				for (int i = 0; i < 50 && refresh() == before; i++)
					System.Threading.Thread.Sleep(200);
				Assert.NotEqual(before, refresh());
				Assert.Equal("postmaster@example.test", backEnd.Get<IRemotingHelper>("RemotingHelper").GetSharedSettingsInfo().AdministratorEmail);
				// the back end keeps the anti-spam list, the page the general rule's list: each domain once in each
				IRuleValueList domains = backEnd.Get<IRuleDb>("ConfigurationServices").Read("Rule://general/<General>").GetValueEx("LOCALDOMAIN");
				Assert.Equal(1, Enumerable.Range(0, domains.Count).Count(i => (string)domains.GetValue("LOCALDOMAIN", i) == "mail.example.test"));

				page = Page(port, "general.aspx");
				Assert.Contains("<td>mail.example.test</td>", page);
				Assert.Contains("<td>Head office</td>", page);
				Assert.Contains("value=\"proxy.example.test\" name=\"ctl00$ContentPlaceHolder1$pv2$TXB_ProxyServer\"", page);
				Assert.Contains("value=\"3128\" size=\"6\" name=\"ctl00$ContentPlaceHolder1$pv2$TXB_ProxyPort\"", page);
				Assert.Contains("value=\"postmaster@example.test\" size=\"40\" name=\"ctl00$ContentPlaceHolder1$pv1$TXB_AdminEmail\"", page);
			}
			finally
			{
				File.Delete(ini);
			}
		}

		[Fact]
		public void GeneralPageApplyChecksTheProxyInTheBrowserAndSaves()
		{
			string ini = Path.Combine(backEnd.Dir, "registrykey.ini");
			File.Copy(Path.Combine(BackEnd.Tests.RemotingHost.RemotingHostFixture.Root, "bin", "registrykey.ini"), ini, true);
			try
			{
				int port = Start();
				using (Browser browser = new Browser())
				{
					browser.LogIn(port, "root", "secret");
					string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/general.aspx";
					browser.Driver.Navigate().GoToUrl(url);
					// the fields of the other tabs as a user fills them (the updates tab's proxy, the gateway address of Microsoft 365)
					Func<string, string> set = (fields) => (string)browser.Driver.ExecuteScript("var f = " + fields + "; for (var id in f) { var e = document.querySelector('[id$=\"' + id + '\"]');" +
						" e.disabled = false; if (e.type == 'checkbox') e.checked = f[id]; else e.value = f[id]; } return '';");
					set("{CHK_EnableProxy: true, TXB_ProxyServer: 'gateway.example.test', TXB_ProxyPort: '70000', TxbGatewayIps: '8.8.8.8', TXB_AdminEmail: 'admin@example.test'}");
					browser.Driver.FindElement(By.CssSelector("input[id$='BTNApply']")).Click();
					// Apply's check (doApplyLogic: the updates tab's validate2) refuses the port
					Assert.Equal("Enter a proxy port from 1 to 65535.", browser.UntilAlert().Text);
					browser.Driver.SwitchTo().Alert().Accept();
					set("{TXB_ProxyPort: '8080'}"); // the port as the rules database is laid, which the other general page test expects first
					browser.Driver.FindElement(By.CssSelector("input[id$='BTNApply']")).Click();
					browser.Until(d => d.PageSource.Contains(">Settings saved.</span>"));
					browser.Driver.Navigate().GoToUrl(url);
					Assert.Equal("gateway.example.test", browser.Driver.FindElement(By.CssSelector("input[id$='TXB_ProxyServer']")).GetAttribute("value"));
					Assert.Equal("8080", browser.Driver.FindElement(By.CssSelector("input[id$='TXB_ProxyPort']")).GetAttribute("value"));
				}
			}
			finally
			{
				File.Delete(ini);
			}
		}
	}
}
