/*
 * The reporting back end's errors: an entry the database refused (the activity plug-in retries it up to three
 * times from the recovery queue), and a database whose tables are not the reporting schema.
 */
using System;

namespace MailEssentials.Reporting
{
	[Serializable]
	public class ReportingBackendFailedInsertion : Exception
	{
		public ReportingBackendFailedInsertion(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	[Serializable]
	public class ReportingSchemaDoesNotMatchException : Exception
	{
		public ReportingSchemaDoesNotMatchException(string message)
			: base(message)
		{
		}
	}
}
