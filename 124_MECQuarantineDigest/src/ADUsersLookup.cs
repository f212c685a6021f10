/*
 * Decides which quarantine-digest recipients get a digest and under which address, using Active
 * Directory when the machine can reach it. The constructor finds every domain in the computer's
 * forest and records an LDAP search root for each; if that discovery throws, directory lookup is
 * switched off. CheckQuarDigestUsers then either loads every matching person into an
 * address-to-primary-address map and filters or groups the recipients against it, or, with lookup
 * off, only drops repeated addresses. GetAllUserAddresses runs a per-address query over the same
 * domain list to return the other primary and proxy SMTP addresses of one mailbox.
 */
namespace MEC.QuarantineDigest
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.Diagnostics;
    using System.Text;

    internal class ADUsersLookup
    {
        // Fields
        private const string CATEGORY = "QuarDigest";
        /// <summary>
        /// Matches person objects that have mail and samAccountName and either lack the disabled
        /// flag (value 2) in userAccountControl, tested with the bitwise-AND matching rule, or have
        /// msExchRecipientTypeDetails 2 or 4.
        /// </summary>
        private const string LDAP_FILTER_ALL = "(&(objectClass=person)(|(!userAccountControl:1.2.840.113556.1.4.803:=2)(msExchRecipientTypeDetails=2)(msExchRecipientTypeDetails=4))(mail=*)(samAccountName=*))";
        /// <summary>
        /// Same account test as LDAP_FILTER_ALL, but matched on one address as mail or as an smtp:
        /// proxy; both placeholders receive the same address, which must already be escaped before
        /// formatting.
        /// </summary>
        private const string LDAP_FILTER_EMAIL = "(&(objectClass=person)(|(!userAccountControl:1.2.840.113556.1.4.803:=2)(msExchRecipientTypeDetails=2)(msExchRecipientTypeDetails=4))(|(mail={0})(proxyaddresses=smtp:{1})))";
        /// <summary>
        /// Maps every primary and smtp proxy address found by GetADUsers to that object's primary
        /// mail; StringDictionary keys are case-insensitive, so lookups ignore case while values
        /// keep the directory's casing.
        /// </summary>
        private StringDictionary m_sdADUsers = new StringDictionary();
        /// <summary>
        /// Domain name to LDAP URL of that domain's default naming context, filled by
        /// IsConnectedToDomain and used as the search root of both queries.
        /// </summary>
        private StringDictionary m_sdDomains = new StringDictionary();
        /// <summary>
        /// '0' disables directory lookup, '2' groups recipients under their primary address, and
        /// any other value keeps only directory-known addresses without grouping.
        /// </summary>
        private char m_cDigestUserLookup;
        private bool m_bIsConnectedToDomain;
        private string[] m_saPropsToLoad = new string[] { "mail", "proxyAddresses" };

        // Methods
        internal ADUsersLookup(char cDigestUserLookup)
        {
            this.m_cDigestUserLookup = cDigestUserLookup;
            // IsConnectedToDomain also fills m_sdDomains, so it must run before any query method.
            this.m_bIsConnectedToDomain = this.IsConnectedToDomain();
            Trace.WriteLine("m_bIsConnectedToDomain = " + this.m_bIsConnectedToDomain, "QuarDigest");
            // Forcing '0' sends every later call down the non-directory path even if the caller
            // asked for lookup.
            if (!this.m_bIsConnectedToDomain)
            {
                this.m_cDigestUserLookup = '0';
                Trace.WriteLine("Lookup of AD users will be disabled (DigestUserLookup=0)", "QuarDigest");
            }
        }

        /// <summary>
        /// Returns recipients grouped by the address their digest goes to; dictRecp maps user id to
        /// address. With lookup on, GetADUsers must fill the map before CheckUsersAndAggregate
        /// reads it, and a directory error from GetADUsers propagates to the caller.
        /// </summary>
        internal Dictionary<string, List<UserIdEmail>> CheckQuarDigestUsers(Dictionary<string, string> dictRecp)
        {
            Trace.WriteLine("###Start CheckQuarDigestUsers### ", "QuarDigest");
            if (this.m_bIsConnectedToDomain && (this.m_cDigestUserLookup != '0'))
            {
                this.GetADUsers();
                Dictionary<string, List<UserIdEmail>> dictionary = this.CheckUsersAndAggregate(dictRecp);
                this.OutputQuarDigestUsers(dictionary);
                Trace.WriteLine("###Before Returning != 0 CheckQuarDigestUsers### ", "QuarDigest");
                return dictionary;
            }
            Dictionary<string, List<UserIdEmail>> dictionary2 = this.CheckForDuplicates(dictRecp);
            this.OutputQuarDigestUsers(dictionary2);
            Trace.WriteLine("###Before Returning in else of !=0 CheckQuarDigestUsers### ", "QuarDigest");
            return dictionary2;
        }

        internal string[] GetAllUserAddresses(string sEmailAddress)
        {
            try
            {
                if (this.m_bIsConnectedToDomain && (this.m_cDigestUserLookup != '0'))
                {
                    string sUrl;
                    List<string> list = new List<string>();
                    list.Add(sEmailAddress);
                    Trace.WriteLine("Getting primary/proxy emails for " + sEmailAddress + "...", "QuarDigest");
                    // Escaping keeps characters such as * in the address from acting as filter
                    // wildcards or unbalancing the parentheses.
                    string escapedEmailAddress = EscapeLdapFilterValue(sEmailAddress);
                    string searchFilter = string.Format(LDAP_FILTER_EMAIL, escapedEmailAddress, escapedEmailAddress);
                    foreach (DictionaryEntry current in this.m_sdDomains)
                    {
                        string item;
                        sUrl = Convert.ToString(current.Value);
                        Trace.WriteLine("Querying " + sUrl, "QuarDigest");
                        using (DirectoryEntry entry = new DirectoryEntry(sUrl))
                        {
                            using (DirectorySearcher searcher = new DirectorySearcher(entry, searchFilter, this.m_saPropsToLoad))
                            {
                                // A non-zero PageSize (1000) makes the searcher request paged
                                // results, so large result sets are not cut off at the server's
                                // size limit.
                                searcher.PageSize = 0x3e8;
                                using (SearchResultCollection results = searcher.FindAll())
                                foreach (SearchResult result in results)
                                {
                                    string email;
                                    item = "";
                                    ResultPropertyCollection properties = result.Properties;
                                    foreach (string propertyName in properties.PropertyNames)
                                    {
                                        if (propertyName.Equals("mail", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            foreach (string mail in properties[propertyName])
                                            {
                                                email = mail.ToLower().Trim();
                                                if (!list.Contains(email))
                                                {
                                                    Trace.WriteLine("Found primary address: " + email, "QuarDigest");
                                                    list.Add(email);
                                                }
                                            }
                                        }
                                        if (propertyName.Equals("proxyAddresses", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            foreach (string proxyAddress in properties[propertyName])
                                            {
                                                // The case-insensitive test accepts both SMTP: and
                                                // smtp: prefixes; Substring(5) drops the
                                                // five-character prefix, and other proxy types are
                                                // ignored.
                                                if (proxyAddress.StartsWith("smtp:", StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    item = proxyAddress.Substring(5).ToLower().Trim();
                                                    if (!list.Contains(item))
                                                    {
                                                        Trace.WriteLine("Found proxy address: " + item, "QuarDigest");
                                                        list.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    properties.Clear();
                                }
                            }
                        }
                    }
                    list.Remove(sEmailAddress);
                    if (list.Count > 0)
                    {
                        return list.ToArray();
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("ERROR:[GetAllUserAddresses()] " + exception, "QuarDigest");
                throw;
            }
            return null;
        }

        private static string EscapeLdapFilterValue(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
            {
                return sValue;
            }
            StringBuilder builder = new StringBuilder();
            foreach (char ch in sValue)
            {
                switch (ch)
                {
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(ch);
                        break;
                }
            }
            return builder.ToString();
        }

        private bool IsConnectedToDomain()
        {
            try
            {
                Domain computerDomain = Domain.GetComputerDomain();
                Forest forest = computerDomain.Forest;
                DomainCollection domains = forest.Domains;
                this.m_sdDomains.Clear();
                string format = "LDAP://{0}/rootDSE";
                foreach (Domain domain in domains)
                {
                    string name = string.Format(format, domain.Name);
                    using (DirectoryEntry entry = new DirectoryEntry(name))
                    {
                        name = "LDAP://" + entry.Properties["defaultNamingContext"].Value;
                        Trace.WriteLine(string.Concat(new object[] { "Found domain: ", domain.Name, ",", name }), "QuarDigest");
                        this.m_sdDomains.Add(domain.Name, name);
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Machine is not joined to Domain: " + exception, "QuarDigest");
                return false;
            }
        }

        /// <summary>
        /// Adds to m_sdADUsers from every domain without clearing it first; the ContainsKey checks
        /// keep StringDictionary.Add from throwing on addresses already present, so the first
        /// object seen keeps a shared address. Errors are logged and rethrown, aborting
        /// CheckQuarDigestUsers.
        /// </summary>
        private void GetADUsers()
        {
            try
            {
                string sUrl;
                foreach (DictionaryEntry current in this.m_sdDomains)
                {
                    sUrl = Convert.ToString(current.Value);
                    Trace.WriteLine("GetADUsers:Querying " + sUrl, "QuarDigest");
                    using (DirectoryEntry entry = new DirectoryEntry(sUrl))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(entry, LDAP_FILTER_ALL, this.m_saPropsToLoad))
                        {
                            searcher.PageSize = 0x3e8;
                            using (SearchResultCollection results = searcher.FindAll())
                            foreach (SearchResult result in results)
                            {
                                string key = "";
                                string proxyEmail = "";
                                ResultPropertyCollection properties = result.Properties;
                                foreach (string propertyName in properties.PropertyNames)
                                {
                                    if (propertyName.Equals("mail", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        foreach (string mail in properties[propertyName])
                                        {
                                            // key starts empty and has each mail value appended;
                                            // with a single value it is the primary address,
                                            // mapped to itself.
                                            key = key + mail;
                                            if (!this.m_sdADUsers.ContainsKey(key))
                                            {
                                                this.m_sdADUsers.Add(key, key);
                                            }
                                        }
                                        // Stopping here fixes key before the second pass; running
                                        // the proxy loop afterwards maps aliases to the finished
                                        // key whatever order the attributes come in.
                                        break;
                                    }
                                }
                                foreach (string propertyName in properties.PropertyNames)
                                {
                                    if (propertyName.Equals("proxyAddresses", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        foreach (string proxyAddress in properties[propertyName])
                                        {
                                            if (proxyAddress.StartsWith("smtp:", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                proxyEmail = proxyAddress.Substring(5);
                                                if (!this.m_sdADUsers.ContainsKey(proxyEmail))
                                                {
                                                    this.m_sdADUsers.Add(proxyEmail, key);
                                                }
                                            }
                                        }
                                    }
                                }
                                properties.Clear();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("ERROR:[GetADUsers] " + exception, "QuarDigest");
                throw;
            }
        }

        /// <summary>
        /// Drops entries with an empty user id or address or an address not in the map. Example:
        /// map {a@x: a@x, al@x: a@x} and recipients u1→a@x, u2→al@x, u3→z@y give {a@x: [u1, u2]} in
        /// mode '2' and {a@x: [u1], al@x: [u2]} otherwise, where the first entry per address wins;
        /// u3 is discarded in both.
        /// </summary>
        private Dictionary<string, List<UserIdEmail>> CheckUsersAndAggregate(Dictionary<string, string> dictRecp)
        {
            Dictionary<string, List<UserIdEmail>> dictionary = new Dictionary<string, List<UserIdEmail>>();
            List<UserIdEmail> list = null;
            foreach (KeyValuePair<string, string> pair in dictRecp)
            {
                try
                {
                    if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                    {
                        Trace.WriteLine("Check if ADUsers contains an entry for the quarantine user's email? " + this.m_sdADUsers.ContainsKey(pair.Value), "QuarDigest");
                        if (this.m_sdADUsers.ContainsKey(pair.Value))
                        {
                            Trace.WriteLine("(m_cDigestUserLookup=='2')? " + (this.m_cDigestUserLookup == '2'), "QuarDigest");
                            if (this.m_cDigestUserLookup == '2')
                            {
                                string key = this.m_sdADUsers[pair.Value];
                                Trace.WriteLine("sPrimaryEmail = " + key, "QuarDigest");
                                Trace.WriteLine("(dQuarUsers.ContainsKey(sPrimaryEmail))? " + dictionary.ContainsKey(key), "QuarDigest");
                                if (dictionary.ContainsKey(key))
                                {
                                    list = dictionary[key];
                                    list.Add(new UserIdEmail(pair.Key, pair.Value));
                                    dictionary[key] = list;
                                }
                                else
                                {
                                    // An empty primary comes from aliases mapped while key was
                                    // still empty in GetADUsers; the recipient's own address
                                    // becomes the group key instead.
                                    if (string.IsNullOrEmpty(key))
                                    {
                                        key = pair.Value;
                                        Trace.WriteLine("sPrimaryEmail email changed to " + key, "QuarDigest");
                                    }
                                    Trace.WriteLine("Key " + pair.Key + " Value " + pair.Value, "QuarDigest");
                                    list = new List<UserIdEmail>();
                                    list.Add(new UserIdEmail(pair.Key, pair.Value));
                                    dictionary.Add(key, list);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("do not aggregate user emails, Filter out duplicate emails", "QuarDigest");
                                if (!dictionary.ContainsKey(pair.Value))
                                {
                                    list = new List<UserIdEmail>();
                                    list.Add(new UserIdEmail(pair.Key, pair.Value));
                                    dictionary.Add(pair.Value, list);
                                }
                            }
                        }
                        else
                        {
                            Trace.WriteLine("User [" + pair.Value + "] is discarded (not in AD)", "QuarDigest");
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure on one recipient, such as a duplicate key on Add, is logged and
                    // that recipient skipped so the rest are still processed.
                    Trace.WriteLine("ERROR:[CheckUsersAndAggregate] On user [" + pair.Key + 
                        "," + pair.Value + "] " + exception, "QuarDigest");
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Keeps the first user id for each distinct non-empty address in dictRecp's enumeration
        /// order, without consulting the directory; each list holds exactly one entry.
        /// </summary>
        private Dictionary<string, List<UserIdEmail>> CheckForDuplicates(Dictionary<string, string> dictRecp)
        {
            Dictionary<string, List<UserIdEmail>> dictionary = new Dictionary<string, List<UserIdEmail>>();
            List<UserIdEmail> list = null;
            foreach (KeyValuePair<string, string> pair in dictRecp)
            {
                try
                {
                    if ((!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value)) && !dictionary.ContainsKey(pair.Value))
                    {
                        list = new List<UserIdEmail>();
                        list.Add(new UserIdEmail(pair.Key, pair.Value));
                        dictionary.Add(pair.Value, list);
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine("ERROR:[CheckForDuplicates] On user [" + pair.Key + "," + pair.Value + "] " + exception, "QuarDigest");
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Traces each address in m_sdADUsers with the primary address it maps to.
        /// </summary>
        private void OutputADUsers()
        {
            Trace.WriteLine("=== List of AD Users ===", "QuarDigest");
            foreach (DictionaryEntry entry in this.m_sdADUsers)
            {
                Trace.WriteLine(string.Format("Email:[{0}] PrimaryEmail:[{1}]", entry.Key, entry.Value), "QuarDigest");
            }
            Trace.WriteLine("========================", "QuarDigest");
        }

        /// <summary>
        /// Writes one trace line per group, e.g. [a@x] --&gt; [a@x][al@x] for a key with two
        /// entries.
        /// </summary>
        private void OutputQuarDigestUsers(Dictionary<string, List<UserIdEmail>> dQuarUsers)
        {
            Trace.WriteLine("=== List of QuarDigest Users ===", "QuarDigest");
            foreach (KeyValuePair<string, List<UserIdEmail>> pair in dQuarUsers)
            {
                string message = "[" + pair.Key + "] --> ";
                foreach (UserIdEmail email in pair.Value)
                {
                    message = message + "[" + email.Email + "]";
                }
                Trace.WriteLine(message, "QuarDigest");
            }
            Trace.WriteLine("================================", "QuarDigest");
        }

        ~ADUsersLookup()
        {
            this.m_sdADUsers.Clear();
        }
    }
}
