using System;
using System.Collections;

namespace MEC.NotificationServices
{
	public class NotificationObject : System.IDisposable
	{
		#region private/protected properties
		protected int					_iInstance			= 0;
		protected NotificationSubsystem	_ntfSubsystem		= null;
		#endregion

		#region Constructors
		public NotificationObject()
		{
		}
		#endregion

		#region methods
        /// <summary>
        /// Constructor w/ template url
        /// </summary>
        /// <param name="sUrl">template url</param>
        public NotificationObject(string sUrl)
		{
			NotificationServices service = new NotificationServices();
			_ntfSubsystem = service.GetNotifications();

			if(_ntfSubsystem == null)
			{
				service.Init("");
				_ntfSubsystem = service.GetNotifications();
			}

			_iInstance = _ntfSubsystem.CreateNotification(sUrl);

		}

		public void CreateInstance(string url)
		{
			if(_ntfSubsystem != null)
			{
				_ntfSubsystem.FreeInstance(_iInstance);
			}

			NotificationServices service = new NotificationServices();
			_ntfSubsystem = service.GetNotifications();

			if(_ntfSubsystem == null)
			{
				service.Init("");
				_ntfSubsystem = service.GetNotifications();
			}

			_iInstance = _ntfSubsystem.CreateNotification(url);


		}
		

		public string this[string sHeader]
		{
			get
			{
				return _ntfSubsystem.GetHeader(_iInstance,sHeader);
			}
			set
			{
                _ntfSubsystem.SetHeader(_iInstance, sHeader, value);
			}
		}


		#region ResolveTemplates variations
        /// <summary>
        /// Resolve templates based in the hashtable
        /// </summary>
        /// <param name="dicTagValues">Hash Table</param>
        public void ResolveTemplates(Hashtable dicTagValues)
		{
			_ntfSubsystem.ResolveTemplates(_iInstance,dicTagValues);
		}

        /// <summary>
        /// Resolve templates based on xml data
        /// </summary>
        /// <param name="sXmlData">xml data string</param>
        public void ResolveTemplates(string sXmlData)
		{
			_ntfSubsystem.ResolveTemplates(_iInstance,sXmlData);
		}
		#endregion
		

        #region Add proprty
        /// <summary>
        /// Add property to the notification
        /// </summary>
        /// <param name="propertyName">the name of the property</param>
        /// <param name="propertyValue">value of the property</param>
        public void AddProperty(string propertyName, string propertyValue)
        {
            this._ntfSubsystem.AddProperty(_iInstance, propertyName, propertyValue);
        }
        #endregion 

        #region Submit
        /// <summary>
        /// Submit message
        /// </summary>
        /// <param name="envelope">envelope param</param>
        public void Submit(MessageEnvelope envelope)
		{
			_ntfSubsystem.Submit(_iInstance,envelope);
		}
		#endregion

        #region Attachment class
        /// <summary>
        /// Add an attachment to the notification
        /// </summary>
        /// <param name="sContentType">string with the content type</param>
        /// <param name="sFileName">file name</param>
        public AttachmentObject AddAttachment(string sContentType, string sFileName)
		{
			return new AttachmentObject(_ntfSubsystem, _iInstance, sContentType, sFileName);
		}
		#endregion
	
		/// <summary>
		/// Frees the instance
		/// </summary>
		public void Dispose()
		{
			_ntfSubsystem.FreeInstance(_iInstance);
		}
		#endregion
	}
}
