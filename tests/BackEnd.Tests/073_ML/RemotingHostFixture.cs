using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace BackEnd.Tests.RemotingHost
{
	/// <summary>
	/// Runs the remoting host as the console program (mono ML.Remoting.exe) in a product folder of its
	/// own: the program beside a copy of its shipped settings with a free port, SettingsDir and
	/// ProductPath pointing at the folder, and the shipped RSettings.xml with the component paths
	/// pointing at the built bin/. Clients reach the components on tcp://127.0.0.1:Port/URI.
	/// </summary>
	public sealed class RemotingHostFixture : IDisposable
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));

		// Lower case: the PWLBL handler lowercases its paths before it writes the export.
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "remotinghost" + Guid.NewGuid().ToString("N")) + "/";
		public readonly int Port;
		readonly Process host;
		readonly StringBuilder output = new StringBuilder();
		readonly ManualResetEvent running = new ManualResetEvent(false);

		/// <summary>The Jet databases, laid from the scripts that ship with their parts where setup.sh lays them in the product folder.</summary>
		public static void LayDatabases(string dir)
		{
			foreach (string[] db in new[] { new[] { "014_MECConfigurationServices/config.sql", "EmailSecurity/Data/avapicfg.mdb" },
				new[] { "119_MailEssentialsConfiguration/db/antispam_config.sql", "Antispam/config.mdb" },
				new[] { "119_MailEssentialsConfiguration/db/config.sql", "config.mdb" } })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(dir + db[1]));
				using (Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", "\"" + dir + db[1] + "\" \".read " + Path.Combine(Root, db[0]) + "\"") { UseShellExecute = false }))
					sqlite.WaitForExit();
			}
		}

		public RemotingHostFixture()
		{
			foreach (string sub in new[] { "bin", "data", "transfers", "logs", "EmailSecurity/FailedMails" })
				Directory.CreateDirectory(Dir + sub);
			foreach (string file in new[] { "ML.Remoting.exe", "ML.Svc.dll", "LANDETRO.Common.dll", "MEC.Configuration.Base.dll", "MEC.Reporting.Base.dll" })
				File.Copy(Path.Combine(Root, "bin", file), Dir + "bin/" + file);

			LayDatabases(Dir);

			Port = FreePort();
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Root, "bin", "ML.Remoting.exe.config"));
			// The folder without its closing separator, as the host's ProductPath (.) names it.
			((XmlElement)config.SelectSingleNode("//appSettings/add[@key='ProductPath']")).SetAttribute("value", Dir.TrimEnd('/'));
			((XmlElement)config.SelectSingleNode("//appSettings/add[@key='SettingsDir']")).SetAttribute("value", Dir + "data/");
			// The quarantine store's data-access layers load from the built bin/ (its store lies in the folder).
			foreach (XmlElement dal in config.SelectNodes("//appSettings/add[contains(@key, 'DalAssemblyPath')]"))
				dal.SetAttribute("value", Path.Combine(Root, dal.GetAttribute("value")));
			// Logins of the machine's accounts are checked against this shadow file (the site tests write it).
			XmlElement shadow = (XmlElement)config.SelectSingleNode("//appSettings").AppendChild(config.CreateElement("add"));
			shadow.SetAttribute("key", "ShadowFile");
			shadow.SetAttribute("value", Dir + "data/shadow");
			// The suite folder is the product folder, as the service host's SuitePath (.) makes it: the databases laid above.
			XmlElement suitePath = (XmlElement)config.SelectSingleNode("//appSettings").AppendChild(config.CreateElement("add"));
			suitePath.SetAttribute("key", "SuitePath");
			suitePath.SetAttribute("value", Dir);
			// The patch checker (110) lists the patches of this product id from the patch check stand-in's list file.
			XmlElement patchProduct = (XmlElement)config.SelectSingleNode("//appSettings").AppendChild(config.CreateElement("add"));
			patchProduct.SetAttribute("key", "ProductPatchSysId");
			patchProduct.SetAttribute("value", "mailguard");
			((XmlElement)config.SelectSingleNode("//system.runtime.remoting//channel[@ref='tcp']")).SetAttribute("port", Port.ToString());
			foreach (XmlElement client in config.SelectNodes("//system.runtime.remoting//client/wellknown"))
				client.SetAttribute("url", client.GetAttribute("url").Replace(":8013/", ":" + Port + "/"));
			config.Save(Dir + "bin/ML.Remoting.exe.config");

			XmlDocument settings = new XmlDocument();
			settings.Load(Path.Combine(Root, "bin", "RSettings.xml"));
			foreach (XmlElement path in settings.SelectNodes("/RemotingSettings/Component/Path"))
				path.InnerText = Path.Combine(Root, path.InnerText);
			string monitor = Path.Combine(Root, "bin", "MEC.RemoteMonitor.dll");
			AddComponent(settings, true, Path.Combine(Root, "bin", "NoSuchComponent.dll"), "No.Such.Component", "Missing");
			AddComponent(settings, true, monitor, "MEC.RemoteMonitor.NoSuchType", "NoType");
			AddComponent(settings, true, Path.Combine(Root, "bin", "ML.Remoting.exe"), "ML.Remoting.Host", "NotAComponent");
			AddComponent(settings, false, monitor, "MEC.RemoteMonitor.RemotingMonitor", "DisabledMonitor");
			AddComponent(settings, true, Path.Combine(Root, "bin", "RSettings.xml"), "Not.An.Assembly", "NotManaged");
			settings.Save(Dir + "data/RSettings.xml");

			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Dir + "bin/ML.Remoting.exe\"");
			info.WorkingDirectory = Dir;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			// The client rows of the config name assemblies that the components load from the built bin/.
			info.EnvironmentVariables["MONO_PATH"] = Path.Combine(Root, "bin");
			info.EnvironmentVariables["AUTOPATCHCHK_LIST"] = Dir + "data/patches.txt";
			host = new Process();
			host.StartInfo = info;
			host.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
			{
				if (e.Data == null)
					return;
				lock (output)
					output.AppendLine(e.Data);
				if (e.Data.Contains("The host application is currently running"))
					running.Set();
			};
			host.Start();
			host.BeginOutputReadLine();
			if (!running.WaitOne(60000))
			{
				Dispose();
				throw new InvalidOperationException("The remoting host did not start:\n" + Output);
			}
		}

		public string Output
		{
			get { lock (output) return output.ToString(); }
		}

		/// <summary>A client proxy for the component published at the URI.</summary>
		public T Get<T>(string uri)
		{
			// The tcp client channel is the runtime's delay-loaded one (machine.config).
			T proxy = (T)Activator.GetObject(typeof(T), "tcp://127.0.0.1:" + Port + "/" + uri);
			Assert.True(RemotingServices.IsTransparentProxy(proxy));
			return proxy;
		}

		static void AddComponent(XmlDocument settings, bool enabled, string path, string type, string uri)
		{
			XmlElement row = settings.CreateElement("Component");
			foreach (string[] field in new[] { new[] { "Enabled", enabled ? "true" : "false" }, new[] { "Path", path }, new[] { "RemotableObject", type }, new[] { "URI", uri } })
				row.AppendChild(settings.CreateElement(field[0])).InnerText = field[1];
			settings.DocumentElement.AppendChild(row);
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			try
			{
				host.StandardInput.WriteLine();
				if (!host.WaitForExit(30000))
					host.Kill();
			}
			catch (InvalidOperationException)
			{
			}
			host.Dispose();
			try
			{
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}
	}

	[CollectionDefinition("Remoting host")]
	public class RemotingHostCollection : ICollectionFixture<RemotingHostFixture>
	{
	}
}
