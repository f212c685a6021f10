using System.Collections.Generic;
using MEC.Configuration.Base.ControlLists;

namespace MailEssentials.ControlLists.GBL
{
	/// <summary>The global blocklist (table GlobalBlacklist of ControlLists.sdf).</summary>
	public class CGBL_DBHandler : CGlobalList_DBHandler<GlobalBlacklist>
	{
		protected override string TableName
		{
			get { return "GlobalBlacklist"; }
		}

		public List<GlobalBlacklist> GetGlobalBlacklist(string search, int pageNumber, int pageSize, out int found)
		{
			return GetPage(search, pageNumber, pageSize, out found);
		}

		public List<GlobalBlacklist> GetAllGlobalBlacklist()
		{
			return GetAll();
		}

		protected override GlobalBlacklist CreateEntry(int id, string email, int type, string description)
		{
			return new GlobalBlacklist { Id = id, Email = email, Type = type, Description = description };
		}

		protected override void ReadEntry(GlobalBlacklist entry, out string email, out int type, out string description)
		{
			email = entry.Email;
			type = entry.Type;
			description = entry.Description;
		}
	}
}
