using System;
using System.IO;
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
	}
}
