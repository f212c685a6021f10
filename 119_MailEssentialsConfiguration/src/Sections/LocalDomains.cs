using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// The local domains of the antispam configuration (domain_list, with DKIM settings), kept in step with
    /// the local domains of the malware configuration (tb_general_localdomain).
    /// </summary>
    public class LocalDomainsSettings : LocalDomainsBase
    {
        public LocalDomainsSettings(IConfiguration configuration)
            : base(configuration)
        {
            LoadDomainList(Configuration.GetAntispamConfDb(), false);
        }

        /// <summary>
        /// Clears the local domain list and the config values
        /// </summary>
        public override void Clear()
        {
            _log.Info("Clearing local domains ...");
            Execute(Configuration.GetAntispamConfDb(), "DELETE FROM [domain_list]");
            Execute(Configuration.GetMalwareConfDb(), "DELETE FROM [tb_general_localdomain]");
            _cache.Clear();
            _log.Info("Clearing local domains ... done");
        }

        /// <summary>
        /// Adds a local domain to both configuration databases; an existing domain is returned as it is.
        /// </summary>
        public override LocalDomain Add(string domain, string description = null)
        {
            return Add(domain, description, true);
        }

        /// <summary>
        /// Adds a local domain to the antispam configuration, and to the malware configuration when withMalware
        /// (general.aspx writes that one itself, as the general rule's LOCALDOMAIN list).
        /// </summary>
        public LocalDomain Add(string domain, string description, bool withMalware)
        {
            string key = domain.ToLower();
            if (_cache.ContainsKey(key))
            {
                return _cache[key];
            }

            LocalDomain localDomain = SaveDomain(Configuration.GetAntispamConfDb(), false, domain, description);
            if (withMalware)
                SaveDomain(Configuration.GetMalwareConfDb(), true, domain);
            _cache.Add(key, localDomain);
            return localDomain;
        }

        static void Execute(OleDbConnection connection, string sql)
        {
            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }
    }
}
