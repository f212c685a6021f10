using System;
using System.Threading;
using MEC.ConfigurationServices;
using SelraNix.ML.SVC;
using System.Diagnostics;
using System.Globalization;

namespace SelraNix.ML.PS
{
	/// <summary>
	/// PatchSvc is the worker class used in the service gfiavptaskservice.
	/// When initialized, an object of ContetnSecurity.ML.SVC.IServiceHost must be
	/// passed to Init().
	/// </summary>
	public class PatchSvcPlg : MarshalByRefObject, IServicePlugin
	{
		private IServiceHost m_host;
		private const int FIVEMIN = 5 * 60 * 1000;
		private const string CATEGORY = "PatchSvc";

		protected Thread m_thread;
		private ManualResetEvent  m_shutdownEvent;

		/// <summary>
		/// override InitializeLifetimeService() to
		/// make sure that the object gets its infinite
		/// lifetime.
		/// If we do not override it, the returned content
		/// from ...sinkProvider does not work.
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		private ConfigurationService m_cs = null;

		/// <summary>
		/// to figure out of a time interval has passed m_LastUpdated holds information
		/// about when an update was sent out
		/// </summary>
		DateTime m_LastUpdated = DateTime.MinValue;

		public PatchSvcPlg()
		{
			Trace.WriteLine( "Initializing remoting", CATEGORY );
			try
			{
				string path  = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
				path += ".config";
				System.Runtime.Remoting.RemotingConfiguration.Configure( path );

			}
			catch( Exception e )
			{
				Trace.WriteLine( "exception: " + e.ToString(), CATEGORY );
			}
			Trace.WriteLine( "remoting initialized", CATEGORY );
		}

		public string GetPluginName()
		{
			return "SelraNix.ML.PS.PatchSvcPlg";
		}

		public bool Init( IServiceHost host )
		{
			m_host = host;
			return true;
		}

		public bool Start()
		{
			m_host.LogEvent( "Starting patch checking service", 1000 );
			ThreadStart  start = new ThreadStart(ServiceMain);
			m_shutdownEvent   = new ManualResetEvent(false);
			m_thread          = new Thread(start);
			m_thread.Start();

			return true;
		}

		public void Stop()
		{
			m_host.LogEvent( "Stopping patch checking service", 3000 );
			m_shutdownEvent.Set();
			m_thread.Join(10000);
		}

		protected void ServiceMain()
		{
			try
			{
				// do an update right when we start up
				Update();
			}
			catch( Exception e )
			{
				Trace.WriteLine( "exception: " + e.ToString(), CATEGORY );
				m_host.LogException( "patchsvc", e );
			}

			while(true)
			{
				bool stopping = m_shutdownEvent.WaitOne(FIVEMIN, false);
				if (stopping)
				{
					Trace.WriteLine( "Stop requested", CATEGORY );
					return;
				}

				Trace.WriteLine( "Checking for new patches", CATEGORY );

				// update the queue
				try
				{
					Update();
				}
				catch( Exception e )
				{
					Trace.WriteLine( "exception: " + e.ToString(), CATEGORY );
					m_host.LogException( "patchsvc", e );
				}
			}
		}


		private void Update()
		{
			// initialize configuration service.
			if ( m_cs == null )
			{
				m_cs = ConfigurationService.CreateInstance();
			}

			//
			// create a context which holds all data needed to
			// check for a patch and send it out.
			//

			Context ctx = new Context( m_shutdownEvent, m_cs );
			ctx.ReadConfig();

			//
			// create a downloader which will check for new
			// patches - of the right time has elapsed and if we are
			// supposed to check
			//
			if ( ctx.PatchCheckEnabled && is_time_for_update( ctx.Interval ) )
			{
				Downloader downloader = new Downloader( ctx );
				if ( downloader.Check() )
				{
					//
					// if we did find a new patch, we report it
					//
					Notification notification = new Notification( ctx );
					notification.Notify();

					//
					// note at which time the notification was sent
					// out. We do not want to spam people.
					//
					m_LastUpdated = DateTime.Now;
				}
			}
		}


		private bool is_time_for_update( int interval )
		{
			Trace.WriteLine( "is_time_for_update()", CATEGORY );

			System.Globalization.CultureInfo us = new CultureInfo( "" );              
			Trace.WriteLine( "comparing: " + DateTime.Now.ToString(us) + " and : " + m_LastUpdated.ToString(us), CATEGORY );

			TimeSpan diff = DateTime.Now.Subtract( m_LastUpdated );
			if( diff.TotalHours > interval )
			{
				Trace.WriteLine( "is_time_for_update(): y", CATEGORY );
				return true;
			}
			Trace.WriteLine( "is_time_for_update(): n", CATEGORY );
			return false;
		}
	}
}
