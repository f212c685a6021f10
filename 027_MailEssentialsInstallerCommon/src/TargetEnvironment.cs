/*
 * Collects facts about the local machine once, in the constructor: OS version, bitness, server
 * edition and domain membership. Web sites, Exchange data and IIS data come from objects injected
 * through settable properties.
 */
using System;
using System.Collections.Generic;
using MailEssentials.Utilities.NativeWrappers;
using MailEssentials.Utilities.Web;

namespace MailEssentials.Installer.Common
{
    public class TargetEnvironment : ITargetEnvironment
    {
        public IWebServerManagerFactory WebServerManagerFactory { get; set; }

        public IEnumerable<WebSite> AvailableWebsites
        {
            get
            {
                // Asks the injected factory for a new manager on every read, so
                // WebServerManagerFactory must be set first and the result is not cached.
                return WebServerManagerFactory.GetManager().GetWebsites();
            }
        }
        
        public TargetEnvironment()
        {
            OsVersion = System.Environment.OSVersion.Version;
            // Major times 100 plus minor, so 6.3 gives 603 and 10.0 gives 1000.
            VersionNt = OsVersion.Major*100 + OsVersion.Minor;

            Is64Bit = Utilities.Environment.Is64BitOperatingSystem();
            IsWindowsServer = OsVersionHelper.IsWindowsServer();

            string domain;
            bool isActiveDirectory;
            NetworkManagement.GetLocalDomainOrWorkgroup(out isActiveDirectory, out domain);
            IsActiveDirectoryPresent = isActiveDirectory;
            ActiveDirectoryDomain = domain;
        }

        public bool IsWindowsServer { get; private set; }

        public bool IsActiveDirectoryPresent { get; private set; }

        public string ActiveDirectoryDomain { get; private set; }

        public IExchangeInformation ExchangeInformation { get; set; }

        public IIisInformation IisInformation { get; set; }

        public bool IsClustered { get; private set; }

        public string ClusterName { get; private set; }

        public bool Is64Bit { get; private set; }

        public int VersionNt { get; private set; }

        public Version OsVersion { get; private set; }
    }
}
