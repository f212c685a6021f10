using System;
using System.Collections;
using System.IO;
using System.Linq;
using BackEnd.Tests.RemotingHost;
using MEC;
using SelraNix.ML.QSS;
using Xunit;

namespace BackEnd.Tests.QuarantineStore
{
	/// <summary>
	/// The quarantine store server (121) as the remoting host publishes it (QuarantineStore), over its Firebird
	/// store in the host's product folder: mail items added through its input, listed by a filter, opened,
	/// approved into the pickup folder, discarded, and found through a saved filter; the audit log.
	/// </summary>
	[Collection("Remoting host")]
	public class QuarantineStoreTests
	{
		readonly RemotingHostFixture fx;
		readonly IQuarantineStore store;

		public QuarantineStoreTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			store = fx.Get<IQuarantineStore>("QuarantineStore");
		}

		/// <summary>Quarantines a mail of FenroTia's item source (1) with a unique subject (and an attachment eicar.com
		/// of this content); returns its id.</summary>
		string Add(string sender, string subject, string threatReport = null, string attachment = null, bool named = true)
		{
			string file = Path.Combine(fx.Dir, Guid.NewGuid().ToString("N") + ".eml");
			File.WriteAllText(file, "From: " + sender + "\r\nTo: bob@corp.com\r\nSubject: " + subject + "\r\n" + (attachment == null ? "\r\nbody of " + subject + "\r\n" :
				"Content-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\n\r\nbody of " + subject + "\r\n--b\r\nContent-Disposition: attachment; filename=eicar.com\r\n\r\n" + attachment + "\r\n--b--\r\n"));
			Hashtable props = new Hashtable();
			props[ItemSchema.PROPID_ItemMultiPartType] = (uint)ItemSchema.ItemMultiPartType.Uni;
			props[ItemSchema.PROPID_ItemSourceId] = 1u;
			props[ItemSchema.PROPID_ItemSourceClassId] = "1";
			props[ItemSchema.PROPID_ItemSubject] = subject;
			props[ItemSchema.PROPID_ItemSenderEmailAddress] = sender;
			props[ItemSchema.PROPID_ItemAddrTo] = "SMTP:bob@corp.com;"; // the agents' form: each address with its type
			props[ItemSchema.PROPID_ItemDeliveryTime] = DateTime.Now;
			if (named) props[ItemSchema.PROPID_ItemRawDataFile] = file; // the store names its raw data itself
			props[ItemSchema.PROPID_ItemThreatReport] = threatReport;
			string id;
			Assert.Equal(QSSRESULT.QSS_OK, store.getQuarInput().addQuarItem(props, file, out id));
			return id;
		}

		static QuarFilterDef Filter(IQuarFilterBase filter)
		{
			QuarFilterDef def = new QuarFilterDef("");
			def.FilterDefString = QuarFilterCoDec.GetDefStringFromFilter(filter);
			return def;
		}

		ArrayList List(IQuarFilterDef def)
		{
			ArrayList page;
			store.getQuarFilterManager().getQuarSnapShotFromFilter(def, null, 100).getPage(1, out page);
			return page;
		}

		static string Tag()
		{
			return Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		[Fact]
		public void ItemsAreListedBySenderAndOpenWithTheirData()
		{
			string tag = Tag();
			string first = Add("alice@ext.com", tag + " one");
			Add("alice@ext.com", tag + " two");
			Add("carol@ext.com", tag + " three");

			QuarComplexFilter filter = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);
			filter.addCondition(new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, tag));
			filter.addCondition(new QuarSimpleFilter("ItemDisplaySrcAddr", FILTEROPERATORS.CONTAINS, "ALICE"));
			ArrayList page = List(Filter(filter));
			Assert.Equal(new[] { tag + " one", tag + " two" }, page.Cast<Hashtable>().Select(i => (string)i["ItemSubject"]).OrderBy(s => s));
			Assert.All(page.Cast<Hashtable>(), i => Assert.Equal("[SMTP:alice@ext.com];", i["ItemDisplaySrcAddr"]));

			IQuarManageItem items = store.getQuarManageItem();
			Hashtable props;
			Assert.Equal(QSSRESULT.QSS_OK, items.getItemProps(first, out props));
			Assert.Equal(tag + " one", props[ItemSchema.PROPID_ItemSubject]);
			Assert.Equal("alice@ext.com", props[ItemSchema.PROPID_ItemSenderEmailAddress]);
			Stream data;
			Assert.Equal(QSSRESULT.QSS_OK, items.getItemData(first, out data));
			Assert.Contains("body of " + tag + " one", new StreamReader(data).ReadToEnd());
			// the item page shows a text part without a file name as the body
			Assert.Equal(1, Convert.ToInt32(props[ItemSchema.PROPID_ItemPartCount]));
			Hashtable part;
			Assert.Equal(QSSRESULT.QSS_OK, items.getItemPartProps(first, 0, out part));
			Assert.Equal("text/plain", part[ItemSchema.PROPNAME_PartContentType]);
			Stream body;
			Assert.Equal(QSSRESULT.QSS_OK, items.getItemPartData(first, 0, out body));
			Assert.Equal("body of " + tag + " one", new StreamReader(body).ReadToEnd().TrimEnd());
		}

		[Fact]
		public void AnItemWithoutARawDataFileEntryIsAddedAndOneWithoutASourceLeavesNoRawData()
		{
			string tag = Tag(), id;
			Add("hank@ext.com", tag + " unnamed", named: false);
			Assert.Single(List(Filter(new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, tag))));
			string file = Path.Combine(fx.Dir, tag + ".eml");
			File.WriteAllText(file, "Subject: no source\r\n\r\nbody\r\n");
			Hashtable props = new Hashtable { { ItemSchema.PROPID_ItemMultiPartType, (uint)ItemSchema.ItemMultiPartType.Uni } };
			Assert.Equal(QSSRESULT.QSS_FAIL, store.getQuarInput().addQuarItem(props, file, out id));
			Assert.False(File.Exists(fx.Dir + "QuarStoreFB/rawdata/" + id + ".eml"), id);
		}

		[Fact]
		public void TheInfectedPartOfAnItemGivesItsTopThreat()
		{
			// the engine reports the virus on the attachment, the second MIME part
			string id = Add("gina@ext.com", Tag() + " infected", "<ThreatReport><threat><threatpluginid>6</threatpluginid><threatinfringedruleid>Rule://virusscan/virusscan</threatinfringedruleid>" +
				"<threatdetail>EICAR-Test-File</threatdetail><threaterror>Virus found</threaterror><partid>1</partid><isitemlevel>false</isitemlevel></threat></ThreatReport>", "virus");
			Hashtable part;
			ArrayList bodyThreats;
			Assert.Equal(QSSRESULT.QSS_OK, store.getQuarManageItem().getItemPartProps(id, 1, out part));
			Assert.Equal("eicar.com", part[ItemSchema.PROPNAME_PartFileName]);
			Assert.Equal("Virus found", part[ItemSchema.PROPNAME_PartTopThreatError]);
			Assert.NotEqual("N/A", Assert.IsType<string>(part[ItemSchema.PROPNAME_PartTopThreatPlugInDisplayName]));
			Assert.Equal(QSSRESULT.QSS_OK, store.getQuarManageItem().getItemPartThreatList(id, 0, out bodyThreats));
			Assert.Empty(bodyThreats);
		}

		[Fact]
		public void ApproveWritesTheMailToThePickupFolderAndDiscardRemovesTheItem()
		{
			string tag = Tag();
			string approved = Add("dave@ext.com", tag + " approved");
			string discarded = Add("dave@ext.com", tag + " discarded");
			IQuarManageItem items = store.getQuarManageItem();

			Assert.Equal(QSSRESULT.QSS_OK, items.approveItem(approved));
			string mail = Directory.GetFiles(Path.Combine(fx.Dir, "pickup")).Select(File.ReadAllText).Single(m => m.Contains(tag + " approved"));
			Assert.StartsWith("X-Sender: dave@ext.com\r\nX-Receiver: bob@corp.com\r\nFrom: dave@ext.com", mail);

			Assert.Equal(QSSRESULT.QSS_OK, items.discardItem(discarded));
			Assert.Equal(QSSRESULT.QSS_FALSE, items.discardItem(discarded));
			Assert.Empty(List(Filter(new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, tag))));
		}

		[Fact]
		public void ASavedFilterListsOnlyItsMatches()
		{
			string tag = Tag();
			Add("erin@ext.com", tag + " kept");
			Add("frank@ext.com", tag + " other");
			IQuarFilterManager filters = store.getQuarFilterManager();
			IQuarFilterDef def;
			Assert.Equal(QSSRESULT.QSS_OK, filters.createFilterDef(out def));
			def.FilterDisplayName = "From erin";
			def.FilterDefString = QuarFilterCoDec.GetDefStringFromFilter(new QuarSimpleFilter("ItemDisplaySrcAddr", FILTEROPERATORS.CONTAINS, "erin@"));
			Assert.Equal(QSSRESULT.QSS_OK, filters.saveFilterDef(def));

			ArrayList ids;
			filters.getFilterIdList(out ids);
			Assert.Contains(def.FilterId, ids.Cast<string>());
			ArrayList page;
			filters.getQuarSnapShotFromFilter(def.FilterId, null, 10).getPage(1, out page);
			Assert.Equal(new[] { tag + " kept" }, page.Cast<Hashtable>().Select(i => (string)i["ItemSubject"]).Where(s => s.StartsWith(tag)));
		}

		[Fact]
		public void TheRssContextGivesThePredefinedAndSavedFolders()
		{
			IQuarFilterManager filters = store.getQuarFilterManager();
			IQuarFilterDef def;
			filters.createFilterDef(out def);
			def.FilterDisplayName = "No feed";
			filters.saveFilterDef(def);
			Hashtable rss = filters.getListDefinedFilterByContext("RSS")["RSS"];
			Assert.All(new[] { "today", "yesterday", "thisweek", "allitems", def.FilterId }, id => Assert.Contains(id, rss.Keys.Cast<string>()));
			Assert.True(((IQuarFilterDef)rss["allitems"]).SysFilter);
		}

		[Fact]
		public void TheAuditLogGetsALinePerEntry()
		{
			IQuarAudit audit = store.getQuarAudit();
			Assert.True(audit.AddEntry("admin", new DateTime(2026, 3, 4, 5, 6, 7), AuditOperation.Approve, "\"a@ext.com\",\"b@corp.com\",\"hi\",\"\""));
			Assert.StartsWith(fx.Dir, audit.AuditFile);
			Assert.Contains("\"2026-03-04\",\"5:06:07\",\"admin\",\"Approve\",\"a@ext.com\"", File.ReadAllText(audit.AuditFile));
		}
	}
}
