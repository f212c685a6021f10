/*
 * Finds the product's Jet configuration database, opens one OLE DB connection to it, and hands out
 * commands bound to that connection. LoadFrom must run before CreateCommand. Calling it again
 * closes the previous connection first, and Dispose closes whatever is open.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using mesadmin.Properties;
using Microsoft.Win32;

namespace mesadmin.Helpers
{
	public class ConfigurationDatabase : IDisposable
	{
		OleDbConnection _con = null;

		public ConfigurationDatabase()
		{

		}

		public void LoadFrom()
		{
			LoadFrom(null);
		}

		public void LoadFrom(string path )
		{
			OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
			builder.Provider = "Microsoft.Jet.OLEDB.4.0";

			// A relative path is resolved against the application base folder, so cfg\x.mdb
			// becomes <base>\cfg\x.mdb.
			if (!string.IsNullOrEmpty(path) && !Path.IsPathRooted(path))
			{
				string currentDir = AppDomain.CurrentDomain.BaseDirectory;

				path = Path.Combine(currentDir, path);
			}

			// there was no config path specified, try to determine it from the registry
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Trace.TraceInformation("Db Path not specified, loading from registry [{0}]", Settings.Default.RegistryPath);


				// Reads the value named Path under the key from settings; a missing key or value
				// yields null and this step is skipped. Otherwise the database file name,
				// config.mdb by default, is appended to that folder.
				string regPath = (string)Registry.GetValue(Settings.Default.RegistryPath, "Path", null);

				if (regPath != null)
				{
					path = Path.Combine(regPath, Settings.Default.DefaultConfigDb);
				}

			}

			// The last fallback is config.mdb in the application base folder; File.Exists is false
			// for a null path, so no earlier step needs to have set one.
			if( !File.Exists(path) )
			{
				// Use default config path
				
				// default to default configuration database
				string rootPath = AppDomain.CurrentDomain.BaseDirectory;

				path = Path.Combine(rootPath, Settings.Default.DefaultConfigDb);
			}

			if( !File.Exists(path) )
			{
				throw new Exception("Could not find configuration database");
			}


			builder.DataSource = path;

			if (_con != null && _con.State != System.Data.ConnectionState.Closed)
			{
				_con.Close();
				_con.Dispose();
				
			}

			Trace.TraceInformation("Connection String: {0}", builder.ToString());

			_con = new OleDbConnection(builder.ToString());
			_con.Open();

			
		}



		public OleDbParameter AddParameterTo(OleDbCommand cmd, string name, OleDbType type)
		{
			// OLE DB parameters match ? placeholders by position, not by name, so calls must
			// follow placeholder order; the caller still sets Value on the returned parameter.
			OleDbParameter parameter = cmd.CreateParameter();

			cmd.Parameters.Add(parameter);
			parameter.ParameterName = name;				
			parameter.OleDbType = type;

			return parameter;
		}




		public OleDbCommand CreateCommand(string commandText)
		{
			// Returns null rather than throwing when LoadFrom has not opened a connection, so
			// callers must check the result.
			if (_con == null)
			{
				return null;
			}

			if (_con.State == System.Data.ConnectionState.Closed)
			{
				return null;
			}

			OleDbCommand cmd = _con.CreateCommand();
			cmd.CommandText = commandText;

			return cmd;
		}

		public void Dispose()
		{
			if (_con == null)
			{
				return;
			}

			if (_con.State == System.Data.ConnectionState.Closed)
			{
				return;
			}

			_con.Close();
			_con.Dispose();
		}
	}
}
