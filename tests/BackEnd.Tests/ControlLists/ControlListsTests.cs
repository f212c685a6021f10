using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.GBL;
using MailEssentials.ControlLists.Personal.Blacklist;
using MailEssentials.Logger;
using MEC.Configuration.Base.ControlLists;
using Xunit;

namespace BackEnd.Tests.ControlLists
{
	/// <summary>The control lists as the list pages, the client service and setup open them: factory, Init(Data folder).</summary>
	public class ControlListsTests : IDisposable
	{
		private const string Sid = "S-1-5-21-1111-2222-3333-1105";
		private readonly string dataDir;

		public ControlListsTests()
		{
			dataDir = Path.Combine(Path.GetTempPath(), "ctl" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(dataDir);
		}

		public void Dispose()
		{
			Directory.Delete(dataDir, true);
		}

		private CGBL_DBHandler OpenGlobalBlacklist()
		{
			CGBL_DBHandler db = new CDBFactory(SetupType.GatewayAntispam).GetGlobalBlacklistDB();
			Assert.True(db.Init(dataDir));
			return db;
		}

		[Fact]
		public void GlobalBlacklistEntryIsFoundByPagedSearchAndInFullList()
		{
			CGBL_DBHandler db = OpenGlobalBlacklist();
			Assert.True(db.AddOrUpdate(new GlobalBlacklist("*@bulkmail.example", (EmailType)5, "bulk sender")));
			Assert.True(db.AddOrUpdate(new GlobalBlacklist("offers@shop.example", (EmailType)5, "")));

			int found;
			List<GlobalBlacklist> page = db.GetGlobalBlacklist("bulkmail", 1, 10, out found);
			Assert.Equal(1, found);
			Assert.Equal("*@bulkmail.example", page.Single().Email);
			Assert.Equal(5, page.Single().Type);
			Assert.Equal("bulk sender", page.Single().Description);

			// the export page writes every entry
			Assert.Equal(new[] { "*@bulkmail.example", "offers@shop.example" }, db.GetAllGlobalBlacklist().Select(e => e.Email));
		}

		[Fact]
		public void AddOrUpdateOfAnEntryAlreadyListedChangesItsDescriptionOnly()
		{
			CGBL_DBHandler db = OpenGlobalBlacklist();
			db.AddOrUpdate(new GlobalBlacklist("offers@shop.example", (EmailType)5, "old"));
			db.AddOrUpdate(new GlobalBlacklist("OFFERS@shop.example", (EmailType)5, "new"));
			db.AddOrUpdate(new GlobalBlacklist("offers@shop.example", (EmailType)4, "as recipient"));

			List<GlobalBlacklist> all = db.GetAllGlobalBlacklist();
			Assert.Equal(2, all.Count);
			Assert.Equal("new", all.Single(e => e.Type == 5).Description);
		}

		[Fact]
		public void SecondPageHoldsTheEntriesAfterTheFirstAndCountsAllMatches()
		{
			CGBL_DBHandler db = OpenGlobalBlacklist();
			db.AddOrUpdate(new List<GlobalBlacklist>
			{
				new GlobalBlacklist("a@spam.example", (EmailType)5), new GlobalBlacklist("b@spam.example", (EmailType)5),
				new GlobalBlacklist("c@spam.example", (EmailType)5), new GlobalBlacklist("d@ham.example", (EmailType)5)
			});

			int found;
			List<GlobalBlacklist> page = db.GetGlobalBlacklist("spam", 2, 2, out found);
			Assert.Equal(3, found);
			Assert.Equal(new[] { "c@spam.example" }, page.Select(e => e.Email));
		}

		[Fact]
		public void DefaultEntriesAddedAgainAreNotDuplicated()
		{
			// setup's InsertDefault*Entries may run on every upgrade
			CGBL_DBHandler db = OpenGlobalBlacklist();
			var defaults = new List<GlobalBlacklist> { new GlobalBlacklist { Email = "*@spam.example", Type = 5 } };
			db.Add(defaults);
			db.Add(defaults);
			Assert.Single(db.GetAllGlobalBlacklist());
		}

		[Fact]
		public void CreatingTheDatabaseOverAnOlderFileAddsMissingTablesAndKeepsRows()
		{
			string path = dataDir + "ControlLists.sdf";
			using (SqlCeEngine engine = new SqlCeEngine("Data Source=" + path))
				engine.CreateDatabase();
			SqlCeConnection conn = new SqlCeConnection("Data Source=" + path);
			conn.Open();
			new SqlCeCommand("CREATE TABLE [GlobalBlacklist] ([Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [Email] nvarchar(255) NOT NULL, [Type] int NOT NULL, [Description] nvarchar(250) NOT NULL)", conn).ExecuteNonQuery();
			new SqlCeCommand("INSERT INTO [GlobalBlacklist] ([Email], [Type], [Description]) VALUES ('kept@old.example', 5, '')", conn).ExecuteNonQuery();
			conn.Close();

			Assert.True(CHelper.CreateControlListDB(dataDir, new ConsoleLogger()));

			Assert.Equal("kept@old.example", OpenGlobalBlacklist().GetAllGlobalBlacklist().Single().Email);
			var awl = new CDBFactory(SetupType.Server).GetAutoWhitelistDB();
			Assert.True(awl.Init(dataDir));
			awl.Add(new List<AutoWhitelist> { new AutoWhitelist("friend@partner.example", 3) });
			Assert.Equal(new[] { "friend@partner.example" }, awl.GetAllAutoWhitelist().Values);
		}

		[Fact]
		public void PersonalBlacklistEntryOfASidIsListedAndDeleted()
		{
			CPBL_DBHandler db = new CDBFactory(SetupType.MASTER).GetPersonalBlacklistDB();
			Assert.True(db.Init(dataDir));
			try
			{
				Assert.True(db.Add(Sid, "spammer@bulk.example"));
				Assert.Equal(new[] { Sid }, db.GetBlacklistSIDs());
				Assert.Equal(new[] { "spammer@bulk.example" }, db.GetBlacklistedEmails(Sid, 1, 10));
				Assert.Equal(1, db.GetNumberOfBlacklistedEmails(Sid));

				Assert.True(db.Delete(Sid, "spammer@bulk.example"));
				Assert.Equal(0, db.GetNumberOfBlacklistedEmails(Sid));
			}
			finally
			{
				db.UnInit();
			}
		}

		[Fact]
		public void InvalidAddressIsRefusedBeforeAnyListIsOpened()
		{
			var ex = Assert.Throws<EmailOrDomainInvalidException>(
				() => new EmailListUtility().AddEmailOrDomainToList("spam@@bulk example", "", EmailListUtility.ParseEmailType("Check sender"), false));
			Assert.Equal(EmailListUtilityException.EmailListUtilityExceptionCode.EmailOrDomainInvalid, ex.ExceptionCode);
		}

		[Fact]
		public void EntryAddedByTheListPageIsListedThenRemovedAndBothChangesAreLoggedForTheOtherNodes()
		{
			// no Data folder is passed: the product's (SuitePath/ProductPath app setting, else the program's folder)
			string productData = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Antispam"), "Data");
			string entry = "*@*.b" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".example";
			var utility = new EmailListUtility();

			utility.AddEmailOrDomainToList(entry, "from the dashboard", EmailListUtility.ParseEmailType("Check sender"), false);
			CGBL_DBHandler db = new CDBFactory(SetupType.GatewayAntispam).GetGlobalBlacklistDB();
			Assert.True(db.Init(productData));
			int found;
			GlobalBlacklist row = db.GetGlobalBlacklist(entry, 1, 10, out found).Single();
			Assert.Equal(5, row.Type);

			utility.RemoveEmailOrDomainFromList(new List<MEC.Configuration.Base.WhitelistBlocklistDomainObj>
				{ new MEC.Configuration.Base.WhitelistBlocklistDomainObj { Email = entry, EmailType = (EmailType)row.Type } }, false);
			db.GetGlobalBlacklist(entry, 1, 10, out found);
			Assert.Equal(0, found);

			var log = new System.Data.DataTable();
			SqlCeConnection conn = new SqlCeConnection("Data Source=" + Path.Combine(productData, "ControlLists.sdf"));
			SqlCeCommand cmd = new SqlCeCommand("SELECT [Module], [Action] FROM [MultiNodeLog] WHERE [Entry] LIKE ? ORDER BY [Id]", conn);
			cmd.Parameters.Add("entry", "%" + entry + "%");
			new SqlCeDataAdapter(cmd).Fill(log);
			Assert.Equal(new[] { (int)MEC.Configuration.Base.Module.GlobalBlacklist, (int)MEC.Configuration.Base.MultiNodeAction.Add,
			                     (int)MEC.Configuration.Base.Module.GlobalBlacklist, (int)MEC.Configuration.Base.MultiNodeAction.Delete },
				log.Rows.Cast<System.Data.DataRow>().SelectMany(r => new[] { Convert.ToInt32(r[0]), Convert.ToInt32(r[1]) }));
		}

		[Fact]
		public void DropDownTypesMapToTheNumbersTheListsStore()
		{
			// the numbers the export writes and the REST service reads (0 MIME to ... 5 from)
			Assert.Equal(0, (int)EmailListUtility.ParseEmailType("Check MIME recipient only"));
			Assert.Equal(3, (int)EmailListUtility.ParseEmailType("Check SMTP sender only"));
			Assert.Equal(5, (int)EmailListUtility.ParseEmailType("Check sender"));
		}
	}
}
