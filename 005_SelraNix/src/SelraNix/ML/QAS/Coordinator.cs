/*
 * Hosts the message-processing plugins inside a service. Init records the host and its config
 * directory and applies remoting settings. Start opens the live and recovery message queues
 * through COM, then loads the enabled plugins from an XML list in priority order. It then starts
 * one thread that drains the recovery queue and another that waits on the live queue and hands
 * each message to the thread pool. Both paths build a CoordinatorThread that shares the plugin
 * list, the stop event, two reader-writer locks and the host. Stop signals the stop event, waits
 * on the stop lock, wakes the queue wait, ends the main thread and then uninitializes the queues
 * and plugins.
 */
using LANDETRO.Common;
using LANDETRO.UserLookups;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using MEC.ConfigurationServices;
using SelraNix.ML.MiddleMan;
using ML.Svc;
using MEC;
using MEC.QAS;
using SelraNix.Exceptions;

namespace SelraNix.ML.QAS
{
	/// <summary>
	/// Returning null from InitializeLifetimeService gives the remoted instance no lease expiry, so
	/// proxies held by plugins or remoting clients stay valid while the service runs.
	/// </summary>
	public class Coordinator: MarshalByRefObject, IHost, IServicePlugin, IDisposable
	{
		#region Constants

		const string c_cat = "QAS Coordinator";
		/// <summary>
		/// Returned by GetPluginName and used as the source name in every LogException call.
		/// </summary>
		const string c_pluginname = "QAS.Coordinator";

		#endregion


		#region Initalization

		/// <summary>
		/// InitMiddleMan treats any nonzero return as failure and then does not use the bag.
		/// </summary>
		// propbag.dll's CreatePropertyHolder: the property holder that MailEssentials.Utilities creates
		// (no native propbag.dll here)
		static uint CreatePropertyHolder(out IPropertyBag pBag) { pBag = (IPropertyBag)MailEssentials.Utilities.NativeWrappers.PropertyBag.CreatePropertyBag(); return 0; }

		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing) 
		{
			if(!_disposed)
			{
				if( disposing ) 
				{
					// Release mm
					if(_middleman != null)
					{
						// ReleaseComObject returns the remaining reference count, so looping until
						// it reaches zero drops every wrapper reference now rather than waiting
						// for finalization.
						while (Marshal.IsComObject(_middleman) && Marshal.ReleaseComObject(_middleman) > 0) {}
						_middleman = null;
					}
				}
			}
			// Set even on the finalizer path, so any later Dispose call does nothing.
			_disposed = true;         
		}
		~Coordinator()
		{
			// Passes false so the finalizer thread never touches the COM wrapper, which may
			// already be finalized.
			Dispose(false);
		}

		// retrives the path of the directory files stored directory
		//  
		// used by the IHost interface 
		public string GetSettingsDir()
		{
			// Before Init has run the field is null, and callers get an empty string instead.
			if(_settingsdir != null)
				return _settingsdir;
			return System.String.Empty;
		}

		// Query for services
		public object QueryForService(Guid serviceID)
		{
			// Only the directory service GUID is recognised; any other GUID yields null.
			if(serviceID == Services.DirectoryService)
				return GetDirectoryService();
			return null;
		}

		public override Object InitializeLifetimeService()
		{
			return null;
		}

		// is always called on the main thread
		public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Init, host: " + (host == null ? "no host" : host.ToString()), c_cat);

			// The host must not be null, because GetConfigDir is called on it next; only the trace
			// line tolerates null.
			_host = host;
			_settingsdir = _host.GetConfigDir();

			// Reads channel and object registrations from this app domain's configuration file.
			System.Runtime.Remoting.RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			return true;
		}

		// server calls Start() on the main thread
		public bool Start()
		{
			Trace.WriteLine("Start", c_cat);
			
			// The queues are opened before the plugins are loaded, and either failure returns
			// before _teStop exists, which is how Stop recognises a service that never fully
			// started.
			if(!InitMiddleMan())
			{
				Trace.WriteLine("ERROR: Failed to initialize middleman", c_cat);
				return false;
			}
			if(!LoadPlugins())
			{
				Trace.WriteLine("ERROR: Failed to initialize plugins", c_cat);
				ReleaseAfterFailedStart();
				return false;
			}

			// "ednable" the thread pool execution
			_teStop = new ManualResetEvent(false);

			// process the failed items manually
			Trace.WriteLine("Creating thread to process failed items...", c_cat);
			// Both locks must exist before either thread starts, because each CoordinatorThread
			// receives them.
			_stoplock = new ReaderWriterLock();
			_pluginlock = new ReaderWriterLock();
			// The recovery pass runs on its own thread, concurrently with the live-queue loop
			// started below.
			Thread th = new Thread(new ThreadStart(this.ProcessFailedItems));
			_thRecovery = th;
			th.Start();
			Trace.WriteLine("ProcessFailed started, proceeding...", c_cat);

			// start thread that will query the MIddleMan for new messages	
			// and dispatch them to the threads in the thread pool
			Trace.WriteLine("Starting main worker thread...", c_cat);
			_thProcess = new Thread(new ThreadStart(this.Processing));
			_thProcess.Start();

			return true;
		}

		// server calls Stop() on the main thread
		public void Stop()
		{
			Trace.WriteLine("Stop", c_cat);
			try
			{
				// checks if we were actually started
				if(_teStop != null)
				{
					// set events to signal process function and ThreadPool
					// to quit 
					Trace.WriteLine("Signal main thread to stop...", c_cat);
					// Set first so both loops exit at their next WaitOne(0) check.
					_teStop.Set();

					// synchronize the shutdown sequence - wait for pligins to stop
					_stoplock.AcquireWriterLock(_stoptimeout);

					// signal the event queue that we're shutting down
					// this will wake up all the waiting threads (calls on StartWaitOnQueue)
					try
					{
						if(_middleman != null)
						{
							// Signal processing thread to stop
							_middleman.StopWaitOnQueue();
						}
					}
					catch(Exception e)
					{
						Trace.WriteLine(String.Format("ERROR: StopWaitOnQueue failed [{0}]", e.Message), c_cat);
					}

					// stop the main thread
					if(_thProcess != null)
					{
						// The join allows the stop timeout plus one second; if the thread still
						// runs, it is aborted.
						if(_thProcess.Join(_stoptimeout.Add(TimeSpan.FromSeconds(1))))
							Trace.WriteLine("Thread stoped", c_cat);
						else
						{					
							Trace.WriteLine("Terminating thread...", c_cat);
							_thProcess.Abort();
						}
					}

					// The queues are uninitialized only after the main and recovery threads are
					// gone, so nothing is still waiting on them.
					if(_thRecovery != null)
						_thRecovery.Join(_stoptimeout.Add(TimeSpan.FromSeconds(1)));
					_middleman.Uninit();
					_middlemanRecovery.Uninit();
					
					Trace.WriteLine("Disposing the plugins...", c_cat);

					// Plugins are shut down in the same priority order they were loaded in.
					foreach(PluginContext paira in _pluginslist)
					{
						IPlugin pi = paira.plugin;
						try
						{
							// A failed or throwing Uninit is only logged: Dispose is still called,
							// and the remaining plugins are still processed.
							if(!pi.Uninit())
								Trace.WriteLine(String.Format("Plugin[{0}] failed to uninitialize...", pi.ToString()), c_cat);
						}
						catch(Exception e)
						{
							Trace.WriteLine(String.Format("Plugin[{0}] thrown an exception[{1}] while uninitializing...", pi.ToString(), e.Message), c_cat);
						}
						IDisposable d = pi as IDisposable;
						if(d != null)
						{
							Trace.WriteLine(String.Format("Plugin[{0}] is disposable...", pi.ToString()), c_cat);
							d.Dispose();
						}
					}
	
					// we can release the lock
					_stoplock.ReleaseWriterLock();

					Trace.WriteLine("Full stop", c_cat);
				}
			}
			catch( Exception e)
			{
				Trace.WriteLine("ERROR: cannot stop gracefully. " + e.Message, c_cat);
			}

		}
		
		// Uninitializes the queues and any plugins already loaded when Start fails part way
		private void ReleaseAfterFailedStart()
		{
			try
			{
				_middleman.Uninit();
				_middlemanRecovery.Uninit();
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("ERROR: failed to uninitialize MiddleMan [{0}]", e.Message), c_cat);
			}
			if(_pluginslist == null)
				return;
			foreach(PluginContext paira in _pluginslist)
			{
				IPlugin pi = paira.plugin;
				try
				{
					pi.Uninit();
					IDisposable d = pi as IDisposable;
					if(d != null)
						d.Dispose();
				}
				catch(Exception e)
				{
					Trace.WriteLine(String.Format("Plugin[{0}] thrown an exception[{1}] while uninitializing...", pi.ToString(), e.Message), c_cat);
				}
			}
			_pluginslist.Clear();
		}

		// Retrieves the name of the plugin
		// No initialization is required
		public string GetPluginName()
		{
			return c_pluginname;
		}

		#endregion


		#region Processing

		/// <summary>
		/// Makes one synchronous pass over the recovery queue, processing items one at a time on
		/// this thread. It stops when GetNext returns null, when the stop event is set, or on the
		/// first exception.
		/// </summary>
		private void ProcessFailedItems()
		{
			Trace.WriteLine("ProcessFailedItems: >>", c_cat);
			if(_teStop != null)
			{
				try
				{
					Trace.WriteLine("ProcessFailedItems: resetting the recovery queue retriever...", c_cat);
					_middlemanRecovery.Reset();

					Trace.WriteLine("ProcessFailedItems: starting loop...", c_cat);
					// A zero timeout polls the event without blocking between items.
					while(!_teStop.WaitOne(0, false))
					{
						try
						{
							IMiddleManRxMessage message = _middlemanRecovery.GetNext();
							if(message == null)
							{
								Trace.WriteLine("ProcessFailedItems: no more items in the recovery queue, exiting...", c_cat);
								break;
							}

							CoordinatorThread cthread = new CoordinatorThread(this, _stoplock, _pluginlock, _pluginslist, _teStop, _host);
							ProcessContext pctx = new ProcessContext();
							pctx.Message = message;
							// Unlike the live path, recovery items run with bSubmitToFailed false,
							// and they run directly on this thread rather than through the thread
							// pool.
							pctx.bSubmitToFailed = false;
							pctx.bSuccess = false;

							Trace.WriteLine("ProcessFailedItems: calling ProcessMessage...", c_cat);
							cthread.ProcessMessage(pctx);
							Trace.WriteLine("ProcessFailedItems: calling ProcessMessage...ok", c_cat);
						}
						catch(COMException ce)
						{
							Trace.WriteLine("ERROR: ProcessFailedItems: COM exception:" + ce.ErrorCode + ",message:" + ce.Message, c_cat);
							_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed, ce));
							// Any failure ends the whole recovery pass; nothing retries the item
							// or the loop.
							break;
						}
						catch(Exception e)
						{
							Trace.WriteLine("ERROR: Processing: exception:" + e.Message, c_cat);
							_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed, e));
							break;
						}
					}
					Trace.WriteLine("ProcessFailedItems: loop stopped", c_cat);
				}
				catch(Exception e)
				{
					Trace.WriteLine(String.Format("ERROR: ProcessFailedItems: exception caught while processing failed items[{0}]", e.Message), c_cat);
				}
			}
			Trace.WriteLine("ProcessFailedItems: <<", c_cat);
		}

		#endregion

		#region MiddleMan Stuff

		protected bool InitMiddleMan()
		{
			Trace.WriteLine("Initializing MiddleMan...", c_cat);
			bool ret = false;
			try
			{
				//
				// Reae MiddleMan related settings from the registry key file
				// (this method is destined to go away for the sake of simplicity)
				//
				Trace.WriteLine("Reading registrykey.ini...", c_cat);
				// The same ProductPath setting is the base folder for plugin assemblies in
				// LoadPlugins.
				string strProductPath = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
				IniFile reg = new IniFile(strProductPath + "\\registrykey.ini");
				reg.Section = "registrykey";
				// Reads key "usekey" from section "registrykey", defaulting to an empty string
				// when absent.
				String ProductRoot = reg.GetStrVal("usekey", "");
				Trace.WriteLine(String.Format("Reading registrykey.ini...ok[{0}]", ProductRoot), c_cat);

				// Create property bag
				IPropertyBag bag;
				uint hr = CreatePropertyHolder(out bag);
				if(hr != 0)
				{
					// failed to create property bag
					Trace.WriteLine(String.Format("Failed to create property bag[{0}]", hr), c_cat);
					return false;
				}

				// Write registry root
				Object value = new Object();
				value = (Object)ProductRoot;
				// The COM Write signature takes the value by reference, hence the boxed object
				// variable.
				bag.Write(ItemSchema.PROPID_RegistryRoot, ref value);
				
				//
				// Initializing MiddleMan providing it with starting up settings
				//
				_middleman = new MiddleManRxClass();
				// Both queue objects are initialised from the same property bag.
				_middleman.Init(bag);
				Trace.WriteLine("Initializing MiddleMan...ok", c_cat);

				_middlemanRecovery = new MiddleManRxRecoveryClass();
				_middlemanRecovery.Init(bag);
				Trace.WriteLine("Initializing MiddleManRecovery...ok", c_cat);

				ret = true;
			}
			catch(COMException ce)
			{
				Trace.WriteLine(String.Format("ERROR: COM exception while initialzing MiddleMan[{0}, {1}]", ce.ErrorCode, ce.Message), c_cat);
				_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.MiddleManInitFailed, ce));
				this._middleman = null;
				ret = false;
			}
			catch(Exception e)
			{
				Trace.WriteLine("ERROR: Initializing MiddleMan: " + e.Message, c_cat);
				_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.MiddleManInitFailed, e));
				this._middleman = null;
				ret = false;
			}
			return ret;
		}
		#endregion
        
		#region Plugins Methods

		protected bool LoadPlugins()
		{
			Trace.WriteLine("Loading plugins", c_cat);
			Plugins data = new Plugins();

			// The plugin list is read from qasc.xml (or the file that the app setting AntispamQASCSettings
			// names, when another coordinator shares the config directory) in the host's config directory
			// into the typed Plugins DataSet, ignoring any inline schema.
			string strSettingsPath = _host.GetConfigDir() + "\\" + (ConfigurationSettings.AppSettings["AntispamQASCSettings"] ?? "qasc.xml");

			try
			{
				data.ReadXml(strSettingsPath, XmlReadMode.IgnoreSchema);
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("ERROR: failed to read the settings[{0}]", e.Message), c_cat);
				_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.SettingsLoadFailed, e));
				return false;
			}
			
			string strProductPath = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
			
			// An empty filter selects every row, sorted ascending by Priority. For example,
			// priorities 20, 5 and 10 load as 5, 10, 20, and _pluginslist keeps that order for
			// processing and for Stop.
			foreach(Plugins.PluginRow row in  data.Plugin.Select("", "Priority"))
			{
				if(! row.Enabled)
					Trace.WriteLine(String.Format("Plugin {0} from {1} is disabled", row.StartupObject, row.Path), c_cat);
				else
				{
					Assembly ppa;
					try
					{
						// Row paths are relative to ProductPath.
						ppa = System.Reflection.Assembly.LoadFrom(strProductPath + "\\" + row.Path);
					}
					catch(Exception e)
					{
						Trace.WriteLine(String.Format("ERROR: loading plugin '{0}'[{1}]", row.Path, e), c_cat);
						_host.LogException(GetPluginName(), 
							new CoordinatorException(CoordinatorErrorsEnum.PluginAssemblyNotFound, e));
						// Any failure here or below aborts the whole load and makes Start fail;
						// plugins already initialised stay in the list.
						return false;
					}
					Type myType = ppa.GetType(row.StartupObject);

					if(myType == null)
					{
						Trace.WriteLine(String.Format("ERROR: required type not found in assembly '{0}'", row.Path), c_cat);
						_host.LogException(GetPluginName(), 
							new CoordinatorException(CoordinatorErrorsEnum.PluginTypeNotFound));
						return false;
					}
					Trace.WriteLine(String.Format("Loading [{0}] from [{1}]", myType, row.Path), c_cat);

					// Checking assignability first means the cast after CreateInstance cannot fail
					// on type grounds.
					if(!typeof(IPlugin).IsAssignableFrom(myType))
					{
						Trace.WriteLine(String.Format("ERROR: interface is not supported in assembly '{0}'", row.Path), c_cat);
						_host.LogException(GetPluginName(), 
							new CoordinatorException(CoordinatorErrorsEnum.PluginTypeNotSupported));
						return false;
					}
					try
					{
						// Needs a public parameterless constructor; otherwise CreateInstance
						// throws and the catch below reports it.
						IPlugin ip = (IPlugin)Activator.CreateInstance(myType);
					
						// The plugin receives this object as its IHost, so during Init it can
						// already call GetSettingsDir and QueryForService.
						if(!ip.Init(this))
						{
							Trace.WriteLine(String.Format("ERROR: failed to initialize plugin in assembly '{0}'", row.Path), c_cat);
							_host.LogException(GetPluginName(), 
								new CoordinatorException(CoordinatorErrorsEnum.PluginInitFailed));
							return false;
						}

						// PluginContext is a value type; both fields are set before a copy is
						// boxed into the list.
						PluginContext ctx;
						ctx.plugin = ip;
						ctx.pluginData = row;

						_pluginslist.Add(ctx);
					}
					catch(Exception e)
					{
						Trace.WriteLine(String.Format("ERROR: initializing plugin in assembly '{0}' [{1}]", row.Path, e.Message), c_cat);
						_host.LogException(GetPluginName(), 
							new CoordinatorException(CoordinatorErrorsEnum.PluginInitFailed, e));
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region Private Methods

		//
		// Main thread method monitoring MiddleMan for new messages
		//
		private void Processing()
		{			
			Trace.WriteLine("Main thread started", c_cat);
			// Continue processing until stop event is received
			if(_teStop != null)
			{
				// Each pass handles one message; the loop ends on the stop event, on a null
				// message, or on any exception.
				while(!_teStop.WaitOne(0, false))
				{
					IMiddleManRxMessage message = null;
					try
					{
						Trace.WriteLine("Processing: starting wait on queue...", c_cat);
						// Blocks until a message arrives, and returns null once Stop has called
						// StopWaitOnQueue.
						message = _middleman.StartWaitOnQueue();
						if(message == null)
						{
							Trace.WriteLine("Processing: StopWaitOnQueue detected", c_cat);
							break;
						}
						Trace.WriteLine("Processing: creating new CoordinatorThread...", c_cat);
						CoordinatorThread cthread = new CoordinatorThread(this, _stoplock, _pluginlock, _pluginslist, _teStop, _host);
						Trace.WriteLine("Processing: queueing thread for execution...", c_cat);
						ProcessContext pctx = new ProcessContext();
						pctx.Message = message;
						pctx.bSubmitToFailed = true;
						pctx.bSuccess = false;
						// Queued and not awaited, so several messages can be processed
						// concurrently on pool threads while this loop goes back to waiting.
						ThreadPool.QueueUserWorkItem(new WaitCallback(cthread.ProcessMessage), pctx);
						Trace.WriteLine("Processing: queueing thread for execution...ok", c_cat);
					}
					catch(COMException ce)
					{
						Trace.WriteLine("ERROR: Processing: COM exception:" + ce.ErrorCode + ",message:" + ce.Message, c_cat);
						_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed, ce));
						// A single queue error ends the live loop; Stop then finds the thread
						// already finished when it joins.
						break;
					}
					catch(Exception e)
					{
						Trace.WriteLine("ERROR: Processing: " + e.Message, c_cat);
						_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed, e));
						break;
					}
				}
			}
			Trace.WriteLine("Shutting down main thread", c_cat);
		}

		#endregion

		// Returns the directory service instance. Initializes it if necessary
		private IGFIUserLocator GetDirectoryService()
		{
			// DCLocking pattern:
			if (_userLookups == null)
			{
				try
				{
					// Double-checked locking: the second null test stops two threads that both
					// passed the outer check from creating two instances.
					lock (this)
					{
						if (_userLookups == null)
						{
							// Connection string not supplied from the server
							// that normally gets it from an ini file
							// retrieving it from the settings file

							string connstr = ConfigurationSettings.AppSettings["DSConnStr"];
							if(connstr == null || connstr.Length == 0)
							{
								Trace.WriteLine("GetDirectoryService: connection string is missing from product.config, using default", c_cat);
								// Falls back to this default string when the setting is missing or
								// empty.
								connstr = "directorytype=ad";
							}

							IGFIDB gfiuserdb = new LANDETROUserDBClass();
							// The same COM object is opened as a database and then used through
							// its locator interface.
							gfiuserdb.Open(0, connstr);
                            _userLookups = (IGFIUserLocator)gfiuserdb;
							Trace.WriteLine("Directory service successfully initialized", c_cat);
						}
					}
				}
				catch(Exception e)
				{
					// A failure leaves the field null, so callers get null and the next call tries
					// again.
					Trace.WriteLine(String.Format("ERROR: Failed to initialize userlookups[{0}]", e.Message), c_cat);
				}
			}
			return _userLookups;
		}

		private string _settingsdir;
		protected IServiceHost _host;

		// shutdown management
		private Thread _thProcess;
		private Thread _thRecovery;
		/// <summary>
		/// Stays null until Start has opened the queues and loaded the plugins.
		/// </summary>
		private ManualResetEvent _teStop;
		/// <summary>
		/// Held for writing by Stop while it shuts down; passed to every CoordinatorThread.
		/// </summary>
		private ReaderWriterLock _stoplock;
		private ReaderWriterLock _pluginlock;
		/// <summary>
		/// Bounds the writer-lock wait and, plus one second, the join of the main thread.
		/// </summary>
		private TimeSpan _stoptimeout = TimeSpan.FromSeconds(20);

		// Plugins management
		protected ArrayList _pluginslist = new ArrayList(4);
	
		// MiddleMan queue
		protected IMiddleManRx	_middleman;
		/// <summary>
		/// Drained once at startup by ProcessFailedItems and uninitialized in Stop.
		/// </summary>
		protected IMiddleManRxRecovery _middlemanRecovery;
		/// <summary>
		/// Created lazily by GetDirectoryService and cached for later calls.
		/// </summary>
		protected IGFIUserLocator _userLookups;

		private bool _disposed = false;
	}
}	
