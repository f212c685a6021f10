/*
 * Holds one process-wide ReportWriter and points it at the reporting database backend chosen in
 * the suite configuration. ReportingService calls LoadConfiguration before each write. It rereads
 * the configuration at most once every ten minutes and compares it with the values cached in
 * static fields. On the first load, or on any difference, it builds a Firebird or SQL Server
 * data-access factory and passes it to SetupReportWriter, which reconfigures the shared writer
 * under its own lock. Instance returns the writer created once in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

using MEC.Configuration;
using MailEssentials.Configuration;
using MailEssentials.Reporting;
using MailEssentials.Configuration.Model;
using MEC.Configuration.Base;
using FenvoDex;
using MailEssentials.Logger;
using System.Configuration;


namespace MailEssentials.CentralizedReporting
{
    public static class ReportWriterSingleton
    {
        #region Fileds
        /// <summary>
        /// The backend type, enabled flag, Firebird path, SQL settings and domains below are cached
        /// from the last full load so that each refresh can detect changes.
        /// </summary>
        static ReportingBackendType _currentBackendType;
        static IReportingDataAccessLayerFactory _currentFactory;
        static string _firebirdDbPath;

        // Datetime the config was last loaded, singlton should be refreshed from config every 10 minutes or so
        static DateTime dtLastRefresh = new DateTime(2000, 1, 1);
        
        /// <summary>
        /// Lowercased local domain names from the last full load. The field is null until then, so
        /// the comparison branch depends on a first full load having completed.
        /// </summary>
        static List<string> _localDomains = null;
        /// <summary>
        /// Starts empty and, after a full SQL Server load, holds the settings that were used. Its
        /// DataSource, InitialCatalog, UserID and Password are compared one by one with the
        /// configuration.
        /// </summary>
        static SqlConnectionStringBuilder _sqlStrBuilder;

        /// <summary>
        /// True until LoadConfiguration completes once. While it is true, the change checks are
        /// skipped and a full load is forced.
        /// </summary>
        static bool _firstTimeLoad = true;

        static readonly ReportWriter _reportWriter;
        static bool _reportingEnabled;
        static readonly ILoggerEx Log = LogManager.GetLogger("ReportingService");

        /// <summary>
        /// Serializes calls to ReportWriter.Setup in SetupReportWriter. It is a separate lock from
        /// _LoadConfigurationLock.
        /// </summary>
        static readonly object _reportWriterSingletonLock = new Object();
        static readonly object _classLock;
        static object _LoadConfigurationLock;
        #endregion

        #region Static Initializer
        static ReportWriterSingleton()
        {
            // The lock object is the ReportingService type object, the same object
            // ReportingService's static constructor locks on.
            _classLock = typeof(ReportingService);
            _LoadConfigurationLock = new object();

            try
            {
                lock(_classLock)
                {
                    // _reportWriter is readonly and assigned only here. If creating the writer
                    // throws, the exception is swallowed and Instance returns null.
                    if (_reportWriter == null)
                    {
                        _reportWriter = new ReportWriter();
                        _firebirdDbPath = string.Empty;
                        _sqlStrBuilder = new SqlConnectionStringBuilder();
                    }
                }
            }
            catch (Exception)
            { }

        }
        #endregion

        #region Properties
        /// <summary>
        /// The current report writer instance
        /// </summary>
        public static ReportWriter Instance
        {
            get
            {
                return _reportWriter;
            }
        }

        #endregion

        #region private members
        /// <summary>
        /// Returns at once if the last refresh was less than ten minutes ago. dtLastRefresh starts
        /// in the year 2000, so the first call always proceeds.
        /// </summary>
        public static void LoadConfiguration()
        {
            if ((DateTime.Now - dtLastRefresh).TotalMinutes < 10) return;

            lock (_LoadConfigurationLock)
            {
                // The check is repeated inside the lock, so threads that waited while another
                // thread refreshed return without repeating the work.
                if ((DateTime.Now - dtLastRefresh).TotalMinutes < 10) return;

                Log.Info("ReportingService::LoadConfiguration >>");
                
                if (_firstTimeLoad) Log.Info("First time load ...");

                string suitePath = ConfigurationManager.AppSettings["SuitePath"];

                string productPath = System.Configuration.ConfigurationManager.AppSettings["ProductPath"];

                var reload = false;

                // After the first load, a probe copy of the configuration is opened and compared
                // with the cached values. Each later check runs only while no reload has been
                // decided.
                if (!_firstTimeLoad)
                {
                    using (var testConf = ConfigurationFactory.Open(suitePath))
                    {
                        if (_reportingEnabled != testConf.Reporting.IsEnabled || _currentBackendType != testConf.Reporting.BackendType)
                        {
                            Log.Info("Reporting settings changed, RELOAD CONFIG!!");
                            reload = true;
                        }

                        if (!reload)
                            switch (testConf.Reporting.BackendType)
                            {
                                case ReportingBackendType.Firebird:
                                    // The comparison is ordinal and case-sensitive, so a change of
                                    // letter case alone triggers a reload.
                                    if (!_firebirdDbPath.Equals(testConf.Reporting.Path))
                                    {
                                        Log.Info("Firebird DB path changed, RELOAD CONFIG!!");
                                        reload = true;
                                    }
                                    break;

                                case ReportingBackendType.MsSQL:
                                    {
                                        // The configured password is decrypted with the same call
                                        // used when the connection is built, so decrypted text is
                                        // compared with decrypted text.
                                        if (!_sqlStrBuilder.DataSource.Equals(testConf.Reporting.Server)
                                            || !_sqlStrBuilder.InitialCatalog.Equals(testConf.Reporting.DatabaseName)
                                            || !_sqlStrBuilder.UserID.Equals(testConf.Reporting.Username)
                                            || !_sqlStrBuilder.Password.Equals(LANDETROCrypto.SimpleDecrypt("{CRYPTO-KEY-PLACEHOLDER}", testConf.Reporting.Password)))
                                        {
                                            Log.Info("SQL Server DB settings changed, RELOAD CONFIG!!");
                                            reload = true;
                                        }
                                    }
                                    break;
                            }

                        if (!reload)
                        {
                            var domains = (from Id in testConf.LocalDomains
                                           select Id.Domain.ToLower()).ToList();

                            // Domains match only when the counts are equal and every configured
                            // name is already cached. For example, cached [a.com, b.com] against
                            // configured [a.com, c.com] has equal counts but c.com is missing, so
                            // a reload is set. Both sides are lowercased, so a change of case
                            // alone does not reload.
                            if (_localDomains.Count == domains.Count)
                            {
                                foreach (string id in domains)
                                    if (!_localDomains.Contains(id))
                                    {
                                        Log.Info("Local domain modified, RELOAD CONFIG!!");
                                        reload = true;
                                    }
                            }
                            else
                            {
                                Log.Info("Local domains count changed, RELOAD CONFIG!!");
                                reload = true;
                            }
                        }
                    }
                }

                // A full load reopens the configuration and rebuilds the factory for the
                // configured backend. A backend type other than Firebird or MsSQL keeps the
                // previous factory, but the new type is still recorded and SetupReportWriter is
                // still called.
                if (reload || _firstTimeLoad)
                {
                    using (var conf = ConfigurationFactory.Open(suitePath))
                    {
                        Log.Info("Backend Type: [{0}]", conf.Reporting.BackendType);

                        // Cached so the next refresh can notice a change of the enabled flag.
                        _reportingEnabled = conf.Reporting.IsEnabled;
                        switch (conf.Reporting.BackendType)
                        {
                            case ReportingBackendType.Firebird:
                                {
                                    Log.Info("Using Firebird Factory [{0}]", conf.Reporting.Path);

                                    _firebirdDbPath = conf.Reporting.Path;
                                    _currentFactory = ReportingDataAccessLayerFactory.UsingFirebird(_firebirdDbPath);
                                }
                                break;
                            case ReportingBackendType.MsSQL:
                                {
                                    string connectionString;

                                    Log.Info("Setting up SQL Server connection ...");

                                    SqlConnectionStringBuilder sqlStrBuilder = new SqlConnectionStringBuilder();

                                    sqlStrBuilder.DataSource = conf.Reporting.Server;
                                    sqlStrBuilder.InitialCatalog = conf.Reporting.DatabaseName;
                                    sqlStrBuilder.UserID = conf.Reporting.Username;
                                    sqlStrBuilder.Password = LANDETROCrypto.SimpleDecrypt("{CRYPTO-KEY-PLACEHOLDER}", conf.Reporting.Password);

                                    if (sqlStrBuilder.Password.Length != 0)
                                    {
                                        // The decrypted password is replaced with **** only in the
                                        // logged copy of the connection string. The factory
                                        // receives the unmasked string.
                                        connectionString = sqlStrBuilder.ToString().Replace(sqlStrBuilder.Password, "****");
                                    }
                                    else
                                    {
                                        connectionString = sqlStrBuilder.ToString();
                                    }

                                    Log.Info("Using MsSQL Factory [{0}]", connectionString);

                                    _currentFactory = ReportingDataAccessLayerFactory.UsingMsSql(sqlStrBuilder.ToString());
                                    // The builder is kept so the next refresh can compare its
                                    // fields.
                                    _sqlStrBuilder = sqlStrBuilder;

                                    Log.Info("Setting up SQL Server connection ... done");
                                }
                                break;
                        }

                        // Configure the default report writer singleton
                        _currentBackendType = conf.Reporting.BackendType;

                        Log.Info("Setting up report writer ...");
                        // If SetupReportWriter throws, the exception leaves LoadConfiguration
                        // before _firstTimeLoad and dtLastRefresh are updated, so the next call
                        // tries the full load again.
                        SetupReportWriter(_currentFactory);

                        _localDomains = (from Id in conf.LocalDomains
                                         select Id.Domain.ToLower()).ToList();
                    }
                }
                else
                {
                    Log.Info("Reporting Configuration did not change...");
                }
                
                // These are set only after a pass that did not throw, and the ten-minute window
                // starts from this moment.
                _firstTimeLoad = false;
                dtLastRefresh = DateTime.Now;

                Log.Info("ReportingService::LoadConfiguration <<");
            }
        }

        /// <summary>
        /// Reconfigures the shared writer with a new backend factory while holding
        /// _reportWriterSingletonLock. A schema mismatch is logged and rethrown to the caller,
        /// other exceptions propagate as well, and the finally block releases the lock only if it
        /// was taken.
        /// </summary>
        public static void SetupReportWriter(IReportingDataAccessLayerFactory _dalFactory)
        {
            Log.Info(">> ReportingService::SetupReportWriter >>");

            bool locked = false;
            try
            {
                // The ref overload sets locked only once the lock is actually held, so the finally
                // block exits only a lock this thread owns.
                Monitor.Enter(_reportWriterSingletonLock, ref locked);
                try 
	            {
                    _reportWriter.Setup(c => c.UseBackendFactory(_dalFactory));
                }
                catch (ReportingSchemaDoesNotMatchException)
                {
                    Log.Info("SetupReportWriter() - throwing error");
                    throw;
                }
            }
            finally
            {
                if(locked)
                {
                    Monitor.Exit(_reportWriterSingletonLock);    
                }
            }
            
            Log.Info ("<< ReportingService::SetupReportWriter <<");
        }
        #endregion
    }
}
