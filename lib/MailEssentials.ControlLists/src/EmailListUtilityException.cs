using System;

namespace MailEssentials.ControlLists
{
	/// <summary>Why EmailListUtility refused a change of the global lists.</summary>
	public class EmailListUtilityException : Exception
	{
		public enum EmailListUtilityExceptionCode
		{
			NoError,
			UnknownError,
			EmailOrDomainInvalid,
			EmailNotLocalDomain
		}

		public EmailListUtilityException(string message, EmailListUtilityExceptionCode code)
			: base(message)
		{
			ExceptionCode = code;
		}

		public EmailListUtilityExceptionCode ExceptionCode { get; private set; }
	}

	/// <summary>The entry is neither an address nor a domain.</summary>
	public class EmailOrDomainInvalidException : EmailListUtilityException
	{
		public EmailOrDomainInvalidException(string message)
			: base(message, EmailListUtilityExceptionCode.EmailOrDomainInvalid)
		{
		}
	}

	/// <summary>The address is not of one of the local domains.</summary>
	public class EmailNotLocalDomainException : EmailListUtilityException
	{
		public EmailNotLocalDomainException(string message)
			: base(message, EmailListUtilityExceptionCode.EmailNotLocalDomain)
		{
		}
	}
}
