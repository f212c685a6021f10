using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace BackEnd.Tests.TroubleShooterCore
{
	/// <summary>
	/// Runs the log collector example (the core's Generator, as the log collector UI drives it) as its own process from
	/// bin/, where Compressor.exe is, over a ProductModel file: two product logs, the output of one process, and a copy
	/// whose folder is missing.
	/// </summary>
	public class LogCollectorTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "lc" + Guid.NewGuid().ToString("N"));

		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		static string Bin => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(LogCollectorTests).Assembly.CodeBase).LocalPath), "..", "..", "..", "bin"));

		[Fact]
		public void CollectsFilesAndProcessOutputIntoTheArchive()
		{
			string product = Path.Combine(dir, "product"), target = Path.Combine(dir, "Support");
			Directory.CreateDirectory(Path.Combine(product, "Logs"));
			File.WriteAllText(Path.Combine(product, "Logs", "a.log"), "first");
			File.WriteAllText(Path.Combine(product, "Logs", "b.log"), "second");
			string output = Collect(
				"<ExternalProcesses>" +
				"<ExternalProcess Name='echo' File='echo.txt' IsEnabled='true' Command='echo' Parameters='process-output' IsOutputStreamed='true' />" +
				"</ExternalProcesses><FileCopyProcesses>" +
				"<FileCopy Name='Logs' Folder='Logs' IsEnabled='true' SourceFolder='Logs' IsProductFilesCopy='true'><IncludeFiles><Include>*.log</Include></IncludeFiles></FileCopy>" +
				"<FileCopy Name='Old' Folder='Old' IsEnabled='true' SourceFolder='OldLogs' IsProductFilesCopy='true'><IncludeFiles><Include>*.log</Include></IncludeFiles></FileCopy>" +
				"</FileCopyProcesses>");

			Assert.Contains("WARN " + Path.Combine(product, "OldLogs") + " doesn't exist, skipping copy.", output);
			using (var archive = ZipFile.OpenRead(target + ".zip"))
			{
				var names = archive.Entries.Where(e => e.Length > 0).Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n, StringComparer.Ordinal).ToArray();
				Assert.Equal(new[] { "Logs/a.log", "Logs/b.log", "echo.txt" }, names);
				using (var r = new StreamReader(archive.GetEntry("echo.txt").Open()))
					Assert.Contains("process-output", r.ReadToEnd());
			}
		}

		// Runs the example over a model of the given task lists, with product/ as install path and Support/ as target;
		// returns its output.
		string Collect(string tasks, Action<ProcessStartInfo> setup = null)
		{
			Directory.CreateDirectory(Path.Combine(dir, "product"));
			string config = Path.Combine(dir, "model.xml");
			File.WriteAllText(config, "<ProductModel>" + tasks + "<TargetFolder>" + Path.Combine(dir, "Support") + "</TargetFolder><InstallPath>" + Path.Combine(dir, "product") + "</InstallPath></ProductModel>");
			var psi = new ProcessStartInfo("mono", "LogCollectorExample.exe \"" + config + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Bin };
			setup?.Invoke(psi);
			using (var p = Process.Start(psi))
			{
				var output = p.StandardOutput.ReadToEndAsync();
				bool ended = p.WaitForExit(60000);
				if (!ended)
					p.Kill();
				Assert.True(ended, "the collector hangs");
				Assert.True(p.ExitCode == 0, output.Result);
				return output.Result;
			}
		}

		[Fact]
		public void CollectsAProcessThatWritesMuchToStandardError()
		{
			Collect("<ExternalProcesses><ExternalProcess Name='sh' File='sh.txt' IsEnabled='true' Command='sh' Parameters='-c &quot;seq 30000 &gt;&amp;2; echo process-output&quot;' IsOutputStreamed='true' /></ExternalProcesses>");
			string text = File.ReadAllText(Path.Combine(dir, "Support", "sh.txt"));
			Assert.Contains("process-output", text);
			Assert.Contains("30000", text);
		}

		[Fact]
		public void RecursiveCopyKeepsTheFilesOfSubfolders()
		{
			Directory.CreateDirectory(Path.Combine(dir, "product", "Logs", "old"));
			File.WriteAllText(Path.Combine(dir, "product", "Logs", "old", "c.log"), "third");
			Collect("<FileCopyProcesses><FileCopy Name='Logs' Folder='Logs' IsEnabled='true' SourceFolder='Logs' Recursive='true' IsProductFilesCopy='true'><IncludeFiles><Include>*.log</Include></IncludeFiles></FileCopy></FileCopyProcesses>");
			Assert.Equal("third", File.ReadAllText(Path.Combine(dir, "Support", "Logs", "old", "c.log")));
		}

		[Fact]
		public void CopiesInstallLogsFromATempFolderOfAnotherName()
		{
			string setup = Path.Combine(dir, "setup");
			Directory.CreateDirectory(setup);
			File.WriteAllText(Path.Combine(setup, "install.log"), "installed");
			Collect("<FileCopyProcesses><FileCopy Name='Setup' Folder='Setup' IsEnabled='true' SourceFolder='%TEMP%'><IncludeFiles><Include>*.log</Include></IncludeFiles></FileCopy></FileCopyProcesses>",
				psi => psi.EnvironmentVariables["TEMP"] = setup);
			Assert.Equal("installed", File.ReadAllText(Path.Combine(dir, "Support", "Setup", "install.log")));
		}
	}
}
