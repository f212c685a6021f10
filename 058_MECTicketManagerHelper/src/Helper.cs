using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Configuration;
using ML.Remoting;
using System.IO;
using MEC.TicketManager.Base;
using MEC.TicketManager.Core;
using System.Timers;

namespace MEC.TicketManager.Helper
{
    /// <summary>
    /// Ticket Manager helper class providing functions to encrypt and verify documents and to synchronise certificates
    /// </summary>
    public class Helper : MarshalByRefObject, IRemotingComponent , ITicketManager
    {
        private Factory factory;
        private Timer certValidateTimer;
        private int certValidateMinutes = 30;
        private const string TICKETS_PATH = "Tickets";
        /// <summary>
        /// Disables the MarshalByRefObject Lifetime service 
        /// </summary>
        /// <returns>Retuns null to disable the implementation</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        public Helper()
        {
            
        }

        /// <summary>
        /// Inits the Ticket Manager
        /// </summary>
        /// <param name="configDir">Specify Configuration directory for certificate and keystore storage</param>
        /// <returns>true/false whether init was successful, false if any error occured</returns>
        public bool Init(string configDir)
        {
            try
            {
                Log.Write(String.Format("Init Ticket Manager using configuration path: {0} >>>",configDir));

                ////Check Configuration path
                string strConfigPath = Path.Combine(configDir, TICKETS_PATH);
                Log.Write(String.Format("Configuration path set to: {0}", strConfigPath));

                if (!Directory.Exists(strConfigPath))
                {
                    Log.Write("Path not found. Creating...");
                    Directory.CreateDirectory(strConfigPath);
                }

                //Init factory
                factory = new Factory(strConfigPath);

                ////Validate certificates on startup
                factory.ValidateCertificates();

                //Apply certificate validation interval
                int intConfigPolicyExpire = Convert.ToInt32(ConfigurationManager.AppSettings["TMCertValidate"]);
                if (intConfigPolicyExpire > 0)
                {
                    certValidateMinutes = intConfigPolicyExpire;
                }
                Log.Write(String.Format("The Certificate validation interval is set to: {0}", certValidateMinutes));

                //Setup certificate validation timer
                certValidateTimer = new Timer(certValidateMinutes * 1000 * 60);
                certValidateTimer.Elapsed += new ElapsedEventHandler(ValidateCertificates);
                certValidateTimer.AutoReset = true;
                certValidateTimer.Start();
                Log.Write("The Certificate validation timer is initialized");

                Log.Write("Init Ticket Manager finished <<<");

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("Error: Init Ticket Manager failed with error: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Unninit the Ticket Manager
        /// </summary>
        public void UnInit()
        {
            //Kill the timer
            if (certValidateTimer != null)
            {
                certValidateTimer.Stop();
                certValidateTimer.Close();
            }
        }

        /// <summary>
        /// Locks and encrypts the document passed in
        /// </summary>
        /// <param name="signature">Document to encrypt</param>
        /// <returns>The encrypted document</returns>
        public TMPayload Encrypt(string signature)
        {
            try
            {
                return this.factory.Encrypt(signature);
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("Error: Encryption failed with error: {0}", ex));
                throw;
            }
        }

        /// <summary>
        /// Verifies whether the signature matches the payload passed in
        /// </summary>
        /// <param name="verifySignature">Signature to verify</param>
        /// <param name="tmPayload">Encrypted payload</param>
        /// <returns>true/false whether the document was successfully verified</returns>
        public bool Verify(TMSignature verifySignature, TMPayload tmPayload)
        {
            try
            {
                return this.factory.Verify(verifySignature, tmPayload);
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("Error: Verify signature failed with error: {0}", ex));
                return false;
            }
        }

        /// <summary>
        /// Validates the Ticket Manager certificates on each timer interval
        /// </summary>
        /// <param name="sender">Timer object passed</param>
        /// <param name="e">Timer Event Object</param>
        private void ValidateCertificates(object sender, ElapsedEventArgs e)
        {
            try
            {
                factory.ValidateCertificates();
            }
            catch (Exception ex)
            {
                
                Log.Write(String.Format("Error: Failure whilst Validating Certificates with error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets a list of public key strings which needs to be exchanged during the synch process
        /// </summary>
        /// <returns>a list of public key strings</returns>
        public List<string> GetCertificatesForSynch()
        {
            try
            {
                return factory.GetCertificatesForSynch();
            }
            catch (Exception ex)
            {

                Log.Write(String.Format("Error: Getting Certificates for Synch failed with error: {0}", ex));
                return null;
            }
        }

        /// <summary>
        /// Gets a list of all the certificates for the synch process
        /// </summary>
        /// <returns>a list of public key strings</returns>
        public List<string> GetAllCertificatesForSynch()
        {
            try
            {
                return factory.GetAllCertificatesForSynch();
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("Error: Getting All Certificates for Synch failed with error: {0}", ex));
                return null;
            }
        }

        /// <summary>
        /// Sets all the certificates in the list to Synched, this ensures that the certificates are not loaded multiple times
        /// </summary>
        /// <param name="certList">a list of public key strings</param>
        /// <returns>true/false whether the certificates were set to Synched</returns>
        public bool SetCertificatesSynched(List<string> certList)
        {
            try
            {
                return factory.SetCertificatesSynched(certList);
            }
            catch (Exception ex)
            {

                Log.Write(String.Format("Error: Setting Certificates for Synch failed with error: {0}", ex));
                return false;
            }
        }
    }
    internal static class Log
    {
        internal static void Write(string strLogText)
        {
            Trace.WriteLine(strLogText, "TicketManagerHelper");
        }
    }
}
