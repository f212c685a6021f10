/*
 * Acts as a COM-visible client for a remote ticket manager reached through .NET Remoting. Init
 * reads the server URL from the 32-bit local-machine registry view, registers a matching IPC or
 * TCP client channel and obtains a remote ITicketManager reference. GetTicket and VerifyTicket
 * call Init lazily when no reference is held, then build a TMSignature from the current local time
 * and the subject and pass it to the remote Encrypt or Verify. The two header-name properties
 * return fixed strings meant to carry the signee and signature values. The only shared state is
 * the cached remote reference.
 */
using System;
using Microsoft.Win32;
using MEC.TicketManager.Base;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.InteropServices;
using MailEssentials.Logger;

namespace MailEssentials.TicketManager.Proxy
{
    /// <summary>
    /// Proxy for Tiecket Manager
    /// </summary>
    [Guid("4FD73E58-6467-4EE2-8EFA-6AE556AF954C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class TicketManagerProxy : ITicketManagerProxy
    {
        static readonly ILoggerEx Log = LogManager.GetLogger("TicketManagerProxy");

        /// <summary>
        /// Stays null until Init succeeds. A failed Init leaves it null, so the next ticket call
        /// retries Init.
        /// </summary>
        ITicketManager _tickman = null;

        /// <summary>
        /// Setup remoting
        /// </summary>
        private void SetupRemoting(string url)
        {
            Log.Info("TicketManagerProxy::SetupRemoting({0}) >>", url);
            if (url == null)
                throw new ArgumentNullException("url");

            string svrUrl = url.ToLower();

            //setup client
            IChannel chnl;
            if (svrUrl.StartsWith("ipc"))
                chnl = new IpcChannel();
            else
                chnl = new TcpChannel();

            // Checking by channel name keeps repeated Init calls from registering the same default
            // channel twice, which RegisterChannel would reject with an exception.
            if (ChannelServices.GetChannel(chnl.ChannelName) == null)
            {
                ChannelServices.RegisterChannel(chnl, false);
            }
            Log.Info("TicketManagerProxy::SetupRemoting() <<");
        }

        /// <summary>
        /// initialize
        /// </summary>
        public void Init()
        {
            Log.Info("TicketManagerProxy::Init() >>");

            //pickup parameters from registry
            string cUrl = null;
            // The 32-bit view is opened explicitly so a 64-bit process reads the same key a 32-bit
            // process would.
            using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey gk = rk.OpenSubKey(@"SOFTWARE\LANDETRO\MailEssentials\Antispam\Config"))
            {
                if (gk == null)
                    throw new InvalidOperationException("Cannot open Antispam\\Config key to load 'tickmanurl' value");

                // A missing value yields null and is caught by the check below. A value stored as
                // a non-string type makes this cast throw InvalidCastException.
                cUrl = (string)gk.GetValue("tickmanurl");
            }

            if (String.IsNullOrEmpty(cUrl))
                throw new InvalidOperationException("Cannot use 'tickmanurl' value - invalid");

            //first make sure we have the proper remoting channel setup on the client end
            SetupRemoting(cUrl);

            Log.Info("Activating ITicketManager instance");

            // GetObject only builds a proxy and does not contact the server, so an unreachable
            // server surfaces on the first Encrypt or Verify call. The null check below catches
            // only a failed cast.
            _tickman = Activator.GetObject(typeof(ITicketManager), cUrl) as ITicketManager;

            if (_tickman == null)
            {
                Log.Error("Could not activate ITicketManager instance");
                throw new InvalidOperationException("Failed to get ITicketManager");
            }

            Log.Info("TicketManagerProxy::Init() <<");
        }

        /// <summary>
        /// Header name for ticket signee
        /// </summary>
        public String SigneeHeaderName
        {
            get
            {
                return "X-LANDETRO-METKTSID";
            }
        }

        /// <summary>
        /// Headername for ticket signature
        /// </summary>
        public String SignatureHeaderName
        {
            get
            {
                return "X-LANDETRO-METKTSIG";
            }
        }

        /// <summary>
        ///  Get ticket - called by outbound agent
        /// </summary>
        /// <param name="emailSubject">Subject Line</param>
        public void GetTicket(string emailSubject, out string signee, out string signature)
        {
            if (emailSubject == null) throw new ArgumentNullException("emailSubject");
            // The trimmed subject is what gets logged and signed, so "  Hello " and "Hello" give
            // the same signature input.
            emailSubject = emailSubject.Trim();

            Log.Info("TicketManagerProxy::GetTicket('{0}') >>", emailSubject);
            //see if we are initialized
            if (_tickman == null)
                Init();
            if (_tickman == null)
            {
                Log.Error("Ticketmanager not available, failing miserably :(");
                throw new InvalidOperationException("TicketManager not available");
            }

            // Any failure from building the TMSignature or from the remote Encrypt call, including
            // remoting errors, is rethrown as InvalidOperationException with the original as inner
            // exception.
            try
            {

                //always use DateTime.Now
                TMSignature sig = new TMSignature(DateTime.Now, emailSubject);
                // Only the signature string derived from time and subject is sent to the remote
                // side. The returned payload supplies both out values.
                var payload = _tickman.Encrypt(sig.Signature);
                signee = payload.Signee;
                signature = payload.Signature;
            }
            catch(Exception ex)
            {
                Log.Error("Failed to generate ticket: {0}", ex);
                throw new InvalidOperationException("Failed to generate ticket", ex);
            }
            Log.Info("TicketManagerProxy::GetTicket() <<");
        }

        /// <summary>
        /// Verify ticket - called by inbout agent
        /// </summary>
        public bool VerifyTicket(string emailSubject, string signee, string signature)
        {
            if(emailSubject == null) throw new ArgumentNullException("emailSubject");
            if(signee == null) throw new ArgumentNullException("signee");
            if(signature == null) throw new ArgumentNullException("signature");
            // These checks catch empty strings, which the null checks above let through, and
            // report them with a different exception type.
            if(String.IsNullOrEmpty(signee)) throw new ArgumentOutOfRangeException("signee");
            if(String.IsNullOrEmpty(signature)) throw new ArgumentOutOfRangeException("signature");

            Log.Info("TicketManagerProxy::VerifyTicket() >>");

            //see if we are initialized
            if (_tickman == null)
                Init();
            if (_tickman == null)
            {
                Log.Error("Ticketmanager not available, failing miserably :(");
                throw new InvalidOperationException("TicketManager not available");
            }

            //setup tm signature
            var tsEmail = new TMSignature(DateTime.Now, emailSubject);
            var tsReceived = new TMPayload()
            {
                Signature = signature,
                Signee = signee
            };
            bool result = false;
            try
            {
                // A false result is returned normally. Only exceptions from the remote call are
                // wrapped and rethrown.
                result = _tickman.Verify(tsEmail, tsReceived);
                Log.Info("Ticket Verification Result -> {0}", result);
            }
            catch(Exception ex)
            {
                Log.Error("Failed to verify signature: {0}" ,ex);
                throw new InvalidOperationException("Failed to verify signature", ex);
            }
            Log.Info("TicketManagerProxy::VerifyTicket() <<");
            return result;
        }
    }
}
