/*
 * Copies connection filtering settings into the target configuration in three steps: the IP
 * whitelist, then DNS blocklist providers, then SPF checking.
 */
using System.Linq;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;
using Ninja.Core.ConnectionFiltering;

namespace NinjaImporter.Translators
{
    [SourceNinjaSettingClass(typeof(ConnectionFilteringSettings))]
    public class ConnectionFilteringTranslator : NinjaToLandetroSettingsTranslator<ConnectionFilteringSettings>
    {
        private static readonly ILogger Log = LogManager.GetLogger("CFTranslator");

        /// <summary>
        /// Copies the enabled flag, then adds Single and Subnet entries to the whitelist. Range
        /// entries are skipped.
        /// </summary>
        private void TransferIpWhitelist(ConnectionFilteringSettings connectionFilteringSettings,
            IConfiguration configuration)
        {
            configuration.IpWhitelist.Enabled = connectionFilteringSettings.IpWhiteListEnabled;
            foreach (IpRange iprange in connectionFilteringSettings.IpRanges.Cast<IpRange>())
            {
                switch (iprange.Type)
                {
                    case IpRangeType.Single:
                        Log.Info("Single IP Address [{0}, {1}, {2}]", iprange.StartIp, iprange.EndIp,
                            System.Net.IPAddress.Any.Equals(iprange.EndIp));
                        configuration.IpWhitelist.Add(iprange.StartIp,
                            System.Net.IPAddress.Any.Equals(iprange.EndIp) ? null : iprange.EndIp,
                            "Imported from ZENVIVIO");
                        break;
                    case IpRangeType.Range:
                        // Not supported
                        break;
                    case IpRangeType.Subnet:
                        Log.Info("Subnet IP range [{0}, {1}]", iprange.StartIp, iprange.EndIp);
                        configuration.IpWhitelist.Add(iprange.StartIp, iprange.EndIp, "Imported from ZENVIVIO");
                        break;
                }
            }
        }

        public override void Translate(ConnectionFilteringSettings connectionFilteringSettings,
            IConfiguration targetConfiguration)
        {
            // IP whitelist   
            // Enabled/Disable
            Log.Info("Migrating IP Whitelist configuration (Enabled: {0})", connectionFilteringSettings.IpWhiteListEnabled);
            TransferIpWhitelist(connectionFilteringSettings, targetConfiguration);

            // DNS blocklist
            // Enabled/Disable
            Log.Info("Translating IP DNSBL configuration (Enabled: {0})", connectionFilteringSettings.RblCheckEnabled);
            targetConfiguration.IpDnsBlocklist.Enabled = connectionFilteringSettings.RblCheckEnabled;
            foreach (RBLServer rblserver in connectionFilteringSettings.RBLServers.Cast<RBLServer>())
            {
                string name = rblserver.Name;
                // Providers already present are kept and not added twice. No existing provider is
                // removed.
                if (!targetConfiguration.IpDnsBlocklist.HasProvider(name))
                {
                    Log.Info("Adding provider '{0}' ", name);
                    targetConfiguration.IpDnsBlocklist.AddProvider(name);
                }
            }

            // SPF
            Log.Info("Migrating SPF configuration");
            // SPF is only switched on, at the SoftFail level. A disabled source leaves the
            // target's SPF setting unchanged.
            if (connectionFilteringSettings.SpfCheckEnabled)
            {
                targetConfiguration.SenderPolicyFramework.Enabled = LegacySpfRejectionLevel.SoftFail;
            }
        }
    }
}
