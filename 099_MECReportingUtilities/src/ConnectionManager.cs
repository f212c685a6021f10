/*
 * Builds an ADO.NET connection for the reporting database from settings fetched through
 * DBSettings, choosing the SQL Server client or the Firebird client by the configured database
 * type. The constructor runs SetUpConnection once. The Connection and ConnectionFactory getters
 * run it again whenever their field is still null, so a failed or empty setup is retried on the
 * next access. The connection gets its connection string but is not opened here; callers open it
 * and call CleanUp to close and dispose it.
 */
using System;
using System.Data.Common;

using MEC.Configuration;
using MEC.Reporting.Utilities;
using MEC.Reporting.Base;

namespace MEC.Reporting.Utilities
{
    public class ConnectionManager
    {
        /// <summary>
        /// Invariant provider name passed to DbProviderFactories; set by SetUpConnection to the SQL
        /// Server or Firebird client name.
        /// </summary>
        private string providerName = string.Empty;
		private string connectionString = string.Empty;
        private DbConnection connection = null;
        private DbProviderFactory provider = null;
        /// <summary>
        /// Stays NONE until a setup finds settings, then becomes MSSQL or Firebird to match
        /// providerName.
        /// </summary>
        private REPORTDB reportDB = REPORTDB.NONE;
        
        public ConnectionManager()
		{
			SetUpConnection();
		}
        
		/// <summary>
		/// The setter replaces the connection without updating provider or reportDB.
		/// </summary>
		public DbConnection Connection
		{
			get 
			{
				// A null field means setup has not succeeded yet; each access retries it, which
				// fetches settings again, and still returns null if that fails.
				if ( connection == null )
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
				if ( provider == null )
				{
					SetUpConnection();
				}
				return provider;	
			}
		}
        
		/// <summary>
		/// Reads settings, picks the provider and connection string, then creates the DbConnection;
		/// every failure is logged and swallowed, leaving the fields as they were or only partly
		/// set.
		/// </summary>
		private void SetUpConnection()
		{
			MEC.Reporting.Utilities.Log.SaveToLog(">> SetUpConnection()");
			
			try
			{                  
                //Retrieve DB values
                Log.SaveToLog("Getting Reporting Database configuration >>>");
                MEC.Configuration.Base.ReportingConfigurationObj settings = new DBSettings().GetDbSettings;
                Log.SaveToLog("Returning Reporting Database configuration <<<");

                // DBSettings returns null on any error, so this ends setup early with connection
                // and provider still null.
                if (settings == null)
                {
                    Log.SaveToLog("WARNING: Reporting Database configuration is NULL");
                    Log.SaveToLog("<< SetUpConnection()");
                    return;
                }


                //Both SQL types must have support for, Data Source, Initial Catalog, User Id and Password; do not change the order their
                //values are placed in the connectionString.
                // Source:		http://msdn.microsoft.com/en-us/library/aa937723(v=VS.80).aspx
                //				http://connectionstrings.com/sql-server-2008
                if (settings.ReportingDatabaseType == MEC.Configuration.Base.ReportingDatabaseType.SQL)
                {
                    providerName = "System.Data.SqlClient";

                    //assign the selected DB type
                    reportDB = REPORTDB.MSSQL;

                    // Only the live string carries the decrypted password; the log line below
                    // masks it.
                    connectionString = string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3};",
                        settings.SQLServer,
                        settings.Database,
                        settings.SQLUser,
                        MEC.Configuration.SimpleEncryption.SimpleDecrypt(settings.SQLPassword)
                        );

                    Log.SaveToLog(string.Format("Connected using: Data Source={0};Initial Catalog={1};User Id={2};Password=****;",
                        settings.SQLServer, 
                        settings.Database, 
                        settings.SQLUser));

                }
                else
                {
                    // Reached for every configured type other than SQL, not only a Firebird one.
                    providerName = "FirebirdSql.Data.FirebirdClient";

                    //assign the selected DB type
                    reportDB = REPORTDB.Firebird;

                    // not pooled, as the other embedded Firebird connections: a pooled one is detached later on the pool's timer
                    // thread or at exit, where the Firebird 3.0 engine can spin for good (README)
                    connectionString = string.Format("User=SYSDBA;Password=masterkey;Database={0};DataSource=127.0.0.1;Port=3050;Dialect=3;"
                        + "Charset=NONE;Connection lifetime=15;Pooling=false;MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=1;Application Name=Reporting",
                        settings.FirebirdPath);

                    Log.SaveToLog("User=SYSDBA;Password=****;Database={0};DataSource=127.0.0.1;Port=3050;Dialect=3;Charset=NONE;Connection lifetime=15;Pooling=false;MinPoolSize=0;MaxPoolSize=50;Packet Size=8192;ServerType=1");
                }

				// Throws if the invariant name is not registered on the machine; the catch below
				// then leaves connection unset.
				provider = DbProviderFactories.GetFactory( providerName );
				
				// Goes through the ConnectionFactory getter, which now finds provider set and so
				// does not re-enter setup.
				connection = ConnectionFactory.CreateConnection();
				connection.ConnectionString =  connectionString;
			}
			catch(Exception ex)
			{
				Log.SaveToLog(string.Format("Error: Getting Connection Message: {0}", ex));
			}

			Log.SaveToLog("<< SetUpConnection()");
			
		}
        
        /// <summary>
        /// Returns false instead of throwing when Close or Dispose fails; a null connection counts
        /// as success.
        /// </summary>
        public Boolean CleanUp()
		{
			try
			{
				if ( connection != null )
				{
					connection.Close();
					connection.Dispose();
				}
				return true;
			}
			catch ( Exception exp )
			{
                Log.SaveToLog(string.Format("Error: ConnectionManager dispose failed: {0}", exp.Message));
				return false;
			}			
		}

        /// <summary>
        /// Set only by SetUpConnection; NONE means no settings were found yet.
        /// </summary>
        public REPORTDB ReportDB
        {
            get { return reportDB; }
        }

	}
}
