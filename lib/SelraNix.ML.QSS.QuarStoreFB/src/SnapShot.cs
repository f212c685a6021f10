/*
 * A snapshot of the items a filter definition selects (IQuarSnapShotFromFilter), in pages. The filter (simple and
 * complex filters of the definition string) becomes the WHERE clause over the item properties, its values passed
 * as parameters: a property names the column of the same name (ItemSubject: itemsubject); threat properties
 * (ThreatDetail, ThreatPlugInId, ...) match any of the item's threats, or with the "unique" operator its top threat;
 * "contains" is a case-insensitive substring match. A property the store does not keep matches no item. Each item
 * of a page is a Hashtable keyed by the property names of MEC.ItemSchema (ItemId, ItemIdShort, ItemSubject, ...).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using FirebirdSql.Data.FirebirdClient;
using MEC;

namespace SelraNix.ML.QSS.DAL.FB
{
	public class SnapShot : MarshalByRefObject, IQuarSnapShotFromFilter
	{
		private static readonly string[] ThreatColumns = { "threatparentpluginid", "threatpluginid", "threatpriority", "threatinfringedruleid", "threatdetail", "threaterror" };
		private static Dictionary<string, string> s_propNames;

		private readonly ItemsDal m_dal;
		private readonly QssScanPlugInInfoManager m_scanPlugInInfo;
		private ArrayList m_items = new ArrayList();
		private int m_itemsPerPage;

		public SnapShot(ItemsDal dal, QssScanPlugInInfoManager scanPlugInInfo)
		{
			m_dal = dal;
			m_scanPlugInInfo = scanPlugInInfo;
		}

		/// <summary>Column name (lower case) to the property name of MEC.ItemSchema.</summary>
		private static Dictionary<string, string> PropNames
		{
			get
			{
				if (s_propNames == null)
				{
					Dictionary<string, string> names = new Dictionary<string, string>();
					foreach (FieldInfo f in typeof(MEC.ItemSchema).GetFields(BindingFlags.Public | BindingFlags.Static))
						if (f.Name.StartsWith("PROPNAME_") && f.FieldType == typeof(string))
							names[((string)f.GetValue(null)).ToLowerInvariant()] = (string)f.GetValue(null);
					// the names the filters and readers use for columns that have no PROPNAME in ItemSchema
					foreach (string name in new string[] { "ItemDisplaySrcAddr", "ItemDisplayDstAddr", "ItemQuarStoreTime" })
						names[name.ToLowerInvariant()] = name;
					s_propNames = names;
				}
				return s_propNames;
			}
		}

		public QSSRESULT refreshSnapShot(IQuarFilterDef quarFilterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage)
		{
			m_itemsPerPage = itemsPerPage;
			ArrayList args = new ArrayList();
			IQuarFilterBase filter = quarFilterDef != null && !string.IsNullOrEmpty(quarFilterDef.FilterDefString)
				? QuarFilterCoDec.GetFilterFromDefString(quarFilterDef.FilterDefString) : null;
			string where = filter != null ? Condition(filter, args) : "1=1";

			List<string> order = new List<string>();
			IEnumerable sortProps = sortPropsOverride != null && sortPropsOverride.Count > 0 ? (IEnumerable)sortPropsOverride
				: filter != null ? (IEnumerable)ToList(filter.getSortProps()) : new ArrayList();
			foreach (QuarSortProp sort in sortProps)
			{
				string column = Column(sort.SortProp);
				if (column != null)
					order.Add(column + (sort.SortDirection == SORTDIRECTION.DSC ? " DESC" : " ASC"));
			}
			if (order.Count == 0)
				order.Add("p.itemdeliverytime DESC");

			string sql = "SELECT p.*, i.itemidshort FROM quaritems i JOIN quaritemprops p ON p.itemid = i.itemid WHERE i.discarded = 0 AND (" +
				where + ") ORDER BY " + string.Join(", ", order.ToArray());
			ArrayList items = new ArrayList();
			using (FbConnection c = m_dal.Open())
				foreach (Hashtable row in FbStore.Rows(c, sql, args.ToArray()))
					items.Add(ToProps(row));
			m_items = items;
			return QSSRESULT.QSS_OK;
		}

		private static ArrayList ToList(IEnumerator e)
		{
			ArrayList list = new ArrayList();
			while (e.MoveNext())
				list.Add(e.Current);
			return list;
		}

		private Hashtable ToProps(Hashtable row)
		{
			Hashtable props = new Hashtable();
			foreach (DictionaryEntry e in row)
			{
				string name;
				props[PropNames.TryGetValue((string)e.Key, out name) ? name : e.Key] = e.Value;
			}
			string display = "N/A";
			try
			{
				if (row.ContainsKey("itemtopthreatpluginid"))
				{
					ScanPlugInInfoEntry entry = (ScanPlugInInfoEntry)m_scanPlugInInfo.ScanPlugInInfoTable[(int)row["itemtopthreatpluginid"]];
					if (entry != null)
						display = entry.ScanPlugInDisplayName;
				}
			}
			catch (Exception)
			{
				// the scan plug-in list lives in the rules database: without it the name stays N/A
			}
			props[ItemSchema.PROPNAME_ItemTopThreatPlugInDisplayName] = display;
			return props;
		}

		/// <summary>The item column a property names (p. or i.), or null when the store does not keep it.</summary>
		private static string Column(string property)
		{
			string name = (property ?? "").ToLowerInvariant();
			if (name == "itemidshort")
				return "i.itemidshort";
			return Array.IndexOf(ItemsDal.PropColumns, name) >= 0 ? "p." + FbStore.DbName(name) : null;
		}

		private static string Condition(IQuarFilterBase filter, ArrayList args)
		{
			QuarComplexFilter complex = filter as QuarComplexFilter;
			if (complex != null)
			{
				List<string> parts = new List<string>();
				IEnumerator e = complex.getConditions();
				while (e.MoveNext())
					parts.Add(Condition((IQuarFilterBase)e.Current, args));
				if (parts.Count == 0)
					return "1=1";
				return "(" + string.Join(complex.ExpressionOperator == EXPRESSIONOPERATORS.OR ? " OR " : " AND ", parts.ToArray()) + ")";
			}

			QuarSimpleFilter simple = (QuarSimpleFilter)filter;
			string prop = simple.FilterProp.ToLowerInvariant();
			FILTEROPERATORS op = simple.FilterOperator;
			bool threat = Array.IndexOf(ThreatColumns, prop) >= 0;
			if (threat && op == FILTEROPERATORS.UNIQUE)
			{
				prop = prop == "threatdetail" ? "itemtopthreatdetail" : prop == "threatpluginid" ? "itemtopthreatpluginid"
					: prop == "threatparentpluginid" ? "itemtopthreatparentpluginid" : prop;
				threat = Array.IndexOf(ThreatColumns, prop) >= 0;
			}
			string column = threat ? "t." + prop : Column(prop);
			if (column == null)
				return "1=0";

			string param = "@p" + args.Count / 2;
			args.Add(param);
			args.Add(Value(prop, simple.FilterPropValue));
			string test;
			switch (op)
			{
				case FILTEROPERATORS.SMALLER: test = column + " < " + param; break;
				case FILTEROPERATORS.SMALLEREQUAL: test = column + " <= " + param; break;
				case FILTEROPERATORS.GREATER: test = column + " > " + param; break;
				case FILTEROPERATORS.GREATEREQUAL: test = column + " >= " + param; break;
				case FILTEROPERATORS.CONTAINS: test = column + " CONTAINING " + param; break;
				default: test = column + " = " + param; break;
			}
			return threat ? "EXISTS (SELECT 1 FROM quaritemthreats t WHERE t.itemid = i.itemid AND " + test + ")" : test;
		}

		private static object Value(string column, string value)
		{
			if (Array.IndexOf(ItemsDal.IntColumns, column) >= 0 || column == "itemidshort" || column.EndsWith("pluginid") || column == "threatpriority")
			{
				long n;
				return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? (object)n : value;
			}
			if (Array.IndexOf(ItemsDal.TimeColumns, column) >= 0)
			{
				DateTime t;
				if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out t) || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
					return column.EndsWith("datepart") ? t.Date : t;
			}
			return value;
		}

		public QSSRESULT getNumPages(out int numPages)
		{
			numPages = m_items.Count == 0 ? 0 : m_itemsPerPage <= 0 ? 1 : (m_items.Count + m_itemsPerPage - 1) / m_itemsPerPage;
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getNumOfItems(out int numOfItems)
		{
			numOfItems = m_items.Count;
			return QSSRESULT.QSS_OK;
		}

		/// <summary>Page numbers count from 1.</summary>
		public QSSRESULT getPage(int pageNumber, out ArrayList pageItems)
		{
			int size = m_itemsPerPage <= 0 ? Math.Max(m_items.Count, 1) : m_itemsPerPage;
			int start = (pageNumber - 1) * size;
			pageItems = start >= 0 && start < m_items.Count ? m_items.GetRange(start, Math.Min(size, m_items.Count - start)) : new ArrayList();
			return QSSRESULT.QSS_OK;
		}

		public void Dispose()
		{
			m_items = new ArrayList();
		}
	}
}
