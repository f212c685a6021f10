/*
 * Runs a queue-driven message service. Start configures a live queue reader and a recovery queue
 * reader, then loads plugins from an XML settings file in priority order. It then starts a
 * recovery thread that replays recovery-queue messages one at a time, and a main thread that waits
 * on the live queue and passes each message to the thread pool. Both threads build a
 * CoordinatorThread per message, sharing the stop and plugin locks, the plugin list, the stop
 * event and the host. Stop reverses this: it signals, takes the stop writer lock, unblocks the
 * queue wait, joins the threads, uninitializes both readers, then each plugin in load order.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using System.Reflection;
using MEC.ConfigurationServices;
using LANDETRO.ML.MiddleMan;
using ML.Svc;

namespace MEC.QAS
{
	using System;
	using System.Runtime.InteropServices;
	using System.Diagnostics;
	using System.Threading;
	using System.Configuration;
	using System.Globalization;
	using System.IO;
	using System.Collections;
	using System.Data;
	using System.Reflection;
    using System.Runtime.Remoting;
    using System.Security;
    using System.Security.Principal;
	using MEC.ConfigurationServices;
	using LANDETRO.ML.MiddleMan;
	using ML.Svc;
	using LANDETRO.UserLookups;
	using Plugins = SelraNix.ML.QAS.Plugins;

	/// <summary>
	/// Wraps one received message with its transaction calls and the flags that decide how an abort
	/// is reported.
	/// </summary>
	class ProcessContext
	{
		private IMiddleManRxMessage _message;
		/// <summary>
		/// Sent to ReceiveTransAbort as 1 or 0. The recovery loop sets it false and the main loop
		/// sets it true.
		/// </summary>
		internal bool bSubmitToFailed;
		internal bool bSuccess;
    
		internal void CommitTrans()
		{		
			_message.ReceiveTransCommit();
		}
        
		/// <summary>
		/// Writes each saved property back into the message's property bag before aborting, so the
		/// aborted message carries those values again.
		/// </summary>
		internal void AbortTrans( Hashtable properties )
		{
			// put properties back
			IMiddleManPropertyBag bag = (IMiddleManPropertyBag)_message;
			foreach( DictionaryEntry de in properties )
			{
				object v = de.Value;
				bag.Write( de.Key.ToString(), ref v );
			}

			_message.ReceiveTransAbort( (bSubmitToFailed ? 1 : 0));
		}
        
		internal void BeginTrans()
		{		
			_message.ReceiveTransBegin();
		}

		internal IMiddleManRxMessage Message
		{
			get { return _message;}
			set { _message = value;}
		}
	}
	/// <summary>
	/// QAS Coordinator class
	/// </summary>
	public class Coordinator : MarshalByRefObject, IHost, ML.Svc.IServicePlugin, IDisposable
	{
		const string _cat = "QAS Coordinator";
		const string _pluginname = "QAS.Coordinator";
		protected IServiceHost _host;
		protected ArrayList  _pluginslist = new ArrayList( 4);
		private string	_settingsdir;
		private Thread _thProcess;
		private Thread _thRecovery;
		private ManualResetEvent _teStop = null;
		/// <summary>
		/// Twenty seconds, used as the writer-lock timeout in Stop. The same value plus one second,
		/// 21 seconds, is the limit for each thread join.
		/// </summary>
		private TimeSpan _stoptimeout = new TimeSpan(0, 0, 20 /*sec*/);
		/// <summary>
		/// Stop takes this as a writer. It is passed to every CoordinatorThread, which is how Stop
		/// can wait out work in progress.
		/// </summary>
		private ReaderWriterLock _stoplock;
		private ReaderWriterLock _pluginlock;
		protected IMiddleManRx _middleman;
		/// <summary>
		/// A separate reader for the recovery queue, used only by ProcessFailedItems.
		/// </summary>
		protected IMiddleManRxRecovery _middlemanRecovery;
		/// <summary>
		/// Created on first demand by GetDirectoryService and then reused.
		/// </summary>
		protected IGFIUserLocator	_userLookups;

		/// <summary>
		/// Applies the uiCulture setting to the thread running the constructor only. A missing
		/// value, or "en" in any letter case, leaves the defaults in place.
		/// </summary>
		public Coordinator()
		{
            String culture = System.Configuration.ConfigurationManager.AppSettings["uiCulture"];
            if (culture != null && culture.ToLower() != "en")
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(culture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            }
        }

        #region IDisposable Members

        // propbag.dll's CreatePropertyHolder: the property holder that MailEssentials.Utilities creates
        // (no native propbag.dll here)
        private static uint CreatePropertyHolder(out IPropertyBag pBag) { pBag = (IPropertyBag)MailEssentials.Utilities.NativeWrappers.PropertyBag.CreatePropertyBag(); return 0; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing, the loop calls ReleaseComObject until the live reader's COM reference
        /// count reaches zero. The finalizer passes false, so that path only marks the object as
        /// disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if( disposing )
                {
                    if( _middleman != null )
                    {
                       while( Marshal.IsComObject( _middleman ) && Marshal.ReleaseComObject( _middleman ) > 0);
                       _middleman = null;
                    }
                }
            }
            _disposed = true;		
        }

        ~Coordinator()
        {
            Dispose(false);
        }
        private bool _disposed = false;
        #endregion

        /// <summary>
        /// Returns an empty string until Init has stored the host's config directory.
        /// </summary>
        public string GetSettingsDir()
		{
			if( _settingsdir != null )
			{
				return _settingsdir;
			}
			return string.Empty;
		}

		#region IServicePlugin Members

		/// <summary>
		/// Must run before Start, because LoadPlugins and every error-logging path use _host.
		/// Remoting is configured from the application's own config file.
		/// </summary>
		public bool Init(IServiceHost host)
		{
			Trace.WriteLine( "Init, host: " + (host == null ? "no host" : host.ToString()), _cat);
			_host = host;
			_settingsdir = _host.GetConfigDir();

            // configure remoting services if any
            RemotingConfiguration.Configure( AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false );

			return true;
		}

		/// <summary>
		/// The order matters. The queue readers come first, then plugins; a plugin failure releases
		/// both. The stop event, locks and threads are only created once both steps succeed.
		/// </summary>
		public bool Start()
		{
			Trace.WriteLine( "Start", _cat);
	
			if( !InitMiddleMan())
			{
				Trace.WriteLine("ERROR: Failed to initialize middleman", _cat);
				return false;
			}

			if( !LoadPlugins() )
			{
				Trace.WriteLine( "ERROR: Failed to initialize plugins", _cat);
				ReleaseAfterFailedStart();
				return false;
			}

			// Stop does nothing while this is null, so a failed Start leaves nothing to stop.
			_teStop = new ManualResetEvent( false);

			// first process failed items, if any
			Trace.WriteLine( "Creating thread to process failed items...", _cat);
			// Both locks must exist before either thread starts, since each message's
			// CoordinatorThread receives them.
			_stoplock = new ReaderWriterLock();
			_pluginlock = new ReaderWriterLock();
			// The recovery thread starts first, but it runs alongside the main thread rather than
			// before it.
			Thread th = new Thread( new ThreadStart(ProcessFailedItems));
			_thRecovery = th;
			th.Start();
			Trace.WriteLine( "ProcessFailed started, proceeding...", _cat);

			// start main worker thread
			Trace.WriteLine( "Starting main worker thread...", _cat);
			_thProcess = new Thread( new ThreadStart(Processing));
			_thProcess.Start();
			return true;
		}

		/// <summary>
		/// If the writer lock cannot be taken within the timeout, AcquireWriterLock throws. The
		/// outer catch then logs the error and the remaining steps are skipped.
		/// </summary>
		public void Stop()
		{
			Trace.WriteLine( "Stop", _cat);

			try
			{
				// signal to main thread that its hour has come
				if(_teStop != null)
				{
					Trace.WriteLine("Signal main thread to stop...", _cat);
					// time to wake and stop
					_teStop.Set();

					// acquire lock
					_stoplock.AcquireWriterLock( _stoptimeout );
					
					// way to bail out waiting thread in MiddleMan::StartWaitOnQueue()
					try
					{
						// cancel processing
						if(_middleman != null)
						{
							// StartWaitOnQueue then returns null, which Processing treats as its
							// signal to leave the loop.
							_middleman.StopWaitOnQueue();
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine( string.Format( "ERROR: StopWaitOnQueue failed [{0}]", e.Message), _cat);
					}

					// wait for thread to finish
					//	(just to be sure thread finalization code was executed)
					//	but do not wait indefinetely
					if( _thProcess != null)
					{
						// Waits up to 21 seconds for the main loop to exit before forcing it down.
						if (_thProcess.Join( _stoptimeout.Add( TimeSpan.FromSeconds( 1))) )
						{
							Trace.WriteLine( "Thread stoped", _cat);
						}
						else
						{
							Trace.WriteLine("Terminating thread...", _cat);
							// force thread termination in this case
							_thProcess.Abort();
						}

					}

					// free pipe thread here so it can't access released objects
					if( _thRecovery != null )
						_thRecovery.Join( _stoptimeout.Add( TimeSpan.FromSeconds( 1)) );
					// The readers are uninitialized only after the joins, once the loops that read
					// from them have been given time to finish.
					_middleman.Uninit();
					_middlemanRecovery.Uninit();

					Trace.WriteLine( "Disposing the plugins...", _cat);

					// dispose objects in the order they were loaded
                    foreach( PluginContext pc in _pluginslist )
                    {
                        IPlugin plugin = pc.plugin;

                        // An Uninit failure or exception is only logged. The plugin is still
                        // disposed and the loop moves on to the next plugin.
                        try
                        {
                            if (!plugin.Uninit())
                            {
                                Trace.WriteLine(string.Format("Plugin[{0}] failed to uninitialize..."
                                    , plugin.ToString()), _cat);
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(string.Format("Plugin[{0}] thrown an exception[{1}] while uninitializing..."
                                , plugin.ToString(), e.Message), _cat);
                        }

                        // If the plugin is disposable, let us dispose of it first
                        IDisposable disposablePlugin = plugin as IDisposable;
                        if (disposablePlugin != null)
                        {
                            Trace.WriteLine(string.Format("Plugin[{0}] is disposable...", plugin.ToString()), _cat);
                            disposablePlugin.Dispose();
                        }
                    }

					// release lock
					_stoplock.ReleaseWriterLock();

					Trace.WriteLine("Full stop", _cat);
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "ERROR: cannot stop gracefully. " + e.Message, _cat);
			}
		}

		// Uninitializes the queues and any plugins already loaded when Start fails part way
		private void ReleaseAfterFailedStart()
		{
			// A failure in either reader's Uninit is logged and does not prevent plugin cleanup.
			try
			{
				_middleman.Uninit();
				_middlemanRecovery.Uninit();
			}
			catch( Exception e )
			{
				Trace.WriteLine( string.Format( "ERROR: failed to uninitialize MiddleMan [{0}]", e.Message), _cat);
			}
			// Only plugins that loaded before the failure are in the list. Each is uninitialized
			// and disposed in load order.
			foreach( PluginContext pc in _pluginslist )
			{
				try
				{
					pc.plugin.Uninit();
					IDisposable disposablePlugin = pc.plugin as IDisposable;
					if( disposablePlugin != null )
						disposablePlugin.Dispose();
				}
				catch( Exception e )
				{
					Trace.WriteLine( string.Format( "Plugin[{0}] thrown an exception[{1}] while uninitializing...", pc.plugin.ToString(), e.Message), _cat);
				}
			}
			// Emptying the list means a later Start does not see plugins that have already been
			// released.
			_pluginslist.Clear();
		}

		public string GetPluginName()
		{
			return _pluginname;
		}

		#endregion

		/// <summary>
		/// Runs on the recovery thread and calls ProcessMessage synchronously, so recovered
		/// messages are handled one at a time. The loop ends when GetNext returns null, when the
		/// stop event is set, or on the first exception, which is logged and ends recovery.
		/// </summary>
		private void ProcessFailedItems()
		{
			Trace.WriteLine( "ProcessFailedItems: >>", _cat);
			if( _teStop != null )
			{
				try
				{
					Trace.WriteLine( "ProcessFailedItems: resetting the recovery queue retriever...", _cat);
					// Called once, before any GetNext.
					_middlemanRecovery.Reset();

					Trace.WriteLine( "ProcessFailedItems: starting loop...", _cat);
					// A zero timeout polls the event without blocking, so the stop check happens
					// between messages.
					while( !_teStop.WaitOne( 0, false))
					{
						try 
						{
							IMiddleManRxMessage msg = _middlemanRecovery.GetNext();
							if( msg == null )
							{
								Trace.WriteLine( "ProcessFailedItems: no more items in the recovery queue, exiting...", _cat);
								break;
							}	


							// create collector thread
							CoordinatorThread ct = new CoordinatorThread( this, _stoplock, _pluginlock, _pluginslist, _teStop, _host);

							ProcessContext context = new ProcessContext();
							context.Message = msg;
							// False means an abort on this path passes 0 to ReceiveTransAbort.
							context.bSubmitToFailed = false;
							context.bSuccess = false;

							Trace.WriteLine( "ProcessFailedItems: calling ProcessMessage...", _cat);
							ct.ProcessMessage( context );
							Trace.WriteLine( "ProcessFailedItems: calling ProcessMessage...ok", _cat);
						}
						catch( COMException com )
						{
							Trace.WriteLine("ERROR: ProcessFailedItems: COM exception:" + com.ErrorCode + ",message:" + com.Message , _cat);
							
							_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed , com));
							break;
						}
						catch( Exception e )
						{
							Trace.WriteLine("ERROR: Processing: exception:" + e.Message , _cat);
							
							_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed , e));
							break;
						}
					}
					Trace.WriteLine( "ProcessFailedItems: loop stopped", _cat);
				}
				catch( Exception e )
				{
					Trace.WriteLine(  string.Format( "ERROR: ProcessFailedItems: exception caught while processing failed items[{0}]", e.Message), _cat);
				}
			}
			Trace.WriteLine( "ProcessFailedItems: <<", _cat);
		}

		/// <summary>
		/// Reads the registry root from registrykey.ini under ProductPath. It then fills one
		/// property bag for the live reader with five queues sharing a base name, recovery enabled
		/// and a recovery queue name. A second bag for the recovery reader repeats the root,
		/// folder, base name and recovery queue name but names its own log file. Any exception is
		/// logged, the live reader is set to null, and the method returns false.
		/// </summary>
		protected bool InitMiddleMan()
		{
			Trace.WriteLine( "Initializing MiddleMan...", _cat);

			bool bRet = false;
			try
			{
				// read registry key
				Trace.WriteLine( "Reading registrykey.ini...", _cat);
				string productPath = ConfigurationManager.AppSettings["ProductPath"];
				IniFile iniFile =  new IniFile( productPath + "\\registrykey.ini");
				iniFile.Section = "registrykey";
				string regkey = iniFile.GetStrVal( "usekey","");
				Trace.WriteLine( string.Format( "Reading registrykey.ini...ok[{0}]", regkey), _cat);

				// create property bag for middleman
				IPropertyBag pBag;
				uint hr = CreatePropertyHolder( out pBag);
				if( hr != 0 )
				{
					Trace.WriteLine( string.Format( "Failed to create property bag[{0}]", hr), _cat);
					return false;
				}

				object vr = regkey;
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_RegistryRoot , ref vr );

				string middleQueuePath = ConfigurationManager.AppSettings["MalwareMiddleQueuePath"];
                // With no configured path, the folder defaults to ProductPath\MiddleQueue.
                if (string.IsNullOrEmpty(middleQueuePath))
                    middleQueuePath = System.IO.Path.Combine(productPath, "MiddleQueue");

				Trace.WriteLine( string.Format( "MiddleQueuePath: {0}", middleQueuePath), _cat);
				object vr1 = middleQueuePath;
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_MiddleManFolder , ref vr1 );

				object vr2 = "middleman_midlayer";
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_RxLogFile , ref vr2 );

				int numQueues = 5;
				object vr3 = numQueues;
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_NumberOfQueues , ref vr3 );

				string queueNameBase = "midlayerqueue";
				object vr4 = queueNameBase;
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_QueueNameBase , ref vr4 );

				bool recoveryEnable = true;
				object vr5 = recoveryEnable;
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_RecoveryEnable , ref vr5 );

				string queueNameRecvoery = "recovery";
				object vr6 = queueNameRecvoery;
				pBag.Write( MEC.ItemSchema.LANDETRO_PROPID_QueueNameRecovery , ref vr6 );

				_middleman = new MiddleManRxClass();
				_middleman.Init( pBag);

				Trace.WriteLine( "Initializing MiddleMan...ok", _cat);

				// now do the same for recovery
				IPropertyBag pBag2;
				hr = CreatePropertyHolder( out pBag2);
				if( hr != 0 )
				{
					Trace.WriteLine( string.Format( "Failed to create property bag[{0}]", hr), _cat);
					return false;
				}

				object vrr = regkey;
				pBag2.Write( MEC.ItemSchema.LANDETRO_PROPID_RegistryRoot , ref vrr );

				object vrr1 = middleQueuePath;
				pBag2.Write( MEC.ItemSchema.LANDETRO_PROPID_MiddleManFolder , ref vrr1 );

				object vrr2 = "middleman_midlayer_recovery";
				pBag2.Write( MEC.ItemSchema.LANDETRO_PROPID_RecoveryLogFile , ref vrr2 );

				object vrr3 = queueNameBase;
				pBag2.Write( MEC.ItemSchema.LANDETRO_PROPID_QueueNameBase , ref vrr3 );
				// Reuses vr6, so both readers are given the same recovery queue name.
				pBag2.Write( MEC.ItemSchema.LANDETRO_PROPID_QueueNameRecovery , ref vr6 );

				_middlemanRecovery = new MiddleManRxRecoveryClass();
				_middlemanRecovery.Init( pBag2 );
				Trace.WriteLine( "Initializing MiddleManRecovery...ok", _cat);
				bRet = true;
			}
			catch( COMException com)
			{
				Trace.WriteLine( string.Format( "ERROR: COM exception while initialzing MiddleMan[{0}, {1}]", com.ErrorCode, com.Message), _cat);
				_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.MiddleManInitFailed, com));
				_middleman = null;
				bRet = false;
			}
			catch( Exception e)
			{
				Trace.WriteLine( "ERROR: Initializing MiddleMan: " + e.Message, _cat);
				_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.MiddleManInitFailed, e));
				_middleman = null;
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Loads plugins
		/// </summary>
		protected bool LoadPlugins()
		{
			Trace.WriteLine( "Loading plugins", _cat);

			// first read configuration
			Plugins dsplugin = new Plugins();

			string filename = _host.GetConfigDir() + "\\qasc.xml";

			try
			{
				dsplugin.ReadXml( filename, XmlReadMode.IgnoreSchema );
			}
			catch( Exception e)
			{
				Trace.WriteLine( string.Format( "ERROR: failed to read the settings[{0}]", e.Message), _cat);
				_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.SettingsLoadFailed, e));
				return false;
			}
		
			// instantiate plugins
			string productPath = ConfigurationManager.AppSettings["ProductPath"];
			// An empty filter with the sort "Priority" returns every row in ascending priority.
			// That is both the load order and, later, the uninit order.
			foreach( DataRow dr in dsplugin.Plugin.Select("", "Priority"))
			{
				Plugins.PluginRow pr = (Plugins.PluginRow)dr;
				if( pr.Enabled == false)
				{
					Trace.WriteLine( string.Format( "Plugin {0} from {1} is disabled", pr.StartupObject, pr.Path), _cat);
					continue;
				}

				Assembly asm;
				try
				{
					// Plugin paths in the settings are relative to ProductPath.
					asm = Assembly.LoadFrom( productPath + "\\" + pr.Path);
				}
				catch(Exception e)
				{
					Trace.WriteLine( string.Format( "ERROR: loading plugin '{0}'[{1}]", pr.Path, e), _cat);
					_host.LogException( GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.PluginAssemblyNotFound, e));
					return false;
				}

				Type	T = asm.GetType( pr.StartupObject);
				if(T == null)
				{
					Trace.WriteLine( string.Format( "ERROR: required type not found in assembly '{0}'", pr.Path), _cat);
					_host.LogException( GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.PluginTypeNotFound));
					return false;
				}

				Trace.WriteLine( string.Format( "Loading [{0}] from [{1}]", T, pr.Path), _cat);
				// Rejects types that cannot be cast to IPlugin before any instance is created.
				if( !typeof(IPlugin).IsAssignableFrom( T ) )
				{
					Trace.WriteLine( string.Format( "ERROR: interface is not supported in assembly '{0}'", pr.Path), _cat);
					_host.LogException( GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.PluginTypeNotSupported));
					return false;
				}

				// create instance
				try
				{
					// create plugin component
					IPlugin p = (IPlugin) Activator.CreateInstance(T);
					// Each plugin receives this coordinator as its IHost, which gives it access to
					// QueryForService and GetSettingsDir.
					if( !p.Init( this ) )
					{
						Trace.WriteLine( string.Format( "ERROR: failed to initialize plugin in assembly '{0}'", pr.Path), _cat);
						_host.LogException( GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.PluginInitFailed));
						return false;
					}
                    // Declared without new and filled field by field, so PluginContext is a value
                    // type and the list stores a boxed copy.
                    PluginContext pc;
					pc.plugin = p;
					pc.pluginData = pr;
					_pluginslist.Add(pc);
				}
				catch(Exception e)
				{
					Trace.WriteLine( string.Format( "ERROR: initializing plugin in assembly '{0}' [{1}]", pr.Path, e.Message), _cat);
					_host.LogException( GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.PluginInitFailed, e));
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// StartWaitOnQueue blocks until a message arrives or StopWaitOnQueue is called. Any
		/// exception is logged and ends the loop for good; nothing restarts it.
		/// </summary>
		private void Processing()
		{
			Trace.WriteLine( "Main thread started", _cat);

			if(_teStop != null)
			{
				while(!_teStop.WaitOne( 0, false))
				{
					IMiddleManRxMessage msg = null;
					try 
					{
						Trace.WriteLine( "Processing: starting wait on queue...", _cat);

						// wait for new item to complete
                        msg = _middleman.StartWaitOnQueue();
						if( msg == null )
						{
							Trace.WriteLine( "Processing: StopWaitOnQueue detected", _cat);
							break;
						}
			
						Trace.WriteLine( "Processing: creating new CoordinatorThread...", _cat);

						// create collector thread
						CoordinatorThread ct = new CoordinatorThread( this, _stoplock, _pluginlock, _pluginslist, _teStop, _host);

						// run it on pool thread
						Trace.WriteLine( "Processing: queueing thread for execution...", _cat);
						// pack message for thread
						ProcessContext context = new ProcessContext();
						context.Message = msg;
						context.bSubmitToFailed = true;
						context.bSuccess = false;
						// Handing the message to the pool lets this thread go straight back to
						// waiting, so several messages can be processed at the same time.
						ThreadPool.QueueUserWorkItem( new WaitCallback( ct.ProcessMessage), context);
						Trace.WriteLine( "Processing: queueing thread for execution...ok", _cat);
					}
					catch( COMException com )
					{
						Trace.WriteLine("ERROR: Processing: COM exception:" + com.ErrorCode + ",message:" + com.Message , _cat);
						
						_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed, com));
						break;
					}
					catch( Exception e )
					{
						Trace.WriteLine("ERROR: Processing: " + e.Message , _cat);
						
						_host.LogException(GetPluginName(), new CoordinatorException(CoordinatorErrorsEnum.ProcessingFailed, e));
						break;
					}
				}
			}

			Trace.WriteLine( "Shutting down main thread", _cat);
		}


		#region IHost Members
		/// <summary>
		/// Uses a check, then a lock, then a second check, so concurrent callers create at most one
		/// lookup object. If Open throws, the error is logged and null is returned, and the next
		/// call tries again.
		/// </summary>
		IGFIUserLocator GetDirectoryService()
		{
            if( _userLookups == null )
            {
                try
                {
                    lock( this )
                    {
                        if(_userLookups == null)
						{
							string strConnStrDirSvc = ConfigurationManager.AppSettings["ConnStrDirSvc"];
							if( strConnStrDirSvc == null || strConnStrDirSvc.Length == 0 )
							{
								Trace.WriteLine( "GetDirectoryService: connection string is missing from product.config, using default", _cat );
								// Without a configured connection string, "directorytype=ad" is
								// used.
								strConnStrDirSvc = "directorytype=ad";
							}
							LANDETROUserDBClass ul = new LANDETROUserDBClass();
							ul.Open( 0, strConnStrDirSvc );
							_userLookups = (IGFIUserLocator)ul;
							Trace.WriteLine("Directory service successfully initialized", _cat);
						}
                    };
                }
                catch( Exception e )
                {
                    Trace.WriteLine("ERROR: Failed to initialize userlookups[" + e.Message + "]", _cat);
                }
            }
            return _userLookups;
		}

		public object QueryForService(Guid serviceID)
		{
			// Only the directory service ID is answered; any other ID returns null.
			if(serviceID == Services.DirectoryService)
			{
				return GetDirectoryService();
			}
			else
			{
				return null;
			}
		}
		#endregion

		#region Remoting
		/// <summary>
		/// Returning null gives a lease that never expires, so remote references stay valid as long
		/// as the domain runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// To 'live' as long as the application domain itself
			return null;
		}


		#endregion
	}
}
