using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using ML.Svc;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The admin site (Configuration/, bin filled by the build of 097) served by the Cassini plug-in (115) as the
	/// attendant host starts it: SuitePath holds the site folder, CSettings.xml names vdir, root and home.
	/// The site is copied to a temporary suite folder (as wwwconf, the product's name for it, beside patches/)
	/// whose registrykey_web.ini points at a registry key of its own.
	/// </summary>
	[Collection("Cassini port")]
	public class SiteTests : IDisposable
	{
		readonly string suite = Path.Combine(Path.GetTempPath(), "suite" + Guid.NewGuid().ToString("N"));
		readonly string suiteKey = @"SOFTWARE\LANDETRO\Test" + Guid.NewGuid().ToString("N");
		readonly AppDomain domain;
		readonly IServicePlugin plugin;
		readonly Host host;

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

		public SiteTests()
		{
			string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
			Copy(Path.Combine(repo, "Configuration"), Path.Combine(suite, "wwwconf"));
			File.WriteAllText(Path.Combine(suite, "wwwconf", "settings", "registrykey_web.ini"), "[registrykey]\r\nsuitekey=" + suiteKey + "\r\n");
			using (RegistryKey product = Registry.LocalMachine.CreateSubKey(suiteKey + @"\StandardSchema\CSEC\ProductName"))
			{
				product.SetValue("Short", "MailGuard");
				product.SetValue("Long", "MailGuard Server");
			}
			using (RegistryKey company = Registry.LocalMachine.CreateSubKey(suiteKey + @"\StandardSchema\CSEC\CompanyName"))
			{
				company.SetValue("Short", "Contoso");
				company.SetValue("Long", "Contoso Ltd");
			}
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
			Registry.LocalMachine.DeleteSubKeyTree(suiteKey, false);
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
			for (int i = 0; i < 600 && host.Errors.Count == 0; i++)
			{
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(Path.Combine(suite, "CSettings.xml"));
					int port = int.Parse(doc.SelectSingleNode("/CassiniSettings/Cassini/port").InnerText);
					if (port > 0)
						return port;
				}
				catch (XmlException) { }
				catch (IOException) { }
				Thread.Sleep(100);
			}
			Assert.Empty(host.Errors);
			throw new TimeoutException("the site did not start");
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

		[Fact]
		public void AccessDeniedPageShowsItsLocalizedTexts()
		{
			int port = Start();
			string page = new WebClient().DownloadString("http://127.0.0.1:" + port + "/Configuration/AccessDenied.aspx");
			Assert.Contains("<h1>Access denied.</h1>", page);
			Assert.Contains("Your account has no access to MailGuard.", page);
		}
	}
}
