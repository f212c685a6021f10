using System;
using System.IO;
using System.Reflection;
using System.Threading;
using BackEnd.Tests.AttendantService;
using MailEssentials.Configuration;
using MEC.ConfigurationServices;
using Xunit;

namespace BackEnd.Tests.ExInfoStore
{
	/// <summary>
	/// From the program's start with the information-store scan turned on in its rule (Rule://ews/default written through
	/// the configuration service, as the protection page writes it), the Exchange service account in Rule://exchenv/exchenv and the mailboxes' domain a local one: the scan reads
	/// the rule, takes the EWS stand-in's mailboxes (EWSStore in the product folder) and replaces the infected attachment.
	/// </summary>
	[Collection("Program start")]
	public class StoreScanStartTests
	{
		const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

		[Fact]
		public void EnabledScanReplacesTheInfectedAttachmentAndLeavesTheCleanMessage()
		{
			string root = AttendantServiceTests.Root, store = Path.Combine(root, "EWSStore"), rules = Path.Combine(root, "EmailSecurity", "Data", "avapicfg.mdb");
			string alice = Path.Combine(store, "alice@corp.example", "Inbox"), bob = Path.Combine(store, "bob@corp.example", "Inbox");
			Directory.CreateDirectory(alice);
			Directory.CreateDirectory(bob);
			File.WriteAllText(Path.Combine(alice, "1.eml"), StoreScanTests.Message("infected", Eicar));
			File.WriteAllText(Path.Combine(bob, "1.eml"), StoreScanTests.Message("clean", "harmless"));
			File.Copy(rules, rules + ".bak", true);
			using (IConfiguration configuration = ConfigurationFactory.Open(root))
				configuration.LocalDomains.Add("corp.example");
			try
			{
				string config = Path.Combine(root, "bin", "data", "storescan.config");
				File.WriteAllText(config, "<configuration><appSettings><add key=\"DbPath\" value=\"" + rules + "\" /></appSettings></configuration>");
				AppDomain domain = AppDomain.CreateDomain("rules", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
				try
				{
					ConfigurationService service = (ConfigurationService)domain.CreateInstanceAndUnwrap(typeof(ConfigurationService).Assembly.FullName, typeof(ConfigurationService).FullName);
					service.Init(root);
					IRule rule = service.Read("Rule://ews/default");
					rule.SetValue("ENABLED", 1);
					service.Write(rule, false);
					// the Exchange service account the scan connects as, its password encrypted as the setup wizard (064) stores it
					Assembly wizard = Assembly.LoadFrom(Path.Combine(root, "bin", "e2k7wiz.exe"));
					Type page = wizard.GetType("E2007Install.MoveToExchangePage", true);
					object password = wizard.GetType("E2007Install.EncDec", true).GetMethod("Encrypt").Invoke(null, new object[] { "pw",
						page.GetField("passPhrase", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue(),
						page.GetField("saltValue", BindingFlags.Static | BindingFlags.NonPublic).GetRawConstantValue(), "SHA1", 2,
						"@1B2c3D4e5F6g7H8" /* the page's initVector */, 256 });
					rule = service.Read("Rule://exchenv/exchenv");
					rule.SetValue("MOVETOEXCHUSER", "CORP\\mailscan");
					rule.SetValue("MOVETOEXCHPW", password);
					service.Write(rule, false);
				}
				finally
				{
					AppDomain.Unload(domain);
					File.Delete(config);
				}

				// the first check is 10 s after the start; wait until the infected message has been rewritten (at most a minute)
				string output = AttendantServiceTests.RunHost(root, "Scan >> Loading Mailboxes completed!", () =>
				{
					for (DateTime end = DateTime.Now.AddSeconds(60); File.ReadAllText(Path.Combine(alice, "1.eml")).Contains("EICAR") && DateTime.Now < end; )
						Thread.Sleep(1000);
				});

				Assert.Contains("Is EWS Info Store Protection Enabled: True", output);
				string infected = File.ReadAllText(Path.Combine(alice, "1.eml"));
				Assert.False(infected.Contains("EICAR"), output);
				Assert.Contains("SecurityReport.html", infected);
				Assert.Equal(StoreScanTests.Message("clean", "harmless"), File.ReadAllText(Path.Combine(bob, "1.eml")));
			}
			finally
			{
				using (IConfiguration configuration = ConfigurationFactory.Open(root))
					configuration.LocalDomains.Clear();
				File.Copy(rules + ".bak", rules, true);
				File.Delete(rules + ".bak");
				Directory.Delete(store, true);
				foreach (string mailbox in new[] { "alice@corp.example", "bob@corp.example" }) // the scan's sync state of these mailboxes
					File.Delete(Path.Combine(root, "Data", "Cookies", mailbox + ".xml"));
			}
		}
	}
}
