using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.InstallerActions;
using FirebirdSql.Data.FirebirdClient;
using MailEssentials.Configuration;
using Xunit;

namespace BackEnd.Tests.ReportsMigration
{
	/// <summary>
	/// The reports migration as the README starts it (mono bin/ReportsMigration.exe old.mdb) on an old reports database
	/// laid from 033's script: it copies and compacts the database (ODBC installer stand-in) and submits each message to
	/// the reporting queue of the product folder; then, from the program's start with reporting on (Firebird,
	/// Data/REPORTS.FDB), the reporting activity (018) writes them into the reporting database.
	/// </summary>
	[Collection("Program start")]
	public class ReportsMigrationTests
	{
		[Fact]
		public void OldMessagesGoThroughTheReportingQueueIntoTheReportingDatabase()
		{
			string root = AttendantServiceTests.Root;
			string queue = Path.Combine(root, "MiddleQueue", "landetromereportq"), reports = Path.Combine(root, "Data", "REPORTS.FDB");
			bool hadReports = File.Exists(reports);
			int queued = Directory.Exists(queue) ? Directory.GetFiles(queue).Length : 0;
			string output = Migrate("oldreports");

			Assert.Contains("CompactAccessDb - Success = [True]", output);
			Assert.Contains("Emails Processed: 3 of 3", output);
			Assert.Equal(queued + 3, Directory.GetFiles(queue).Length);

			using (IConfiguration configuration = ConfigurationFactory.Open(root))
				configuration.Reporting.IsEnabled = true;
			try
			{
				// the activity takes the items off its queue and writes them: wait until the queue is empty (at most a minute)
				AttendantServiceTests.RunHost(root, "Plugin ReportingActivity started.", () =>
				{
					for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end && Directory.GetFiles(queue).Length + Directory.GetFiles(queue + ".inflight").Length > 0; )
						Thread.Sleep(500);
				});
				using (var connection = new FbConnection(new FbConnectionStringBuilder { Database = reports, UserID = "SYSDBA", Password = "masterkey", ServerType = FbServerType.Embedded, Pooling = false }.ToString()))
				{
					connection.Open();
					Func<string, string> one = sql => { using (var c = new FbCommand(sql, connection)) return Convert.ToString(c.ExecuteScalar()); };
					Assert.Equal("3", one("SELECT COUNT(*) FROM \"meces_processed\" WHERE \"uniqueguid\" STARTING WITH '{0A000000-0000-0000-0000-00000000000'"));
					Assert.Equal("Blocked by the SPF check", one("SELECT b.\"blockreason\" FROM \"meces_spam\" s JOIN \"meces_blockreasons\" b ON b.\"id\" = s.\"blockreasonid\" WHERE s.\"uniqueguid\" = '{0A000000-0000-0000-0000-000000000002}'"));
					Assert.Equal("EICAR-Test-File", one("SELECT b.\"blockreason\" FROM \"meces_malware\" m JOIN \"meces_blockreasons\" b ON b.\"id\" = m.\"blockreasonid\" WHERE m.\"uniqueguid\" = '{0A000000-0000-0000-0000-000000000003}'"));
				}
			}
			finally
			{
				using (IConfiguration configuration = ConfigurationFactory.Open(root))
					configuration.Reporting.IsEnabled = false;
				if (!hadReports)
					File.Delete(reports);
			}
		}

		[Fact]
		public void AnEmailWithoutSenderOrRecipientRowsIsMigratedWithTheOthers()
		{
			string queue = Path.Combine(AttendantServiceTests.Root, "MiddleQueue", "landetromereportq");
			string[] queued = Directory.Exists(queue) ? Directory.GetFiles(queue) : new string[0];
			string output = Migrate("oldreports-nousers",
				"INSERT INTO meces_processed VALUES ('{0B000000-0000-0000-0000-000000000004}', '2011-03-03 08:00:00', 'No users', '<m4@example.test>', 512, 1)");
			string[] added = Directory.GetFiles(queue).Except(queued).ToArray();
			foreach (string item in added) // the reporting activity is not run here: the items are taken off again
				File.Delete(item);

			Assert.Contains("Emails Processed: 4 of 4", output);
			Assert.Equal(4, added.Length);
		}

		// Lays an old reports database from 033's script (and the given rows), runs the migration on it as the README
		// starts it (mono bin/ReportsMigration.exe old.mdb) and returns its output.
		static string Migrate(string name, string rows = null)
		{
			string root = AttendantServiceTests.Root, db = Path.Combine(Path.GetTempPath(), name + Process.GetCurrentProcess().Id + ".mdb");
			CustomActionTests.Sqlite(db, ".read " + Path.Combine(root, "033_ReportsMigration", "db", "oldreports.sql"));
			if (rows != null)
				CustomActionTests.Sqlite(db, rows);
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "bin", "ReportsMigration.exe") + "\" \"" + db + "\"")
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = Path.GetTempPath() };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			psi.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out"; // its log is trace output
			using (var p = Process.Start(psi))
			{
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				File.Delete(db);
				return output;
			}
		}
	}
}
