using System;
using System.Collections.Specialized;

namespace E2007Install
{
    public class GlobalData
    {
        //indicates what will be executed in the twiz5dll
        public bool uninstall = false;

        //indicates what will be executed in the twiz5dll
        public bool upgrade = false;

        //provides possibility to skip the action page
        public bool SkipActionsPage { get; set; }

        public bool IsWizardSilent;

        public bool CleanInstall
        {
            get { return bClean; }
            set { bClean = value; }
        }

        public System.Reflection.Assembly MyAssembly;

        public System.Resources.ResourceManager MyManager;

        /// <summary>
        /// Contains accepted domains
        /// </summary>
        public System.Collections.Specialized.StringDictionary AcceptedDomains = new StringDictionary();

        /// <summary>
        /// contains the ip adresses of the smtp2.configuration.xml file
        /// </summary>
        public System.Collections.Specialized.StringDictionary PerimeterIPList = new StringDictionary();

        /// <summary>
        /// stores if the custom dnsserver will be used
        /// </summary>
        public bool DNSServerUseDefault = true;

        /// <summary>
        /// custom dnsserver
        /// </summary>
        public string DNSServerCustom = "";

        /// <summary>
        /// Combined Installation path for productrelated files    
        /// </summary>
        public string ProductPath;

        /// <summary>
        /// Installation path for mailsecurity files    
        /// </summary>
        public string SuitePath;

        /// <summary>
        /// stores if the server components have to be installed
        /// </summary>
        public bool IsMailboxServer;

        /// <summary>
        /// stores if the server components have to be installed
        /// </summary>
        public bool IsEdgeServer;

        /// <summary>
        /// stores if the server components have to be installed        
        /// </summary>
        public bool IsHubTransportServer;

        /// <summary>
        /// stores if the server components have to be installed        
        /// </summary>
        public bool IsUnifiedMessagingServer;

        /// <summary>
        /// stores if the server components have to be installed        
        /// </summary>
        public bool IsClientAccessServer;

        /// <summary>
        /// stores the installed Exchange server version 
        /// </summary>
        /// <remarks>
        /// 0 = Exchange 2007
        /// 1 = Exchange Wave 14 - Beta2 Version
        /// 2 = Exchange Wave 14 - RCC/Release & RTM Version
        /// </remarks>
        public int ModExch;

        /// <summary>
        /// stores if the SmtpSubmittedAgent got successfully registered        
        /// </summary>
        public bool InstallSubmittedAgentSuccess;

        /// <summary>
        /// stores if the SmtpRoutedAgent got successfully registered        
        /// </summary>
        public bool InstallRoutedAgentSuccess;

        /// <summary>
        /// stores if the SmtpAgent got successfully registered        
        /// </summary>
        public bool InstallSmtpAgentSuccess;

        /// <summary>
        /// stores if the Smtp2Agent got successfully registered        
        /// </summary>
        public bool InstallSmtp2AgentSuccess;

        /// <summary>
        /// stores if the MSECRoutingAgentIdentity got successfully registered        
        /// </summary>
        public bool InstallMSECRoutingAgentIdentitySuccess;

        /// <summary>
        /// stores if the MSECSmtpAgentIdentity got successfully registered        
        /// </summary>
        public bool InstallMSECSmtpAgentIdentitySuccess;

        /// <summary>
        /// the name of the smtppickupfolder    
        /// </summary>
        /// <example>c:\Aktuell\mail\pickup</example>
        public string SMTPPickupFolder;

        /// <summary>
        /// the name of the smtpreplayfolder    
        /// </summary>
        /// <example>c:\Aktuell\mail\replay</example>
        public string SMTPReplayFolder;

        /// <summary>
        /// as IE2kx for prependlicensefileworkflow
        /// </summary>
        public e2k7.IE2kxBase pIE2kxBase;

        /// <summary>
        /// indicates whether Exchange inbound queue folder will be changed
        /// </summary>
        public bool MoveToExchangeFolder = false;

        /// <summary>
        /// the hostdns name which will be needed by the hubtransportconfiguration
        /// </summary>
        public string HostDNSName;


        /// <summary>
        /// stores whether a clean installation is performed
        /// </summary>
        private bool bClean = false;

        /// <summary>
        /// stores wether Virusscanning is to install.
        /// </summary>
        public int vsapi_enabled;

        /// <summary>
        /// stores wether Vsapi background scanning is to install
        /// </summary>
        public int vsapi_backgroundscanning;

        /// <summary>
        /// stores wether Vsapi delete detected files is to install        
        /// </summary>
        public int vsapi_enablescandeletion;

        /// <summary>
        /// stores wether Vsapi pro active scanning is to install
        /// </summary>
        public int vsapi_proactivescanning;
        
        /// <summary>
        /// stores number of Vsapi maxscanthreads value
        /// </summary>
        public int vsapi_scanningthreads;

        /// <summary>
        /// stores wether Vsapi rtf scanning is enabled
        /// </summary>
        public int vsapi_scanrtf;

        /// <summary>
        /// stores number of Vsapi scantimeout value
        /// </summary>
        public int vsapi_scantimeout;

		/// <summary> 
        /// Path to Malware Folder for Hub
        /// </summary>
        public string malwareQuarPath = string.Empty;

        /// <summary> 
        /// Path to Spam Folder for Hub
        /// </summary>
        public string spamQuarPath = string.Empty;
    }
}
