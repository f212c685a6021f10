/*
 * Reads a registry key name from registrykey.ini beside the executable, opens that key in the
 * local machine hive, and loads MEC.ConfigurationShortcut.xml from the folder in its Path value
 * into ShortcutSettings. HostId picks how the URL is built: 0 takes the site URL and virtual
 * directory from the key's Setup subkey, and any other value takes the port and virtual directory
 * from the first Cassini entry of Attendant\Data\csettings.xml. The first argument, or
 * default.htm, is appended to the path, and the URL is passed to Process.Start. Any exception is
 * printed, and the program then waits for Enter.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Reflection;
using MEC.Cassini.Common;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.ConfigurationShortcut
{
    class Program
    {
        static void Main(string[] args)
        {
           try
            {
                 ShortcutSettings settings = new ShortcutSettings();

                 // Only the directory of the executable's module is kept, so registrykey.ini is
                 // looked up beside the program rather than in the working directory.
                 string strApp =  Assembly.GetCallingAssembly().GetModule("MEC.ConfigurationShortcut.exe").FullyQualifiedName;
                 strApp = Path.GetDirectoryName(strApp);

                 IniFile m_IniFile = new IniFile(Path.Combine(strApp,"registrykey.ini"));
                 m_IniFile.Section = "registrykey";
                 string keyString = m_IniFile.GetStrVal("usekey","");

                RegistryKey oRk = null;
                // Registry32 makes every lookup below use the 32-bit registry view, which differs
                // from the 64-bit view on 64-bit Windows.
                RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                {
                    oRk = localKey.OpenSubKey(keyString);

                    string outerFile = Path.Combine(oRk.GetValue("Path").ToString(), "MEC.ConfigurationShortcut.xml");
                    using( TextReader sr = new StreamReader(outerFile)){
                        XmlSerializer s = new XmlSerializer(typeof(ShortcutSettings));
                        settings = (ShortcutSettings)s.Deserialize(sr);
                    }

                    UriBuilder oUriBuilder = new UriBuilder();
                    // Only the exact value 0 selects IIS; every other HostId falls to the Cassini
                    // branch.
                    if (settings.HostId == 0)  // IIS
                    {
                        RegistryKey IISkey = localKey.OpenSubKey(keyString + "\\Setup");
                        string siteRoot = IISkey.GetValue("IISWebSiteUrl").ToString();
                        string virtualDir = IISkey.GetValue("ConfigVirtualDir").ToString();

                        oUriBuilder = new UriBuilder(siteRoot);
                        // The trailing slash lets the page name added later land inside the
                        // virtual directory instead of replacing its last segment.
                        oUriBuilder.Path = virtualDir + "/";
                    }
                    else // CASSINI
                    {
                        // Get From Attendant Cassini ini ( csettings.xml)
                        RegistryKey cassiniKey = localKey.OpenSubKey(keyString);
                        string strPath = cassiniKey.GetValue("Path").ToString(); 
                        string strCassiniIni = Path.Combine(strPath, "Attendant", "Data\\csettings.xml");
                        CassiniSettings oCassiniSettings = new CassiniSettings();
                        oCassiniSettings.ReadXml(strCassiniIni, System.Data.XmlReadMode.IgnoreSchema);

                        // Only the first Cassini entry in csettings.xml is read; later entries are
                        // ignored.
                        int iCassiniPort = oCassiniSettings.Cassini[0].port;

                        // A port of -1 is replaced by 49000 before it is used.
                        if (iCassiniPort == -1)
                            iCassiniPort = 49000;

                        string strVirtualDir = oCassiniSettings.Cassini[0].vdir;

                        // The builder still has its default http scheme, so only host, port and
                        // path are set here.
                        oUriBuilder.Host = "127.0.0.1";
                        oUriBuilder.Port = iCassiniPort;
                        oUriBuilder.Path = strVirtualDir+"/";
                    }

                    // For example, vdir "cfg" and args[0] "setup.htm" give the path
                    // "cfg/setup.htm"; with no arguments the path is "cfg/default.htm".
                    if (args.Length > 0)
                        oUriBuilder.Path = oUriBuilder.Path + args[0];
                    else
                        oUriBuilder.Path = oUriBuilder.Path + "default.htm";

                    Console.WriteLine("Launching: {0}", oUriBuilder);

                    Process.Start(oUriBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // Waits for Enter after both success and failure, so the printed URL or exception
            // stays visible.
            Console.ReadLine();
        }

        static string GetDefaultBrowserPath()
        {
            // Returns the text between the first two double quotes of the command value, e.g.
            // "C:\b\browser.exe" -- "%1" yields C:\b\browser.exe.
            string key = @"htmlfile\shell\open\command";
            RegistryKey registryKey =
                Registry.ClassesRoot.OpenSubKey(key, false);
            // get default browser path
            return ((string)registryKey.GetValue(null, null)).Split('"')[1];
        }
    }

    /// <summary>
    /// Each call works on the file name given to the constructor and on the current Section, which
    /// is "Settings" until it is changed.
    /// </summary>
    class IniFile
    {
        string iniFileName = "";
        public string Section
        {
            get { return currentSection; }
            set { currentSection = value; }
        }
        string currentSection = "Settings";

        [System.Runtime.InteropServices.DllImport ("Kernel32.dll")]
        private static extern bool   WritePrivateProfileString(string section, string key, string val, string filename);
        [System.Runtime.InteropServices.DllImport ("Kernel32.dll")]
        private static extern int GetPrivateProfileInt(string section, string key, int dflt, string filename);

        public IniFile(string fn)
        {
            iniFileName = fn;
        }

        public int GetIntVal(string key, int dflt)
        {   return GetPrivateProfileInt(currentSection, key, dflt, iniFileName); }

        public string GetStrVal(string key, string dflt)
        {
            // The buffer's 256-character capacity is passed as the size limit, so a stored value
            // cannot come back longer than that.
            System.Text.StringBuilder buf = new System.Text.StringBuilder(256);
            GetPrivateProfileString(currentSection, key, dflt, buf, buf.Capacity, iniFileName);
            return buf.ToString();
        }

        public void SetVal(string key, string val)
        {   WritePrivateProfileString(currentSection, key, val, iniFileName); }
        /// <summary>
        /// The integer is written as its ToString text.
        /// </summary>
        public void SetVal(string key, int val)
        {   WritePrivateProfileString(currentSection, key, val.ToString(), iniFileName); }
    }

    /// <summary>
    /// XmlSerializer fills HostId from the XML; if the element is absent it stays 0, which selects
    /// IIS.
    /// </summary>
    [Serializable]
    public class ShortcutSettings
    {
        public int HostId { get; set; }
    }

}
