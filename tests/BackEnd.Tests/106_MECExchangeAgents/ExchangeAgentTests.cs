using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport.Smtp;
using Xunit;

namespace BackEnd.Tests.ExchangeAgents
{
	/// <summary>
	/// Each transport agent loaded from bin/ the way Exchange's transport service loads it (the
	/// factory type from the agent assembly, then CreateAgent), with one event raised on a message.
	/// </summary>
	public class ExchangeAgentTests
	{
		static readonly string Bin = Path.Combine(AttendantService.AttendantServiceTests.Root, "bin");
		internal const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

		internal static T Agent<T>(string assembly)
		{
			Assembly a = Assembly.LoadFrom(Path.Combine(Bin, assembly));
			Type factoryType = a.GetTypes().Single(t => !t.IsAbstract && typeof(AgentFactory).IsAssignableFrom(t));
			object factory = Activator.CreateInstance(factoryType);
			return (T)factoryType.GetMethod("CreateAgent").Invoke(factory, new object[] { new SmtpServer("test") });
		}

		internal static MailItem Item(string mime, string to, DeliveryMethod inbound = DeliveryMethod.Smtp, string from = "bob@corp.example")
		{
			return new MailItem(Encoding.ASCII.GetBytes(mime), new RoutingAddress(from), new[] { new RoutingAddress(to) }, inbound);
		}

		static string Text(MailItem item)
		{
			return new StreamReader(item.GetMimeReadStream()).ReadToEnd();
		}

		static readonly SmtpSession Session = new SmtpSession
		{
			HelloDomain = "client.example",
			RemoteEndPoint = new IPEndPoint(IPAddress.Loopback, 40025),
			LocalEndPoint = new IPEndPoint(IPAddress.Loopback, 25),
		};

		[Fact]
		public void SmtpAgentStripsTicketHeadersAndMarksSubmission()
		{
			var agent = Agent<SmtpReceiveAgent>("MEC.ExchangeAgents.LandetroAvSmtpAgent.dll");
			MailItem item = Item("Subject: hi\r\nX-LANDETRO-METKTSID: 1\r\nX-LANDETRO-ALK: k\r\n\r\nbody\r\n", "carol@corp.example");
			Assert.False(agent.RaiseEndOfHeaders(Session, item).Rejected.HasValue);
			string text = Text(item);
			Assert.Contains("X-LANDETRO-SMTP-Submission: 1\r\n", text);
			Assert.DoesNotContain("METKTSID", text);
			Assert.DoesNotContain("X-LANDETRO-ALK", text);
		}

		[Fact]
		public void ReceiveAgentStampsTheSessionOnTheMessage()
		{
			var agent = Agent<SmtpReceiveAgent>("SelraNix.ExchangeAgents.velbetia.dll");
			MailItem item = Item("Subject: hi\r\n\r\nbody\r\n", "carol@corp.example");
			agent.RaiseEndOfHeaders(Session, item);
			string text = Text(item);
			Assert.Contains("X-LANDETRO-SMTP-HelloDomain: client.example\r\n", text);
			Assert.Contains("X-LANDETRO-SMTP-RemoteIP: 127.0.0.1\r\n", text);
			Assert.Equal(Session.LocalEndPoint, item.Properties["LANDETROLocalEndPoint"]);
		}

		[Fact]
		public void ReceiveAgentRejectsTheDataCommandOfAnInfectedMessage()
		{
			var agent = Agent<SmtpReceiveAgent>("SelraNix.ExchangeAgents.velbetia.dll");
			Assert.False(agent.RaiseDataCommand(Session, Item("Subject: clean\r\n\r\nbody\r\n", "carol@corp.example")).Rejected.HasValue);
			Assert.True(agent.RaiseDataCommand(Session, Item("Subject: virus\r\n\r\n" + Eicar + "\r\n", "carol@corp.example")).Rejected.HasValue);
		}

		[Fact]
		public void RoutingAgentQuarantinesAnInfectedMessageThroughTheQueue()
		{
			string queue = Path.Combine(AttendantService.AttendantServiceTests.Root, "MiddleQueue", "midlayerqueue");
			Directory.CreateDirectory(queue);
			string[] before = Directory.GetFiles(queue);
			var agent = Agent<RoutingAgent>("MEC.ExchangeAgents.LandetroAvRoutingAgent.dll");

			Assert.False(agent.RaiseSubmittedMessage(Item("Message-ID: <c@x>\r\nSubject: clean\r\n\r\nbody\r\n", "carol@corp.example")).Deleted);
			Assert.True(agent.RaiseSubmittedMessage(Item("Message-ID: <v@x>\r\nSubject: virus\r\n\r\n" + Eicar + "\r\n", "carol@corp.example")).Deleted);

			string added = Directory.GetFiles(queue).Except(before).Single();
			string itemXml = File.ReadAllText(added);
			Assert.Contains("Rule://virusscan/virusscan", itemXml);
			Assert.Contains("&lt;v@x&gt;", itemXml);
			File.Delete(added);
		}

		// A scan fails when the scan engine cannot write its queues; the agent archives the message with its properties.
		[Fact]
		public void RoutingAgentArchivesTheItemPropertiesOfAFailedScan()
		{
			string failed = Path.Combine(AttendantService.AttendantServiceTests.Root, "EmailSecurity", "FailedMails");
			Directory.CreateDirectory(failed);
			string[] before = Directory.GetFiles(failed);
			string config = Path.Combine(Path.GetTempPath(), "failscan" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(config, "<configuration><appSettings><add key='MalwareMiddleQueuePath' value='/dev/null' /></appSettings></configuration>");
			AppDomain domain = AppDomain.CreateDomain("failscan", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			try
			{
				domain.DoCallBack(SubmitPlainMessage);
			}
			finally
			{
				AppDomain.Unload(domain);
				File.Delete(config);
			}
			string[] added = Directory.GetFiles(failed).Except(before).ToArray();
			long length = new FileInfo(added.Single(f => f.EndsWith(".PROP"))).Length;
			foreach (string f in added)
				File.Delete(f);
			Assert.NotEqual(0, length);
		}

		static void SubmitPlainMessage()
		{
			Agent<RoutingAgent>("MEC.ExchangeAgents.LandetroAvRoutingAgent.dll").RaiseSubmittedMessage(Item("Message-ID: <p@x>\r\nSubject: plain\r\n\r\nbody\r\n", "carol@corp.example"));
		}

		[Fact]
		public void ListAgentStampsJunkScoreOnMailMarkedForJunk()
		{
			var agent = Agent<RoutingAgent>("SelraNix.ExchangeAgents.fenrotia.dll");
			MailItem item = Item("Subject: spam\r\nX-LANDETRO-MOVETOJUNK: 1\r\n\r\nbody\r\n", "carol@corp.example", DeliveryMethod.File);
			Assert.False(agent.RaiseSubmittedMessage(item).Deleted);
			Assert.Contains("X-MS-Exchange-Organization-SCL: 9\r\n", Text(item));
		}

		// FenroTia finds the MECS configuration through its client settings and hands the message to the scan engine.
		[Fact]
		public void ListAgentQuarantinesAnInfectedSubmittedMessage()
		{
			string queue = Path.Combine(AttendantService.AttendantServiceTests.Root, "MiddleQueue", "midlayerqueue");
			Directory.CreateDirectory(queue);
			string[] before = Directory.GetFiles(queue);
			var agent = Agent<RoutingAgent>("SelraNix.ExchangeAgents.fenrotia.dll");

			Assert.True(agent.RaiseSubmittedMessage(Item("Message-ID: <f@x>\r\nSubject: virus\r\n\r\n" + Eicar + "\r\n", "carol@corp.example")).Deleted);

			string added = Directory.GetFiles(queue).Except(before).Single();
			Assert.Contains("&lt;f@x&gt;", File.ReadAllText(added));
			File.Delete(added);
		}

		[Fact]
		public void OutboundAgentDeletesInfectedMailAndPassesAMessageThatIsNotMime()
		{
			var agent = Agent<RoutingAgent>("SelraNix.ExchangeAgents.zalmeza.dll");
			string queue = Path.Combine(AttendantService.AttendantServiceTests.Root, "MiddleQueue", "midlayerqueue");
			Directory.CreateDirectory(queue);
			string[] before = Directory.GetFiles(queue);

			Assert.True(agent.RaiseRoutedMessage(Item("Message-ID: <o@x>\r\nSubject: out\r\n\r\n" + Eicar + "\r\n", "dave@partner.example")).Deleted);
			Assert.False(agent.RaiseRoutedMessage(Item("\u0001\u0002 no headers at all", "dave@partner.example")).Deleted);

			foreach (string f in Directory.GetFiles(queue).Except(before))
				File.Delete(f);
		}
	}
}
