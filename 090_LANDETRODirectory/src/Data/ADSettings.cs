using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// LANDETRO_ESSENTIALS_Directory AD Settings
    /// </summary>
    [Serializable]
    public class ADSettings
    {
        /// <summary>
        /// AD Port number
        /// </summary>
        public int PortNumber = 0;
        /// <summary>
        /// AD Port number with SSL
        /// </summary>
        public int PortNumberSSL = 0;
        /// <summary>
        /// The AD hostname or server IP
        /// </summary>
        public string Hostname = null;
        /// <summary>
        /// The AD Base Domain Name
        /// </summary>
        public string BaseDN = null;
        /// <summary>
        /// If SSL is enabled for AD connection
        /// </summary>
        public bool SSLEnabled = false;

        private string applicationURL = null;
        private string rootDSE = null;
        private string baseLdapPath = null;

        /// <summary>
        /// The RootDSE path based on configured AD settings
        /// </summary>
        public string RootDSE
        {
            get
            {
                if (string.IsNullOrEmpty(rootDSE))
                {
                    StringBuilder url = new StringBuilder();
                    url.Append(BaseLdapPath);
                    url.Append("RootDSE");

                    rootDSE = url.ToString();
                }

                return rootDSE;
            }
        }

        /// <summary>
        /// The Application URL in LDAP format based on the configured AD settings
        /// </summary>
        public string ApplicationURL
        {
            get
            {
                if (string.IsNullOrEmpty(applicationURL))
                {
                    StringBuilder url = new StringBuilder();
                    url.Append(BaseLdapPath);
                    url.Append(BaseDN);

                    applicationURL = url.ToString();
                }

                return applicationURL;
            }
        }
        /// <summary>
        /// The Base LDAP URL in LDAP format based on theconfigured SSL and port settings
        /// </summary>
        public string BaseLdapPath
        {
            get
            {
                if (string.IsNullOrEmpty(baseLdapPath))
                {
                    StringBuilder sb = new StringBuilder();
                    if (!Hostname.StartsWith("LDAP://"))
                    {
                        sb.Append("LDAP://");
                        sb.Append(Hostname);
                    }
                    else sb.Append(Hostname);
                    if (!Hostname.EndsWith(":"))
                    {
                        sb.Append(":");
                        sb.Append(ActivePortNumber);
                    }
                    else sb.Append(ActivePortNumber);
                    sb.Append("/");

                    baseLdapPath = sb.ToString();
                }

                return baseLdapPath;
            }
        }
        /// <summary>
        /// The configured port number
        /// </summary>
        public int ActivePortNumber
        {
            get
            {
                if (SSLEnabled)
                    return PortNumberSSL;
                else
                    return PortNumber;
            }
        }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public ADSettings()
        {
        }

        /// <summary>
        /// Reads the configured settings from the XML config
        /// </summary>
        /// <param name="filePath">The config filepath</param>
        public static ADSettings Read(string filePath)
        {
            ADSettings result;
            XmlSerializer ser = new XmlSerializer(typeof(ADSettings));
            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    result = (ADSettings)ser.Deserialize(sr);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }
        /// <summary>
        /// Writes the configured settings to the XML config
        /// </summary>
        /// <param name="filePath">The config filepath</param>
        public static void Write(ADSettings settings, string filePath)
        {
            if (settings != null)
            {
                XmlSerializer ser = new XmlSerializer(typeof(ADSettings));

                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    ser.Serialize(sw, settings);
                }
            }
        }
    }

    /// <summary>
    /// General Error class used by LANDETRO_ESSENTIALS_Directory during custom error occurence
    /// </summary>
    [Serializable]
    public class GFIDSError
    {
        private Base.LANDETRODirectoryError directoryError;

        /// <summary>
        /// The LANDETRODirectoryError
        /// </summary>
        public Base.LANDETRODirectoryError DirectoryError
        {
            get { return directoryError; }
            set { directoryError = value; }
        }
        /// <summary>
        /// Default constructor
        /// </summary>
        public GFIDSError()
        {
        }

        /// <summary>
        /// Constructor <param name="error">LANDETRODirectoryError to be reffered in the extended error</param>
        /// </summary>
        public GFIDSError(Base.LANDETRODirectoryError error)
        {
            this.directoryError = error;
        }
    }
}
