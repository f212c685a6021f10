using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace MailEssentials.ControlLists.ContentFiltering
{
	/// <summary>
	/// One kind of content-filtering rule in ControlLists.sdf of a Data folder: a row per rule, keyed by its ID, with
	/// its priority and name beside the whole rule (conditions, file types, users, actions) as XML. Rules are read by
	/// position in priority order, numbered from 1.
	/// </summary>
	public abstract class CContentRule_DBHandler<T> : IDisposable where T : class
	{
		private ControlListDB mDB;

		protected abstract string TableName { get; }

		protected abstract string IdOf(T rule);

		protected abstract int PriorityOf(T rule);

		protected abstract string DisplayNameOf(T rule);

		public bool Init(string dataDir)
		{
			if (!CHelper.CreateControlListDB(dataDir, CHelper.Log))
			{
				return false;
			}
			mDB = new ControlListDB(dataDir);
			return true;
		}

		protected int Count()
		{
			return Convert.ToInt32(mDB.GetData("SELECT COUNT(*) FROM [" + TableName + "]").Rows[0][0]);
		}

		/// <summary>The first rule of one page (numbered from 1) of pageSize rules in priority order; null past the end.</summary>
		protected T Get(int pageNumber, int pageSize)
		{
			DataTable dt = mDB.GetData("SELECT [Rule] FROM [" + TableName + "] ORDER BY [Priority], [DisplayName]");
			long index = (long)(pageNumber - 1) * pageSize;
			if (index < 0 || index >= dt.Rows.Count)
			{
				return null;
			}
			return FromXml((string)dt.Rows[(int)index][0]);
		}

		/// <summary>Stores the whole rule: adds it, or replaces the rule of the same ID.</summary>
		public bool AddOrUpdateWholeRule(T rule)
		{
			return mDB.Run((execute, scalar) =>
			{
				if (Update(execute, rule) == 0)
				{
					execute("INSERT INTO [" + TableName + "] ([ID], [Priority], [DisplayName], [Rule]) VALUES (?, ?, ?, ?)",
					        new object[] { IdOf(rule), PriorityOf(rule), DisplayNameOf(rule) ?? string.Empty, ToXml(rule) });
				}
				return true;
			});
		}

		/// <summary>Replaces a stored rule; false when no rule has its ID.</summary>
		public bool UpdateRule(T rule)
		{
			return mDB.Run((execute, scalar) => Update(execute, rule) > 0);
		}

		public bool DeleteRule(T rule)
		{
			return mDB.Run((execute, scalar) => execute("DELETE FROM [" + TableName + "] WHERE [ID] = ?", new object[] { IdOf(rule) }) > 0);
		}

		private int Update(Func<string, object[], int> execute, T rule)
		{
			return execute("UPDATE [" + TableName + "] SET [Priority] = ?, [DisplayName] = ?, [Rule] = ? WHERE [ID] = ?",
			               new object[] { PriorityOf(rule), DisplayNameOf(rule) ?? string.Empty, ToXml(rule), IdOf(rule) });
		}

		private static string ToXml(T rule)
		{
			StringWriter sw = new StringWriter();
			using (XmlWriter writer = XmlWriter.Create(sw))
			{
				new DataContractSerializer(typeof(T)).WriteObject(writer, rule);
			}
			return sw.ToString();
		}

		private static T FromXml(string xml)
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
			{
				return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
			}
		}

		public void Dispose()
		{
			mDB = null;
		}
	}
}
