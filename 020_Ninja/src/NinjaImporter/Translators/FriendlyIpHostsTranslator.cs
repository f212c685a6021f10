/*
 * Copies the friendly IP host settings into the target's antispoofing section. The whitelist
 * enable flag and the trust-authenticated-connections flag are copied directly. Each source IP
 * range is then added as authorized IPs according to its kind. A single entry adds only its start
 * address, a range is expanded through IPRange.Parse, and a subnet first turns its mask into a bit
 * count. Range types not matched by the switch are skipped without logging.
 */
using System;
using System.Collections.Generic;
using System.Net;
using NinjaImporter.NinjaServices;
using Ninja.Core.ConnectionFiltering;
using Ninja.Core.FriendlyIpHosts;
using MailEssentials.Configuration;
using MailEssentials.Logger;
using MailEssentials.Utilities.Net;
using IPRange = MailEssentials.Utilities.Net.IPRange;

namespace NinjaImporter.Translators
{
	[SourceNinjaSettingClass(typeof (FriendlyIpHostsSettings))]
	public class FriendlyIpHostsTranslator : NinjaToLandetroSettingsTranslator<FriendlyIpHostsSettings>
	{
		private static readonly ILogger Log = LogManager.GetLogger("AntispoofTranslator");

		public override void Translate(FriendlyIpHostsSettings settings, IConfiguration targetConfiguration)
		{
			targetConfiguration.Antispoofing.Enabled = settings.IpWhiteListEnabled;
			targetConfiguration.Antispoofing.AllowAuthConnections = settings.TrustAuthenticatedConnections;

			foreach (IpRange ipRange in settings.IpRanges)
			{
				switch (ipRange.Type)
				{
					case IpRangeType.Single:
						// The EndIp and IPAddress.Any comparison is logged only. Nothing but
						// StartIp is stored for a single address.
						Log.Info("Single IP Address [{0}, {1}, {2}]", ipRange.StartIp, ipRange.EndIp, IPAddress.Any.Equals(ipRange.EndIp));
						targetConfiguration.Antispoofing.AddAuthorizedIp(ipRange.StartIp, "Imported from ZENVIVIO for Exchange");
						break;
					case IpRangeType.Range:
						Log.Info("IP range [{0}, end: {1}]", ipRange.StartIp, ipRange.EndIp);
						// Parse returns a sequence for one start/end pair, so every resulting
						// range is added as a separate authorized entry.
						IEnumerable<IPRange> ranges = MailEssentials.Utilities.Net.IPRange.Parse(ipRange.StartIp, ipRange.EndIp);
						foreach (MailEssentials.Utilities.Net.IPRange range in ranges)
						{
							targetConfiguration.Antispoofing.AddAuthorizedIp(range, "Imported from ZENVIVIO for Exchange");
						}

						break;
					case IpRangeType.Subnet:
						Log.Info("IP range [{0}, subnet: {1}]", ipRange.StartIp, ipRange.EndIp);
						// For subnets, EndIp holds the mask. It is reduced to a bit count, logged
						// as the CIDR value and passed to Parse as the prefix length.
						uint bits = ipRange.EndIp.GetConsecutiveSignificantBits();
						Log.Info("CIDR from Subnet: " + bits);
						MailEssentials.Utilities.Net.IPRange range2 = MailEssentials.Utilities.Net.IPRange.Parse(ipRange.StartIp, (int)bits);
						targetConfiguration.Antispoofing.AddAuthorizedIp(range2, "Imported from ZENVIVIO for Exchange");
						break;
				}
			}
		}
	}
}
