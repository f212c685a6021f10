using System;
using System.Runtime.Serialization;
using LANDETRO.Common.Localization;

namespace LANDETRO.Common
{
	/// <summary>
	/// Exception carrying a string ID and an event log ID, set by the derived classes. The
	/// localized message is the string that the ID names in the strings file, else the plain
	/// message.
	/// </summary>
	[Serializable]
	public class LocalizedException : ApplicationException
	{
		protected string strLocalizedID = null;
		protected int iEventID = 0;

		public LocalizedException() { }

		public LocalizedException(string message) : base(message) { }

		public LocalizedException(string message, Exception inner) : base(message, inner) { }

		public LocalizedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			strLocalizedID = info.GetString("strLocalizedID");
			iEventID = info.GetInt32("iEventID");
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("strLocalizedID", strLocalizedID);
			info.AddValue("iEventID", iEventID);
		}

		public virtual string GetLocalizedMessage()
		{
			if (strLocalizedID != null)
			{
				string text = SimpleStrings.Lookup(strLocalizedID);
				if (text != null)
					return text;
			}
			return Message;
		}

		public virtual int GetMessageEventLogID()
		{
			return iEventID;
		}
	}
}
