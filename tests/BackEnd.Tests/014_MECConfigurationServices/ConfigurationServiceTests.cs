using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BackEnd.Tests.RemotingHost;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MEC.ConfigurationServices;
using Xunit;

namespace BackEnd.Tests.MECConfigurationServices
{
	/// <summary>
	/// The rules-database service as the remoting host runs it: created in the host's domain, Init with the
	/// host's settings (app setting DbPath), then called through a remoting proxy from another domain.
	/// </summary>
	public class ConfigurationServiceTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "cs-tests-" + Guid.NewGuid().ToString("N"));
		AppDomain host;

		public ConfigurationServiceTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			if (host != null)
				AppDomain.Unload(host);
			NGFIRuleDB.DatabaseSchema = null;
			Directory.Delete(dir, true);
		}

		ConfigurationService StartService(string db = "config.mdb")
		{
			string config = Path.Combine(dir, "host.config");
			File.WriteAllText(config,
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration><appSettings>" +
				"<add key=\"DbPath\" value=\"" + Path.Combine(dir, db) + "\" />" +
				"</appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = config;
			host = AppDomain.CreateDomain("ConfigurationServiceHost", null, setup);
			ConfigurationService cs = (ConfigurationService)host.CreateInstanceAndUnwrap(
				typeof(ConfigurationService).Assembly.FullName, typeof(ConfigurationService).FullName);
			Assert.True(cs.Init(dir));
			return cs;
		}

		[Fact]
		public void GetDBValue_ReturnsTheUsnThatEachUpdateRaises()
		{
			ConfigurationService cs = StartService();

			object usn = cs.GetDBValue(ConfigurationService.DBVALUE_UPDATENO);
			Assert.IsType<int>(usn);   // pollers unbox it with (int)
			cs.TriggerUSNUpdate();
			cs.TriggerUSNUpdate();

			Assert.Equal((int)usn + 2, (int)cs.GetDBValue(ConfigurationService.DBVALUE_UPDATENO));
		}

		[Fact]
		public void RulesWrittenAreReadListedAndDeletedInTheRulesDatabaseThatSetupLays()
		{
			File.Copy(Path.Combine(RemotingHostFixture.Root, "EmailSecurity", "Data", "avapicfg.mdb"), Path.Combine(dir, "config.mdb"));
			ConfigurationService cs = StartService();
			string[] urls = new string[2];
			for (int i = 0; i < 2; i++)
			{
				IRule rule = cs.GetNewRule("Rule://attachauth");
				rule.SetValue("DISPLAYNAME", "rule " + i);
				rule.SetValue("PRIORITY", i);
				cs.Write(rule, true);
				urls[i] = (string)rule.GetValue("RECORDID");
			}

			Assert.Equal("rule 1", cs.Read(urls[1]).GetValue("DISPLAYNAME"));
			cs.Delete(urls[0]);
			List<object> listed = new List<object>();
			IEnumRules rules = cs.EnumRules(null, "attachauth");
			while (rules.MoveNext())
				listed.Add(rules.CurrentRule.GetValue("RECORDID"));
			Assert.Equal(new object[] { urls[1] }, listed);
			Assert.Null(cs.Read(urls[0]).GetValue("DISPLAYNAME"));
		}

		[Fact]
		public void WriteThatMayNotReplaceARuleFailsOnARuleThatIsThere()
		{
			File.Copy(Path.Combine(RemotingHostFixture.Root, "EmailSecurity", "Data", "avapicfg.mdb"), Path.Combine(dir, "config.mdb"));
			ConfigurationService cs = StartService();
			IRule rule = cs.GetNewRule("Rule://attachauth");
			rule.SetValue("DISPLAYNAME", "first");
			cs.Write(rule, true);

			rule.SetValue("DISPLAYNAME", "second");
			Assert.ThrowsAny<Exception>(() => cs.Write(rule, true));
			Assert.Equal("first", cs.Read((string)rule.GetValue("RECORDID")).GetValue("DISPLAYNAME"));
		}

		[Fact]
		public void LocalDomainsOfTheEmailSecurityConfigurationAreTheGeneralRulesLocalDomains()
		{
			// The three databases of the 119 configuration under the folder, laid by their scripts as setup.sh lays them.
			foreach (string[] db in new[] { new[] { "014_MECConfigurationServices/config.sql", "EmailSecurity/Data/avapicfg.mdb" },
				new[] { "119_MailEssentialsConfiguration/db/antispam_config.sql", "Antispam/config.mdb" },
				new[] { "119_MailEssentialsConfiguration/db/config.sql", "config.mdb" } })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, db[1])));
				using (Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", "\"" + Path.Combine(dir, db[1]) + "\" \".read " + Path.Combine(RemotingHostFixture.Root, db[0]) + "\"") { UseShellExecute = false }))
					sqlite.WaitForExit();
			}
			ConfigurationService cs = StartService("EmailSecurity/Data/avapicfg.mdb");
			using (IConfiguration configuration = ConfigurationFactory.Open(dir))
				configuration.LocalDomains.Add("contoso.example");

			IRule general = cs.Read("Rule://general/<General>");
			IRuleValueList domains = general.GetValueEx("LOCALDOMAIN");
			Assert.Equal(1, domains.Count);
			Assert.Equal("contoso.example", domains.GetValue("LOCALDOMAIN", 0));
			domains.AddValue("LOCALDOMAIN", "fabrikam.example");
			general.SetValueEx("LOCALDOMAIN", domains);
			cs.Write(general, false);

			// 119 keeps the e-mail security configuration's local domains in tb_general_localdomain, read in malware mode.
			using (IConfiguration configuration = ConfigurationFactory.Open(dir))
			{
				LocalDomainsBase localDomains = configuration.LocalDomains;
				localDomains.LoadDomainList(configuration.GetMalwareConfDb(), true);
				Assert.Contains(localDomains, d => d.Domain == "fabrikam.example");
			}
		}

		static SchemaDatabase AttachmentSchema()
		{
			SchemaTable table = new SchemaTable { Alias = "attachauth", Name = "tb_attachauth" };
			table.Fields.Add(new SchemaField { Alias = "id", Name = "id", Type = SchemaFieldType.VarChar });
			table.Fields.Add(new SchemaField { Alias = "DESCRIPTION", Name = "description", Type = SchemaFieldType.VarChar });
			table.Fields.Add(new SchemaField { Alias = "ATTACHMENTS", Name = "tb_attachauth_files", Type = SchemaFieldType.LinkedTable });
			table.LinkedTables.Add(new SchemaTable { Alias = "ATTACHMENTS", Name = "tb_attachauth_files" });
			SchemaDatabase db = new SchemaDatabase();
			db.Tables.Add(table);
			return db;
		}

		[Fact]
		public void GetNewRule_GivesARuleUrlWithANewIdAndTheTypesEmptyFields()
		{
			// The Exchange agents' tests load the client settings in this process, which makes a later
			// `new ConfigurationService()` a remoting proxy: the service is created in a domain of its own.
			AppDomain domain = AppDomain.CreateDomain("rules", null, AppDomain.CurrentDomain.SetupInformation);
			try { domain.DoCallBack(GetNewRuleChecks); }
			finally { AppDomain.Unload(domain); }
		}

		static void GetNewRuleChecks()
		{
			NGFIRuleDB.DatabaseSchema = AttachmentSchema();   // as loaded from tb_system.[schema]

			IRule rule = new ConfigurationService().GetNewRule("Rule://ATTACHAUTH");
			string url = (string)rule.GetValue("RECORDID");
			string id = (string)rule.GetValue("id");

			Assert.StartsWith("Rule://ATTACHAUTH/{", url);
			Assert.Equal("Rule://ATTACHAUTH/" + id, url);
			Assert.True(Guid.TryParse(id.Trim('{', '}'), out Guid unused));
			Assert.Null(rule.GetValue("DESCRIPTION"));
			Assert.NotEqual(id, new ConfigurationService().GetNewRule("Rule://attachauth").GetValue("id"));
		}

		[Fact]
		public void RuleValueList_KeepsRowsByIndexAndHandsDeletedRowsToWrite()
		{
			NGFIListIndex list = new NGFIListIndex();
			IRuleValueList values = new LANDETRORuleValueList(list);

			values.AddValue("FILE", "*.exe");
			values.SetValue("ACTION", 0, 1);
			values.AddValue("FILE", "*.vbs");
			values.SetValue("file", 1, "*.js");

			Assert.Equal(2, values.Count);
			Assert.Equal(1, values.GetValue("action", 0));
			Assert.Equal("*.js", values.GetValue("FILE", 1));
			Assert.Null(values.GetValue("ACTION", 1));
			Assert.Equal(1, values.FindValue("FILE", 0, "*.exe"));
			Assert.Equal(0, values.FindValue("FILE", 1, "*.exe"));

			values.DeleteValue(0);
			Assert.Equal(1, values.Count);
			Assert.Equal("*.js", values.GetValue("FILE", 0));
			Assert.Equal("*.exe", list.ValueList.DeletedRecords[0].ItemValues[0].Value);
			Assert.Throws<Exception>(() => values.SetValue("FILE", 3, "*.bat"));
		}

		[Fact]
		public void EnumRules_EnumeratorWalksTheRulesAndStartsOverAfterReset()
		{
			NEnumGRules found = new NEnumGRules();
			found.Rules.Add(new NGFIRule("Rule://attachauth/1"));
			found.Rules.Add(new NGFIRule("Rule://attachauth/2"));
			IEnumRules rules = new EnumLandetroRules(found);

			List<object> seen = new List<object>();
			while (rules.MoveNext())
				seen.Add(rules.CurrentRule.GetValue("RECORDID"));
			Assert.Equal(new object[] { "Rule://attachauth/1", "Rule://attachauth/2" }, seen);
			Assert.Throws<Exception>(() => rules.CurrentRule);

			rules.Reset();
			Assert.True(rules.MoveNext());
			Assert.Equal("Rule://attachauth/1", rules.CurrentRule.GetValue("RECORDID"));
			rules.Close();
			Assert.Throws<Exception>(() => rules.Close());
		}
	}
}
