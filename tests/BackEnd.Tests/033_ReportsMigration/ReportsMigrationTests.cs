using System.Diagnostics;
using System.IO;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.InstallerActions;
using Xunit;

namespace BackEnd.Tests.ReportsMigration
{
	/// <summary>
	/// The reports migration as the README starts it (mono bin/ReportsMigration.exe old.mdb) on an old reports database
	/// laid from 033's script: it reads registrykey.ini of the product folder (the folder above its own), opens its writer
	/// on the reporting queue in that folder's MiddleQueue, copies the database and drops its relationships; it stops
	/// at the compaction, whose ODBC installer and kernel32 calls this machine lacks.
	/// </summary>
	public class ReportsMigrationTests
	{
		[Fact]
		public void OpensTheReportingQueueOfTheProductFolder_AndStopsAtTheCompaction()
		{
			string root = AttendantServiceTests.Root, db = Path.Combine(Path.GetTempPath(), "oldreports" + Process.GetCurrentProcess().Id + ".mdb");
			CustomActionTests.Sqlite(db, ".read " + Path.Combine(root, "033_ReportsMigration", "db", "oldreports.sql"));
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "bin", "ReportsMigration.exe") + "\" \"" + db + "\"")
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Path.GetTempPath() };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out"; // its log is trace output
			string output;
			using (var p = Process.Start(psi))
			{
				p.StandardInput.Close();
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			File.Delete(db);

			Assert.Contains("ReportsMigration: INFO: Product Path : " + root + "/", output);
			Assert.Contains("ReportsMigration: INFO: Initializing MiddleMan...ok", output);
			Assert.True(Directory.Exists(Path.Combine(root, "MiddleQueue", "landetromereportq")));
			Assert.Contains("Dropping relationships...\nCompacting DB...", output.Replace("\r", ""));
			Assert.Contains("System.EntryPointNotFoundException: GetShortPathName", output);
		}
	}
}
