using System;
using System.Diagnostics;
using System.IO;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.LogsFDBCreator
{
	/// <summary>
	/// Runs LogsFDBCreator.exe as the installer does, from a folder beside the test's Data folder (it creates
	/// &lt;parent of its folder&gt;/Data/LOGS.FDB), then the configuration back end, whose product folder is the
	/// test's, writes and reads the e-mail log in it.
	/// </summary>
	public class LogsFDBCreatorTests : BackEnd.Tests.RemotingHelper.HelperOnOwnFolder
	{
		static readonly string TestBin = AppDomain.CurrentDomain.BaseDirectory;
		static readonly string Db = Path.Combine(TestBin, "Data", "LOGS.FDB");
		readonly string tools = Path.Combine(TestBin, "fdbtool" + Guid.NewGuid().ToString("N"));

		public LogsFDBCreatorTests()
		{
			string bin = Path.GetFullPath(Path.Combine(TestBin, "..", "..", "..", "bin"));
			Directory.CreateDirectory(tools);
			Directory.CreateDirectory(Path.GetDirectoryName(Db));
			foreach (string f in Directory.GetFiles(bin))
			{
				string name = Path.GetFileName(f);
				if (name.StartsWith("LogsFDBCreator.") || name.StartsWith("FirebirdSql.") || name.StartsWith("System."))
					File.Copy(f, Path.Combine(tools, name));
			}
			File.Delete(Db);
		}

		public override void Dispose()
		{
			File.Delete(Db);
			File.Delete(Db + ".bak");
			Directory.Delete(tools, true);
			base.Dispose();
		}

		string Run(string lang = null)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(tools, "LogsFDBCreator.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
			if (lang != null)
				psi.EnvironmentVariables["LANG"] = lang;
			using (var p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
				return output;
			}
		}

		[Fact]
		public void CreatesTheLogDatabaseThatTheBackEndWritesAndASecondRunKeepsIt()
		{
			Assert.Contains("Schema added", Run());
			Assert.True(File.Exists(Db));

			_helper.InsertLogItem(new EmailLog { MessageId = "<m1@example.com>", Sender = "a@example.com", Recipient = "b@example.org", Subject = "hello", ScanResult = SCANRESULT.Spam, ScanDirection = SCANDIRECTION.INBOUND });
			var filter = new EmailFilters { Sender = "A@EXAMPLE" };
			Assert.Equal(1, _helper.GetFilteredLogsCount(filter));
			EmailLog log = _helper.GetFilteredLogs(filter, 1, 10, "LOGS.ID", "ASC")[0];
			Assert.Equal("hello", log.Subject);

			// the file holds the latest schema version: nothing is migrated or recreated, the entry stays
			string second = Run();
			Assert.DoesNotContain("Schema added", second);
			Assert.DoesNotContain("migrated", second);
			Assert.False(File.Exists(Db + ".bak"));
			Assert.Equal(1, _helper.GetFilteredLogsCount(filter));
		}

		[Fact]
		public void MigratesADatabaseOlderThanFourInPlaceAndKeepsItsEntries()
		{
			Run();
			_helper.InsertLogItem(new EmailLog { MessageId = "<m2@example.com>", Sender = "c@example.com", Recipient = "d@example.org", Subject = "old", ScanResult = SCANRESULT.Spam, ScanDirection = SCANDIRECTION.INBOUND });
			using (var c = new FirebirdSql.Data.FirebirdClient.FbConnection("Database=" + Db + ";User=SYSDBA;Password=masterkey;ServerType=1;Pooling=false"))
			{
				c.Open();
				new FirebirdSql.Data.FirebirdClient.FbCommand("ALTER TABLE LOGS DROP DKIMSIGNED", c).ExecuteNonQuery();
				new FirebirdSql.Data.FirebirdClient.FbCommand("UPDATE VERSION SET DBVERSION = '3.0'", c).ExecuteNonQuery();
			}

			Assert.Contains("migrated", Run());
			Assert.Equal(1, _helper.GetFilteredLogsCount(new EmailFilters { Sender = "c@example" }));
		}

		[Fact]
		public void ADatabaseCreatedUnderADecimalCommaCultureIsKeptByARunUnderAnother()
		{
			Assert.Contains("Schema added", Run("de_DE.UTF-8"));
			_helper.InsertLogItem(new EmailLog { MessageId = "<m3@example.com>", Sender = "e@example.com", Recipient = "f@example.org", Subject = "kept", ScanResult = SCANRESULT.Spam, ScanDirection = SCANDIRECTION.INBOUND });

			string second = Run("C");
			Assert.DoesNotContain("Schema added", second);
			Assert.DoesNotContain("migrated", second);
			Assert.Equal(1, _helper.GetFilteredLogsCount(new EmailFilters { Sender = "e@example" }));
		}
	}
}
