/*
 * Reads public-folder training settings from an OLE DB configuration database into a
 * PFTSettingsBase, and adds entries to the antispam whitelist and blacklist tables. LoadSettings
 * reads the webdav_settings and pf_config rows over one connection, then calls LocalDomains, which
 * opens its own connection. AddWhitelist and AddBlacklist check for an existing entry through
 * CheckList before inserting through AddList. Both of those pass the table name through
 * IsValidTableName, because the name is formatted into the SQL text. LoadSettings reports database
 * and decryption failures through Error to the trace output instead of throwing them.
 */
using System.Data.OleDb;
namespace SelraNix.ML.AST.WdPFolders.Core
{
	using System;
	using System.Collections;
	using System.Diagnostics;
using FenvoDex;

	public class ConfigDBUtilities
	{
		public static void LoadSettings( PFTSettingsBase pftSettings, string connectionString )
		{
			if ( pftSettings == null )
				throw new ArgumentNullException( "pftSettings" );


			OleDbConnection dbConnection = new OleDbConnection( connectionString );
			try{

				using( OleDbCommand cmd = new OleDbCommand() )
				{
					cmd.CommandText = "SELECT * FROM webdav_settings;";
					cmd.Connection  = dbConnection;


					// The connection is opened once here and stays open for the pf_config command
					// below, which does not open it again.
					dbConnection.Open();


					using( OleDbDataReader dataReader = cmd.ExecuteReader() )
					{
						// Only the first row is used; if the table has no rows, the fields of
						// pftSettings keep their previous values.
						if( dataReader.Read() )
						{

						string host				=	dataReader.GetString( dataReader.GetOrdinal( "url" ) );
						string username			=	dataReader.GetString( dataReader.GetOrdinal( "username" ) );
						string password			=	dataReader.GetString( dataReader.GetOrdinal( "password" ) );
						string domain			=	dataReader.GetString( dataReader.GetOrdinal( "domain" ) );

						try{
							String sKey = "YOUR-PASSWORD-KEY";
							// If decryption throws, the assignment never happens, so the password
							// stored in the database is used unchanged.
							password = LANDETROCrypto.SimpleDecrypt( sKey, password );
						}
						catch( Exception ex )
						{
							Error( "Failed to Decrypt Password " + ex.Message );
						}

						pftSettings.host		=	host;
						pftSettings.username	=	username;
						pftSettings.password	=	password;
						pftSettings.domain		=	domain;
						}
					}
				}



				using( OleDbCommand cmd = new OleDbCommand() )
				{
					cmd.CommandText = "SELECT * FROM pf_config";
					cmd.Connection = dbConnection;


					using( OleDbDataReader dataReader = cmd.ExecuteReader() )
					{
						if( dataReader.Read() )
						{

						// Any nonzero value counts as enabled; for example, both 1 and -1 give
						// true.
						pftSettings.enabled		=	( dataReader.GetInt32( dataReader.GetOrdinal( "enabled" ) ) != 0 );
						pftSettings.timeout		=	dataReader.GetInt32( dataReader.GetOrdinal( "timeout" ) );
						pftSettings.select_pf	=	dataReader.GetInt32( dataReader.GetOrdinal( "select_pf" ) );
						}
					}
				}
			}
			catch( OleDbException oleDbException )
			{
				// An OleDbException in either query skips the rest of the block; fields already
				// assigned stay set.
				Error( "Failed to Read Configuration " + oleDbException.Message );
			}
			finally{
				// Disposing here closes the connection on both the success and the failure path.
				dbConnection.Dispose();
			}

			try{
				// On an OleDb failure this falls back to an empty list, so later code can read
				// localdomains without a null check.
				pftSettings.localdomains = LocalDomains( connectionString );
			}
			catch( OleDbException oleDbException )
			{
				Error( "Failed to Load Local Domains " + oleDbException.Message );
				pftSettings.localdomains = new ArrayList();
			}
		}


		public static bool AddWhitelist( String url, int type, string connectionString )
		{
			// Wildcard entries are refused, and an entry already present returns false, so no
			// duplicate row is inserted.
			if( url.IndexOf( '*' ) >= 0 || CheckList( "antispam2_whitelist", url, connectionString ) == true )
				return false;
			return AddList( "antispam2_whitelist", url, type, connectionString );
		}

		public static bool AddBlacklist( String url, int type, string connectionString )
		{
			if( url.IndexOf( '*' ) >= 0 || CheckList( "antispam2_blacklist", url, connectionString ) == true )
				return false;
			return AddList( "antispam2_blacklist", url, type, connectionString );
		}

		public static ArrayList LocalDomains( string connectionString )
		{
			ArrayList result = new ArrayList();

			using( OleDbConnection dbConnection = new OleDbConnection( connectionString ) ) {
				using( OleDbCommand cmd = new OleDbCommand() ) {
					cmd.CommandText = "SELECT * FROM domain_list";
					cmd.Connection  = dbConnection;

					dbConnection.Open();
					using( OleDbDataReader dataReader = cmd.ExecuteReader() ) {

						while( dataReader.Read() == true ) {
							string entry = dataReader.GetString( dataReader.GetOrdinal( "entry" ) );
							// Entries are lowercased before the duplicate check, so "Example.COM"
							// and "example.com" yield one entry.
							entry = entry.ToLower();
							
							if( !result.Contains( entry ) )
								result.Add( entry );
						}
					}
				}
			}

			return result;
		}

		public static bool AddList( string tablename, String url, int type, string connectionString )
		{
			int result = 0;

			if( !IsValidTableName( tablename ) )
				return false;

			using( OleDbConnection dbConnection = new OleDbConnection( connectionString ) )
			{
				using( OleDbCommand cmd = new OleDbCommand() )
				{
					// The values use positional ? parameters, so the three Add calls must stay in
					// the same order as the column list.
					cmd.CommandText = string.Format( "INSERT INTO {0} (entry, type, description) VALUES (?, ?, ?);", tablename );
					cmd.Connection  = dbConnection;
					OleDbParameter p1 = new OleDbParameter( "entry", url );
					OleDbParameter p2 = new OleDbParameter( "type", type );
					OleDbParameter p3 = new OleDbParameter( "description", string.Empty );

					cmd.Parameters.Add( p1 );
					cmd.Parameters.Add( p2 );
					cmd.Parameters.Add( p3 );

					dbConnection.Open();
					result = cmd.ExecuteNonQuery();
				}
			}

			// Returns true when at least one row was inserted.
			return result > 0;
		}

		public static bool CheckList( string tablename, String url, string connectionString )
		{
			object result = null;

			if( !IsValidTableName( tablename ) )
				return false;

			using( OleDbConnection dbConnection = new OleDbConnection( connectionString ) )
			{
				using( OleDbCommand cmd = new OleDbCommand() )
				{
					cmd.CommandText = string.Format( "SELECT entry FROM {0} WHERE entry=?;", tablename );
					cmd.Connection  = dbConnection;

					OleDbParameter p1 = new OleDbParameter( "entry", url );
					cmd.Parameters.Add( p1 );

					dbConnection.Open();
					result = cmd.ExecuteScalar();
				}
			}

			if( result == null || result == DBNull.Value )
				return false;

			// The comparison is ordinal and case-sensitive, so a returned entry that differs from
			// url only in case gives false.
			return result.ToString() == url ;
		}

		static bool IsValidTableName( string tablename )
		{
			if( string.IsNullOrEmpty( tablename ) )
				return false;

			foreach( char ch in tablename )
			{
				// Only letters, digits and underscores are allowed; "antispam2_whitelist" passes,
				// but "a;b" fails.
				if( !char.IsLetterOrDigit( ch ) && ch != '_' )
					return false;
			}

			return true;
		}

		static void Error( string msg )
		{
			// Messages are written under the trace category "PFTrainBase".
			Trace.WriteLine( "error:" + msg, "PFTrainBase" );
		}
	}
}
