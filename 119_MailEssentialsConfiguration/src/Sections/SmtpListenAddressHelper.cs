using System;
using System.Collections.Generic;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>Helper for parsing/building SMTPD listen strings.</summary>
    public static class SmtpListenAddressHelper
    {
        /// <summary>
        /// Splits a single entry (optionally prefixed by starttls:// or tls:// or smtps://) into protocol and host:port address.
        /// </summary>
        public static void SplitListenEntry(string entry, out string protocol, out string addrPort)
        {
            // Without a scheme, or with an unknown one, the entry is plain smtp; null or blank
            // input returns below with protocol smtp.
            protocol = "smtp"; // default: plain
            addrPort = entry ?? string.Empty;

            if (string.IsNullOrWhiteSpace(addrPort)) return;

            int idx = addrPort.IndexOf("://", StringComparison.Ordinal);
            if (idx > 0)
            {
                string scheme = addrPort.Substring(0, idx).Trim().ToLower();
                string rest = addrPort.Substring(idx + 3).Trim();
                if (scheme == "starttls") protocol = "starttls";
                else if (scheme == "tls" || scheme == "smtps") protocol = "smtps";
                else protocol = "smtp";
                addrPort = rest;
            }
        }

        /// <summary>Splits addr:port where addr may be a bracketed IPv6 (e.g. [::]:25).</summary>
        public static bool TryParseAddressPort(string addrPort, out string address, out string port)
        {
            address = null;
            port = null;
            if (string.IsNullOrWhiteSpace(addrPort)) return false;

            // The last colon separates the port, so IPv6 colons stay in the address; [::1]:25
            // splits into [::1] and 25.
            int lastColon = addrPort.LastIndexOf(':');
            // Rejects text with no colon, a leading colon (empty address) or a trailing colon
            // (empty port).
            if (lastColon <= 0 || lastColon >= addrPort.Length - 1) return false;

            address = addrPort.Substring(0, lastColon).Trim();
            // The port is kept as text and is not checked to be a number.
            port = addrPort.Substring(lastColon + 1).Trim();

            // Strip IPv6 brackets: [::1] -> ::1
            address = address.Trim('[', ']');

            // Fails when removing the brackets leaves nothing, as with []:25.
            return !string.IsNullOrEmpty(address) && !string.IsNullOrEmpty(port);
        }

        public class ListenEntry
        {
            public string Protocol { get; set; } // smtp, starttls, smtps
            public string Address { get; set; }  // e.g. 0.0.0.0 or ::
            public string Port { get; set; }     // e.g. 587
        }

        /// <summary>
        /// Splits a newline/whitespace/comma separated list of listen endpoints into structured entries.
        /// Unparseable entries are skipped.
        /// </summary>
        public static List<ListenEntry> ParseListenString(string listenString)
        {
            var result = new List<ListenEntry>();
            if (string.IsNullOrEmpty(listenString))
            {
                result.Add(new ListenEntry { Protocol = "starttls", Address = "0.0.0.0", Port = "587" });
                return result;
            }

            // Commas and all whitespace separate entries, so no address may contain a space.
            var parts = listenString.Split(new[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                string entry = part.Trim();
                if (string.IsNullOrEmpty(entry)) continue;

                string proto, addrPort;
                SplitListenEntry(entry, out proto, out addrPort);

                string addr, port;
                if (TryParseAddressPort(addrPort, out addr, out port))
                {
                    result.Add(new ListenEntry { Protocol = proto, Address = addr, Port = port });
                }
            }

            // Also reached when the text held only separators or every entry failed to parse.
            if (result.Count == 0)
            {
                result.Add(new ListenEntry { Protocol = "starttls", Address = "0.0.0.0", Port = "587" });
            }

            return result;
        }

        /// <summary>Builds a semicolon-free, newline-separated listen string. IPv6 addresses are wrapped in brackets.</summary>
        public static string BuildListenString(IEnumerable<ListenEntry> entries)
        {
            var parts = new List<string>();
            if (entries != null)
            {
                foreach (var e in entries)
                {
                    if (e == null) continue;
                    string addr = (e.Address ?? "").Trim();
                    string port = (e.Port ?? "").Trim();
                    string proto = (e.Protocol ?? "").Trim().ToLower();
                    if (string.IsNullOrEmpty(addr) || string.IsNullOrEmpty(port)) continue;

                    // Any address containing a colon is treated as IPv6 and bracketed, so the
                    // port's colon stays the last one; :: with port 25 becomes [::]:25.
                    if (addr.Contains(":") && !addr.StartsWith("["))
                        addr = "[" + addr + "]";

                    string addrPort = addr + ":" + port;
                    if (proto == "starttls") addrPort = "starttls://" + addrPort;
                    else if (proto == "smtps") addrPort = "tls://" + addrPort;

                    parts.Add(addrPort);
                }
            }

            if (parts.Count <= 0) return "0.0.0.0:587";
            // Entries are joined with a line feed only; ParseListenString also accepts spaces,
            // tabs and commas.
            return string.Join("\n", parts.ToArray());
        }
    }
}
