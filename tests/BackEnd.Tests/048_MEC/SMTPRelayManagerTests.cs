using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BackEnd.Tests.MECUnicornLicSvc;
using Microsoft.Win32;
using ML.Svc;
using Xunit;

namespace BackEnd.Tests.SMTPRelayManager
{
	/// <summary>Runs the plug-in inside the product folder's domain, as the attendant host runs it beside registrykey.ini.</summary>
	public class PluginRunner : MarshalByRefObject
	{
		IServicePlugin plugin;

		public bool InitAndStart(IServiceHost host)
		{
			plugin = new MEC.SMTPRelayManager();
			return plugin.Init(host) && plugin.Start();
		}

		public void Stop() { plugin.Stop(); }
	}

	/// <summary>
	/// The relay manager (048) in a product folder of its own: registrykey.ini names the suite key, whose path
	/// holds smtprelay/smtprelay.exe (the relay stand-in) and whose Config\use_local_smtp is 1.
	/// </summary>
	public class SMTPRelayManagerTests : IDisposable
	{
		static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin"));
		readonly string dir = Path.Combine(Path.GetTempPath(), "smtprelay" + Guid.NewGuid().ToString("N"));
		readonly string key = @"SOFTWARE\BackEndTests\Suite" + Guid.NewGuid().ToString("N");
		AppDomain domain;

		public SMTPRelayManagerTests()
		{
			Directory.CreateDirectory(Path.Combine(dir, "smtprelay"));
			foreach (string file in new[] { "MEC.SMTPRelayManager.dll", "ML.Svc.dll", "MailEssentials.Logger.dll", "MEC.Configuration.Base.dll", "MEC.TicketManager.Base.dll", "MEC.RemotingActivator.dll", "smtprelay/smtprelay.exe" })
				File.Copy(Path.Combine(Bin, file), Path.Combine(dir, file));
			File.Copy(typeof(PluginRunner).Assembly.Location, Path.Combine(dir, "BackEnd.Tests.dll"));
			File.WriteAllText(Path.Combine(dir, "registrykey.ini"), "[registrykey]\nsuitekey=" + key + "\n");
			using (RegistryKey suite = Registry.LocalMachine.CreateSubKey(key))
				suite.SetValue("path", dir);
			using (RegistryKey config = Registry.LocalMachine.CreateSubKey(key + @"\Config"))
				config.SetValue("use_local_smtp", 1);
		}

		public void Dispose()
		{
			if (domain != null)
				AppDomain.Unload(domain);
			Registry.LocalMachine.DeleteSubKeyTree(key, false);
			Directory.Delete(dir, true);
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static bool Greets(int port, int seconds)
		{
			for (DateTime until = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < until; Thread.Sleep(500))
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", port))
					using (StreamReader reader = new StreamReader(client.GetStream()))
						if ((reader.ReadLine() ?? "").StartsWith("220 ")) // a relay closing at once (port taken) sends no line
							return true;
				}
				catch (SocketException) { }
				catch (IOException) { }
			}
			return false;
		}

		/// <summary>The relays this test's manager started: the live processes running our folder's smtprelay.exe.</summary>
		int[] Relays()
		{
			string exe = Path.Combine(dir, "smtprelay", "smtprelay.exe");
			return Directory.GetDirectories("/proc").Select(p => Path.GetFileName(p)).Where(p => p.All(char.IsDigit))
				.Where(p => { try { return File.ReadAllText("/proc/" + p + "/cmdline").Contains(exe); } catch (IOException) { return false; } catch (UnauthorizedAccessException) { return false; } })
				.Select(int.Parse).ToArray();
		}

		/// <summary>Kills the relays this test's manager started; answers their process ids.</summary>
		int[] KillRelays()
		{
			int[] pids = Relays();
			foreach (int pid in pids)
			{
				try { System.Diagnostics.Process.GetProcessById(pid).Kill(); }
				catch (ArgumentException) { }
				catch (InvalidOperationException) { }
			}
			return pids;
		}

		[Fact]
		public void Start_RunsTheRelayOnItsIni_AndTheMonitorStartsItAgainOnceKilled()
		{
			int port = FreePort();
			File.WriteAllText(Path.Combine(dir, "smtprelay", "smtprelay.ini"), "hostname = relay.test\nlisten = 127.0.0.1:" + port + "\nmail_path = mail\n");
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = dir + "/" };
			domain = AppDomain.CreateDomain("product", null, setup);
			PluginRunner runner = (PluginRunner)domain.CreateInstanceFromAndUnwrap(Path.Combine(dir, "BackEnd.Tests.dll"), typeof(PluginRunner).FullName);
			RecordingHost host = new RecordingHost();
			try
			{
				Assert.True(runner.InitAndStart(host));
				Assert.True(Greets(port, 30));
				// The back end is not reachable from here: the ini stays as it is and the failure is reported.
				Assert.Contains(host.Lines, l => l.StartsWith("exception SMTPRelayManager"));

				int[] killed = KillRelays();
				Assert.NotEmpty(killed);
				// The monitor checks every 30 seconds, so it may start the relay again at once: a new process serves.
				Assert.True(Greets(port, 45));
				int[] running = Relays();
				Assert.NotEmpty(running);
				Assert.Empty(running.Intersect(killed));
			}
			finally
			{
				runner.Stop();
				// Under Mono the manager finds no relay by process name; one it lost track of is ended here.
				KillRelays();
			}
		}

		[Fact]
		public void KillProcessesByPattern_EndsOnlyRelaysWhoseNameHasThePattern()
		{
			// A native program under the relay's name: the stand-in runs as "mono", which no name check sees.
			string relay = Path.Combine(dir, "smtprelay", "smtprelay");
			File.Copy("/bin/sleep", relay);
			using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(relay, "60") { UseShellExecute = false }))
			{
				try
				{
					Assert.Equal(0, MEC.Utils.KillProcessesByPattern("pop3"));
					Assert.False(process.WaitForExit(500));
					Assert.Equal(1, MEC.Utils.KillProcessesByPattern("smtp"));
					Assert.True(process.WaitForExit(5000));
				}
				finally
				{
					if (!process.HasExited)
						process.Kill();
				}
			}
		}
	}
}
