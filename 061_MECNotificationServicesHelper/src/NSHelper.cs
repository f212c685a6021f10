using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Collections;
using LANDETRO.Common.Win.Localization;
using MEC.NotificationServices;
using MailEssentials.Logger;

namespace MEC.NotificationServicesHelper
{
    #region Interface

    /// <summary>
    /// This interface defines the methods that are exositon by this class.
    /// We could use the class to implement this class but COM exposure is difficult that way
    /// Make sure that you add the parameter ClassInterfaceType.None to the ClassInterface
    /// attribute of the INSHelper implementation so that Visual C++ client application do not
    /// see a dual interface from a CCW but only the explicitly exopsed interfaces.
    /// Make sure to add the [ComVisible(true)] attribute so that explicit COM interface is generated
    /// even though the interface is internal visible and not public
    /// </summary>
    [
    ComVisible(true),
    Guid("7D67E6F2-C52F-45AA-B357-AF4949A2ABB9")
    ]
    public interface INSHelper
    {
        void Init(string remotingUrl);
        bool CreateNotification(string name);
        void SetSender(string email);
        void AddRecipient(string email);
        void AddTag(string name, string value);
        void Submit();
    }

    #endregion

    #region Class

    /// <summary>
    /// This class is an implementation of the interface which acts as wrapper class
    /// And provides an exposed interface thats used by the client forms
    /// </summary>
    [
    ComVisible(true),
    ClassInterface(ClassInterfaceType.None),
    Guid("F73C9BB6-4507-4541-8E03-3369F1D52E96")
    ]
    public class NSHelper : INSHelper
    {
        #region Data Members

        // The central log used to log information
        private static ILoggerEx _log;

        // Hash table containing the Notification Tags and their corresponding values
        private System.Collections.Hashtable _htTags;

        // Message envelope object used to wrap the sender and the notification recipients
        private MessageEnvelope _msgEnv;

        // Remote notification object used to build and submit the notification
        private NotificationSubsystem _nss;

        // The URL that identifies the server being hosted
        private string _url;

        // Identity of the notification being built
        private int _notifID;

        #endregion

        #region Construction / Destruction

        static NSHelper()
        {
            // Set up logging.
            Trace.Listeners.Add(new LANDETRO.Common.DirectoryListener(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DebugLogs"));
            Trace.AutoFlush = true;
            _log = LogManager.GetLogger("MEC.NotificationServicesHelper");
        }

        #endregion

        #region Implement INSHelper

        /// <summary>
        /// Initializes the remoting channel and sets the url for the NSS host
        /// </summary>
        /// <param name="remotingUrl">The uri of the NSS host</param>
        public void Init(string remotingUrl)
        {
            _log.Info(">> Init({0})", remotingUrl);
            try
            {
                IChannel channel = null;

                // Cache the url for later use
                _url = remotingUrl.ToLower();

                // If the url starts with an ipc prefix then dynamic Ipc channel is used else dynamic Tcp channel is used
                if (_url.StartsWith("ipc"))
                {
                    channel = new IpcChannel();
                }
                else
                {
                    channel = new TcpChannel();
                }

                // Register the channel with channel services
                ChannelServices.RegisterChannel(channel, false);
                _log.Info("Remoting Initialized Successfully");

            }
            catch
            {
            }
            _log.Info("<< Init()");
        }

        /// <summary>
        /// Instantiates an instance of the notification object
        /// </summary>
        /// <param name="name">Representative name of the mesage being sent</param>
        /// <returns>True if instance creation was successful false if instance creation fails</returns>
        public bool CreateNotification(string name)
        {
            _log.Info(">> CreateNotification({0})", name);
            bool bRetVal = false;

            // Create fresh containers for the tags and the envelope
            _htTags = new Hashtable();
            _msgEnv = new MessageEnvelope();

            // Create the proxy, instantiate the notification subsystems
            // and Create a notification object
            try
            {
                INotificationServices proxy = (INotificationServices)Activator.GetObject(typeof(INotificationServices), _url);
                _nss = proxy.GetNotifications();
                _notifID = _nss.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + name);
                bRetVal = true;

            }
            catch (Exception Ex)
            {
                // Log the information
                _log.Error("Error during instance creation. Error Message: " + Ex.Message);
                _log.Error("Full Details: {0}", Ex);
            }

            _log.Info("<< CreateNotification({0})", (bRetVal ? "TRUE" : "FALSE"));
            return bRetVal;
        }

        /// <summary>
        /// Set the email address of the sender
        /// </summary>
        /// <param name="email"></param>
        public void SetSender(string email)
        {
            _log.Info("SetSender ({0})", email);
            _msgEnv.Sender = email;
        }

        /// <summary>
        /// Set the email address of the recipient
        /// </summary>
        /// <param name="email"></param>
        public void AddRecipient(string email)
        {
            _log.Info("AddRecipient ({0})", email);
            _msgEnv.AddRecipient(email);
        }

        /// <summary>
        /// Add the names and values of the notification tags being defined
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddTag(string name, string value)
        {
            _log.Info("AddTag - Name ({0}) Value ({1})", name, value);
            _htTags.Add(name, value);
        }

        /// <summary>
        /// Submits the resolved notification message for delivery
        /// </summary>
        public void Submit()
        {
            _log.Info(">> Submit()");

            // Now tell the NSS to resolve the notification
            // We will need to pass the notification id and hashtable of tags
            _nss.ResolveTemplates(_notifID, _htTags);

            // Finally submit the notification to the NSS host
            _nss.Submit(_notifID, _msgEnv);
            _log.Info("<< Submit()");
        }

        #endregion
    }

    #endregion
}
