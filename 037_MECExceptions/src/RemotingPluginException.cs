using System;
using System.Runtime.Serialization;


namespace MEC.Exceptions
{
	/// <summary>
	/// Exception class for use in all Remoting plugin methods.
	/// </summary>
	[Serializable()]
    public class RemotingPluginException : ExceptionsBase
    {
        /// <summary>
        /// Provides prefix for XML keys to localize different errors.
        /// </summary>
        protected string LocalizedPrefix
        {
            get { return "ERROR.Remoting"; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RemotingPluginException()
			: base( RemotingErrors.Unknown.ToString() )
		{
            strLocalizedID = LocalizedPrefix + '.' + RemotingErrors.Unknown.ToString();
            iEventID       = (int)RemotingErrors.Unknown;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="error">RemotingErrors Enumeration</param>
		public RemotingPluginException( RemotingErrors error )
			: base( error.ToString() )
		{
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID       = (int)error;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="error">RemotingErrors Enumeration</param>
		/// <param name="inner">Inner exception being rethrown</param>
		public RemotingPluginException( RemotingErrors error, Exception inner )
			: base( error.ToString(), inner )
		{
            strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID       = (int)error;
		}

		public RemotingPluginException(SerializationInfo info, 
			StreamingContext context) 
			: base(info, context)
		{
		}
    }

}
