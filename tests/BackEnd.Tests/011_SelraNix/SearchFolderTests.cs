using System;
using System.Text.RegularExpressions;
using OpenQA.Selenium;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The quarantine's search folders (011) joined to the page framework's tree (feconfig-FE.xml, FEHost) and the
	/// console (Pages/Default.aspx), served as in SiteTests.
	/// </summary>
	public partial class SiteTests
	{
		// in a browser: a folder link of the search page in the console's content frame opens the folder's list there
		// (through the tree frame fraLeftFrame)
		[Fact]
		public void SearchPageFolderLinkOpensTheListInTheConsolesContentFrame()
		{
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx");
				browser.Driver.FindElement(By.LinkText("Quarantine")).Click();
				browser.Driver.SwitchTo().Frame("fraMainFrame");
				browser.Until(d => d.FindElement(By.LinkText("This week"))).Click();
				browser.Until(d => ((string)((IJavaScriptExecutor)d).ExecuteScript("return location.href;")).EndsWith("/Quarantine/quarantine.aspx?folderID=thisweek"));
			}
		}

		// New search folder opens its page; after Save the search page lists the folder with its count and the console's
		// Search Folders node opens its list; Delete on the list takes it off the search page
		[Fact]
		public void SavedSearchFolderIsListedWithItsCountAndOpensFromTheConsoleUntilDeleted()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			Quarantine("fred" + tag + "@ext.com", tag + " found");
			int port = Start();
			LogIn(port, "root", "secret");
			string search = "http://127.0.0.1:" + port + "/Configuration/Quarantine/qsubroot.aspx", url = search;
			string page = PostBack(ref url, Get(ref url), "newFolder", "New search folder");
			Assert.EndsWith("/Configuration/Quarantine/newfilter.aspx", url);
			PostBack(ref url, page, "txtName", tag, "Checkbox6", "on", "txtbxSender", "fred" + tag, "butCreate", "Save");
			url = search;
			string id = Regex.Match(Get(ref url), "folderID=([^']+)'\\);\" >" + tag + "</A></td><td class=\"monitortable_cell_item\">1</td><td").Groups[1].Value; // below the search node, with auto-purging
			Assert.NotEmpty(id);

			url = "http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx";
			Assert.Contains("../Quarantine/quarantine.aspx?folderID=" + id, Get(ref url)); // the node's page, from Pages/
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/../Quarantine/quarantine.aspx?folderID=" + id;
			page = Get(ref url);
			Assert.Contains(tag + " found", page);
			PostBack(ref url, page, "deleteFilter", "Delete search folder");
			url = search;
			Assert.DoesNotContain(tag, Get(ref url));
		}
	}
}
