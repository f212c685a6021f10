/*
 * Hosts a set of plugins inside a Windows service process, or inside a console session when Main
 * gets no recognized switch. Main dispatches on its first argument to run under the service
 * control manager, to install, or to uninstall; otherwise it calls OnStart directly, waits for
 * Enter, then calls OnStop. OnStart reads the plugin list from the XML settings and loads each
 * enabled plugin's assembly to check its startup type. It then creates a separate application
 * domain for the plugin, and initializes and starts it with this object as its host. Started
 * plugins are kept in start order and stopped in reverse by OnStop, while the _isservice flag
 * decides whether messages go to the event log or to the console.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.ServiceProcess;
using System.Diagnostics;
using System.Configuration;
using System.Configuration.Install;
using System.Threading;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using System.Reflection;
using LANDETRO.Common;
using LANDETRO.Common.Localization;
using ML.Svc;

namespace SelraNix.ML.SVC
{
	//	Service
	public class AttendantService : ServiceBase, IServiceHost
	{
		/// <summary>
		/// Event IDs written with each log entry, grouped by thousands into start, processing, stop
		/// and plugin-exception ranges; OnStart also passes 1000 to 1004 as literals that match
		/// these members.
		/// </summary>
		public enum RegisteredEvents
		{
			Start                   = 1000,
			StartErrorSettings		= 1001,
			StartErrorPluginLoad    = 1002,
			StartErrorInitPlugin    = 1003,
			StartErrorStartPlugin   = 1004,
            StartErrorException     = 1005,
            StartPluginStarted      = 1006,

            Processing              = 2000,

            Stop                    = 3000,
            StopErrorStopPlugin     = 3001,

            PluginException         = 4000
		}

        /// <summary>
        /// Category passed to every Trace.WriteLine call so the host's trace output can be told
        /// apart.
        /// </summary>
        private const string strCat = "Attendant Service";

		/// <summary>
		/// Plugins that both initialized and started, in start order; OnStop walks it from the end,
		/// and OnStart replaces it with a new list each time.
		/// </summary>
		private ArrayList	 arrPlugins = null;
		/// <summary>
		/// Every domain created for an enabled plugin whose type passed the checks; a domain whose
		/// plugin fails to initialize or start is removed and unloaded.
		/// </summary>
		private ArrayList    _AppDomainsList = null;

        /// <summary>
        /// Set to true only by StartService; the three logging methods use it to choose between the
        /// event log and the console.
        /// </summary>
        private bool _isservice = false;

        SimpleStrings simpleStrings = null;

		/// <summary>
		/// Service name and event source both come from app settings. The BeginInit/EndInit pair
		/// runs simpleStrings through its initialization sequence before any GetString lookup.
		/// </summary>
		public AttendantService()
		{
			// Auto-configure the ServicaBase instance.
            this.ServiceName = System.Configuration.ConfigurationSettings.AppSettings["MiddleLayerServiceName"];
			// Auto-register EventLog source. This will fail if the service is not running under Administrator rights.
			EventLog.Source = System.Configuration.ConfigurationSettings.AppSettings["MiddleLayerEventLogSource"];
			// We need the service to start even if we can't register the EventSource, in which
			// case the AutoLog property needs to be false.
			AutoLog = false;
			
			// init simple strings
			simpleStrings = new SimpleStrings();
            ((System.ComponentModel.ISupportInitialize)(simpleStrings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(simpleStrings)).EndInit();
		}

		[MTAThread]
		static void Main(string[] args)
		{
            Trace.WriteLine("Main. Params passed: " + args.Length, strCat);
			// process calls from SCM
			if (args.Length > 0)
			{
				// The switch is lowercased, so "-SERVICE" also matches; any other first argument
				// falls through to console mode.
				switch (args[0].ToLower())
				{
					case "-service":
						StartService(args);
						return;
					case "-register":
						RegisterService(args);
						return;
					case "-unregister":
						UnRegisterService(args);
						return;
				}
			}

            // Fake a start from SCM
            AttendantService settings = new AttendantService();

            // Start the service
            System.Console.WriteLine("Starting host");
			// With _isservice still false, every message from the start sequence is printed to the
			// console instead of the event log.
			settings.OnStart(null);

            System.Console.WriteLine("The host application is currently running. " +
                "Press Enter to exit.");

			// Now we must wait indefinitely so the SingletonFactories
			// and plugins can work.
			System.Console.ReadLine();

			// Reached after Enter is pressed; stops the started plugins in reverse order.
			settings.OnStop();
		}
		
		/// <summary>
		/// Writes an information entry in service mode; a failure to write, for example when the
		/// event source could not be registered, is only traced and not rethrown to the caller.
		/// </summary>
		public void LogEvent(string Message, int EventID)
		{
			if (_isservice)
			{
			    try
			    {
				    EventLog.WriteEntry(Message, EventLogEntryType.Information, EventID);
			    }
			    catch (Exception ex)
			    {
                    Trace.WriteLine("Error: Cannot write to event log: " + ex.Message, strCat);
			    }
			}
			else
				System.Console.WriteLine("Message id:"+EventID+" : "+Message);
		}

		/// <summary>
		/// Looks up the plugin's name through the IServicePlugin interface and reuses the string
		/// overload.
		/// </summary>
		public void LogException(IServicePlugin Plugin, Exception Exception)
		{
			LogException(Plugin.GetPluginName(), Exception);
		}
		
		/// <summary>
		/// A LocalizedException supplies its own localized text and event ID, replacing the plain
		/// message and 4000. A plain exception with message "x" from plugin "P" is logged with ID
		/// 4000, and its text is the ERROR.PluginException format with P and x filled in. The entry
		/// is always a warning, never an error.
		/// </summary>
		public void LogException(string PluginName, Exception Exception)
		{
			string msg = Exception.Message;
			int eventId = (int)RegisteredEvents.PluginException;
			if(Exception is LocalizedException){
				LocalizedException lEx = (LocalizedException)Exception;
				msg = lEx.GetLocalizedMessage();
				eventId = lEx.GetMessageEventLogID();
			}
            string strMsg = string.Format(simpleStrings.GetString("ERROR.PluginException"), PluginName, msg);

			LogWarning(strMsg, eventId);
		}

        /// <summary>
        /// Returns the SettingsDir setting exactly as written, otherwise the base directory.
        /// Callers append a file name directly, so a configured value needs its own trailing
        /// separator.
        /// </summary>
        public string GetConfigDir()
        {
            string strCfgDir = System.Configuration.ConfigurationSettings.AppSettings["SettingsDir"];
            if (strCfgDir != null)
                return strCfgDir;
            else
                return System.AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Same routing as LogEvent, but writes a warning entry.
        /// </summary>
        public void LogWarning(string Message, int EventID)
        {
            if (_isservice)
            {
                try
                {
                    EventLog.WriteEntry(Message, EventLogEntryType.Warning, EventID);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: Cannot write to event log: " + ex.Message, strCat);
                }
            }
            else
                System.Console.WriteLine("Warning message id:" + EventID + " : " + Message);
        }

        /// <summary>
        /// Same routing as LogEvent, but writes an error entry.
        /// </summary>
        public void LogError(string Message, int EventID)
        {
            if (_isservice)
            {
                try
                {
                    EventLog.WriteEntry(Message, EventLogEntryType.Error, EventID);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: Cannot write to event log: " + ex.Message, strCat);
                }
            }
            else
                System.Console.WriteLine("Error message id:" + EventID + " : " + Message);
        }

		protected static void StartService(string[] args)
		{
            Trace.WriteLine("Start Service", strCat);

			ServiceBase[] ServicesToRun;
			AttendantService settings = new AttendantService();
			// Set before Run so that every callback from the service control manager logs to the
			// event log.
			settings._isservice = true;
			ServicesToRun = new ServiceBase[] { settings };

			// Blocks until the service is stopped.
			ServiceBase.Run(ServicesToRun);
		}

		protected static void RegisterService(string[] args)
		{
            Trace.WriteLine("Register Service", strCat);

			InstallContext Context = new InstallContext("Install.log", null);
			// The " -service" suffix makes the service control manager start the program with the
			// switch that Main routes to StartService.
			Context.Parameters["assemblypath"] = Assembly.GetExecutingAssembly().Location + " -service";

			ServiceProcessInstaller ProcessInstaller = new ServiceProcessInstaller();
			ProcessInstaller.Account = ServiceAccount.LocalSystem;

			ServiceInstaller ServiceInstaller = new ServiceInstaller();
            ServiceInstaller.ServiceName = System.Configuration.ConfigurationSettings.AppSettings["MiddleLayerServiceName"];
			ServiceInstaller.StartType = ServiceStartMode.Automatic;

			Installer Installer = new Installer();
			Installer.Context = Context;
			Installer.Installers.Add(ProcessInstaller);
			Installer.Installers.Add(ServiceInstaller);
			Hashtable state = new Hashtable();
			// Install fills the state table, which uninstalling needs back later.
			Installer.Install(state);

			IFormatter Formatter = new BinaryFormatter();
			Formatter.Binder = new InstallStateBinder();
			// The relative name resolves against the current directory, so UnRegisterService must
			// run from the same directory.
			FileStream Stream = new FileStream("InstallState.dat", FileMode.Create);
			Formatter.Serialize(Stream, state);
			Stream.Close();

            Trace.WriteLine("Register OK", strCat);
		}

		protected static void UnRegisterService(string[] args)
		{
            Trace.WriteLine("UnRegister Service", strCat);

			InstallContext Context = new InstallContext("Install.log", null);
			// No switch is appended here, because uninstalling does not launch the service.
			Context.Parameters["assemblypath"] = Assembly.GetExecutingAssembly().Location;

			ServiceProcessInstaller ProcessInstaller = new ServiceProcessInstaller();
			ProcessInstaller.Account = ServiceAccount.LocalSystem;

			ServiceInstaller ServiceInstaller = new ServiceInstaller();
            ServiceInstaller.ServiceName = System.Configuration.ConfigurationSettings.AppSettings["MiddleLayerServiceName"];
			ServiceInstaller.StartType = ServiceStartMode.Manual;

			Installer Installer = new Installer();
			Installer.Context = Context;
			Installer.Installers.Add(ProcessInstaller);
			Installer.Installers.Add(ServiceInstaller);

			Hashtable state = null;
			IFormatter Formatter = new BinaryFormatter();
			Formatter.Binder = new InstallStateBinder();
			// FileMode.Open throws if no earlier registration left this file in the current
			// directory.
			FileStream Stream = new FileStream("InstallState.dat", FileMode.Open);
			// The "as" cast yields null if the stored object is not a Hashtable.
			state = Formatter.Deserialize(Stream) as Hashtable;
			Stream.Close();

			Installer.Uninstall(state);
			// Deleted only after Uninstall returns without throwing.
			File.Delete("InstallState.dat");

            Trace.WriteLine("UnRegister OK", strCat);
		}

		// Restricts the saved install state to plain dictionaries and simple values.
		private sealed class InstallStateBinder : SerializationBinder
		{
			/// <summary>
			/// Resolves the type from its assembly-qualified name without throwing, and unwraps
			/// arrays to their element type. Only primitives, enums, string, object, Hashtable and
			/// IDictionary are allowed, and anything else is rejected. For example, Int32[][]
			/// unwraps to Int32 and is accepted, and an unresolvable name gives null and is
			/// rejected.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				Type element = type;
				while (element != null && element.IsArray)
					element = element.GetElementType();
				if (element == null || !(element.IsPrimitive || element.IsEnum || element == typeof(string) ||
					element == typeof(object) || element == typeof(Hashtable) || element == typeof(IDictionary)))
					throw new SerializationException("Type not allowed in install state: " + typeName);
				return type;
			}
		}

		protected override void OnStart(string[] args)
		{
            Trace.WriteLine("OnStart", strCat);

			// Setup the current directory, which for some reason doesn't happen automatically.
            string strDir = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
			// Relative plugin paths below are resolved against this ProductPath directory.
			Directory.SetCurrentDirectory(strDir);
			
			// Setup current culture to make sure that the cfg file is read using the right culture
			string strCulture = System.Configuration.ConfigurationSettings.AppSettings["uiCulture"];
			// Culture is changed only when uiCulture is set. CreateSpecificCulture gives a
			// specific culture for formatting even from a neutral name, while the UI culture
			// drives which localized strings are loaded.
			if (strCulture != null)
			{
				Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strCulture);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture);
			}

			// Log the beginning of the start process
            string strMessage = simpleStrings.GetString("Start.Starting");
            // 1000 is the value of RegisteredEvents.Start.
            LogEvent(strMessage, 1000);

			// Configure the app domain to listen for remote calls
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

			// Load plugin list
			arrPlugins = new ArrayList();
			_AppDomainsList = new ArrayList();
            string strConfigFile = GetConfigDir() + "ASettings.xml";
            Trace.WriteLine("OnStart. Loading settings from: " + strConfigFile, strCat);
			AttendantSettings settings = new AttendantSettings();
			try
			{
				// IgnoreSchema skips any inline schema and keeps only data that fits the typed
				// settings schema. A read failure logs 1001 and returns before any plugin is
				// touched, leaving both lists empty.
				settings.ReadXml(strConfigFile, System.Data.XmlReadMode.IgnoreSchema);
			}
			catch (Exception ex)
			{
                Trace.WriteLine("Error-OnStart. Cannot read settings: " + ex.Message, strCat);
                strMessage = string.Format(simpleStrings.GetString("ERROR.ConfigurationLoad"), ex.Message);
                LogError(strMessage, 1001);
				return;
			}

			// Now process each item in the plugin dataset
			int	iDomain = 0;
			foreach (AttendantSettings.PlugInRow PlugInRow in settings.PlugIn)
			{
				// Counts every row, enabled or not, so domain names follow row position: the third
				// row gives "Host plugin 3" even when the first two are disabled.
				iDomain++;
                if (PlugInRow.Enabled)
				{
					// Load this plugin
					string assemblyPath = PlugInRow.Path;
					// Support the case that the path is relative (joined as the loader joins it: under Mono a
					// path of another spelling loads a second copy beside the one the client rows' types loaded)
					if (File.Exists(Path.Combine(strDir, PlugInRow.Path)))
						assemblyPath = Path.Combine(strDir, PlugInRow.Path);
					// The path tried under ProductPath is used when that file exists; otherwise
					// the row's path is used as given.
					Assembly PlugInAssembly;
					try
					{
						// This loads the assembly into the service's own domain only to check its
						// startup type; only IOException is caught, and such a failure logs 1002
						// and moves to the next row.
						PlugInAssembly = Assembly.LoadFrom(assemblyPath);
					}
					catch (IOException ex)
					{
                        Trace.WriteLine("Warning-OnStart. Assembly not found: " + strDir + "\\" + PlugInRow.Path + "\r\n" + ex.Message, strCat);
                        strMessage = string.Format(simpleStrings.GetString("Error.AssemblyNotFound"), strDir + "\\" + PlugInRow.Path);
                        LogWarning(strMessage, 1002);
						continue;
					}
                    Trace.WriteLine("OnStart. Assembly loaded: " + assemblyPath, strCat);

					Type PlugInType = PlugInAssembly.GetType(PlugInRow.StartupObject);
					// An unknown type name gives null and is logged with 1002, like a missing
					// assembly.
					if (PlugInType == null)
					{
                        Trace.WriteLine("Warning-OnStart. Type not found: " + PlugInRow.StartupObject + ", assembly: " + PlugInRow.Path, strCat);
                        strMessage = string.Format(simpleStrings.GetString("Error.TypeNotFound"), PlugInRow.StartupObject, PlugInRow.Path);
                        LogWarning(strMessage, 1002);
						continue;
					}
					// The type must implement IServicePlugin before a domain is created for it.
					if (!typeof(IServicePlugin).IsAssignableFrom(PlugInType))
					{
                        Trace.WriteLine("Warning-OnStart. Type not supported: " + PlugInRow.StartupObject + ", assembly: " + PlugInRow.Path, strCat);
                        strMessage = string.Format(simpleStrings.GetString("Error.TypeNotSupported"), PlugInRow.StartupObject, PlugInRow.Path);
                        LogWarning(strMessage, 1002);
						continue;
					}
                    Trace.WriteLine("OnStart. Loading Plugin. Assembly: " + PlugInRow.Path + ", " + PlugInRow.StartupObject, strCat);

					//create appDomain
                    AppDomainSetup domainInfo = new AppDomainSetup();
                    // The new domain uses the service's configuration file, so the plugin sees the
                    // same app settings.
                    domainInfo.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
					AppDomain appHost = AppDomain.CreateDomain("Host plugin " + iDomain, null, domainInfo);

                    Trace.WriteLine("Domain '" + "Host plugin " + iDomain + "' created", strCat);
					// Recorded before the plugin is created; it is removed and unloaded again if
					// the plugin fails afterwards.
					_AppDomainsList.Add(appHost);

					//instanciate the plugin object
					try
					{
						// Loads the assembly by path inside the new domain and creates the startup
						// type there. Init then receives this object as the plugin's host.
						IServicePlugin PlugInObject = appHost.CreateInstanceFromAndUnwrap(assemblyPath, PlugInRow.StartupObject) as IServicePlugin;

						//Initialize
                        Trace.WriteLine("OnStart. Initialize plugin: " + PlugInObject.GetPluginName(), strCat);
						// A plugin whose Init or Start returns false is logged with 1003 or 1004
						// and never added to arrPlugins, so OnStop never calls its Stop.
						if (!PlugInObject.Init(this))
                        {
						    Trace.WriteLine("Warning: OnStart. Cannot initialize: " + PlugInObject.GetPluginName(), strCat);
                            
                            strMessage = string.Format(simpleStrings.GetString("Error.InitPlugin"), PlugInObject.GetPluginName());
                            LogWarning(strMessage, 1003);
                            UnloadDomain(appHost);
                            continue;
                        }
						//Start
                        Trace.WriteLine("OnStart. Starting plugin: " + PlugInObject.GetPluginName(), strCat);
                        if (!PlugInObject.Start())
                        {
                            Trace.WriteLine("OnStart. Cannot start: " + PlugInObject.GetPluginName(), strCat);
                            strMessage = string.Format(simpleStrings.GetString("Error.StartPlugin"), PlugInObject.GetPluginName());
                            LogWarning(strMessage, 1004);
                            UnloadDomain(appHost);
                            continue;
                        }
						//Add to the plugin list
						arrPlugins.Add( PlugInObject );
						//Signal plugin started
                        strMessage = string.Format(simpleStrings.GetString("Start.PluginStarted"), PlugInObject.GetPluginName());
						// Logged only after Start has succeeded and the plugin has been added to
						// the list.
						LogEvent( strMessage, (int)RegisteredEvents.StartPluginStarted );
					}
					catch (Exception ex)
					{
                        // Any exception during creation, Init or Start is logged as an error with
                        // 1005, and the loop goes on with the next row.
                        Trace.WriteLine("Error: OnStart. Unhandled error: " + ex.ToString(), strCat);
                        strMessage = string.Format(simpleStrings.GetString("Error.Generic"), ex.Message);
                        LogError(strMessage, (int)RegisteredEvents.StartErrorException);
                        UnloadDomain(appHost);
					}
				}
			}
		}

		protected override void OnStop()
		{
            Trace.WriteLine("OnStop", strCat);

			//Setup current culture to make sure that the cfg file is read using the right culture
            string strCulture = System.Configuration.ConfigurationSettings.AppSettings["uiCulture"];
			// Culture belongs to the calling thread, so it is set again here for the stop messages
			// to use the configured language.
			if (strCulture != null)
			{
				Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strCulture);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCulture);
			}

			string strMessage = "";
            strMessage = simpleStrings.GetString("Stop.Stopping");
			LogEvent( strMessage,(int)RegisteredEvents.Stop);

			try
			{
				IServicePlugin PlugInObject = null;

                if (arrPlugins != null)
				{
					//Stop in reverse order
				    for (int i = arrPlugins.Count - 1; i >= 0; i--)
					{
						// A failure in one plugin's Stop or Dispose is logged with 3001, and the
						// loop still reaches the earlier plugins.
						string strPluginName = i.ToString();
						try
						{
							PlugInObject = arrPlugins[i] as IServicePlugin;
							strPluginName = PlugInObject.GetPluginName();
                            Trace.WriteLine("Stopping plugin: " + strPluginName, strCat);
							PlugInObject.Stop();

							// Dispose is called only on plugins whose object implements
							// IDisposable.
							IDisposable _Dispose = PlugInObject as IDisposable;
							if (_Dispose != null)
								_Dispose.Dispose();
						}
						catch (Exception ex)
						{
							Trace.WriteLine("OnStop. Cannot stop plugin: " + strPluginName + " error: " + ex.Message, strCat);

                            strMessage = string.Format(simpleStrings.GetString("Error.StopPlugin"), strPluginName);
							LogWarning( strMessage, (int)RegisteredEvents.StopErrorStopPlugin);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: OnStop. Unhandled error: " + ex.Message, strCat);

				strMessage = string.Format(simpleStrings.GetString("Error.Generic"), ex.Message);
				LogError(strMessage,(int)RegisteredEvents.StopErrorStopPlugin);
			}

            if (_AppDomainsList != null)
            {
                for (int i = _AppDomainsList.Count - 1; i >= 0; i--)
                    UnloadDomain((AppDomain)_AppDomainsList[i]);
            }

            arrPlugins.Clear();
		}

		private void UnloadDomain(AppDomain domain)
		{
			_AppDomainsList.Remove(domain);
			try
			{
				AppDomain.Unload(domain);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Cannot unload domain: " + ex.Message, strCat);
			}
		}
		
		// Enable the service to live "forever". This avoids having the Singleton objects
		// live for just 5 minutes, which would crash the service at that time.
		public override object InitializeLifetimeService()
		{
			// A null lease means remoting never expires this object, so plugins holding it as
			// their host can call back for the life of the process.
			return null;
		}
	}
}
