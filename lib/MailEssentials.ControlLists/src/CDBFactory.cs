using MailEssentials.ControlLists.AWL;
using MailEssentials.ControlLists.GBL;
using MailEssentials.ControlLists.GWL;
using MailEssentials.ControlLists.Personal.Blacklist;
using MailEssentials.ControlLists.Personal.Whitelist;

namespace MailEssentials.ControlLists
{
	/// <summary>Hands out the handler of each control list; each is opened with its Init(dataDir).</summary>
	public class CDBFactory
	{
		private readonly SetupType mSetupType;

		public CDBFactory(SetupType setupType)
		{
			mSetupType = setupType;
		}

		public CGBL_DBHandler GetGlobalBlacklistDB()
		{
			return new CGBL_DBHandler();
		}

		public CGWL_DBHandler GetGlobalWhitelistDB()
		{
			return new CGWL_DBHandler();
		}

		public CAWL_DBHandler GetAutoWhitelistDB()
		{
			return new CAWL_DBHandler();
		}

		public CPBL_DBHandler GetPersonalBlacklistDB()
		{
			return new CPBL_DBHandler();
		}

		public CPWL_DBHandler GetPersonalWhitelistDB()
		{
			return new CPWL_DBHandler();
		}
	}
}
