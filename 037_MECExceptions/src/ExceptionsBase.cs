using System;
using System.Runtime.Serialization;
using LANDETRO.Common;


namespace MEC.Exceptions
{
	/// <summary>
	///		Exceptions base class.
	/// </summary>
	[Serializable()]
	public abstract class ExceptionsBase : LocalizedException
	{
		/// <summary>
		/// constructor
		/// </summary>
		public ExceptionsBase()
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
        /// <param name="message">Message to append to the exception message</param>
		public ExceptionsBase(string message)
			: base(message)
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
        /// <param name="message">Message to append to the exception message</param>
        /// <param name="inner">Inner exception</param>
		public ExceptionsBase(string message, Exception inner)
			: base(message, inner)
		{
		}

		/// <summary>
		/// constructor 
		/// </summary>
		public ExceptionsBase(SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
		}
		
	}
}
