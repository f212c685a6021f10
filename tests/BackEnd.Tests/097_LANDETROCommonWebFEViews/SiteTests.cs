using System;
using System.Collections.Generic;
using System.IO;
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
	/// remoting host of its own (073 with the configuration back end), whose user management gives root full
	/// administration and daemon no administrator role; both log in with the password "secret".
	/// </summary>
	[Collection("Cassini port")]
	public partial class SiteTests : IDisposable, IClassFixture<RemotingHostFixture>
	{
		const string SecretHash = BackEnd.Tests.RemotingHelper.ShadowPasswordLoginTests.SecretHash;

		readonly string suite = Path.Combine(Path.GetTempPath(), "suite" + Guid.NewGuid().ToString("N"));
		readonly AppDomain domain;
		readonly IServicePlugin plugin;
		readonly Host host;
		readonly RemotingHostFixture backEnd;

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

		public SiteTests(RemotingHostFixture backEnd)
		{
			this.backEnd = backEnd;
			string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
			Copy(Path.Combine(repo, "Configuration"), Path.Combine(suite, "wwwconf"));
			string webConfig = Path.Combine(suite, "wwwconf", "web.config");
			File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace(":8013/", ":" + backEnd.Port + "/"));
			File.WriteAllLines(backEnd.Dir + "data/shadow", new[] { "root:" + SecretHash + ":19000:0:99999:7:::", "daemon:" + SecretHash + ":19000:0:99999:7:::" });
			UserManagement users = new UserManagement(false);
			users.AddUser(GetSId.GetSID("root"), "FullConfigAdmin", false, "root");
			users.AddUser(GetSId.GetSID("daemon"), "BasicUser", false, "daemon");
			using (FileStream fs = File.Create(backEnd.Dir + "data/Usermanagement.xml"))
				new XmlSerializer(typeof(UserManagement)).Serialize(fs, users);
			File.WriteAllText(Path.Combine(suite, "CSettings.xml"), "<CassiniSettings><Cassini><port>-1</port><vdir>/Configuration</vdir>" +
				"<root>wwwconf</root><home>Configuration/default.aspx</home><optimize>false</optimize></Cassini></CassiniSettings>");
			string config = Path.Combine(suite, "host.config");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"SuitePath\" value=\"" + suite + "\" /></appSettings></configuration>");

			AppDomainSetup info = new AppDomainSetup();
			info.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			info.ConfigurationFile = config;
			domain = AppDomain.CreateDomain("Cassini plug-in", null, info);
			plugin = (IServicePlugin)domain.CreateInstanceFromAndUnwrap(
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MEC.Cassini.Host.dll"), "MEC.Cassini.Host.StartUp");
			host = new Host(suite + Path.DirectorySeparatorChar);
		}

		public void Dispose()
		{
			try { plugin.Stop(); } catch { }
			AppDomain.Unload(domain);
			try { Directory.Delete(suite, true); } catch { }
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from))
				Copy(d, Path.Combine(to, Path.GetFileName(d)));
		}

		int Start()
		{
			Assert.True(plugin.Init(host));
			Assert.True(plugin.Start());
			int port = CassiniHostTests.WaitForPort(Path.Combine(suite, "CSettings.xml"), host.Errors);
			Assert.Empty(host.Errors);
			if (port <= 0)
				throw new TimeoutException("the site did not start");
			return port;
		}

		[Fact]
		public void HomePageLeadsAnonymousUserToTheLoginPage()
		{
			int port = Start();
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/Configuration/default.aspx");
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				string page = reader.ReadToEnd();
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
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
			Assert.Contains("<a>Dashboard</a>", page);     // feconfig.xml, full administrator
			Assert.Contains("<a>Access Control</a>", page);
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
			Assert.Contains("The file '/Configuration/NoSuchPage.aspx' does not exist.", page);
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
