/*
 * The rows of the reporting tables as the migration tool (033) reads them: a message's addresses
 * (meces_emailusers), its spam and malware threats (meces_spam, meces_malware), and the schema check of a
 * reporting database (the table names of the schema, checked by a checker per database kind).
 */
using System.Data;
using MailEssentials.Logger;

namespace MailEssentials.Reporting.Model
{
	/// <summary>The type column of meces_emailusers: 1 a recipient, 2 the sender (the spellings callers use for the sender).</summary>
	public enum EmailUserType
	{
		Recipient = 1,
		Sender = 2,
		From = Sender, EmailSender = Sender, IISSender = Sender, LDAPAlias = Sender
	}

	public class EmailUserId
	{
		public int UserId { get; set; }
		public string EmailId { get; set; }
	}

	public class EmailUser
	{
		public EmailUserId Id { get; set; }
		public EmailUserType Type { get; set; }
	}

	public class SpamEmailId
	{
		public string EmailId { get; set; }
		public int PluginId { get; set; }
	}

	public class SpamEmail
	{
		public SpamEmailId Id { get; set; }
		public int BlockReasonId { get; set; }
	}

	public class MalwareEmailId
	{
		public string EmailId { get; set; }
		public int PluginId { get; set; }
	}

	public class MalwareEmail
	{
		public MalwareEmailId Id { get; set; }
		public bool IsTopThreat { get; set; }
		public int BlockReasonId { get; set; }
	}
}

namespace MailEssentials.Reporting
{
	/// <summary>Checks that a reporting database holds the tables of the schema, given the database's column list.</summary>
	public abstract class SchemaChecker
	{
		protected static readonly ILoggerEx _log = LogManager.GetLogger("Reporting");

		protected string[] TableNames
		{
			get { return ReportingDataAccessLayerFactory.Tables; }
		}

		/// <summary>The size of a database file in MB.</summary>
		public double GetReportingDBSize(string path)
		{
			return new System.IO.FileInfo(path).Length / (1024.0 * 1024.0);
		}

		/// <summary>dataView: one row per column of the database (table name, column name, type, length).</summary>
		public abstract bool CheckSchema(DataView dataView);
	}
}
