using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using BackEnd.Tests.CassiniHost;
using BackEnd.Tests.RemotingHost;
using MEC.Configuration.Base;
using MEC.Sid;
using Microsoft.Win32;
using ML.Svc;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The admin site (Configuration/, bin filled by the build of 097) served by the Cassini plug-in (115) as the
	/// attendant host starts it: SuitePath holds the site folder, CSettings.xml names vdir, root and home.
	/// The site is copied to a temporary suite folder (as wwwconf, the product's name for it, beside patches/);
	/// its registrykey_web.ini names the suite key whose product and company names setup.sh writes. Its remoting clients (web.config) reach a
	/// remoting host of its own (073 with the configuration back end), whose user management is the one ./setup.sh lays
	/// (directory off, root a full configuration administrator) with daemon added without an administrator role; both
	/// log in with the password "secret". The site's SuitePath (white and block lists) and MEInstallPath (the relay's ini) are the suite folder.
	/// One site serves all the tests of the class: Mono compiles each page at its first request, once per site.
	/// </summary>
	public sealed class SiteFixture : IDisposable
	{
		public readonly RemotingHostFixture BackEnd = new RemotingHostFixture();
		public readonly string Suite = Path.Combine(Path.GetTempPath(), "suite" + Guid.NewGuid().ToString("N"));
		public readonly SiteTests.Host Host;
		readonly AppDomain domain;
		readonly IServicePlugin plugin;
		int port;

		public SiteFixture()
		{
			string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
			Copy(Path.Combine(repo, "Configuration"), Path.Combine(Suite, "wwwconf"));
			foreach (string file in new[] { "web.config" }.Concat(Directory.GetFiles(Path.Combine(Suite, "wwwconf", "settings"), "*.xml")))
			{
				string path = Path.Combine(Suite, "wwwconf", file);
				File.WriteAllText(path, File.ReadAllText(path).Replace(":8013/", ":" + BackEnd.Port + "/").Replace("key=\"SuitePath\" value=\".\"", "key=\"SuitePath\" value=\"" + Suite + "\"")
					.Replace("key=\"MEInstallPath\" value=\"./bin\"", "key=\"MEInstallPath\" value=\"" + Suite + "\""));
			}
			File.WriteAllLines(BackEnd.Dir + "data/shadow", new[] { "root:" + SiteTests.SecretHash + ":19000:0:99999:7:::", "daemon:" + SiteTests.SecretHash + ":19000:0:99999:7:::" });
			UserManagement users;
			using (FileStream fs = File.OpenRead(Path.Combine(repo, "bin", "Usermanagement.xml"))) // as ./setup.sh lays it
				users = (UserManagement)new XmlSerializer(typeof(UserManagement)).Deserialize(fs);
			users.AddUser(GetSId.GetSID("daemon"), "BasicUser", false, "daemon");
			using (FileStream fs = File.Create(BackEnd.Dir + "data/Usermanagement.xml"))
				new XmlSerializer(typeof(UserManagement)).Serialize(fs, users);
			File.Copy(Path.Combine(repo, "115_MECCassiniHost", "CSettings.xml"), Path.Combine(Suite, "CSettings.xml")); // the site folder it names, as the program has it
			string config = Path.Combine(Suite, "host.config");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"SuitePath\" value=\"" + Suite + "\" /></appSettings></configuration>");

			AppDomainSetup info = new AppDomainSetup();
			info.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			info.ConfigurationFile = config;
			domain = AppDomain.CreateDomain("Cassini plug-in", null, info);
			plugin = (IServicePlugin)domain.CreateInstanceFromAndUnwrap(
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MEC.Cassini.Host.dll"), "MEC.Cassini.Host.StartUp");
			Host = new SiteTests.Host(Suite + Path.DirectorySeparatorChar);
		}

		public void Dispose()
		{
			try { plugin.Stop(); } catch { }
			AppDomain.Unload(domain);
			try { Directory.Delete(Suite, true); } catch { }
			BackEnd.Dispose();
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from))
				Copy(d, Path.Combine(to, Path.GetFileName(d)));
		}

		/// <summary>Starts the site at the first call; its port.</summary>
		public int Start()
		{
			if (port > 0)
				return port;
			Assert.True(plugin.Init(Host));
			Assert.True(plugin.Start());
			port = CassiniHostTests.WaitForPort(Path.Combine(Suite, "CSettings.xml"), Host.Errors);
			Assert.Empty(Host.Errors);
			if (port <= 0)
				throw new TimeoutException("the site did not start");
			// the first request compiles the pages of the folder: it may take longer than a request's usual time-out
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/Configuration/Pages/Login.aspx");
			request.Timeout = 600000;
			request.GetResponse().Close();
			return port;
		}
	}

	[Collection("Cassini port")]
	public partial class SiteTests : IClassFixture<SiteFixture>
	{
		internal const string SecretHash = BackEnd.Tests.RemotingHelper.ShadowPasswordLoginTests.SecretHash;

		readonly string suite;
		readonly RemotingHostFixture backEnd;
		readonly SiteFixture site;

		public class Host : MarshalByRefObject, IServiceHost
		{
			readonly string dir;
			public readonly List<string> Errors = new List<string>();
			public Host(string dir) { this.dir = dir; }
			public override object InitializeLifetimeService() { return null; }
			public string GetConfigDir() { return dir; }
			public void LogEvent(string message, int eventId) { }
			public void LogException(string source, Exception ex) { lock (Errors) Errors.Add(ex.ToString()); }
			public void LogException(IServicePlugin source, Exception ex) { LogException("", ex); }
		}

		public SiteTests(SiteFixture site)
		{
			this.site = site;
			backEnd = site.BackEnd;
			suite = site.Suite;
		}

		int Start()
		{
			return site.Start();
		}

		[Fact]
		public void HomePageLeadsAnonymousUserToTheLoginPage()
		{
			int port = Start();
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/Configuration/default.aspx");
			request.Timeout = 600000;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				string page = reader.ReadToEnd();
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal("text/html; charset=utf-8", response.ContentType); // a browser reads the page's UTF-8 text as such
				Assert.EndsWith("/Configuration/Pages/Login.aspx", response.ResponseUri.AbsolutePath, StringComparison.OrdinalIgnoreCase);
				Assert.Matches("<title>\\s*MailGuard - Log in\\s*</title>", page);
				Assert.Contains("name=\"txtUsername\"", page);
				Assert.Contains("type=\"password\"", page);
				Assert.Contains(">User name:<", page);
				Assert.Contains("value=\"Log in\"", page);
				Assert.Contains("__VIEWSTATE", page);
			}
		}

		[Fact]
		public void UpdatingPageMethodIsReadyWhenTheLastPatchWaitsForARestart()
		{
			int port = Start();
			string patches = Path.Combine(suite, "patches");
			Directory.CreateDirectory(patches);
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/Updating.aspx/IsUpdatingReady";
			WebClient client = new WebClient();

			client.Headers["Content-Type"] = "application/json; charset=utf-8";
			Assert.Equal("{\"d\":false}", client.UploadString(url, "{}")); // no status file

			File.WriteAllText(Path.Combine(patches, "PatchStatus.xml"), PatchStates("ReadyToRestart", "Installed"));
			client.Headers["Content-Type"] = "application/json; charset=utf-8";
			Assert.Equal("{\"d\":false}", client.UploadString(url, "{}"));

			File.WriteAllText(Path.Combine(patches, "PatchStatus.xml"), PatchStates("Installed", "SkippedRestart"));
			client.Headers["Content-Type"] = "application/json; charset=utf-8";
			Assert.Equal("{\"d\":true}", client.UploadString(url, "{}"));
		}

		static string PatchStates(params string[] states)
		{
			string xml = "<ArrayOfPatchState>";
			foreach (string s in states)
				xml += "<PatchState><PatchId>p</PatchId><Status>" + s + "</Status></PatchState>";
			return xml + "</ArrayOfPatchState>";
		}

			readonly CookieContainer cookies = new CookieContainer();

		/// <summary>The page at the URL (redirects followed) with the session's cookies; the final URL in url.</summary>
		string Get(ref string url)
		{
			return Send(ref url, null);
		}

		/// <summary>Posts the page's form (its hidden fields and the fields given) back to its URL.</summary>
		string PostBack(ref string url, string page, params string[] fields)
		{
			StringBuilder body = new StringBuilder();
			foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				if (Array.IndexOf(fields, hidden.Groups[1].Value) < 0)
					body.Append(hidden.Groups[1].Value).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(hidden.Groups[2].Value))).Append('&');
			for (int i = 0; i < fields.Length; i += 2)
				body.Append(fields[i]).Append('=').Append(HttpUtility.UrlEncode(fields[i + 1])).Append('&');
			return Send(ref url, body.ToString());
		}

		string Send(ref string url, string form, string contentType = "application/x-www-form-urlencoded")
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.CookieContainer = cookies;
			request.Timeout = 600000; // the first request of a folder compiles its pages
			request.KeepAlive = false; // a page that closes its response (a download) can leave bytes behind on a kept connection
			if (form != null)
			{
				request.Method = "POST";
				request.ContentType = contentType;
				byte[] data = Encoding.UTF8.GetBytes(form);
				using (Stream s = request.GetRequestStream())
					s.Write(data, 0, data.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				url = response.ResponseUri.ToString();
				return reader.ReadToEnd();
			}
		}

		string LogIn(int port, string user, string password)
		{
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/Login.aspx";
			string page = Get(ref url);
			return PostBack(ref url, page, "txtUsername", user, "txtPassword", password, "btnSubmit", "Log in");
		}

		[Fact]
		public void LoginWithAnAccountOfTheUserManagementReachesTheDefaultPageWithItsNavigation()
		{
			int port = Start();
			string page = LogIn(port, "root", "secret");
			Assert.Contains("content=\"0; url=Pages/Default.aspx\"", page); // the page the login sends to leads on to the shell
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx";
			page = Get(ref url);
			Assert.EndsWith("/Configuration/Pages/Default.aspx", url, StringComparison.OrdinalIgnoreCase);
			Assert.Contains("<span id=\"lblUsername\">root</span>", page);
			Assert.Contains(">Dashboard</a>", page);     // feconfig.xml, full administrator
			Assert.Contains(">Access Control</a>", page);
		}

		[Fact]
		public void WrongPasswordIsRefusedOnTheLoginPage()
		{
			int port = Start();
			string page = LogIn(port, "root", "Secret");
			Assert.Contains("<span id=\"lblError\" class=\"error\">The user name or password is not correct.</span>", page);
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx";
			Get(ref url);
			Assert.EndsWith("/Configuration/Pages/Login.aspx", new Uri(url).AbsolutePath, StringComparison.OrdinalIgnoreCase);
		}

		[Fact]
		public void LogoutEndsTheSession()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx";
			string page = Get(ref url);
			PostBack(ref url, page, "__EVENTTARGET", "btnLogOut", "__EVENTARGUMENT", "");
			Assert.EndsWith("/Configuration/Pages/Login.aspx", new Uri(url).AbsolutePath, StringComparison.OrdinalIgnoreCase);
			url = "http://127.0.0.1:" + port + "/Configuration/Pages/Default.aspx";
			Get(ref url);
			Assert.EndsWith("/Configuration/Pages/Login.aspx", new Uri(url).AbsolutePath, StringComparison.OrdinalIgnoreCase);
		}

		[Fact]
		public void UnknownPageGivesTheSiteErrorPage()
		{
			int port = Start();
			LogIn(port, "root", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/NoSuchPage.aspx";
			string page = Get(ref url);
			Assert.Contains("<span id=\"lbl_Title\">MailGuard - an error occurred</span>", page);
			Assert.Contains("The file &#39;/Configuration/NoSuchPage.aspx&#39; does not exist.", page);
		}

		[Fact]
		public void AccessControlNeedsFullAdministration()
		{
			int port = Start();
			LogIn(port, "daemon", "secret");
			string url = "http://127.0.0.1:" + port + "/Configuration/Pages/MailSecurity/ACLManager.aspx";
			string page = Get(ref url);
			Assert.EndsWith("/Configuration/AccessDenied.aspx", url, StringComparison.OrdinalIgnoreCase);
			Assert.Contains("<h1>Access denied.</h1>", page);
			Assert.Contains("Your account has no access to MailGuard.", page);
		}
	}
}
