using System;
using System.Configuration;
using System.IO;
using MailEssentials.Logger;
using ML.Svc;

namespace MailEssentials.Centralization
{
    /// <summary>
    /// Service plugin that hosts the centralized plugins in a separate application domain.
    /// </summary>
    public class Centralization : MarshalByRefObject, IServicePlugin
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("Centralization");

        private PluginLoader _pluginLoader;

        private FileSystemWatcher _fileWatcher;

        private AppDomain _pluginDomain;

        #region IServicePlugin Members

        /// <summary>
        /// Overide to Lease Forever, so the remoting lease of this object never expires
        /// </summary>
        /// <returns>null</returns>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Returns the plugin name
        /// </summary>
        /// <returns>The plugin name</returns>
        public string GetPluginName()
        {
            return "Centralization";
        }

        /// <summary>
        /// Inits the plugin and stores the caller
        /// </summary>
        /// <param name="host">calling host</param>
        /// <returns>true if sucess else false</returns>
        public bool Init(IServiceHost host)
        {
            Log.Info("Init...");
            try
            {
                if (_fileWatcher != null)
                {
                    _fileWatcher.EnableRaisingEvents = false;
                    _fileWatcher.Dispose();
                    _fileWatcher = null;
                }
                if (_pluginDomain != null)
                {
                    AppDomain oldDomain = _pluginDomain;
                    _pluginDomain = null;
                    AppDomain.Unload(oldDomain);
                }

                var name = "CentralizationDomain";

                var setup = new AppDomainSetup {ShadowCopyFiles = "true"};
                AppDomain plugins = AppDomain.CreateDomain(name, null, setup);
                _pluginDomain = plugins;
                _pluginLoader =
                    plugins.CreateInstanceFromAndUnwrap(@"bin\MailEssentials.Centralization.dll",
                                                        "MailEssentials.Centralization.PluginLoader") as PluginLoader;
                _pluginLoader.Init();

                var fileWatcher = new FileSystemWatcher(GetConfigDir(), "MailEssentials.Centralized*.dll");
                _fileWatcher = fileWatcher;
                fileWatcher.Changed += fileWatcher_Changed;
                fileWatcher.Created += fileWatcher_Created;
                fileWatcher.Deleted += fileWatcher_Deleted;
                fileWatcher.Renamed += fileWatcher_Renamed;
                fileWatcher.EnableRaisingEvents = true;
                Log.Info("Init...ok");
            }
            catch (Exception ex)
            {
                Log.Error("Init... - {0}", ex);
                return false;
            }
            return true;
        }

        private void fileWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            Log.Info("fileWatcher_Renamed...");
            try
            {
                _pluginLoader.FileRenamed(e.OldName, e.OldFullPath, e.Name, e.FullPath);
                Log.Info("fileWatcher_Renamed...ok");
            }
            catch (Exception ex)
            {
                Log.Error("fileWatcher_Renamed... - {0}", ex);
            }
        }

        private void fileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            Log.Info("fileWatcher_Deleted...");
            try
            {
                _pluginLoader.FileDeleted(e.Name, e.FullPath);
                Log.Info("fileWatcher_Deleted...ok");
            }
            catch (Exception ex)
            {
                Log.Error("fileWatcher_Deleted... - {0}", ex);
            }
        }

        private void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            Log.Info("fileWatcher_Created...");
            try
            {
                _pluginLoader.FileCreated(e.Name, e.FullPath);
                Log.Info("fileWatcher_Created...ok");
            }
            catch (Exception ex)
            {
                Log.Error("fileWatcher_Created... - {0}", ex);
            }
        }

        private void fileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            Log.Info("fileWatcher_Changed...");
            try
            {
                _pluginLoader.FileChanged(e.Name, e.FullPath);
                Log.Info("fileWatcher_Changed...ok");
            }
            catch (Exception ex)
            {
                Log.Error("fileWatcher_Changed... - {0}", ex);
            }
        }

        /// <summary>
        /// Starts the plugin
        /// </summary>
        /// <returns>true if sucess else false</returns>
        public bool Start()
        {
            Log.Info("Start...");
            try
            {
                if (_fileWatcher != null)
                    _fileWatcher.EnableRaisingEvents = true;
                bool isStarted = _pluginLoader.Start();
                Log.Info("Start...isStarted - {0}", isStarted);
                Log.Info("Start...ok");
                return isStarted;
            }
            catch (Exception ex)
            {
                Log.Error("Start... - {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Stops the plugin
        /// </summary>
        public void Stop()
        {
            Log.Info("Stop...");
            try
            {
                if (_fileWatcher != null)
                    _fileWatcher.EnableRaisingEvents = false;
                _pluginLoader.Stop();
                Log.Info("Stop...ok");
            }
            catch (Exception ex)
            {
                Log.Error("Stop... - {0}", ex);
            }
        }

        /// <summary>
        /// Returns the logical path to the configuration<br/>
        /// directory for the service
        /// </summary>
        /// <returns>the configuraion dir</returns>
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

        #endregion
    }
}
