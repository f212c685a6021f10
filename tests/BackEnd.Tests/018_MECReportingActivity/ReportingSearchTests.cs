using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BackEnd.Tests.AttendantService;
using FirebirdSql.Data.FirebirdClient;
using MailEssentials.Configuration;
using IRemotingHelper = MEC.Configuration.Base.IRemotingHelper;
using MEC.Reporting.Base;
using IReporting = MEC.Reporting.Base.IReporting;
using Xunit;

namespace BackEnd.Tests.ReportingActivity
{
	/// <summary>
	/// From the program's start with reporting off as setup lays it (Firebird, Data/REPORTS.FDB) and a local domain, reporting switched
	/// on through the back end while the program runs (what the reporting page's Apply calls): a clean and an infected message given to the routing agent (029) are scanned, the scan
	/// engine queues a report item of each in landetromereportq, the activity (018) writes them into the reporting database (two
	/// processed rows, outbound, one malware row), and the report manager (065 with 114) that the reporting pages ask finds the sender in the
	/// user-communication search; the program then ends on Enter.
	/// </summary>
	[Collection("Program start")]
	public class ReportingSearchTests
	{
		[Fact]
		public void QueuedItemIsWrittenAndItsSenderFoundByTheUserSearch()
		{
			string root = AttendantServiceTests.Root, db = Path.Combine(root, "Data", "REPORTS.FDB");
			bool hadDb = File.Exists(db);
			string subject = Guid.NewGuid().ToString("N").Substring(0, 8), sender = "s" + subject + "@corp.test";
			string queue = Path.Combine(root, "MiddleQueue", "landetromereportq");
			using (IConfiguration configuration = ConfigurationFactory.Open(root))
			{
				configuration.LocalDomains.Add("corp.test"); // the search lists the local users
			}
			try
			{
				DataSet users = null;
				string output = AttendantServiceTests.RunHost(root, "Plugin ReportingActivity started.", () =>
				{
					((IRemotingHelper)Activator.GetObject(typeof(IRemotingHelper), "tcp://127.0.0.1:8013/RemotingHelper")).SetReportingEnabled(true);
					// a clean and an infected message given to the routing agent (029) through the example host: the scan engine
					// queues a report item of each; wait until the activity took them off its queue (at most a minute)
					foreach (string body in new[] { "hello", ExchangeAgents.ExchangeAgentTests.Eicar })
						Send(root, sender, "Subject: " + subject + "\r\n\r\n" + body + "\r\n");
					for (DateTime until = DateTime.Now.AddSeconds(60); DateTime.Now < until && Directory.GetFiles(queue).Length + Directory.GetFiles(queue + ".inflight").Length > 0; )
						Thread.Sleep(500);
					IReporting reporting = (IReporting)Activator.GetObject(typeof(IReporting), "tcp://127.0.0.1:8013/ReportManager");
					// the activity writes the item when it takes it off its queue: search until the sender shows (at most a minute)
					for (DateTime end = DateTime.Now.AddSeconds(60); users == null && DateTime.Now < end; Thread.Sleep(2000))
					{
						UsersProperties up = new UsersProperties { UsersParams = new UsersParams { StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1) } };
						up.UsersStatus = new UsersStatus(Guid.NewGuid());
						reporting.SubmitUsersRetrieval(up);
						UsersStatus status;
						while ((status = reporting.GetUsersStatus(up.UsersStatus.Id)).Progress != PROGRESS.DONE && status.Progress != PROGRESS.FAILED && DateTime.Now < end)
							Thread.Sleep(500);
						if (status.Progress == PROGRESS.DONE && status.Users.GetXml().Contains(sender))
							users = status.Users;
					}
				});
				Assert.True(users != null, output);
				using (var connection = new FbConnection(new FbConnectionStringBuilder { Database = db, UserID = "SYSDBA", Password = "masterkey", ServerType = FbServerType.Embedded, Pooling = false }.ToString()))
				{
					connection.Open();
					Func<string, string> one = sql => { using (var c = new FbCommand(sql, connection)) { c.Parameters.Add("@s", subject); return Convert.ToString(c.ExecuteScalar()); } };
					// both outbound (1): the engine marks the direction from the local domains (a local sender, an outside recipient)
					Assert.Equal("2", one("SELECT COUNT(*) FROM \"meces_processed\" WHERE \"subject\" = @s AND \"direction\" = 1"));
					Assert.Equal("EICAR-Test-File", one("SELECT b.\"blockreason\" FROM \"meces_processed\" p JOIN \"meces_malware\" m ON m.\"uniqueguid\" = p.\"uniqueguid\" JOIN \"meces_blockreasons\" b ON b.\"id\" = m.\"blockreasonid\" WHERE p.\"subject\" = @s"));
				}
			}
			finally
			{
				using (IConfiguration configuration = ConfigurationFactory.Open(root))
				{
					configuration.Reporting.IsEnabled = false;
					configuration.LocalDomains.Clear();
				}
				if (!hadDb)
					File.Delete(db);
			}
		}

		/// <summary>Gives the message to the routing agent (029) through the example host, as the README does.</summary>
		static void Send(string root, string sender, string mime)
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllText(file, mime);
			var psi = new ProcessStartInfo("mono", "bin/ExchangeAgentHost.exe bin/MEC.ExchangeAgents.LandetroAvRoutingAgent.dll SubmittedMessage " + file + " " + sender + " x@out.test")
				{ UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = root };
			psi.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var p = Process.Start(psi))
			{
				p.StandardOutput.ReadToEnd();
				p.WaitForExit();
			}
			File.Delete(file);
		}
	}
}
