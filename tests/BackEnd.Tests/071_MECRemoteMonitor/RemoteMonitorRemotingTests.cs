using System;
using System.IO;
using System.Linq;
using System.Text;
using BackEnd.Tests.RemotingHost;
using MEC.RemoteMonitor;
using Xunit;

namespace BackEnd.Tests.RemoteMonitor
{
	/// <summary>The remote monitor as the remoting host publishes it, called through a tcp proxy.</summary>
	[Collection("Remoting host")]
	public class RemoteMonitorRemotingTests
	{
		readonly RemotingMonitor monitor;
		readonly RemotingHostFixture fx;

		public RemoteMonitorRemotingTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			monitor = fx.Get<RemotingMonitor>("RemoteMonitor");
		}

		[Fact]
		public void MonitorReturnsCountersAndTheLastLinesOfTheLog()
		{
			string logs = fx.Dir + "logs";
			File.WriteAllText(Path.Combine(logs, "counters.txt"), "Quarantined=7\nProcessed=42\nRules=3\nCritical=1\n");
			StringBuilder log = new StringBuilder();
			for (int i = 1; i <= 100; i++)
				log.Append("event " + i.ToString("000") + " mail scanned\n");   // 23 bytes a line: 2300 bytes
			File.WriteAllText(Path.Combine(logs, "monitor.log"), log.ToString());

			string quarantined, processed;
			monitor.getUICounters(logs, out quarantined, out processed);
			Assert.Equal("7", quarantined);
			Assert.Equal("42", processed);

			int q, rules, p;
			monitor.getMonitorData(logs, out q, out rules, out p);
			Assert.Equal(new[] { 7, 3, 42 }, new[] { q, rules, p });

			// the last KB: the cut first line is blanked, the file's last line comes last
			string[] tail = monitor.getLoggedEvents(logs + "/", "monitor.log", 1);
			Assert.Equal("", tail[0]);
			Assert.Equal("event 100 mail scanned", tail[tail.Length - 2]);
			Assert.Equal("event 057 mail scanned", tail[1]);   // 1276 bytes skipped: inside line 56
		}

		[Fact]
		public void MonitorCountsAndListsTheMessagesTheScanEngineScanned()
		{
			// a clean and an infected message given to the routing agent (029): the scan engine counts and logs them where
			// the program's monitor page looks (logs of the product folder)
			string logs = Path.Combine(AttendantService.AttendantServiceTests.Root, "logs"), subject = Guid.NewGuid().ToString("N");
			string queue = Path.Combine(AttendantService.AttendantServiceTests.Root, "MiddleQueue", "midlayerqueue");
			Directory.CreateDirectory(queue);
			string[] queued = Directory.GetFiles(queue);
			string q0, p0, q1, p1;
			monitor.getUICounters(logs, out q0, out p0);
			var agent = ExchangeAgents.ExchangeAgentTests.Agent<Microsoft.Exchange.Data.Transport.Routing.RoutingAgent>("MEC.ExchangeAgents.LandetroAvRoutingAgent.dll");
			foreach (string body in new[] { "hello", ExchangeAgents.ExchangeAgentTests.Eicar })
				agent.RaiseSubmittedMessage(ExchangeAgents.ExchangeAgentTests.Item("Subject: " + subject + "\r\n\r\n" + body + "\r\n", "carol@corp.example"));
			foreach (string f in Directory.GetFiles(queue).Except(queued))
				File.Delete(f);

			monitor.getUICounters(logs, out q1, out p1);
			Assert.Equal(new[] { int.Parse(q0) + 1, int.Parse(p0) + 2 }, new[] { int.Parse(q1), int.Parse(p1) });
			string[] tail = monitor.getLoggedEvents(logs + "/", "monitor.log", 4);
			Assert.EndsWith("Processed: e-mail from bob@corp.example to carol@corp.example, subject \"" + subject + "\"", tail[tail.Length - 3]);
			Assert.EndsWith("Quarantined (Virus scanning: EICAR-Test-File): e-mail from bob@corp.example to carol@corp.example, subject \"" + subject + "\"", tail[tail.Length - 2]);
		}

		[Fact]
		public void UnreadableCountersGiveNoCounts()
		{
			int q, rules, p;
			monitor.getMonitorData(fx.Dir + "nosuchlogs", out q, out rules, out p);
			Assert.Equal(new[] { -1, -1, -1 }, new[] { q, rules, p });
		}

		[Fact]
		public void MissingLogFileGivesOneBlankLine()
		{
			Assert.Equal(new[] { " " }, monitor.getLoggedEvents(fx.Dir + "logs/", "nosuch.log", 4));
		}

		[Fact]
		public void FailedMailStatsCountTextFilesAndTheLastDay()
		{
			string failed = fx.Dir + "EmailSecurity/FailedMails";   // where the AV routing agent archives
			File.WriteAllText(Path.Combine(failed, "a.txt"), "x");
			File.WriteAllText(Path.Combine(failed, "b.TXT"), "x");
			File.SetLastWriteTime(Path.Combine(failed, "b.TXT"), DateTime.Now.AddDays(-2));
			File.WriteAllText(Path.Combine(failed, "c.eml"), "x");

			int total, recent;
			string path;
			monitor.GetFailedStats(out total, out recent, out path);

			Assert.Equal(2, total);
			Assert.Equal(1, recent);
			Assert.Equal(Path.GetFullPath(failed), Path.GetFullPath(path));
		}
	}
}
