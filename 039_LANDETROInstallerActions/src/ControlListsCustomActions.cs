/*
 * Windows Installer custom actions that prepare the anti-spam control-list storage. One action
 * creates the control-list database. Two seed the global whitelist and blacklist from text files
 * embedded in this assembly. One copies whitelist, blacklist and autowhitelist rows out of older
 * Jet databases. The seeding and migration actions take their inputs from CustomActionData and
 * register a LogManager factory first, so loggers requested by the control-list library write to
 * the installer log. Rows go through ControlListHelper into handlers from CDBFactory, and each
 * handler is first pointed at the Antispam\Data folder under the install path.
 */
using System;
using System.IO;
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

using LANDETRO.Installer.Actions.Core;
using MailEssentials.ControlLists;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MEC.Configuration.Base.ControlLists;

namespace LANDETRO.Installer.Actions
{
	public class ControlListsCustomActions
	{

		/// <summary>
		/// Runs twice. The immediate pass reads the data folder and schedules this same action as
		/// deferred. The scheduled pass reads that folder back from CustomActionData, because
		/// deferred actions cannot read ordinary session properties. Both passes return Success;
		/// the result of creating the database is only logged.
		/// </summary>
		[CustomAction("CreateUpgradeControlListDb")]
		public static ActionResult CreateUpgradeControlListDb(Session s)
		{
			SetupLogger log = SetupLogger.CreateForSession(s, "CreateUpgradeControlListDb");
			log.Info("CreateUpgradeControlListDb() >>");
			if(s.GetMode(InstallRunMode.Scheduled))
			{
			    log.Info("CreateUpgradeControlListDb(): Scheduled mode - creating DB");

				CustomActionData data = s.CustomActionData;
				string location = data["Location"];
				log.Info("Location: {0}", location);
				
				log.Info("CreateUpgradeControlListDb(): Result - {0}", CHelper.CreateControlListDB(location, log));
			}
			else
			{
				log.Info("CreateUpgradeControlListDb(): Scheduling deferred action");
				string id = s["Antispam.Data.dir"];
				log.Info("Target Location: {0}", id);
				
				// The "Location" key written here must match the one read back in the scheduled
				// branch.
				s.DoAction("CreateUpgradeControlListDb",
				           new CustomActionData
				           	{
				           		{"Location",id},
                            });
			}

			log.Info("CreateUpgradeControlListDb() <<");
			return ActionResult.Success;
		}

		[CustomAction("InsertDefaultWhitelistEntries")]
		public static ActionResult InsertDefaultWhitelistEntries(Session s)
		{
			SetupLogger log = SetupLogger.CreateForSession(s, "InsertDefaultWhitelistEntries");
			 // Every logger later obtained through LogManager, for any category, becomes a
			 // SetupLogger bound to this session.
			 Func<string, ILogger> factory = category => SetupLogger.CreateForSession(s, category);
			 LogManager.RegisterLoggerFactory(factory);			 			 
			log.Info("InsertDefaultWhitelistEntries() >> ");
			
			CustomActionData data = s.CustomActionData;
			// InstallPath comes from CustomActionData, so this action expects to run deferred with
			// that key supplied.
			string path = data["InstallPath"];
			log.Info("Install Path: {0}", path);
			
			// A resource name resolved inside this assembly by AssemblyResourceManager, not a path
			// on disk.
			const string defaultsFile = "Data/ControlListsDefaults/Whitelist.txt";
			
		    var type = SetupType.Server;
		    var cdbFactory = new CDBFactory(type);			
			using (var dbHandler = cdbFactory.GetGlobalWhitelistDB())
			{
				// Failure is returned only when the embedded defaults cannot be found. Database
				// errors and malformed lines escape as exceptions.
				if (!InsertDefaultEntriesImpl(defaultsFile, log, path, dbHandler, (email, entryType) => new GlobalWhitelist{Email = email, Type = entryType}))
				{
					log.Error("Failed to read whitelist defaults");
					log.Info("InsertDefaultWhitelistEntries() << Failed");
					return ActionResult.Failure;
				}
			}
			
			log.Info("InsertDefaultWhitelistEntries() << ");
			return ActionResult.Success;
		}

		[CustomAction("InsertDefaultBlacklistEntries")]
		public static ActionResult InsertDefaultBlacklistEntries(Session s)
		{
			SetupLogger log = SetupLogger.CreateForSession(s, "InsertDefaultBlacklistEntries");
			 Func<string, ILogger> factory = category => SetupLogger.CreateForSession(s, category);
			 LogManager.RegisterLoggerFactory(factory);				
			log.Info("InsertDefaultBlacklistEntries() >> ");
			
			CustomActionData data = s.CustomActionData;
			string path = data["InstallPath"];
			log.Info("Install Path: {0}", path);
			              
			const string defaultsFile = "Data/ControlListsDefaults/Blacklist.txt";
			
			var type = SetupType.Server;
		    var cdbFactory = new CDBFactory(type);		    
			using (var dbHandler = cdbFactory.GetGlobalBlacklistDB())
			{
				// Same flow as the whitelist action, with GlobalBlacklist entities and the
				// blacklist store.
				if (!InsertDefaultEntriesImpl(defaultsFile, log, path, dbHandler, (email, entryType) => new GlobalBlacklist{Email = email, Type = entryType}))
				{
					log.Error("Failed to read blacklist defaults");
					log.Info("InsertDefaultBlacklistEntries() << Failed");
					return ActionResult.Failure;
				}
			}
			
			log.Info("InsertDefaultBlacklistEntries() << ");
			return ActionResult.Success;
		}

		/// <summary>
		/// Loads the named embedded resource and points the handler at installPath\Antispam\Data.
		/// It then streams the resource's lines in through ControlListHelper, with entityFactory
		/// turning each email and integer type into an entity. Returns false only when the resource
		/// is missing. The caller keeps ownership of dbHandler and disposes it.
		/// </summary>
		internal static bool InsertDefaultEntriesImpl<T>(string defaultsFile, SetupLogger log, string installPath,
														 IManagedDbHandler<T> dbHandler, Func<string, int, T> entityFactory)
		{
			var assembly = Assembly.GetExecutingAssembly();
			using (Stream resource = AssemblyResourceManager.Load(assembly, defaultsFile))
			{
				//Check for null
				if (resource == null)
				{
					return false;
				}

				var streamReader = new StreamReader(resource);
				try
				{
					// Init runs before the insert so the handler has its data folder before Add is
					// ever called.
					dbHandler.Init(Path.Combine(installPath, @"Antispam\Data"));

					int noEntries = ControlListHelper.InsertIntoControlList(streamReader, dbHandler, entityFactory);
					log.Info("Entries added: {0}", noEntries);					
				}
				finally
				{
					if(streamReader != null)
					streamReader.Dispose();
				}				
			}
			return true;
		}

		/// <summary>
		/// Copies rows from older Jet databases named in CustomActionData: the whitelist and
		/// blacklist tables from Source, then the autowhitelist table from AutowhitelistDb. A
		/// database that fails to open is logged and skipped, and the other one is still tried.
		/// </summary>
		[CustomAction("MigrateControlListEntries")]
		public static ActionResult MigrateControlListEntries(Session session)
		{
			SetupLogger log = SetupLogger.CreateForSession(session, "MigrateControlListEntries");

			Func<string, ILogger> factory = category => SetupLogger.CreateForSession(session, category);
			LogManager.RegisterLoggerFactory(factory);

			log.Info("MigrateControlListEntries() >> ");

			CustomActionData data = session.CustomActionData;

			string path = data["InstallPath"];
			string source = data["Source"];
			string awlDb = data["AutowhitelistDb"];

			log.Info("Install Path: {0}", path);
			log.Info("Configuration DB: {0}", source);
			log.Info("Autowhitelist DB: {0}", awlDb);

			var builder = new OleDbConnectionStringBuilder { Provider = "Microsoft.Jet.OleDB.4.0", DataSource = source };

			log.Info("Migrating Whitelist and Blacklist database...");

			using (var stateConn = new OleDbConnection(builder.ToString()))
			{
				try
				{
					stateConn.Open();
				}
				catch (Exception ex)
				{
					log.Error("Failed to open configuration db: {0}", ex);
				}

				// Testing State instead of returning from the catch lets the autowhitelist
				// migration run even when this database could not be opened.
				if (stateConn.State == System.Data.ConnectionState.Open)
				{
				    SetupType type = SetupType.Server;
				    var cdbFactory = new CDBFactory(type);
				    using (OleDbCommand cmd = stateConn.CreateCommand())
					{
						// Rows must expose entry and type columns. Description is optional,
						// because the helper falls back to an empty string.
						cmd.CommandText = @"SELECT * FROM [antispam2_whitelist]";
						using (OleDbDataReader reader = cmd.ExecuteReader())
						{
							if (reader != null)
							{
								log.Info("Migrating whitelist ...");
							    var whitelistHandler = cdbFactory.GetGlobalWhitelistDB();
							    using (whitelistHandler)
							    {
							        whitelistHandler.Init(Path.Combine(path, @"Antispam\Data"));

							        // The integer type column is cast straight to EmailType, so
							        // stored values are taken to match that enum.
							        ControlListHelper.InsertIntoControlList(reader, whitelistHandler,
							                                                       (email, etype, desc) =>
							                                                       new GlobalWhitelist(email, (EmailType) etype, desc));
							    }
							}
						}
					}

					using (OleDbCommand cmd = stateConn.CreateCommand())
					{
						cmd.CommandText = @"SELECT * FROM [antispam2_blacklist]";
						using (OleDbDataReader reader = cmd.ExecuteReader())
						{
							if (reader != null)
							{
								log.Info("Migrating blacklist ...");
							    var blacklistHandler = cdbFactory.GetGlobalBlacklistDB();
							    using (blacklistHandler)
							    {
							        blacklistHandler.Init(Path.Combine(path, @"Antispam\Data"));

							        ControlListHelper.InsertIntoControlList(reader, blacklistHandler,
							                                                       (email, etype, desc) =>
							                                                       new GlobalBlacklist(email, (EmailType) etype, desc));
							    }
							}
						}
					}
				}
			}

			log.Info("Migrating Autowhitelist database...");

			// The builder is reused with only the data source switched to the autowhitelist
			// database.
			builder = new OleDbConnectionStringBuilder { Provider = "Microsoft.Jet.OleDB.4.0", DataSource = awlDb };
			using (var awlStateConn = new OleDbConnection(builder.ToString()))
			{
				try
				{
					awlStateConn.Open();
				}
				catch (Exception ex)
				{
					log.Error("Failed to open AWL db: {0}", ex);
				}

				if (awlStateConn.State == System.Data.ConnectionState.Open)
				{
                    SetupType type = SetupType.Server;
				    var cdbFactory = new CDBFactory(type);
                    using (OleDbCommand cmd = awlStateConn.CreateCommand())
				    {
				        cmd.CommandText = @"SELECT * FROM [autowhitelist]";
				        using (OleDbDataReader reader = cmd.ExecuteReader())
				        {
				            if (reader != null)
				            {
				                var awlHandler = cdbFactory.GetAutoWhitelistDB();
				                using (awlHandler)
				                {
				                    awlHandler.Init(Path.Combine(path, @"Antispam\Data"));
				                    // Rows are mapped here by hand, because autowhitelist rows
				                    // carry a counter and timestamp instead of a type and
				                    // description.
				                    ControlListHelper.InsertIntoControlList(reader, awlHandler, r =>
				                                                                                    {
				                                                                                        // Fallback timestamp. If tstamp is NULL or not a
				                                                                                        // DateTime, the cast throws and the empty catch
				                                                                                        // swallows it, so the entry keeps the time of
				                                                                                        // migration.
				                                                                                        DateTime dateTime = DateTime.Now;
				                                                                                        string email = (string)r["entry"];
				                                                                                        int counter = (int)r["ccounter"];
				                                                                                        try
				                                                                                        {
				                                                                                            dateTime = (DateTime)r["tstamp"];
				                                                                                        }
				                                                                                        catch { }

				                                                                                        return new AutoWhitelist(email, counter, dateTime);

				                                                                                    });
				                }
				            }
				        }
				    }
				}
			}

			// Success is returned even when neither database opened; such failures appear only in
			// the log.
			return ActionResult.Success;
		}



	}
}
