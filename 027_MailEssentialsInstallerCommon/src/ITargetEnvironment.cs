/*
 * Read-only view of the target machine: OS version and bitness, server edition, domain, cluster
 * details, web sites, and the Exchange and IIS information objects.
 */
using System;
using System.Collections.Generic;
using MailEssentials.Utilities.Web;

namespace MailEssentials.Installer.Common
{
    public interface ITargetEnvironment
    {
        IEnumerable<WebSite> AvailableWebsites { get; }
        bool IsActiveDirectoryPresent { get; }
        string ActiveDirectoryDomain { get; }
        IExchangeInformation ExchangeInformation { get; }
        IIisInformation IisInformation { get; }
        bool IsClustered { get; }
        string ClusterName { get; }
        bool Is64Bit { get; }
        int VersionNt { get; }
        Version OsVersion { get; }
        bool IsWindowsServer { get; }
    }
}
