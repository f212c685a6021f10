using System.Collections.Generic;
using NPWLBL_DBHandler;

namespace MailEssentials.ControlLists.Personal.Whitelist
{
	/// <summary>
	/// Personal whitelists per user SID. These are the lists of the product's personal white and
	/// blocklist store (068, PWLBL.sdf in the Data folder passed to its Init); this class only gives
	/// the store's whitelist members the names the callers use.
	/// </summary>
	public class CPWL_DBHandler : CPWLBL_DBHandler
	{
		public bool Add(string sid, string email)
		{
			return AddToWhitelist(sid, email);
		}

		public bool Add(string sid, string[] emails, out int recordsAffected)
		{
			return AddToWhitelist(sid, new List<string>(emails), out recordsAffected);
		}

		public bool Delete(string sid, string email)
		{
			return DeleteFromWhitelist(sid, email);
		}

		public bool Delete(string sid, List<string> emails)
		{
			return DeleteFromWhitelist(sid, emails);
		}
	}
}
