using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Runtime.Remoting;
using MEC.AutoUpdate.AuBase;
using LANDETRO.Common.AutoUpdate.Base;
using System.IO;
using System.Configuration;

namespace MEC.AutoUpdate
{
	public class AuSvc : System.ServiceProcess.ServiceBase
	{
		private const string CATEGORY = "AutoUpdate";	// trace/log category

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        private IAuUpdateComponent m_audriver = null;
        private IAUCore m_aucore = null;

		protected Thread m_thread = null;
		private ManualResetEvent m_StopEvent; // for starting/stoping

		public AuSvc()
		{
			InitializeComponent();
		}

		// The main entry point for the process
		static void Main()
		{
			ServiceBase[] ServicesToRun;

			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new AuSvc() };

			ServiceBase.Run(ServicesToRun);
		}

		#region Component Designer generated code
		// InitializeComponent
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			// always use lower case for naming!
			this.ServiceName = "gfimesavupdate";
		}
		#endregion Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Set things in motion so your service can do its work.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			m_StopEvent = new ManualResetEvent(false);

			// Create the worker thread
            ThreadStart newThread = new ThreadStart(this.ServiceMain);
            m_thread = new Thread(newThread);
            m_thread.Start();

			base.OnStart (args);
		}

		/// <summary> 
		/// Stop this service.
		/// </summary>
		protected override void OnStop()
		{
			Trace.WriteLine("AuSvc::OnStop()", CATEGORY); 

			// Tell the thread to stop as soon as the wait times out or at the next
			// convenient point in its processing.
			m_StopEvent.Set();

            // stop the driver
            if (m_audriver != null)
            {
                m_audriver.Stop();
            }
            else
            {
                Trace.WriteLine("driver not running", CATEGORY);
            }

            // Wait for all threads to stop
            Trace.WriteLine("waiting for workerthread to stop", CATEGORY);

            m_thread.Join(10000); // give it 10 secs to finish

            Trace.WriteLine("workerthread stopped", CATEGORY); 

            // shutdown core
            if (m_aucore != null)
            {
                m_aucore.Uninit();
            }
            else
            {
                Trace.WriteLine("aucore is null", CATEGORY);
            }
			base.OnStop ();
		}

		#region manager thread

		// Service Main
		protected void ServiceMain()
		{
			try 
			{
                // make sure we are (and stay in) product dir (e.g. used for au update path)
                String product_path = ConfigurationManager.AppSettings["ProductPath"];
                Directory.SetCurrentDirectory( product_path );

                // give system time to settle
                Trace.WriteLine( "Waiting 60 seconds", CATEGORY );
                if ( m_StopEvent.WaitOne( 60000, false ) == true )
                {
                    // asked to stop
                    Trace.WriteLine("Stop service requested", CATEGORY);
                    return;
                }

                RemotingConfiguration.Configure(
						AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
				Trace.WriteLine("remoting initialized", CATEGORY);

                // Create proxies of our objects
				ObjectHandle handle = Activator.CreateInstance("landetro.common.autoupdate.aucore", "LANDETRO.Common.AutoUpdate.AuCore");
                IAUCore auCore = (IAUCore)handle.Unwrap();
                RemotingActivator ra = new RemotingActivator();
                this.m_aucore = (IAUCore)ra.GetObject(auCore.GetType());
				Trace.WriteLine("Core created", CATEGORY);

                m_aucore.Init();
				Trace.WriteLine("Core initialized", CATEGORY);

				handle = Activator.CreateInstance("MEC.autoupdate.audriver", "MEC.AutoUpdate.AuDriver");
                MEC.AutoUpdate.AuBase.IAuUpdateComponent driver = (MEC.AutoUpdate.AuBase.IAuUpdateComponent)handle.Unwrap();
                this.m_audriver = (IAuUpdateComponent)ra.GetObject(driver.GetType());

                if (m_StopEvent.WaitOne(0, false))
                {
                    // asked to stop while starting up
                    Trace.WriteLine("Stop service requested", CATEGORY);
                    return;
                }

                // do it
                m_audriver.Run();
			} 
			catch (Exception ex) 
			{
				Trace.WriteLine("error: exception: " + ex.Message, CATEGORY);
				Trace.WriteLine("AU service exiting", CATEGORY);
			}
		}
		#endregion
	}
}
