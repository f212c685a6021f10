using System;
using System.IO;
using System.Linq;
using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.FailedMailsNotify
{
	/// <summary>
	/// The failed-mails notifier as the README starts the program: it reads the administrator's address from the rules
	/// database that setup lays and mails the count of the failed mails in the anti-spam failed-mail folder (under
	/// SuitePath), where FenroTia archives a mail it failed to scan (its product folder as setup writes it), through the
	/// template failedmails that the part ships into bin/Templates.
	/// </summary>
	[Collection("Program start")]
	public class FailedMailsNotifierTests
	{
		[Fact]
		public void TwoFailedMails_GiveOneNotificationToTheAdministrator()
		{
			string root = AttendantServiceTests.Root;
			string failed = Path.Combine(root, "Antispam", "FailedMails");
			Directory.CreateDirectory(failed);
			string[] old = Directory.GetFiles(failed);
			// the scan engine's quarantine queue cannot be written (its folder is a file): the scans fail
			string blocked = Path.GetTempFileName(), config = blocked + ".config";
			File.WriteAllText(config, "<configuration><appSettings><add key=\"MalwareMiddleQueuePath\" value=\"" + blocked + "\"/></appSettings></configuration>");
			AppDomain domain = AppDomain.CreateDomain("agent", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			string pickup = Path.Combine(root, "pickup");
			string[] before = Directory.Exists(pickup) ? Directory.GetFiles(pickup) : new string[0];
			try
			{
				((Agent)domain.CreateInstanceAndUnwrap(typeof(Agent).Assembly.FullName, typeof(Agent).FullName)).SendTwo();
				Assert.Equal(2, Directory.GetFiles(failed, "*.txt").Except(old).Count());

				string output = AttendantServiceTests.RunHost(root, "FailedMailsNotifier: SendNotification action executed successfully");

				Assert.Contains("Administrator email address: [administrator@contoso.example]", output);
				Assert.Contains("ASFailedMailsList: New failedmails discovered: [2]", output);
				string mail = Directory.GetFiles(pickup).Except(before).Select(File.ReadAllText).Single(m => m.Contains("] 2 failed mails"));
				Assert.Contains("X-Sender: administrator@contoso.example", mail);
				Assert.Contains("X-Receiver: administrator@contoso.example", mail);
			}
			finally
			{
				AppDomain.Unload(domain);
				File.Delete(blocked);
				File.Delete(config);
				foreach (string f in Directory.GetFiles(failed).Except(old))
					File.Delete(f);
			}
		}

		/// <summary>FenroTia in a domain of its own, as Exchange loads it, given an infected message and a file that is not MIME
		/// (Exchange takes it as a message with no headers).</summary>
		public class Agent : MarshalByRefObject
		{
			public void SendTwo()
			{
				var agent = ExchangeAgents.ExchangeAgentTests.Agent<Microsoft.Exchange.Data.Transport.Routing.RoutingAgent>("SelraNix.ExchangeAgents.fenrotia.dll");
				foreach (string mime in new[] { "Message-ID: <f1@x>\r\nSubject: f1\r\n\r\n" + ExchangeAgents.ExchangeAgentTests.Eicar + "\r\n", "not a MIME message\r\n" })
					agent.RaiseSubmittedMessage(ExchangeAgents.ExchangeAgentTests.Item(mime, "carol@corp.example"));
			}
		}
	}
}
