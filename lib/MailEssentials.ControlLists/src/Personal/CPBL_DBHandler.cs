using System.Collections.Generic;
using NPWLBL_DBHandler;

namespace MailEssentials.ControlLists.Personal.Blacklist
{
	/// <summary>
	/// Personal blocklists per user SID. These are the lists of the product's personal white and
	/// blocklist store (068, PWLBL.sdf in the Data folder passed to its Init); this class only gives
	/// the store's blocklist members the names the callers use.
	/// </summary>
	public class CPBL_DBHandler : CPWLBL_DBHandler
	{
		public bool Add(string sid, string email)
		{
			return AddToBlacklist(sid, email);
		}

		public bool Add(string sid, string[] emails, out int recordsAffected)
		{
			return AddToBlacklist(sid, new List<string>(emails), out recordsAffected);
		}

		public bool Delete(string sid, string email)
		{
			return DeleteFromBlacklist(sid, email);
		}

		public bool Delete(string sid, List<string> emails)
		{
			return DeleteFromBlacklist(sid, emails);
		}
	}
}
