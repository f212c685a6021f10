/*
 * Runs a remoting server that reads component entries from RSettings.xml, creates each enabled
 * component type and publishes the instance under the entry's URI. Init must run before Start.
 * Init picks the settings directory, loads the settings, applies the remoting configuration in the
 * assembly's .config file and builds the components dictionary. Start checks the registered
 * channels with retries, publishes the instances and then calls each one's Init with the settings
 * directory. Stop calls UnInit on each component and unregisters every channel. Failures are
 * traced and, when a parent service host is present, logged to it as RemotingPluginException
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Collections.Generic;
using ML.Exceptions;
using ML.Svc;
using System.Configuration;

using System.Runtime.Remoting.Channels;

namespace ML.Remoting
{
	/// <summary>
	/// Hosts and publishes the configured remoting components.
	/// </summary>
	public class Host : MarshalByRefObject, IServicePlugin, IDisposable
	{
		const string _cat = "Remoting Plugin";
		const string _pluginName = "Remoting";

		/// <summary>
		/// Null when started from Main, so every LogException call checks it first.
		/// </summary>
		IServiceHost hsParent;
		/// <summary>
		/// Passed to each component's Init in Start, so components read their own settings from the
		/// same directory.
		/// </summary>
		String _configdir = "";

		RemotingSettings SettingsDS;

		string _application;
		/// <summary>
		/// Keyed by the URI in the settings row. A later row with the same URI replaces the earlier
		/// instance. Stays null if Init fails before LoadComponents runs.
		/// </summary>
		Dictionary<string, IRemotingComponent> components;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[MTAThread]
		static void Main(string[] args)
		{
			// Remember current user directory
			string currDir = ConfigurationManager.AppSettings["ProductPath"];
			// Switching to ProductPath makes relative paths resolve from there. A missing, empty
			// or nonexistent value leaves the current directory as it is.
			if (currDir != null && currDir != "" && Directory.Exists(currDir))
			{
				Directory.SetCurrentDirectory(currDir);
			}

			Host h = new Host();

			// If Init fails, the process exits without registering or publishing anything.
			if (!h.Init(null))
				return;
			h.Start();

			System.Console.WriteLine("The host application is currently running. Press Enter to exit.");
			// Blocks until Enter is pressed, keeping the published objects reachable until then.
			System.Console.ReadLine();
			h.Stop();
		}

		public Host()
		{

		}

		/// <summary>
		/// A null lease gives this object an unlimited lifetime, so remoting never disconnects the
		/// host for inactivity.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Init(IServiceHost host)
		{
			Trace.WriteLine("Init", _cat);

			this.hsParent = host;

			// Set configuration directory
			if (host != null)
			{
				// Directory precedence is the parent host's directory, then the SettingsDir app
				// setting, then the application base directory. Only a null SettingsDir falls
				// through, so an empty value makes the settings path relative to the current
				// directory.
				_configdir = host.GetConfigDir();
			}
			else
			{
				string currDir = ConfigurationManager.AppSettings["SettingsDir"];
				if (currDir != null)
				{
					_configdir = currDir;
				}
				else
				{
					_configdir = AppDomain.CurrentDomain.BaseDirectory;
				}
			}

			// Load settings
			string settingsFile = Path.Combine(_configdir, "RSettings.xml");
			Trace.WriteLine("Init. Loading settings from: " + settingsFile, _cat);

			// ML compatible loading of settings
			SettingsDS = new RemotingSettings();
			try
			{
				// Any read failure stops Init and returns false, reported as SettingsLoadFailed.
				SettingsDS.ReadXml(settingsFile, System.Data.XmlReadMode.IgnoreSchema);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error-Init. Cannot read settings: " + ex, _cat);
				if (hsParent != null)
					hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.SettingsLoadFailed, ex));
				return false;
			}

			// Configure Remoting routes
			string configFile = Assembly.GetExecutingAssembly().Location + ".config";
			// Registers the channels defined in the .config file next to this assembly. These are
			// the channels Start inspects and re-registers.
			RemotingConfiguration.Configure(configFile, false);

			// Get application name
			try
			{
				// Only the first Remoting row is used. An empty table throws, which is reported as
				// SettingsLoadFailed.
				_application = SettingsDS.Remoting[0].ApplicationName;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error-Init. Cannot read settings: " + ex, _cat);
                                if (hsParent != null)
                                   hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.SettingsLoadFailed, ex)); 
                                return false;
			}

			// Load components
			return LoadComponents();
		}

		public bool Start()
		{
			Trace.WriteLine("Start() >>", _cat);

			// Make sure remoting ports registered properly
			const int regRetries = 5;
			// At most five attempts. The break after the try block ends the loop on the first
			// success, and continue starts the next attempt after a failure.
			for (int i = 0; i < regRetries; i++)
			{
				try
				{
					Trace.WriteLine("Attempting to start remoting. Retry #" + i, _cat);

					// Binded URLs
					string urls = "";

					// Retrieve the current Channels
					foreach (IChannel ichannel in ChannelServices.RegisteredChannels)
					{
						if (ichannel is System.Runtime.Remoting.Channels.Ipc.IpcChannel)
						{
							System.Runtime.Remoting.Channels.Ipc.IpcChannel sschannel = (System.Runtime.Remoting.Channels.Ipc.IpcChannel)ichannel;
							// The URLs are only collected for the trace. Any exception while
							// listing them or setting the application name counts as a failed
							// attempt.
							foreach (string url in sschannel.GetUrlsForUri(""))
							{
								urls += url + "; ";
							}
						}
						if (ichannel is System.Runtime.Remoting.Channels.Tcp.TcpChannel)
						{
							System.Runtime.Remoting.Channels.Tcp.TcpChannel sschannel = (System.Runtime.Remoting.Channels.Tcp.TcpChannel)ichannel;
							foreach (string url in sschannel.GetUrlsForUri(""))
							{
								urls += url + "; ";
							}
						}
					}

					RemotingConfiguration.ApplicationName = _application;
					Trace.WriteLine("Binded to URLs: " + urls, _cat);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning: Remoting error: " + ex, _cat);
					// Keeps a copy of the channel list so the same channel objects can be
					// registered again after they are removed.
					IChannel[] channels = ChannelServices.RegisteredChannels;
					try
					{
						// Remoting failed, unregistering and retrying
						Trace.WriteLine("Unregistering channels", _cat);
						foreach (IChannel ichannel in channels)
						{
							ChannelServices.UnregisterChannel(ichannel);
						}
					}
					catch (Exception exx)
					{
						Trace.WriteLine("Error: Cannot unregister: " + exx, _cat);
					}

					// Abort if Exceed max number of retries
					if (i == regRetries - 1)
					{
						Trace.WriteLine("Error: Remoting: Give up trying. Exiting", _cat);
						if (hsParent != null)
                                                    hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.InitRetriesFailed, ex));
						return false;
					}
					else
					{
						// Waits five seconds, then re-registers each saved channel and restarts
						// listening on receivers. An error on one channel is traced and the rest
						// still run. In the worst case there are four waits, twenty seconds in
						// all.
						System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
						foreach (IChannel ichannel in channels)
						{
							try
							{
								ChannelServices.RegisterChannel(ichannel, false);
								if (ichannel is IChannelReceiver)
									((IChannelReceiver)ichannel).StartListening(null);
							}
							catch (Exception exx)
							{
								Trace.WriteLine("Error: Cannot register: " + exx, _cat);
							}
						}
						continue;
					}
				}
				break;
			}//for

			// Publish remoting components
			PublishComponents();

			Trace.WriteLine("Start(): Initialize components ... ", _cat);

			// Call custom component initialization
			foreach (KeyValuePair<string, IRemotingComponent> kp in components)
			{
				IRemotingComponent component = kp.Value;
				Trace.WriteLine("Start(): Init component [" + component.GetType() + "] ... ", _cat);
				try
				{
					// When Init returns false or throws, the failure is logged as InitFailed, but
					// the component stays published and Start still returns true.
					if (!component.Init(this._configdir))
					{
						Trace.WriteLine("Warning: LoadComponents. Cannot initialize [" + component.GetType() + "]", _cat);
						if (hsParent != null)
                                                   hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.InitFailed));
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error: LoadComponents. Exception during initialization [" + component.GetType() + "]: " + ex, _cat);
					if (hsParent != null)
                                           hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.InitFailed));
				}
			}
			Trace.WriteLine("Start(): Component initialized .. done", _cat);

			Trace.WriteLine("Start() <<", _cat);

			return true;
		}

		public void Stop()
		{
			Trace.WriteLine("Stop() >>", _cat);

			// Unload components
			UnloadComponents();

			//  Clean-up the channels
			Trace.WriteLine("Unregistering channels", _cat);
			// Components are uninitialized before their channels are unregistered.
			foreach (IChannel ichannel in ChannelServices.RegisteredChannels)
			{
				ChannelServices.UnregisterChannel(ichannel);
			}

			Trace.WriteLine("Stop() <<", _cat);
		}

		#region IServicePlugin Members

		public string GetPluginName()
		{
			return _pluginName;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{

		}

		#endregion

		/// <summary>
		/// Each enabled row goes through these steps: load the assembly, resolve the type, check
		/// it, create an instance and store it by URI. A failing row is logged and skipped. The
		/// result is true however many rows were skipped.
		/// </summary>
		protected bool LoadComponents()
		{
			Trace.WriteLine("LoadComponents()", _cat);

			components = new Dictionary<string, IRemotingComponent>(10);

			// Load from the websvc directory
			string currDir = ConfigurationManager.AppSettings["ProductPath"];
			bool loaded = true;

			foreach (RemotingSettings.ComponentRow row in SettingsDS.Component)
			{
				// Ignore disabled components
				if (!row.Enabled)
					continue;

				// Used only in messages; it names whichever reference was actually used to load.
				string assemblyRef = row.IsGCNameNull() ? row.Path : row.GCName;

				#region Open Assembly
				// Open assembly
				Assembly assembly = null;
				// Open
				try
				{
					// Without a GCName the file path is used, preferring the copy under
					// ProductPath if it exists there, otherwise the path as written. With a GCName
					// the assembly is loaded by its display name.
					if (row.IsGCNameNull())
					{
						string pathtoLoad = row.Path;

						// Attempt to load path using ProductPath
						if (!string.IsNullOrEmpty(currDir) && System.IO.File.Exists(Path.Combine(currDir, row.Path)))
							pathtoLoad = Path.Combine(currDir, row.Path);

						assembly = Assembly.LoadFrom(pathtoLoad);
					}
					else
					{
						assembly = Assembly.Load(row.GCName);
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning-LoadComponents. Assembly not found: " + assemblyRef + "\r\n" + ex, _cat);
					if (hsParent != null)
                                            hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.AssemblyNotFound, ex));
					continue;
				}

				Trace.WriteLine("LoadComponents. Assembly loaded: " + assemblyRef, _cat);
				#endregion

				Type objType = null;

				// Load type
				try
				{
					// A type that is not found gives null rather than an exception, and that case
					// is handled below.
					objType = assembly.GetType(row.RemotableObject);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning-LoadComponents. Type cannot be loaded: " + row.RemotableObject + ", assembly: " + assemblyRef + ", error: " + ex, _cat);
					if (hsParent != null)
                                                hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.TypeNotFound));
					continue;
				}

				if (objType == null)
				{
					Trace.WriteLine("Warning-LoadComponents. Type not found: " + row.RemotableObject + ", assembly: " + assemblyRef, _cat);
					if (hsParent != null)
                                                hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.TypeNotFound));
					continue;
				}

				// Both checks are required: Start calls the IRemotingComponent methods, and
				// RemotingServices.Marshal needs a MarshalByRefObject.
				if (!typeof(IRemotingComponent).IsAssignableFrom(objType))
				{
					Trace.WriteLine("Warning-LoadComponents. Type not supported: " + row.RemotableObject + ", assembly: " + assemblyRef, _cat);
					if (hsParent != null)
                                                hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.TypeNotSupported));
					continue;
				}


				if (!typeof(MarshalByRefObject).IsAssignableFrom(objType))
				{
					Trace.WriteLine("Warning-LoadComponents. Type is not MarshalByRefObject: " + row.RemotableObject + ", assembly: " + assemblyRef, _cat);
					if (hsParent != null)
                                                hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.TypeNotSupported));
					continue;
				}
				else
				{
					Trace.WriteLine("LoadComponents. Create object: " + assemblyRef + ", " + row.RemotableObject, _cat);
					try
					{
						// Requires a public parameterless constructor. A constructor failure is
						// logged as Unknown and leaves no entry for that URI.
						IRemotingComponent obj = Activator.CreateInstance(objType) as IRemotingComponent;
						components[row.URI] = obj;
					}
					catch (Exception ex)
					{
						Trace.WriteLine("Error: LoadComponents. Unhandled error: " + ex, _cat);
						if (hsParent != null)
                                                    hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.Unknown, ex));
					}
				}

			}

			return loaded;
		}

		protected void PublishComponents()
		{
			Trace.WriteLine("PublishComponents", _cat);
			// The dictionary is null when Init stopped before loading components.
			if (components == null) return;

			foreach (String path in components.Keys)
			{
				try
				{
					Trace.WriteLine("PublishComponents. Publish:" + path, _cat);
					// Publishes the existing instance under its URI, so every client call reaches
					// that one object. A failure here is logged and the remaining URIs are still
					// published.
					ObjRef objRef = RemotingServices.Marshal(components[path] as MarshalByRefObject, path);
					Trace.WriteLine("PublishComponents. Published:" + objRef.URI, _cat);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Error: PublishComponents. Publishing error: " + ex, _cat);
					if (hsParent != null)
                                            hsParent.LogException(GetPluginName(), new RemotingPluginException(RemotingError.PublishFailed, ex));
				}
			}
		}

		protected void UnloadComponents()
		{
			Trace.WriteLine("UnloadComponents() >>", _cat);
			// UnInit errors are only traced and are never reported to the parent host.
			if (components == null) return;

			foreach (String path in components.Keys)
			{
				try
				{
					Trace.WriteLine("UnloadComponents. Unload:" + path, _cat);
					IRemotingComponent component = components[path];
					// A null entry, stored when a created object was not an IRemotingComponent, is
					// skipped.
					if (component != null)
					{
						component.UnInit();
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Warning: UnloadComponents. Unhandled error: " + ex, _cat);
				}
			}

			Trace.WriteLine("UnloadComponents() <<", _cat);
		}
	}
}
