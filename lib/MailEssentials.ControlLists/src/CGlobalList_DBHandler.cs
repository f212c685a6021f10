using System;
using System.Collections.Generic;
using System.Data;

namespace MailEssentials.ControlLists
{
	/// <summary>
	/// One global list (white or block) of ControlLists.sdf. An entry is its address or domain
	/// together with its type (which header it is checked against); the same text may stand once per
	/// type, compared without case.
	/// </summary>
	public abstract class CGlobalList_DBHandler<T> : IManagedDbHandler<T> where T : class
	{
		private ControlListDB mDB;

		protected abstract string TableName { get; }

		protected abstract T CreateEntry(int id, string email, int type, string description);

		protected abstract void ReadEntry(T entry, out string email, out int type, out string description);

		public bool Init(string dataDir)
		{
			if (!CHelper.CreateControlListDB(dataDir, CHelper.Log))
			{
				return false;
			}
			mDB = new ControlListDB(dataDir);
			return true;
		}

		/// <summary>Adds the entries not in the list yet (setup's default and migrated entries).</summary>
		public void Add(List<T> entries)
		{
			mDB.Run((execute, scalar) =>
			{
				foreach (T entry in entries)
				{
					string email, description;
					int type;
					ReadEntry(entry, out email, out type, out description);
					object found = scalar("SELECT COUNT(*) FROM [" + TableName + "] WHERE [Email] = ? AND [Type] = ?", new object[] { email, type });
					if (Convert.ToInt32(found) == 0)
					{
						execute("INSERT INTO [" + TableName + "] ([Email], [Type], [Description]) VALUES (?, ?, ?)", new object[] { email, type, description ?? string.Empty });
					}
				}
				return 0;
			});
		}

		public bool AddOrUpdate(T entry)
		{
			return AddOrUpdate(new List<T> { entry });
		}

		/// <summary>Adds each entry, or gives an entry already in the list the new description.</summary>
		public bool AddOrUpdate(List<T> entries)
		{
			return mDB.Run((execute, scalar) =>
			{
				foreach (T entry in entries)
				{
					string email, description;
					int type;
					ReadEntry(entry, out email, out type, out description);
					if (execute("UPDATE [" + TableName + "] SET [Description] = ? WHERE [Email] = ? AND [Type] = ?", new object[] { description ?? string.Empty, email, type }) == 0)
					{
						execute("INSERT INTO [" + TableName + "] ([Email], [Type], [Description]) VALUES (?, ?, ?)", new object[] { email, type, description ?? string.Empty });
					}
				}
				return true;
			});
		}

		public bool Delete(List<T> entries)
		{
			return mDB.Run((execute, scalar) =>
			{
				foreach (T entry in entries)
				{
					string email, description;
					int type;
					ReadEntry(entry, out email, out type, out description);
					execute("DELETE FROM [" + TableName + "] WHERE [Email] = ? AND [Type] = ?", new object[] { email, type });
				}
				return true;
			});
		}

		/// <summary>
		/// One page (numbered from 1) of the entries whose address or description holds the search
		/// text (all entries for an empty one), in the order they were added; found is the number
		/// of all matching entries.
		/// </summary>
		protected List<T> GetPage(string search, int pageNumber, int pageSize, out int found)
		{
			DataTable dt = mDB.GetData("SELECT [Id], [Email], [Type], [Description] FROM [" + TableName + "] WHERE [Email] LIKE ? OR [Description] LIKE ? ORDER BY [Id]",
			                           "%" + (search ?? string.Empty) + "%", "%" + (search ?? string.Empty) + "%");
			found = dt.Rows.Count;
			List<T> page = new List<T>();
			long first = (long)(pageNumber - 1) * pageSize;
			for (long i = first; i < dt.Rows.Count && i < first + pageSize; i++)
			{
				page.Add(ToEntry(dt.Rows[(int)i]));
			}
			return page;
		}

		protected List<T> GetAll()
		{
			List<T> all = new List<T>();
			foreach (DataRow row in mDB.GetData("SELECT [Id], [Email], [Type], [Description] FROM [" + TableName + "] ORDER BY [Id]").Rows)
			{
				all.Add(ToEntry(row));
			}
			return all;
		}

		private T ToEntry(DataRow row)
		{
			return CreateEntry(Convert.ToInt32(row[0]), (string)row[1], Convert.ToInt32(row[2]), row[3] as string);
		}

		public void Dispose()
		{
			mDB = null;
		}
	}
}
