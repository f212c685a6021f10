/*
 * Reads and sets on/off switches stored as integer columns in the antispam configuration database.
 * Each feature constant is a column name, and FeatureMap gives the table that holds it. Both
 * methods build their SQL from these two names and act only on the row whose id is 1, where 1
 * means enabled and any other value means disabled.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MailEssentials.Logger;

namespace MailEssentials.Configuration
{
    public class FeatureState
    {
        private readonly IConfiguration _configuration;

        private static readonly ILogger Log = LogManager.GetLogger("FeatureState");

        /// <summary>
        /// Keys are the feature constants declared below. A name that is not in the map throws
        /// KeyNotFoundException before any SQL runs.
        /// </summary>
        private static readonly Dictionary<string, string> FeatureMap = new Dictionary<string, string>()
        {
            {
                FeatureState.IPWhitelisting, "edt"
            },
            {
                FeatureState.Greylisting, "edt"
            },
            {
                FeatureState.Antiphishing, "edt"
            },
            {
                FeatureState.Spamrazer, "edt"
            },
            {
                FeatureState.SpamrazerSpf, "edt"
            },
            {
                FeatureState.SpamUrlScanning, "edt"
            },
            {
                FeatureState.Dnsbl, "antispam2"
            },
            {
                FeatureState.Whitelist, "antispam2"
            },
            {
                FeatureState.Blacklist, "antispam2"
            },
            {
                FeatureState.Antispoofing, "edt"
            }
        };

        public FeatureState(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public const string Antispoofing = "antispoofing_enabled";    
        public const string IPWhitelisting = "ipwhitelist";
        public const string Greylisting = "greylist";
        public const string Antiphishing = "purbl";
        public const string Spamrazer = "spamscore";
        public const string SpamUrlScanning = "surbl";
        public const string SpamrazerSpf = "spamscorespf";
        public const string Dnsbl = "checkopenrelay";
        public const string Whitelist = "checkwhitelist";
        public const string Blacklist = "checkblacklist";

        /// <summary>
        /// The scalar is cast to int, so a missing row or a null column value throws rather than
        /// reading as disabled. A stored value of 2 reads as false.
        /// </summary>
        public bool IsEnabled(string featureName)
        {
            using (OleDbCommand command = _configuration.GetAntispamConfDb().CreateCommand())
            {
                command.CommandText = "SELECT [" + featureName + "] FROM [" + FeatureMap[featureName] + "] WHERE [id]=1";

                Log.Info("SQL: {0}", command.CommandText);

                int enabledValue = (int)command.ExecuteScalar();
                return enabledValue == 1;
            }
        }

        /// <summary>
        /// Writes 1 or 0 through a parameter. If no row has id 1, nothing is updated and an
        /// exception is thrown.
        /// </summary>
        public void SetEnabled(string featureName, bool enabled)
        {
            using (OleDbCommand command = _configuration.GetAntispamConfDb().CreateCommand())
            {
                command.CommandText = "UPDATE [" + FeatureMap[featureName] + "] SET [" + featureName + "]=@p1 WHERE [id]=1";
                command.Parameters.Add("@p1", OleDbType.Integer).Value = enabled ? 1 : 0;

                Log.Info("SQL: {0}", command.CommandText);

                if (command.ExecuteNonQuery() == 0)
                {
                    throw new Exception("Could not set the status of IP whitelist");
                }
            }
        }
    }
}
