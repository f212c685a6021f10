using System;
using System.IO;
using SelraNix.ML.AST.WdPFolders.Core;
using Xunit;

namespace BackEnd.Tests.PFTrainingCore
{
	/// <summary>
	/// The public-folder training settings (085) over a copy of the anti-spam database that setup lays
	/// (Antispam/config.mdb, a fresh install: training off, time-out 30, no WebDAV server).
	/// </summary>
	public class ConfigDBUtilitiesTests : IDisposable
	{
		readonly string db = Path.Combine(Path.GetTempPath(), "pft" + Guid.NewGuid().ToString("N") + ".mdb");
		readonly string connection;

		class Settings : PFTSettingsBase { }

		public ConfigDBUtilitiesTests()
		{
			File.Copy(Path.Combine(AttendantService.AttendantServiceTests.Root, "Antispam", "config.mdb"), db);
			connection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + db;
		}

		public void Dispose()
		{
			File.Delete(db);
		}

		[Fact]
		public void SettingsAreReadAndATrainedSenderIsWhitelistedOnce()
		{
			Settings settings = new Settings();
			ConfigDBUtilities.LoadSettings(settings, connection);
			Assert.False(settings.enabled);
			Assert.Equal(30, settings.timeout);
			Assert.Empty(settings.localdomains);

			Assert.True(ConfigDBUtilities.AddWhitelist("friend@partner.test", 1, connection));
			Assert.False(ConfigDBUtilities.AddWhitelist("friend@partner.test", 1, connection)); // listed already
			Assert.False(ConfigDBUtilities.AddBlacklist("*@spam.test", 1, connection));          // no wildcards
			Assert.True(ConfigDBUtilities.CheckList("antispam2_whitelist", "friend@partner.test", connection));
		}

		[Fact]
		public void WithoutAWebDavSettingsRowTheTrainingSettingsAreStillRead()
		{
			using (var db = new Microsoft.Jet.OLEDB.OleDbConnection(connection))
			using (var cmd = new Microsoft.Jet.OLEDB.OleDbCommand("DELETE FROM webdav_settings", db))
			{
				db.Open();
				cmd.ExecuteNonQuery();
			}
			Settings settings = new Settings();
			ConfigDBUtilities.LoadSettings(settings, connection);
			Assert.Equal(30, settings.timeout);
		}
	}
}
