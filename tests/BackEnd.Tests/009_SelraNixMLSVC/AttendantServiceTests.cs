using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ML.Svc;
using Xunit;

namespace BackEnd.Tests.AttendantService
{
	/// <summary>Runs the host the way the README starts it: mono bin/SelraNix.ML.SVC.exe, then Enter.</summary>
	[Collection("Cassini port")]
	public class AttendantServiceTests
	{
		internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));

		/// <summary>
		/// Enter is sent at once, or once a line holds waitFor (or the output ends; at most 60 s) and running has run.
		/// A host that has not ended 60 s later is killed and fails the test.
		/// </summary>
		internal static string RunHost(string productDir, string waitFor = null, Action running = null)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "bin", "SelraNix.ML.SVC.exe") + "\"");
			info.WorkingDirectory = productDir;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			StringBuilder output = new StringBuilder();
			ManualResetEvent seen = new ManualResetEvent(waitFor == null);
			using (Process host = new Process())
			{
				host.StartInfo = info;
				host.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
				{
					lock (output)
						output.AppendLine(e.Data);
					if (e.Data == null || e.Data.Contains(waitFor ?? ""))
						seen.Set();
				};
				host.Start();
				host.BeginOutputReadLine();
				seen.WaitOne(60000);
				if (running != null)
					running();
				try { host.StandardInput.WriteLine(); } catch (IOException) { }
				bool ended = host.WaitForExit(60000);
				if (!ended)
					host.Kill();
				host.WaitForExit();
				lock (output)
				{
					Assert.True(ended, "The host did not end on Enter:\n" + output);
					return output.ToString();
				}
			}
		}

		static string ProductWith(string plugins)
		{
			string dir = Path.Combine(Path.GetTempPath(), "svc" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "bin"));
			if (plugins != null)
				File.WriteAllText(Path.Combine(dir, "bin", "ASettings.xml"), "<AttendantSettings>" + plugins + "</AttendantSettings>");
			return dir;
		}

		static string Row(string path, string type)
		{
			return "<PlugIn><Path>" + path + "</Path><StartupObject>" + type + "</StartupObject><Enabled>true</Enabled></PlugIn>";
		}

		[Fact]
		public void StartsTheListedPluginAndStopsOnEnter()
		{
			string output = RunHost(Root);
			Assert.Contains("Message id:1000 : The attendant service is starting.", output);
			Assert.Contains("Message id:1006 : Plugin Centralization started.", output);
			Assert.True(output.IndexOf("Press Enter") < output.IndexOf("Message id:3000"));
		}

		[Fact]
		public void MissingSettingsFileIsReported()
		{
			string output = RunHost(ProductWith(null));
			Assert.Contains("Error message id:1001 : Cannot load the plugin settings:", output);
		}

		[Fact]
		public void EachPluginFailureIsReportedAndTheOthersRun()
		{
			string tests = typeof(AttendantServiceTests).Assembly.Location;
			string order = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string dir = ProductWith(
				Row("nowhere.dll", "X.Y") +
				Row(tests, "No.Such.Type") +
				Row(tests, typeof(NotAPlugin).FullName) +
				Row(tests, typeof(InitFails).FullName) +
				Row(tests, typeof(StartFails).FullName) +
				Row(tests, typeof(StartThrows).FullName) +
				Row(tests, typeof(FirstPlugin).FullName) +
				Row(tests, typeof(SecondPlugin).FullName) +
				"<PlugIn><Path>" + tests + "</Path><StartupObject>" + typeof(InitFails).FullName + "</StartupObject><Enabled>false</Enabled></PlugIn>");
			File.WriteAllText(Path.Combine(dir, "order.txt"), "");

			string output = RunHost(dir);

			Assert.Contains("Warning message id:1002 : Plugin assembly not found:", output);
			Assert.Contains("Warning message id:1002 : Type No.Such.Type not found", output);
			Assert.Contains("Warning message id:1002 : Type " + typeof(NotAPlugin).FullName + " in assembly", output);
			Assert.Equal(1, Count(output, "Warning message id:1003 : Plugin InitFails could not be initialized."));
			Assert.Contains("Warning message id:1004 : Plugin StartFails could not be started.", output);
			Assert.Contains("Error message id:1005 : Unexpected error: start failed", output);
			Assert.Contains("Plugin First started.", output);
			Assert.Equal("Second stopped\nFirst stopped\n", File.ReadAllText(Path.Combine(dir, "order.txt")));
		}

		// a plugin whose Stop fails and leaves it faulty does not keep the earlier plugins from stopping
		[Fact]
		public void APluginWhoseStopFailsFaultyDoesNotKeepTheEarlierOnesFromStopping()
		{
			string tests = typeof(AttendantServiceTests).Assembly.Location;
			string dir = ProductWith(Row(tests, typeof(FirstPlugin).FullName) + Row(tests, typeof(StopBreaks).FullName));
			File.WriteAllText(Path.Combine(dir, "order.txt"), "");

			RunHost(dir);

			Assert.Equal("First stopped\n", File.ReadAllText(Path.Combine(dir, "order.txt")));
		}

		static int Count(string text, string part)
		{
			int n = 0;
			for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1))
				n++;
			return n;
		}
	}

	public class NotAPlugin : MarshalByRefObject { }

	public class TestPlugin : MarshalByRefObject, IServicePlugin
	{
		public virtual string GetPluginName() { return GetType().Name; }
		public virtual bool Init(IServiceHost host) { return true; }
		public virtual bool Start() { return true; }
		public virtual void Stop() { File.AppendAllText("order.txt", GetPluginName() + " stopped\n"); }
	}

	public class InitFails : TestPlugin { public override bool Init(IServiceHost host) { return false; } }
	public class StartFails : TestPlugin { public override bool Start() { return false; } }
	public class StartThrows : TestPlugin { public override bool Start() { throw new InvalidOperationException("start failed"); } }
	public class FirstPlugin : TestPlugin { public override string GetPluginName() { return "First"; } }
	public class SecondPlugin : TestPlugin { public override string GetPluginName() { return "Second"; } }
	public class StopBreaks : TestPlugin
	{
		bool broken;
		public override string GetPluginName() { if (broken) throw new InvalidOperationException("broken"); return "StopBreaks"; }
		public override void Stop() { broken = true; throw new InvalidOperationException("stop failed"); }
	}
}
