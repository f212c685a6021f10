using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Microsoft.Win32;
using Xunit;
using BackEnd.Tests.RemotingHost;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The configuration pages of the general area (109 code-behind, markup under Configuration/Pages/MailSecurity),
	/// served by the Cassini plug-in and logged in as a full administrator, as the other site tests run.
	/// One test a page group: the page opens, and what it saves is read back.
	/// </summary>
	public partial class SiteTests
	{
		string Page(int port, string page)
		{
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/" + page;
			return Get(ref url);
		}

		/// <summary>Calls a page method ([WebMethod] of the page) as the page's script does: JSON in, JSON out.</summary>
		string PageMethod(int port, string page, string method, string json)
		{
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/" + page + "/" + method;
			return Send(ref url, json, "application/json; charset=utf-8");
		}

		/// <summary>Posts the page's form (its hidden fields and the button) with one file, as a browser's upload does.</summary>
		string Upload(ref string url, string page, string fileField, string fileName, string content, string button, string buttonValue)
		{
			string boundary = Guid.NewGuid().ToString("N");
			StringBuilder body = new StringBuilder();
			Action<string, string> field = (name, value) => body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" + value + "\r\n");
			foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				field(hidden.Groups[1].Value, HttpUtility.HtmlDecode(hidden.Groups[2].Value));
			field(button, buttonValue);
			body.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: text/xml\r\n\r\n" + content + "\r\n--" + boundary + "--\r\n");
			return Send(ref url, body.ToString(), "multipart/form-data; boundary=" + boundary);
		}

		[Fact]
		public void GeneralCategoryPatchCheckingAndMultiServerPagesOpenAndSave()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "GeneralCategory.aspx");
			Assert.Contains("<a href=\"patchchecking.aspx\"><span id=\"ctl00_ContentPlaceHolder1_lbPatch_link\">Product Patches</span></a>", page);
			Assert.Contains("Check for, download and install patches of MailGuard.", page);

			// Without the relay mode of the suite key (no registrykey.ini in this product folder) the settings page lists IIS's SMTP
			// servers through the directory, which is not here: the site's error page.
			File.Delete(Path.Combine(backEnd.Dir, "registrykey.ini")); // as other tests leave it
			page = Page(port, "general.aspx");
			Assert.Contains("<span id=\"lbl_Title\">MailGuard - an error occurred</span>", page);

			page = Page(port, "patchchecking.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv2_rdbAutomatic\"", page);
			Assert.Contains("<option value=\"6\">Saturday</option>", page);
			// the page methods at the name the navigation gives keep the session: two saves, each read back
			PageMethod(port, "patchchecking.aspx", "Save", "{\"patchMode\":1,\"frequency\":1,\"hour\":5,\"dayOfWeek\":3}");
			Assert.Equal("{\"d\":{\"PatchMode\":1,\"PatchFrequency\":1,\"UpdateHour\":5,\"DayOfWeek\":3}}", PageMethod(port, "patchchecking.aspx", "Load", "{}"));
			PageMethod(port, "patchchecking.aspx", "Save", "{\"patchMode\":0,\"frequency\":0,\"hour\":7,\"dayOfWeek\":1}");
			Assert.Equal("{\"d\":{\"PatchMode\":0,\"PatchFrequency\":0,\"UpdateHour\":7,\"DayOfWeek\":1}}", PageMethod(port, "patchchecking.aspx", "Load", "{}"));

			page = Page(port, "Multiserver_RoleConfig.aspx");
			Assert.Contains("id=\"ctl00_ContentPlaceHolder1_pv1_txtMasterConfigPort\"", page);
			PageMethod(port, "Multiserver_RoleConfig.aspx", "Save", "{\"status\":1,\"username\":\"admin\",\"password\":\"pw\",\"isPasswordFake\":false," +
				"\"masterConfigPort\":\"9196\",\"quarAndReportStatus\":0,\"quarAndReportHost\":\"\",\"masterQuarPort\":\"9195\",\"url\":\"\"," +
				"\"slaveConfigPort\":\"9096\",\"slaveQuarPort\":\"9095\",\"isAutoWhitelistEnabled\":true,\"isDecompressionEnabled\":false," +
				"\"isGlobalWLEnabled\":false,\"isGlobalBLEnabled\":false,\"isPersonalWLBLEnabled\":false,\"isAttachmentFilteringEnabled\":false," +
				"\"isAdvancedFilteringEnabled\":false,\"isKeywordFilteringEnabled\":false,\"isTemplatesEnabled\":true}");
			string settings = PageMethod(port, "Multiserver_RoleConfig.aspx", "Load", "{}");
			Assert.Contains("\"Status\":1,", settings);
			Assert.Contains("\"Username\":\"admin\",\"Password\":\"\",\"LocalPort\":\"9196\"", settings); // the password is not sent back
			Assert.Contains("\"IsAutoWhitelistEnabled\":true,", settings);
			Assert.Contains("\"IsTemplatesEnabled\":true}", settings);
		}

		[Fact]
		public void AccessControlLookupAddsAnAccountAndTheRefusedLicenceKeepsTheListUnsaved()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string aclUrl = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/ACLManager.aspx";
			string acl = Get(ref aclUrl);
			Assert.Contains("<td>root</td>", acl.Replace(Environment.MachineName + "\\", ""));

			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/acluserlookup.aspx";
			string page = Get(ref url);
			page = PostBack(ref url, page, "ctl00$ContentPlaceHolder1$ACLUserLookup1$TxtUser_Group", "nobod", "ctl00$ContentPlaceHolder1$ACLUserLookup1$BtnSearch", "Search");
			Assert.Contains("<td>nobody</td>", page); // the machine's account
			page = PostBack(ref url, page, "ctl00$ContentPlaceHolder1$ACLUserLookup1$GvUserGroupList$ctl02$cbSelected", "on",
				"ctl00$ContentPlaceHolder1$ACLUserLookup1$BtnCloseWindow", "Add selected");
			Assert.Contains("returnToParent(true);", page);

			acl = PostBack(ref aclUrl, acl, "ctl00$ContentPlaceHolder1$acl1$BtnOpenWin", "Reload");
			Assert.Contains("1 accounts added.", acl);
			Assert.Contains("<td>nobody</td>", acl.Replace(Environment.MachineName + "\\", ""));
			// Apply saves only a licensed page: the licence stand-in refuses, so the page is disabled and nothing is written.
			Assert.Contains("disabled=\"disabled\" id=\"ctl00_ContentPlaceHolder1_RadMultiPage1\"", acl);
			acl = PostBack(ref aclUrl, acl, "ctl00$ContentPlaceHolder1$BtnApply", "Apply");
			Assert.DoesNotContain("Settings saved.", acl);
			acl = Get(ref aclUrl);
			Assert.DoesNotContain("<td>nobody</td>", acl.Replace(Environment.MachineName + "\\", ""));
		}

		[Fact]
		public void AccessControlPageKeepsAnAccountWhoseNameCannotBeResolved()
		{
			MEC.Configuration.Base.IRemotingHelper helper = backEnd.Get<MEC.Configuration.Base.IRemotingHelper>("RemotingHelper");
			MEC.Configuration.Base.UserManagement users = helper.GetUserManagementObject();
			users.UserList.Add(new MEC.Configuration.Base.User("S-1-5-21-1-2-3-4242", "QuarAdmin", false));
			helper.SaveUserManagementObject(users, true);
			int port = Start();
			LogIn(port, "root", "secret");

			// Only viewed: the account the directory cannot name is listed by its SID and stays in the saved list.
			Assert.Contains("<td>S-1-5-21-1-2-3-4242</td>", Page(port, "ACLManager.aspx"));
			users = helper.GetUserManagementObject();
			Assert.Equal(1, users.UserList.RemoveAll(u => u.Sid == "S-1-5-21-1-2-3-4242"));
			helper.SaveUserManagementObject(users, true);
		}

		[Fact]
		public void TemplatesPagesEditATemplateAndTheImageHandlerServesOnlyTemplateFiles()
		{
			string folder = Path.Combine(backEnd.Dir, "Templates", "Digest" + Guid.NewGuid().ToString("N").Substring(0, 6));
			string name = Path.GetFileName(folder);
			Directory.CreateDirectory(Path.Combine(folder, "img"));
			File.WriteAllText(Path.Combine(folder, "subject.txt"), "Spam digest");
			File.WriteAllText(Path.Combine(folder, "text.txt"), "Hello");
			File.WriteAllText(Path.Combine(folder, "html.txt"), "<p>Hello</p>");
			File.WriteAllBytes(Path.Combine(folder, "img", "logo.gif"), new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 });
			int port = Start();
			LogIn(port, "root", "secret");

			Assert.Contains("<a href=\"TemplateEdit.aspx?templateId=" + name + "\">" + name + "</a>", Page(port, "Templates.aspx"));
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/TemplateEdit.aspx?templateId=" + name;
			string page = Get(ref url);
			Assert.Contains("value=\"Spam digest\"", page);
			page = PostBack(ref url, page, "ctl00$ContentPlaceHolder1$subjectTextBox", "Your spam digest", "ctl00$ContentPlaceHolder1$textTextBox", "Hi there",
				"ctl00$ContentPlaceHolder1$htmlTextBox", "<p>Hi there</p>", "ctl00$ContentPlaceHolder1$btnApply", "Apply");
			Assert.EndsWith("/Templates.aspx", url, StringComparison.OrdinalIgnoreCase);
			Assert.Equal("Your spam digest", File.ReadAllText(Path.Combine(folder, "subject.txt")));
			Assert.Equal("<p>Hi there</p>", File.ReadAllText(Path.Combine(folder, "html.txt")));
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/TemplateEdit.aspx?templateId=" + name;
			Assert.Contains("value=\"Your spam digest\"", Get(ref url));

			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/TemplateImageHandler.ashx?filePath=" + Path.Combine(folder, "img", "logo.gif");
			Assert.Equal("GIF89a", Get(ref url));
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/TemplateImageHandler.ashx?filePath=" + Path.Combine(backEnd.Dir, "data", "shadow.gif");
			WebException notFound = Assert.Throws<WebException>(() => Get(ref url));
			Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notFound.Response).StatusCode);
		}

		[Fact]
		public void VersionPageShowsTheInstalledBuildAndLicensingRefusesAKeyTheLicenceCheckCannotVerify()
		{
			const string product = @"SOFTWARE\LANDETRO\SelraNix\MailSecurity";
			RegistryKey lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			bool existed = lm.OpenSubKey(product) != null;
			try
			{
				// Flushed at once: the back end runs in another process, and Mono writes its registry files late.
				using (RegistryKey k = lm.CreateSubKey(product))
				{
					k.SetValue("Build", "4242");
					k.Flush();
				}
				using (RegistryKey k = lm.CreateSubKey(product + @"\StandardSchema\MSECGW\ProductName"))
				{
					k.SetValue("MajorVer", "26");
					k.SetValue("MinorVer", "1");
					k.SetValue("Long", "MailGuard Server");
					k.Flush();
				}
				// the licence component reads the product id below the product key that registrykey.ini names
				File.Copy(Path.Combine(RemotingHostFixture.Root, "bin", "registrykey.ini"), backEnd.Dir + "registrykey.ini", true);
				int port = Start();
				LogIn(port, "root", "secret");

				string page = Page(port, "versioninfo.aspx");
				Assert.Contains("<span id=\"ctl00_ContentPlaceHolder1_pv1_LBL_Version\">26.1</span>", page);
				Assert.Contains("<span id=\"ctl00_ContentPlaceHolder1_pv1_LBL_Build\">4242</span>", page);

				// A key typed by hand goes to the page in a cookie; the licence stand-in refuses every key.
				Assert.Equal("{\"d\":false}", PageMethod(port, "licensing.aspx", "SetManualKey", "{\"key\":\"ABCD-1234-EFGH\"}"));
				string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/licensing.aspx";
				page = Get(ref url);
				page = PostBack(ref url, page, "ctl00$ContentPlaceHolder1$BTNApply", "Apply");
				Assert.Contains("<span style='color:red;'>The licence key could not be verified.</span>", page);
				Assert.Contains("RC Remote: Client connected. Key passed", backEnd.Output); // the key reached the licence check, which refused it
				Assert.DoesNotContain("ValidateKey", backEnd.Output);
				Assert.DoesNotContain("ABCD-1234-EFGH", page);
				// "Buy now" goes on to the shop address of the registry rules below the product key (setup.sh writes it).
				HttpWebRequest buy = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/CallHome.aspx");
				buy.CookieContainer = cookies;
				buy.AllowAutoRedirect = false;
				using (HttpWebResponse response = (HttpWebResponse)buy.GetResponse())
					Assert.Equal("http://127.0.0.1/redirect", response.Headers["Location"]);
				WebException empty = Assert.Throws<WebException>(() => PageMethod(port, "licensing.aspx", "SetManualKey", "{\"key\":\"\"}"));
				Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)empty.Response).StatusCode);
			}
			finally
			{
				File.Delete(backEnd.Dir + "registrykey.ini");
				if (!existed)
					lm.DeleteSubKeyTree(product, false);
				lm.Dispose();
			}
		}

		[Fact]
		public void DashboardShowsPendingPatchesFromThePatchChecker_AndItsPageMethodsAddToTheGlobalWhitelist()
		{
			// The patch checker (110, in the remoting host) lists the patches of the product's build (registry key of
			// registrykey.ini) from the patch check stand-in's list, with their state from patches/PatchStatus.xml.
			File.Copy(Path.Combine(RemotingHostFixture.Root, "bin", "registrykey.ini"), backEnd.Dir + "registrykey.ini", true);
			File.WriteAllText(backEnd.Dir + "data/MG-P1.sh", "#!/bin/sh\nexit 0\n");
			File.WriteAllText(backEnd.Dir + "data/patches.txt", "mailguard|1|99999999|MG-P1|2026-01-02|link|kb|file://" + backEnd.Dir + "data/MG-P1.sh|notes\n");
			int port = Start();
			LogIn(port, "root", "secret");

			string page = Page(port, "dashboard.aspx");
			Assert.Contains("<a href='patchchecking.aspx' class='black'>There are patches that are not installed yet.</a>", page);
			Assert.Contains(">Last 24 hours</option>", page);

			// Install: the patch is downloaded into patches/ and run; it is no executable here, so its state ends Failed.
			Assert.Equal("{\"d\":true}", PageMethod(port, "patchchecking.aspx", "InstallPatch", "{\"id\":\"MG-P1\"}"));
			string patches = null;
			for (int i = 0; i < 100 && (patches == null || !patches.Contains("\"PatchStatus\":4")); i++, System.Threading.Thread.Sleep(200))
				patches = PageMethod(port, "patchchecking.aspx", "GetPatches", "{}");
			Assert.Contains("\"PatchId\":\"MG-P1\",\"PatchStatus\":4", patches);
			Assert.True(File.Exists(backEnd.Dir + "patches/MG-P1.sh"));
			Assert.DoesNotContain("patches that are not installed", Page(port, "dashboard.aspx"));

			Assert.Equal("{\"d\":2}", PageMethod(port, "dashboard.aspx", "AddEmailToList", "{\"Email\":\"not an address\",\"Type\":0,\"IsWhiteList\":true}")); // EmailOrDomainInvalid
			// the quarantine figures count the items of the one store (the store server's, which the Quar store serves)
			Quarantine("dash@ext.com", "dashboard item");
			string stats = PageMethod(port, "dashboard.aspx", "LoadQuarantineStatistics", "{}");
			string malware = Regex.Match(stats, "\"MalwareEmailQuarantineInStore\":\"([1-9][0-9]*)\"").Groups[1].Value;
			Assert.Contains("\"SpamEmailQuarantineInStore\":\"" + malware + "\"", stats);
		}

		[Fact]
		public void DashboardUpdateButtonRunsTheAntiVirusEnginesThroughTheAutoUpdateDriverToTheLicenceStep()
		{
			// the driver where the remoting host's client row names it (the auto-update service's port); the folder rule
			// Rule://autoupdate/ names no engine, so the button runs AVX, Avira and sophos, each stopped by the licence stand-in
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(RemotingHostFixture.Root, "bin", "ML.Remoting.exe.config"));
			Uri url = new Uri(((XmlElement)config.SelectSingleNode("//client/wellknown[@type='MEC.AutoUpdate.AuDriver, MEC.autoupdate.audriver']")).GetAttribute("url"));
			using (AutoUpdate.AuDriverTests service = new AutoUpdate.AuDriverTests(url.Port))
			{
				AutoUpdate.DriverRunner driver = service.Runner();
				driver.Publish(url.AbsolutePath.TrimStart('/'));
				int port = Start();
				LogIn(port, "root", "secret");
				Assert.Equal("{\"d\":null}", PageMethod(port, "dashboard.aspx", "TriggerAVUpdate", "{}"));
				string log = driver.Log;
				foreach (string engine in new[] { "AVX", "Avira", "sophos" })
					Assert.Contains(engine + ": download DOWNLOADUNSUCCESSFUL_KEYINVALID", log);
			}
		}

		[Fact]
		public void SendersListedOnTheDashboardAreAcceptedAndRefusedByTheWebHook()
		{
			// the relay's routed domain (example.test) comes from bin/smtprelay/smtprelay.ini, the suite key's folder
			File.Copy(Path.Combine(RemotingHostFixture.Root, "bin", "registrykey.ini"), backEnd.Dir + "registrykey.ini", true);
			int port = Start();
			LogIn(port, "root", "secret");
			Assert.Equal("{\"d\":0}", PageMethod(port, "dashboard.aspx", "AddEmailToList", "{\"Email\":\"friend@example.com\",\"Type\":5,\"IsWhiteList\":true}"));
			Assert.Equal("{\"d\":0}", PageMethod(port, "dashboard.aspx", "AddEmailToList", "{\"Email\":\"spammer@bad.example\",\"Type\":5,\"IsWhiteList\":false}"));

			// the web hook with the SuitePath the site has (the program's: the checkout root for both)
			string config = Path.Combine(suite, "webhook.config");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"SuitePath\" value=\"" + suite + "\" /></appSettings><system.runtime.remoting><application><client>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"tcp://127.0.0.1:" + backEnd.Port + "/RemotingHelper\" /></client></application></system.runtime.remoting></configuration>");
			AppDomain domain = AppDomain.CreateDomain("webhook", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			try
			{
				var hook = (BackEnd.Tests.SmtpWebHookApi.WebHookRunner)domain.CreateInstanceAndUnwrap(typeof(BackEnd.Tests.SmtpWebHookApi.WebHookRunner).Assembly.FullName, typeof(BackEnd.Tests.SmtpWebHookApi.WebHookRunner).FullName);
				string address = "http://127.0.0.1:" + RemotingHostFixture.FreePort() + "/";
				hook.Start(address);
				try
				{
					using (WebClient client = new WebClient())
					{
						client.Headers[HttpRequestHeader.ContentType] = "application/json";
						string accepted = client.UploadString(address + "api/email/scan", "{\"Sender\":\"friend@example.com\",\"Recipients\":[\"ann@example.test\"]}");
						Assert.Contains("\"IsWhitelisted\":true", accepted);
						Assert.Contains("\"SmtpCode\":250", accepted);
						client.Headers[HttpRequestHeader.ContentType] = "application/json";
						Assert.Contains("\"SmtpCode\":550", client.UploadString(address + "api/email/scan", "{\"Sender\":\"spammer@bad.example\",\"Recipients\":[\"ann@example.test\"]}"));
					}
				}
				finally
				{
					hook.Stop();
				}
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void LogFilePopupCreatesALogFileAndTheLookupPopupsSearchTheDirectory()
		{
			int port = Start();
			LogIn(port, "root", "secret");

			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/LogFileBrowse.aspx?field1=txtLog&field2=hdnFolder";
			string page = Get(ref url);
			Assert.DoesNotContain("<option", page);
			page = PostBack(ref url, page, "TXB_NewFile", "rules.log", "BTN_Add", "Create");
			Assert.Contains("<option value=\"rules.log\">rules.log</option>", page);
			// in the back end's Logs folder (the host fixture's folder has a "logs" of its own, which the I/O map mixes up with it)
			Assert.Single(Directory.GetFiles(backEnd.Dir, "rules.log", SearchOption.AllDirectories));
			Assert.Contains("callerDoc.getElementById(\"txtLog\")", page);
			Assert.Contains("thisHidden = document.getElementById(\"logfileFolder\")", page); // the popup's hidden folder field, as OK reads it

			// No directory here: the user lookup fails, and says so in place of a list.
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/UserLookup3.aspx?field1=a&field2=b";
			page = Get(ref url);
			page = PostBack(ref url, page, "TextBox1", "root", "BtnSearch", "Search");
			Assert.DoesNotContain("id=\"usersList\"", page);
			Assert.Matches("<span id=\"LBL_Table\">[^<]+</span>", page);
			// the mailbox look-up finds the EWS store's mailboxes by name (the store folder of the program's folder, EWSStore)
			string tag = "mb" + Guid.NewGuid().ToString("N").Substring(0, 6), store = Path.GetFullPath("EWSStore");
			string[] boxes = { tag + "ann@corp.test", tag + "bob@corp.test", "x" + Guid.NewGuid().ToString("N") + "@corp.test" };
			foreach (string box in boxes)
				Directory.CreateDirectory(Path.Combine(store, box));
			try
			{
				Assert.Equal("{\"d\":[{\"DisplayName\":\"" + tag + "ann\",\"PrimarySmtpEmail\":\"" + tag + "ann@corp.test\"}," +
					"{\"DisplayName\":\"" + tag + "bob\",\"PrimarySmtpEmail\":\"" + tag + "bob@corp.test\"}]}",
					PageMethod(port, "MailBoxLookUp.aspx", "SearchUsers", "{\"searchText\":\"" + tag.ToUpperInvariant() + "\"}"));
			}
			finally
			{
				foreach (string box in boxes)
					Directory.Delete(Path.Combine(store, box));
			}
		}

		[Fact]
		public void AIAssistantExportsAndImportsContentRulesThatTheListsThenShow()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/AIAssistant.aspx";
			string page = Get(ref url);
			Assert.Contains("value=\"Export rules\"", page);
			// The rules are enumerated from the rules database (laid without content rules; the rule editors' tests of the site add some).
			page = PostBack(ref url, page, "ctl00$ContentPlaceHolder1$btnExportFile", "Export rules");
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", page);
			Assert.Matches("<advanced_content_filtering_rules[ />][\\s\\S]*<keyword_filtering_rules[ />][\\s\\S]*</content_rules>", page);

			// Imports are checked against the schema first; rules that pass are written to the rules database.
			page = Get(ref url);
			page = Upload(ref url, page, "ctl00$ContentPlaceHolder1$fileUpload", "rules.xml", "<content_rules><keyword_rules /></content_rules>",
				"ctl00$ContentPlaceHolder1$btnImportFile", "Import rules");
			Assert.Contains("XML Validation failed: Validation Error : The element &#39;content_rules&#39; has invalid child element &#39;keyword_rules&#39;.", page);
			page = Upload(ref url, page, "ctl00$ContentPlaceHolder1$fileUpload", "rules.xml", "<content_rules><advanced_content_filtering_rules><advanced_content_filtering_rule>" +
				"<displayname>Order numbers</displayname><advance_condition><Component>Subject</Component><operator>Contains</operator>" +
				"<search_value>order</search_value></advance_condition></advanced_content_filtering_rule></advanced_content_filtering_rules><keyword_filtering_rules><keyword_rule>" +
				"<displayname>Block offers</displayname></keyword_rule></keyword_filtering_rules></content_rules>", "ctl00$ContentPlaceHolder1$btnImportFile", "Import rules");
			Assert.Contains("Import complete. Keyword rules: 1/1. Advanced rules: 1/1.", page);
			Assert.Contains(">Block offers</a>", Page(port, "contentcheckinglist.aspx"));
			Assert.Contains(">Order numbers</a>", Page(port, "advancedfilteringlist.aspx"));
		}

		[Fact]
		public void UserFunctionsCategoryShowsTheBasicUsersLinks()
		{
			int port = Start();
			LogIn(port, "daemon", "secret");
			string page = Page(port, "UserFunctionalityCategory.aspx");
			Assert.Contains("<a href=\"../Quarantine/newsearch.aspx?quicksearch=true&amp;personal=true\"><span id=\"ctl00_ContentPlaceHolder1_lbQuarSearch\">My Quarantine</span></a>", page);
			Assert.Contains("<span id=\"ctl00_ContentPlaceHolder1_lbQuarSearchDesc\">The e-mails to you that were quarantined.</span>", page);
		}
	}
}
