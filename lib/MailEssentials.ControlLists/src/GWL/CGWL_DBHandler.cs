using System.Collections.Generic;
using MEC.Configuration.Base.ControlLists;

namespace MailEssentials.ControlLists.GWL
{
	/// <summary>The global whitelist (table GlobalWhitelist of ControlLists.sdf).</summary>
	public class CGWL_DBHandler : CGlobalList_DBHandler<GlobalWhitelist>
	{
		protected override string TableName
		{
			get { return "GlobalWhitelist"; }
		}

		public List<GlobalWhitelist> GetGlobalWhitelist(string search, int pageNumber, int pageSize, out int found)
		{
			return GetPage(search, pageNumber, pageSize, out found);
		}

		public List<GlobalWhitelist> GetAllGlobalWhitelist()
		{
			return GetAll();
		}

		protected override GlobalWhitelist CreateEntry(int id, string email, int type, string description)
		{
			return new GlobalWhitelist { Id = id, Email = email, Type = type, Description = description };
		}

		protected override void ReadEntry(GlobalWhitelist entry, out string email, out int type, out string description)
		{
			email = entry.Email;
			type = entry.Type;
			description = entry.Description;
		}
	}
}
