/*
 * Turns a raw recipient or sender string into the address that notifications use and that is
 * matched against local domains. ExtractAddress trims the input and lets TryFullyResolveAddress
 * strip an 'smtp:' prefix or accept a plain address outright. The 'ex:' and '[ex:...]' forms are
 * stripped and then looked up through the host's directory service, taking the found user's mail,
 * displayName or cn property in that order. JoinRecipientList is a static helper that
 * NAPluginManager and Notifier call on To lists.
 */
using LANDETRO.UserLookups;
using MEC.NotificationServices;
using System;
using System.Diagnostics;

namespace MEC.QAS
{
    internal class NAPluginAddressResolver : INAPluginAddressResolver
    {
        private const string LANDETROMailPropertyName = "mail";
        private const string LANDETRODisplayNamePropertyName = "displayName";
        private const string LANDETROCnPropertyName = "cn";

        private const string SmtpAddressPrefix = "smtp:";
        private const string ExAddressPrefix = "ex:";
        private const string SquareBracketExAddressPrefix = "[" + ExAddressPrefix;

        private readonly IHost _host;
        private readonly string _cat;

        public NAPluginAddressResolver(IHost host, string cat)
        {
            _host = host;
            _cat = cat;
        }

        public string ExtractAddress(string address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            string resolvedAddress = String.Empty;
            address = address.Trim();

            // For 'ex:' forms resolvedAddress comes back without the prefix, so
            // 'EX:/o=Org/cn=user1' is searched as '/o=Org/cn=user1'.
            bool resolved = TryFullyResolveAddress(address, out resolvedAddress);

            if (resolved)
            {
                return resolvedAddress;
            }

            // If the lookup finds no user or throws, the stripped address itself is returned;
            // errors are traced and never rethrown.
            var exAddress = resolvedAddress;
            try
            {
                IGFIUserLocator directoryService = (IGFIUserLocator)_host.QueryForService(Services.DirectoryService);
                IGFIUser roUser = directoryService.FindUser(SearchTypeEnum.Exchange, resolvedAddress);

                if (roUser == null)
                {
                    Trace.WriteLine(String.Format("WARNING: Could not resolve user[{0}]", resolvedAddress), _cat);
                }
                else
                {
                    exAddress = ResolveAddressByLANDETROUser(resolvedAddress, roUser);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("ERROR: failed to resolve Exchange address[{0}] with error[{1}]", resolvedAddress, e.ToString()), _cat);
            }

            return exAddress;
        }

        /// <summary>The addresses of FenroTia's recipient list ("RCPTLIST:22[SD0:a@b]"), joined by ';'; any other list as it is.</summary>
        public static string JoinRecipientList(string addresses)
        {
            SelraNix.ExchangeAgents.RecipientList recipients = SelraNix.ExchangeAgents.RecipientList.Parse(addresses);
            return recipients == null ? addresses : String.Join(";", recipients.ConvertAll(r => r.Address));
        }

        private static bool TryFullyResolveAddress(string address, out string resolvedAddress)
        {
            resolvedAddress = null;

            if (address.StartsWith(SmtpAddressPrefix, StringComparison.OrdinalIgnoreCase))
            {
                resolvedAddress = address.Substring(SmtpAddressPrefix.Length);
                return true;
            }

            if(address.StartsWith(ExAddressPrefix, StringComparison.OrdinalIgnoreCase))
            {
                resolvedAddress = address.Substring(ExAddressPrefix.Length);
                return false;
            }

            if (address.StartsWith(SquareBracketExAddressPrefix, StringComparison.OrdinalIgnoreCase))
            {
                // Drops the four-character '[ex:' and the last character: '[ex:/o=Org]' has length
                // 11, so Substring(4, 6) gives '/o=Org'.
                resolvedAddress = address.Substring(4, address.Length - 5);
                return false;
            }

            resolvedAddress = address;

            return true;
        }

        /// <summary>
        /// Opens the user, then tries mail, displayName and cn, moving on whenever a read throws or
        /// gives a blank value; only a failed cn read falls back to the given address.
        /// </summary>
        private string ResolveAddressByLANDETROUser(string address, IGFIUser user)
        {
            user.Open();
            string exAddress;

            try
            {
                exAddress = user.GetProp(LANDETROMailPropertyName).ToString();
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("ERROR: failed to retrieve mail for[{0}] with error: {1}", address, e.ToString()), _cat);
                exAddress = String.Empty;
            }

            if (String.IsNullOrWhiteSpace(exAddress))
            {
                try
                {
                    exAddress = user.GetProp(LANDETRODisplayNamePropertyName).ToString();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("ERROR: failed to retrieve displayName for[{0}] with error: {1}", address, e.ToString()), _cat);
                    exAddress = String.Empty;
                }
            }

            if (String.IsNullOrWhiteSpace(exAddress))
            {
                try
                {
                    exAddress = user.GetProp(LANDETROCnPropertyName).ToString();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(String.Format("ERROR: failed to retrieve cn for[{0}] with error: {1}", address, e.ToString()), _cat);
                    exAddress = address;
                }
            }

            return exAddress;
        }
    }
}
