using System;
using System.IO;
using Xunit;

namespace BackEnd.Tests.ExchangeHelpers
{
	/// <summary>
	/// Loads an Exchange helper by name, as the post-install wizard does, in an application domain
	/// whose config names the PowerShell stand-in's record and state files, and drives it the way the
	/// wizard's pages do.
	/// </summary>
	public class ExchangeHelperTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "e2kx" + Guid.NewGuid().ToString("N"));

		public ExchangeHelperTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		AppDomain Load(string assembly, string type)
		{
			string config = Path.Combine(dir, "helper.config");
			File.WriteAllText(config, "<configuration><appSettings>" +
				"<add key='PowerShellRecordFile' value='" + Path.Combine(dir, "record.txt") + "' />" +
				"<add key='PowerShellStateFile' value='" + Path.Combine(dir, "state.xml") + "' />" +
				"</appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
			AppDomain domain = AppDomain.CreateDomain("helper", null, setup);
			domain.SetData("assembly", assembly);
			domain.SetData("type", type);
			return domain;
		}

		static e2k7.IE2kxBase Helper()
		{
			AppDomain d = AppDomain.CurrentDomain;
			return (e2k7.IE2kxBase)System.Reflection.Assembly.Load((string)d.GetData("assembly")).CreateInstance((string)d.GetData("type"));
		}

		// The installation page: install the agents, put them at the journaling agent's priority.
		static void InstallAgents()
		{
			e2k7.IE2kxBase helper = Helper();
			helper.InstallAgent("ZalmeZa", "/opt/product/ZalmeZa.dll", "SelraNix.ExchangeAgents.ZalmeZaFactory");
			helper.InstallAgent("FenroTia", "/opt/product/FenroTia.dll", "SelraNix.ExchangeAgents.FenroTiaFactory");
			int priority = helper.GetAgentPriority("Journaling Agent");
			helper.SetAgentPriority("ZalmeZa", priority);
			AppDomain.CurrentDomain.SetData("enabled", helper.IsAgentRegistered("ZalmeZa") && helper.IsAgentEnabled("ZalmeZa"));
			AppDomain.CurrentDomain.SetData("priority", helper.GetAgentPriority("ZalmeZa"));
			helper.UninstallAgent("FenroTia");
			AppDomain.CurrentDomain.SetData("removed", !helper.IsAgentRegistered("FenroTia"));
		}

		[Fact]
		public void InstalledAgentIsEnabledAtTheJournalingAgentsPriority()
		{
			AppDomain domain = Load("e2k25hlp", "e2k7.e2k25hlp");
			try
			{
				domain.DoCallBack(InstallAgents);
				Assert.True((bool)domain.GetData("enabled"));
				Assert.Equal(2, (int)domain.GetData("priority"));
				Assert.True((bool)domain.GetData("removed"));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
			string record = File.ReadAllText(Path.Combine(dir, "record.txt"));
			Assert.Contains("Install-TransportAgent -TransportService 'Hub' -Name 'ZalmeZa' -AssemblyPath '/opt/product/ZalmeZa.dll' -TransportAgentFactory 'SelraNix.ExchangeAgents.ZalmeZaFactory'", record);
			Assert.Contains("Uninstall-TransportAgent", record);
		}

		// The move-to-Exchange page: a service mailbox with impersonation rights over mailboxes.
		static void CreateServiceMailbox()
		{
			e2k7.IE2kxBase helper = Helper();
			AppDomain d = AppDomain.CurrentDomain;
			d.SetData("before", helper.UserExists("mesvc"));
			d.SetData("created", helper.CreateMailboxUser("example.org", "mesvc", "Secret-1"));
			d.SetData("after", helper.UserExists("mesvc"));
			d.SetData("rights", helper.SetMailboxUserAccessRight("EXAMPLE", "mesvc", !helper.ManagementscopeExists("LANDETRO_MA_UMP")));
			d.SetData("again", helper.SetMailboxUserAccessRight("EXAMPLE", "mesvc", !helper.ManagementscopeExists("LANDETRO_MA_UMP")));
			string user;
			d.SetData("assigned", helper.GetManagementroleassignmentUser("LANDETRO_MRA_UMP", out user));
			d.SetData("user", user);
		}

		[Fact]
		public void ServiceMailboxGetsTheImpersonationAssignment()
		{
			AppDomain domain = Load("e2k12hlp", "e2k7.e2k12hlp");
			try
			{
				domain.DoCallBack(CreateServiceMailbox);
				Assert.False((bool)domain.GetData("before"));
				Assert.True((bool)domain.GetData("created"));
				Assert.True((bool)domain.GetData("after"));
				Assert.True((bool)domain.GetData("rights"));
				Assert.True((bool)domain.GetData("again"));
				Assert.True((bool)domain.GetData("assigned"));
				Assert.Equal(@"EXAMPLE\mesvc", domain.GetData("user"));
			}
			finally
			{
				AppDomain.Unload(domain);
			}
			Assert.DoesNotContain("Secret-1", File.ReadAllText(Path.Combine(dir, "record.txt")));
		}
	}
}
