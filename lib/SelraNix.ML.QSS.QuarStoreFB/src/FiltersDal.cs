/*
 * Filters DAL of the quarantine store (IQssDalQuarFilters, FiltersDalClass SelraNix.ML.QSS.DAL.FB.FiltersDal): the
 * predefined and saved filter definitions (search folders, RSS feeds, auto-purge) in filters/QSSFILTERS.FDB, table quarfiltersinfo.
 * A created definition is saved by saveFilterDef; the mask of the list calls selects system filters (1), filters
 * with an RSS feed (2) and filters with auto-purge (4).
 */
using System;
using System.Collections;
using FirebirdSql.Data.FirebirdClient;
using SelraNix.ML.QSS.DAL.QuarFilters;

namespace SelraNix.ML.QSS.DAL.FB
{
	public class FiltersDal : IQssDalQuarFilters
	{
		private string m_cs;

		public static IQssDalQuarFilters createDalFiltersInstance()
		{
			return new FiltersDal();
		}

		public QSSRESULT initDalQuarFilters(Hashtable data)
		{
			m_cs = FbStore.ConnectionString("filters", "QSSFILTERS.FDB");
			FbStore.EnsureDatabase(m_cs, new string[] {
				"CREATE TABLE quarfiltersinfo (filterid VARCHAR(100) NOT NULL PRIMARY KEY, filterdisplayname VARCHAR(400), sysfilter SMALLINT, " +
				"autopurgeenabled SMALLINT, autopurgeinterval INTEGER, rssfeedenabled SMALLINT, rssfeedupdateinterval INTEGER, rssfeedmaxitems INTEGER, " +
				"rssprivacyguidenabled SMALLINT, rssprivacyguid VARCHAR(100), filterdefstring BLOB SUB_TYPE TEXT, spamfilterdefstring BLOB SUB_TYPE TEXT)" });
			// the predefined folders (system filters), which the pages and the resubmission load by these ids; the pages draw the
			// dated ones' definitions themselves, "allitems" has none (every item); feed settings as a new search folder's
			string[,] predefined = { { "today", "Today" }, { "yesterday", "Yesterday" }, { "thisweek", "This Week" }, { "allitems", "All Items" } };
			for (int i = 0; i < predefined.GetLength(0); i++)
			{
				IQuarFilterDef def = null;
				if (loadFilterDef(predefined[i, 0], ref def) != QSSRESULT.QSS_OK)
					saveFilterDef(new QuarFilterDef(predefined[i, 0], predefined[i, 1], true, false, 0, false, 10, 100, false, "", "", ""));
			}
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT uninitDalQuarFilters()
		{
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT createFilterDef(ref IQuarFilterDef filterDef)
		{
			return createFilterDef(ref filterDef, Guid.NewGuid().ToString());
		}

		public QSSRESULT createFilterDef(ref IQuarFilterDef filterDef, string filterId)
		{
			filterDef = new QuarFilterDef(filterId);
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT createFilterDefForMEC(ref IQuarFilterDef filterDef, string filterId)
		{
			return createFilterDef(ref filterDef, filterId);
		}

		private ArrayList Rows(string where, params object[] nameValues)
		{
			using (FbConnection c = FbStore.Open(m_cs))
				return FbStore.Rows(c, "SELECT * FROM quarfiltersinfo" + where + " ORDER BY filterdisplayname", nameValues);
		}

		private static bool Flag(Hashtable row, string column)
		{
			return row.ContainsKey(column) && Convert.ToInt32(row[column]) != 0;
		}

		private static int Number(Hashtable row, string column)
		{
			return row.ContainsKey(column) ? Convert.ToInt32(row[column]) : 0;
		}

		private static string Text(Hashtable row, string column)
		{
			return row.ContainsKey(column) ? (string)row[column] : "";
		}

		private static IQuarFilterDef ToDef(Hashtable row)
		{
			return new QuarFilterDef((string)row["filterid"], Text(row, "filterdisplayname"), Flag(row, "sysfilter"), Flag(row, "autopurgeenabled"),
				Number(row, "autopurgeinterval"), Flag(row, "rssfeedenabled"), Number(row, "rssfeedupdateinterval"), Number(row, "rssfeedmaxitems"),
				Flag(row, "rssprivacyguidenabled"), Text(row, "rssprivacyguid"), Text(row, "filterdefstring"), Text(row, "spamfilterdefstring"));
		}

		private static bool Matches(IQuarFilterDef def, ulong mask)
		{
			return ((mask & 1UL) != 0 && def.SysFilter) || ((mask & 2UL) != 0 && def.RssFeedEnabled) || ((mask & 4UL) != 0 && def.AutoPurgeEnabled);
		}

		public QSSRESULT loadFilterDef(string filterId, ref IQuarFilterDef filterDef)
		{
			ArrayList rows = Rows(" WHERE filterid = @id", "@id", filterId);
			filterDef = rows.Count > 0 ? ToDef((Hashtable)rows[0]) : null;
			return filterDef != null ? QSSRESULT.QSS_OK : QSSRESULT.QSS_FAIL;
		}

		public QSSRESULT saveFilterDef(IQuarFilterDef d)
		{
			using (FbConnection c = FbStore.Open(m_cs))
				FbStore.Execute(c, "UPDATE OR INSERT INTO quarfiltersinfo (filterid, filterdisplayname, sysfilter, autopurgeenabled, autopurgeinterval, " +
					"rssfeedenabled, rssfeedupdateinterval, rssfeedmaxitems, rssprivacyguidenabled, rssprivacyguid, filterdefstring, spamfilterdefstring) " +
					"VALUES (@id, @name, @sys, @purge, @purgeDays, @rss, @rssInterval, @rssMax, @guidOn, @guid, @def, @spamDef) MATCHING (filterid)",
					"@id", d.FilterId, "@name", d.FilterDisplayName, "@sys", d.SysFilter, "@purge", d.AutoPurgeEnabled, "@purgeDays", d.AutoPurgeInterval,
					"@rss", d.RssFeedEnabled, "@rssInterval", d.RssFeedUpdateInterval, "@rssMax", d.RssFeedMaxItems, "@guidOn", d.RssPrivacyGuidEnabled,
					"@guid", d.RssPrivacyGuid, "@def", d.FilterDefString, "@spamDef", d.SpamFilterDefString);
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT purgeFilterDef(string filterId)
		{
			using (FbConnection c = FbStore.Open(m_cs))
				return FbStore.Execute(c, "DELETE FROM quarfiltersinfo WHERE filterid = @id", "@id", filterId) > 0 ? QSSRESULT.QSS_OK : QSSRESULT.QSS_FAIL;
		}

		public QSSRESULT getFilterIdList(ref ArrayList filterIdList)
		{
			return getFilterIdListByMask(ulong.MaxValue, ref filterIdList);
		}

		public QSSRESULT getFilterIdListByMask(ulong mask, ref ArrayList filterIdList)
		{
			Hashtable defs = null;
			getFilterDefListByMask(mask, ref defs);
			filterIdList = new ArrayList();
			foreach (Hashtable row in Rows(""))
				if (defs.ContainsKey(row["filterid"]))
					filterIdList.Add(row["filterid"]);
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getFilterDefList(ref Hashtable filterDefList)
		{
			return getFilterDefListByMask(ulong.MaxValue, ref filterDefList);
		}

		/// <summary>All filters when every bit is set, else those matching a bit of the mask; by filter id.</summary>
		public QSSRESULT getFilterDefListByMask(ulong mask, ref Hashtable filterDefList)
		{
			filterDefList = new Hashtable();
			foreach (Hashtable row in Rows(""))
			{
				IQuarFilterDef def = ToDef(row);
				if (mask == ulong.MaxValue || Matches(def, mask))
					filterDefList[def.FilterId] = def;
			}
			return QSSRESULT.QSS_OK;
		}
	}
}
