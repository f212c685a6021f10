using System.IO;
using System.Linq;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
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
				int port = Start();
				LogIn(port, "root", "secret");
				string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/general.aspx";
				string page = Get(ref url);
				Assert.Contains("value=\"8080\" size=\"6\" name=\"ctl00$ContentPlaceHolder1$pv2$TXB_ProxyPort\"", page); // as the rules database is laid
				Assert.DoesNotContain("<td>mail.example.test</td>", page);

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
	}
}
