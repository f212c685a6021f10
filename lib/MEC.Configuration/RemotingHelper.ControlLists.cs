using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.AWL;
using MailEssentials.ControlLists.GBL;
using MailEssentials.ControlLists.GWL;
using MailEssentials.ControlLists.Personal.Blacklist;
using MailEssentials.ControlLists.Personal.Whitelist;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ControlLists;
using Microsoft.Win32;

namespace MEC.Configuration
{
	/// <summary>
	/// Anti-spam lists kept by MailEssentials.Configuration (keyword whitelist, spam keyword
	/// conditions, anti-spoofing), those kept by the control lists library (global whitelist and
	/// blocklist, auto-whitelist, personal lists) and the keyword lists of the
	/// content filtering rules (tb_contcheck_*_list), with background imports of exported lists
	/// (xml rows "z:row entry=…" or one entry per text line) and their status; the anti-spam
	/// refresh counter that tells the engines to reload.
	/// </summary>
	public partial class RemotingHelper
	{
		private class ImportRow
		{
			public string Entry;
			public string Description;
			public int? Type;
		}

		private static readonly Dictionary<string, ImportStatusObj> _imports = new Dictionary<string, ImportStatusObj>();

		/// <summary>The product's configuration (anti-spam and malware settings databases of the suite folder).</summary>
		private static IConfiguration OpenConfiguration()
		{
			return ConfigurationFactory.Open(SuitePath);
		}

		/// <summary>The anti-spam Data folder of the suite, holding ControlLists.sdf and PWLBL.sdf.</summary>
		private static string ControlListsFolder
		{
			get { return Path.Combine(Path.Combine(SuitePath, "Antispam"), "Data") + Path.DirectorySeparatorChar; }
		}

		/// <summary>
		/// Whether personal whitelists and blocklists are enabled. Returns false when the switches
		/// were read, true when reading them failed.
		/// </summary>
		public bool GetWhiteListAndBlackListEnabledStatus(out bool pwblWhitelistEnabled, out bool pwblBlockListEnabled)
		{
			pwblWhitelistEnabled = false;
			pwblBlockListEnabled = false;
			try
			{
				pwblWhitelistEnabled = Self.GetWhiteListInfo().IsPersonalizedWhitelistEnabled;
				pwblBlockListEnabled = Self.GetBlocklistInfo().IsPersonalizedBlocklistEnabled;
				return false;
			}
			catch (Exception ex)
			{
				Log.Error("GetWhiteListAndBlackListEnabledStatus: {0}", ex.Message);
				return true;
			}
		}

		/// <summary>Global whitelist and auto-whitelist entries counted per domain, most entries first.</summary>
		public List<WhitelistBlocklistDomainObj> GetWhiteListAndAutoWhitelistStatistics()
		{
			Dictionary<string, int> perDomain = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			List<string> entries = new List<string>();
			CDBFactory factory = new CDBFactory(SetupType.ConfigurationUI);
			using (CGWL_DBHandler gwl = factory.GetGlobalWhitelistDB())
			using (CAWL_DBHandler awl = factory.GetAutoWhitelistDB())
			{
				if (!gwl.Init(ControlListsFolder) || !awl.Init(ControlListsFolder))
					throw new InvalidOperationException("The control lists could not be opened in " + ControlListsFolder);
				entries.AddRange(gwl.GetAllGlobalWhitelist().Select(e => e.Email));
				entries.AddRange(awl.GetAllAutoWhitelist().Values);
			}
			foreach (string line in entries)
			{
				string entry = line.Trim();
				int at = entry.LastIndexOf('@');
				string domain = (at >= 0 ? entry.Substring(at + 1) : entry).TrimStart('*', '.');
				if (domain.Length == 0)
					continue;
				int count;
				perDomain.TryGetValue(domain, out count);
				perDomain[domain] = count + 1;
			}
			int id = 0;
			return perDomain.OrderByDescending(p => p.Value).ThenBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
				.Select(p => new WhitelistBlocklistDomainObj { Id = ++id, Email = p.Key, EmailType = EmailType.Domain, TotalEntries = p.Value })
				.ToList();
		}

		public ImportStatusObj GetImportStatus(ItemInProgress item)
		{
			return GetImportStatus(item, null);
		}

		/// <summary>Status of the last import of the list (of the content filtering rule ruleid); Idle when none ran.</summary>
		public ImportStatusObj GetImportStatus(ItemInProgress type, string ruleid)
		{
			lock (_imports)
			{
				ImportStatusObj status;
				if (_imports.TryGetValue(ImportKey(type, ruleid), out status))
					return new ImportStatusObj(status.CurrentStatus, status.ProcessedItems, status.NumberOflines);
				return new ImportStatusObj();
			}
		}

		public bool ImportAntiPhisingKeywordList(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.AntiPhishingKeyword, null, streamArray, extension, rows =>
			{
				PhishingObj phishing = Self.GetPhishingInfo();
				foreach (ImportRow row in rows)
				{
					if (!phishing.Keywords.Contains(row.Entry, StringComparer.OrdinalIgnoreCase))
						phishing.Keywords.Add(row.Entry);
				}
				Self.SetPhishingInfo(phishing);
			});
		}

		public bool ImportContentCheckSubjectList(byte[] streamArray, string parentId, int records, string extension)
		{
			return StartImport(ItemInProgress.ContentCheckSubjectList, parentId, streamArray, extension,
				rows => ImportContentCheck("tb_contcheck_subject_list", parentId, records, rows));
		}

		public bool ImportContentCheckBodyList(byte[] streamArray, string parentId, int records, string extension)
		{
			return StartImport(ItemInProgress.ContentCheckBodyList, parentId, streamArray, extension,
				rows => ImportContentCheck("tb_contcheck_body_list", parentId, records, rows));
		}

		public bool ImportSpamContentCheckSubjectList(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.SpamContentCheckSubjectList, null, streamArray, extension,
				rows => ImportKeyConditions(cfg => cfg.SpamKeywordChecking.SubjectConditions, rows));
		}

		public bool ImportSpamContentCheckBodyList(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.SpamContentCheckBodyList, null, streamArray, extension,
				rows => ImportKeyConditions(cfg => cfg.SpamKeywordChecking.BodyConditions, rows));
		}

		public bool ImportBlockList(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.Blocklist, null, streamArray, extension,
				rows => ImportGlobalList(new CDBFactory(SetupType.ConfigurationUI).GetGlobalBlacklistDB(), rows, (row, type) => new GlobalBlacklist(row.Entry, type, row.Description)));
		}

		public bool ImportWhiteList(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.Whitelist, null, streamArray, extension,
				rows => ImportGlobalList(new CDBFactory(SetupType.ConfigurationUI).GetGlobalWhitelistDB(), rows, (row, type) => new GlobalWhitelist(row.Entry, type, row.Description)));
		}

		public bool ImportWhiteListBodyKeyword(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.WhitelistBodyKeyword, null, streamArray, extension,
				rows => ImportKeyConditions(cfg => cfg.GlobalKeywordWhitelist.BodyConditions, rows));
		}

		public bool ImportWhiteListSubjectKeyword(byte[] streamArray, string extension)
		{
			return StartImport(ItemInProgress.WhitelistSubjectKeyword, null, streamArray, extension,
				rows => ImportKeyConditions(cfg => cfg.GlobalKeywordWhitelist.SubjectConditions, rows));
		}

		/// <summary>Personal blocklist of the user (SID), kept by the control lists library (PWLBL.sdf).</summary>
		public bool ImportPersonalBlocklist(byte[] streamArray, string SID)
		{
			return StartImport(ItemInProgress.PersonalBlocklist, SID, streamArray, "xml", rows => PersonalListStore(SID, rows, true));
		}

		/// <summary>Personal whitelist of the user (SID); see ImportPersonalBlocklist.</summary>
		public bool ImportPersonalWhitelist(byte[] streamArray, string SID)
		{
			return StartImport(ItemInProgress.PersonalWhitelist, SID, streamArray, "xml", rows => PersonalListStore(SID, rows, false));
		}

		private static void PersonalListStore(string sid, List<ImportRow> rows, bool blocklist)
		{
			CDBFactory factory = new CDBFactory(SetupType.ConfigurationUI);
			CPBL_DBHandler pbl = blocklist ? factory.GetPersonalBlacklistDB() : null;
			CPWL_DBHandler pwl = blocklist ? null : factory.GetPersonalWhitelistDB();
			if (!(blocklist ? pbl.Init(ControlListsFolder) : pwl.Init(ControlListsFolder)))
				throw new InvalidOperationException("The personal lists could not be opened in " + ControlListsFolder);
			try
			{
				string[] entries = rows.Select(r => r.Entry).ToArray();
				int added;
				if (!(blocklist ? pbl.Add(sid, entries, out added) : pwl.Add(sid, entries, out added)))
					throw new InvalidOperationException("The personal list of " + sid + " could not be stored.");
			}
			finally
			{
				if (blocklist)
					pbl.UnInit();
				else
					pwl.UnInit();
			}
		}

		public AntiSpoofingObj GetAntiSpoofing()
		{
			AntiSpoofingObj result = new AntiSpoofingObj();
			result.Ips = new List<IpPermiterServer>();
			result.DeletedIps = new List<int>();
			using (IConfiguration cfg = OpenConfiguration())
			{
				AntispoofingSettings settings = cfg.Antispoofing;
				result.IsEnabled = settings.Enabled;
				result.IsPermServerEnabled = settings.UsePerimeterList;
				result.IsAllowAuthenticatedConnections = settings.AllowAuthConnections;
				using (OleDbCommand cmd = cfg.GetAntispamConfDb().CreateCommand())
				{
					cmd.CommandText = "SELECT [id], [ip], [description] FROM [antispoofing_ip_list]";
					using (OleDbDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
							result.Ips.Add(new IpPermiterServer { Id = Convert.ToInt32(reader[0]), IpAddress = Convert.ToString(reader[1]), Description = Convert.ToString(reader[2]) });
					}
				}
			}
			result.RunningInSmtpMode = IsUsingGFIMESMTP();
			return result;
		}

		/// <summary>Saves the switches, adds the new addresses (Id 0) and removes DeletedIps.</summary>
		public void SaveAntiSpoofing(AntiSpoofingObj newInformation)
		{
			if (newInformation == null)
				throw new ArgumentNullException("newInformation");
			using (IConfiguration cfg = OpenConfiguration())
			{
				AntispoofingSettings settings = cfg.Antispoofing;
				settings.Enabled = newInformation.IsEnabled;
				settings.UsePerimeterList = newInformation.IsPermServerEnabled;
				settings.AllowAuthConnections = newInformation.IsAllowAuthenticatedConnections;

				OleDbConnection db = cfg.GetAntispamConfDb();
				if (newInformation.DeletedIps != null)
				{
					foreach (int id in newInformation.DeletedIps)
					{
						using (OleDbCommand cmd = db.CreateCommand())
						{
							cmd.CommandText = "DELETE FROM [antispoofing_ip_list] WHERE [id] = ?";
							cmd.Parameters.Add("?", OleDbType.Integer).Value = id;
							cmd.ExecuteNonQuery();
						}
					}
				}
				if (newInformation.Ips != null)
				{
					foreach (IpPermiterServer ip in newInformation.Ips.Where(i => i.Id == 0 && !string.IsNullOrEmpty(i.IpAddress)))
					{
						using (OleDbCommand cmd = db.CreateCommand())
						{
							cmd.CommandText = "INSERT INTO [antispoofing_ip_list]([ip], [description]) VALUES (?, ?)";
							cmd.Parameters.Add("?", OleDbType.VarChar).Value = ip.IpAddress.Trim();
							cmd.Parameters.Add("?", OleDbType.VarChar).Value = ip.Description ?? string.Empty;
							cmd.ExecuteNonQuery();
						}
					}
				}
			}
			AntiSpamWriteRefresh();
		}

		public UpdateResults AddWhiteListSubjectKeyword(string itemsToAdd)
		{
			return ChangeKeywordWhitelist("kwhitesubject", itemsToAdd, true);
		}

		public UpdateResults DeleteWhiteListSubjectKeyword(string itemsToDelete)
		{
			return ChangeKeywordWhitelist("kwhitesubject", itemsToDelete, false);
		}

		public UpdateResults AddWhiteListBodyKeyword(string itemsToAdd)
		{
			return ChangeKeywordWhitelist("kwhitebody", itemsToAdd, true);
		}

		public UpdateResults DeleteWhiteListBodyKeyword(string itemsToDelete)
		{
			return ChangeKeywordWhitelist("kwhitebody", itemsToDelete, false);
		}

		public UpdateResults AddContentCheckBodyList(List<ContCheckSubBodyObj> itemsToAdd)
		{
			return AddContentCheck("tb_contcheck_body_list", itemsToAdd);
		}

		public UpdateResults DeleteContentCheckBodyList(List<ContCheckSubBodyObj> itemsToDelete)
		{
			return DeleteContentCheck("tb_contcheck_body_list", itemsToDelete);
		}

		public UpdateResults DeleteContentCheckSubjectList(List<ContCheckSubBodyObj> itemsToDelete)
		{
			return DeleteContentCheck("tb_contcheck_subject_list", itemsToDelete);
		}

		public UpdateResults AddContentCheckSubjectList(List<ContCheckSubBodyObj> itemsToAdd)
		{
			return AddContentCheck("tb_contcheck_subject_list", itemsToAdd);
		}

		/// <summary>Raises the anti-spam refresh counter (HKLM &lt;antispamkey&gt;\Engines\ENGCFG, Refresh) that the engines watch.</summary>
		public void AntiSpamWriteRefresh()
		{
			try
			{
				string antispamKey = RegistryKeyIniAlsoInProgramFolder("antispamkey");
				if (string.IsNullOrEmpty(antispamKey))
					throw new InvalidOperationException("registrykey.ini names no antispamkey");
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(antispamKey.TrimEnd('\\') + "\\Engines\\ENGCFG"))
				{
					int refresh = Convert.ToInt32(key.GetValue("Refresh", 0));
					key.SetValue("Refresh", unchecked(refresh + 1), RegistryValueKind.DWord);
				}
			}
			catch (Exception ex)
			{
				Log.Error("AntiSpamWriteRefresh: {0}", ex.Message);
			}
		}

		private static UpdateResults ChangeKeywordWhitelist(string table, string keyword, bool add)
		{
			if (string.IsNullOrEmpty(keyword) || keyword.Trim().Length == 0)
				return UpdateResults.Failed;
			keyword = keyword.Trim();
			try
			{
				using (IConfiguration cfg = OpenConfiguration())
				{
					OleDbConnection db = cfg.GetAntispamConfDb();
					int existing;
					using (OleDbCommand cmd = db.CreateCommand())
					{
						cmd.CommandText = "SELECT COUNT(*) FROM [" + table + "] WHERE [word] = ?";
						cmd.Parameters.Add("?", OleDbType.VarChar).Value = keyword;
						existing = Convert.ToInt32(cmd.ExecuteScalar());
					}
					if (add && existing > 0)
						return UpdateResults.AlreadyInList;
					if (!add && existing == 0)
						return UpdateResults.ItemNotFound;
					using (OleDbCommand cmd = db.CreateCommand())
					{
						cmd.CommandText = add ? "INSERT INTO [" + table + "]([word]) VALUES (?)" : "DELETE FROM [" + table + "] WHERE [word] = ?";
						cmd.Parameters.Add("?", OleDbType.VarChar).Value = keyword;
						cmd.ExecuteNonQuery();
					}
				}
				return add ? UpdateResults.Added : UpdateResults.Deleted;
			}
			catch (Exception ex)
			{
				Log.Error("{0} keyword whitelist ({1}): {2}", add ? "Adding to" : "Deleting from", table, ex.Message);
				return UpdateResults.Failed;
			}
		}

		/// <summary>Adds the conditions of a content filtering rule; AlreadyInList when one was there already.</summary>
		private static UpdateResults AddContentCheck(string table, List<ContCheckSubBodyObj> items)
		{
			if (items == null || items.Count == 0)
				return UpdateResults.Failed;
			try
			{
				int already = 0;
				using (IConfiguration cfg = OpenConfiguration())
				{
					OleDbConnection db = cfg.GetMalwareConfDb();
					foreach (ContCheckSubBodyObj item in items)
					{
						if (ContentCheckExists(db, table, item))
						{
							already++;
							continue;
						}
						using (OleDbCommand cmd = db.CreateCommand())
						{
							cmd.CommandText = "INSERT INTO [" + table + "] ([parent_id], [words], [operand]) VALUES (?, ?, ?)";
							cmd.Parameters.Add("?", OleDbType.VarChar).Value = item.ParentId;
							cmd.Parameters.Add("?", OleDbType.VarChar).Value = item.Word;
							cmd.Parameters.Add("?", OleDbType.UnsignedInt).Value = uint.Parse(item.Operand);
							cmd.ExecuteNonQuery();
						}
					}
				}
				if (already == 0)
					return UpdateResults.Success;
				return already == items.Count ? UpdateResults.AlreadyInList : UpdateResults.SomeAlreadyInList;
			}
			catch (Exception ex)
			{
				Log.Error("Adding content filtering conditions ({0}): {1}", table, ex.Message);
				return UpdateResults.Failed;
			}
		}

		private static UpdateResults DeleteContentCheck(string table, List<ContCheckSubBodyObj> items)
		{
			if (items == null || items.Count == 0)
				return UpdateResults.Failed;
			try
			{
				int deleted = 0;
				using (IConfiguration cfg = OpenConfiguration())
				{
					OleDbConnection db = cfg.GetMalwareConfDb();
					foreach (ContCheckSubBodyObj item in items)
					{
						using (OleDbCommand cmd = db.CreateCommand())
						{
							cmd.CommandText = "DELETE FROM [" + table + "] WHERE [parent_id] = ? AND [words] = ? AND [operand] = ?";
							cmd.Parameters.Add("?", OleDbType.VarChar).Value = item.ParentId;
							cmd.Parameters.Add("?", OleDbType.VarChar).Value = item.Word;
							cmd.Parameters.Add("?", OleDbType.UnsignedInt).Value = uint.Parse(item.Operand);
							deleted += cmd.ExecuteNonQuery() > 0 ? 1 : 0;
						}
					}
				}
				if (deleted == 0)
					return UpdateResults.ItemNotFound;
				return deleted == items.Count ? UpdateResults.Success : UpdateResults.NotAllDeleted;
			}
			catch (Exception ex)
			{
				Log.Error("Deleting content filtering conditions ({0}): {1}", table, ex.Message);
				return UpdateResults.Failed;
			}
		}

		private static bool ContentCheckExists(OleDbConnection db, string table, ContCheckSubBodyObj item)
		{
			using (OleDbCommand cmd = db.CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM [" + table + "] WHERE [parent_id] = ? AND [words] = ?";
				cmd.Parameters.Add("?", OleDbType.VarChar).Value = item.ParentId;
				cmd.Parameters.Add("?", OleDbType.VarChar).Value = item.Word;
				return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
			}
		}

		private static void ImportContentCheck(string table, string parentId, int records, List<ImportRow> rows)
		{
			int start = records;
			List<ContCheckSubBodyObj> items = new List<ContCheckSubBodyObj>();
			foreach (ImportRow row in rows)
				items.AddRange(ParseCondition(row.Entry, parentId, ref start));
			if (AddContentCheck(table, items) == UpdateResults.Failed)
				throw new InvalidOperationException("The conditions could not be stored.");
		}

		/// <summary>
		/// A condition "a AND b OR NOT c" as the content filtering page stores it: one row per word,
		/// the operand holding the operator, the first/last flags and the word's position.
		/// </summary>
		private static List<ContCheckSubBodyObj> ParseCondition(string condition, string parentId, ref int start)
		{
			List<ContCheckSubBodyObj> result = new List<ContCheckSubBodyObj>();
			string marked = condition.Replace(" AND NOT ", "\x04").Replace(" OR NOT ", "\x05").Replace(" OR ", "\x03").Replace(" AND ", "\x02");
			string[] words = marked.Split('\x02', '\x03', '\x04', '\x05');
			if (words.Length == 1)
			{
				result.Add(new ContCheckSubBodyObj(parentId, condition, start.ToString()));
				start++;
				return result;
			}
			int pos = words[0].Length;
			for (int i = 0; i < words.Length; i++)
			{
				int operand = 536870912;
				if (i > 0)
				{
					switch (marked[pos])
					{
						case '\x02': operand = 16777216; break;
						case '\x03': operand = 0; break;
						case '\x04': operand = 1090519040; break;
						case '\x05': operand = 1073741824; break;
					}
					pos += 1 + words[i].Length;
				}
				if (i == words.Length - 1)
					operand += 268435456;
				result.Add(new ContCheckSubBodyObj(parentId, words[i], (operand + start).ToString()));
				start++;
			}
			return result;
		}

		/// <summary>Adds each row as a condition ("a AND b", "a OR b") to a keyword list of the configuration.</summary>
		private static void ImportKeyConditions(Func<IConfiguration, ConditionsCollectionBase> list, List<ImportRow> rows)
		{
			using (IConfiguration cfg = OpenConfiguration())
			using (ConditionsCollectionBase conditions = list(cfg))
			{
				conditions.Any();
				foreach (ImportRow row in rows)
				{
					string[] ands = row.Entry.Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries);
					string[] firstOrs = ands[0].Split(new[] { " OR " }, StringSplitOptions.RemoveEmptyEntries);
					KeyCheckConditionBuilder builder = conditions.AddCondition(firstOrs[0].Trim());
					foreach (string or in firstOrs.Skip(1))
						builder.Or(or.Trim());
					foreach (string and in ands.Skip(1))
						builder.And(and.Trim());
					builder.Save();
				}
			}
		}

		/// <summary>Adds the rows to a global list of ControlLists.sdf (a row already there gets the new description).</summary>
		private static void ImportGlobalList<T>(CGlobalList_DBHandler<T> db, List<ImportRow> rows, Func<ImportRow, EmailType, T> entry) where T : class
		{
			using (db)
			{
				if (!db.Init(ControlListsFolder))
					throw new InvalidOperationException("The control lists could not be opened in " + ControlListsFolder);
				List<T> entries = rows.ConvertAll(row =>
				{
					EmailAddressFilterLevel level = row.Type.HasValue && Enum.IsDefined(typeof(EmailAddressFilterLevel), row.Type.Value)
						? (EmailAddressFilterLevel)row.Type.Value : EmailAddressFilterLevel.From;
					return entry(row, (EmailType)(int)level);
				});
				if (!db.AddOrUpdate(entries))
					throw new InvalidOperationException("The list could not be stored.");
			}
		}

		private static string ImportKey(ItemInProgress item, string ruleId)
		{
			return string.IsNullOrEmpty(ruleId) ? item.ToString() : item + "|" + ruleId;
		}

		/// <summary>
		/// Starts an import in the background: the rows of the file are read, then stored by the
		/// given action; the status moves Progress → Done or Failed. False when the file is empty
		/// (FileNotFound), of another type (InvalidFileType) or an import of the list still runs.
		/// </summary>
		private static bool StartImport(ItemInProgress item, string ruleId, byte[] data, string extension, Action<List<ImportRow>> store)
		{
			string key = ImportKey(item, ruleId);
			lock (_imports)
			{
				ImportStatusObj current;
				if (_imports.TryGetValue(key, out current) && current.CurrentStatus == ImportStatus.Progress)
					return false;
				if (data == null || data.Length == 0)
				{
					_imports[key] = new ImportStatusObj(ImportStatus.FileNotFound);
					return false;
				}
				string ext = (extension ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();
				if (ext != "xml" && ext != "txt")
				{
					_imports[key] = new ImportStatusObj(ImportStatus.InvalidFileType);
					return false;
				}
				_imports[key] = new ImportStatusObj(ImportStatus.Progress);
			}

			string fileType = extension.Trim().TrimStart('.').ToLowerInvariant();
			ThreadPool.QueueUserWorkItem(delegate
			{
				ImportStatusObj final;
				try
				{
					List<ImportRow> rows = ReadImportRows(data, fileType);
					store(rows);
					final = new ImportStatusObj(ImportStatus.Done, rows.Count, rows.Count);
				}
				catch (Exception ex)
				{
					Log.Error("Import of {0}: {1}", key, ex.Message);
					final = new ImportStatusObj(ImportStatus.Failed);
				}
				lock (_imports)
				{
					_imports[key] = final;
				}
			});
			return true;
		}

		private static List<ImportRow> ReadImportRows(byte[] data, string fileType)
		{
			List<ImportRow> rows = new List<ImportRow>();
			if (fileType == "xml")
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				using (MemoryStream ms = new MemoryStream(data))
					doc.Load(ms);
				foreach (XmlElement row in doc.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "row"))
				{
					string entry = row.GetAttribute("entry").Trim();
					if (entry.Length == 0)
						continue;
					int type;
					rows.Add(new ImportRow
					{
						Entry = entry,
						Description = row.GetAttribute("description"),
						Type = int.TryParse(row.GetAttribute("type"), out type) ? type : (int?)null
					});
				}
			}
			else
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.Trim().Length > 0)
							rows.Add(new ImportRow { Entry = line.Trim() });
					}
				}
			}
			return rows;
		}
	}
}
