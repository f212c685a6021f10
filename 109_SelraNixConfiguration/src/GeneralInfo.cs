using System.Collections;

namespace SelraNix.Configuration
{
	public class GeneralInfo
	{
		public string		smtpserver;                // outgoing mail server
		public string		smtpport;                // outgoing mail port
		public int		updatesource = 0;				// update source
		public string		updatedirectory;			// update directory
		public int		ftpmode;					// ftp mode
		public int		preferredserver = 0;			// preferred server to do disinfection
		public int		bindinginstance = 0;			// instance binding value
		public string		adminemail;                // adminemail address
		public ArrayList	domainslist = new ArrayList();	// notification domains list
		public ArrayList	serverlist = new ArrayList();	// server list
		public ArrayList		smtpservers = new ArrayList();	// smtp servers list
		public ArrayList	vsapioptions = new ArrayList();	// preferred vsapi options	

		// Proxy
		public bool			enableProxy = false;			// should agent use proxy to update
		public string			proxyServer;				// name of proxy server
		public int			proxyPort;				// port on which proxy is running
		public bool			enableProxyAuth = false;		// should agent be authenticated on proxy server
		public string			proxyUser;					// proxy user name
		public string			proxyPw;					// proxy account password

        // Local Accounts
        public ArrayList localUsers = new ArrayList();	// local users list

		public GeneralInfo() {}
	}
}
