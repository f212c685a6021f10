using System;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Threading;
using System.Globalization;

using ML.Svc;
using MEC.ConfigurationServices;

namespace MEC.PatchService
{
	/// <summary>
	/// Information about a single available patch.
	/// </summary>
	public struct PATCHENTRY
	{
		public string patchlink;
		public string patchnameid;
		public System.DateTime patchcreationdate;
		public string kblink;
		public int minbuildnumber;
		public int maxbuildnumber;
		public string instdesc;
		public string productid;
		public string patchurl;
	}	


	/// <summary>
	/// Service host plug-in class for patch checking.
	/// </summary>
	public class PatchSvcPlg : MarshalByRefObject, IServicePlugin 
	{
		private const int FIVEMIN = (5*60*1000);

		private const string CATEGORY = "PatchSvc";

		private IServiceHost m_host;
		private ManualResetEvent m_shutdownEvent;
		protected Thread m_thread;

		private ConfigurationService m_cs;

		/// <summary>
		/// Constructor
		/// </summary>
		public PatchSvcPlg()
		{
			Trace.WriteLine("Initializing remoting", CATEGORY);

			try
			{
				// configure remoting for this plug-in
				string configPath  = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
				RemotingConfiguration.Configure(configPath, false);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("exception: " + exc.ToString(), CATEGORY);
			}

			Trace.WriteLine("remoting initialized", CATEGORY);
		}

		/// <summary>
		/// ML.Svc.IServicePlugin interface implementation.
		/// This method returns the class name of the plug-in.
		/// </summary>
		/// <returns>class name</returns>
		public string GetPluginName()
		{
			return "MEC.PatchService.PatchSvcPlg";
		}


		/// <summary>
		/// ML.Svc.IServicePlugin interface implementation.
		/// This method is called when the plug-in is being loaded.
		/// </summary>
		/// <param name="host">service host instance</param>
		/// <returns>result</returns>
		public bool Init(IServiceHost host)
		{
			m_host = host;
			return true;
		}


		/// <summary>
		/// ML.Svc.IServicePlugin interface implementation.
		/// This method is called when the service needs to start.
		/// </summary>
		/// <returns>result</returns>
		public bool Start()
		{
			m_host.LogEvent("Starting patch checking service", 1000);

			// create thread
			ThreadStart ts = new ThreadStart(ServiceMain);
			// create shutdown event
			m_shutdownEvent = new ManualResetEvent(false);
			// create thread
			m_thread = new Thread(ts);
			// start it
			m_thread.Start();
			return true;
		}


		/// <summary>
		/// ML.Svc.IServicePlugin interface implementation.
		/// This method is called when the service needs to end.
		/// </summary>
		public void Stop()
		{
			m_host.LogEvent("Stopping patch checking service", 3000);
			m_shutdownEvent.Set();
			m_thread.Join(10000);
		}


		/// <summary>
		/// Worker thread. Checks for new patches every
		/// five minutes until a stop is requested.
		/// </summary>
		protected void ServiceMain()
		{
			try 
			{
				Update();
			}
			catch (Exception exc)
			{
				Trace.WriteLine("exception: " + exc.ToString(), CATEGORY);
				m_host.LogException("patchsvc", exc);
			}

			while(true)
			{
				bool shutdown = m_shutdownEvent.WaitOne(FIVEMIN, false);
				// check if service stopping
				if (shutdown)
				{
					Trace.WriteLine("Stop requested", CATEGORY);
					return;
				}

				// otherwise do our processing thing
				Trace.WriteLine("Checking for new patches", CATEGORY);
				try
				{
					Update();
				}
				catch (Exception exc)
				{
					Trace.WriteLine("exception: " + exc.ToString(), CATEGORY);
					m_host.LogException("patchsvc", exc);
				}
			}
		}


		private void Update()
		{
			if (m_cs == null)
			{
  				m_cs = ConfigurationService.CreateInstance();
			}

			Context ctx = new Context(m_shutdownEvent, m_cs);
			ctx.ReadConfig();
	
			if (ctx.PatchCheckEnabled && is_time_for_update(ctx.Interval))
			{
				Downloader downloader = new Downloader(ctx);							
				if (downloader.Check() == true)
				{
					Notification notification = new Notification(ctx);
					notification.Notify();
					
					// done
					m_LastUpdated = System.DateTime.Now;
				}
			}
		}

		private bool is_time_for_update(int interval)
		{
			Trace.WriteLine("is_time_for_update()", CATEGORY);
			CultureInfo cultureInfo = new CultureInfo("");

			Trace.WriteLine("comparing: " + System.DateTime.Now.ToString(cultureInfo) + " and : " + m_LastUpdated.ToString(cultureInfo), CATEGORY);

			TimeSpan ts = System.DateTime.Now.Subtract(m_LastUpdated);
			// hours
			if (ts.TotalHours > interval)
			{
				Trace.WriteLine("is_time_for_update(): y", CATEGORY);
				return true;
			}
			else
			{
				Trace.WriteLine("is_time_for_update(): n", CATEGORY);
			}

			return false;
		}

		// LifeTime
		public override object InitializeLifetimeService()
		{
			return null;
		}

		private DateTime m_LastUpdated = System.DateTime.MinValue;

	}
}
