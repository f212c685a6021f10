/*
 * Holds the settings the reporting activity needs: whether reporting is on, the local domains, the
 * backend (SQL Server or Firebird) with its connection details, the administrator address, a
 * resubmission delay and a batch size. The static Load overloads chain from the SuitePath app
 * setting to an opened IConfiguration, read its reporting section, decrypt the SQL password and
 * call the internal constructor. The constructor takes the delay and batch size from app settings
 * when they are not passed in. Equals and GetHashCode look at backend, domains, connection
 * details, enabled flag and email, so configurations that differ only in delay or batch size count
 * as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FenvoDex;
using MailEssentials.Configuration;
using MailEssentials.Logger;
using MailEssentials.Configuration.Model;

namespace MEC.ReportingActivity
{
    public class ReportingActivityConfiguration
    {
        private readonly string _firebirdDbPath;
        private readonly SqlConnectionStringBuilder _csb;
        /// <summary>
        /// Stored as a TimeSpan and exposed in milliseconds by ResubmissionDelay.
        /// </summary>
        private TimeSpan _resubmissionDelay;
        private readonly int _reportingBatchSize;
        /// <summary>
        /// Filled only in the constructor; Load passes the domains lower-cased.
        /// </summary>
        private readonly List<string> _localDomains = new List<string>();
        private readonly bool _isEnabled;
        private readonly string _administratorEmail;
        private readonly ReportingBackendType _backendType;
        private static readonly ILoggerEx Log = LogManager.GetLogger("ReportingConfiguration");

        /// <param name="localDomains"></param>
        /// <param name="reportingBackendType">Sql Server or Firebird</param>
        /// <param name="sqlConnectionStringBuilder">Connection string for SQL Server</param>
        /// <param name="firebirdDbPath">Database path for Firebird</param>
        /// <param name="administratorEmail">Administrator email address</param>
        /// <param name="resubmissionDelay"></param>
        /// <param name="reportingBatchSize"></param>
        /// <param name="reportingEnabled"> True if reporting is enabled </param>
        internal ReportingActivityConfiguration(
            bool reportingEnabled,
            IEnumerable<string> localDomains,
            ReportingBackendType reportingBackendType,
            SqlConnectionStringBuilder sqlConnectionStringBuilder,
            string firebirdDbPath,
            string administratorEmail,
            TimeSpan? resubmissionDelay = null,
            int? reportingBatchSize = null)
        {
            _isEnabled = reportingEnabled;
            _backendType = reportingBackendType;
            // List.AddRange throws ArgumentNullException if localDomains is null.
            _localDomains.AddRange(localDomains);
            _csb = sqlConnectionStringBuilder;
            _firebirdDbPath = firebirdDbPath;
            _administratorEmail = administratorEmail;
            // An explicit delay from the caller wins; otherwise the
            // ReportingHostResubmissionInterval app setting is read as a number of seconds.
            if (!resubmissionDelay.HasValue)
            {
                int resubmissionDelaySeconds;
                string resubmission = ConfigurationManager.AppSettings["ReportingHostResubmissionInterval"];

                if (int.TryParse(resubmission, out resubmissionDelaySeconds))
                {
                    // A value of 0 is treated like a missing setting. For example, "90" gives 90
                    // seconds, while "abc" or a missing key gives one hour. A parsed negative
                    // number is not rejected and becomes a negative delay.
                    if (resubmissionDelaySeconds == 0)
                    {
                        //default one hour
                        this._resubmissionDelay = TimeSpan.FromHours(1);
                    }
                    else
                    {
                        this._resubmissionDelay = TimeSpan.FromSeconds(resubmissionDelaySeconds);
                    }
                }
                else
                {
                    // default one hour
                    this._resubmissionDelay = TimeSpan.FromHours(1);
                }
            }
            else
            {
                _resubmissionDelay = resubmissionDelay.Value;
            }

            if (!reportingBatchSize.HasValue)
            {
                // TryParse writes straight into the readonly field, which is allowed inside a
                // constructor. On failure it leaves 0, which is then replaced by 300. A parsed 0
                // or negative value is kept as it is.
                if (!int.TryParse(ConfigurationManager.AppSettings["ReportingBatchSize"], out _reportingBatchSize))
                    _reportingBatchSize = 300;
            }
            else
            {
                _reportingBatchSize = reportingBatchSize.Value;
            }
        }

        #region Equalities

        /// <summary>
        /// Compares the settings that define where and whether reporting goes, logging the first
        /// difference found and returning false at that point. Resubmission delay and batch size
        /// are never compared.
        /// </summary>
        protected bool Equals(ReportingActivityConfiguration other)
        {
            Log.Info("ReportingActivityConfiguration::Equals(ReportingActivityConfiguration) >>");

            if (this.BackendType != other.BackendType)
            {
                Log.Info("ReportingActivityConfiguration::Equals() -> BackendType Different [{0}][{1}]", this.BackendType, other.BackendType);
                return false;
            }

            // The domains are compared by an equal count plus every domain of other being found
            // here, so their order does not matter. Contains is case-sensitive, which is why Load
            // lower-cases them.
            if (_localDomains.Count != other._localDomains.Count)
            {
                Log.Info("ReportingActivityConfiguration::Equals() -> Different Localdomains");
                return false;
            }
            if (other._localDomains.Any(ld => !_localDomains.Contains(ld)))
            {
                Log.Info("ReportingActivityConfiguration::Equals() -> Different Localdomains (2)");
                return false;
            }

            if (BackendType == other.BackendType)
            {
                switch (this.BackendType)
                {
                    case ReportingBackendType.MsSql:
                        // Only these four builder keys are compared, so other connection-string
                        // keywords do not make two configurations differ. Backend values other
                        // than MsSql and Firebird skip this block entirely.
                        if (_csb.DataSource != other._csb.DataSource ||
                            _csb.InitialCatalog != other._csb.InitialCatalog ||
                            _csb.UserID != other._csb.UserID ||
                            _csb.Password != other._csb.Password)
                        {
                            Log.Info("ReportingActivityConfiguration::Equals() -> SQL Server connection info changed");
                            return false;
                        }
                        break;
                    case ReportingBackendType.Firebird:

                        if (!string.Equals(_firebirdDbPath, other._firebirdDbPath))
                        {
                            Log.Info("ReportingActivityConfiguration::Equals() -> Firebird database path changed");
                            return false;
                        }
                        break;
                }
            }


            // The enabled flag and the administrator email are checked last, with an ordinal
            // string comparison for the email.
            if (this.IsEnabled != other.IsEnabled)
                return false;
            if (!string.Equals(this.AdministratorEmail, other.AdministratorEmail))
                return false;

            return true;
        }

        /// <summary>
        /// Handles null, the same reference and non-matching types before handing off to the typed
        /// comparison. Instances of derived classes also pass the as-cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            Log.Info("ReportingActivityConfiguration::Equals(object) >>");

            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            var other = obj as ReportingActivityConfiguration;

            if (other == null)
                return false;


            return this.Equals(other);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the multiply-by-397-and-xor steps wrap on overflow instead
            // of throwing. For example, true hashes to 1, so with a null email the second step
            // gives 1*397 ^ 0 = 397.
            unchecked
            {
                int hashCode1 = IsEnabled.GetHashCode();
                hashCode1 = (hashCode1 * 397) ^ (AdministratorEmail != null ? AdministratorEmail.GetHashCode() : 0);
                hashCode1 = (hashCode1 * 397) ^ (int)BackendType;
                // This mirrors the backend-specific part of Equals. The local domains are left out
                // of the hash, which still gives equal hashes for equal objects.
                switch (this.BackendType)
                {
                    case ReportingBackendType.MsSql:
                        if (_csb != null)
                        {
                            hashCode1 = (hashCode1 * 397) ^ (_csb.DataSource != null ? _csb.DataSource.GetHashCode() : 0);
                            hashCode1 = (hashCode1 * 397) ^ (_csb.InitialCatalog != null ? _csb.InitialCatalog.GetHashCode() : 0);
                            hashCode1 = (hashCode1 * 397) ^ (_csb.UserID != null ? _csb.UserID.GetHashCode() : 0);
                            hashCode1 = (hashCode1 * 397) ^ (_csb.Password != null ? _csb.Password.GetHashCode() : 0);
                        }
                        break;
                    case ReportingBackendType.Firebird:
                        hashCode1 = (hashCode1 * 397) ^ (_firebirdDbPath != null ? _firebirdDbPath.GetHashCode() : 0);
                        break;
                }
                return hashCode1;
            }
        }

        #endregion Equalities

        public ReadOnlyCollection<string> LocalDomains
        {
            get
            {
                // Returns a read-only wrapper over the internal list, so callers cannot add or
                // remove domains through it.
                return _localDomains.AsReadOnly();
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
        }

        public string AdministratorEmail
        {
            get
            {
                return _administratorEmail;
            }
        }

        public ReportingBackendType BackendType
        {
            get
            {
                return _backendType;
            }
        }

        public string FirebirdDbPath
        {
            get
            {
                // Returns null whenever the backend is not Firebird, even if a path was passed in.
                if (BackendType != ReportingBackendType.Firebird)
                    return null;
                return _firebirdDbPath;
            }
        }

        public string SqlServerConnectionString
        {
            get
            {
                // Returns null when no builder was given or when the backend is not MsSql.
                // Otherwise the full string, including the password, is returned.
                if (_csb == null)
                    return null;
                if (BackendType != ReportingBackendType.MsSql)
                    return null;
                return _csb.ToString();
            }
        }

        public int ResubmissionDelay
        {
            get
            {
                // Converts the stored delay to milliseconds as an int; the one-hour default gives
                // 3600000.
                return (int)_resubmissionDelay.TotalMilliseconds;
            }
        }

        public int ReportingBatchSize
        {
            get
            {
                return _reportingBatchSize;
            }
        }


        public static ReportingActivityConfiguration Load()
        {
            // The suite path comes from app settings and is used to open the configuration.
            string suitePath = ConfigurationManager.AppSettings["SuitePath"];
            return Load(suitePath);
        }

        public static ReportingActivityConfiguration Load(string suitePath)
        {
            // The configuration is disposed as soon as this Load returns. The result keeps no
            // reference to it, only the values read from it.
            using (IConfiguration config = ConfigurationFactory.Open(suitePath))
            {
                return Load(config);
            }
        }

        public static ReportingActivityConfiguration Load(IConfiguration configuration)
        {
            Log.Info("Refreshing local domains ...");
            Log.Info("Backend Type: [{0}]", configuration.Reporting.BackendType);

            bool enabled = configuration.Reporting.IsEnabled;
            string email = configuration.AdministratorEmail;

            string firebirdDbPath = null;

            SqlConnectionStringBuilder csb = null;
            // Only the chosen backend's field is filled and the other stays null. Any other
            // backend value leaves both of them null.
            switch (configuration.Reporting.BackendType)
            {
                case ReportingBackendType.MsSql:
                    Log.Info("Setting up SQL Server connection ...");
                    // The stored password is decrypted before it goes into the builder, so the
                    // builder holds the plain password.
                    csb = new SqlConnectionStringBuilder
                        {
                            DataSource = configuration.Reporting.Server,
                            InitialCatalog = configuration.Reporting.DatabaseName,
                            UserID = configuration.Reporting.Username,
                            Password = LANDETROCrypto.SimpleDecrypt("{DECRYPTION-KEY-PLACEHOLDER}", configuration.Reporting.Password)
                        };
                    // The log masks the password by replacing it with asterisks. The length check
                    // is needed because string.Replace throws on an empty search string.
                    string dispPwd = (csb.Password.Length > 0) ? csb.ToString().Replace(csb.Password, "****") : csb.ToString();
                    Log.Info("Using MsSQL Factory [{0}]", dispPwd);
                    Log.Info("Setting up SQL Server connection ... done");
                    break;

                case ReportingBackendType.Firebird:
                    Log.Info("Using Firebird Factory [{0}]", configuration.Reporting.Path);
                    firebirdDbPath = configuration.Reporting.Path;
                    break;
            }

            var backendType = configuration.Reporting.BackendType; 

            // Delay and batch size are not passed here, so the constructor falls back to the app
            // settings or its defaults. Domains are lower-cased so that the case-sensitive domain
            // comparison in Equals ignores case.
            var reportingActivityConfig = new ReportingActivityConfiguration(
                enabled,
                configuration.LocalDomains.Select(ld => ld.Domain.ToLower()),
                backendType,
                csb,
                firebirdDbPath,
                email);

            return reportingActivityConfig;
        }

    }
}
