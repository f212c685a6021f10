/*
 * Hosts a local web server as a service plugin. Init loads the settings file from the host's
 * config directory and writes the port back as -1. Start finds a free loopback port, resolves the
 * content root, starts Server, can request the home page once, then saves the port it chose. Stop
 * halts the server and writes -1 again. Start and Stop depend on SettingsDS and _configdir set by
 * Init, so Init must run first. Failures are traced, logged through the host when there is one,
 * and reported by returning false.
 */
using System;
using System.Configuration;
using System.Net;
using System.Data;
using SelraNix.ML.SVC;
using SelraNix.ML.Cassini.Common;
using SelraNix.Exceptions;
using LANDETRO.Common.Cassini;
using System.Net.Sockets;
using System.IO;


namespace SelraNix.ML.Cassini.Host
{
    /// <summary>
    /// Because the class derives from MarshalByRefObject, instances can be used through a proxy
    /// from another application domain.
    /// </summary>
    class StartUp : MarshalByRefObject, IServicePlugin, IDisposable
    {
        private const string strCat = "Cassini Plugin";
        private const string _pluginName = "Cassini"; 
        private Server srv;
        private IServiceHost hsParent = null;
        private string _configdir = "";
        private CassiniSettings SettingsDS = null;
        public StartUp()
        {
        }
        /// <summary>
        /// Returning null gives the remote object an unlimited lease, so its proxy does not expire
        /// while the host holds it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        /// <summary>
        /// With a null host, _configdir stays empty and the file name is resolved against the
        /// current directory. Any read or write error returns false, including an empty Cassini
        /// table, where index 0 throws.
        /// </summary>
        public Boolean Init(IServiceHost host)
        {
            System.Diagnostics.Trace.WriteLine("Init", strCat);
            hsParent = host;
            if (host != null)
            {
                _configdir = host.GetConfigDir();
            }

            // The path is built by plain concatenation, so the config directory must end with a
            // separator: "C:\cfg\" gives "C:\cfg\CSettings.xml".
            string strPath = _configdir + "CSettings.xml";
            System.Diagnostics.Trace.WriteLine("Init. Loading settings from: " + strPath, strCat);
            
            SettingsDS = new CassiniSettings();

            try
            {

                SettingsDS.ReadXml(strPath, XmlReadMode.IgnoreSchema);

                // Writing -1 back means the file names no port in use until Start saves a real
                // one.
                SettingsDS.Cassini[0].port = -1; //Always reset the port to -1
                System.Diagnostics.Trace.WriteLine("Init. Resetting port settings", strCat);

                SettingsDS.WriteXml(strPath, XmlWriteMode.IgnoreSchema);

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error-Init. Cannot read settings: " + e.Message, strCat);

                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), new CassiniException(CassiniErrors.ERR_SETUP_LOAD, e));
                return false;
            }

            return true;
        }
        public Boolean Start()
        {
            System.Diagnostics.Trace.WriteLine("Start", strCat);
            System.Diagnostics.Trace.WriteLine("Finding free port...", strCat);

            try
            {
                //Find a free port, starting from the configured one
                int port = FindPort();
                // FindPort returns -1 when none of the 100 ports it tries is free.
                if (port < 0)
                {
                    System.Diagnostics.Trace.WriteLine("Error: cannot locate free port", strCat);
                    return false;
                }
                System.Diagnostics.Trace.WriteLine("Free port located: " + port, strCat);
                System.Diagnostics.Trace.WriteLine("Starting server...", strCat);

                string strVdir = SettingsDS.Cassini[0].vdir;
                string prodpath = ConfigurationSettings.AppSettings["ProductPath"];
                String root = SettingsDS.Cassini[0].root;
                String path = root;


                // The root is joined to ProductPath only when that joined path exists as a folder.
                // For example, "C:\Prod" and "web" are checked as "C:\Prod\web". Otherwise the
                // root is used as it stands, and GetFullPath resolves it against the current
                // directory.
                if (Directory.Exists(prodpath + '\\' + path))
                {
                    //Path is relative to the product path and it exists
                    path = prodpath + '\\' + path;
                }
                path = Path.GetFullPath(path);

                System.Diagnostics.Trace.WriteLine("Port:" + port + " path:" + path + " vdir:" + strVdir, strCat);           
                srv = new Server(port, strVdir, path);
                srv.Start();

                string strHome = SettingsDS.Cassini[0].home;
                string homepage = String.Format("http://127.0.0.1:{0}/{1}", port, strHome);

                // The optional request runs synchronously before the port is saved. If it throws,
                // Start returns false and the file keeps -1, even though the server is already
                // running.
                if (SettingsDS.Cassini[0].optimize == true)
                {
                    PerformInitialRequest(homepage);
                    System.Diagnostics.Trace.WriteLine("Performing initial request...", strCat);

                }

                //Save port to configuration

                System.Diagnostics.Trace.WriteLine("Saving port settings", strCat);

                // The port is saved only once the server has started.
                SettingsDS.Cassini[0].port = port;

                string strPath = _configdir + "CSettings.xml";
                SettingsDS.WriteXml(strPath, XmlWriteMode.IgnoreSchema);
            }

            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error-Init. Cannot start cassini: " + e.Message, strCat);
                if (hsParent != null)
                    hsParent.LogException(GetPluginName(), new CassiniException(CassiniErrors.ERR_START, e));
                return false;
            }

           

            return true;
            
        }
        public void Stop()
        {
            System.Diagnostics.Trace.WriteLine("OnStop", strCat);
            // srv stays null if Start never got as far as creating the server.
            if (srv != null)
                srv.Stop();

            if (SettingsDS != null)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("Stop. Resetting port settings", strCat);
                    // Write errors here are only traced, so Stop always runs to its end.
                    SettingsDS.Cassini[0].port = -1; //Always reset the port to -1
                    string strPath = _configdir + "CSettings.xml";
                    SettingsDS.WriteXml(strPath, XmlWriteMode.IgnoreSchema);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Error. Cannot save settings: " + e.Message, strCat);
                }
            }
            System.Diagnostics.Trace.WriteLine("Stoped", strCat);
        }

        public string GetPluginName()
        {
            return _pluginName;
        }
        public void Dispose()
        {
        }

        /// <summary>
        /// The search starts at the CassiniPort app setting, or at 49000 when that setting is
        /// missing or empty, and tries 100 consecutive ports; a start of 49000 tries 49000 through
        /// 49099. A non-numeric setting makes int.Parse throw, and Start catches it.
        /// </summary>
        private int FindPort()
        {
            int port = 49000;
            if (ConfigurationSettings.AppSettings["CassiniPort"] != null && ConfigurationSettings.AppSettings["CassiniPort"].Length > 0)
            {
                port = int.Parse(ConfigurationSettings.AppSettings["CassiniPort"]);
            }
            for (int iPort = port; iPort < port + 100; ++iPort)
            {
                if (PortIsFree(iPort))
                    return iPort;
            }
            return -1;
        }
        /// <summary>
        /// A port counts as free when a loopback connection to it fails for any reason. A
        /// successful connection means something is listening there.
        /// </summary>
        private bool PortIsFree(int port)
        {
            TcpClient tc = new TcpClient();
            try
            {
                tc.Connect("127.0.0.1", port);
                return false;
            }
            catch
            {
                return true;
            }
            finally
            {
                tc.Close();
            }
        }

        /// <summary>
        /// The method opens the URL and closes the response without reading it, so the server
        /// handles one request for that page. Errors propagate to Start.
        /// </summary>
        private void PerformInitialRequest(string url)
        {
            WebClient client = new WebClient();

            using (Stream stream = client.OpenRead(url))
            {
            }
        }
    }
}
