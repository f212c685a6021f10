/*
 * Checks the gateway public IPs entry of the Microsoft 365 settings: a list, separated by commas,
 * semicolons or white space, of public IPv4 addresses or CIDR ranges from /24 to /32. The
 * PowerShell generator trusts these ranges in Exchange Online, so private, loopback, link-local,
 * shared, multicast and reserved addresses are refused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace MEC.Configuration.Base
{
    public static class Ms365GatewayPublicIps
    {
        private static readonly char[] Separators = new[] { ',', ';', ' ', '\t', '\r', '\n' };

        /// <summary>
        /// Missing when nothing is entered, Invalid (with the first bad entry) when an entry is not
        /// a public IPv4 address or /24../32 range, else Valid with the entries, without repeats.
        /// </summary>
        public static Ms365GatewayIpsStatus Check(string gatewayPublicIps, out List<string> ipRanges, out string invalidEntry)
        {
            ipRanges = new List<string>();
            invalidEntry = null;
            foreach (string raw in (gatewayPublicIps ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                string entry = raw.Trim();
                if (!IsPublicIPv4OrRange(entry))
                {
                    ipRanges.Clear();
                    invalidEntry = entry;
                    return Ms365GatewayIpsStatus.Invalid;
                }
                if (!ipRanges.Contains(entry))
                {
                    ipRanges.Add(entry);
                }
            }
            return ipRanges.Count == 0 ? Ms365GatewayIpsStatus.Missing : Ms365GatewayIpsStatus.Valid;
        }

        public static Ms365GatewayIpsStatus Check(string gatewayPublicIps, out string invalidEntry)
        {
            List<string> ipRanges;
            return Check(gatewayPublicIps, out ipRanges, out invalidEntry);
        }

        /// <summary>
        /// Both quarantine modes route mail through this gateway, so both need the entry.
        /// </summary>
        public static Ms365GatewayIpsStatus CheckQuarantineSettings(Ms365QuarantineMode quarantineMode, string gatewayPublicIps, out string invalidEntry)
        {
            return Check(gatewayPublicIps, out invalidEntry);
        }

        private static bool IsPublicIPv4OrRange(string entry)
        {
            string address = entry;
            int slash = entry.IndexOf('/');
            if (slash >= 0)
            {
                int prefix;
                if (!int.TryParse(entry.Substring(slash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out prefix)
                    || prefix < 24 || prefix > 32)
                {
                    return false;
                }
                address = entry.Substring(0, slash);
            }

            // IPAddress.TryParse also takes forms such as "1" or "1.2"; only dotted quads count here.
            IPAddress ip;
            if (address.Split('.').Length != 4 || !IPAddress.TryParse(address, out ip)
                || ip.AddressFamily != AddressFamily.InterNetwork)
            {
                return false;
            }
            return IsPublic(ip.GetAddressBytes());
        }

        private static bool IsPublic(byte[] b)
        {
            if (b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] >= 224) return false;   // this network, private, loopback, multicast/reserved
            if (b[0] == 100 && b[1] >= 64 && b[1] <= 127) return false;                // shared address space
            if (b[0] == 169 && b[1] == 254) return false;                               // link-local
            if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return false;                  // private
            if (b[0] == 192 && b[1] == 168) return false;                               // private
            if (b[0] == 192 && b[1] == 0 && (b[2] == 0 || b[2] == 2)) return false;     // protocol assignments, documentation
            if (b[0] == 198 && (b[1] == 18 || b[1] == 19)) return false;                // benchmarking
            if (b[0] == 198 && b[1] == 51 && b[2] == 100) return false;                 // documentation
            if (b[0] == 203 && b[1] == 0 && b[2] == 113) return false;                  // documentation
            return true;
        }
    }
}
