/*
 * Carries a coordinator error with a localisation id of the form "ERROR.Coordinator.<error name>"
 * and an event id equal to the error's enum value. For example, ProcessingFailed gives
 * "ERROR.Coordinator.ProcessingFailed". The parameterless constructor uses Unknown with event id
 * 4201.
 */
using System;
using System.Runtime.Serialization;
using SelraNix.Exceptions;
using MEC.QAS;

namespace SelraNix.ML.QAS
{

	[Serializable]
	public class CoordinatorException : ExceptionsBase
	{
		#region Contructors

		public CoordinatorException() : 
			base(CoordinatorErrorsEnum.Unknown.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + CoordinatorErrorsEnum.Unknown.ToString();
			iEventID = 4201;			
		}

		public CoordinatorException(CoordinatorErrorsEnum error) : 
			base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

		public CoordinatorException(CoordinatorErrorsEnum error, Exception inner) :
			base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + "." + error.ToString();
			iEventID = (int)error;
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Deserialization goes straight to the base constructor; nothing is set here.
		/// </summary>
		public CoordinatorException(SerializationInfo info, StreamingContext ctx) : 
			base(info, ctx)
		{
		}

		/// <summary>
		/// Read inside the constructors to build strLocalizedID.
		/// </summary>
		protected string LocalizedPrefix
		{
			get { return "ERROR.Coordinator";}
		}
		#endregion
	}
}
