/*
 * Exposes the DNS blacklist settings. Enabled is stored in the feature switches under a key, while
 * providers are rows of the antispam2_openrelay table. A new provider goes to the end of the list,
 * with a priority one above the current maximum, and a lookup counts rows whose entry matches
 * exactly. DnsblProvider only holds an address, a flag and a priority in memory.
 */
using System;
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// This class wraps several other members of the configuration file
    /// since the DNS Blacklist settings consists of multiple settings.
    /// </summary>
    public class DnsblSettings : ConfigurationElement
    {
        public DnsblSettings(IConfiguration configuration) : base(configuration)
        {
        }

        public bool Enabled
        {
            get { return Configuration.Features.IsEnabled("checkopenrelay"); }
            set { Configuration.Features.SetEnabled("checkopenrelay", value); }
        }

        /// <summary>
        /// Runs two separate commands: one reads the highest priority, the other inserts the new
        /// provider enabled.
        /// </summary>
        public void AddProvider(string address)
        {
            // Get max priority
            int priority;
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = "SELECT max(priority) FROM [antispam2_openrelay]";
                object result = cmd.ExecuteScalar();
                // An empty table makes MAX return DBNull, which is treated as 0.
                priority = (result != null && result != DBNull.Value) ? Convert.ToInt32(result) : 0;
            }

            // Insert at the end
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = "INSERT INTO [antispam2_openrelay] ([entry],[enabled],[priority]) VALUES (@p1, 1, @p2)";
                Log.Info("SQL: {0}", cmd.CommandText);
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = address;
                // Places the provider last. A highest priority of 3 gives 4, and an empty table
                // gives 1.
                cmd.Parameters.Add("@p2", OleDbType.Integer).Value = ++priority;
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new Exception("Could not add new provider to list");
                }
            }
        }

        public bool HasProvider(string address)
        {
            using (OleDbCommand cmd = Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = "SELECT count(id) FROM [antispam2_openrelay] WHERE [entry]=@p1";
                Log.Info("SQL: {0}", cmd.CommandText);
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = address;

                // Matches the address exactly, so the same host in a different form or case is
                // counted only as far as the database comparison allows.
                return (int) cmd.ExecuteScalar() > 0;
            }
        }
    }

    public class DnsblProvider : ConfigurationElement
    {
        public DnsblProvider(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Hostname or IP Address
        /// </summary>
        public string Address { get; set; }

        public bool Enabled { get; set; }

        public int Priority { get; set; }
    }
}
