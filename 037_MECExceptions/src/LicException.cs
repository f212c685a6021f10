using System;
using System.Runtime.Serialization;


namespace MEC.Exceptions
{
	/// <summary>
	/// Exception class for use in all MEC licensing methods.
	/// Does not have the ability to throw a generic LicException that directly
	/// just forwards along a message. This is to help protect release product against
	/// spoofing. 
	/// </summary>
	[Serializable()]
    public class LicException : ExceptionsBase
    {
        /// <summary>
        /// Provides prefix for XML keys to localize different errors.
        /// </summary>
        protected string LocalizedPrefix
        {
            get { return "ERROR.Licensing"; }
        }

        /// <summary>
		/// Constructor.
		/// </summary>
		public LicException() : base( LicErrors.Unknown.ToString() )
		{
            strLocalizedID = LocalizedPrefix + '.' + LicErrors.Unknown.ToString();
            iEventID       = (int)LicErrors.Unknown;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
        /// <param name="error">LicErrors Enumeration</param>
		public LicException( LicErrors error ) : base( error.ToString() )
		{
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID       = (int)error;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
        /// <param name="error">LicErrors Enumeration</param>
        /// <param name="inner">Inner exception being rethrown</param>
		public LicException( LicErrors error, Exception inner )
			: base( error.ToString(),  inner )
		{
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID       = (int)error;
		}

		/// <summary>
		/// constructor 
		/// </summary>
		public LicException(SerializationInfo info,
			StreamingContext context) : base(info, context)
		{
		}
	}
}
