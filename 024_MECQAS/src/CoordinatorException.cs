/*
 * Carries a coordinator error to the host's logger. Each constructor uses the error's name as the
 * message, builds a localization ID of "ERROR.Coordinator." plus that name, and uses the error's
 * numeric value as the event ID. The parameterless form uses Unknown with event ID 4201.
 */
using System;
using System.Runtime.Serialization;
using MEC.Exceptions;

namespace MEC.QAS
{
	[Serializable]
	public class CoordinatorException : ExceptionsBase
	{
		protected string LocalizedPrefix
		{
			get { return "ERROR.Coordinator"; }
		}

		public CoordinatorException() : base(CoordinatorErrorsEnum.Unknown.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + CoordinatorErrorsEnum.Unknown.ToString();
			iEventID = 4201;
		}

		public CoordinatorException(CoordinatorErrorsEnum error) : base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

		public CoordinatorException( CoordinatorErrorsEnum error , Exception inner ) : base( error.ToString() , inner )
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}
		/// <summary>
		/// Restores the exception from serialized data through the base class.
		/// </summary>
		public CoordinatorException(SerializationInfo info, StreamingContext ctx) : base(info, ctx) {}
	}
}
