/*
 * Reads back the oldest report entries of the reporting database (with their threats when asked), for a node
 * that sends them to the reporting host, and deletes those that were sent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using MEC.Configuration.Base;

namespace MailEssentials.Reporting
{
	/// <summary>A report entry as read from the database.</summary>
	public class StoredReportEntry
	{
		public StoredReportEntry(ReportEntry reportEntry)
		{
			ReportEntry = reportEntry;
		}

		public ReportEntry ReportEntry { get; private set; }
	}

	public class ReportReader : ReportingBackendUser, IDisposable
	{
		/// <summary>The count oldest entries by scan time, with their sender, recipients and (withThreats) threats.</summary>
		public List<StoredReportEntry> GetFirstReportEntries(int count, bool withThreats)
		{
			List<StoredReportEntry> entries = new List<StoredReportEntry>();
			using (DbConnection connection = Backend.OpenConnection())
			{
				string first = Q("x") == "[x]" ? "SELECT TOP " + count + " " : "SELECT FIRST " + count + " ";
				using (DbCommand command = Command(connection, null, first + string.Format("{0}, {1}, {2}, {3}, {4}, {5} FROM {6} ORDER BY {1}",
					Q("uniqueguid"), Q("datetime"), Q("direction"), Q("messageid"), Q("size"), Q("subject"), Q("meces_processed"))))
				using (DbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						ReportEntry entry = new ReportEntry
						{
							Id = Guid.Parse(reader.GetString(0)),
							ScanDateTime = reader.GetDateTime(1),
							Direction = (MessageDirection)reader.GetInt32(2),
							MessageId = reader.IsDBNull(3) ? null : reader.GetString(3),
							Size = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
							Subject = reader.IsDBNull(5) ? null : reader.GetString(5)
						};
						entries.Add(new StoredReportEntry(entry));
					}
				}
				foreach (StoredReportEntry stored in entries)
				{
					ReportEntry entry = stored.ReportEntry;
					string id = Key(entry);
					using (DbCommand command = Command(connection, null, string.Format(
						"SELECT u.{0}, u.{1}, e.{2} FROM {3} u, {4} e WHERE u.{5} = e.{6} AND e.{7} = @p0",
						Q("emailaddress"), Q("islocal"), Q("type"), Q("meces_users"), Q("meces_emailusers"), Q("id"), Q("userid"), Q("emailid")), id))
					using (DbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							ReportingEmailAddress address = new ReportingEmailAddress(reader.GetString(0), !reader.IsDBNull(1) && Convert.ToBoolean(reader.GetValue(1)));
							if (reader.GetInt32(2) == SenderType)
								entry.Sender = address;
							else
								entry.Recipients.Add(address);
						}
					}
					if (!withThreats)
						continue;
					using (DbCommand command = Command(connection, null, string.Format(
						"SELECT s.{0}, b.{1} FROM {2} s LEFT JOIN {3} b ON b.{4} = s.{5} WHERE s.{6} = @p0",
						Q("pluginid"), Q("blockreason"), Q("meces_spam"), Q("meces_blockreasons"), Q("id"), Q("blockreasonid"), Q("uniqueguid")), id))
					using (DbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
							entry.Threats.Add(new SpamThreatInfo { NativePluginId = reader.GetInt32(0), BlockReason = reader.IsDBNull(1) ? null : reader.GetString(1), IsTopThreat = true });
					}
					using (DbCommand command = Command(connection, null, string.Format(
						"SELECT m.{0}, b.{1}, m.{2} FROM {3} m LEFT JOIN {4} b ON b.{5} = m.{6} WHERE m.{7} = @p0",
						Q("pluginid"), Q("blockreason"), Q("topthreat"), Q("meces_malware"), Q("meces_blockreasons"), Q("id"), Q("blockreasonid"), Q("uniqueguid")), id))
					using (DbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
							entry.Threats.Add(new MalwareThreatInfo { NativePluginId = reader.GetInt32(0), BlockReason = reader.IsDBNull(1) ? null : reader.GetString(1), IsTopThreat = !reader.IsDBNull(2) && Convert.ToBoolean(reader.GetValue(2)) });
					}
				}
			}
			return entries;
		}

		/// <summary>Deletes the entries (message, its senders and recipients, its threats); addresses and reasons stay.</summary>
		public void DeleteTransferredReportEntries(IEnumerable<StoredReportEntry> entries)
		{
			using (DbConnection connection = Backend.OpenConnection())
			using (DbTransaction transaction = connection.BeginTransaction())
			{
				foreach (string id in entries.Select(e => Key(e.ReportEntry)))
				{
					foreach (string table in new[] { "meces_spam", "meces_malware", "meces_processed" })
					{
						using (DbCommand command = Command(connection, transaction, string.Format("DELETE FROM {0} WHERE {1} = @p0", Q(table), Q("uniqueguid")), id))
							command.ExecuteNonQuery();
					}
					using (DbCommand command = Command(connection, transaction, string.Format("DELETE FROM {0} WHERE {1} = @p0", Q("meces_emailusers"), Q("emailid")), id))
						command.ExecuteNonQuery();
				}
				transaction.Commit();
			}
		}

		static string Key(ReportEntry entry)
		{
			return entry.Id.ToString("B").ToUpperInvariant();
		}

		public void Dispose()
		{
			Factory = null;
		}
	}
}
