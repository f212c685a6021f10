using System;
using System.Data;
using System.IO;
using System.Threading;
using BackEnd.Tests.AttendantService;
using LANDETRO.ML.MiddleMan;
using MailEssentials.Configuration;
using MEC.Configuration.Base;
using MailEssentials.Utilities.NativeWrappers;
using MEC;
using MEC.Reporting.Base;
using IReporting = MEC.Reporting.Base.IReporting;
using IPropertyBag = MailEssentials.Utilities.NativeWrappers.IPropertyBag;
using Xunit;

namespace BackEnd.Tests.ReportingActivity
{
	/// <summary>
	/// From the program's start with reporting turned on in the configuration database that setup lays (Firebird,
	/// Data/REPORTS.FDB) and a local domain: the activity (018) writes the items of its queue landetromereportq into the reporting database,
	/// and the report manager (065 with 114) that the reporting pages ask finds the sender in the user-communication search; the program then ends on Enter.
	/// </summary>
	[Collection("Program start")]
	public class ReportingSearchTests
	{
		[Fact]
		public void QueuedItemIsWrittenAndItsSenderFoundByTheUserSearch()
		{
			string root = AttendantServiceTests.Root, db = Path.Combine(root, "Data", "REPORTS.FDB");
			bool hadDb = File.Exists(db);
			string sender = "s" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@corp.test";
			using (IConfiguration configuration = ConfigurationFactory.Open(root))
			{
				configuration.Reporting.IsEnabled = true;
				configuration.LocalDomains.Add("corp.test"); // the search lists the local users
			}
			try
			{
				IPropertyBag settings = PropertyBag.CreatePropertyBag();
				object dir = Path.Combine(root, "MiddleQueue"), name = "landetromereportq";
				settings.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref dir);
				settings.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref name);
				IMiddleManTx tx = new MiddleManTxClass();
				tx.Init((LANDETRO.ML.MiddleMan.IPropertyBag)settings);
				IPropertyBag item = PropertyBag.CreatePropertyBag();
				foreach (object[] p in new[] {
					new object[] { ItemSchema.PROPID_ItemUniqueEmailId, "{" + Guid.NewGuid() + "}" }, new object[] { ItemSchema.PROPID_ItemMessageId, "<r1@corp.test>" },
					new object[] { ItemSchema.PROPID_ItemSubject, "Quarterly" }, new object[] { ItemSchema.PROPID_ItemSize, 1234 },
					new object[] { ItemSchema.PROPID_ItemSenderEmailAddress, sender }, new object[] { ItemSchema.PROPID_ItemAddrTo, "x@out.test" },
					new object[] { ItemSchema.PROPID_ItemScanDateTime, DateTime.Now }, new object[] { ItemSchema.PROPID_ItemScanDirection, (int)MessageDirection.Outbound } })
				{
					object v = p[1];
					item.Write((string)p[0], ref v);
				}
				tx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)item, null);

				DataSet users = null;
				string output = AttendantServiceTests.RunHost(root, "Plugin ReportingActivity started.", () =>
				{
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
	}
}
