/*
 * Writes report entries into the reporting database that Setup names: the message, its server (kept once in
 * aldafen_servers), its sender and recipients (addresses kept once in meces_users) and its threats (reasons kept once
 * in meces_blockreasons), in one transaction per entry. ReportReader reads the oldest entries back (a node sends them to the reporting host)
 * and deletes the ones sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MailEssentials.Logger;
using MEC.Configuration.Base;

namespace MailEssentials.Reporting
{
	/// <summary>What Setup configures: the database to use.</summary>
	public class ReportingSetup
	{
		internal IReportingDataAccessLayerFactory Factory { get; private set; }

		public ReportingSetup UseBackendFactory(IReportingDataAccessLayerFactory factory)
		{
			Factory = factory;
			return this;
		}
	}

	/// <summary>The database part that ReportWriter and ReportReader share.</summary>
	public abstract class ReportingBackendUser
	{
		internal const int SenderType = 2;
		internal const int RecipientType = 1;

		protected IReportingDataAccessLayerFactory Factory;

		/// <summary>Takes the database; throws ReportingSchemaDoesNotMatchException when it lacks the reporting tables.</summary>
		public void Setup(Action<ReportingSetup> configure)
		{
			ReportingSetup setup = new ReportingSetup();
			configure(setup);
			ReportingDataAccessLayerFactory known = setup.Factory as ReportingDataAccessLayerFactory;
			if (known != null)
				known.CheckSchema();
			Factory = setup.Factory;
		}

		protected IReportingDataAccessLayerFactory Backend
		{
			get
			{
				if (Factory == null)
					throw new InvalidOperationException("The reporting back end is not set up");
				return Factory;
			}
		}

		protected string Q(string name)
		{
			return Factory.Quote(name);
		}

		internal static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, params object[] values)
		{
			DbCommand command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			for (int i = 0; i < values.Length; i++)
			{
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@p" + i;
				parameter.Value = values[i] ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}
	}

	public class ReportWriter : ReportingBackendUser
	{
		static readonly ILoggerEx Log = LogManager.GetLogger("Reporting");
		static readonly object WriteLock = new object();

		public void Write(ReportEntry entry)
		{
			Write(new[] { entry });
		}

		public void Write(IEnumerable<ReportEntry> entries)
		{
			IReportingDataAccessLayerFactory backend = Backend;
			lock (WriteLock)
			{
				using (DbConnection connection = backend.OpenConnection())
				{
					foreach (ReportEntry entry in entries)
					{
						using (DbTransaction transaction = connection.BeginTransaction())
						{
							try
							{
								Insert(connection, transaction, entry);
								transaction.Commit();
							}
							catch (DbException ex)
							{
								transaction.Rollback();
								throw new ReportingBackendFailedInsertion("Report entry " + entry.Id + " was not written: " + ex.Message, ex);
							}
						}
						Log.Info("Report entry {0} written", entry.Id);
					}
				}
			}
		}

		void Insert(DbConnection connection, DbTransaction transaction, ReportEntry entry)
		{
			string id = entry.Id.ToString("B").ToUpperInvariant();
			using (DbCommand command = Command(connection, transaction,
				string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
					Q("meces_processed"), Q("uniqueguid"), Q("datetime"), Q("direction"), Q("messageid"), Q("size"), Q("subject")),
				id, entry.ScanDateTime, (int)entry.Direction, Cut(entry.MessageId), (int)Math.Min(entry.Size, int.MaxValue), Cut(entry.Subject)))
				command.ExecuteNonQuery();
			if (!string.IsNullOrEmpty(entry.ServerName))
				IdOf(connection, transaction, ReportingDataAccessLayerFactory.ServersTable, "servername", Cut(entry.ServerName), null);

			if (entry.Sender != null && !string.IsNullOrEmpty(entry.Sender.Address))
				InsertUser(connection, transaction, id, entry.Sender, SenderType);
			foreach (ReportingEmailAddress recipient in entry.Recipients)
			{
				if (recipient != null && !string.IsNullOrEmpty(recipient.Address.Trim()))
					InsertUser(connection, transaction, id, recipient, RecipientType);
			}

			foreach (IThreatInfo threat in entry.Threats)
			{
				int reasonId = IdOf(connection, transaction, "meces_blockreasons", "blockreason", Cut(threat.BlockReason), null);
				if (threat is MalwareThreatInfo)
				{
					using (DbCommand command = Command(connection, transaction,
						string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES (@p0, @p1, @p2, @p3)",
							Q("meces_malware"), Q("uniqueguid"), Q("pluginid"), Q("topthreat"), Q("blockreasonid")),
						id, threat.NativePluginId, threat.IsTopThreat, reasonId))
						command.ExecuteNonQuery();
				}
				else
				{
					using (DbCommand command = Command(connection, transaction,
						string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES (@p0, @p1, @p2)",
							Q("meces_spam"), Q("uniqueguid"), Q("pluginid"), Q("blockreasonid")),
						id, threat.NativePluginId, reasonId))
						command.ExecuteNonQuery();
				}
			}
		}

		void InsertUser(DbConnection connection, DbTransaction transaction, string id, ReportingEmailAddress address, int type)
		{
			int userId = IdOf(connection, transaction, "meces_users", "emailaddress", Cut(address.Address.Trim().ToLowerInvariant()), address.IsLocal);
			using (DbCommand command = Command(connection, transaction,
				string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES (@p0, @p1, @p2)", Q("meces_emailusers"), Q("emailid"), Q("type"), Q("userid")),
				id, type, userId))
				command.ExecuteNonQuery();
		}

		/// <summary>The id of the row holding the value, the row added (next id) when there is none.</summary>
		int IdOf(DbConnection connection, DbTransaction transaction, string table, string column, string value, bool? isLocal)
		{
			using (DbCommand command = Command(connection, transaction,
				string.Format("SELECT {0} FROM {1} WHERE {2} = @p0", Q("id"), Q(table), Q(column)), value ?? string.Empty))
			{
				object found = command.ExecuteScalar();
				if (found != null && found != DBNull.Value)
					return Convert.ToInt32(found);
			}
			int next;
			using (DbCommand command = Command(connection, transaction, string.Format("SELECT MAX({0}) FROM {1}", Q("id"), Q(table))))
			{
				object max = command.ExecuteScalar();
				next = max == null || max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1;
			}
			string sql = isLocal.HasValue
				? string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES (@p0, @p1, @p2)", Q(table), Q("id"), Q(column), Q("islocal"))
				: string.Format("INSERT INTO {0} ({1}, {2}) VALUES (@p0, @p1)", Q(table), Q("id"), Q(column));
			using (DbCommand command = isLocal.HasValue
				? Command(connection, transaction, sql, next, value ?? string.Empty, isLocal.Value)
				: Command(connection, transaction, sql, next, value ?? string.Empty))
				command.ExecuteNonQuery();
			return next;
		}

		static string Cut(string value)
		{
			return value != null && value.Length > 255 ? value.Substring(0, 255) : value;
		}
	}
}
