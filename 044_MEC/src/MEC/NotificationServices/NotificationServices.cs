using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using MEC.Configuration.Base;
using MEC.NotificationServices;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.NotificationServices
{
	public class NotificationServices : MarshalByRefObject, ML.Remoting.IRemotingComponent, INotificationServices
	{
		// Global (interace has to be declared like this)
		#region Globals
		protected string _cat = "Notification Services";
		#endregion
		
		#region Members
		protected NotificationSubsystem _Notifications;
		protected MessagingSubsystem _Messaging;
		#endregion

		#region Construction
		public NotificationServices ()
		{
			lock(_classLock)
			{
				if( _instance == null )
				{
					_instance = this;
				}
			}
		}
		#endregion

        internal string _sDataPath;						// path to data folder
        internal string _sProductPath;					// Product's path
        private string _sTemplatesPath;					// Path to template files

        internal PickupSMLib.PickupSubmitter pickupSM;              // Send the notifications over with this.
        internal IntPtr _mimeCtx = IntPtr.Zero;				// MIME module context
        internal static NotificationServices _NS;			// Store a reference of self to be able access this object from internal classes


        public string TemplatesPath
        {
            get { return _sTemplatesPath; }
        }

		// Returns singleton instance of the service
		private static object _classLock = typeof(NotificationServices);
		private static INotificationServices _instance;	// singleton instance
		public static INotificationServices CreateInstance()
		{
			lock(_classLock)
			{
				if( _instance == null )
				{
					_instance = new NotificationServices();
				}
			}
			return _instance;
		}


		#region MarshalByRefObject methods

        // InitializeLifetimeService is disabled by preventing a lease
        // from being created for this object.
        public override object InitializeLifetimeService()
        {
            return null;
        }
		#endregion

		#region Get sub parts
		public NotificationSubsystem GetNotifications()
		{
			return _Notifications;
		}
		public MessagingSubsystem GetMessaging()
		{
			return _Messaging;
		}
		#endregion

		#region IRemotingComponent Members
		public bool Init(string ConfigDir)
		{
			Trace.WriteLine("Notification services initializing...", _cat);
			_sDataPath = ConfigDir;
			// location of the executable
			try
			{
				_sProductPath = Path.GetFullPath(System.Configuration.ConfigurationSettings.AppSettings["ProductPath"]);
			}
			catch(Exception)
			{
				_sProductPath = Directory.GetCurrentDirectory();
			}

			// location of the templates
			try
			{
				_sTemplatesPath = Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["TemplatePath"]);
			}
			catch(Exception)
			{
				_sTemplatesPath = Path.Combine(_sProductPath, "Templates");
			}

			try
			{
                // Init the core message services
				MailEssentials.Utilities.NativeWrappers.Mime.MimeFactory.InitW(Path.GetFullPath(System.Configuration.ConfigurationManager.AppSettings["TempPath"]), ref _mimeCtx);
				_NS = this;

				Trace.WriteLine("Initializing subsystems...", _cat);
				Trace.WriteLine(string.Format("ProductPath[{0}]; TemplatesPath[{1}]",_sProductPath,_sTemplatesPath), _cat);

				// Messaging subsystem
				_Messaging = new MessagingSubsystem(this);
				Trace.WriteLine("Messaging subsystem...ok", _cat);

				// Notifications subsystem
				_Notifications = new NotificationSubsystem(this); 
				Trace.WriteLine("Notifications subsystem...ok", _cat);

                // Lets get the RegKey that exists in our ini from our installation.
                string regKey = null;
                StringBuilder sfsmProps = new StringBuilder(1024);
                GetPrivateProfileString ("registrykey", "antispamkey", null, sfsmProps, 1024, Path.Combine (_sProductPath, "registrykey.ini"));
                regKey = sfsmProps.ToString();

				object regkeyObj = regKey.ToString() ;
                Trace.WriteLine("RegKey..." + regkeyObj.ToString() , _cat);

                // True = Bool
				object initRemotingObj = (uint) 1;

                // IPropertyBag (or whatever a new bag is)
                PickupSMLib.IPropertyBag bagPropHolder = null;
                uint retcode =  PickupSMLib.Utility.CreatePropertyHolder(out bagPropHolder);
                Trace.WriteLine("CreatePropHolder..." + retcode.ToString () , _cat);

                // Set the submitter's config props
                bagPropHolder.Write ("http://schemas.landetro.com/selranix/psm/config/regroot", ref regkeyObj);
                bagPropHolder.Write ("http://schemas.landetro.com/selranix/psm/config/initremoting", ref initRemotingObj);
                pickupSM = new PickupSMLib.PickupSubmitterClass() ;
                pickupSM.Init(bagPropHolder);

                //
                // Load in the event log config.
                //

                if (EventLogConfigs == null)
                {
                    try
                    {
                        string settingsDir = ConfigurationManager.AppSettings["SettingsDir"];
                        string filename = Path.Combine(settingsDir, "EventLogConfig.xml");
                        using (FileStream fs = new FileStream(filename, FileMode.Open))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(List<EventLogConfig>));

                            EventLogConfigs = (List<EventLogConfig>) serializer.Deserialize(fs);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // Lets accept this failure, and assume that event log from notification service is not to be used.
                        EventLogConfigs = null;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        EventLogConfigs = null;
                    }
                    catch (ArgumentNullException)
                    {
                        EventLogConfigs = null;
                    }
                }

				Trace.WriteLine("Notification services initializing...ok",_cat);
				return true;
			}
			catch(System.Exception e)
			{
				Trace.WriteLine("Error: Notification services initializing...FAILED ["+e+"]", _cat);
				return false;
			}
		}

        /// <summary>
        /// List of EventLog configurations as deserialized from EventLogConfig.xml
        /// at startup.
        /// </summary>
        public List<EventLogConfig> EventLogConfigs;

		public void UnInit()
		{
			pickupSM.Uninit(null) ;
			if (_mimeCtx != (IntPtr) 0)
				MailEssentials.Utilities.NativeWrappers.Mime.MimeFactory.Uninit(_mimeCtx);
			Trace.WriteLine("Notification services uninitialized", _cat);
		}
		#endregion
        internal static string _sSkipMe = "skip-b2b5bce4-6a79-4ec2-a38d-130b5abf61cc-";
    }
}
