/*
 * Acts as the host for plugin assemblies whose names match MailEssentials.Centralized*.dll in the
 * configuration directory, and is meant to live in its own application domain. Init scans that
 * directory, creates each IServicePlugin type it finds, calls its Init with this loader as host
 * and records it under the assembly's full path. Start and Stop walk the recorded plugins. The
 * FileCreated, FileChanged, FileRenamed and FileDeleted methods react to disk changes by stopping
 * and dropping the plugin recorded for a path, then loading, initialising and starting plugins
 * from the current file. These methods and Start/Stop share the dictionary under one lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using MailEssentials.Logger;
using ML.Svc;

namespace MailEssentials.Centralization
{
#pragma warning disable 612,618
    internal class PluginLoader : MarshalByRefObject, IServiceHost
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("Centralization");

        /// <summary>
        /// Maps the full path of a plugin DLL to the one plugin recorded for it; the path is the
        /// only key, so a rename must move the entry from the old path to the new one.
        /// </summary>
        public Dictionary<string, IServicePlugin> _servicePlugins { get; set; }

        /// <summary>
        /// Serialises the file-change handlers with Start and Stop, since they can be called from
        /// different threads; Init takes no lock.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Returning null gives an infinite remoting lease, so a proxy to this loader held by
        /// another application domain does not expire.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        public void Init()
        {
            // Init replaces any earlier dictionary, so plugins recorded before a second Init are
            // no longer tracked here.
            _servicePlugins = new Dictionary<string, IServicePlugin>();

            var directory = new DirectoryInfo(GetConfigDir());
            FileInfo[] dlls = directory.GetFiles("MailEssentials.Centralized*.dll",
                                                 SearchOption.TopDirectoryOnly);
            foreach (FileInfo file in dlls)
            {
                // LoadFrom loads by path, while the change handlers below load from a byte array.
                Assembly assembly = Assembly.LoadFrom(file.FullName);

                IEnumerable<Type> types = assembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof (IServicePlugin)));

                foreach (Type type in types)
                {
                    var plugin = (IServicePlugin)Activator.CreateInstance(type);
                    Log.Info("Plugin [{0}] Init...", plugin.GetPluginName());
                    plugin.Init(this);
                    // Only the first plugin type found in a file is recorded; later types from the
                    // same file are created and initialised but not stored, so Start and Stop
                    // never reach them.
                    if (!_servicePlugins.ContainsKey(file.FullName))
                    {
                        _servicePlugins.Add(file.FullName, plugin);
                    }
                    Log.Info("Plugin [{0}] Init..ok.", plugin.GetPluginName());
                }
            }
        }

        public void FileRenamed(string oldName, string oldFullPath, string name, string fullPath)
        {
            lock (_sync)
            try
            {
                Log.Info("File renamed from {0} to {1}", oldName, name);
                Log.Info("Unloading {0}...", oldName);
                IServicePlugin plugin = null;
                // The old entry is looked up by the old full path, because that is the key Init or
                // an earlier handler used.
                if (_servicePlugins.ContainsKey(oldFullPath))
                {
                    plugin = _servicePlugins[oldFullPath];
                    if (plugin != null)
                    {
                        plugin.Stop();
                    }

                    plugin = null;
                    _servicePlugins.Remove(oldFullPath);
                }

                Log.Info("Unloading {0}...ok", oldName);
                Log.Info("Loading {0}...", name);

                // Reading the bytes first and loading from them means the plugin is built from the
                // file's contents as they are at this moment.
                Assembly assembly = Assembly.Load(File.ReadAllBytes(fullPath));
                IEnumerable<Type> types = assembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IServicePlugin)));

                foreach (Type type in types)
                {
                    plugin = (IServicePlugin)Activator.CreateInstance(type);
                    plugin.Init(this);
                    // Add throws if the new path is already a key; the catch below then logs the
                    // error and the remaining types are not loaded.
                    _servicePlugins.Add(fullPath, plugin);
                    plugin.Start();
                }
                
                Log.Info("Loading {0}...ok", name);
            }
            catch (Exception ex)
            {
                Log.Error("File renamed - {0}", ex);
            }
        }

        public void FileDeleted(string name, string fullPath)
        {
            lock (_sync)
            try
            {
                Log.Info("File {0} deleted. Unloading...", name);
                IServicePlugin plugin = null;
                if (_servicePlugins.ContainsKey(fullPath))
                {
                    plugin = _servicePlugins[fullPath];
                    // Stopping before removal gives the old plugin a chance to shut down while it
                    // is still reachable through the dictionary.
                    plugin.Stop();
                    plugin = null;
                    _servicePlugins.Remove(fullPath);
                }

                Log.Info("File {0} deleted. Unloading...ok", name);
            }
            catch (Exception ex)
            {
                Log.Error("File deleted - {0}", ex);
            }
        }

        public void FileCreated(string name, string fullPath)
        {
            lock (_sync)
            try
            {
                Log.Info("File {0} created. Loading...", name);

                Assembly assembly = Assembly.Load(File.ReadAllBytes(fullPath));
                IEnumerable<Type> types = assembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IServicePlugin)));

                foreach (Type type in types)
                {
                    var plugin = (IServicePlugin)Activator.CreateInstance(type);
                    plugin.Init(this);
                    // Unlike FileChanged, no ContainsKey check is made, so a path that is already
                    // recorded makes Add throw and the catch logs it.
                    _servicePlugins.Add(fullPath, plugin);
                    plugin.Start();
                }

                Log.Info("File {0} created. Loading...ok", name);
            }
            catch (Exception ex)
            {
                Log.Error("File created - {0}", ex);
            }
        }

        public void FileChanged(string name, string fullPath)
        {
            lock (_sync)
            try
            {
                Log.Info("File {0} updated", name);
                Log.Info("Unloading {0}...", name);
                IServicePlugin plugin = null;
                // If the path was never recorded, for example a DLL that failed to load earlier,
                // nothing is stopped and the file is simply loaded.
                if (_servicePlugins.ContainsKey(fullPath))
                {
                    plugin = _servicePlugins[fullPath];
                    plugin.Stop();
                    plugin = null;
                    _servicePlugins.Remove(fullPath);
                }
                Log.Info("Unloading {0}...ok", name);

                Log.Info("Loading {0}...", name);

                Assembly assembly = Assembly.Load(File.ReadAllBytes(fullPath));
                IEnumerable<Type> types = assembly.GetTypes().Where(t => t.GetInterfaces().Contains(typeof(IServicePlugin)));

                foreach (Type type in types)
                {
                    plugin = (IServicePlugin)Activator.CreateInstance(type);
                    plugin.Init(this);
                    // The check keeps the first new plugin as the recorded one; every plugin is
                    // still started, including those left untracked.
                    if (!_servicePlugins.ContainsKey(fullPath))
                    {
                        _servicePlugins.Add(fullPath, plugin);
                    }
                    plugin.Start();
                }

                Log.Info("Loading {0}...", name);
            }
            catch (Exception ex)
            {
                Log.Error("File changed - {0}", ex);
            }
        }

        /// <summary>
        /// Example: with ProductPath set to C:\Prod the result is C:\Prod\bin; with no such setting
        /// the domain's base directory is used as is.
        /// </summary>
        public string GetConfigDir()
        {
            string productPath = ConfigurationManager.AppSettings["ProductPath"];
            return productPath == null
                       ? AppDomain.CurrentDomain.BaseDirectory
                       : Path.Combine(productPath, "bin");
        }

        /// <summary>
        /// Not supported; the message is ignored
        /// </summary>
        /// <param name="Message">The message to log</param>
        /// <param name="EventID">the eventid</param>
        public void LogEvent(string Message, int EventID)
        {
        }

        /// <summary>
        /// Not supported; the exception is ignored
        /// </summary>
        /// <param name="PluginName">the calling plugin name</param>
        /// <param name="Exception">the exception to log</param>
        public void LogException(string PluginName, Exception Exception)
        {
        }

        /// <summary>
        /// Not supported; the exception is ignored
        /// </summary>
        /// <param name="Plugin">the calling plugin</param>
        /// <param name="Exception">the exception to log</param>
        public void LogException(IServicePlugin Plugin, Exception Exception)
        {
        }
        
        public bool Start()
        {
            Log.Info("Starting plugins...");
            lock (_sync)
            try
            {
                // The first plugin whose Start throws ends the loop, so plugins after it in the
                // dictionary are not started and the method returns false.
                foreach (var plugin in _servicePlugins)
                {
                    Log.Info("Starting {0}...", Path.GetFileName(plugin.Key));
                    plugin.Value.Start();
                    Log.Info("Starting {0}...ok", Path.GetFileName(plugin.Key));
                }
            }
            catch (Exception ex)
            {
                Log.Info("Starting plugins... - {0}", ex);
                return false;
            }
            Log.Info("Starting plugins...ok");
            return true;
        }

        public void Stop()
        {
            Log.Info("Stopping plugins...");
            lock (_sync)
            try
            {
                // An exception from one plugin's Stop ends the loop, leaving later plugins
                // running, and the method still goes on to log success.
                foreach (var plugin in _servicePlugins)
                {
                    Log.Info("Stopping {0}...", Path.GetFileName(plugin.Key));
                    plugin.Value.Stop();
                    Log.Info("Stopping {0}...ok",Path.GetFileName(plugin.Key));
                }
            }
            catch (Exception ex)
            {
                Log.Info("Stopping plugins... - {0}", ex);
            }
            Log.Info("Stopping plugins...ok");
        }
    }
#pragma warning restore 612,618
}
