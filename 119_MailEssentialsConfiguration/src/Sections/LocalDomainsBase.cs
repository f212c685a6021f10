/*
 * Keeps an in-memory cache of local domains keyed by lower-cased name and reads or writes them in
 * one of two table layouts: domain_list in the antispam database, with description and DKIM
 * columns, or tb_general_localdomain in the malware database, with only id and item.
 * LoadDomainList fills the cache from a given connection, keeping the first row seen for each
 * name, and Count and enumeration reflect only that cache. The SaveDomain overloads insert a row,
 * picking the next id from max(id) when none is given, and return a LocalDomain carrying the same
 * defaults; subclasses decide how Add and Clear use them.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    public abstract class LocalDomainsBase : IEnumerable<LocalDomain>
    {
        protected IConfiguration Configuration;
        protected Logger.ILogger _log;
        /// <summary>
        /// Keys are domain names lower-cased by LoadDomainList, so lookups must use lower case as
        /// well.
        /// </summary>
        protected readonly Dictionary<string, LocalDomain> _cache = new Dictionary<string, LocalDomain>();

        protected LocalDomainsBase(IConfiguration configuration)
        {
            Configuration = configuration;
            _log = Configuration.GetLogger();
        }

        /// <summary>
        /// Gets the number of local domains defined in the config
        /// </summary>
        public int Count
        {
            // Counts cached domains only; rows inserted by SaveDomain are not counted until they
            // are added to the cache.
            get { return _cache.Count; }
        }

        /// <summary>
        /// Clears the local domain list and the config values
        /// </summary>
        public abstract void Clear();

        public virtual IEnumerator<LocalDomain> GetEnumerator()
        {
            return _cache.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds every domain from the chosen table to the cache without clearing it first, so
        /// loading from both databases merges them and the first entry for a name wins.
        /// </summary>
        public void LoadDomainList(OleDbConnection connection, bool bMalwareMode)
        {
            // default column names in AntiSpam configuration database
            string tableName = "domain_list";
            string idColumnName = "id";
            string domainColumnName = "entry";
            string commentColumnName = "description";

            // if this is a malware configuration, change to those defaults
            if (bMalwareMode)
            {
                // The malware layout has no description column, so the comment ordinal stays -1
                // and every domain gets the text "Imported".
                tableName = "tb_general_localdomain";
                domainColumnName = "item";
                commentColumnName = null;
            }

            using (OleDbCommand command = connection.CreateCommand())
            {
                // SELECT * is used and columns are then located by name, so column order in the
                // table does not matter.
                command.CommandText = string.Format("SELECT * FROM [{0}]", tableName);

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    if (reader == null)
                        throw new Exception("Could not get local domains");

                    // get ordinals for the fields from the database.  This way order doesn't matter.
                    // These are indexes of the column in the SQL query, so we can use GetValue() etc. methods on the DataReader
                    int nIDOrdinal = reader.GetOrdinal(idColumnName);
                    int nDomainOrdinal = reader.GetOrdinal(domainColumnName);
                    int nCommentOrdinal = -1;

                    if (!string.IsNullOrEmpty(commentColumnName))
                    {
                        // sometimes, comment ordinal is not derived because the column's name is invalid:
                        // ASE08: AddressOf => description
                        // ESMalware: <General> = > [domain_list].description
                        // As a precaution, let the ordinal be -1
                        try
                        {
                            // A missing description column makes GetOrdinal throw
                            // IndexOutOfRangeException, which leaves the ordinal at -1 instead of
                            // failing the load.
                            nCommentOrdinal = reader.GetOrdinal(commentColumnName);
                        }
                        catch (IndexOutOfRangeException)
                        { 
                            // no exception; the ordinal will just -1
                        }
                    }

                    int nDkimEnabled = -1;
                    int nDkimPrivateKeyStore = -1;
                    int nDkimPrivateKeyInfo = -1;
                    int nDkimCertificateName = -1;
                    int nDkimSignatureTtl = -1;
                    int nDkimHeadersFrom = -1;
                    int nDkimHeadersTo = -1;
                    int nDkimHeadersSubject = -1;
                    int nDkimHeadersDate = -1;
                    int nDkimHeadersMessageId = -1;

                    // Only look for DKIM on ES edition
                    if (!bMalwareMode)
                    {
                        try
                        {
                            // The DKIM ordinals are looked up in this order; if one column is
                            // missing, the ones before it keep their ordinals and the rest stay
                            // -1, so for example without dkim_signature_ttl the TTL and header
                            // flags are left as the LocalDomain constructor sets them.
                            nDkimEnabled = reader.GetOrdinal("dkim_enabled");
                            nDkimPrivateKeyStore = reader.GetOrdinal("dkim_private_key_store");
                            nDkimPrivateKeyInfo = reader.GetOrdinal("dkim_private_key_info");
                            nDkimCertificateName = reader.GetOrdinal("dkim_certificate_name");
                            nDkimSignatureTtl = reader.GetOrdinal("dkim_signature_ttl");
                            nDkimHeadersFrom = reader.GetOrdinal("dkim_headers_from");
                            nDkimHeadersTo = reader.GetOrdinal("dkim_headers_to");
                            nDkimHeadersSubject = reader.GetOrdinal("dkim_headers_subject");
                            nDkimHeadersDate = reader.GetOrdinal("dkim_headers_date");
                            nDkimHeadersMessageId = reader.GetOrdinal("dkim_headers_message_id");
                        }
                        catch (IndexOutOfRangeException)
                        {
                            _log.Info("DKIM fields not found in domain_list table. Upgrade may be needed.");
                        }
                    }

                    while (reader.Read())
                    {
                        int nID = (int)reader[nIDOrdinal];
                        // Names are lower-cased before caching, so "Example.COM" and "example.com"
                        // share one entry.
                        string sDomain = ((string)reader[nDomainOrdinal]).ToLower();

                        string sComment = "Imported";
                        if (nCommentOrdinal >= 0)
                            sComment = (string)reader[nCommentOrdinal];

                        // Later rows with a name already cached are ignored.
                        if (!_cache.ContainsKey(sDomain))
                        {
                            LocalDomain localDomain = new LocalDomain(nID, sDomain, sComment);

                            // Only include DKIM in the ESM
                            if (!bMalwareMode)
                            {
                                // Load DKIM settings
                                if (nDkimEnabled >= 0)
                                {
                                    localDomain.DkimEnabled = Convert.ToBoolean(reader[nDkimEnabled]);
                                }

                                if (nDkimPrivateKeyStore >= 0)
                                {
                                    // A DBNull key store becomes an empty string, the same default
                                    // SaveDomain writes.
                                    localDomain.DkimPrivateKeyStore = reader[nDkimPrivateKeyStore] == DBNull.Value ? string.Empty : (string)reader[nDkimPrivateKeyStore];
                                }

                                if (nDkimPrivateKeyInfo >= 0)
                                {
                                    localDomain.DkimPrivateKeyInfo = reader[nDkimPrivateKeyInfo] == DBNull.Value ? string.Empty : (string)reader[nDkimPrivateKeyInfo];
                                }

                                if (nDkimCertificateName >= 0)
                                {
                                    localDomain.DkimCertificateName = reader[nDkimCertificateName] == DBNull.Value ? string.Empty : (string)reader[nDkimCertificateName];
                                }

                                if (nDkimSignatureTtl >= 0)
                                {
                                    // A DBNull TTL falls back to 604800 seconds, the default
                                    // SaveDomain also writes.
                                    localDomain.DkimSignatureTtl = reader[nDkimSignatureTtl] == DBNull.Value ? 604800 : Convert.ToInt32(reader[nDkimSignatureTtl]);
                                }

                                if (nDkimHeadersFrom >= 0)
                                {
                                    localDomain.DkimHeadersFrom = Convert.ToBoolean(reader[nDkimHeadersFrom]);
                                }

                                if (nDkimHeadersTo >= 0)
                                {
                                    localDomain.DkimHeadersTo = Convert.ToBoolean(reader[nDkimHeadersTo]);
                                }

                                if (nDkimHeadersSubject >= 0)
                                {
                                    localDomain.DkimHeadersSubject = Convert.ToBoolean(reader[nDkimHeadersSubject]);
                                }

                                if (nDkimHeadersDate >= 0)
                                {
                                    localDomain.DkimHeadersDate = Convert.ToBoolean(reader[nDkimHeadersDate]);
                                }

                                if (nDkimHeadersMessageId >= 0)
                                {
                                    localDomain.DkimHeadersMessageId = Convert.ToBoolean(reader[nDkimHeadersMessageId]);
                                }
                            }

                            _cache.Add(sDomain, localDomain);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Saves a new local domain to the configuration db
        /// </summary>
        /// <param name="conn">The SQL connection</param>
        /// <param name="malwareMode">Specifies whether this is the ES configuration db</param>
        /// <param name="id">The ID of the new domain</param>
        /// <param name="domain">The domain to add</param>
        /// <param name="description">Optional - description</param>
        protected LocalDomain SaveDomain(OleDbConnection conn, bool malwareMode, int id, string domain, string description = null)
        {
            // default column names in AntiSpam configuration database
            string tableName = "domain_list";
            string idColumnName = "id";
            string domainColumnName = "entry";
            string commentColumnName = "description";

            // if this is a malware configuration, change to those defaults
            if (malwareMode)
            {
                tableName = "tb_general_localdomain";
                domainColumnName = "item";
                commentColumnName = null;
            }

            using (OleDbCommand command = conn.CreateCommand())
            {
                // In malware mode the row is attached to the '<General>' parent, and no
                // description or DKIM values are written.
                if (malwareMode)
                {
                    command.CommandText =
                        string.Format("INSERT INTO [{0}] ({1}, [parent_id], {2}) VALUES (@p1, '<General>', @p2)",
                            tableName, idColumnName, domainColumnName);
                }
                else
                {
                    // The antispam insert fills the id, domain and description plus all ten DKIM
                    // columns in one statement.
                    command.CommandText =
                        string.Format("INSERT INTO [{0}] ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}) VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13)",
                            tableName, idColumnName, domainColumnName, commentColumnName,
                            "dkim_enabled",
                            "dkim_private_key_store",
                            "dkim_private_key_info",
                            "dkim_certificate_name",
                            "dkim_signature_ttl",
                            "dkim_headers_from",
                            "dkim_headers_to",
                            "dkim_headers_subject",
                            "dkim_headers_date",
                            "dkim_headers_message_id");
                }

                // OleDb binds parameters by position, so the Add calls must follow the order of
                // the placeholders in the SQL text.
                command.Parameters.Add("@p1", OleDbType.Integer).Value = id;
                command.Parameters.Add("@p2", OleDbType.VarChar).Value = domain;
                // In malware mode only @p1 and @p2 exist, matching that shorter INSERT.
                if ( !malwareMode )
                {
                    // If its AS, add the description too
                    command.Parameters.Add("@p3", OleDbType.VarChar).Value = description ?? string.Empty;

                    // Default DKIM settings
                    command.Parameters.Add("@p4", OleDbType.Boolean).Value = false;
                    command.Parameters.Add("@p5", OleDbType.VarChar).Value = string.Empty;
                    command.Parameters.Add("@p6", OleDbType.VarChar).Value = string.Empty;
                    command.Parameters.Add("@p7", OleDbType.VarChar).Value = string.Empty;
                    // 604800 seconds is 7 × 24 × 3600.
                    command.Parameters.Add("@p8", OleDbType.Integer).Value = 604800; // 7 days
                    command.Parameters.Add("@p9", OleDbType.Boolean).Value = true;
                    command.Parameters.Add("@p10", OleDbType.Boolean).Value = true;
                    command.Parameters.Add("@p11", OleDbType.Boolean).Value = true;
                    command.Parameters.Add("@p12", OleDbType.Boolean).Value = true;
                    command.Parameters.Add("@p13", OleDbType.Boolean).Value = true;
                }

                _log.Info("Executing SQL command: {0}", command.CommandText);
                _log.Info("Parameters: id={0}, domain={1}, description={2}", id, domain, description ?? "null");

                // The row count is only logged; neither value stops the method from returning a
                // LocalDomain.
                int nResult = command.ExecuteNonQuery();
                if (nResult == 0)
                {
                    _log.Info("Domain saved to {0} database", malwareMode ? "ES" : "AS");
                }
                else
                {
                    _log.Info("Domain saved to {0} database - {1} rows affected", malwareMode ? "ES" : "AS", nResult);
                }

                // The returned object is built from the arguments and the defaults above rather
                // than reread from the table, so its description is null when none was given even
                // though an empty string was stored.
                LocalDomain localDomain = new LocalDomain(id, domain, description);
                localDomain.DkimEnabled = false;
                localDomain.DkimPrivateKeyStore = string.Empty;
                localDomain.DkimPrivateKeyInfo = string.Empty;
                localDomain.DkimSignatureTtl = 604800;
                localDomain.DkimHeadersFrom = true;
                localDomain.DkimHeadersTo = true;
                localDomain.DkimHeadersSubject = true;
                localDomain.DkimHeadersDate = true;
                localDomain.DkimHeadersMessageId = true;
                return localDomain;
            }
        }

        /// <summary>
        /// Saves a new local domain to the configuration db. The ID of the new domain will be set to the last ID + 1.
        /// </summary>
        /// <param name="conn">The SQL connection</param>
        /// <param name="malwareMode">Specifies whether this is the ES configuration db</param>
        /// <param name="domain">The domain to add</param>
        /// <param name="description">Optional - description</param>
        protected LocalDomain SaveDomain(OleDbConnection conn, bool malwareMode, string domain, string description = null)
        {
            // Picks the new id as the current maximum plus one and delegates to the overload that
            // takes an id.
            _log.Info("Saving domain [{0}] ...", domain);

            // select the maximum ID
            using (OleDbCommand cmdGetNextID = conn.CreateCommand())
            {
                cmdGetNextID.CommandText =
                    string.Format("SELECT max(id) FROM [{0}]", malwareMode ? "tb_general_localdomain" : "domain_list");
                // On an empty table max(id) yields DBNull and the first id is 0; otherwise a
                // maximum of 4 gives an id of 5.
                object newID = cmdGetNextID.ExecuteScalar();
                if (newID is DBNull)
                    return SaveDomain(conn, malwareMode, 0, domain, description);

                return SaveDomain(conn, malwareMode, (int)newID + 1, domain, description);
            }
        }

        /// <summary>
        /// Subclasses choose the connection and mode and whether the returned domain enters the
        /// cache.
        /// </summary>
        public abstract LocalDomain Add(string domain, string description = null);
    }
}
