/*
 * Exposes greylisting options stored as columns of the greylisting table in the antispam
 * configuration database, plus an Enabled flag kept in the feature list instead of that table.
 * Each column-backed property goes through GetValue or SetValue, which build their SQL from the
 * column name and read or write one value per call. Booleans are stored as the integers 1 and 0,
 * so the conversions in GetValue and SetValue must stay in step.
 */
using System;
using System.Data.OleDb;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    public class GreylistingSettings : ConfigurationElement
    {
        public GreylistingSettings(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Get/sets whether Greylisting is enabled.
        /// </summary>
        public bool Enabled
        {
            // Enabled is held by the feature switches under "greylist", not by the greylisting
            // table.
            get { return Configuration.Features.IsEnabled("greylist"); }
            set
            {
                Configuration.Features.SetEnabled("greylist", value);
            }
        }

        /// <summary>
        /// Gets or sets database path
        /// </summary>
        public string DatabasePath
        {
            get { return GetValue<string>("greylist_db"); }
            set { SetValue("greylist_db", value); }
        }

        /// <summary>
        /// Last performed temporary values maintenance date
        /// This value is set/used by the greylisting service
        /// </summary>
        public DateTime? LastTempMaintenance
        {
            // A DBNull column reads back as null through GetValue.
            get { return GetValue<DateTime?>("lasttempmaintenance"); }
            set { SetValue("lasttempmaintenance", value); }
        }

        /// <summary>
        /// Last performed authorized values maintenance date
        /// This value is set/used by the greylisting service.
        /// </summary>
        public DateTime? LastAuthMaintenance
        {
            get { return GetValue<DateTime?>("lastauthmaintenance"); }
            set { SetValue("lastauthmaintenance", value); }
        }

        /// <summary>
        /// Gets or sets whether IP whitelist should be respected by greylisting
        /// </summary>
        public bool UseIpWhitelist
        {
            get { return GetValue<bool>("useipwhitelist"); }
            set { SetValue("useipwhitelist", value); }
        }
        /// <summary>
        /// Gets or sets whether email address whitelist should be respected by greylisting.
        /// </summary>
        public bool UseEmailWhitelist
        {
            get { return GetValue<bool>("useemailwhitelist"); }
            set { SetValue("useemailwhitelist", value); }
        }

        /// <summary>
        /// Reads one column from the greylisting table and converts it to T; throws when the table
        /// has no row.
        /// </summary>
        T GetValue<T>(string name)
        {
            var connection = Configuration.GetAntispamConfDb();

            using (var command = connection.CreateCommand())
            {
                // There is no WHERE clause, so the value comes from the first row the reader
                // returns.
                command.CommandText = string.Format("SELECT [{0}] FROM [greylisting]", name);
                using (var reader = command.ExecuteReader())
                {
                    if (reader != null && reader.Read())
                    {
                        if (typeof(T) == typeof(bool))
                        {
                            // Boolean columns hold integers: 1 gives true and any other value,
                            // such as 0 or 2, gives false.
                            int value = (int)reader[name];

                            bool boolValue = value == 1;
                            return (T)Convert.ChangeType(boolValue, typeof(T));
                        }
                        // DBNull maps to default(T), for example null for string or DateTime?.
                        return reader[name] is DBNull ? default(T) : (T)reader[name];
                    }
                }

                // Reached only when the reader yields no row.
                throw new Exception(string.Format("Could not get value for '{0}'", name));
            }
        }

        /// <summary>
        /// Writes one column of the greylisting table; a value whose type is not handled below
        /// raises an exception before any SQL runs.
        /// </summary>
        void SetValue<T>(string name, T value)
        {
            var connection = Configuration.GetAntispamConfDb();

            using (var command = connection.CreateCommand())
            {
                Log.Info("Setting greylist value '{0}'='{1}'", name, value);
                
                // With no WHERE clause the update sets the column on every row of the table.
                command.CommandText = string.Format(@"UPDATE [greylisting] SET [{0}]=@p1", name);

                // A DateTime? with a value arrives boxed as DateTime and takes that branch; a null
                // value of any type matches none of the checks and reaches the exception.
                if (value is bool)
                {
                    var boolValue = (bool)Convert.ChangeType(value, typeof(bool));
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = boolValue ? 1 : 0;
                }
                else if (value is int)
                {
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is string)
                {
                    command.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }
                else if (value is DateTime)
                {
                    command.Parameters.Add("@p1", OleDbType.Date).Value = value;
                }
                else
                {
                    throw new Exception("Unsupported value type");
                }
                // A zero row count is only logged here, unlike GetValue, which throws.
                if (command.ExecuteNonQuery() == 0)
                {
                    Log.Info("Could not set value for '{0}'", name);
                }
            }
        }
    }
}
