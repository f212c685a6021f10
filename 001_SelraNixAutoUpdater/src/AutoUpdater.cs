/*
 * Runs the update work as a Windows service. OnStart creates the shared ManualResetEvent and only
 * then starts a worker thread on ServiceMain, so the event exists before the worker reads it.
 * ServiceMain sets the working folder from the ProductPath app setting and loads remoting settings
 * from the process config file. It then passes the event to AUCore and blocks in its Main. OnStop
 * signals the event and waits a bounded time for the worker.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

using System.Configuration;
using System.Runtime.Remoting;
using System.IO;
using System.Threading;

namespace SelraNix.AutoUpdater
{
	/// <summary>
	/// Summary description for AutoUpdater.
	/// </summary>
	public class AutoUpdater : System.ServiceProcess.ServiceBase
	{
		private const string CATEGORY = "AutoUpdateService";
		
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Starts unsignalled, and the only Set is in OnStop, so it means "stop requested" to
		/// AUCore.
		/// </summary>
		private ManualResetEvent m_shutdownEvent;
		protected Thread m_thread;

		public AutoUpdater()
		{
			this.InitializeComponent();
		}

		// The main entry point for the process
		static void Main()
		{
			System.ServiceProcess.ServiceBase[] ServicesToRun;
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new AutoUpdater() };
			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

		private void InitializeComponent()
		{ 
			this.ServiceName = "GFIAUUPDATE";
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnStart(string[] args)
		{
			ThreadStart threadStarter = new ThreadStart( ServiceMain );
            m_shutdownEvent = new ManualResetEvent( false );
			m_thread = new Thread( threadStarter );
			// The thread is started before the base call, so OnStart returns promptly while the
			// update loop runs.
			m_thread.Start();

	        base.OnStart(args);
        }
 
		protected override void OnStop()
		{
			m_shutdownEvent.Set();
			// The wait ends after 10000 ms even if the worker has not finished, and the stop goes
			// on.
			m_thread.Join(10000);
			
			base.OnStop();
        }
		
		 
		protected void ServiceMain()
		{			
			string productPath = ConfigurationSettings.AppSettings["ProductPath"];
			// Relative paths used later in this process resolve against this folder.
			Directory.SetCurrentDirectory(productPath);
			
			// remoting registration
			try
			{
				// A failure here is only traced, and the service goes on to run AUCore without
				// remoting.
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			}
			catch(Exception ar)
			{				
				Trace.WriteLine("exception: " + ar.Message, CATEGORY);
			}

            Trace.WriteLine("remoting initialized", CATEGORY);

			AUCore core = new AUCore( m_shutdownEvent );
			
			core.Main();
        }
	}
}
