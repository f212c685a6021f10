using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web;
using OpenQA.Selenium;
using MEC;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The quarantine pages (011, folder Quarantine/ of the site served as in SiteTests) over the quarantine store
	/// server of the fixture's remoting host: the search page opens a sender's items in the list (an empty search is
	/// refused), a row opens the item's page with its details and raw data, and the list's buttons act on the
	/// ticked items. Items are quarantined through the store's input, as the transport agents' source (151) does.
	/// </summary>
	public partial class SiteTests
	{
		string Quarantine(string sender, string subject, string rest = null, string sourceClass = "10", bool virus = false)
		{
			string file = Path.Combine(backEnd.Dir, Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllText(file, "From: " + sender + "\r\nTo: bob@corp.com\r\nSubject: " + subject + "\r\n" + (rest ?? "\r\nbody of " + subject + "\r\n"));
			Hashtable props = new Hashtable();
			props[ItemSchema.PROPID_ItemMultiPartType] = (uint)ItemSchema.ItemMultiPartType.Uni;
			props[ItemSchema.PROPID_ItemSourceId] = 151u;
			props[ItemSchema.PROPID_ItemSourceClassId] = sourceClass;
			if (virus) // a threat of the scan engine's plug-in (6)
			{
				MEC.QAS.ThreatReport report = new MEC.QAS.ThreatReport();
				report.threat.AddthreatRow(6, "Rule://virusscan/virusscan", "EICAR-Test-File", "infected", "0", true);
				props[ItemSchema.PROPID_ItemThreatReport] = report.GetXml();
			}
			props[ItemSchema.PROPID_ItemSubject] = subject;
			props[ItemSchema.PROPID_ItemSenderEmailAddress] = sender;
			props[ItemSchema.PROPID_ItemAddrTo] = "bob@corp.com";
			props[ItemSchema.PROPID_ItemDeliveryTime] = DateTime.Now;
			props[ItemSchema.PROPID_ItemRawDataFile] = file;
			string id;
			Assert.Equal(QSSRESULT.QSS_OK, backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarInput().addQuarItem(props, file, out id));
			return id;
		}

		/// <summary>Logs in and searches the quarantine for the address on the search page; the list page.</summary>
		string SearchQuarantine(string address, out string url)
		{
			int port = Start();
			LogIn(port, "root", "secret");
			url = "http://127.0.0.1:" + port + "/Configuration/Quarantine/qsubroot.aspx";
			string page = Get(ref url);
			return PostBack(ref url, page, "AddressTextBox", address, "Button1", "Search");
		}

		[Fact]
		public void QuarantineSearchPageListsASendersItemsAndRefusesAnEmptySearch()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			Quarantine("alice" + tag + "@ext.com", tag + " from alice");
			Quarantine("carol" + tag + "@ext.com", tag + " from carol");
			string url;
			string refused = SearchQuarantine(" ", out url);
			Assert.EndsWith("/Quarantine/qsubroot.aspx", url);
			Assert.Contains("Address field is empty. Please enter a keyword to search.", refused);
			Assert.Contains(" of MailGuard ", refused); // the licence message with the product's name (MEStringsProvider)

			string list = SearchQuarantine("alice" + tag, out url);
			Assert.EndsWith("/Quarantine/quarantine.aspx?searchuser=alice" + tag, url);
			Assert.Contains(tag + " from alice", list);
			Assert.Contains("alice" + tag + "@ext.com", list);
			Assert.DoesNotContain(tag + " from carol", list);
		}

		// a folder's list is kept in the web cache; the store's change event marks it stale, so a deleted item leaves it at once
		[Fact]
		public void AnItemDeletedInTheStoreLeavesTheCachedFolderListAtOnce()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			string id = Quarantine("fred" + tag + "@ext.com", tag + " cached");
			IQuarFilterManager filters = backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarFilterManager();
			IQuarFilterDef fdef;
			filters.createFilterDef(out fdef);
			QuarComplexFilter filter = new QuarComplexFilter(EXPRESSIONOPERATORS.AND); // a saved folder's root, as NewFilter saves it
			filter.addCondition(new QuarSimpleFilter("ItemDisplaySrcAddr", FILTEROPERATORS.CONTAINS, "fred" + tag));
			filter.SaveToFilterDef(fdef);
			fdef.FilterDisplayName = tag;
			filters.saveFilterDef(fdef);
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Quarantine/quarantine.aspx?folderID=" + fdef.FilterId;
			Assert.Contains(tag + " cached", Get(ref url));
			backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarManageItem().discardItem(id);
			Assert.DoesNotContain(tag + " cached", Get(ref url));
			filters.purgeFilterDef(fdef.FilterId);
		}

		[Fact]
		public void QuarantinedItemOpensWithItsDetailsAndRawDataAndIsDeletedFromItsPage()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			string id = Quarantine("dave" + tag + "@ext.com", tag + " opened");
			string url;
			string list = SearchQuarantine("dave" + tag, out url);
			string item = PostBack(ref url, list, "__EVENTTARGET", "rowIDcontrol_ctl03", "__EVENTARGUMENT", "");
			Assert.Contains("/Quarantine/itemPage.aspx?", url);
			Assert.Contains("longID=" + id, Uri.UnescapeDataString(url));
			Assert.Contains(" of MailGuard ", item); // the licence message with the product's name (MEStringsProvider)
			Assert.Contains(">dave" + tag + "@ext.com<", item);
			Assert.Contains(tag + " opened", item);
			Assert.Contains("Text&nbsp;Body</a><input type=hidden id=\"tbtextHolder0\" value=\"body of " + tag + " opened", item); // the plain text body

			string data = url.Substring(0, url.IndexOf('?')) + "?contentType=Application/x-msdownload&fileName=item.eml&partNumber=-1&itemID=" + HttpUtility.UrlEncode(id);
			Assert.Equal("From: dave" + tag + "@ext.com\r\nTo: bob@corp.com\r\nSubject: " + tag + " opened\r\n\r\nbody of " + tag + " opened\r\n", Get(ref data)); // the .eml as quarantined

			PostBack(ref url, item, "DeleteButton", "Delete");
			Assert.EndsWith("/Quarantine/quarantine.aspx?searchuser=dave" + tag, url); // back to the list it came from
			Hashtable props;
			Assert.NotEqual(QSSRESULT.QSS_OK, backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarManageItem().getItemProps(id, out props));
		}

		// the attachment, a part with no threat row of its own, opens with the text part and is listed
		[Fact]
		public void TheItemPageOfAMailWithAnAttachmentShowsBothPartsAndListsTheAttachment()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			Quarantine("gina" + tag + "@ext.com", tag + " attached", "Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nhello\r\n" +
				"--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=eicar.com\r\n\r\nX5O\r\n--b--\r\n");
			string url;
			string list = SearchQuarantine("gina" + tag, out url);
			string item = PostBack(ref url, list, "__EVENTTARGET", "rowIDcontrol_ctl03", "__EVENTARGUMENT", "");
			Assert.DoesNotContain("Error retrieving item part", item);
			Assert.DoesNotContain("No attachments", item);
			Assert.Contains("eicar.com", item);
		}

		// in a browser: the list's script (128) over its rows as drawn: Select all ticks every row, the ticked row is
		// the one approved, a row click opens its item
		[Fact]
		public void TheListsSelectAllTicksAllRowsApproveResubmitsTheTickedItemAndARowOpensItsItem()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			Quarantine("erin" + tag + "@ext.com", tag + " kept");
			Quarantine("erin" + tag + "@ext.com", tag + " approved");
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Quarantine/quarantine.aspx?searchuser=erin" + tag);
				var boxes = browser.Driver.FindElements(By.CssSelector("#control input[type=checkbox]")); // Select all, a box per row
				Assert.Equal(3, boxes.Count);
				boxes[0].Click();
				Assert.All(boxes, b => Assert.True(b.Selected));
				boxes[0].Click();
				browser.Driver.FindElement(By.XPath("//table[@id='control']//tr[contains(., '" + tag + " approved')]//input[@type='checkbox']")).Click();
				browser.Driver.ExecuteScript("window.before = 1;");
				browser.Driver.FindElement(By.Id("appItems")).Click();
				browser.Until(d => ((IJavaScriptExecutor)d).ExecuteScript("return window.before;") == null); // the list again
				string[] mails = Directory.GetFiles(Path.Combine(backEnd.Dir, "pickup")).Select(File.ReadAllText).ToArray();
				Assert.Single(mails.Where(m => m.Contains(tag + " approved")));
				Assert.DoesNotContain(mails, m => m.Contains(tag + " kept"));

				browser.Driver.FindElement(By.XPath("//table[@id='control']//tr[contains(., '" + tag + " kept')]/td[3]")).Click();
				browser.Until(d => d.Url.Contains("/Quarantine/itemPage.aspx?"));
				Assert.Contains(tag + " kept", browser.Driver.PageSource);
			}
		}

		// in a browser: Approve of a ticked virus item asks first, and with an Information Store item (source class 1)
		// ticked too it is refused with the page's message; neither is approved
		[Fact]
		public void ApproveAsksFirstForAVirusItemAndRefusesAnInformationStoreItem()
		{
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			string[] ids = { Quarantine("fay" + tag + "@ext.com", tag + " virus", virus: true), Quarantine("fay" + tag + "@ext.com", tag + " store", sourceClass: "1") };
			int port = Start();
			using (Browser browser = new Browser())
			{
				browser.LogIn(port, "root", "secret");
				browser.Driver.Navigate().GoToUrl("http://127.0.0.1:" + port + "/Configuration/Quarantine/quarantine.aspx?searchuser=fay" + tag);
				foreach (string[] row in new[] { new[] { " virus", "Approve the selected e-mails and send them to their recipients?" },
					new[] { " store", "The requested action does not apply to one or more of the selected items. Approval and Rescanning of emails does not apply for Information Store items." } })
				{
					browser.Driver.FindElement(By.XPath("//table[@id='control']//tr[contains(., '" + tag + row[0] + "')]//input[@type='checkbox']")).Click();
					browser.Driver.FindElement(By.Id("appItems")).Click();
					IAlert alert = browser.UntilAlert();
					Assert.Equal(row[1], alert.Text);
					alert.Dismiss();
				}
				Hashtable props;
				Assert.All(ids, id => Assert.Equal(QSSRESULT.QSS_OK, backEnd.Get<IQuarantineStore>("QuarantineStore").getQuarManageItem().getItemProps(id, out props))); // still quarantined
			}
		}
	}
}
