using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using LANDETRO.Common;
using ML.Svc;
using Xunit;

namespace BackEnd.Tests.CassiniHost
{
	/// <summary>
	/// Loads the Cassini plug-in the way the attendant host does: in its own AppDomain with the
	/// host's configuration file, created from MEC.Cassini.Host.dll, then Init(host) and Start().
	/// </summary>
	[Collection("Cassini port")]
	public class CassiniHostTests
	{
		const string PluginType = "MEC.Cassini.Host.StartUp";

		class Setup : IDisposable
		{
			public readonly string Dir = Path.Combine(Path.GetTempPath(), "cassini" + Guid.NewGuid().ToString("N"));
			public readonly FakeHost Host;
			public readonly IServicePlugin Plugin;
			readonly AppDomain domain;

			public Setup(string appSettings, bool settingsFile = true)
			{
				string site = Path.Combine(Dir, "site");
				Directory.CreateDirectory(site);
				File.WriteAllText(Path.Combine(site, "test.aspx"),
					"<%@ Page Language=\"C#\" %><html><body>sum=<%= 40 + int.Parse(Request.QueryString[\"x\"]) %></body></html>");
				if (settingsFile)
					File.WriteAllText(CSettings, "<CassiniSettings><Cassini><port>-1</port><vdir>/</vdir><root>site</root>" +
						"<home>test.aspx?x=1</home><optimize>true</optimize></Cassini></CassiniSettings>");
				string config = Path.Combine(Dir, "host.config");
				File.WriteAllText(config, "<configuration><appSettings>" + appSettings.Replace("DIR", Dir) + "</appSettings></configuration>");

				AppDomainSetup info = new AppDomainSetup();
				info.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
				info.ConfigurationFile = config;
				domain = AppDomain.CreateDomain("Host plugin test", null, info);
				Plugin = (IServicePlugin)domain.CreateInstanceFromAndUnwrap(
					Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MEC.Cassini.Host.dll"), PluginType);
				Host = new FakeHost(Dir + Path.DirectorySeparatorChar);
			}

			public string CSettings { get { return Path.Combine(Dir, "CSettings.xml"); } }

			public void Dispose()
			{
				try { Plugin.Stop(); } catch { }
				AppDomain.Unload(domain);
				try { Directory.Delete(Dir, true); } catch { }
			}
		}

		/// <summary>The port the plug-in wrote to its settings file.</summary>
		internal static int WrittenPort(string csettings)
		{
			// shares writing, so that polling never makes the plug-in's own write of the file fail
			XmlDocument doc = new XmlDocument();
			using (FileStream stream = new FileStream(csettings, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				doc.Load(stream);
			return int.Parse(doc.SelectSingleNode("/CassiniSettings/Cassini/port").InnerText);
		}

		/// <summary>Waits for the start thread to write the chosen port, or for the host to record a failure.</summary>
		internal static int WaitForPort(string csettings, ICollection errors)
		{
			for (int i = 0; i < 600 && errors.Count == 0; i++)
			{
				try
				{
					int port = WrittenPort(csettings);
					if (port > 0)
						return port;
				}
				catch (XmlException) { }
				catch (IOException) { }
				Thread.Sleep(100);
			}
			return WrittenPort(csettings);
		}

		public class FakeHost : MarshalByRefObject, IServiceHost
		{
			readonly string dir;
			public readonly List<int> Errors = new List<int>();
			public FakeHost(string dir) { this.dir = dir; }
			public override object InitializeLifetimeService() { return null; }
			public string GetConfigDir() { return dir; }
			public void LogEvent(string message, int eventId) { }
			public void LogWarning(string message, int eventId) { }
			public void LogError(string message, int eventId) { }
			public void LogException(string source, Exception ex) { lock (Errors) Errors.Add(((LocalizedException)ex).GetMessageEventLogID()); }
			public void LogException(IServicePlugin source, Exception ex) { LogException("", ex); }
		}

		[Fact]
		public void StartedServerAnswersAspxOnThePortWrittenToCSettings()
		{
			using (Setup setup = new Setup("<add key=\"SuitePath\" value=\"DIR\" />"))
			{
				Assert.True(setup.Plugin.Init(setup.Host));
				Assert.Equal(-1, WrittenPort(setup.CSettings));
				Assert.True(setup.Plugin.Start());

				int port = WaitForPort(setup.CSettings, setup.Host.Errors);
				Assert.Empty(setup.Host.Errors);
				Assert.InRange(port, 49000, 49099);
				string page = new WebClient().DownloadString("http://127.0.0.1:" + port + "/test.aspx?x=2");
				Assert.Contains("sum=42", page);

				setup.Plugin.Stop();
				Assert.Equal(-1, WrittenPort(setup.CSettings));
			}
		}

		[Fact]
		public void BusyPortIsSkipped()
		{
			TcpListener busy = new TcpListener(IPAddress.Loopback, 0);
			busy.Start();
			int first = ((IPEndPoint)busy.LocalEndpoint).Port;
			try
			{
				using (Setup setup = new Setup("<add key=\"SuitePath\" value=\"DIR\" /><add key=\"CassiniPort\" value=\"" + first + "\" />"))
				{
					Assert.True(setup.Plugin.Init(setup.Host));
					Assert.True(setup.Plugin.Start());
					Assert.Equal(first + 1, WaitForPort(setup.CSettings, setup.Host.Errors));
				}
			}
			finally
			{
				busy.Stop();
			}
		}

		[Fact]
		public void MissingSettingsFileFailsInit()
		{
			using (Setup setup = new Setup("<add key=\"SuitePath\" value=\"DIR\" />", settingsFile: false))
			{
				Assert.False(setup.Plugin.Init(setup.Host));
				Assert.Equal(new[] { (int)MEC.Exceptions.CassiniErrors.INITIALIZE_ERROR }, setup.Host.Errors);
			}
		}

		[Fact]
		public void StartFailureIsLoggedAndThePortStaysUnset()
		{
			// no SuitePath: the site path cannot be made
			using (Setup setup = new Setup(""))
			{
				Assert.True(setup.Plugin.Init(setup.Host));
				Assert.True(setup.Plugin.Start());
				Assert.Equal(-1, WaitForPort(setup.CSettings, setup.Host.Errors));
				Assert.Equal(new[] { (int)MEC.Exceptions.CassiniErrors.START_ERROR }, setup.Host.Errors);
			}
		}
	}
}
