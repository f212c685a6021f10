using System;
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace ML.Exceptions
{
	/// <summary>
	/// Localized exception raised by the remoting plugin.
	/// </summary>
	[Serializable]
	public class RemotingPluginException : LocalizedException
	{
		protected string LocalizedPrefix
		{
			get
			{
				return "ERROR.Remoting";
			}
		}

		public RemotingPluginException()
			: base(RemotingError.Unknown.ToString())
		{
			strLocalizedID = LocalizedPrefix + '.' + RemotingError.Unknown.ToString();
			iEventID = 6101;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="error"></param>
		public RemotingPluginException(RemotingError error)
			: base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID = (int)error;
		}

		public RemotingPluginException(String error)
			: base(error.ToString())
		{
			strLocalizedID = LocalizedPrefix + '.' + error;
			iEventID = 6101;
		}


		public RemotingPluginException(String error, Exception inner)
			: base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + '.' + error;
			iEventID = 6101;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="error"></param>
		/// <param name="inner"></param>
		public RemotingPluginException(RemotingError error, Exception inner)
			: base(error.ToString(), inner)
		{
			strLocalizedID = LocalizedPrefix + '.' + error.ToString();
			iEventID = (int)error;
		}

		/// <summary>  
		/// Constructor needed for serialization
		/// when exception propagates from a remoting server to the client. 
		/// </summary>  
		/// <param name="info"></param> 
		/// <param name="context"></param> 
		public RemotingPluginException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
