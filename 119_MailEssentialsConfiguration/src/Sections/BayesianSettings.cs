/*
 * Reads and writes the Bayesian filter's file paths stored in antispam2_spamfilter, a table the
 * queries treat as holding one row. Reads take the first row returned. Updates carry no WHERE
 * clause, so they write every row in the table. Only string values can be written, and a read
 * throws when the table has no rows.
 */
using System;
using System.Data.OleDb;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    public class BayesianSettings
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger _log;

        public BayesianSettings(IConfiguration configuration)
        {
            this._configuration = configuration;
            _log = _configuration.GetLogger();
        }

        public string WeightsFilePath
        {
            get { return GetValue<string>("weights_file"); }
            set { SetValue("weights_file", value); }
        }

        public string LegitimateTokenFilePath
        {
            get { return GetValue<string>("ham_tok_file"); }
            set { SetValue("ham_tok_file", value); }
        }

        public string SpamTokenFilePath
        {
            get { return GetValue<string>("spam_tok_file"); }
            set { SetValue("spam_tok_file", value); }
        }

        T GetValue<T>(string name)
        {
            var conn = _configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                // No WHERE clause is used, so if several rows exist, the value comes from
                // whichever row the provider returns first.
                cmd.CommandText = String.Format("SELECT [{0}] FROM [antispam2_spamfilter]", name);

                using (var reader = cmd.ExecuteReader())
                {
                    if (reader != null && reader.Read())
                    {
                        return (T) reader[name];
                    }
                }
                // This is reached when the reader is null or returns no row. The reader has
                // already been disposed by then.
                throw new Exception(String.Format("Could not get value for '{0}'", name));
            }
        }

        void SetValue<T>(string name, T value)
        {
            var conn = _configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                _log.Info("Setting bayesian value '{0}'='{1}'", name, value);
                // The column name is formatted into the SQL text, and only the value is bound as a
                // parameter.
                cmd.CommandText = String.Format("UPDATE [antispam2_spamfilter] SET [{0}]=@p1", name);

                if (value is string)
                {
                    cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }
                else
                {
                    // Any non-string T is rejected here, before the update runs.
                    throw new Exception("Unsupported value type");
                }

                // An update that touches no rows is only logged at info level. A failed read, by
                // contrast, throws.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    _log.Info("Could not set value for '{0}'", name);
                }
            }
        }
    }
}
