/*
 * Builds a database connection for the reporting database from the shared reporting configuration,
 * choosing a SQL Server or a Firebird provider. The constructor runs SetUpConnection eagerly, and
 * the Connection and ConnectionFactory getters rerun it whenever their field is still null. Any
 * failure during setup is logged and swallowed, so callers must be ready for a null connection.
 * CleanUp closes and disposes the connection. The class derives from MarshalByRefObject so it can
 * be used across remoting boundaries.
 */
using System;
using System.Data.Common;
using MEC.Configuration;
using MEC.Configuration.Base;
using MEC.Reporting.Base;

namespace MEC.Reporting.ReportHelper
{
    public class ConnectionManager: MarshalByRefObject
    {
        #region Private Data Members

        private string providerName = string.Empty;

        private string connectionString = string.Empty;

        private DbConnection connection;

        private DbProviderFactory provider;

        private REPORTDB reportDB;
        #endregion
    
        #region Constructor(s)

        /// <summary>
        /// Returning null gives this remoted object an infinite lease, so remoting never collects
        /// it while the host runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public ConnectionManager()
        {
            // If setup fails here, the exception is only logged; the getters below retry setup
            // lazily on first access.
            this.SetUpConnection();
        }
        #endregion

        #region Public properties
        public DbConnection Connection
        {
            get
            {
                // A failed earlier setup leaves the field null, so each access retries until
                // configuration succeeds.
                if (connection == null)
                {
                    SetUpConnection();
                }

                return connection;
            }
            set
            {
                connection = value;
            }
        }

        public DbProviderFactory ConnectionFactory
        {
            get
            {
                // SetUpConnection assigns provider before it creates the connection, so a failure
                // during connection creation still leaves a usable factory.
                if (provider == null)
                {
                    SetUpConnection();
                }

                return provider;
            }
        }
        #endregion

        #region Private methods

        private void SetUpConnection()
        {
            Log.SaveToLog(">> SetUpConnection()");

            try
            {
                Log.SaveToLog("Getting Reporting Database configuration...");

                ReportingConfigurationObj cfgDb = Utilities.SharedProcess.GetDbSettings();

                if (cfgDb == null)
                {
                    Log.SaveToLog("WARNING: Reporting Database configuration is NULL");
                    throw new InvalidOperationException("Reporting Database configuration is NULL");
                }

                // Any configured type other than SQLSERVER falls through to the Firebird branch.
                if (cfgDb.ReportingDatabaseType == ReportingDatabaseType.SQLSERVER)
                {

                    providerName = "System.Data.SqlClient";
                    reportDB = REPORTDB.MSSQL;
                    // The stored password is passed through SimpleDecrypt before it is placed in
                    // the connection string.
                    connectionString =
                        string.Format(
                            "Data Source={0};Initial Catalog={1};User Id={2};Password={3};",
                            cfgDb.SQLServer,
                            cfgDb.Database,
                            cfgDb.SQLUser,
                            SimpleEncryption.SimpleDecrypt(cfgDb.SQLPassword));

                    // The logged form repeats the connection string with the password masked.
                    Log.SaveToLog(string.Format("Connected using: Data Source={0};Initial Catalog={1};User Id={2};Password=****;", cfgDb.SQLServer, cfgDb.Database, cfgDb.SQLUser));
                }
                else
                {
                    providerName = "FirebirdSql.Data.FirebirdClient";
                    reportDB = REPORTDB.FIREBIRD;
                    connectionString = string.Format("User=SYSDBA;Password=masterkey;Database={0};DataSource=127.0.0.1;Port=3050;Dialect=3;Charset=NONE;Connection lifetime=15;Pooling=true;MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=1;Application Name=Reporting", cfgDb.FirebirdPath);
                    Log.SaveToLog("User=SYSDBA;Password=****;Database={0};DataSource=127.0.0.1;Port=3050;Dialect=3;Charset=NONE;Connection lifetime=15;Pooling=true;MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=1");
                }
               
                // If GetFactory throws, for example because the provider is not registered, the
                // catch below logs it and connection stays null.
                provider = DbProviderFactories.GetFactory(providerName);

                // This getter returns provider straight away because it was assigned on the line
                // above, so there is no recursion back into setup.
                connection = ConnectionFactory.CreateConnection();
                connection.ConnectionString = connectionString;
            }
            catch(Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Getting Connection Message: {0}", ex));
            }

            Log.SaveToLog("<< SetUpConnection()");
        }
        #endregion

        #region Public methods
        public bool CleanUp()
        {
            try
            {
                // The field is left assigned after disposal; false is returned only when Close or
                // Dispose throws.
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: ConnectionManager dispose failed: {0}", ex.Message));
                return false;
            }
        }
        #endregion

        #region Getters

        /// <summary>
        /// reportDB is set only when setup reaches a branch; if configuration fails it keeps the
        /// enum's default value.
        /// </summary>
        public REPORTDB ReportDB
        {
            get { return reportDB; }
        }
        #endregion
    }
}
