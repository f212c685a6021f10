using System;
using System.Collections.Generic;
using System.Data;
using MEC.Configuration.Base.ControlLists;

namespace MailEssentials.ControlLists.AWL
{
	/// <summary>
	/// The auto-whitelist (table AutoWhitelist of ControlLists.sdf): addresses whitelisted
	/// automatically, each once, with how often it was seen and when last.
	/// </summary>
	public class CAWL_DBHandler : IManagedDbHandler<AutoWhitelist>
	{
		private ControlListDB mDB;

		public bool Init(string dataDir)
		{
			if (!CHelper.CreateControlListDB(dataDir, CHelper.Log))
			{
				return false;
			}
			mDB = new ControlListDB(dataDir);
			return true;
		}

		/// <summary>Adds the addresses not in the list yet, with their count and time (migration).</summary>
		public void Add(List<AutoWhitelist> entries)
		{
			mDB.Run((execute, scalar) =>
			{
				foreach (AutoWhitelist entry in entries)
				{
					if (Convert.ToInt32(scalar("SELECT COUNT(*) FROM [AutoWhitelist] WHERE [Email] = ?", new object[] { entry.Email })) == 0)
					{
						execute("INSERT INTO [AutoWhitelist] ([Email], [Count], [TimeStamp]) VALUES (?, ?, ?)", new object[] { entry.Email, entry.Count, entry.TimeStamp });
					}
				}
				return 0;
			});
		}

		/// <summary>
		/// One page (numbered from 1) of the addresses holding the search text, id to address;
		/// found is the number of all matching addresses.
		/// </summary>
		public Dictionary<int, string> GetAutoWhitelist(string search, int pageNumber, int pageSize, out int found)
		{
			DataTable dt = mDB.GetData("SELECT [Id], [Email] FROM [AutoWhitelist] WHERE [Email] LIKE ? ORDER BY [Id]", "%" + (search ?? string.Empty) + "%");
			found = dt.Rows.Count;
			Dictionary<int, string> page = new Dictionary<int, string>();
			long first = (long)(pageNumber - 1) * pageSize;
			for (long i = first; i < dt.Rows.Count && i < first + pageSize; i++)
			{
				page.Add(Convert.ToInt32(dt.Rows[(int)i][0]), (string)dt.Rows[(int)i][1]);
			}
			return page;
		}

		public Dictionary<int, string> GetAllAutoWhitelist()
		{
			int found;
			return GetAutoWhitelist(string.Empty, 1, int.MaxValue, out found);
		}

		public bool Delete(List<string> emails)
		{
			return mDB.Run((execute, scalar) =>
			{
				foreach (string email in emails)
				{
					execute("DELETE FROM [AutoWhitelist] WHERE [Email] = ?", new object[] { email });
				}
				return true;
			});
		}

		public void Dispose()
		{
			mDB = null;
		}
	}
}
