/*
 * A read-only configuration over two legacy Jet databases, used during product migration. The
 * administrator email is derived from both databases; other members return fixed values or expose
 * the raw connections. Either connection may be null. The constructor opens any connection that is
 * not yet open, and Dispose closes and disposes both, so this object owns them.
 */
using System;
using System.Data.OleDb;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;

namespace LANDETRO.Installer.Actions.Core
{
	public class ProductMigrationConfiguration : ConfigurationBase
	{
		private readonly OleDbConnection _antispamCfgDb;
		private readonly OleDbConnection _emailsecCfgDb;
		private readonly SetupLogger _log;

		public ProductMigrationConfiguration(Microsoft.Deployment.WindowsInstaller.Session session, OleDbConnection antispamCfgDb, OleDbConnection emailsecCfgDb)
		{
			_log = SetupLogger.CreateForSession(session, "ProductMigrationConf");

			_antispamCfgDb = antispamCfgDb;
			_emailsecCfgDb = emailsecCfgDb;

			if (_antispamCfgDb != null && (_antispamCfgDb.State != System.Data.ConnectionState.Open))
			{
				//Assure dbs are open
				_antispamCfgDb.Open();
			}

			if (_emailsecCfgDb != null && (_emailsecCfgDb.State != System.Data.ConnectionState.Open))
			{
				//Assure dbs are open
				_emailsecCfgDb.Open();
			}
		}

		public override void Dispose()
		{
			if (_antispamCfgDb != null)
			{
				if (_antispamCfgDb.State == System.Data.ConnectionState.Open)
				{
					_antispamCfgDb.Close();
				}

				_antispamCfgDb.Dispose();
			}

			if (_emailsecCfgDb != null)
			{
				if (_emailsecCfgDb.State == System.Data.ConnectionState.Open)
				{
					_emailsecCfgDb.Close();
				}

				_emailsecCfgDb.Dispose();
			}
		}

		public override string AdministratorEmail
		{
			get
			{
				string emailSecEmail = string.Empty;
				string antispamEmail = string.Empty;

				if (_emailsecCfgDb != null)
				{
					using (OleDbCommand cmd = _emailsecCfgDb.CreateCommand())
					{
						cmd.CommandText = "SELECT [manageremail] FROM [tb_general] WHERE [id]='<General>'";
						using (var reader = cmd.ExecuteReader())
						{
							if (reader != null && reader.Read())
							{
								emailSecEmail = (string)reader["manageremail"];
								_log.Info("Loaded EmailSec administrator email ({0})", emailSecEmail);
							}
						}
					}
				}

				if (_antispamCfgDb != null)
				{
					using (OleDbCommand cmd = _antispamCfgDb.CreateCommand())
					{
						cmd.CommandText = "SELECT [object_id] FROM [administrator]";
						using (var reader = cmd.ExecuteReader())
						{
							if (reader != null && reader.Read())
							{
								antispamEmail = (string)reader["object_id"];
								_log.Info("Loaded Antispam administrator email ({0})", antispamEmail);
							}
						}
					}
				}

				if (string.IsNullOrEmpty(emailSecEmail) && string.IsNullOrEmpty(antispamEmail))
				{
					//No previous admin email, leave as is
					_log.Info("No admin email loaded, leave as is ...");
					return string.Empty;
				}

				if (antispamEmail.Equals(emailSecEmail, StringComparison.OrdinalIgnoreCase))
				{
					_log.Info("Admin email address equal to both products");
					return antispamEmail;
				}

				if (string.IsNullOrEmpty(antispamEmail))
				{
					_log.Info("Returning email security admin address");
					return emailSecEmail;
				}

				//Should never happen, we're only dealing with non-edge installations...
				_log.Info("Returning antispam admin address");
				return antispamEmail;
			}
			set
			{
				//ignore setting the value
			}
		}	

		public override string SerialKey
		{
			get
			{
				// Not supported
				return string.Empty;
			}
			set
			{
				//ignore setting the value
			}
		}

		/// <summary>
		/// A new info object over this configuration is built on every get.
		/// </summary>
		public override ExchangeEnvironmentInfo ExchangeEnvironment
		{
			get { return new ExchangeEnvironmentInfo(this); }
		}	

		public override LocalDomainsBase LocalDomains
		{
			get
			{
				return new LocalDomainsSettings(this);
			}
		}

		/// <summary>
		/// Returns the owned connection itself, possibly null. Callers must not dispose it, since
		/// Dispose here already does.
		/// </summary>
		public override OleDbConnection GetMalwareConfDb()
		{
			return _emailsecCfgDb;
		}

		public override OleDbConnection GetAntispamConfDb()
		{
			return _antispamCfgDb;
		}

		public override ILogger GetLogger()
		{
			return _log;
		}
	
		/// <summary>
		/// Migration has no proxy settings to offer, so callers must not ask for them.
		/// </summary>
		public override ProxySettingsBase GetMalwareProxySettings()
		{
			 throw new NotSupportedException();
		}
	}
}
