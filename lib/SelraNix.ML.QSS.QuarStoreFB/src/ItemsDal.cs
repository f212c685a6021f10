/*
 * Items DAL of the quarantine store (IItemsDal, ItemsDalClass SelraNix.ML.QSS.DAL.FB.ItemsDal): items, their
 * properties, parts, threats and top threat per part, and the discard queue, in metadata/QSSMETADATA.FDB. An item
 * moved to the discard queue is no longer in the store; the store's discard timer then deletes its data and records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;

namespace SelraNix.ML.QSS.DAL.FB
{
	public class ItemsDal : IItemsDal
	{
		internal static readonly string[] PropColumns = {
			"itemid", "itempropsid", "itemservername", "itemdatabasename", "itemmailboxname", "itemfoldername", "itemurlname",
			"itemsubject", "itemsendername", "itemsenderaddrtype", "itemsenderemailaddress", "itemsentrepresentingname",
			"itemsentrepresentingaddrtype", "itemsentrepresentingemailaddress", "itemdisplaysrcaddr", "itemreceivedbyname",
			"itemreceivedbyaddrtype", "itemreceivedbyemailaddress", "itemdisplayto", "itemaddrto", "itemdisplaycc", "itemaddrcc",
			"itemdisplaydstaddr", "itemdeliverytime", "itemdeliverydatepart", "itemdeliverytimepart", "itemsubmittime",
			"itemsourceclassid", "itemsourceid", "itemmultiparttype", "itemscanresult", "itemscandirection", "itemthreatreport",
			"itempartcount", "itemtopthreatparentpluginid", "itemtopthreatpluginid", "itemtopthreatdetail", "itemtopthreaterror",
			"itemquarstoretime" };
		internal static readonly string[] IntColumns = {
			"itemsourceid", "itemmultiparttype", "itemscanresult", "itemscandirection", "itempartcount",
			"itemtopthreatparentpluginid", "itemtopthreatpluginid", "itemquarstoretime" };
		internal static readonly string[] TimeColumns = { "itemdeliverytime", "itemdeliverydatepart", "itemdeliverytimepart", "itemsubmittime" };
		private static readonly string[] ItemColumns = { "itemid", "itempropsid", "itemrawdatafile", "itemrawdataencodetype" };
		private static readonly string[] PartColumns = {
			"itemid", "partid", "partindex", "partdisplayname", "partfilename", "partcontentlength", "partcontenttype",
			"partcontentcodepage", "partrendering", "partrawdatafile", "partencoding" };
		private static readonly string[] ThreatColumns = {
			"itemid", "partid", "threatid", "threatparentpluginid", "threatpluginid", "threatpriority", "threatinfringedruleid",
			"threatdetail", "threaterror" };
		private static readonly string[] ThreatPartColumns = { "itemid", "partid", "parttopthreatpluginid", "parttopthreatdetail" };

		private static readonly DateTime QssEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private string m_cs;

		public static IItemsDal createItemsDalInstance()
		{
			return new ItemsDal();
		}

		private static string[] Ddl()
		{
			List<string> props = new List<string>();
			foreach (string c in PropColumns)
			{
				string type = Array.IndexOf(IntColumns, c) >= 0 ? "INTEGER" : Array.IndexOf(TimeColumns, c) >= 0 ? "TIMESTAMP"
					: c == "itemthreatreport" ? "BLOB SUB_TYPE TEXT" : c == "itemid" ? "VARCHAR(40) NOT NULL PRIMARY KEY" : "VARCHAR(400)";
				props.Add(FbStore.DbName(c) + " " + type);
			}
			return new string[] {
				"CREATE TABLE quaritems (itemid VARCHAR(40) NOT NULL PRIMARY KEY, itemidshort INTEGER, itempropsid VARCHAR(40), " +
					"itemrawdatafile VARCHAR(400), itemrawdataencodetype INTEGER, discarded SMALLINT DEFAULT 0 NOT NULL)",
				"CREATE GENERATOR gen_quaritems_short",
				"CREATE TABLE quaritemprops (" + string.Join(", ", props.ToArray()) + ")",
				"CREATE TABLE quaritemparts (itemid VARCHAR(40) NOT NULL, partid VARCHAR(40), partindex INTEGER, partdisplayname VARCHAR(400), " +
					"partfilename VARCHAR(400), partcontentlength BIGINT, partcontenttype VARCHAR(200), partcontentcodepage INTEGER, " +
					"partrendering VARCHAR(200), partrawdatafile VARCHAR(400), partencoding VARCHAR(100))",
				"CREATE TABLE quaritemthreats (itemid VARCHAR(40) NOT NULL, partid VARCHAR(40), threatid VARCHAR(40), threatparentpluginid INTEGER, " +
					"threatpluginid INTEGER, threatpriority INTEGER, threatinfringedruleid VARCHAR(400), threatdetail VARCHAR(4000), threaterror VARCHAR(4000))",
				"CREATE TABLE quaritemthreatparts (itemid VARCHAR(40) NOT NULL, partid VARCHAR(40), parttopthreatpluginid INTEGER, parttopthreatdetail VARCHAR(4000))",
				"CREATE TABLE quardiscardqueue (itemid VARCHAR(40) NOT NULL PRIMARY KEY, itemrawdatafile VARCHAR(400))" };
		}

		internal FbConnection Open()
		{
			return FbStore.Open(m_cs);
		}

		public QSSRESULT initQssDal()
		{
			m_cs = FbStore.ConnectionString("metadata", "QSSMETADATA.FDB");
			FbStore.EnsureDatabase(m_cs, Ddl());
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT uninitQssDal()
		{
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getQssTime(out int qssTime)
		{
			qssTime = (int)(DateTime.UtcNow - QssEpoch).TotalHours;
			return QSSRESULT.QSS_OK;
		}

		private QSSRESULT InsertAll(string table, IEnumerable records, string[] columns)
		{
			using (FbConnection c = Open())
				foreach (Hashtable record in records)
				{
					Hashtable r = (Hashtable)record.Clone();
					if (r.ContainsKey("itemid"))
						r["itemid"] = FbStore.NormId((string)r["itemid"]);
					FbStore.Insert(c, table, r, columns);
				}
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT insertQuarItem(Hashtable item)
		{
			Hashtable r = (Hashtable)item.Clone();
			r["itemid"] = FbStore.NormId((string)r["itemid"]);
			using (FbConnection c = Open())
			{
				FbStore.Insert(c, "quaritems", r, ItemColumns);
				FbStore.Execute(c, "UPDATE quaritems SET itemidshort = GEN_ID(gen_quaritems_short, 1) WHERE itemid = @id", "@id", r["itemid"]);
			}
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT insertItemProps(Hashtable itemProps, int sourceId)
		{
			return InsertAll("quaritemprops", new Hashtable[] { itemProps }, PropColumns);
		}

		public QSSRESULT insertItemParts(ArrayList itemParts, int sourceId)
		{
			return InsertAll("quaritemparts", itemParts, PartColumns);
		}

		public QSSRESULT insertItemThreats(ArrayList itemThreats, int sourceId)
		{
			return InsertAll("quaritemthreats", itemThreats, ThreatColumns);
		}

		public QSSRESULT insertItemThreatParts(ArrayList itemThreatParts, int sourceId)
		{
			return InsertAll("quaritemthreatparts", itemThreatParts, ThreatPartColumns);
		}

		private ArrayList Rows(string sql, params object[] nameValues)
		{
			using (FbConnection c = Open())
				return FbStore.Rows(c, sql, nameValues);
		}

		public QSSRESULT isItemInStore(string itemId)
		{
			return Rows("SELECT itemid FROM quaritems WHERE itemid = @id AND discarded = 0", "@id", FbStore.NormId(itemId)).Count > 0
				? QSSRESULT.ITEM_IN_STORE : QSSRESULT.QSS_FALSE;
		}

		public List<string> loadServernames()
		{
			List<string> names = new List<string>();
			foreach (Hashtable row in Rows("SELECT DISTINCT itemservername FROM quaritemprops WHERE itemservername IS NOT NULL"))
				names.Add((string)row["itemservername"]);
			return names;
		}

		private QSSRESULT One(out Hashtable row, string sql, params object[] nameValues)
		{
			ArrayList rows = Rows(sql, nameValues);
			row = rows.Count > 0 ? (Hashtable)rows[0] : null;
			return row != null ? QSSRESULT.QSS_OK : QSSRESULT.QSS_FAIL;
		}

		public QSSRESULT getItemProps(string itemId, out Hashtable itemProps)
		{
			return One(out itemProps, "SELECT p.*, i.itemidshort, i.itemrawdatafile FROM quaritems i JOIN quaritemprops p ON p.itemid = i.itemid " +
				"WHERE i.itemid = @id AND i.discarded = 0", "@id", FbStore.NormId(itemId));
		}

		public QSSRESULT getItemExtProps(string itemId, out Hashtable itemProps)
		{
			return getItemProps(itemId, out itemProps);
		}

		private const string PartById = "(SELECT partid FROM quaritemparts WHERE itemid = @id AND partindex = @idx)";

		public QSSRESULT getItemPartProps(string itemId, int partIndex, out Hashtable partProps)
		{
			return One(out partProps, "SELECT * FROM quaritemparts WHERE itemid = @id AND partindex = @idx", "@id", FbStore.NormId(itemId), "@idx", partIndex);
		}

		public QSSRESULT getItemFullThreatList(string itemId, out ArrayList threats)
		{
			threats = Rows("SELECT * FROM quaritemthreats WHERE itemid = @id ORDER BY threatpriority DESC", "@id", FbStore.NormId(itemId));
			return QSSRESULT.QSS_OK;
		}

		/// <summary>The threats found on the item as a whole: on the item itself or on its first (for single-part items, only) part.</summary>
		public QSSRESULT getItemRootThreatList(string itemId, out ArrayList threats)
		{
			threats = Rows("SELECT * FROM quaritemthreats WHERE itemid = @id AND (partid = @id OR partid IN (SELECT partid FROM quaritemparts " +
				"WHERE itemid = @id AND partindex = 0)) ORDER BY threatpriority DESC", "@id", FbStore.NormId(itemId));
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getItemPartThreatList(string itemId, int partIndex, out ArrayList threats)
		{
			threats = Rows("SELECT * FROM quaritemthreats WHERE itemid = @id AND partid IN " + PartById, "@id", FbStore.NormId(itemId), "@idx", partIndex);
			return QSSRESULT.QSS_OK;
		}

		/// <summary>The part's top threat (its threat row of the highest priority); a part with no threat has none (an empty row, which the caller reads as no threat).</summary>
		public QSSRESULT getItemPartTopThreat(string itemId, int partIndex, out Hashtable topThreat)
		{
			ArrayList rows = Rows("SELECT * FROM quaritemthreats WHERE itemid = @id AND partid IN " + PartById + " ORDER BY threatpriority DESC", "@id", FbStore.NormId(itemId), "@idx", partIndex);
			topThreat = rows.Count > 0 ? (Hashtable)rows[0] : new Hashtable();
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getItemSourceID(string itemId, out int sourceId)
		{
			Hashtable row;
			QSSRESULT res = One(out row, "SELECT p.itemsourceid FROM quaritems i JOIN quaritemprops p ON p.itemid = i.itemid " +
				"WHERE i.itemid = @id AND i.discarded = 0 AND p.itemsourceid IS NOT NULL", "@id", FbStore.NormId(itemId));
			sourceId = row != null ? (int)row["itemsourceid"] : 0;
			return res;
		}

		public string getFullFilename(string itemId)
		{
			return FbStore.RawDataFile(itemId);
		}

		public IQuarSnapShotFromFilter getSnapShotFromFilter(QssScanPlugInInfoManager scanPlugInInfo, QssDirectoryServices dirsvc, IQuarFilterDef filterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage)
		{
			SnapShot snap = new SnapShot(this, scanPlugInInfo);
			snap.refreshSnapShot(filterDef, sortPropsOverride, itemsPerPage);
			return snap;
		}

		public QSSRESULT getQuarDiscardQueue(out ArrayList itemIds)
		{
			itemIds = new ArrayList();
			foreach (Hashtable row in Rows("SELECT itemid FROM quardiscardqueue"))
				itemIds.Add(row["itemid"]);
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getQuarDiscardItem(string itemId, out Hashtable item)
		{
			QSSRESULT res = One(out item, "SELECT * FROM quardiscardqueue WHERE itemid = @id", "@id", FbStore.NormId(itemId));
			if (item != null && !item.ContainsKey("itemrawdatafile"))
				item["itemrawdatafile"] = "";
			return res;
		}

		public QSSRESULT insertDiscardItem(Hashtable item)
		{
			using (FbConnection c = Open())
				FbStore.Execute(c, "UPDATE OR INSERT INTO quardiscardqueue (itemid, itemrawdatafile) VALUES (@id, @file) MATCHING (itemid)",
					"@id", FbStore.NormId((string)item["itemid"]), "@file", item["itemrawdatafile"]);
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT moveItemToDiscardQueue(string itemId)
		{
			string id = FbStore.NormId(itemId);
			using (FbConnection c = Open())
			{
				if (FbStore.Execute(c, "UPDATE quaritems SET discarded = 1 WHERE itemid = @id AND discarded = 0", "@id", id) == 0)
					return QSSRESULT.QSS_FAIL;
				FbStore.Execute(c, "DELETE FROM quardiscardqueue WHERE itemid = @id", "@id", id);
				FbStore.Execute(c, "INSERT INTO quardiscardqueue (itemid, itemrawdatafile) SELECT itemid, itemrawdatafile FROM quaritems WHERE itemid = @id", "@id", id);
			}
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT doQuarDiscardItemMetaData(string itemId)
		{
			string id = FbStore.NormId(itemId);
			using (FbConnection c = Open())
				foreach (string table in new string[] { "quaritemthreatparts", "quaritemthreats", "quaritemparts", "quaritemprops", "quaritems", "quardiscardqueue" })
					FbStore.Execute(c, "DELETE FROM " + table + " WHERE itemid = @id", "@id", id);
			return QSSRESULT.QSS_OK;
		}
	}
}
