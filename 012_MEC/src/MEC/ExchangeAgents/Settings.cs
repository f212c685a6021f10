namespace MEC.ExchangeAgents
{
    #region Using Directives
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.IO;
    using System.Data;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Xml;
    using System.Xml.XPath;
    using System.Configuration;
    #endregion

    public class Settings
    {
        #region Member Fields

        private const string CATEGORY = "LandetroAvRoutingAgent";
        private string m_strModulePath = "";
        private string m_strProductPath = "";
        private string m_strSuitePath = "";
        private string m_strFailedMailPath = "";
        private string m_strSourceArchivesPath = "";
        private object m_LockCSIntitialized = new object();
        private string m_strAlk = "";
        private string m_strTempPath = "";
        private bool m_bIsEdgeServer = true;
        private bool m_sourcearchives = false;
        private System.Configuration.Configuration m_configuration = null;
        private int m_modexch = -1;
        private bool m_bCSIntitialized = false;
        private bool m_bIsHubTransportServer = false;
        #endregion

        #region static members
        private static Object m_LockProductPath = new Object();
        private static bool m_bProductPathIntitialized = false;
        private static string m_strSharedProductPath = "";
        private static Object m_LockStaticInit = new Object();
        #endregion

        #region Properties
        public string InstallationPath
        {
            get { return m_strSuitePath; }
        }

        public string Alk
        {
            get { return m_strAlk; }
            set { m_strAlk = value; }
        }

        public string TempPath
        {
            get { return m_strTempPath; }
        }

        public bool IsEdgeServer
        {
            get 
            {
                lock (m_LockCSIntitialized)
                {
                    if (!m_bCSIntitialized)
                        read_cs();
                }
                return m_bIsEdgeServer; 
            }
        }

        public bool IsHubTransportServer
        {
            get
            {
                lock (m_LockCSIntitialized)
                {
                    if (!m_bCSIntitialized)
                        read_cs();
                }
                return m_bIsHubTransportServer;
            }
        }

        public int ModExch
        {
            get 
            {
                lock (m_LockCSIntitialized)
                {
                    if (!m_bCSIntitialized)
                        read_cs();
                }
                return m_modexch; 
            }
        }
        #endregion

        private void read_cs()
        {
            Trace.WriteLine("Settings::read_cs()", CATEGORY);

            RemotingActivator remotingActivator = new RemotingActivator();
            
            ConfigurationServices.IRuleDb ruleDb;
            try
            {
                ruleDb = (ConfigurationServices.IRuleDb)remotingActivator.GetObject(typeof(ConfigurationServices.IRuleDb));
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Error: Could not get instance of IRuleDb: {0}", e), CATEGORY);
                return;
            }

            ConfigurationServices.IRule exchenv_rule = null;
            try
            {
                Trace.WriteLine("Reading exchange environment rule", CATEGORY);
                exchenv_rule = ruleDb.Read("Rule://exchenv/exchenv");

                Trace.WriteLine("Reading edge server status", CATEGORY);
                m_bIsEdgeServer = (System.Boolean)exchenv_rule.GetValue(
                    "ISEDGESERVER");
                Trace.WriteLine("IsEdgeServer: " + m_bIsEdgeServer, CATEGORY);

                m_bIsHubTransportServer = (System.Boolean)exchenv_rule.GetValue(
                    "ISHUBTRANSPORTSERVER");
                Trace.WriteLine("IsHubTransportServer: " + m_bIsHubTransportServer, CATEGORY);

                m_modexch = (System.Int32)exchenv_rule.GetValue("MODEXCH");
                Trace.WriteLine("ModExch: " + m_modexch, CATEGORY);

                exchenv_rule.Close();
                m_bCSIntitialized = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: read_cs(): " + e.ToString(), CATEGORY);
                if (exchenv_rule != null) exchenv_rule.Close();
            }
        }

        public string ProductPath
        {
            get { return m_strProductPath; }
        }

        public bool SourceArchives
        {
            get { return m_sourcearchives; }
        }

        public string FailedMailPath
        {
            get { return m_strFailedMailPath; }
        }

        public string SourceArchivesPath
        {
            get { return m_strSourceArchivesPath; }
        }

        #region static methods
        private static bool m_remoting_initiazed = false;

        private static void init_remoting(string file)
        {
            try
            {
                lock (m_LockStaticInit)
                if (!m_remoting_initiazed)
                {
                    m_remoting_initiazed = true;
                    Settings.LoadComponents(file);
                    Trace.WriteLine("Registering client TCP channel", CATEGORY);
                    try
                    {
                        TcpClientChannel channel = new TcpClientChannel();
                        channel.IsSecured = false;
                        ChannelServices.RegisterChannel(channel, false);
                        Trace.WriteLine("Client TCP channel registered", CATEGORY);
                    }
                    catch (System.Runtime.Remoting.RemotingException)
                    {
                        Trace.WriteLine("Client TCP channel already registered", CATEGORY);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("failed initializing remoting: " + e.Message, CATEGORY);
                throw;
            }
        }

        private static void LoadComponents(string file)
        {
            RemotingClientSettings remotingSettings = new RemotingClientSettings();
            remotingSettings.ReadXml(file, XmlReadMode.IgnoreSchema);

            foreach (RemotingClientSettings.ComponentRow remotableObject in remotingSettings.Component)
            {
                System.Runtime.Remoting.WellKnownClientTypeEntry remoteEntry = new System.Runtime.Remoting.WellKnownClientTypeEntry(
                    remotableObject.RemotableObject, remotableObject.Assembly, remotableObject.URL);
                System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(remoteEntry);
            }
        }

        private static bool m_diagnostic_initiazed = false;

        private static void init_diagnostic(string file)
        {
            try
            {
                lock (m_LockStaticInit)
                if (!m_diagnostic_initiazed)
                {
                    m_diagnostic_initiazed = true;
                    try
                    {
                        StreamReader sr = new StreamReader(file);
                        XmlDocument doc1 = new XmlDocument();
                        doc1.XmlResolver = null;
                        using (sr)
                            doc1.Load(sr);

                        // set up trace listeners
                        XPathDocument doc = new XPathDocument(file);
                        XPathNavigator nav = doc.CreateNavigator();

                        // enumerate all the properties and set them when necessary 
                        XPathExpression expr = nav.Compile(@"/configuration/system.diagnostics/trace/listeners/*");

                        XPathNodeIterator it = nav.Select(expr);
                        while (it.MoveNext())
                        {
                            if (it.Current.LocalName.Equals("remove", StringComparison.Ordinal))
                            {
                                // remove the trace listener
                                Trace.Listeners.Remove(it.Current.GetAttribute("name", ""));
                            }
                            else if (it.Current.LocalName.Equals("add", StringComparison.Ordinal))
                            {
                                Trace.AutoFlush = true;
                                Trace.IndentSize = 0;
                       
                                Type t = Type.GetType(it.Current.GetAttribute("type", ""));
                                System.Diagnostics.TraceListener listener =
                                    (System.Diagnostics.TraceListener)Activator.CreateInstance(t,
                                    new object[] { 
                                            it.Current.GetAttribute("initializeData",""),
                                            it.Current.GetAttribute("name","")
                                        });
                                // add the trace listener
                                Trace.Listeners.Add(listener);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("init_diagnostic excecption: " + e.Message, CATEGORY);
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("failed to initialize logging: " + e.Message);
                throw;
            }
        }
        #endregion

        private void read_config_file()
        {
            try
            {
                // filenames are case sensative except on
                // windows servers
                m_strModulePath = Assembly.GetCallingAssembly().GetModule("MEC.ExchangeAgents.LandetroAvRoutingAgent.dll").FullyQualifiedName;

                Settings.init_diagnostic(m_strModulePath + ".config");

                m_configuration = ConfigurationManager.OpenExeConfiguration(m_strModulePath);
                System.Configuration.AppSettingsSection appSettings = m_configuration.AppSettings;
                m_strTempPath = appSettings.Settings["TempPath"].Value;
                m_strTempPath += "\\LandetroAvRoutingAgent";
                char[] backslash = { '\\' };

                lock (m_LockProductPath)
                {
                    if (!m_bProductPathIntitialized)
                    {
                        m_strSharedProductPath = appSettings.Settings["ProductPath"].Value;
                        m_strSharedProductPath = m_strSharedProductPath.TrimEnd(backslash);
                        m_bProductPathIntitialized = true;
                    }
                    m_strProductPath = m_strSharedProductPath;
                }

                Trace.WriteLine("Product path: " + m_strProductPath, CATEGORY);

                m_strSuitePath = appSettings.Settings["SuitePath"].Value;
                m_strSuitePath = m_strSuitePath.TrimEnd(backslash);

                Trace.WriteLine("Suite path: " + m_strSuitePath, CATEGORY);

                m_strFailedMailPath = m_strProductPath + "\\FailedMails";
                Trace.WriteLine("Failed mail path: " + m_strFailedMailPath, CATEGORY);

                m_strSourceArchivesPath = m_strProductPath + "\\SourceArchives";
                Trace.WriteLine("Source archvives path: " + m_strSourceArchivesPath, CATEGORY);

                string remoting_client_settings_file =
                   m_strProductPath + "\\data\\rclientsettings.xml";
                Settings.init_remoting(remoting_client_settings_file);

                try
                {
                    string product_config_file = m_strSuitePath + "\\data\\product.config";
                    read_sourcearchives(product_config_file);
                }
                catch (System.NullReferenceException)
                {
                    Trace.WriteLine("SourceArchives value not set", CATEGORY);
                    m_sourcearchives = false;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("warning: read_config_file Exception: " + e.Message, CATEGORY);
                    m_sourcearchives = false;
                }

                Trace.WriteLine("sourcearchives: " + m_sourcearchives.ToString(), CATEGORY);
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: read_config_file exception: " + e.ToString(), CATEGORY);
                throw;
            }
        }

        private void read_sourcearchives(string file)
        {
            XPathDocument doc = new XPathDocument(file);
            XPathNavigator nav = doc.CreateNavigator();

            // enumerate all the properties and set them when necessary 
            XPathExpression expr = nav.Compile(@"/appSettings/*");

            XPathNodeIterator it = nav.Select(expr);
            while (it.MoveNext())
            {
                if (it.Current.LocalName.Equals("add", StringComparison.Ordinal) &&
                    it.Current.GetAttribute("key", "").Equals("SourceArchives", StringComparison.Ordinal))
                {
                    m_sourcearchives = (it.Current.GetAttribute("value", "") != "0");
                    break;
                }
            }
        }

        public void Init()
        {
            read_config_file();
        }
    }
}
