/*
 * Runs a periodic antivirus-engine update loop inside a long-lived remotable object: Run waits
 * four minutes, creates the configuration service, then calls Update on a timer, on a
 * cross-process repair event, or until Stop signals. Each pass walks a fixed list of engine ids.
 * For each one, updatecomponent builds a Hashtable of parameters from constants, a hash file, the
 * registry, an ini file, a registry rule database, the configuration service and the engine's
 * meta.xml, then passes it by ref to a remotely activated core. The core's DoUpdate writes its
 * result states back into that table. Download location and login come from a native constant
 * lookup with retries, backed by a static last-known-good cache and by URLLIST rule rows. An
 * in-memory dictionary of per-engine check times gates scheduled runs, and UpdateComponent lets
 * outside callers trigger one engine once Init has run.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Threading;
using System.Collections.Specialized;
using System.Xml.XPath;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;
using LANDETRO.Common.AutoUpdate.Base;
using MEC.ConfigurationServices;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.AutoUpdate
{
    /// <summary>
    /// Acts both as the component called from outside (UpdateComponent, the Enc/Dec helpers,
    /// SetLastUpdatedTime) and as the driver whose Run and Stop control the service loop. Stop
    /// depends on the event that Run creates, so it only takes effect after Run has started.
    /// </summary>
    public class AuDriver : MarshalByRefObject, MEC.AutoUpdate.AuBase.IAuUpdateComponent, LANDETRO.Common.AutoUpdate.Base.IAuDriver
	{

		/// <summary>
		/// Native lookup of a named constant returned as a BSTR. It is only called through
		/// SafeGetCentralizedConstantTrimmed, which absorbs any exception it raises, including a
		/// missing library or entry point.
		/// </summary>
		[DllImport("landetroCentralizedVarManager.dll", CharSet = CharSet.Ansi,EntryPoint="GetCentralizedConstant")]
        [return: MarshalAs(UnmanagedType.BStr)]
		private static extern String GetCentralizedConstant([MarshalAs(UnmanagedType.BStr)] String name);


        /// <summary>
        /// Trace category attached to every log line written by this class.
        /// </summary>
        private const string CATEGORY = "AutoUpdate";

        /// <summary>
        /// Holds one set of download location and login values. A set is usable only when
        /// IsComplete, meaning none of the three fields is null, empty or whitespace.
        /// </summary>
        private struct UrlListCredentials
        {
            public string Path;
            public string User;
            public string Password;

            public bool IsComplete
            {
                get
                {
                    return !String.IsNullOrWhiteSpace(Path) &&
                           !String.IsNullOrWhiteSpace(User) &&
                           !String.IsNullOrWhiteSpace(Password);
                }
            }
        }

        /// <summary>
        /// Serializes the native reads and every read or write of the three s_lastGood fields
        /// below, which all instances share.
        /// </summary>
        private static readonly object CentralizedConstantsLock = new object();
        /// <summary>
        /// Last non-blank path seen from either the constant lookup or ReadConfig's resolved
        /// values. It starts empty, so a fallback taken before any good read still yields blank.
        /// </summary>
        private static string s_lastGoodUrlListPath = String.Empty;
        private static string s_lastGoodUrlListUser = String.Empty;
        private static string s_lastGoodUrlListPassword = String.Empty;

        /// <summary>
        /// Created by Run and signalled by Stop; closed and set to null when the loop exits, which
        /// UpdateComponent checks before waiting on it.
        /// </summary>
        private ManualResetEvent m_StopEvent;
        /// <summary>
        /// Named global manual-reset event that another process can set to request an immediate
        /// update; Run resets it after each pass.
        /// </summary>
        private EventWaitHandle m_RepairEvent;

		/// <summary>
		/// Relative to SuitePath; GetHashData appends it without inserting a separator.
		/// </summary>
		private const string HashDataFile = "Attendant\\Data\\hashdata.txt";
        /// <summary>
        /// Upper bound for the loop wait, in milliseconds (five minutes).
        /// </summary>
        private const int FIVEMIN = 300000;
        /// <summary>
        /// Up to three reads of the constants, with a delay that grows linearly: 100 ms after the
        /// first failed attempt and 200 ms after the second.
        /// </summary>
        private const int CentralizedConstantMaxAttempts = 3;
        private const int CentralizedConstantRetryBaseDelayMs = 100;

        /// <summary>
        /// Seconds per unit of an engine's INTERVAL setting. It defaults to 3600 until Run replaces
        /// it with ReadIntervalResolution, and it also sets the loop tick when below 300.
        /// </summary>
        private int m_iIntervalResolution = 3600;
		/// <summary>
		/// Maps engine id to last check time, stored as invariant-culture text so DateTime.Parse
		/// with the same culture reads it back. The dictionary also serves as the lock for its own
		/// access.
		/// </summary>
		private StringDictionary m_LastUpdated = new StringDictionary();
		private ConfigurationService m_configurationService;
		private string[] m_components = { "AVIRA", "AVX", "SOPHOS", "EED", "SED" };
        /// <summary>
        /// Trims the value, drops trailing slashes and makes it root-relative unless it contains a
        /// scheme separator. Example: " updates/av/ " becomes "/updates/av". A lone "/" stays "/"
        /// because only longer values are trimmed, and null or blank input gives an empty string.
        /// </summary>
        private static string NormalizeRemotePath(string remotePath)
        {
            string path = (remotePath ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(path))
                return string.Empty;

            if (!path.Contains("://") && !path.StartsWith("/"))
                path = "/" + path;

            // TrimEnd removes every trailing slash, so "/a//" ends as "/a".
            if (path.Length > 1 && path.EndsWith("/"))
                path = path.TrimEnd('/');

            return path;
        }

        /// <summary>
        /// Returns the trimmed constant, or an empty string when the native call returns null or
        /// throws. The failure is only traced, so callers see a blank value and must rely on their
        /// own fallbacks.
        /// </summary>
        private static string SafeGetCentralizedConstantTrimmed(string name)
        {
            try
            {
                return (GetCentralizedConstant(name) ?? string.Empty).Trim();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: GetCentralizedConstant(" + name + ") failed: " + ex.Message, CATEGORY);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads path, user and password up to CentralizedConstantMaxAttempts times, returning at
        /// the first complete set. Each non-blank value also refreshes the static cache, so after a
        /// failed loop any blanks left by the last attempt are filled from the cache. Example:
        /// attempt one returns path and user, and attempts two and three return only the password.
        /// The result keeps that password and takes path and user from the cache written during
        /// attempt one.
        /// </summary>
        private static UrlListCredentials GetUrlListCredentialsFromCentralizedConstants()
        {
            lock (CentralizedConstantsLock)
            {
                var result = new UrlListCredentials();

                // Each pass rereads all three values, so the result reflects only the latest
                // attempt until the cache merge after the loop.
                for (int attempt = 1; attempt <= CentralizedConstantMaxAttempts; attempt++)
                {
                    result.Path = NormalizeRemotePath(SafeGetCentralizedConstantTrimmed("URLLIST_PATH"));
                    result.User = SafeGetCentralizedConstantTrimmed("URLLIST_USR");
                    result.Password = SafeGetCentralizedConstantTrimmed("URLLIST_PWD");

                    if (!String.IsNullOrWhiteSpace(result.Path))
                        s_lastGoodUrlListPath = result.Path;
                    if (!String.IsNullOrWhiteSpace(result.User))
                        s_lastGoodUrlListUser = result.User;
                    if (!String.IsNullOrWhiteSpace(result.Password))
                        s_lastGoodUrlListPassword = result.Password;

                    if (result.IsComplete)
                        return result;

                    // There is no sleep after the final attempt, so the added delay is at most 300
                    // ms, all spent holding the lock.
                    if (attempt < CentralizedConstantMaxAttempts)
                        Thread.Sleep(CentralizedConstantRetryBaseDelayMs * attempt);
                }

                // If live reads are incomplete, fall back to the last known-good values.
                // This avoids sending blank credentials for a single transient read failure.
                if (String.IsNullOrWhiteSpace(result.Path))
                    result.Path = s_lastGoodUrlListPath;
                if (String.IsNullOrWhiteSpace(result.User))
                    result.User = s_lastGoodUrlListUser;
                if (String.IsNullOrWhiteSpace(result.Password))
                    result.Password = s_lastGoodUrlListPassword;

                // Fields can still be blank when neither the live reads nor the cache had a value;
                // ReadConfig then tries the URLLIST rows.
                return result;
            }
        }

		public AuDriver()
		{
			Trace.WriteLine( "AuDriver::AuDriver()" ,CATEGORY);
		}

		/// <summary>
		/// Blocks the calling thread for the life of the service. It waits four minutes (240000 ms)
		/// for a stop request, then initializes, runs one update pass and loops on the stop and
		/// repair events. Each pass is wrapped in try/catch so that one failing pass never ends the
		/// loop.
		/// </summary>
		public void Run()
		{
			Trace.WriteLine("Autoupdater core main", CATEGORY);
			Trace.WriteLine("Waiting for 4 minutes, for AV plugins to initialize...", CATEGORY);
            m_StopEvent = new ManualResetEvent(false);
            bool bCreatedNew;
            // Grants LocalSystem and built-in Administrators the rights to set and wait on the
            // event, so processes running under those accounts can signal a repair request.
            EventWaitHandleSecurity eventSecurity = new EventWaitHandleSecurity();
            eventSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow));
            eventSecurity.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow));
            // Opens the event if it already exists instead of failing; bCreatedNew reports which
            // of the two happened.
            m_RepairEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\ME_AU_REPAIR_REQUEST", out bCreatedNew, eventSecurity);


			// A stop during this startup wait returns before Init, so m_configurationService stays
			// null and UpdateComponent keeps waiting.
			if (m_StopEvent.WaitOne(  240000 ) == true)
			{
				Trace.WriteLine("Stop service requested",CATEGORY);
				return;
			}
            else
            {
                Init();
                m_iIntervalResolution = ReadIntervalResolution();
                Trace.WriteLine("IR: " + m_iIntervalResolution, CATEGORY);
                Trace.WriteLine("Starting au main", CATEGORY);
                int waitTime;
                WaitHandle[] handles;

                try { Update(); }
                catch (Exception ex) { Trace.WriteLine("error: exception: " + ex.Message, CATEGORY); }
                // Loop tick: a resolution under 300 seconds ticks every resolution seconds (60
                // gives 60000 ms), and larger ones tick every five minutes. The per-engine
                // interval check then decides whether a tick does any work.
                waitTime = m_iIntervalResolution < 300 ? m_iIntervalResolution * 1000 : FIVEMIN;
                handles = new WaitHandle[] { m_StopEvent, m_RepairEvent };
                while (true)
                {
                    // Returns 0 for stop, 1 for repair and WaitHandle.WaitTimeout when the wait
                    // expires; both non-stop results run an update pass.
                    var index = WaitHandle.WaitAny(handles, waitTime, false);
                    if (index == 0) {
                        Trace.WriteLine("Stop requested", CATEGORY);
                        // The handles are closed and cleared so that UpdateComponent stops waiting
                        // on them and falls back to Thread.Sleep.
                        m_StopEvent.Close();
                        m_RepairEvent.Close();
                        m_StopEvent = null;
                        m_RepairEvent = null;
                        break;
                    } else {
                        if (index == 1)
                            Trace.WriteLine("Repair event triggered, running immediate update", CATEGORY);
                        try { Update(); }
                        catch (Exception ex) { Trace.WriteLine("error: exception: " + ex.Message, CATEGORY); }
                        // The event is manual-reset, so without this Reset a single repair request
                        // would keep WaitAny returning 1 at once and run updates back to back.
                        m_RepairEvent.Reset();
                    }
                }
            }
		}

		/// <summary>
		/// Signals either the startup wait or the loop in Run to exit.
		/// </summary>
		public void Stop()
		{
			m_StopEvent.Set();
		}

        /// <summary>
        /// External entry point for updating one engine. It polls every two minutes until Init has
        /// created the configuration service, and returns -1 if a stop is signalled during a wait.
        /// It passes IsService false, so the engine's enabled flag and interval are not checked;
        /// only the group-enabled flag can block the run.
        /// </summary>
        public int UpdateComponent( string strComponent)
        {
            bool rerunupdate = false;
            while (m_configurationService == null)
            {
                Trace.WriteLine(String.Format("UpdateComponent({0}): Updater is not ready. Suspending for 2 minutes...", strComponent), CATEGORY);
                int suspensionTime = 120000;
                // Takes a local copy because Run may clear m_StopEvent concurrently; with no
                // event, the wait becomes a sleep that a stop cannot interrupt.
                ManualResetEvent suspendThread = m_StopEvent;
                if (suspendThread == null)
                    Thread.Sleep(suspensionTime);
                else if (suspendThread.WaitOne(suspensionTime, false)){
                    Trace.WriteLine("Stop service requested", CATEGORY);
                    return -1;
                }
            }
            return updatecomponent(strComponent, false, ref rerunupdate);
        }

		/// <summary>
		/// Encrypts with a fixed key through SimpleEncrypt and maps a null result to an empty
		/// string.
		/// </summary>
		public string Enc(string strVal)
		{
            string strRet = FenvoDex.LANDETROCrypto.SimpleEncrypt("PROXY_KEY_PLACEHOLDER", strVal);
            if (strRet != null)
            {
                return strRet;
            }
            else
            {
                return "";
            }	
		}

		/// <summary>
		/// Inverse of Enc, used by ReadConfig for the stored proxy user name and password; a null
		/// result becomes an empty string.
		/// </summary>
		public string Dec(string strVal)
		{
	        string strRet = FenvoDex.LANDETROCrypto.SimpleDecrypt("PROXY_KEY_PLACEHOLDER", strVal);
	        if (strRet != null)
	        {
		        return strRet;
	        }
	        else
	        {
		        return "";
	        }
		}

        /// <summary>
        /// Protects the UTF-8 bytes of the value with DataProtector on its user store and returns
        /// them as Base64 text; Dec2 reverses this.
        /// </summary>
        public string Enc2(string strVal)
        {
            DataProtector dp = new DataProtector(DataProtector.Store.USE_USER_STORE);
            byte[] encVal = dp.Encrypt(Encoding.UTF8.GetBytes(strVal), null);
            return Convert.ToBase64String(encVal);
        }

        /// <summary>
        /// Invalid Base64 input throws FormatException from Convert.FromBase64String before any
        /// decryption happens.
        /// </summary>
        public string Dec2(string strVal)
        {
            DataProtector dp = new DataProtector(DataProtector.Store.USE_USER_STORE);
            byte[] encVal = dp.Decrypt(Convert.FromBase64String(strVal), null);
            return Encoding.UTF8.GetString(encVal);
        }

		/// <summary>
		/// Returning null gives the remoting lease no expiry, so the marshalled object stays alive
		/// as long as the process does.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

        /// <summary>
        /// Reads the usekey registry root from registrykey.ini under SuitePath, then the
        /// intervalresolution value under HKLM\&lt;root&gt;\autodownloader. A missing key, a
        /// missing value, a value of zero or less, or any exception all give 3600.
        /// </summary>
        private int ReadIntervalResolution()
        {
			string strAppPath = System.Configuration.ConfigurationSettings.AppSettings["SuitePath"];		

			StringBuilder strKey = new StringBuilder(1000,1000);
			GetPrivateProfileString("registrykey","usekey","",strKey , 1000 , strAppPath + "\\registrykey.ini");
            string strRegKey = strKey.ToString();

            try
            {
                using (RegistryKey registrykey = Registry.LocalMachine.OpenSubKey(strRegKey + "\\autodownloader"))
                {
                    if (registrykey != null)
                    {
                        object oVal = registrykey.GetValue("intervalresolution");
                        if (oVal == null)
                        {
                            return 3600;
                        } else
                        {
                            // Unboxing to int requires a DWORD value; any other type throws and
                            // ends in the catch, which returns 3600.
                            int time = (int)oVal;
                            if (time <= 0)
                            {
                                return 3600;
                            } else
                            {
                                return time;
                            }
                        }
                    }
                    return 3600;
                };
            }
            catch (Exception ex) 
            {
                Trace.WriteLine("Failed to read IR: " + ex.Message, CATEGORY);
                return 3600;
            }
        }

		/// <summary>
		/// Adds BUILD and INSTALLID from HKLM\&lt;usekey root&gt;\EmailSecurity, with BUILD stored
		/// as the integer value's text. Both become empty strings when the key is missing or on any
		/// failure, so callers always find both keys set.
		/// </summary>
		private void ReadRegistry(Hashtable parm)
		{
			string strAppPath = System.Configuration.ConfigurationSettings.AppSettings["SuitePath"];		

			StringBuilder strKey = new StringBuilder(1000,1000);
			GetPrivateProfileString("registrykey","usekey","",strKey , 1000 , strAppPath + "\\registrykey.ini");
            string strRegKey = strKey.ToString();

            try
            {
                using (RegistryKey registrykey = Registry.LocalMachine.OpenSubKey(strRegKey + "\\EmailSecurity"))
                {
                    if (registrykey != null)
                    {
                        object oVal = registrykey.GetValue("build");
                        if (oVal == null)
                        {
                            parm["BUILD"] = "";
                        }
                        else
                        {
                            parm["BUILD"] = ((int)oVal).ToString();
                        }

                        oVal = registrykey.GetValue("ID");
                        if (oVal == null)
                        {
                            parm["INSTALLID"] = "";
                        }
                        else
                        {
                            parm["INSTALLID"] = (string)oVal;
                        }
                    }
                    else
                    {
                        parm["BUILD"] = "";
                        parm["INSTALLID"] = "";
                    }                    
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to read registrey: " + ex.Message, CATEGORY);
                parm["BUILD"] = "";
                parm["INSTALLID"] = "";
            }
		}

        /// <summary>
        /// Must run before any update, since ReadConfig and SetLastUpdatedTime use this service and
        /// UpdateComponent waits until it is set.
        /// </summary>
        private void Init()
        {
            m_configurationService = ConfigurationService.CreateInstance();
        }

		/// <summary>
		/// Makes one pass over every engine. A temp-folder flag file named
		/// ME_AV_CORRUPT_&lt;engine&gt;.flag forces one run with the interval check skipped, after
		/// which the flag is deleted.
		/// </summary>
		private void Update()
		{
            foreach (String engine in m_components)
            {
                string buildUpdateFlagPath = Path.Combine(Path.GetTempPath(), string.Format("ME_AV_CORRUPT_{0}.flag", engine));
                if (File.Exists(buildUpdateFlagPath))
                {
                    Trace.WriteLine(String.Format("Corruption flag found for {0}. Forcing immediate full update.", engine), CATEGORY);
                    bool rerunUpdate = true;
                    updatecomponent(engine, true, ref rerunUpdate);
                    // A failed delete is ignored, so the flag remains and forces the run again on
                    // the next pass.
                    try { File.Delete(buildUpdateFlagPath); } catch { }
                    continue;
                }

                bool rerunupdate = false;
                updatecomponent(engine, true, ref rerunupdate);
                // Runs the engine a second time only if the first call set rerunupdate; that
                // second call also skips the interval check.
                if (rerunupdate) updatecomponent(engine, true, ref rerunupdate);
            }
        }

        /// <summary>
        /// Returns 0 once DoUpdate has run, and -1 when the run is skipped, when reading config
        /// fails, or on any exception. The order of steps matters: ReadRegistry and ReadConfig fill
        /// keys that the gate, ReadEngineMeta and the core all read.
        /// </summary>
        private int updatecomponent(string strComponent, bool IsService, ref bool rerunupdate)
        {
            Trace.WriteLine("UpdateComponent(" + strComponent + "," + IsService.ToString() + ")", CATEGORY);
            try {
                var parm = new Hashtable();
                //constant parameters
                parm["ENGINEID"] = strComponent;
                parm["MSECPROPERTY_PRODUCTID"] = 91;
                parm["MAXTRIES"] = 3;
                parm["MINRANDOMDELAY"] = 300;
                parm["MAXRANDOMDELAY"] = 1200;
                parm["HTTPRESUMETIMESTAMPTHRESHOLD"] = 300;
                parm["HTTPRESUMETIMESTAMPTHRESHOLD"] = 1;
                parm["MAXDIFFRRETRIES"] = 3;
                parm["USEHTTPRESUMEFULLUPDATE"] = true;
                parm["USEHTTPRESUMEDIFFUPDATE"] = true;
                // OS major and minor version joined with a dot, for example "10.0".
                parm["WINOSVER"] = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();

                parm["HASHDATA"] = GetHashData();
                ReadRegistry(parm);
                // Skip rules: a scheduled run needs the engine enabled, and every run needs its
                // plugin group enabled. A scheduled run that is not a rerun also needs
                // is_time_for_update. That check is evaluated last, and for a first-seen engine it
                // records the current time.
                if (ReadConfig(parm)) {
                    if ((IsService && !(bool)parm["MSECPROPERTY_ENABLED"])
                        || !(bool)parm["MSECPROPERTY_GROUPENABLED"]
                        || ((IsService && !rerunupdate)
                        && !is_time_for_update(strComponent, (int)parm["MSECPROPERTY_INTERVAL"]))) return -1;


                    Trace.WriteLine("Creating core", CATEGORY);
                    // Creates the core by assembly and type name, then asks RemotingActivator for
                    // an object of that same type. The second object is the one used for DoUpdate.
                    System.Runtime.Remoting.ObjectHandle o = Activator.CreateInstance("landetro.common.autoupdate.aucore", "LANDETRO.Common.AutoUpdate.AuCore");

                    Trace.WriteLine("Core created", CATEGORY);
                    LANDETRO.Common.AutoUpdate.Base.IAUCore core = (LANDETRO.Common.AutoUpdate.Base.IAUCore)o.Unwrap();
                    RemotingActivator ra = new RemotingActivator();
                    core = (LANDETRO.Common.AutoUpdate.Base.IAUCore)ra.GetObject(core.GetType());

                    Trace.WriteLine("Remote core created", CATEGORY);

                    // Must follow ReadConfig, because the meta path is built from
                    // WORKINGDIRECTORYBASE and MSECPROPERTY_COMPONENTID. A missing meta.xml throws
                    // into the catch, which returns -1.
                    ReadEngineMeta(parm);

                    // The core reads the assembled parameters and writes its results, including
                    // DOWNLOADFINALSTATE and UPDATEFINALSTATE, back into the same table.
                    core.DoUpdate(ref parm);
                    
                    // Recorded before the result check, so the next interval counts from this
                    // attempt whether or not it succeeded.
                    SetUpdateChecked(strComponent);
                    // Unboxing requires both state keys to be present. If either is absent the
                    // cast throws, the catch logs it and -1 is returned, although the check time
                    // was already recorded. LASTUPDATE is written only when both download and
                    // update are complete.
                    if ((DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.E_DFS_COMPLETE
                        && (UPDATEFINALSTATE)parm["UPDATEFINALSTATE"] == UPDATEFINALSTATE.E_UFS_COMPLETE)
                    {
                        SetLastUpdatedTime(strComponent);
                    }
                    return 0;
                }
                else
                {
                    Trace.WriteLine("error: Failed to read config", CATEGORY);
                }
            }

            catch (Exception ex)
            {
                Trace.WriteLine("error: updatecomponent: " + ex.ToString(), CATEGORY);
            }
            return -1;
        }

        /// <summary>
        /// Loads WORKINGDIRECTORYBASE\&lt;COMPONENTID&gt;\meta\meta.xml and scans the children of
        /// the root avengine element. DisplayName's value attribute replaces the display name taken
        /// from configuration, and Updater's assembly and class attributes become
        /// VENDORUPDATEASSEMBLY and VENDORUPDATECLASS. Absent elements leave those keys as they
        /// were. The method always returns true, and failures surface as exceptions.
        /// </summary>
        private bool ReadEngineMeta(Hashtable parm)
        {
            string path = (string)parm["WORKINGDIRECTORYBASE"] + @"\" + (string)parm["MSECPROPERTY_COMPONENTID"];
            path += @"\meta\meta.xml";
            StreamReader sr = new StreamReader(path);
            XmlDocument xmlComponent = new XmlDocument();
            xmlComponent.XmlResolver = null;
            try { xmlComponent.Load(sr); } finally { sr.Close(); }
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Parse;
            readerSettings.XmlResolver = null;
            XPathDocument doc;
            // The file is parsed a second time here, with DTD parsing allowed but no resolver, so
            // external resources are not fetched. Only this XPathDocument is queried.
            using (XmlReader reader = XmlReader.Create(path, readerSettings))
            {
                doc = new XPathDocument(reader);
            }
            XPathNavigator nav = doc.CreateNavigator();
            XPathExpression expr;
            expr = nav.Compile("/avengine/*");

            XPathNodeIterator iterator = nav.Select(expr);
            while (iterator.MoveNext())
            {
                // GetAttribute returns an empty string when the attribute is missing, so a bare
                // element sets its key to "".
                if (iterator.Current.LocalName.Equals("DisplayName"))
                {
                    parm["MSECPROPERTY_DISPLAYNAME"] = iterator.Current.GetAttribute("value", "");
                } else if (iterator.Current.LocalName.Equals("Updater"))
                {
                    parm["VENDORUPDATEASSEMBLY"] = iterator.Current.GetAttribute("assembly", "");
                    parm["VENDORUPDATECLASS"] = iterator.Current.GetAttribute("class", "");
                }
            }
            Trace.WriteLine("Display name: " + (string)parm["MSECPROPERTY_DISPLAYNAME"], CATEGORY);
            Trace.WriteLine("Updater assembly: " + (string)parm["VENDORUPDATEASSEMBLY"], CATEGORY);
            Trace.WriteLine("Updater class: " + (string)parm["VENDORUPDATECLASS"], CATEGORY);
            sr.Close();
            return true;
        }

        /// <summary>
        /// Fills parm, in this order, from the ini-based rule database, the global autoupdate rule,
        /// the engine's rule, the general and exchenv rules, and the plugin group rules. It returns
        /// false when ReadRegRdb fails or on any exception, leaving parm partly filled. The finally
        /// block closes whichever rules are still open.
        /// </summary>
        private bool ReadConfig(Hashtable parm)
        {
            Trace.WriteLine("ReadConfig()", CATEGORY);
            IRule fileRule = null, engineRule = null, genRule = null, exchRule = null, AvMailGroupMembershipRule = null, AvMailGroupRule = null;
            IRuleValueList urlListRules = null;
            try 
            {
                get_application_directory(parm);
                if (!ReadRegRdb(parm))
                {
                    return false;
                }

                // No separator is inserted here, so SuitePath must end with one for the result to
                // be a subfolder.
                parm["WORKINGDIRECTORYBASE"] = (string)parm["MSECPROPERTY_APPLICATIONPATH"] + "updater";
                parm["DIFFERENTIALUPDATE"] = true;

                fileRule = m_configurationService.Read("Rule://autoupdate/<Global>");

                // Each typed cast requires the rule to return exactly that type; a missing or
                // mistyped value throws, and the whole method then returns false.
                parm["PROXYENABLED"] = (bool)fileRule.GetValue("PROXYENABLED");
                Trace.WriteLine("PROXYENABLED: " + ((bool)parm["PROXYENABLED"]).ToString(), CATEGORY);

                // Stored under the key PROXYESERVER as spelled; the core must read that same key.
                parm["PROXYESERVER"] = (string)fileRule.GetValue("PROXYSERVER");
                Trace.WriteLine("PROXYSERVER: " + (string)parm["PROXYESERVER"], CATEGORY);

                parm["PROXYPORT"] = (int)fileRule.GetValue("PROXYPORT");
                Trace.WriteLine("PROXYPORT: " + (int)parm["PROXYPORT"], CATEGORY);

                parm["PROXYAUTHENABLED"] = (bool)fileRule.GetValue("PROXYAUTHENABLED");
                Trace.WriteLine("PROXYAUTHENABLED: " + ((bool)parm["PROXYAUTHENABLED"]).ToString(), CATEGORY);

                parm["PROXYUSER"] = (string)fileRule.GetValue("PROXYUSER");
                Trace.WriteLine("PROXYUSER: " + (string)parm["PROXYUSER"], CATEGORY);
                // Only non-empty values are decrypted; an empty value stays empty.
                if (((string)parm["PROXYUSER"]).Length > 0)
                {
                    parm["PROXYUSER"] = Dec((string)parm["PROXYUSER"]);
                }

                parm["PROXYPW"] = (string)fileRule.GetValue("PROXYPW");
                // The password is logged only as asterisks, or as empty.
                Trace.WriteLine("PROXYPW: " + (String.IsNullOrEmpty((string)parm["PROXYPW"]) ? "" : "********"), CATEGORY);
                if (((string)parm["PROXYPW"]).Length > 0)
                {
                    parm["PROXYPW"] = Dec((string)parm["PROXYPW"]);
                }

                // Location and login are resolved per field: the constant lookup (with its cache)
                // takes priority, and URLLIST rows only fill fields that are still blank.
                urlListRules = fileRule.GetValueEx("URLLIST");
                var urlListCreds = GetUrlListCredentialsFromCentralizedConstants();
                string fallbackPath = string.Empty;
                string fallbackUser = string.Empty;
                string fallbackPassword = string.Empty;

                try
                {
                    // Picks fallback values from the rows in order. The first row with all three
                    // values wins outright and overrides any pieces already gathered; otherwise
                    // each field takes the first row that has it. Example: row 0 has only a path
                    // and row 1 has user and password. The fallback path comes from row 0, user
                    // and password come from row 1, and the loop stops after row 1.
                    if (urlListRules != null && urlListRules.Count > 0)
                    {
                        for (int i = 0; i < urlListRules.Count; i++)
                        {
                            string rulePath = NormalizeRemotePath(Convert.ToString(urlListRules.GetValue("PATH", i)));
                            string ruleUser = (Convert.ToString(urlListRules.GetValue("USER", i)) ?? string.Empty).Trim();
                            string rulePw = (Convert.ToString(urlListRules.GetValue("PW", i)) ?? string.Empty).Trim();

                            if (!String.IsNullOrWhiteSpace(rulePath) &&
                                !String.IsNullOrWhiteSpace(ruleUser) &&
                                !String.IsNullOrWhiteSpace(rulePw))
                            {
                                fallbackPath = rulePath;
                                fallbackUser = ruleUser;
                                fallbackPassword = rulePw;
                                break;
                            }

                            if (String.IsNullOrWhiteSpace(fallbackPath) && !String.IsNullOrWhiteSpace(rulePath))
                                fallbackPath = rulePath;
                            if (String.IsNullOrWhiteSpace(fallbackUser) && !String.IsNullOrWhiteSpace(ruleUser))
                                fallbackUser = ruleUser;
                            if (String.IsNullOrWhiteSpace(fallbackPassword) && !String.IsNullOrWhiteSpace(rulePw))
                                fallbackPassword = rulePw;

                            if (!String.IsNullOrWhiteSpace(fallbackPath) &&
                                !String.IsNullOrWhiteSpace(fallbackUser) &&
                                !String.IsNullOrWhiteSpace(fallbackPassword))
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception urlListReadException)
                {
                    // A failure here keeps whatever fallback values were collected before it, and
                    // configuration reading continues.
                    Trace.WriteLine("Warning: failed to read URLLIST fallback values: " + urlListReadException.Message, CATEGORY);
                }

                string resolvedPath = urlListCreds.Path;
                string resolvedUser = urlListCreds.User;
                string resolvedPassword = urlListCreds.Password;
                bool usedUrlListFallback = false;

                if (String.IsNullOrWhiteSpace(resolvedPath) && !String.IsNullOrWhiteSpace(fallbackPath))
                {
                    resolvedPath = fallbackPath;
                    usedUrlListFallback = true;
                }
                if (String.IsNullOrWhiteSpace(resolvedUser) && !String.IsNullOrWhiteSpace(fallbackUser))
                {
                    resolvedUser = (fallbackUser ?? string.Empty).Trim();
                    usedUrlListFallback = true;
                }
                if (String.IsNullOrWhiteSpace(resolvedPassword) && !String.IsNullOrWhiteSpace(fallbackPassword))
                {
                    resolvedPassword = (fallbackPassword ?? string.Empty).Trim();
                    usedUrlListFallback = true;
                }

                if (usedUrlListFallback)
                {
                    Trace.WriteLine("Warning: centralized update constants missing; using URLLIST fallback values.", CATEGORY);
                }

                // Resolved values, including ones taken from URLLIST, refresh the shared cache, so
                // later calls to GetUrlListCredentialsFromCentralizedConstants can fall back to
                // them.
                lock (CentralizedConstantsLock)
                {
                    if (!String.IsNullOrWhiteSpace(resolvedPath))
                        s_lastGoodUrlListPath = resolvedPath;
                    if (!String.IsNullOrWhiteSpace(resolvedUser))
                        s_lastGoodUrlListUser = resolvedUser;
                    if (!String.IsNullOrWhiteSpace(resolvedPassword))
                        s_lastGoodUrlListPassword = resolvedPassword;
                }

                parm["REMOTEPATH"] = resolvedPath ?? String.Empty;
                Trace.WriteLine("PATH: " + (string)parm["REMOTEPATH"], CATEGORY);

                parm["USER"] = resolvedUser ?? String.Empty;

                parm["PASSWORD"] = resolvedPassword ?? String.Empty;

                // Blank results are only logged; the parameters are still passed on to the core.
                if (String.IsNullOrWhiteSpace((string)parm["REMOTEPATH"]))
                {
                    Trace.WriteLine("error: Update PATH is empty (centralized + cache + URLLIST fallback). Update URLs will be malformed.", CATEGORY);
                }
                if (String.IsNullOrWhiteSpace((string)parm["USER"]) || String.IsNullOrWhiteSpace((string)parm["PASSWORD"]))
                {
                    Trace.WriteLine("error: Update credentials are empty (centralized + cache + URLLIST fallback). Updates may return 401.", CATEGORY);
                }

                // Each rule is closed and nulled on success so that the finally block does not
                // close it a second time.
                if (urlListRules != null)
                {
                    urlListRules.Close();
                    urlListRules = null;
                }

                fileRule.Close();
                fileRule = null;

                engineRule = m_configurationService.Read("Rule://autoupdate/" + (string)parm["ENGINEID"]);

                parm["MSECPROPERTY_COMPONENTID"] = (string)engineRule.GetValue("COMPONENTID");
                Trace.WriteLine("COMPONENTID: " + (string)parm["MSECPROPERTY_COMPONENTID"], CATEGORY);

                parm["MSECPROPERTY_REPID"] = (string)engineRule.GetValue("REPID");
                Trace.WriteLine("REPID: " + (string)parm["MSECPROPERTY_REPID"], CATEGORY);

                parm["MSECPROPERTY_DISPLAYNAME"] = (string)engineRule.GetValue("DISPLAYNAME");
                Trace.WriteLine("DISPLAYNAME: " + (string)parm["MSECPROPERTY_DISPLAYNAME"], CATEGORY);

                parm["BASENAME"] = (string)engineRule.GetValue("BASENAME");
                Trace.WriteLine("BASENAME: " + (string)parm["BASENAME"], CATEGORY);

                parm["MSECPROPERTY_ENGINEFLAG"] = (int)engineRule.GetValue("FLAGS");
                Trace.WriteLine("FLAGS: " + (int)parm["MSECPROPERTY_ENGINEFLAG"], CATEGORY);

                // INTERVAL is multiplied by m_iIntervalResolution seconds in is_time_for_update.
                parm["MSECPROPERTY_INTERVAL"] = (int)engineRule.GetValue("INTERVAL");
                Trace.WriteLine("INTERVAL: " + (int)parm["MSECPROPERTY_INTERVAL"], CATEGORY);

                parm["CHECKUPDATES"] = (bool)engineRule.GetValue("CHECKUPDATES");
                Trace.WriteLine("CHECKUPDATES: " + ((bool)parm["CHECKUPDATES"]).ToString(), CATEGORY);

                parm["MSECPROPERTY_ENABLED"] = (bool)engineRule.GetValue("ENABLERULE");
                Trace.WriteLine(String.Format("ENABLED: {0}", ((bool)parm["MSECPROPERTY_ENABLED"])), CATEGORY);

                parm["MSECPROPERTY_NOTIFYONSUCCESS"] = (bool)engineRule.GetValue("ENABLENOTIFYONSUCCESS");

                engineRule.Close();
                engineRule = null;

                genRule = m_configurationService.Read("Rule://general/<General>");

                parm["LICENSEKEY"] = (string)genRule.GetValue("SERIAL");
                Trace.WriteLine("SERAILKEY: " + (string)parm["LICENSEKEY"], CATEGORY);

                parm["ADMINISTRATOREMAIL"] = (string)genRule.GetValue("MANAGEREMAIL");
                Trace.WriteLine("MANAGEREMAIL: " + (string)parm["ADMINISTRATOREMAIL"], CATEGORY);

                genRule.Close();
                genRule = null;

                exchRule = m_configurationService.Read("Rule://exchenv/exchenv");

                parm["EXCHSVRVER"] = (int)exchRule.GetValue("MODEXCH");

                // Joins five role flags with "|" in a fixed order: mailbox, hub transport, edge,
                // unified messaging, client access. For example, mailbox and hub only gives
                // "1|1|0|0|0".
                string roles = "";

                roles += ((bool)exchRule.GetValue("ISMAILBOXSERVER")) ? "1" : "0";
                roles += "|";
                roles += ((bool)exchRule.GetValue("ISHUBTRANSPORTSERVER")) ? "1" : "0";
                roles += "|";
                roles += ((bool)exchRule.GetValue("ISEDGESERVER")) ? "1" : "0";
                roles += "|";
                roles += ((bool)exchRule.GetValue("ISUNIFIEDMESSAGINGSERVER")) ? "1" : "0";
                roles += "|";
                roles += ((bool)exchRule.GetValue("ISCLIENTACCESSSERVER")) ? "1" : "0";
               
                parm["EXCHSVRROLES"] = roles;

                exchRule.Close();
                exchRule = null;

                // Two-step lookup: the membership rule yields the plugin group id, which names the
                // group rule whose ENABLED flag becomes MSECPROPERTY_GROUPENABLED.
                AvMailGroupMembershipRule = m_configurationService.Read(string.Format("Rule://{0}/<13>", "plugingroupmembership"));
                string strPluginGroupId = (string)AvMailGroupMembershipRule.GetValue("PLUGINGROUPID");
                Trace.WriteLine(String.Format("PLUGINGROUPMEMBERSHIP: {0}", strPluginGroupId), CATEGORY);
                AvMailGroupMembershipRule.Close();
                AvMailGroupMembershipRule = null;

                AvMailGroupRule = m_configurationService.Read(string.Format("Rule://{0}/{1}", "plugingroups", strPluginGroupId));
                parm["MSECPROPERTY_GROUPENABLED"] = (bool)AvMailGroupRule.GetValue("ENABLED");
                Trace.WriteLine(String.Format("GROUPENABLED: {0}", ((bool)parm["MSECPROPERTY_GROUPENABLED"])), CATEGORY);
                AvMailGroupRule.Close();
                AvMailGroupRule = null;

                return true;
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: ReadConfig() exception: " + ex.ToString(), CATEGORY);
                return false;
            }
            finally
            {
                if (urlListRules != null) urlListRules.Close();
                if (fileRule != null) fileRule.Close();
                if (engineRule != null) engineRule.Close();
                if (genRule != null) genRule.Close();
                if (exchRule != null) exchRule.Close();
                if (AvMailGroupMembershipRule != null) AvMailGroupMembershipRule.Close();
                if (AvMailGroupRule != null) AvMailGroupRule.Close();
            }
        }

        /// <summary>
        /// Reads the usekey and suitekey roots from registrykey.ini in the application path, opens
        /// the registry rule database at that root, and copies the sales email, short product name,
        /// PRODCODE and PRODVER. It returns false on any exception. Both COM objects are released
        /// in finally, and release failures are only logged.
        /// </summary>
        private bool ReadRegRdb(Hashtable parm)
        {
            // Set first so the key exists even if the later rule read fails.
            parm["MSECPROPERTY_SALESEMAIL"] = "sales@vendor.example";

            REGRDBLib.IGFIRULEDB registrycenter = null;
            REGRDBLib.IGFIRULE rule = null;

            try
            {
                StringBuilder strReg = new StringBuilder(1000, 1000);
                StringBuilder strSuite = new StringBuilder(1000, 1000);

                GetPrivateProfileString("registrykey", "usekey", "", strReg,
                    1000, (string)parm["MSECPROPERTY_APPLICATIONPATH"] + "\\" + "registrykey.ini");

                parm["MSECPROPERTY_REGISTRYROOT"] = strReg.ToString();
                Trace.WriteLine("registry root: " + (string)parm["MSECPROPERTY_REGISTRYROOT"], CATEGORY);

                GetPrivateProfileString("registrykey", "suitekey", "", strSuite,
                    1000, (string)parm["MSECPROPERTY_APPLICATIONPATH"] + "\\" + "registrykey.ini");

                parm["MSECPROPERTY_SUITEREGISTRYROOT"] = strSuite.ToString();
                Trace.WriteLine("suite registry root: " + (string)parm["MSECPROPERTY_SUITEREGISTRYROOT"], CATEGORY);

                // connect to the registry database

                REGRDBLib.REGDB regdb = new REGRDBLib.REGDB();
                string strInit = "REGROOT=";
                // Appending the StringBuilder uses its text, giving "REGROOT=" followed by the
                // usekey root.
                strInit += strReg;

                ((REGRDBLib.IGFIDB)regdb).Open(1,strInit); //REGRDBLib.LocationType.LT_REG = 1
                registrycenter = (REGRDBLib.IGFIRULEDB)regdb;

                rule = registrycenter.Read("Rule://WEBSITES/SALES");
                parm["MSECPROPERTY_SALESEMAIL"] = (string)rule.GetValue("EMAIL");
                // The first rule is released here and nulled, so the finally block releases only
                // the second one.
                if (System.Runtime.InteropServices.Marshal.IsComObject(rule))
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rule);
                rule = null;


                rule = registrycenter.Read("Rule://PRODUCTNAME/<default>");
                parm["MSECPROPERTY_PRODUCTSHORTNAME"] = (string)rule.GetValue("SHORT");
                parm["PRODCODE"] = (string)rule.GetValue("EXTRASHORT");
                Trace.WriteLine(String.Format("PRODCODE: {0}", (string)parm["PRODCODE"]), CATEGORY);

                //product version will match version of categoryservice for consistency
                parm["PRODVER"] = System.Convert.ToString((int)rule.GetValue("MAJORVER"));
                Trace.WriteLine(String.Format("PRODVER: {0}", parm["PRODVER"]), CATEGORY);

                Trace.WriteLine("Sales Email: " + (string)parm["MSECPROPERTY_SALESEMAIL"], CATEGORY);
                return true;
            }

            catch (Exception ex)
            {
                Trace.WriteLine("error: exception: " + ex.Message, CATEGORY);
                return false;
            }
            finally
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(registrycenter);
                }
                catch (System.InvalidCastException)
                {
                    Trace.WriteLine("REGDRB not a COM object", CATEGORY);
                }
                catch (System.NullReferenceException)
                {
                    Trace.WriteLine("REGDRB is null", CATEGORY);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: REGDRB release exception: " + ex.Message, CATEGORY);
                }
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(rule);
                } catch (System.InvalidCastException)
                {
                    Trace.WriteLine("REGDRB::Rule not a COM object", CATEGORY);
                } catch (System.NullReferenceException)
                {
                    Trace.WriteLine("REGDRB::Rule is null", CATEGORY);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: REGDRB::Rule release exception: " + ex.Message, CATEGORY);
                }
            }
        }

        /// <summary>
        /// Copies SuitePath from the app settings into both application path keys. It must run
        /// before ReadRegRdb, which uses MSECPROPERTY_APPLICATIONPATH.
        /// </summary>
        private void get_application_directory(Hashtable parm)
        {
            string strAppPath = System.Configuration.ConfigurationSettings.AppSettings["SuitePath"];		

            parm["MSECPROPERTY_APPLICATIONPATH"] = strAppPath;
            parm["APPLICATIONPATH"]= strAppPath;
            Trace.WriteLine("application path: " + (string)parm["MSECPROPERTY_APPLICATIONPATH"], CATEGORY);
        }

        /// <summary>
        /// Returns true when the engine has no recorded check, when more than interval ×
        /// m_iIntervalResolution seconds have passed, or on any error; a first-seen engine is
        /// recorded with the current time. Example: an interval of 4 with a resolution of 3600
        /// needs more than 14400 seconds since the last recorded check.
        /// </summary>
        private bool is_time_for_update(string engineid, int interval) 
        {
            Trace.WriteLine("is_time_for_update()", CATEGORY);

            lock (m_LastUpdated)
            try
            {
                // An empty culture name gives the invariant culture, matching SetUpdateChecked so
                // the stored text parses back.
                CultureInfo ci = new CultureInfo("");
                if (!m_LastUpdated.ContainsKey(engineid))
                {
                    Trace.WriteLine("is_time_for_update():1", CATEGORY);
                    m_LastUpdated[engineid]=DateTime.Now.ToString(ci);
                    return true;
                }

                //comparison time
                Trace.WriteLine("comparing: " + DateTime.Now.ToString(ci) + " and : " + m_LastUpdated[engineid].ToString(ci), CATEGORY);
                TimeSpan ts = DateTime.Now.Subtract(DateTime.Parse(m_LastUpdated[engineid], ci));
                // The comparison is strictly greater, so reaching exactly the interval is not yet
                // due.
                if (ts.TotalSeconds > (interval * m_iIntervalResolution))
                {
                    Trace.WriteLine("is_time_for_update():2", CATEGORY);
                    return true;
                }
                else
                {
                    Trace.WriteLine("is_time_for_update():3", CATEGORY);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: is_time_for_update exception: " + ex.Message, CATEGORY);
                return true;
            }
        }

        /// <summary>
        /// Records the current invariant-culture time for the engine, adding or replacing the entry
        /// under the dictionary lock. The dictionary is in memory only, so after a restart every
        /// engine is due again on its first scheduled pass.
        /// </summary>
        private void SetUpdateChecked(string strComponetID)
        {
            CultureInfo ci = new CultureInfo("");
            lock (m_LastUpdated)
            if (!m_LastUpdated.ContainsKey(strComponetID))
            {
                m_LastUpdated.Add(strComponetID, DateTime.Now.ToString(ci));
            }
            else
            {
                m_LastUpdated[strComponetID] = DateTime.Now.ToString(ci);
            }
        }

        /// <summary>
        /// Writes the current invariant-culture time into the engine rule's LASTUPDATE value and
        /// saves it through the configuration service; failures are only traced. The argument is
        /// the engine id, which builds the rule name.
        /// </summary>
        public void SetLastUpdatedTime(string strComponetID)
        {
            try
            {
                IRule engineRule = m_configurationService.Read("Rule://autoupdate/" + strComponetID);
                CultureInfo ci = new CultureInfo("");
                object oValue = DateTime.Now.ToString(ci);
                engineRule.SetValue("LASTUPDATE", oValue);
                m_configurationService.Write(engineRule, false);
                engineRule.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: Failed to update last update time: " + ex.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Returns the whole text of the hash data file under SuitePath, or an empty string when
        /// the file does not exist or cannot be read; updatecomponent stores the result under
        /// HASHDATA.
        /// </summary>
        private string GetHashData()
        {
            String path = System.Configuration.ConfigurationSettings.AppSettings["SuitePath"];
            path += HashDataFile;
            try
            {
                if (File.Exists((string)path))
                {
                    StreamReader sr = new StreamReader((string)path);
                    string data;
                    data = sr.ReadToEnd();
                    sr.Close();
                    return data;
                } else
                {
                    return "";                    
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: GetHashData: " + ex.Message, CATEGORY);
                return "";
            }
        }

	}
}
