using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.AWL;
using MailEssentials.ControlLists.GWL;
using MailEssentials.ControlLists.Personal.Whitelist;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ControlLists;
using Microsoft.Win32;
using ML.Remoting;
using Xunit;

namespace BackEnd.Tests.RemotingHelper
{
	/// <summary>
	/// The configuration back end's settings kept in files, in the registry and in the helper
	/// itself (Microsoft 365, quarantine, web access list, imports, SMTP relay, templates, engine
	/// updates, log files), reached through IRemotingHelper on a helper initialized on a settings
	/// folder of its own. Members that end in Jet or Firebird are not called here.
	/// </summary>
	[Collection("RemotingHelper")]
	public class Ms365QuarantineListsAndUpdatesTests : HelperOnOwnFolder
	{
		[Fact]
		public void Ms365GraphSettingsSetAreReadBackWithTheSecretStoredEncrypted()
		{
			Assert.Null(_helper.GetMs365GraphSettings());

			_helper.SetMs365GraphSettings(new Ms365GraphSettings
			{
				IsEnabled = true,
				TenantId = "tenant-1",
				ClientId = "client-1",
				ClientSecret = "s3cret-value",
				SyncIntervalMinutes = 60,
				QuarantineMode = Ms365QuarantineMode.Microsoft365,
				GatewayPublicIPs = "203.0.113.10"
			});

			Ms365GraphSettings read = _helper.GetMs365GraphSettings();
			Assert.Equal("tenant-1", read.TenantId);
			Assert.Equal("s3cret-value", read.ClientSecret);
			Assert.Equal(Ms365QuarantineMode.Microsoft365, read.QuarantineMode);
			Assert.DoesNotContain("s3cret-value", File.ReadAllText(Path.Combine(_configDir, "Ms365GraphSettings.xml")));
		}

		[Fact]
		public void Ms365SyncStatePushedIsReadBack()
		{
			DateTime synced = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
			_helper.SetMs365GraphSyncState(new Ms365GraphSyncState
			{
				GraphDomains = new List<string> { "contoso.example" },
				LastErrorCode = Ms365GraphSyncErrorCodes.Ok,
				LastSuccessfulSyncUtc = synced
			});

			Ms365GraphSyncState state = _helper.GetMs365GraphSyncState();
			Assert.Equal(new[] { "contoso.example" }, state.GraphDomains);
			Assert.Equal(synced, state.LastSuccessfulSyncUtc.Value);
			Assert.Equal(DateTimeKind.Utc, state.LastSuccessfulSyncUtc.Value.Kind);
		}

		[Fact]
		public void SyncNowRequestIsRecordedWithItsTime()
		{
			DateTime before = DateTime.UtcNow;
			_helper.RequestMs365GraphSyncNow();

			DateTime? requested = _helper.GetMs365GraphSyncNowRequestUtc();
			Assert.True(requested.HasValue && requested.Value >= before && requested.Value <= DateTime.UtcNow);
		}

		[Fact]
		public void ExchangeOnlineScriptRefusesGatewayAddressesThatAreNotPublic()
		{
			InvalidOperationException ex = Assert.Throws<InvalidOperationException>(
				() => _helper.GenerateMs365PowerShellScript("10.0.0.1", Ms365QuarantineMode.MailEssentials));
			Assert.Contains("10.0.0.1", ex.Message);
		}

		[Fact]
		public void QuarantineSettingsSavedAreReadBackWithTheStoreMeasured()
		{
			string store = Path.Combine(_configDir, "spamstore");
			Directory.CreateDirectory(Path.Combine(store, "rawdata"));
			File.WriteAllBytes(Path.Combine(store, "rawdata", "item.eml"), new byte[2048]);

			QuarantineSettingsObj qs = new QuarantineSettingsObj();
			qs.GeneralSettings.EmailRetention = 21;
			qs.GeneralSettings.SpamQuarantineStoreFolder = store;
			qs.UserSettingsObj.SendUserQuarantineReports = true;
			qs.UserSettingsObj.SendUserQuarantineSchedule[2] = "000000001000000000000000";
			qs.UserSettingsObj.Emails = new List<EmailList> { new EmailList("user@contoso.example") };
			_helper.SaveQuarantineSettings(qs);

			QuarantineSettingsObj read = _helper.GetQuarantineSettings();
			Assert.Equal(21, read.GeneralSettings.EmailRetention);
			Assert.Equal("2.00 KB", read.GeneralSettings.QuarntineStoreSize);
			Assert.Equal("000000001000000000000000", _helper.GetQuarantineSettingsUserSettings().SendUserQuarantineSchedule[2]);
			Assert.Equal("user@contoso.example", read.UserSettingsObj.Emails.Single().EmailAddress);
			Assert.Equal("2.00 KB", _helper.GetSpamQuarantineStoreSize());
		}

		[Fact]
		public void QuarantineSettingsSavedWithoutStoreFolderKeepTheSavedFolder()
		{
			QuarantineSettingsObj first = new QuarantineSettingsObj();
			first.GeneralSettings.SpamQuarantineStoreFolder = Path.Combine(_configDir, "kept");
			_helper.SaveQuarantineSettings(first);

			QuarantineSettingsObj second = new QuarantineSettingsObj();
			second.GeneralSettings.EmailRetention = 5;
			_helper.SaveQuarantineSettings(second);

			QuarantineSettingsGeneralObj general = _helper.GetQuarantineSettingsGeneral();
			Assert.Equal(Path.Combine(_configDir, "kept"), general.SpamQuarantineStoreFolder);
			Assert.Equal(5, general.EmailRetention);
		}

		[Fact]
		public void AccessListSavedIsReadBackAndReportedAsUpdatedOnce()
		{
			UserManagement acl = new UserManagement(false);
			acl.AddUser("S-1-5-21-1-2-3-1001", "QuarAdmin", false);
			acl.AddRole("S-1-5-21-1-2-3-1001", "ReportingAdmin");
			_helper.SaveUserManagementObject(acl);

			Assert.True(_helper.AclXmlUpdated());
			Assert.False(_helper.AclXmlUpdated());

			UserManagement read = _helper.GetUserManagementObject();
			Assert.False(read.UsingActiveDirectory);
			Assert.Equal(new[] { "QuarAdmin", "ReportingAdmin" }, read.GetRoles("S-1-5-21-1-2-3-1001"));
		}

		[Fact]
		public void ImportOfAnEmptyFileOrOfAnotherFileTypeIsRefusedWithItsStatus()
		{
			Assert.Equal(ImportStatus.Idle, _helper.GetImportStatus(ItemInProgress.Blocklist).CurrentStatus);

			Assert.False(_helper.ImportBlockList(new byte[0], "xml"));
			Assert.Equal(ImportStatus.FileNotFound, _helper.GetImportStatus(ItemInProgress.Blocklist).CurrentStatus);

			Assert.False(_helper.ImportContentCheckSubjectList(Encoding.UTF8.GetBytes("word"), "{rule-1}", 0, "csv"));
			Assert.Equal(ImportStatus.InvalidFileType, _helper.GetImportStatus(ItemInProgress.ContentCheckSubjectList, "{rule-1}").CurrentStatus);
			Assert.Equal(ImportStatus.Idle, _helper.GetImportStatus(ItemInProgress.ContentCheckSubjectList, "{rule-2}").CurrentStatus);
		}

		private ImportStatusObj WaitForImport(ItemInProgress item, string ruleId)
		{
			ImportStatusObj status = null;
			for (int i = 0; i < 200; i++)
			{
				status = _helper.GetImportStatus(item, ruleId);
				if (status.CurrentStatus != ImportStatus.Progress)
					break;
				Thread.Sleep(50);
			}
			return status;
		}

		[Fact]
		public void PersonalWhitelistImportLandsInTheUsersListAndEndsDone()
		{
			string sid = "S-1-5-21-9-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			byte[] file = Encoding.UTF8.GetBytes("<xml><rs:data xmlns:rs='urn:x'><z:row xmlns:z='urn:y' entry='a@contoso.example'/>"
				+ "<z:row xmlns:z='urn:y' entry='b@contoso.example'/></rs:data></xml>");
			Assert.True(_helper.ImportPersonalWhitelist(file, sid));

			ImportStatusObj status = WaitForImport(ItemInProgress.PersonalWhitelist, sid);
			Assert.Equal(ImportStatus.Done, status.CurrentStatus);
			Assert.Equal(2, status.ProcessedItems);

			CPWL_DBHandler db = new CDBFactory(SetupType.ConfigurationUI).GetPersonalWhitelistDB();
			Assert.True(db.Init(_helper.GetAntispamDataPath() + Path.DirectorySeparatorChar));
			try
			{
				Assert.Equal(new[] { "a@contoso.example", "b@contoso.example" }, db.GetWhitelistedEmails(sid, 1, 10));
			}
			finally
			{
				db.UnInit();
			}
		}

		[Fact]
		public void GlobalWhitelistImportKeepsTypesAndIsCountedWithTheAutoWhitelistPerDomain()
		{
			string domain = "w" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".example";
			byte[] file = Encoding.UTF8.GetBytes("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'><rs:data>"
				+ "<z:row description='partner' entry='info@" + domain + "' type='3'/><z:row entry='*@" + domain + "' type='9'/></rs:data></xml>");
			Assert.True(_helper.ImportWhiteList(file, "xml"));

			ImportStatusObj status = WaitForImport(ItemInProgress.Whitelist, null);
			Assert.Equal(ImportStatus.Done, status.CurrentStatus);

			using (CGWL_DBHandler gwl = new CDBFactory(SetupType.WebApp).GetGlobalWhitelistDB())
			using (CAWL_DBHandler awl = new CDBFactory(SetupType.MailEssentials).GetAutoWhitelistDB())
			{
				Assert.True(gwl.Init(_helper.GetAntispamDataPath()));
				int found;
				List<GlobalWhitelist> rows = gwl.GetGlobalWhitelist(domain, 1, 10, out found);
				// a type the lists do not know is stored as "Check sender" (5)
				Assert.Equal(new[] { "info@" + domain + "|3|partner", "*@" + domain + "|5|" }, rows.Select(r => r.Email + "|" + r.Type + "|" + r.Description));

				Assert.True(awl.Init(_helper.GetAntispamDataPath()));
				awl.Add(new List<AutoWhitelist> { new AutoWhitelist("friend@" + domain) });
			}

			WhitelistBlocklistDomainObj stats = _helper.GetWhiteListAndAutoWhitelistStatistics().Single(d => d.Email == domain);
			Assert.Equal(3, stats.TotalEntries);
		}

		[Fact]
		public void RelaySettingsAndRefreshCounterFollowTheProductRegistryKeys()
		{
			string suiteKey = @"SOFTWARE\BackEndTestsD" + Guid.NewGuid().ToString("N");
			File.WriteAllText(Path.Combine(_configDir, "registrykey.ini"),
				"[registrykey]\r\nsuitekey=" + suiteKey + "\r\nantispamkey=" + suiteKey + @"\Antispam" + "\r\n");
			try
			{
				using (RegistryKey suite = Registry.LocalMachine.CreateSubKey(suiteKey))
				{
					suite.SetValue("path", _configDir);
					using (RegistryKey config = suite.CreateSubKey("Config"))
						config.SetValue("use_local_smtp", 1, RegistryValueKind.DWord);
				}
				Directory.CreateDirectory(Path.Combine(_configDir, "smtprelay"));
				File.WriteAllText(Path.Combine(_configDir, "smtprelay", "smtprelay.ini"), "hostname = relay.contoso.example\n");

				Assert.True(_helper.IsUsingGFIMESMTP());
				Assert.Equal("hostname = relay.contoso.example\n", _helper.ReadSMTPRelayConfig());
				Assert.Equal("SMTP Relay executable not available", _helper.GetSMTPRelayStatus());

				_helper.AntiSpamWriteRefresh();
				_helper.AntiSpamWriteRefresh();
				using (RegistryKey engcfg = Registry.LocalMachine.OpenSubKey(suiteKey + @"\Antispam\Engines\ENGCFG"))
					Assert.Equal(2, (int)engcfg.GetValue("Refresh"));
			}
			finally
			{
				Registry.LocalMachine.DeleteSubKeyTree(suiteKey, false);
			}
		}

		[Fact]
		public void TemplateSavedIsReadBackAndOnlyItsFilesAreServed()
		{
			string id = "d-test-" + Guid.NewGuid().ToString("N");
			string folder = Path.Combine(TemplateObj.TemplatesFolder, id);
			Directory.CreateDirectory(Path.Combine(folder, "img"));
			File.WriteAllText(Path.Combine(folder, "subject.txt"), "old subject");
			try
			{
				TemplateObj template = _helper.GetTemplate(id);
				Assert.Equal("old subject", template.Subject);
				Assert.Null(template.HTML);

				template.Subject = "Quarantine digest";
				template.Images["logo.png"] = new byte[] { 1, 2, 3 };
				_helper.SaveTemplate(template, true);

				TemplateObj read = _helper.GetTemplate(id);
				Assert.Equal("Quarantine digest", read.Subject);
				Assert.False(File.Exists(Path.Combine(folder, "html.txt")));
				string image = read.Images.Keys.Single();
				Assert.Equal(new byte[] { 1, 2, 3 }, _helper.FileContent(image));
				File.WriteAllText(Path.Combine(_configDir, "outside.txt"), "not a template file");
				Assert.Null(_helper.FileContent(Path.Combine(_configDir, "outside.txt")));
			}
			finally
			{
				Directory.Delete(folder, true);
				if (!Directory.EnumerateFileSystemEntries(TemplateObj.TemplatesFolder).Any())
					Directory.Delete(TemplateObj.TemplatesFolder);
			}
		}

		[Fact]
		public void EngineUpdateWithoutTheUpdaterFailsAndItsStatusSaysSo()
		{
			Assert.Equal(UpdateStatusMessage.Idle, _helper.GetVSEngineUpdates("NO-SUCH-ENGINE"));
			Assert.Equal(-1, _helper.UpdateComponent(""));

			Assert.Equal(-1, _helper.UpdateComponent("AVX"));
			Assert.Equal(UpdateStatusMessage.IdleLastUpdateFailed, _helper.GetVSEngineUpdates("AVX"));
		}

		[Fact]
		public void ForcedEngineUpdateLeavesTheFullUpdateFlagForTheUpdater()
		{
			string engine = "DTEST" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string flag = Path.Combine(Path.GetTempPath(), "ME_AV_CORRUPT_" + engine + ".flag");
			try
			{
				_helper.UpdateComponent(engine, "base", true);
				Assert.True(File.Exists(flag));
			}
			finally
			{
				File.Delete(flag);
			}
		}

		[Fact]
		public void LicenceKeysAreRefusedByTheLicenceComponent()
		{
			Assert.False(_helper.ValidateKey(""));
			Assert.False(_helper.ValidateKey("ABCD-EFGH-IJKL"));
		}

		[Fact]
		public void LogFileIsDeletedFromTheLogFolderOnlyByItsName()
		{
			string logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
			Directory.CreateDirectory(logs);
			string name = "d-test-" + Guid.NewGuid().ToString("N") + ".log";
			File.WriteAllText(Path.Combine(logs, name), "line");

			Assert.False(_helper.ReleaseAndDeleteLogFile(@"..\" + name));
			Assert.False(_helper.ReleaseAndDeleteLogFile("missing-" + name));
			Assert.True(_helper.ReleaseAndDeleteLogFile(name));
			Assert.False(File.Exists(Path.Combine(logs, name)));
		}

		[Fact]
		public void HarmlessMistakesAreAnsweredWithoutThrowing()
		{
			Assert.Empty(_helper.SearchByName("  "));
			Assert.False(_helper.IsAuthenticate("", "x", null));
			Assert.False(_helper.TestPublicFolderIMAP("", "user", "pw", 143, false));
			Assert.False(_helper.ValidateReportingSettings(new ReportingConfigurationObj { ReportingDatabaseType = ReportingDatabaseType.SQLServer }));
		}
	}
}
