/*
 * Helpers for wizard pages: resolving a domain's mail servers to addresses through a chosen DNS
 * server, and turning the numeric Exchange version code into a year string. ResolvePerimeter picks
 * the DNS server from GlobalData and hands off to ProcessRequest, which queries MX records and
 * then A records for each MX host.
 */
using E2007Install;
using MEC.IpRequest;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;

namespace E2007Install
{
    public class PageHelper
    {
        /// <summary>
        /// Keys are the ModExch codes used across the wizard; only codes 3 to 8 are listed.
        /// </summary>
        private static readonly Dictionary<int, string> ModExch2StringMap = new Dictionary<int, string>()
        {
            { 3, "2007" },
            { 4, "2010" },
            { 5, "2013" },
            { 6, "2016" },
            { 7, "2019" },
            { 8, "2025" }
        };

        /// <summary>
        /// Argument checks throw before the try, so bad arguments reach the caller, while any later
        /// DNS or parsing failure is logged and returns an empty dictionary.
        /// </summary>
        public static StringDictionary ResolvePerimeter(string domain, string category, GlobalData globalData)
        {
            if (string.IsNullOrWhiteSpace(domain))
                throw new ArgumentException("Value cannot be null or white space.", "domain");

            if (string.IsNullOrWhiteSpace(category))
                throw new ArgumentException("Value cannot be null or white space.", "category");

            if (globalData == null)
                throw new ArgumentNullException("globalData");

            Trace.WriteLine(string.Format("ResolvePerimeter({0})", domain), category);

            try
            {
                IPAddress dnsServer;
                if (globalData.DNSServerUseDefault)
                    dnsServer = DNSServerPage.GetDefaultDNSServer();
                else
                {
                    // A custom server string that is not an IP address throws here and so also
                    // ends in an empty result.
                    var parseSuccess = IPAddress.TryParse(globalData.DNSServerCustom, out dnsServer);
                    if (!parseSuccess)
                        throw new InvalidOperationException("Unable to parse server IP from globalData.DNSServerCustom");
                }
                return ProcessRequest(domain, category, dnsServer);
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("error: ResolvePerimeter exception: {0}", e), category);
            }

            return new StringDictionary();
        }

        /// <summary>
        /// The result is used as a set: keys are the A records' text, and values are empty strings.
        /// </summary>
        private static StringDictionary ProcessRequest(string domain, string category, IPAddress dnsServer)
        {
            var output = new StringDictionary();

            var request = new Request();
            request.AddQuestion(new Question(domain, DnsType.MX, DnsClass.IN));
            Response response = Resolver.Lookup(request, dnsServer);
            // A null MX response gives an empty result, while a null A response below only skips
            // that MX host.
            if (response == null)
                return output;

            foreach (Answer answer in response.Answers)
            {
                if (answer.Type == DnsType.MX)
                {
                    MXRecord record = (MXRecord)answer.Record;
                    Trace.WriteLine(string.Format("A1 {0}", record.DomainName), category);

                    var request2 = new Request();
                    request2.AddQuestion(new Question(record.DomainName, DnsType.A, DnsClass.IN));
                    Response response2 = Resolver.Lookup(request2, dnsServer);
                    if (response2 != null)
                    {
                        foreach (Answer answer2 in response2.Answers)
                        {
                            if (answer2.Type == DnsType.A)
                            {
                                Trace.WriteLine(string.Format("MX {0}", answer2.Record), category);
                                if (!output.ContainsKey(answer2.Record.ToString()))
                                    output.Add(answer2.Record.ToString(), string.Empty);
                            }
                        }
                    }
                }
            }

            return output;
        }

        public static string ModExchToString(int modExch)
        {
            string modExchAsString = string.Empty;
            // Unknown codes fall back to "2007", e.g. both 9 and 2 give "2007".
            if (!ModExch2StringMap.TryGetValue(modExch, out modExchAsString))
                modExchAsString = "2007";

            return modExchAsString; //some default
        }
    }
}
