using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using MailEssentials.Configuration.Sections;

namespace MEC.Configuration
{
	/// <summary>
	/// The SMTP relay settings: kept in the smtp_config table of the anti-spam database through the
	/// SMTP services of MailEssentials.Configuration (repository, history, snapshots, rollback,
	/// import), and written out as smtprelay.ini for the relay.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string SnapshotDateFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>Opens the anti-spam database that holds the SMTP relay tables.</summary>
		private static OleDbConnection OpenSmtpDb()
		{
			RequireAntispamDb();
			OleDbConnection connection = new OleDbConnection(AntispamConnString());
			connection.Open();
			return connection;
		}

		private static Hashtable ToHashtable(Dictionary<string, string> values)
		{
			Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, string> pair in values)
				table[pair.Key] = pair.Value;
			return table;
		}

		private static Hashtable Result(bool success, string message)
		{
			Hashtable result = new Hashtable();
			result["Success"] = success;
			result["Message"] = message;
			return result;
		}

		private static Hashtable Result(RollbackResult rollback)
		{
			Hashtable result = Result(rollback.Success, rollback.Message);
			result["KeysRestored"] = rollback.KeysRestored;
			result["KeysUnchanged"] = rollback.KeysUnchanged;
			result["Errors"] = new ArrayList(rollback.Errors);
			result["Warnings"] = new ArrayList(rollback.Warnings);
			result["BackupHistoryId"] = rollback.BackupHistoryId;
			return result;
		}

		private static Hashtable HistoryRow(SmtpConfigHistoryEntry entry)
		{
			Hashtable row = new Hashtable();
			row["HistoryId"] = entry.ChangeId;
			row["ConfigKey"] = entry.ConfigKey;
			row["OldValue"] = entry.OldValue;
			row["NewValue"] = entry.NewValue;
			row["ModifiedDate"] = entry.ChangedDate;
			row["ModifiedBy"] = entry.ChangedBy;
			row["ChangeType"] = entry.ChangeType;
			return row;
		}

		private static List<Hashtable> ComparisonRows(List<ConfigComparisonItem> items)
		{
			List<Hashtable> rows = new List<Hashtable>();
			foreach (ConfigComparisonItem item in items)
			{
				Hashtable row = new Hashtable();
				row["Key"] = item.Key;
				row["CurrentValue"] = item.CurrentValue;
				row["NewValue"] = item.IniValue;
				row["Action"] = item.Action;
				row["FinalValue"] = item.FinalValue;
				rows.Add(row);
			}
			return rows;
		}

		private static ImportStrategy ParseStrategy(string strategy)
		{
			if (string.IsNullOrEmpty(strategy))
				return ImportStrategy.MergeIniPriority;
			return (ImportStrategy)Enum.Parse(typeof(ImportStrategy), strategy, true);
		}

		private static DateTime ParseSnapshotDate(string snapshotDateStr)
		{
			DateTime date;
			if (DateTime.TryParseExact(snapshotDateStr, SnapshotDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date;
			return DateTime.Parse(snapshotDateStr, CultureInfo.InvariantCulture);
		}

		private static string ValueType(string key)
		{
			switch (key)
			{
				case SmtpConfigConstants.Keys.MaxConnections:
				case SmtpConfigConstants.Keys.MaxMessageSize:
				case SmtpConfigConstants.Keys.MaxRecipients:
					return "Int";
				case SmtpConfigConstants.Keys.LocalForceTls:
					return "Boolean";
				default:
					return "String";
			}
		}

		public Hashtable GetSmtpRelayConfig()
		{
			using (OleDbConnection connection = OpenSmtpDb())
			{
				return ToHashtable(new SmtpConfigRepository(connection).GetAllConfig());
			}
		}

		public void SetSmtpRelayConfig(Hashtable config, string user)
		{
			if (config == null)
				throw new ArgumentNullException("config");
			using (OleDbConnection connection = OpenSmtpDb())
			{
				SmtpConfigRepository repository = new SmtpConfigRepository(connection);
				Dictionary<string, string> current = repository.GetAllConfig();
				foreach (DictionaryEntry entry in config)
				{
					string key = Convert.ToString(entry.Key);
					string value = entry.Value == null ? null : Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
					string old;
					if (current.TryGetValue(key, out old) && old == value)
						continue;
					repository.SetConfig(key, value, ValueType(key), user);
				}
			}
			Log.Info("SetSmtpRelayConfig: {0} keys saved by {1}", config.Count, user);
		}

		public List<Hashtable> GetSmtpRelayConfigDetailed()
		{
			List<Hashtable> rows = new List<Hashtable>();
			using (OleDbConnection connection = OpenSmtpDb())
			{
				SmtpConfigRepository repository = new SmtpConfigRepository(connection);
				SmtpConfigHistoryService history = new SmtpConfigHistoryService(connection);
				foreach (KeyValuePair<string, string> pair in repository.GetAllConfig())
				{
					Hashtable row = new Hashtable();
					Tuple<string, string> typed = repository.GetConfigWithType(pair.Key);
					row["config_key"] = pair.Key;
					row["config_value"] = pair.Value;
					row["value_type"] = typed == null ? ValueType(pair.Key) : typed.Item2;
					List<SmtpConfigHistoryEntry> last = history.GetHistory(pair.Key, 1);
					if (last.Count > 0)
					{
						row["modified_date"] = last[0].ChangedDate;
						row["modified_by"] = last[0].ChangedBy;
					}
					row["DisplayName"] = pair.Key;
					row["Description"] = SmtpKeyDescription(pair.Key);
					row["Category"] = SmtpKeyCategory(pair.Key);
					rows.Add(row);
				}
			}
			return rows;
		}

		private static string SmtpKeyCategory(string key)
		{
			if (key.StartsWith("local_") || key == SmtpConfigConstants.Keys.Listen || key == SmtpConfigConstants.Keys.Hostname || key == SmtpConfigConstants.Keys.WelcomeMsg)
				return "Server";
			if (key.StartsWith("allowed_"))
				return "Access";
			if (key.EndsWith("_timeout"))
				return "Timeouts";
			if (key.StartsWith("max_"))
				return "Limits";
			if (key.StartsWith("log"))
				return "Logging";
			if (key == SmtpConfigConstants.Keys.Remotes)
				return "Delivery";
			return "Other";
		}

		private static string SmtpKeyDescription(string key)
		{
			switch (key)
			{
				case SmtpConfigConstants.Keys.Hostname: return "Host name the relay announces";
				case SmtpConfigConstants.Keys.Listen: return "Addresses and ports the relay listens on";
				case SmtpConfigConstants.Keys.WelcomeMsg: return "Greeting sent to connecting clients";
				case SmtpConfigConstants.Keys.LocalCert: return "TLS certificate file";
				case SmtpConfigConstants.Keys.LocalKey: return "TLS private key file";
				case SmtpConfigConstants.Keys.LocalForceTls: return "Require TLS from clients";
				case SmtpConfigConstants.Keys.AllowedNets: return "Networks allowed to relay";
				case SmtpConfigConstants.Keys.AllowedSender: return "Senders allowed to relay";
				case SmtpConfigConstants.Keys.AllowedRecipients: return "Recipients accepted";
				case SmtpConfigConstants.Keys.AllowedUsers: return "File of users allowed to authenticate";
				case SmtpConfigConstants.Keys.Remotes: return "Servers mail is delivered to";
				default: return string.Empty;
			}
		}

		public string GetDefaultSmtpIniPath()
		{
			return SmtpIniParser.GetDefaultIniPath();
		}

		public bool SmtpIniFileExists()
		{
			return SmtpIniParser.DefaultIniFileExists();
		}

		public Hashtable ImportSmtpConfigFromIni(string iniFilePath, string strategy)
		{
			ImportStrategy importStrategy = ParseStrategy(strategy);
			using (OleDbConnection connection = OpenSmtpDb())
			{
				SmtpConfigRepository repository = new SmtpConfigRepository(connection);
				Hashtable current = ToHashtable(repository.GetAllConfig());
				ImportResult import = SmtpConfigImportService.ImportFromIniFile(iniFilePath, current, importStrategy);
				if (import.Success && import.ImportedConfig != null)
				{
					string changeType = current.Count == 0 ? SmtpConfigConstants.ChangeTypes.InitialImport : SmtpConfigConstants.ChangeTypes.Import;
					foreach (DictionaryEntry entry in import.ImportedConfig)
					{
						string key = Convert.ToString(entry.Key);
						string value = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
						if (current.ContainsKey(key) && Convert.ToString(current[key]) == value)
							continue;
						repository.SetConfig(key, value, ValueType(key), Environment.UserName, changeType);
					}
					if (importStrategy == ImportStrategy.ReplaceAll)
					{
						foreach (DictionaryEntry entry in current)
							if (!import.ImportedConfig.ContainsKey(entry.Key))
								repository.DeleteConfig(Convert.ToString(entry.Key), Environment.UserName);
					}
				}
				Hashtable result = Result(import.Success, import.Message);
				result["KeysImported"] = import.KeysImported;
				result["KeysUpdated"] = import.KeysUpdated;
				result["KeysSkipped"] = import.KeysSkipped;
				result["Errors"] = new ArrayList(import.Errors);
				result["Warnings"] = new ArrayList(import.Warnings);
				Log.Info("ImportSmtpConfigFromIni {0} ({1}): {2}", iniFilePath, importStrategy, import.Message);
				return result;
			}
		}

		public List<Hashtable> PreviewSmtpImport(string iniFilePath, string strategy)
		{
			ImportStrategy importStrategy = ParseStrategy(strategy);
			using (OleDbConnection connection = OpenSmtpDb())
			{
				Hashtable current = ToHashtable(new SmtpConfigRepository(connection).GetAllConfig());
				return ComparisonRows(SmtpConfigImportService.PreviewImport(iniFilePath, current, importStrategy));
			}
		}

		public string GenerateSmtpIniFile(string targetPath)
		{
			try
			{
				using (OleDbConnection connection = OpenSmtpDb())
				{
					new SmtpIniFileGenerator(connection).GenerateIniFile(targetPath);
				}
				Log.Info("GenerateSmtpIniFile: {0} written", targetPath);
				return targetPath;
			}
			catch (Exception ex)
			{
				Log.Error("GenerateSmtpIniFile {0}: {1}", targetPath, ex);
				return "ERROR: " + ex.Message;
			}
		}

		/// <summary>Checks the saved settings: required keys, each listen address, the TLS files and each remote server.</summary>
		public List<Hashtable> TestSmtpConfiguration()
		{
			List<Hashtable> results = new List<Hashtable>();
			Hashtable config = GetSmtpRelayConfig();

			List<string> missing = SmtpIniParser.ValidateRequiredKeys(config);
			Hashtable required = TestRow("Required settings", missing.Count == 0,
				missing.Count == 0 ? "All required settings are present" : "Missing settings", string.Join(", ", missing.ToArray()));
			results.Add(required);

			foreach (SmtpListenAddressHelper.ListenEntry entry in SmtpListenAddressHelper.ParseListenString(Convert.ToString(config[SmtpConfigConstants.Keys.Listen])))
			{
				int port;
				bool valid = int.TryParse(entry.Port, out port) && port > 0 && port <= 65535;
				results.Add(TestRow("Listen " + entry.Address + ":" + entry.Port, valid,
					valid ? "Listen address is valid" : "Listen port is not valid", entry.Protocol));
			}

			string cert = Convert.ToString(config[SmtpConfigConstants.Keys.LocalCert]);
			string key = Convert.ToString(config[SmtpConfigConstants.Keys.LocalKey]);
			if (!string.IsNullOrEmpty(cert) || !string.IsNullOrEmpty(key))
			{
				Hashtable certResult = TestSmtpCertificate(cert, key);
				certResult["TestName"] = "TLS certificate";
				results.Add(certResult);
			}

			string remotes = Convert.ToString(config[SmtpConfigConstants.Keys.Remotes]);
			if (!string.IsNullOrEmpty(remotes))
			{
				foreach (string remote in remotes.Split(new char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Uri uri;
					if (!Uri.TryCreate(remote, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
					{
						results.Add(TestRow("Remote " + remote, false, "Remote is not a valid address", remote));
						continue;
					}
					Hashtable portResult = TestSmtpPort(uri.Host, uri.Port > 0 ? uri.Port : 25);
					portResult["TestName"] = "Remote " + uri.Host;
					results.Add(portResult);
				}
			}
			return results;
		}

		private static Hashtable TestRow(string testName, bool success, string message, string details)
		{
			Hashtable row = Result(success, message);
			row["TestName"] = testName;
			row["Details"] = details;
			return row;
		}

		public Hashtable TestSmtpPort(string address, int port)
		{
			string name = "Port " + address + ":" + port;
			if (string.IsNullOrEmpty(address) || port <= 0 || port > 65535)
				return TestRow(name, false, "Address or port is not valid", string.Empty);
			try
			{
				using (TcpClient client = new TcpClient())
				{
					IAsyncResult connect = client.BeginConnect(address, port, null, null);
					if (!connect.AsyncWaitHandle.WaitOne(5000) || !client.Connected)
						return TestRow(name, false, "No answer on the port", "Timed out after 5 s");
					client.EndConnect(connect);
					return TestRow(name, true, "The port accepts connections", string.Empty);
				}
			}
			catch (Exception ex)
			{
				Hashtable row = TestRow(name, false, "Could not connect", ex.Message);
				row["Error"] = ex.Message;
				return row;
			}
		}

		public Hashtable TestSmtpCertificate(string certPath, string keyPath)
		{
			string name = "Certificate " + certPath;
			if (string.IsNullOrEmpty(certPath) || !File.Exists(certPath))
				return TestRow(name, false, "Certificate file not found", certPath);
			if (string.IsNullOrEmpty(keyPath) || !File.Exists(keyPath))
				return TestRow(name, false, "Key file not found", keyPath);
			try
			{
				X509Certificate2 certificate = new X509Certificate2(certPath);
				bool valid = DateTime.Now >= certificate.NotBefore && DateTime.Now <= certificate.NotAfter;
				Hashtable row = TestRow(name, valid, valid ? "Certificate is valid" : "Certificate is expired or not yet valid",
					string.Format("{0}, valid {1:yyyy-MM-dd} to {2:yyyy-MM-dd}", certificate.Subject, certificate.NotBefore, certificate.NotAfter));
				row["Subject"] = certificate.Subject;
				row["NotAfter"] = certificate.NotAfter;
				return row;
			}
			catch (Exception ex)
			{
				Hashtable row = TestRow(name, false, "Certificate could not be read", ex.Message);
				row["Error"] = ex.Message;
				return row;
			}
		}

		public List<Hashtable> GetSmtpConfigHistory(int limit, string startDate, string endDate, string user, string changeType)
		{
			DateTime? start = string.IsNullOrEmpty(startDate) ? (DateTime?)null : DateTime.Parse(startDate, CultureInfo.InvariantCulture);
			DateTime? end = string.IsNullOrEmpty(endDate) ? (DateTime?)null : DateTime.Parse(endDate, CultureInfo.InvariantCulture);
			List<Hashtable> rows = new List<Hashtable>();
			using (OleDbConnection connection = OpenSmtpDb())
			{
				foreach (SmtpConfigHistoryEntry entry in new SmtpConfigHistoryService(connection).GetAllHistory(limit, start, end,
					string.IsNullOrEmpty(user) ? null : user, string.IsNullOrEmpty(changeType) ? null : changeType))
					rows.Add(HistoryRow(entry));
			}
			return rows;
		}

		public List<Hashtable> GetSmtpConfigHistoryForKey(string key, int limit)
		{
			List<Hashtable> rows = new List<Hashtable>();
			using (OleDbConnection connection = OpenSmtpDb())
			{
				foreach (SmtpConfigHistoryEntry entry in new SmtpConfigHistoryService(connection).GetHistory(key, limit))
					rows.Add(HistoryRow(entry));
			}
			return rows;
		}

		public List<Hashtable> PreviewSmtpRollback(int historyId)
		{
			using (OleDbConnection connection = OpenSmtpDb())
			{
				return ComparisonRows(new SmtpConfigRollbackService(connection).PreviewRollback(historyId));
			}
		}

		public Hashtable RollbackSmtpConfig(int historyId, string reason)
		{
			using (OleDbConnection connection = OpenSmtpDb())
			{
				return Result(new SmtpConfigRollbackService(connection).RollbackToHistoryId(historyId, Environment.UserName, reason));
			}
		}

		/// <summary>Saves the current settings as a named backup in the history; gives the number of keys saved, -1 on failure.</summary>
		public int CreateSmtpConfigBackup(string backupName)
		{
			using (OleDbConnection connection = OpenSmtpDb())
			{
				if (!new SmtpConfigRollbackService(connection).CreateBackup(backupName, Environment.UserName))
					return -1;
				return new SmtpConfigRepository(connection).GetConfigCount();
			}
		}

		public Hashtable RollbackSmtpConfigField(int historyId, string reason, string user)
		{
			using (OleDbConnection connection = OpenSmtpDb())
			{
				return Result(new SmtpConfigRollbackService(connection).RollbackSingleField(historyId, user, reason));
			}
		}

		public string CreateSmtpConfigSnapshot(string user)
		{
			try
			{
				using (OleDbConnection connection = OpenSmtpDb())
				{
					return new SmtpConfigHistoryService(connection).CreateSnapshot(user).ToString(SnapshotDateFormat, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception ex)
			{
				Log.Error("CreateSmtpConfigSnapshot: {0}", ex);
				return "ERROR: " + ex.Message;
			}
		}

		public List<Hashtable> GetSmtpConfigSnapshots(int limit)
		{
			List<Hashtable> rows = new List<Hashtable>();
			using (OleDbConnection connection = OpenSmtpDb())
			{
				foreach (SnapshotInfo snapshot in new SmtpConfigHistoryService(connection).GetAllSnapshots(limit))
				{
					Hashtable row = new Hashtable();
					row["SnapshotDate"] = snapshot.SnapshotDate.ToString(SnapshotDateFormat, CultureInfo.InvariantCulture);
					row["CreatedBy"] = snapshot.CreatedBy;
					row["EntryCount"] = snapshot.EntryCount;
					row["DisplayName"] = snapshot.DisplayName;
					rows.Add(row);
				}
			}
			return rows;
		}

		public List<Hashtable> PreviewSnapshotRestore(string snapshotDateStr)
		{
			DateTime snapshotDate = ParseSnapshotDate(snapshotDateStr);
			List<Hashtable> rows = new List<Hashtable>();
			using (OleDbConnection connection = OpenSmtpDb())
			{
				Dictionary<string, string> current = new SmtpConfigRepository(connection).GetAllConfig();
				Dictionary<string, string> snapshot = new SmtpConfigHistoryService(connection).GetSnapshot(snapshotDate);
				foreach (KeyValuePair<string, string> pair in snapshot)
				{
					string currentValue;
					bool exists = current.TryGetValue(pair.Key, out currentValue);
					Hashtable row = new Hashtable();
					row["Key"] = pair.Key;
					row["CurrentValue"] = currentValue;
					row["SnapshotValue"] = pair.Value;
					row["Action"] = !exists ? "Add" : (currentValue == pair.Value ? "NoChange" : "Update");
					rows.Add(row);
				}
			}
			return rows;
		}

		/// <summary>Sets the settings back to a snapshot, after taking a snapshot of the current settings as a backup.</summary>
		public Hashtable RestoreFromSnapshot(string snapshotDateStr, string user)
		{
			try
			{
				DateTime snapshotDate = ParseSnapshotDate(snapshotDateStr);
				using (OleDbConnection connection = OpenSmtpDb())
				{
					SmtpConfigHistoryService history = new SmtpConfigHistoryService(connection);
					Dictionary<string, string> snapshot = history.GetSnapshot(snapshotDate);
					if (snapshot == null || snapshot.Count == 0)
						return Result(false, "Snapshot " + snapshotDateStr + " not found");

					DateTime backupDate = history.CreateSnapshot(user);
					SmtpConfigRepository repository = new SmtpConfigRepository(connection);
					Dictionary<string, string> current = repository.GetAllConfig();
					int restored = 0;
					foreach (KeyValuePair<string, string> pair in snapshot)
					{
						string currentValue;
						if (current.TryGetValue(pair.Key, out currentValue) && currentValue == pair.Value)
							continue;
						repository.SetConfig(pair.Key, pair.Value, ValueType(pair.Key), user);
						restored++;
					}
					Hashtable result = Result(true, string.Format("Restored {0} settings from snapshot {1}", restored, snapshotDateStr));
					result["KeysRestored"] = restored;
					result["BackupDate"] = backupDate.ToString(SnapshotDateFormat, CultureInfo.InvariantCulture);
					Log.Info("RestoreFromSnapshot {0} by {1}: {2} keys", snapshotDateStr, user, restored);
					return result;
				}
			}
			catch (Exception ex)
			{
				Log.Error("RestoreFromSnapshot {0}: {1}", snapshotDateStr, ex);
				return Result(false, ex.Message);
			}
		}

		public bool DeleteSmtpConfigSnapshot(string snapshotDateStr)
		{
			using (OleDbConnection connection = OpenSmtpDb())
			{
				return new SmtpConfigHistoryService(connection).DeleteSnapshot(ParseSnapshotDate(snapshotDateStr));
			}
		}
	}
}
