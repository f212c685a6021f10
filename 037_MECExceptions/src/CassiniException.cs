using System;
using System.Runtime.Serialization;


namespace MEC.Exceptions
{
	/// <summary>
	/// Exception class for use in all Cassini plugin methods.
	/// </summary>
	[Serializable()]
    public class CassiniException : ExceptionsBase
    {
        /// <summary>
        /// Provides prefix for XML keys to localize different errors.
        /// </summary>
        protected string LocalizedPrefix
        {
            get { return "ERROR.Cassini"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CassiniException()
			: base( CassiniErrors.Unknown.ToString())
		{
            strLocalizedID = LocalizedPrefix + '.' + CassiniErrors.Unknown.ToString();
            iEventID       = (int)CassiniErrors.Unknown;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="error">CassiniErrors Enumeration</param>
		public CassiniException( CassiniErrors error )
			: base( error.ToString() )
		{
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID       = (int)error;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="error">CassiniErrors Enumeration</param>
		/// <param name="inner">Inner exception being rethrown</param>
		public CassiniException( CassiniErrors error, Exception inner )
			: base( error.ToString(), inner )
		{
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID       = (int)error;
		}

		/// <summary>
		/// constructor 
		/// </summary>
		public CassiniException(SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}
	}
}
