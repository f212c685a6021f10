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

		internal static string Sqlite(string db, string sql)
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
		public void UserModeUpgradeMergesTheOldUserTableIntoTheUserListAndMovesTheRulesUsers()
		{
			string dir = Path.Combine(Path.GetTempPath(), "usermode" + Process.GetCurrentProcess().Id);
			string data = Path.Combine(dir, "mec", "EmailSecurity", "Data");
			Directory.CreateDirectory(data);
			Directory.CreateDirectory(Path.Combine(dir, "msec", "Data"));
			string root = AttendantServiceTests.Root;
			Sqlite(Path.Combine(data, "userlist.mdb"), ".read " + Path.Combine(root, "114_MECReportingGenerator", "db", "userlist.sql"));
			Sqlite(Path.Combine(data, "userlist.mdb"), "INSERT INTO usertable VALUES ('1', 'ann@example.test'), ('5', 'dave@example.test');");
			Sqlite(Path.Combine(data, "avapicfg.mdb"), ".read " + Path.Combine(root, "014_MECConfigurationServices", "config.sql"));
			Sqlite(Path.Combine(data, "avapicfg.mdb"), "INSERT INTO tb_ruleusers (userid, ruletype, ruleid) VALUES ('7', 'contcheck', 'r1'), ('5', 'contcheck', 'r2');");
			// the old product's user table: ann under another id, bob new, carol under an id the new list gives dave
			Sqlite(Path.Combine(dir, "msec", "Data", "userlist.mdb"), "CREATE TABLE usertable (id TEXT PRIMARY KEY, mail TEXT); INSERT INTO usertable VALUES ('7', 'ann@example.test'), ('2', 'bob@example.test'), ('5', 'carol@example.test');");

			string output;
			Assert.Equal(0, Run("UserMode.Upgrade \"CustomActionData=MEPath=" + dir + "/me;MEMode=ADO;MSECPath=" + dir + "/msec;MSECMode=ADO;MECPath=" + dir + "/mec;MECMode=2\"", out output));
			Assert.Contains("umu.Upgrade() returned True", output);
			string guid = Sqlite(Path.Combine(data, "userlist.mdb"), "SELECT id FROM usertable WHERE mail = 'carol@example.test'");
			Assert.Equal(36, guid.Length);
			Assert.Equal("1|ann@example.test\n2|bob@example.test\n5|dave@example.test", Sqlite(Path.Combine(data, "userlist.mdb"), "SELECT * FROM usertable WHERE id <> '" + guid + "' ORDER BY id"));
			Assert.Equal("1|r1\n" + guid + "|r2", Sqlite(Path.Combine(data, "avapicfg.mdb"), "SELECT userid, ruleid FROM tb_ruleusers ORDER BY ruleid"));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void UserModeUpgradeFromTwoDirectoryModeProductsToSmtpModeRemovesTheUsersOfBoth()
		{
			string dir = Path.Combine(Path.GetTempPath(), "usermodead" + Process.GetCurrentProcess().Id);
			string data = Path.Combine(dir, "mec", "EmailSecurity", "Data");
			Directory.CreateDirectory(data);
			Directory.CreateDirectory(Path.Combine(dir, "mec", "Antispam"));
			string root = AttendantServiceTests.Root;
			// the old anti-spam product's users: one remote commands user, no disclaimers or mail monitoring profiles
			Sqlite(Path.Combine(dir, "mec", "Antispam", "config.mdb"), "CREATE TABLE adbr_users (id INTEGER); INSERT INTO adbr_users VALUES (1); CREATE TABLE Disclaimers (id INTEGER, displayname TEXT); CREATE TABLE disclaimers_exclusions (id INTEGER);"
				+ " CREATE TABLE mm_sender_exclude (profile_id INTEGER, object_type INTEGER); CREATE TABLE mm_recipient_exclude (profile_id INTEGER, object_type INTEGER);"
				+ " CREATE TABLE mm_rules (profile_id INTEGER, sender_object_type INTEGER, recipient_object_type INTEGER); CREATE TABLE mm_profiles (id INTEGER, displayname TEXT, object_type INTEGER);");
			// the old security product's rule users
			Sqlite(Path.Combine(data, "avapicfg.mdb"), ".read " + Path.Combine(root, "014_MECConfigurationServices", "config.sql"));
			Sqlite(Path.Combine(data, "avapicfg.mdb"), "INSERT INTO tb_contcheck (id, enabled) VALUES ('r1', 1); INSERT INTO tb_ruleusers (userid, ruletype, ruleid) VALUES ('7', 'contcheck', 'r1');");

			string output;
			Assert.Equal(0, Run("UserMode.Upgrade \"CustomActionData=MEPath=" + dir + "/me;MEMode=AD;MSECPath=" + dir + "/msec;MSECMode=AD;MECPath=" + dir + "/mec;MECMode=2\"", out output));
			Assert.Contains("umu.Upgrade() returned True", output);
			Assert.Equal("0", Sqlite(Path.Combine(dir, "mec", "Antispam", "config.mdb"), "SELECT COUNT(*) FROM adbr_users"));
			Assert.Equal("0", Sqlite(Path.Combine(data, "avapicfg.mdb"), "SELECT COUNT(*) FROM tb_ruleusers"));
			Assert.Equal("0", Sqlite(Path.Combine(data, "avapicfg.mdb"), "SELECT enabled FROM tb_contcheck WHERE id = 'r1'"));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ListServerDatabaseMovesIntoASubfolderTheNewInstallHasNotYet()
		{
			string dir = Path.Combine(Path.GetTempPath(), "listserv" + Process.GetCurrentProcess().Id);
			string oldDb = Path.Combine(dir, "old", "ListServer", "news.mdb");
			Directory.CreateDirectory(Path.GetDirectoryName(oldDb));
			Directory.CreateDirectory(Path.Combine(dir, "new"));
			File.WriteAllText(oldDb, "list");
			Sqlite(Path.Combine(dir, "new", "config.mdb"), "CREATE TABLE ls_settings (listid TEXT, dbpath TEXT); INSERT INTO ls_settings VALUES ('news', '" + oldDb + "');");

			string output;
			Assert.Equal(0, Run("MigrateListServerDatabase \"CustomActionData=AntispamPath=" + dir + "/new;OldMesInstallPath=" + dir + "/old/\"", out output));
			string newDb = Path.Combine(dir, "new", "ListServer", "news.mdb");
			Assert.True(File.Exists(newDb));
			Assert.False(File.Exists(oldDb));
			Assert.Equal(newDb, Sqlite(Path.Combine(dir, "new", "config.mdb"), "SELECT dbpath FROM ls_settings WHERE listid = 'news'"));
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
