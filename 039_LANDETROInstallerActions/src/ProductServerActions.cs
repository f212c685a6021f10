/*
 * Windows Installer custom actions that carry settings over from older installations. One moves
 * list server database files out of the old install folder into the antispam folder and repoints
 * their rows in the configuration database. Another picks the SMTP virtual server instance from
 * the old products' configuration and sets installer properties from it. A third rewrites the
 * POP2Exchange settings XML with default ports and re-encrypted passwords. They work only through
 * Session properties and CustomActionData, and every path that returns yields
 * ActionResult.Success, so skipped or failed steps show up only in the log.
 */
using System.Data.OleDb;
namespace LANDETRO.Installer.Actions
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Xml.Serialization;

	using LANDETRO.Installer.Actions.Core;
	using LANDETRO.Installer.Actions.Model;

	using FenvoDex;

	using Microsoft.Deployment.WindowsInstaller;

	public static class ProductServerActions
	{
		#region External Functions
		/// <summary>
		/// Win32 INI reader; GetMesSmtpInstance uses it to read the instance number from a text
		/// file.
		/// </summary>
		[DllImport("Kernel32.dll")]
		private static extern int GetPrivateProfileString(string section, string key, string dflt, StringBuilder buf, int nBufLen, string filename);
		#endregion External Functions

		#region Global Variables
		/// <summary>
		/// The same key is used both to decrypt the stored passwords and to encrypt them again in
		/// MigratePop2ExchangeSettings.
		/// </summary>
		private const string KEY_CRYPTO = "<crypto-key>";
		#endregion Global Variables

		/// <summary>
		/// Registered under the name "MigrateListServerDatabase". It needs AntispamPath and
		/// OldMesInstallPath in CustomActionData. Rows are collected first and files moved
		/// afterwards, so the reader is closed before the UPDATE commands run on the same
		/// connection.
		/// </summary>
		[CustomAction("MigrateListServerDatabase")]
		public static ActionResult DiscoverListServerDatabases(Session session)
		{
		    if (session == null)
		    {
		        throw new ArgumentNullException("session");
		    }

		    session.Log("MigrateListServerDatabase: beginning ");
			var antispamPath = session.CustomActionData["AntispamPath"];
			var mesInstallPath = session.CustomActionData["OldMesInstallPath"];

			// If either folder is unknown there is nothing to move from or to, so the action
			// succeeds without touching anything.
			if (String.IsNullOrWhiteSpace(antispamPath) || String.IsNullOrWhiteSpace(mesInstallPath))
			{
				session.Log("MigrateListServerDatabase: No AS/MES paths provided");
				return ActionResult.Success;
			}

			session.Log("MigrateListServerDatabase: opening configuration database ...");
			using (var conn = Db.OpenAntispamConfigurationDb(antispamPath))
			{
				var databases = new List<KeyValuePair<string, string>>();
				using (var command = conn.CreateCommand())
				{
					command.CommandText = "SELECT listid, dbpath FROM [ls_settings]";
					using (var reader = command.ExecuteReader())
					{
						session.Log("MigrateListServerDatabase: enumerating list server databases ");
						while (reader != null && reader.Read())
						{
							var listId = reader["listid"] as string ?? string.Empty;
							var dbPath = reader["dbpath"] as string ?? string.Empty;
							// Only lists whose database file lies under the old install folder
							// (compared case-insensitively) and still exists are migrated. All
							// other rows are left as they are.
							if (!String.IsNullOrWhiteSpace(listId) 
							    && dbPath.StartsWith(mesInstallPath, StringComparison.OrdinalIgnoreCase) 
							    && File.Exists(dbPath))
							{
								databases.Add(new KeyValuePair<string, string>(listId, dbPath));
							}
						}
					}
				}

				foreach (var database in databases)
				{
					var oldDbPath = database.Value;
					// Keeps the part of the path below the old folder. Example: with
					// mesInstallPath "C:\Old\", dbPath "C:\Old\lists\a.mdb" and antispamPath
					// "D:\AS", the tail is "lists\a.mdb" and the new path is "D:\AS\lists\a.mdb".
					var newDbPath = database.Value.Substring(mesInstallPath.Length);
					newDbPath = Path.Combine(antispamPath, newDbPath);
					session.Log("MigrateListServerDatabase: Moving listserv db: ({2}){0} -> {1}", oldDbPath, newDbPath, database.Key);
					try
					{
						// Creates the target folder first. If the move fails, for example because
						// the target file exists, that list is skipped and its configuration row
						// keeps the old path.
						Directory.CreateDirectory(Path.GetDirectoryName(newDbPath));
						File.Move(oldDbPath, newDbPath);
					}
					catch (Exception ex)
					{
						session.Log("MigrateListServerDatabase: Could not move database, ignoring migration of list: {0}", ex.Message);
						continue;
					}

					session.Log("MigrateListServerDatabase: Updating list configuration: ({0})", database.Key);

					using (var command = conn.CreateCommand())
					{
						command.CommandText = "UPDATE [ls_settings] SET [dbpath]=@p1 WHERE [listid]=@p2";
						command.Parameters.Add("@p1", OleDbType.VarChar).Value = newDbPath;
						command.Parameters.Add("@p2", OleDbType.VarChar).Value = database.Key;

						// If no row was updated, the file is moved back so that the stored path
						// still points at a real file.
						if (command.ExecuteNonQuery() == 0)
						{
							session.Log("MigrateListServerDatabase: Could not update database path, ignoring migration of list");
							File.Move(newDbPath, oldDbPath);
							continue;
						}
					}
				}
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Sets SMTPSERVER to the discovered instance number, or sets DIFFERENTSMTPBINDINGS to "1"
		/// when the two older products disagree. A value of -1 means "not discovered".
		/// </summary>
		[CustomAction("DetermineSmtpInstance")]
		public static ActionResult DetermineSmtpServerInstance(Session session)
		{
		    if (session == null)
		    {
		        throw new ArgumentNullException("session");
		    }

			// Discover smtpsvc instances
			int mesSmtpsvcInstnace = -1;
			int mscSmtpsvcInstance = -1;

		    var log = SetupLogger.CreateForSession(session, "DetermineSmtpInstance");
			if (session["MESISORWASINSTALLED"] == "1" && !String.IsNullOrWhiteSpace(session["MES_INSTALLPATH"]))
			{
				mesSmtpsvcInstnace = GetMesSmtpInstance(session, log);
			}
			if (session["MSECISORWASINSTALLED"] == "1" && !String.IsNullOrWhiteSpace(session["MSC_INSTALLPATH"]))
			{
				mscSmtpsvcInstance = GetMscSmtpInstance(session, log);
			}

			// Set default instance if it's an upgrade from ME2012 (on an Exchange machine that didn't have ME2012 installed)
			// In this case the binding is already set to the correct vserver and we don't want it changed.
			if (session["ISUPGRADE"] == "1" && !String.IsNullOrWhiteSpace(session["MSECINSTALLDIR"]))
			{
				return SetMscSmtpInstance(session, log);
			}

			// Example: MES 1 and MSC -1 gives SMTPSERVER "1"; MES 2 and MSC 2 gives "2"; MES 2 and
			// MSC 3 flags DIFFERENTSMTPBINDINGS and leaves SMTPSERVER unchanged.
			if (mesSmtpsvcInstnace > 0 || mscSmtpsvcInstance > 0)
			{
				// Only MES
				if (mscSmtpsvcInstance == -1)
				{
					log.Info("MES-only smtp instance info discovered ...");
					session["SMTPSERVER"] = mesSmtpsvcInstnace.ToString(CultureInfo.InvariantCulture);
					return ActionResult.Success;
				}

				// Only MSC
				if (mesSmtpsvcInstnace == -1)
				{
					log.Info("MSEC-only smtp instance info discovered ...");
					session["SMTPSERVER"] = mscSmtpsvcInstance.ToString(CultureInfo.InvariantCulture);
					return ActionResult.Success;
				}

				// Both are the same, all good ...
				if (mesSmtpsvcInstnace == mscSmtpsvcInstance)
				{
					log.Info("MES & MSEC smtp instance info discovered, both using same SMTP vserver");
					session["SMTPSERVER"] = mscSmtpsvcInstance.ToString(CultureInfo.InvariantCulture);
					return ActionResult.Success;
				}

				// Both are different => (*1) revert to default & flag somewhere saying this
				log.Info("MES & MSEC smtp instance info discovered, both are different! Fallback to default smtp server discovered by install");
				session["DIFFERENTSMTPBINDINGS"] = "1";
				return ActionResult.Success;
			}

			// No smtpinstance discovered, we'll go w/ default one...
			log.Info("No smtp instance info discovered ...");
			return ActionResult.Success;
		}

		/// <summary>
		/// Reads smtpsvcinstance from the '&lt;General&gt;' row of tb_general in the configuration
		/// database under MSECINSTALLDIR. A missing row or an unreadable value keeps the default
		/// SMTPSERVER. Errors from opening the database are outside the try and are not caught
		/// here.
		/// </summary>
		private static ActionResult SetMscSmtpInstance(Session session, SetupLogger log)
		{
		    string installDir = session["MSECINSTALLDIR"];
			using (var conn = Db.OpenEmailSecurityConfigurationDb(installDir))
			{
				using (var command = conn.CreateCommand())
				{
					command.CommandText = "SELECT [smtpsvcinstance] FROM [tb_general] WHERE [id]='<General>'";
					try
					{
						var data = command.ExecuteReader();
						if (data != null && data.Read())
						{
							// The cast needs the column to hold an int; any other type throws, and
							// the catch below logs it.
							var instance = (int)data["smtpsvcinstance"];

							log.Info("ME2012 smtp instance info discovered ...");
							session["SMTPSERVER"] = instance.ToString(CultureInfo.InvariantCulture);
							return ActionResult.Success;
						}
					}
					catch (Exception)
					{
						log.Info("Could not read smtpsvc instance value for ME2012");
					}
				}
			}

			log.Info("Could not find ME2012 smtp instance info, fallback to default");
			return ActionResult.Success;
		}

		/// <summary>
		/// Same query against MSC_INSTALLPATH. Returns -1 when there is no row or the read throws.
		/// </summary>
		private static int GetMscSmtpInstance(Session session, SetupLogger log)
		{
		    string installDir = session["MSC_INSTALLPATH"];
			int mscSmtpsvcInstance = -1;
			using (var conn = Db.OpenEmailSecurityConfigurationDb(installDir))
			{
				using (var command = conn.CreateCommand())
				{
					command.CommandText = "SELECT [smtpsvcinstance] FROM [tb_general] WHERE [id]='<General>'";
					try
					{
						var data = command.ExecuteReader();
						if (data != null && data.Read())
						{
							mscSmtpsvcInstance = (int)data["smtpsvcinstance"];
						}
					}
					catch (Exception)
					{
						log.Info("Could not read smtpsvc instance value");
					}
				}
			}

			return mscSmtpsvcInstance;
		}

		/// <summary>
		/// Reads Instance from the [outboundsink] section of sinkadmin.exe.jdb in the MES install
		/// folder. A missing file gives -1, and a missing entry gives the default "1", which parses
		/// to 1.
		/// </summary>
		private static int GetMesSmtpInstance(Session session, SetupLogger log)
		{
		    string installDir = session["MES_INSTALLPATH"];
			installDir = Path.Combine(installDir, "sinkadmin.exe.jdb");
			int mesSmtpsvcInstnace = -1;
			if (File.Exists(installDir))
			{
				var buf = new StringBuilder(50);
				// (get ini user section, entry, default value, return buffer, buffer size, full path to the ini file)
				GetPrivateProfileString("outboundsink", "Instance", "1", buf, buf.Capacity, installDir);
				// TryParse sets the out value to 0 on failure, so it is reset to -1 to keep the
				// "not discovered" meaning.
				if (!Int32.TryParse(buf.ToString(), out mesSmtpsvcInstnace))
				{
					log.Info("Could not convert smtpsvc instance value to a number [{0}]", buf);
					mesSmtpsvcInstnace = -1;
				}
			}

			return mesSmtpsvcInstnace;
		}

		/// <summary>
		/// Treats the whole CustomActionData text as the path of the settings XML. A missing file
		/// is skipped. Only FileNotFoundException is caught, so other read, parse or write errors
		/// propagate.
		/// </summary>
		[CustomAction("MigratePop2ExchangeSettings")]
		public static ActionResult MigratePop2ExchangeSettings(Session session)
		{
		    if (session == null)
		    {
		        throw new ArgumentNullException("session");
		    }

		    var log = SetupLogger.CreateForSession(session, "MigratePop2ExchangeSettings");

			log.Info("MigratePop2ExchangeSettings >>");
			string path = session.CustomActionData.ToString();
			log.Info("Path => {0}", path);

			if (!File.Exists(path))
			{
				log.Info("File not found, ignoring update");
				log.Info("MigratePop2ExchangeSettings <<");
				return ActionResult.Success;
			}

			try
			{
				var serializer = new XmlSerializer(typeof (POP2ExchangeSettings));

				POP2ExchangeSettings pp;
				using (FileStream fs = File.OpenRead(path))
				{
					pp = (POP2ExchangeSettings) serializer.Deserialize(fs);
				}

				// Each non-blank password (the dialup one and each mailbox's) is first decrypted
				// and later encrypted again with KEY_CRYPTO. Blank passwords are left as they are.
				if (!String.IsNullOrWhiteSpace(pp.Dialup.Password))
				{
					log.Info("Loading Dialup Password");
					pp.Dialup.Password = LANDETROCrypto.SimpleDecrypt(KEY_CRYPTO, pp.Dialup.Password);
				}

				foreach (POP2ExchangeMailbox mailbox in pp.POP.Mailboxes.Where(mailbox => !String.IsNullOrWhiteSpace(mailbox.Password)))
				{
					log.Info("Loading Mailbox Password");
					mailbox.Password = LANDETROCrypto.SimpleDecrypt(KEY_CRYPTO, mailbox.Password);
				}

				if (!String.IsNullOrWhiteSpace(pp.Dialup.Password))
				{
					pp.Dialup.Password = LANDETROCrypto.SimpleEncrypt(KEY_CRYPTO, pp.Dialup.Password);
					log.Info("Updating Dialup Password (Encrypted)");
				}

				foreach (POP2ExchangeMailbox mailbox in pp.POP.Mailboxes)
				{
					// A blank port becomes "110", the standard POP3 port.
					if (String.IsNullOrWhiteSpace(mailbox.Port))
					{
						log.Info("Setting default POP3 Port for Mailbox");
						mailbox.Port = "110";
					}

					if (!String.IsNullOrWhiteSpace(mailbox.Password))
					{
						mailbox.Password = LANDETROCrypto.SimpleEncrypt(KEY_CRYPTO, mailbox.Password);
						log.Info("Updating Mailbox Password (Encrypted)");
					}
				}

				// File.Create truncates the original file, so the file is replaced by the
				// re-serialized settings.
				using (FileStream fs = File.Create(path))
				{
					serializer.Serialize(fs, pp);
				}
			}
			catch (FileNotFoundException)
			{
				// bit hacky but this is ignoreable
				log.Warn("GetPOP2Exchange... The pop2exchange.xml was not found. This might be because it was never changed. Returning default values.");
			}

			log.Info("MigratePop2ExchangeSettings <<");
			return ActionResult.Success;
		}
	}
}
