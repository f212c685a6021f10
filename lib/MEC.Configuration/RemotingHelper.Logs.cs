using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// The email processing log of the dashboard: table LOGS of the Firebird database
	/// Data\LOGS.FDB (created by the LogsFDBCreator tool), with the per hour and per day counts
	/// (HOUR_COUNT, DAY_COUNT) computed from it; the POP2Exchange log; releasing log files.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Columns the dashboard may sort on.</summary>
		private static readonly string[] LogSortColumns = { "LOGS.SCANDATETIME", "LOGS.SENDER", "LOGS.RECIPIENT", "LOGS.SUBJECT", "LOGS.ID" };

		private static string LogsDbPath
		{
			get { return Path.Combine(ProductPath, "Data", "LOGS.FDB"); }
		}

		private static FbConnection OpenLogsDb()
		{
			FbConnection connection = new FbConnection(new FbConnectionStringBuilder
			{
				Database = LogsDbPath,
				UserID = "SYSDBA",
				Password = "masterkey",
				ServerType = FbServerType.Embedded,
				Pooling = false,
				ApplicationName = "RemotingHelper" // named, as QuarStoreFB's FbStore says why
			}.ToString());
			connection.Open();
			return connection;
		}

		private static void AddParameter(FbCommand command, string name, object value)
		{
			command.Parameters.AddWithValue(name, value ?? DBNull.Value);
		}

		public void InsertLogItem(EmailLog el)
		{
			if (el == null)
				throw new ArgumentNullException("el");
			using (FbConnection connection = OpenLogsDb())
			using (FbCommand command = connection.CreateCommand())
			{
				command.CommandText = "INSERT INTO LOGS (ID, MESSAGEID, SCANDATETIME, RECEIVEDDATETIME, SENDER, RECIPIENT, SUBJECT, SCANRESULT, SCANDIRECTION, SCANACTION, SCANACTIONCAT, SCANMODULE, GUID, DKIMSIGNED) " +
					"VALUES (GEN_ID(GEN_LOGS_ID, 1), @messageId, @scanDate, @receivedDate, @sender, @recipient, @subject, @scanResult, @scanDirection, @scanAction, @scanActionCat, @scanModule, @guid, @dkim)";
				AddParameter(command, "@messageId", el.MessageId);
				AddParameter(command, "@scanDate", el.ScanDateTime == DateTime.MinValue ? DateTime.Now : el.ScanDateTime);
				AddParameter(command, "@receivedDate", el.ReceivedDateTime == DateTime.MinValue ? DateTime.Now : el.ReceivedDateTime);
				AddParameter(command, "@sender", el.Sender);
				AddParameter(command, "@recipient", el.Recipient);
				AddParameter(command, "@subject", el.Subject);
				AddParameter(command, "@scanResult", (int)el.ScanResult);
				AddParameter(command, "@scanDirection", (int)el.ScanDirection);
				AddParameter(command, "@scanAction", el.ScanAction);
				AddParameter(command, "@scanActionCat", (int)el.ScanActionCat);
				AddParameter(command, "@scanModule", (int)el.ScanModule);
				AddParameter(command, "@guid", el.Guid);
				AddParameter(command, "@dkim", el.IsDkimSigned ? 1 : 0);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>Marks the log entries of the message (its GUID) as DKIM signed.</summary>
		public void MarkLogItemDkimSigned(string uniqueEmailId)
		{
			if (string.IsNullOrEmpty(uniqueEmailId))
				return;
			try
			{
				using (FbConnection connection = OpenLogsDb())
				using (FbCommand command = connection.CreateCommand())
				{
					command.CommandText = "UPDATE LOGS SET DKIMSIGNED = 1 WHERE UPPER(GUID) = @guid";
					AddParameter(command, "@guid", uniqueEmailId.Trim('{', '}').ToUpperInvariant());
					command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				Log.Error("MarkLogItemDkimSigned: {0}", ex.Message);
			}
		}

		/// <summary>One page (numbered from 1) of the log entries that pass the filter.</summary>
		public List<EmailLog> GetFilteredLogs(EmailFilters ef, int pageNumber, int pagerSize, string sortField, string sortFieldOrder)
		{
			List<EmailLog> logs = new List<EmailLog>();
			string orderColumn = LogSortColumns.FirstOrDefault(c => c.Equals(sortField, StringComparison.OrdinalIgnoreCase)) ?? "LOGS.SCANDATETIME";
			string order = "ASC".Equals(sortFieldOrder, StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";
			if (pageNumber < 1)
				pageNumber = 1;
			if (pagerSize < 1)
				pagerSize = 10;

			using (FbConnection connection = OpenLogsDb())
			using (FbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT ID, MESSAGEID, SCANDATETIME, RECEIVEDDATETIME, SENDER, RECIPIENT, SUBJECT, SCANRESULT, SCANDIRECTION, SCANACTION, SCANACTIONCAT, SCANMODULE, GUID, DKIMSIGNED FROM LOGS"
					+ LogsWhere(command, ef)
					+ string.Format(" ORDER BY {0} {1} ROWS {2} TO {3}", orderColumn, order, (pageNumber - 1) * pagerSize + 1, pageNumber * pagerSize);
				using (FbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						logs.Add(ReadLog(reader));
				}
			}
			return logs;
		}

		public int GetFilteredLogsCount(EmailFilters ef)
		{
			using (FbConnection connection = OpenLogsDb())
			using (FbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT COUNT(*) FROM LOGS" + LogsWhere(command, ef);
				return Convert.ToInt32(command.ExecuteScalar());
			}
		}

		/// <summary>
		/// Whether entries were logged since the caller's last load: the newest ID differs from
		/// lastLoadedId; newLastId gets the newest ID (-1 when the log is empty or unreadable).
		/// </summary>
		public bool IsNewLogRecord(int lastLoadedId, out int newLastId)
		{
			newLastId = -1;
			try
			{
				using (FbConnection connection = OpenLogsDb())
				using (FbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT MAX(ID) FROM LOGS";
					object max = command.ExecuteScalar();
					if (max != null && max != DBNull.Value)
						newLastId = Convert.ToInt32(max);
				}
			}
			catch (Exception ex)
			{
				Log.Error("IsNewLogRecord: {0}", ex.Message);
				return false;
			}
			return newLastId != lastLoadedId;
		}

		/// <summary>Recomputes HOUR_COUNT and DAY_COUNT from LOGS (legitimate, malware, content, spam, failed).</summary>
		public void GenerateCountCaches()
		{
			const string counts =
				"SUM(CASE WHEN SCANRESULT = {0} THEN 1 ELSE 0 END), SUM(CASE WHEN SCANRESULT = {1} THEN 1 ELSE 0 END), " +
				"SUM(CASE WHEN SCANRESULT = {2} THEN 1 ELSE 0 END), SUM(CASE WHEN SCANRESULT = {3} THEN 1 ELSE 0 END), " +
				"SUM(CASE WHEN SCANRESULT IN ({4}, {5}, {6}) THEN 1 ELSE 0 END)";
			string sums = string.Format(counts, (int)SCANRESULT.TRUSTED, (int)SCANRESULT.BURIED, (int)SCANRESULT.SUCCEEDED, (int)SCANRESULT.NOTFOUND,
				(int)SCANRESULT.ERROR, (int)SCANRESULT.TIMEOUT, (int)SCANRESULT.CRASHED);
			string hour = "CAST(CAST(SCANDATETIME AS DATE) AS TIMESTAMP) + EXTRACT(HOUR FROM SCANDATETIME) / 24.0000";
			string day = "CAST(CAST(SCANDATETIME AS DATE) AS TIMESTAMP)";

			using (FbConnection connection = OpenLogsDb())
			using (FbTransaction transaction = connection.BeginTransaction())
			{
				foreach (string sql in new[]
				{
					"DELETE FROM \"HOUR_COUNT\"",
					"INSERT INTO \"HOUR_COUNT\" (\"Hour\", \"Legitimate_Count\", \"Malware_Count\", \"Content_Count\", \"Spam_Count\", \"Failed_Count\") SELECT " + hour + ", " + sums + " FROM LOGS GROUP BY 1",
					"DELETE FROM \"DAY_COUNT\"",
					"INSERT INTO \"DAY_COUNT\" (\"Day\", \"Legitimate_Count\", \"Malware_Count\", \"Content_Count\", \"Spam_Count\", \"Failed_Count\") SELECT " + day + ", " + sums + " FROM LOGS GROUP BY 1"
				})
				{
					using (FbCommand command = new FbCommand(sql, connection, transaction))
						command.ExecuteNonQuery();
				}
				transaction.Commit();
			}
		}

		/// <summary>The last lines of the newest POP2Exchange log (Logs\pop2exchange*.log of the product folder).</summary>
		public List<string> GetPOP2ExchangeLogs()
		{
			const int maxLines = 100;
			List<string> lines = new List<string>();
			string logDir = LogFolder;
			if (!Directory.Exists(logDir))
				return lines;
			FileInfo newest = new DirectoryInfo(logDir).GetFiles("pop2exchange*.log").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
			if (newest == null)
				return lines;
			using (FileStream fs = new FileStream(newest.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (StreamReader reader = new StreamReader(fs))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					lines.Add(line);
					if (lines.Count > maxLines)
						lines.RemoveAt(0);
				}
			}
			return lines;
		}

		/// <summary>
		/// Closes the trace listeners of this process that write to the log file, then deletes it
		/// from the product's Logs folder. Only a bare file name is taken.
		/// </summary>
		public bool ReleaseAndDeleteLogFile(string logFileName)
		{
			if (string.IsNullOrEmpty(logFileName) || logFileName != Path.GetFileName(logFileName) || logFileName.Contains(".."))
			{
				Log.Error("ReleaseAndDeleteLogFile: not a log file name: {0}", logFileName);
				return false;
			}
			string path = Path.Combine(LogFolder, logFileName);
			try
			{
				foreach (TraceListener listener in Trace.Listeners.Cast<TraceListener>().ToList())
				{
					TextWriterTraceListener writerListener = listener as TextWriterTraceListener;
					StreamWriter writer = writerListener == null ? null : writerListener.Writer as StreamWriter;
					FileStream stream = writer == null ? null : writer.BaseStream as FileStream;
					if (stream != null && string.Equals(Path.GetFullPath(stream.Name), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
					{
						Trace.Listeners.Remove(listener);
						listener.Close();
					}
				}
				if (!File.Exists(path))
					return false;
				File.Delete(path);
				Log.Info("ReleaseAndDeleteLogFile: {0} deleted", path);
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("ReleaseAndDeleteLogFile: {0} - {1}", path, ex.Message);
				return false;
			}
		}

		/// <summary>The product's Logs folder.</summary>
		private static string LogFolder
		{
			get { return Path.Combine(ProductPath, "Logs"); }
		}

		/// <summary>WHERE clause of a dashboard filter, its values added as parameters of the command.</summary>
		private static string LogsWhere(FbCommand command, EmailFilters ef)
		{
			if (ef == null)
				return string.Empty;
			List<string> conditions = new List<string>();
			if (ef.ScanDateFrom != DateTime.MinValue)
			{
				conditions.Add("SCANDATETIME >= @from");
				AddParameter(command, "@from", ef.ScanDateFrom);
			}
			if (ef.ScanDateTo != DateTime.MinValue)
			{
				conditions.Add("SCANDATETIME <= @to");
				AddParameter(command, "@to", ef.ScanDateTo);
			}
			if (ef.Sender.Length > 0)
			{
				conditions.Add("UPPER(SENDER) LIKE @sender");
				AddParameter(command, "@sender", "%" + ef.Sender + "%");
			}
			if (ef.Recipient.Length > 0)
			{
				conditions.Add("UPPER(RECIPIENT) LIKE @recipient");
				AddParameter(command, "@recipient", "%" + ef.Recipient + "%");
			}
			if (ef.Subject.Length > 0)
			{
				conditions.Add("UPPER(SUBJECT) LIKE @subject");
				AddParameter(command, "@subject", "%" + ef.Subject + "%");
			}
			if (ef.ActionCat >= 0)
			{
				conditions.Add("SCANACTIONCAT = @actionCat");
				AddParameter(command, "@actionCat", ef.ActionCat);
			}
			if (ef.Modules.Length > 0)
			{
				List<string> names = new List<string>();
				for (int i = 0; i < ef.Modules.Length; i++)
				{
					names.Add("@module" + i);
					AddParameter(command, "@module" + i, ef.Modules[i]);
				}
				conditions.Add("SCANMODULE IN (" + string.Join(", ", names) + ")");
			}
			return conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
		}

		private static EmailLog ReadLog(FbDataReader reader)
		{
			EmailLog log = new EmailLog();
			log.Id = reader.GetInt32(0);
			log.MessageId = reader.IsDBNull(1) ? null : reader.GetString(1);
			log.ScanDateTime = reader.GetDateTime(2);
			log.ReceivedDateTime = reader.GetDateTime(3);
			log.Sender = reader.GetString(4);
			log.Recipient = reader.GetString(5);
			log.Subject = reader.GetString(6);
			log.ScanResult = (SCANRESULT)reader.GetInt32(7);
			log.ScanDirection = (SCANDIRECTION)reader.GetInt32(8);
			log.ScanAction = reader.IsDBNull(9) ? -1 : reader.GetInt32(9);
			log.ScanActionCat = reader.IsDBNull(10) ? SCANACTIONCAT.OK : (SCANACTIONCAT)reader.GetInt32(10);
			log.ScanModule = (SCANMODULE)reader.GetInt32(11);
			log.Guid = reader.IsDBNull(12) ? null : reader.GetString(12);
			log.IsDkimSigned = !reader.IsDBNull(13) && reader.GetInt16(13) != 0;
			log.OpenEmailURL = "DashboardItemPreview.aspx?Id=" + log.Id;
			return log;
		}
	}
}
