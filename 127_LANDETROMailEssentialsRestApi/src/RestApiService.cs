/*
 * Wraps the OWIN self-hosted Web API in a ServiceBase. Start and OnStart open the host on a fixed
 * localhost address and keep its IDisposable handle. OnStop disposes that handle to shut the host
 * down. Static helpers install or uninstall the executable through the installers that
 * ProjectInstaller defines.
 */
using Microsoft.Owin.Hosting;
using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Reflection;
using System.Runtime.Remoting;

namespace LANDETRO.MailEssentials.RestApi
{
    public class RestApiService : ServiceBase
    {
        private IDisposable _webApp;
        /// <summary>
        /// The host binds only to localhost on port 9038, so the API cannot be reached from other
        /// machines at this address.
        /// </summary>
        private string _baseUrl = "http://localhost:9038/";

        public RestApiService()
        {
            // InitializeComponent sets ServiceName to "Service1". It has to run first, so that the
            // next line overwrites that value with the installed name.
            InitializeComponent();
            this.ServiceName = ProjectInstaller.Constants.ServiceName;
            this.CanStop = true;
            this.CanPauseAndContinue = false;
            // AutoLog makes ServiceBase write start and stop entries to the Application event log.
            this.AutoLog = true;
        }

        // Start the service - use this for both PowerShell testing and service startup
        public void Start()
        {
            OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // WebApp.Start builds the pipeline through Startup.Configuration and starts
                // listening. The returned handle is the only reference used to stop it.
                _webApp = WebApp.Start<Startup>(_baseUrl);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An exception occurred starting the web server: {ex}");
                // Rethrowing makes a service start fail visibly to the service control manager,
                // and in console mode it ends Main before the wait begins.
                throw ex;
            }
        }

        protected override void OnStop()
        {
            // _webApp stays null if OnStart threw, so the null check keeps OnStop from failing
            // after a failed start.
            if (_webApp != null)
            {
                _webApp.Dispose();
            }
        }

        // Method to install the service
        public static void InstallService()
        {
            try
            {
                string exePath = Assembly.GetExecutingAssembly().Location;
                ManagedInstallerClass.InstallHelper(new[] { exePath });
            }
            catch (Exception ex)
            {
                // Only the message is passed on, and Program prints just this message.
                throw new Exception("Failed to install service: " + ex.Message);
            }
        }

        // Method to uninstall the service
        public static void UninstallService()
        {
            try
            {
                string exePath = Assembly.GetExecutingAssembly().Location;
                // The "/u" switch makes InstallHelper run the same installers in uninstall mode.
                ManagedInstallerClass.InstallHelper(new[] { "/u", exePath });
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to uninstall service: " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // The following is necessary for the ServiceBase pattern
        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
        #endregion
    }
}
