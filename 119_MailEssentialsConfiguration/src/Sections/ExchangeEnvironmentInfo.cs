/*
 * Reads and writes the Exchange environment settings held in the single row of tb_exchenv whose id
 * is 'exchenv'. Getters go through GetExchEnvValue, which reads from the malware configuration
 * database when one is returned and otherwise from the antispam one. Setters go through
 * SetExchEnvValue, which updates the malware database when it is present and then always the
 * antispam database, so both copies get the same value. When an update touches no rows,
 * InsertDefaultRow creates the default row and the update runs once more.
 */
using System;
using System.Data.OleDb;
using MailEssentials.Utilities;

namespace MailEssentials.Configuration.Sections
{
    public class ExchangeEnvironmentInfo
    {
        readonly IConfiguration _configuration;
        readonly Logger.ILogger _log;

        public ExchangeEnvironmentInfo(IConfiguration configuration)
        {
            _configuration = configuration;
            // The logger is fetched once here and reused by every read and write.
            _log = _configuration.GetLogger();
        }

        /// <summary>
        /// Gets or sets Exchange presence mode.
        /// </summary>
        public ExchangePresence Mode
        {
            get
            {
                var value = GetExchEnvValue("modexch");
                // When no exchenv row is found the value stays null and External is returned;
                // otherwise the stored value is cast to ExchangePresence.
                return value == null ? ExchangePresence.External : (ExchangePresence)value;
            }
            set
            {
                _log.Info("Saving exchange presence/mode ...");
                SetExchEnvValue(value, "modexch");
                _log.Info("Saving exchange presence/mode ... done");
            }
        }

        /// <summary>
        /// Gets or sets if this a Mailbox Server.
        /// </summary>
        public bool IsMailboxServer
        {
            get
            {
                var value = GetExchEnvValue("ismailboxserver");
                // A missing row reads as false rather than failing.
                return value != null && (bool)value;
            }
            set
            {
                _log.Info("Saving exchange presence/mode ...");
                SetExchEnvValue(value, "ismailboxserver");
                _log.Info("Saving exchange presence/mode ... done");
            }
        }

        /// <summary>
        /// Returns the raw column value from the exchenv row, or null when the query yields no row.
        /// </summary>
        object GetExchEnvValue(string fieldname)
        {
            object value = null;

            // Fall back to the antispam db when the malware db is not available
            var connection = _configuration.GetMalwareConfDb();
            if (connection == null)
                connection = _configuration.GetAntispamConfDb();

            using (OleDbCommand command = connection.CreateCommand())
            {
                // The field name is formatted straight into the SQL text, so it has to be an
                // existing column of tb_exchenv; the callers here pass only "modexch" and
                // "ismailboxserver".
                command.CommandText = string.Format("SELECT [{0}] FROM [tb_exchenv] WHERE [id]='exchenv'", fieldname);

                using (var reader = command.ExecuteReader())
                {
                    if (reader != null && reader.Read())
                    {
                        _log.Info("Loaded '{0}' from db", fieldname);
                        value = reader[fieldname];
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Writes one column of the exchenv row to each configuration database in turn, first the
        /// malware one when present and then the antispam one, using identical steps for both.
        /// </summary>
        void SetExchEnvValue<T>(T value, string fieldName)
        {
            var query = string.Format("UPDATE [tb_exchenv] SET [{0}]=@p1 WHERE [id]='exchenv'", fieldName);

            var malwareDb = _configuration.GetMalwareConfDb();
            // This if governs the whole using block that follows, so the malware database is
            // skipped entirely when it is absent.
            if (malwareDb != null)
            using (var command = malwareDb.CreateCommand())
            {
                command.CommandText = query;

                // The parameter type follows the runtime type of the value: enums are stored as
                // Integer, so Mode is saved as its numeric value.
                if (value is bool)
                {
                    command.Parameters.Add("@p1", OleDbType.Boolean).Value = value;
                }
                else if (value is Enum)
                {
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is int)
                {
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is string)
                {
                    command.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }

                int c;
                // c holds the affected row count; zero means the exchenv row is missing, so the
                // default row is inserted and the same update is retried exactly once.
                if ((c = command.ExecuteNonQuery()) == 0)
                {
                    // Check default row exists, insert it if doesn't
                    _log.Info("Default row in tb_exchenv not found in ES db, adding it ");
                    InsertDefaultRow(_configuration.GetMalwareConfDb());

                    if ((c = command.ExecuteNonQuery()) == 0)
                    {
                        _log.Info("Default row in tb_exchenv not found (again) in ES db, failing");
                    }
                }

                // After a failed retry c is still 0, so only the log line above marks the failure
                // and no exception is raised here.
                if (c > 0)
                {
                    _log.Info("'{0}' saved into ES config db", fieldName);
                }
            }

            // The antispam database is written unconditionally.
            using (var command = _configuration.GetAntispamConfDb().CreateCommand())
            {
                command.CommandText = query;

                if (value is bool)
                {
                    command.Parameters.Add("@p1", OleDbType.Boolean).Value = value;
                }
                else if (value is Enum)
                {
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is int)
                {
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is string)
                {
                    command.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }

                int c;
                if ((c = command.ExecuteNonQuery()) == 0)
                {
                    // Check default row exists, insert it if doesn't
                    _log.Info("Default row in tb_exchenv not found in AS db, adding it ");
                    InsertDefaultRow(_configuration.GetAntispamConfDb());

                    if ((c = command.ExecuteNonQuery()) == 0)
                    {
                        _log.Info("Default row in tb_exchenv not found (again) in AS db, failing");
                    }
                }

                if (c > 0)
                {
                    _log.Info("'{0}' saved into AS config db", fieldName);
                }
            }
        }

        /// <summary>
        /// Inserts the exchenv row with both mode fields 0 and the five role flags set to no;
        /// throws when no row is inserted, which stops the calling setter before its retry.
        /// </summary>
        void InsertDefaultRow(OleDbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText =
                    @"INSERT INTO [tb_exchenv] (id,modexch,modrole,ismailboxserver,ishubtransportserver,isedgeserver,isunifiedmessagingserver,isclientaccessserver) " +
                    @"VALUES('exchenv',0,0,no,no,no,no,no)";

                if (command.ExecuteNonQuery() == 0)
                {
                    throw new Exception("Could not add default row to tb_exchenv");
                }
            }
        }
    }
}
