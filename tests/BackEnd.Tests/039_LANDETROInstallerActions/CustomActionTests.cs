using System.Diagnostics;
using System.IO;
using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.InstallerActions
{
	/// <summary>
	/// Runs custom actions of LANDETRO.Installer.Actions through the example host
	/// (bin/CustomActionHost.exe), which does the installer's part over the msi.dll stand-in.
	/// </summary>
	public class CustomActionTests
	{
		static int Run(string args, out string output)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AttendantServiceTests.Root, "bin", "CustomActionHost.exe") + "\" " + args)
				{ UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		static string Sqlite(string db, string sql)
		{
			var psi = new ProcessStartInfo("sqlite3", "\"" + db + "\" \"" + sql + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		[Fact]
		public void AutopurgeMigratorCopiesTheOldRetentionSettingsWithAtLeastOneDay()
		{
			string dir = Path.Combine(Path.GetTempPath(), "autopurge" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(Path.Combine(dir, "EmailSecurity", "Data"));
			Directory.CreateDirectory(Path.Combine(dir, "Antispam"));
			string root = AttendantServiceTests.Root;
			Sqlite(Path.Combine(dir, "EmailSecurity", "Data", "avapicfg.mdb"), ".read " + Path.Combine(root, "014_MECConfigurationServices", "config.sql"));
			Sqlite(Path.Combine(dir, "config.mdb"), ".read " + Path.Combine(root, "119_MailEssentialsConfiguration", "db", "config.sql"));
			// the old anti-spam database kept the reporting retention in its own dledb table
			Sqlite(Path.Combine(dir, "Antispam", "config.mdb"), "CREATE TABLE dledb (id INTEGER, EnableRetention INTEGER, RetentionPeriod INTEGER); INSERT INTO dledb VALUES (1, 1, 0);");

			string output;
			Assert.Equal(0, Run("MigrateRepAutopurge \"CustomActionData=InstallDir=" + dir + "\"", out output));
			Assert.Contains("Reading reporting autopurge settings from AS db", output);
			Assert.Equal("1|1", Sqlite(Path.Combine(dir, "config.mdb"), "SELECT EnableRetention, RetentionPeriod FROM dledb WHERE id=1"));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ActionsReadPropertiesWriteThemBackAndLogAndAMissingPropertyFails()
		{
			string output;
			Assert.Equal(0, Run("ComputeExchange2025Managed EXCHANGE_MAJOR_VER=15 EXCHANGE_MINOR_VER=2 EXCHANGE_MAILBOX_VER=15.2.2562.17 EXCHANGE2025", out output));
			Assert.Contains("EXCHANGE2025 = 1", output);
			Assert.Contains("Detected SE via property EXCHANGE_MAILBOX_VER=15.2.2562.17", output);

			// an older build is no Exchange SE: the property stays unset
			Assert.Equal(0, Run("ComputeExchange2025Managed EXCHANGE_MAJOR_VER=15 EXCHANGE_MINOR_VER=2 EXCHANGE_MAILBOX_VER=15.2.1544.4 EXCHANGE2025", out output));
			Assert.Contains("EXCHANGE2025 = \n", output.Replace("\r", ""));

			// the shortcut action needs targetpath in its CustomActionData
			Assert.Equal(1, Run("Shortcut.Create CustomActionData=savepath=/tmp/none.lnk", out output));
			Assert.Contains("Shortcut.Create: Failure", output);
		}
	}
}
