using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using System.Threading;
using BackEnd.Tests.RemotingHost;
using FirebirdSql.Data.FirebirdClient;
using MailEssentials.Configuration;
using MEC;
using MEC.Configuration.Base;
using MEC.Reporting.Base;
using IReporting = MEC.Reporting.Base.IReporting;
using MEC.ReportingActivity;
using Xunit;

namespace BackEnd.Tests.ReportingActivity
{
	/// <summary>
	/// The reporting activity (018) in a plug-in domain of its own that reaches the configuration back end of a
	/// remoting host, as the service host's domains do. Its settings are read from the configuration databases that the
	/// fixture lays, where the test turns reporting on with a database file and a local domain. Items are the ones the reporting queue carries.
	/// </summary>
	[Collection("Remoting host")]
	public class ReportingActivityTests : IDisposable
	{
		readonly RemotingHostFixture fx;
		readonly AppDomain domain;
		readonly ActivityProcess activity;
		readonly string config = Path.Combine(Path.GetTempPath(), "rep" + Guid.NewGuid().ToString("N") + ".config");
		readonly string db = Path.Combine(Path.GetTempPath(), "rep" + Guid.NewGuid().ToString("N") + ".fdb");

		public ReportingActivityTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			using (IConfiguration configuration = ConfigurationFactory.Open(fx.Dir))
			{
				configuration.Reporting.IsEnabled = true;
				configuration.Reporting.Path = db;
				configuration.LocalDomains.Add("corp.test");
			}
			File.WriteAllText(config, "<configuration><system.runtime.remoting><application><client>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"tcp://127.0.0.1:" + fx.Port + "/RemotingHelper\"/>" +
				"</client></application></system.runtime.remoting></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = config;
			domain = AppDomain.CreateDomain("Reporting activity", null, setup);
			activity = (ActivityProcess)domain.CreateInstanceAndUnwrap(typeof(ActivityProcess).Assembly.FullName, typeof(ActivityProcess).FullName);
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
			using (IConfiguration configuration = ConfigurationFactory.Open(fx.Dir))
			{
				configuration.Reporting.IsEnabled = false;
				configuration.Reporting.Path = "Data/REPORTS.FDB";
				configuration.LocalDomains.Clear();
			}
			File.Delete(config);
			File.Delete(db);
		}

		[Fact]
		public void QueueItemsOfTwoDirectionsAreWrittenWithSendersRecipientsAndThreats()
		{
			activity.Configure(fx.Dir);
			activity.Process("{11111111-0000-0000-0000-000000000001}", "a@corp.test", "x@out.test", (int)MessageDirection.Outbound, "Report one", null, 0, null);
			activity.Process("{11111111-0000-0000-0000-000000000002}", "x@out.test", "smtp:a@corp.test;b@corp.test", (int)MessageDirection.Inbound, "Cheap pills", "DNSBL listed", (int)ReportingAntispamPluginId.Dnsbl, null);
			activity.Process("{11111111-0000-0000-0000-000000000003}", "a@corp.test", "y@out.test", (int)MessageDirection.Outbound, "Infected",
				null, 0, "<ThreatReport><threat><threatpluginid>16</threatpluginid><threatdetail>Virus found</threatdetail></threat></ThreatReport>");
			// an item without its unique id is dropped
			activity.Process("", "a@corp.test", "y@out.test", (int)MessageDirection.Outbound, "No id", null, 0, null);

			using (var connection = new FbConnection(new FbConnectionStringBuilder { Database = db, UserID = "SYSDBA", Password = "masterkey", ServerType = FbServerType.Embedded, Pooling = false }.ToString()))
			{
				connection.Open();
				Func<string, string> one = sql => { using (var c = new FbCommand(sql, connection)) return Convert.ToString(c.ExecuteScalar()); };
				Assert.Equal("3", one("SELECT COUNT(*) FROM \"meces_processed\""));
				// a@corp.test sent two messages (type 2) and received one (type 1); it is a local address, x@out.test is not
				Assert.Equal("2", one("SELECT COUNT(*) FROM \"meces_emailusers\" e JOIN \"meces_users\" u ON u.\"id\" = e.\"userid\" WHERE u.\"emailaddress\" = 'a@corp.test' AND e.\"type\" = 2"));
				Assert.Equal("1", one("SELECT COUNT(*) FROM \"meces_emailusers\" e JOIN \"meces_users\" u ON u.\"id\" = e.\"userid\" WHERE u.\"emailaddress\" = 'a@corp.test' AND e.\"type\" = 1"));
				Assert.Equal("a@corp.test b@corp.test", one("SELECT LIST(\"emailaddress\", ' ') FROM (SELECT \"emailaddress\" FROM \"meces_users\" WHERE \"islocal\" ORDER BY 1)"));
				Assert.Equal(((int)MessageDirection.Inbound).ToString(), one("SELECT \"direction\" FROM \"meces_processed\" WHERE \"uniqueguid\" = '{11111111-0000-0000-0000-000000000002}'"));
				Assert.Equal("DNSBL listed", one("SELECT b.\"blockreason\" FROM \"meces_spam\" s JOIN \"meces_blockreasons\" b ON b.\"id\" = s.\"blockreasonid\" WHERE s.\"pluginid\" = " + (int)ReportingAntispamPluginId.Dnsbl));
				Assert.Equal("Virus found", one("SELECT b.\"blockreason\" FROM \"meces_malware\" m JOIN \"meces_blockreasons\" b ON b.\"id\" = m.\"blockreasonid\" WHERE m.\"pluginid\" = 16 AND m.\"topthreat\""));
			}
		}

		// A custom report of a shipped report (Data/MECES_Reporting.xml) generated by the report manager (065 with 114) of the
		// remoting host over the entries the activity wrote: one inbound spam, one outbound clean message; its server is listed.
		[Fact]
		public void CustomReportOfAShippedReportCountsTheWrittenMessages()
		{
			activity.Configure(fx.Dir);
			activity.Process("{33333333-0000-0000-0000-000000000001}", "x@out.test", "a@corp.test", (int)MessageDirection.Inbound, "Offer", "DNSBL listed", (int)ReportingAntispamPluginId.Dnsbl, null);
			activity.Process("{33333333-0000-0000-0000-000000000002}", "a@corp.test", "x@out.test", (int)MessageDirection.Outbound, "Reply", null, 0, null);
			IReporting reporting = fx.Get<IReporting>("ReportManager");
			Assert.Contains(reporting.GetReportingServers(), s => s.ServerName == Dns.GetHostName().ToLowerInvariant());
			CustomReport custom = new CustomReport { Name = "Blocked today", ReportId = "EmailsBlockedGraph" };
			custom.FilterValues.Date.DateRange = FILTER_RANGE.Today;
			reporting.AddCustomReport(custom);
			try
			{
				Guid guid = Guid.NewGuid();
				reporting.SubmitReport(custom.Id.ToString(), true, guid);
				ReportStatus status;
				for (DateTime end = DateTime.Now.AddSeconds(60); (status = reporting.GetStatus(guid)).Progress == PROGRESS.InProgress && DateTime.Now < end; )
					Thread.Sleep(500);
				Assert.Equal(PROGRESS.Done, status.Progress);
				DataTable rows = ((DataSet)status.Report).Tables["ViewEmailsBlocked"];
				Assert.Equal("Inbound 1 1 0|Outbound 1 0 0|Internal 0 0 0", string.Join("|", rows.Rows.Cast<DataRow>().Select(r => r["Direction"] + " " + r["EmailsReceived"] + " " + r["TotalSpam"] + " " + r["TotalMalware"])));
			}
			finally
			{
				reporting.DeleteCustomReport(custom.Id.ToString());
			}
		}

		// An entry the database refuses (here: its id is there already) is handed back for the recovery queue with
		// its tries counted, up to three; then it is dropped.
		[Fact]
		public void RefusedEntryIsRetriedThreeTimesThenDropped()
		{
			activity.Configure(fx.Dir);
			Assert.Equal("written or dropped", activity.ProcessAgain("{22222222-0000-0000-0000-000000000001}", null));
			Assert.Equal("FbException 0", activity.ProcessAgain("{22222222-0000-0000-0000-000000000001}", null));
			Assert.Equal("FbException 2", activity.ProcessAgain("{22222222-0000-0000-0000-000000000001}", 1));
			Assert.Equal("written or dropped", activity.ProcessAgain("{22222222-0000-0000-0000-000000000001}", 2));
		}
	}

	/// <summary>The plug-in domain: the activity with the reporting settings applied, fed with queue items.</summary>
	public class ActivityProcess : MarshalByRefObject
	{
		MEC.ReportingActivity.ReportingActivity activity;

		public void Configure(string suitePath)
		{
			RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			activity = new MEC.ReportingActivity.ReportingActivity();
			activity.ApplyConfiguration(ReportingActivityConfiguration.Load(suitePath));
		}

		public void Process(string id, string sender, string to, int direction, string subject, string blockReason, int pluginId, string threatReport)
		{
			activity.ProcessItem(NewItem(id, sender, to, direction, subject, blockReason, pluginId, threatReport));
		}

		/// <summary>Processes an item with the tries it already had; the exception's type and the tries the item then holds.</summary>
		public string ProcessAgain(string id, int? tries)
		{
			Item item = NewItem(id, "a@corp.test", "x@out.test", (int)MessageDirection.Outbound, "Again", null, 0, null);
			if (tries.HasValue)
				item.Properties[ItemSchema.PROPID_ReportingFailedQueueTries] = tries.Value;
			try
			{
				activity.ProcessItem(item);
				return "written or dropped";
			}
			catch (Exception e)
			{
				return e.GetType().Name + " " + item.Properties[ItemSchema.PROPID_ReportingFailedQueueTries];
			}
		}

		static Item NewItem(string id, string sender, string to, int direction, string subject, string blockReason, int pluginId, string threatReport)
		{
			var item = new Item();
			item.Properties[ItemSchema.PROPID_ItemUniqueEmailId] = id;
			item.Properties[ItemSchema.PROPID_ItemMessageId] = "<" + subject.Replace(' ', '.') + "@corp.test>";
			item.Properties[ItemSchema.PROPID_ItemSubject] = subject;
			item.Properties[ItemSchema.PROPID_ItemSize] = 1234;
			item.Properties[ItemSchema.PROPID_ItemSenderEmailAddress] = sender;
			item.Properties[ItemSchema.PROPID_ItemScanDateTime] = DateTime.Now;
			item.Properties[ItemSchema.PROPID_ItemScanDirection] = direction;
			item.Properties[ItemSchema.PROPID_ItemAddrTo] = to;
			if (blockReason != null)
			{
				item.Properties[ItemSchema.PROPID_ReportingBlockReason] = blockReason;
				item.Properties[ItemSchema.PROPID_ReportingPluginId] = pluginId;
			}
			if (threatReport != null)
				item.Properties[ItemSchema.PROPID_ItemThreatReport] = threatReport;
			return item;
		}
	}
}
