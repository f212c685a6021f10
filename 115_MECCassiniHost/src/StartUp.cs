using System;
using LANDETRO.Common.Cassini; 
using System.Threading;
using ML.Svc;
using MEC.Exceptions;  
using System.IO; 
using System.Diagnostics;
using System.Data;
using System.Net; 
using System.Net.Sockets;
using MEC.Cassini.Common; 
using System.Configuration;

namespace MEC.Cassini.Host
{
	internal class StartUp: MarshalByRefObject , ML.Svc.IServicePlugin , IDisposable 
	{
		const string strCat = "Cassini Plugin";

		private const string _pluginName = "Cassini";

		private IServiceHost hsParent;
	    private CassiniSettings SettingsDS; 

		private LANDETRO.Common.Cassini.Server		srv;
		private string _configdir = "";
		public StartUp()
		{

		}
		//***********************************************************************
		public override object InitializeLifetimeService()
		{
			// this object's lease is controlled by the host process
			return null;
		}
		//***********************************************************************
		public bool Init(ML.Svc.IServiceHost host)
		{
			Trace.WriteLine("Init",strCat);
			hsParent = host;
			if(host != null)
			{
				_configdir = host.GetConfigDir();
			}
			string sPath = _configdir + "CSettings.xml";
			Trace.WriteLine("Init. Loading settings from: " + sPath,strCat);
			SettingsDS = new CassiniSettings();
			try 
			{
				//we skip schema validation here to avoid constraint exceptions
				SettingsDS.ReadXml(sPath,XmlReadMode.IgnoreSchema);
				
				//Other known values
				SettingsDS.Cassini[0].port = -1;
				//write settings file
				Trace.WriteLine("Init. Resetting port settings",strCat);
				SettingsDS.WriteXml(sPath ,XmlWriteMode.IgnoreSchema); 
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error-Init. Cannot read settings: " + ex,strCat);
				//report exception
				if(hsParent != null)
				{
					hsParent.LogException(this.GetPluginName() , 
						new CassiniException(CassiniErrors.INITIALIZE_ERROR,ex));
				}
				return false; 
			} 
			return true;
		}
		//***********************************************************************
		public bool Start()
		{
			Trace.WriteLine("Start",strCat);  
			try 
			{
				//use a new thread to start the service 
				//do that so that we can return success back to the host
				//if service host does not return then service will remain in start pending state
				Thread startThread = new Thread(new ParameterizedThreadStart(StartOnThread));
				startThread.Start();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error. Failed to launch Start On Thread: " + ex,strCat);
				return false;
			}

			return true;		 
		}
		//***********************************************************************
		public void Stop()
		{
			Trace.WriteLine("OnStop",strCat);
			if (srv != null)
				srv.Stop();

			if (SettingsDS != null)
			{
				try 
				{
					//write settings file
					Trace.WriteLine("Stop. Resetting port settings",strCat);
					SettingsDS.Cassini[0].port = -1;
					string sPath = _configdir + "CSettings.xml";
					//we skip schema validation here to avoid constraint exceptions
					SettingsDS.WriteXml(sPath ,XmlWriteMode.IgnoreSchema);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error. Cannot save settings: " + ex,strCat);
				}
			}
			
			Trace.WriteLine("Stopped" , strCat);
		}
		//***********************************************************************
		public string GetPluginName()
		{
			return _pluginName;
		}
		//***********************************************************************
		public void Dispose()
		{

		}
		//==========================================================================
		// do the major work of starting the service on a different thread
		// as this could be lengthy
		private void StartOnThread(object data)
		{
		    Trace.WriteLine("Starting on new thread...",strCat);
			Trace.WriteLine("Finding free port...",strCat);
			try 
			{
				//find the port
				int port = FindPort();
				if ( port < 0 )
				{
					Trace.WriteLine("Error: cannot locate free port",strCat);
					throw new InvalidOperationException("cannot locate free port");
				}
				Trace.WriteLine("Free port located: " + port,strCat);
				//start service call with free port.
				Trace.WriteLine("Starting server...",strCat);

				string vdir = SettingsDS.Cassini[0].vdir;
				string suitepath = ConfigurationManager.AppSettings["SuitePath"];
				string root = SettingsDS.Cassini[0].root; 
				string path = Path.Combine(suitepath, root);

				Trace.WriteLine("Port:" + port + " path:" + path + " vdir:" +vdir, strCat);
				srv = new LANDETRO.Common.Cassini.Server(port,  vdir,path);
				srv.Start();

				//performe initial request and save settings
				string home = SettingsDS.Cassini[0].home;
				string value =	string.Format("http://127.0.0.1:{0}/{1}", port, home);

				//perform a request if necessary
				if(SettingsDS.Cassini[0].optimize)
				{
					PerformInitialRequest(value);
					Trace.WriteLine("Performing initial request...",strCat);
				}

				//save data after stable config was detected
				//write settings file
				Trace.WriteLine("Saving port settings",strCat);
				SettingsDS.Cassini[0].port = port;
				string sPath = _configdir + "CSettings.xml";
				//we skip schema validation here to avoid constraint exceptions
				SettingsDS.WriteXml(sPath ,XmlWriteMode.IgnoreSchema);
			}
			catch (Exception ex1)
			{
				Trace.WriteLine("Error-Init. Cannot start cassini: " + ex1 ,strCat);
				//report exception
				if(hsParent != null)
				{
					hsParent.LogException(this.GetPluginName() , 
						new CassiniException(CassiniErrors.START_ERROR,ex1));
				}
			}

		}
		//==========================================================================
		private int FindPort() 
		{
			int	port = 49000; // default port
			if (ConfigurationManager.AppSettings["CassiniPort"] != null && 
					ConfigurationManager.AppSettings["CassiniPort"].Length > 0)
				port = Int32.Parse(ConfigurationManager.AppSettings["CassiniPort"]);
            

			for (int i = port; i < port + 100; ++i) 
			{
				if (PortIsFree(i))
					return i;
			}
			return -1;
		}
		//==========================================================================
		private bool PortIsFree(int port) 
		{
			using (TcpClient client = new TcpClient())
			{
				try 
				{
					client.Connect("127.0.0.1", port);
					return false;
				}
				catch 
				{
					return true;
				}
			}
		}
		//==========================================================================
		private void PerformInitialRequest(String url)
		{
			Trace.WriteLine("PerformInitialRequest... " + url ,strCat);

			using (WebClient webClient = new WebClient())
				webClient.OpenRead(url).Close();

			Trace.WriteLine("PerformInitialRequest...ok",strCat);
		} 
	}
}
