/*
 * Quarantine store exception whose error code sets both the event id and a localized message key,
 * built from the ERROR.QSS prefix and the code's name.
 */
using System;
using System.Runtime.Serialization;
using MEC.Exceptions;
using LANDETRO.Common;

namespace SelraNix.ML.QSS
{
	[Serializable()]
	public class QssException : ExceptionsBase
	{
		#region Fields...

		/// <summary>
		/// Codes count up from 4101, so an InitFailed exception gets event id 4102 and the
		/// localized id ERROR.QSS.InitFailed.
		/// </summary>
		public enum QssErrors
		{
			Unknown	= 4101,
			InitFailed,
		};

		#endregion
		
		#region Properties...

		protected string LocalizedPrefix
		{
			get { return "ERROR.QSS"; }
		}
		
		#endregion
		
		#region Constructors...

		/// <summary>
		/// Without a code, the base message is the remoting module name and the code is Unknown.
		/// </summary>
		public QssException()
			: base(RemotingErrors.MODULE_QUARANTINESTORESERVER.ToString())
		{
            strLocalizedID = LocalizedPrefix + '.' + QssErrors.Unknown.ToString();
            iEventID = (int)QssErrors.Unknown;
		}

        public QssException(QssErrors error)
			: base(error.ToString())
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
        }

        public QssException(QssErrors error, Exception inner)
			: base(error.ToString(), inner)
        {
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
            iEventID = (int)error;
		}

		public QssException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion
	}
}
