using System;
using System.Resources;
using System.Security;
using System.Runtime.Serialization;

using LANDETRO.Common;

namespace SelraNix.Exceptions
{
    [Serializable]
    public abstract class ExceptionsBase : LANDETRO.Common.LocalizedException
	{
		#region Construction
		/// <summary>
		/// constructor
		/// </summary>
		public ExceptionsBase() : base() {}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="message">string representing the message to associate with
		/// this exception</param>
		public ExceptionsBase(string message) : base(message) {}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="info">the serialization data</param>
		/// <param name="context">the serialization context</param>
		public ExceptionsBase(SerializationInfo info, StreamingContext context) : base(info, context){}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="message">string representing the message to associate with
		/// this exception</param>
		/// <param name="inner">the inner exception</param>
		public ExceptionsBase(string message, Exception inner) : base(message, inner){}
		#endregion
	}
}
