/*
 * Stores per-user whitelists and blacklists of email addresses in a local SqlCe database file and
 * exposes them to COM and remoting callers. Init or CustomInit must run first: it finds the paths,
 * starts the log, creates the file and tables, and then signals mMREInit, which OpenConn waits on.
 * A user argument containing '@' is turned into a SID through a cache backed by a directory
 * search; any other value is used as the SID itself. SIDs map to Users rows, addresses map to
 * Emails rows, and the Whitelist and Blacklist tables hold the pairs. When IsSyncAgentEnabled is
 * set, removals are logged to the *_Delete tables, which ExportPWLBL and ImportPWLBL exchange
 * through XML files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Data;
using System.Data.SqlServerCe;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;
using LANDETRO.Common;
using ML.Remoting;

namespace NPWLBL_DBHandler
{ 
	/// <summary>
	/// COM sees no generated class interface, so COM clients reach the object only through
	/// IPWLBL_DBHandler. Because it derives from MarshalByRefObject, remoting callers get a proxy
	/// to this one instance, and so they share its single connection, its SID cache and its
	/// duplicate flag.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
    [Guid("3711A3B1-A011-4798-BB62-E6B3729C9B76")]
	public class CPWLBL_DBHandler : MarshalByRefObject, IPWLBL_DBHandler , IRemotingComponent
	{
		#region Constants
		/// <summary>
		/// Category string passed with this class's Trace messages, so that its lines can be told
		/// apart in the shared log.
		/// </summary>
		private const string cmCategory = "PWLBL-DBHandling";
        /// <summary>
        /// Cached SIDs whose LastAccessed is more than this many days old are dropped by
        /// PerformDictionaryCleanUp.
        /// </summary>
        private const int cmDictionaryRetentionDays = 30;
        /// <summary>
        /// PerformDictionaryCleanUp scans the cache only when more than this many days have passed
        /// since mLastCleanUp.
        /// </summary>
        private const int cmCleanUpFrequency = 10;
		#endregion

		#region Member Variables
		/// <summary>
		/// The single connection used by every query helper. Helpers open it and close it around
		/// each statement unless they are passed closeConn = false. Bulk methods use that flag to
		/// keep it open across many statements.
		/// </summary>
		private SqlCeConnection mConnection;
		/// <summary>
		/// Full path of the .sdf file, set by GetDbPath or by CustomInit. ExportPWLBL lowercases it
		/// in place, and ExportPWLBL and ImportPWLBL cut it at "data" to find the transfers folder.
		/// </summary>
		private string mDBPath;
        /// <summary>
        /// Base folder. After GetInstallationPath it ends with "data\". CreateLog derives the
        /// debugLogs folder from it, and GetDbPath appends the file name to it.
        /// </summary>
        private string mInstallationPath;
        /// <summary>
        /// Set only by CustomInit. When it is empty, export and import build their XML path from
        /// mDBPath instead.
        /// </summary>
        private string mXmlPath;
		/// <summary>
		/// The listener this instance added to Trace.Listeners. It stays null when a
		/// DirectoryListener was already registered in the process, and in that case Uninit has
		/// nothing of its own to remove.
		/// </summary>
		private DirectoryListener mTracer;
        /// <summary>
        /// Pairs a cached SID with its last use time. Because this is a struct, a value read from
        /// mSid is a copy, so a change to it takes effect only after it is stored back in the
        /// dictionary.
        /// </summary>
        private struct SIDTime
        {
            private string	sSID;
            private DateTime sLastAccessed;
            
            public SIDTime(string SID, DateTime lastAccessed)
            {
                this.sSID = SID;
                this.sLastAccessed = lastAccessed;
            }

            public string SID
            {
                get
                {
                    return sSID;
                }
                set
                {
                    sSID = value;
                }
            }

            public DateTime LastAccessed
            {
                get
                {
                    return sLastAccessed;
                }
                set
                {
                    sLastAccessed = value;
                }
            }
        }
        /// <summary>
        /// Time of the last Init or CustomInit. PerformDictionaryCleanUp compares it with the
        /// current time; the shown code sets it nowhere else.
        /// </summary>
        private DateTime mLastCleanUp;
		/// <summary>
		/// Manual-reset event. It starts unsignalled and is set once an init method ends, whether
		/// that method succeeded or not. After that it stays set, so OpenConn stops waiting for
		/// good.
		/// </summary>
		private ManualResetEvent mMREInit;
        /// <summary>
        /// Cleared at the start of ExecuteNonQuery(SqlCeCommand) and set only when that call hits
        /// the duplicate-entry error. Callers read it straight after, so it describes only the
        /// latest command run through that overload.
        /// </summary>
        private bool mIsDuplicateEntry;
        /// <summary>
        /// Cache of SIDTime values keyed by email address. Init and CustomInit create it, so GetSID
        /// and GetSIDFromCache must run after one of them.
        /// </summary>
        private Dictionary<string, SIDTime> mSid;
		#endregion

        #region DLLImport
		/// <summary>
		/// Unicode INI reader used by GetRegistryPath. The native call writes its result into the
		/// memory of the lpReturnString buffer that it is given.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint="GetPrivateProfileStringW", CharSet=CharSet.Unicode, SetLastError=true, ExactSpelling=true, CallingConvention=CallingConvention.StdCall)] 
		public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);
		#endregion

		#region Constructors
		/// <summary>
		/// The event starts unsignalled, so any OpenConn call blocks until Init or CustomInit
		/// finishes. Logging of deletes to the *_Delete tables is off until a caller sets
		/// IsSyncAgentEnabled.
		/// </summary>
		public CPWLBL_DBHandler()
		{
			mMREInit = new ManualResetEvent(false);
			IsSyncAgentEnabled = false;
		}
		#endregion

		#region Interface Implementation
		/// <summary>
		/// Runs the start-up chain in order: installation path, log, DB path, connection, then the
		/// database and its tables. It stops with false at the first step that fails, and any
		/// exception is logged and turned into false.
		/// </summary>
		public bool Init()
		{
			try
			{
                // AutoFlush flushes the listeners after each write, so log lines reach the file
                // even if the process ends abruptly.
                Trace.AutoFlush = true;
                Trace.WriteLine("===================================================================================", cmCategory);
                Trace.WriteLine("Getting Installation path", cmCategory);
                // Init(string) presets mInstallationPath, and in that case the registry lookup and
                // its "data\" normalisation are skipped.
                if ((string.IsNullOrEmpty(mInstallationPath)) && (!GetInstallationPath()))
                {
                    return false;
                }

                Trace.WriteLine("Creating log file", cmCategory);
                if (!CreateLog())
                {
                    return false;
                }

                Trace.WriteLine("getting DB path", cmCategory);
                if (!GetDbPath())
                {
                    Trace.WriteLine("GetDBPath Failed...returning", cmCategory);
                    return false;
                }

                // An existing connection is kept on repeated Init calls. The connection string
                // names the file and raises SqlCe's maximum database size setting to 2048 MB.
                if (mConnection == null)
                {
                    mConnection = new SqlCeConnection("Data Source=" + mDBPath + ";SSCE:Max Database Size=2048;");
                }

                // CreateDB opens the connection directly instead of through OpenConn. OpenConn
                // would wait on mMREInit, which is not set until the finally block below, and this
                // thread would block itself.
                if (!CreateDB())
                {
                    Trace.WriteLine("CreateDB Failed...returning", cmCategory);
                    return false;
                }

                // Each successful init starts with an empty SID cache.
                mSid = new Dictionary<string, SIDTime>();
                mLastCleanUp = DateTime.Now;
                Trace.WriteLine("Init() Succeeded", cmCategory);
			}
			catch (Exception ex)
			{
                Trace.WriteLine("Error: An error occured. Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: Stack Trace: " + ex.StackTrace, cmCategory);
                return false;
			}
			finally
			{
				// The event is set even on failure or exception, so threads waiting in OpenConn
				// are released. They then find no open connection, or a closed one, and report the
				// outcome themselves.
				mMREInit.Set();
			}

			return true;
        }

        /// <summary>
        /// An alternative to Init that takes explicit paths. It uses no registry, INI file or
        /// GetDbPath, and it points the XML transfer folder at installationPath.
        /// </summary>
        public bool CustomInit(string installationPath, string dbPath)
        {
            Trace.WriteLine("CustomInit() >>", cmCategory);
            // ExportPWLBL and ImportPWLBL append "pwlbl_" or "pwlbl.xml" to mXmlPath by plain
            // concatenation, so installationPath should end with a path separator.
            mInstallationPath = mXmlPath = installationPath;
            mDBPath = dbPath;

            if (!CreateLog())
            {
                // With no finally block here, the event is set before each explicit return so that
                // OpenConn callers are not left waiting.
                mMREInit.Set();
                return false;
            }

            if (mConnection == null)
            {
                mConnection = new SqlCeConnection("Data Source=" + mDBPath + ";SSCE:Max Database Size=2048;");
            }

            if (!CreateDB())
            {
                Trace.WriteLine("CreateDB Failed...returning", cmCategory);
                mMREInit.Set();
                return false;
            }

            mSid = new Dictionary<string, SIDTime>();
            mLastCleanUp = DateTime.Now;

            mMREInit.Set();
            Trace.WriteLine("Init() Succeeded", cmCategory);
            return true;
        }

		/// <summary>
		/// Removes only the listener that this instance registered. A listener added by another
		/// instance stays in Trace.Listeners.
		/// </summary>
		public void Uninit()
		{
            Trace.WriteLine("Stopping Logging", cmCategory);
            Trace.Flush();

            if (mTracer != null)
            {
                mTracer.Close();
                Trace.Listeners.Remove(mTracer);
            }
		}

        /// <summary>
        /// Reads the INI file next to the assembly to get a registry key under HKLM, reads that
        /// key's "Path" value, and makes the result end with "data\". It returns false when the key
        /// name, the key or the value is missing.
        /// </summary>
        private bool GetInstallationPath()
        {
            Trace.WriteLine("Getting Install path >>", cmCategory);
			string registryKeyPath = GetRegistryPath();

			if (string.IsNullOrEmpty(registryKeyPath))
			{
                Trace.WriteLine("Registry path not found", cmCategory);
                return false;
			}

			// OpenSubKey returns null when the key is absent, and that case returns false.
			using (RegistryKey regInstall = Registry.LocalMachine.OpenSubKey(registryKeyPath))
			{
				if (regInstall == null)
					return false;
				// The "" default covers a missing value, which then fails the length check below.
				mInstallationPath = (string)regInstall.GetValue("Path", "");
            }

            if (mInstallationPath.Length == 0)
            {
                return false;
            }

            // "C:\App\" becomes "C:\App\data\" and "C:\App\Data" becomes "C:\App\Data\". Because
            // "data\" is appended directly, a path that does not end in data must already end with
            // a backslash.
            if (!mInstallationPath.ToLowerInvariant().TrimEnd('\\').EndsWith("data"))
            {
                mInstallationPath += @"data\";
            }
            else if (!mInstallationPath.EndsWith(@"\"))
            {
                mInstallationPath += @"\";
            }

			return true;
		}

		/// <summary>
		/// Appends the file name with no separator, so it relies on the trailing backslash that
		/// GetInstallationPath adds: "C:\App\data\" gives "C:\App\data\PWLBL.sdf".
		/// </summary>
		private bool GetDbPath()
		{
			if (string.IsNullOrEmpty(mInstallationPath))
			{
				return false;
			}

			mDBPath = mInstallationPath;
			mDBPath += @"PWLBL.sdf";
			Trace.WriteLine("Full mDBPath: " + mDBPath, CPWLBL_DBHandler.cmCategory);
			return true;
		}

		/// <summary>
		/// Looks up key "usekey" in section "registrykey" of registrykey.ini in the folder that
		/// holds the running assembly. It returns the key's value, or empty when none is found.
		/// </summary>
		private string GetRegistryPath()
		{
			Trace.WriteLine("Getting registry path >>", CPWLBL_DBHandler.cmCategory);
            string regIniPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Trace.WriteLine("RegisryIniPath = " + regIniPath, CPWLBL_DBHandler.cmCategory);

			// A 1024-character string of spaces serves as the output buffer. Its length matches
			// the nSize argument, so the native call cannot write past it.
			String resultingString = new String(' ', 1024);
			GetPrivateProfileString("registrykey", "usekey", "", resultingString, 1024, regIniPath + Path.DirectorySeparatorChar + "registrykey.ini");

			if (string.IsNullOrEmpty(resultingString))
			{
				return string.Empty;
			}

			// The native call writes the value followed by '\0' into the space-filled buffer. Trim
			// drops the trailing spaces but not '\0', and removing the '\0' leaves the value. A
			// missing key writes only "\0", which trims to "\0" and then becomes "".
			resultingString = resultingString.Trim();

			int indxOf0 = resultingString.IndexOf('\0');
			if (indxOf0 != -1)
			{
				return resultingString.Remove(indxOf0, 1);
			}

			return string.Empty;
		}

        /// <summary>
        /// Makes sure the database file and its tables exist. It creates the file when it is
        /// absent, creates every table when the file is empty, and when only some of the four named
        /// tables are found it creates just the missing ones.
        /// </summary>
        private bool CreateDB()
        {
            Trace.WriteLine("Checking Database", cmCategory);

            if (File.Exists(mDBPath))
            {
                Trace.WriteLine("Database file exists...checking tables", cmCategory);
                // GetData lets the adapter open and close the connection. A failed query returns
                // null, which is reported as false.
                DataTable dt = GetData("SELECT [TABLE_NAME] FROM INFORMATION_SCHEMA.Tables");
                
                if (dt == null)
                {
                    return false;
                }

                if (dt.Rows.Count > 0)
                {
                    Trace.WriteLine("Some tables exist...checking them out", cmCategory);
                    // Each name found in INFORMATION_SCHEMA is overwritten with the marker
                    // "found", so the entries left over after the scan are the missing tables.
                    string[] allTables = new string[4] { "whitelist", "blacklist", "users", "emails" };
                    
                    foreach (DataRow row in dt.Rows)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // The stored table name is lowercased, so differences in case between
                            // the schema and this list do not matter.
                            if (allTables[i].Equals(row[0].ToString().ToLowerInvariant()))
                            {
                                allTables[i] = "found";
                            }
                        }
                    }

                    ArrayList alTablesNotFound = new ArrayList();
                    for (int i = 0; i < 4; i++)
                    {
                        if (!allTables[i].Equals("found"))
                        {
                            alTablesNotFound.Add(allTables[i]);
                            Trace.WriteLine("Table [" + allTables[i] + "] was not found", cmCategory);
                        }
                    }

                    if (alTablesNotFound.Count > 0)
                    {
                        bool allSceeded = true;
                        StreamReader sr = null;

                        try
                        {
                            Trace.WriteLine("Creating Missing Tables...", cmCategory);
                            Assembly _assembly = Assembly.GetExecutingAssembly();
                            // Reads the embedded resource, which is expected to hold one SQL
                            // statement per line, because each line is run as a separate command.
                            sr = new StreamReader(_assembly.GetManifestResourceStream("PWLBL_DBHandler.InitDB.txt"));

                            if (sr == null)
                            {
                                Trace.WriteLine("StreamReader is NULL", cmCategory);
                                throw new Exception("StreamReader is NULL");
                            }

                            SqlCeCommand cmd = new SqlCeCommand();
                            cmd.Connection = mConnection;
                            mConnection.Open();

                            string strLine;
                            while ((strLine = sr.ReadLine()) != null)
                            {
                                Trace.WriteLine("Fetched sql: " + strLine, cmCategory);

                                // A line runs once for each missing name that appears in it as a
                                // case-insensitive substring. A line that mentions two missing
                                // names therefore runs twice.
                                foreach (string str in alTablesNotFound)
                                {
                                    Trace.WriteLine("Checking table: " + str, cmCategory);
                                    if (strLine.ToLower().Contains(str.ToLowerInvariant()))
                                    {
                                        Trace.WriteLine("Creating table: " + str, cmCategory);
                                        cmd.CommandText = strLine;
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Error: CreateAllTables() Failed - Error Message: " + ex.Message, cmCategory);
                            Trace.WriteLine("Error: CreateAllTables() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                            allSceeded = false;
                        }
                        finally
                        {
                            if (sr != null)
                            {
                                sr.Close();
                            }

                            // Closing in the finally block leaves the connection closed, which is
                            // the state OpenConn expects before it opens it again.
                            CloseConn();
                        }

                        return allSceeded;
                    }
                    
                    // All four tables were present, so there is nothing to create.
                    return true;
                }
                else
                {
                    Trace.WriteLine("No tables are present...creating them all", cmCategory);
                    return CreateAllTables();
                }
            }
            else
            {
                Trace.WriteLine("DataBase file does not exist", cmCategory);
                bool retVal = true;

                // SqlCeEngine.CreateDatabase creates an empty .sdf with the same size setting.
                // Failures are logged and give false.
                try
                {
                    // Initialize SQL Server Everywhere Edition database engine
                    SqlCeEngine ceEngine = new SqlCeEngine("Data Source=" + mDBPath + "; SSCE:Max Database Size=2048;");
                    Trace.WriteLine("Trying to create database file...", cmCategory);
                    ceEngine.CreateDatabase();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: CreateDB() Failed - Error Message: " + ex.Message, cmCategory);
                    Trace.WriteLine("Error: CreateDB() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                    retVal = false;
                }

                // After a creation that reported success, the file is checked for again before the
                // tables are built.
                if (retVal)
                {
                    //Create the tables
                    if (!File.Exists(mDBPath))
                    {
                        Trace.WriteLine("Database file was not created...returning", cmCategory);
                        return false;
                    }
                    
                    Trace.WriteLine("Database file was successfull created", cmCategory);
                    return CreateAllTables();
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs each line of the embedded script in order. The first failing line stops the run,
        /// and the statements already executed stay in effect because no transaction wraps them.
        /// Like CreateDB, it opens the connection directly, bypassing OpenConn's wait.
        /// </summary>
        private bool CreateAllTables()
        {
            bool retVal = true;
            StreamReader sr = null;

            try
            {
                Trace.WriteLine("Creating Tables...", cmCategory);
                Assembly _assembly = Assembly.GetExecutingAssembly();
                sr = new StreamReader(_assembly.GetManifestResourceStream("PWLBL_DBHandler.InitDB.txt"));

                if (sr == null)
                {
                    Trace.WriteLine("StreamReader is NULL", cmCategory);
                    throw new Exception("StreamReader is NULL");
                }

                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = mConnection;
                mConnection.Open();

                string strLine;
                while ((strLine = sr.ReadLine()) != null)
                {
                    Trace.WriteLine("Executing sql: " + strLine, cmCategory);
                    cmd.CommandText = strLine;
                    cmd.ExecuteNonQuery();

                    Trace.WriteLine("Execution succeeded", cmCategory);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: CreateAllTables() Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: CreateAllTables() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                retVal = false;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }

                CloseConn();
            }

            return retVal;
        }

        /// <summary>
        /// Places the debugLogs folder beside the data folder. For example, "C:\App\Data\" is
        /// lowercased to "c:\app\data\", the trailing "\data" part is cut to give "c:\app", and the
        /// result is "c:\app\debugLogs". The folder is created if it is missing.
        /// </summary>
        private bool CreateLog()
        {
            if (string.IsNullOrEmpty(mInstallationPath))
            {
                return false;
            }

            string strPath = mInstallationPath.ToLowerInvariant();
            if (strPath.EndsWith(@"\data") || strPath.EndsWith(@"\data\"))
            {
                strPath = strPath.Substring(0, strPath.IndexOf(@"\data"));
            }
            strPath = Path.Combine(strPath, "debugLogs");

            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }

            //Initialize tracing settings
            Trace.AutoFlush = true;
            // Trace.Listeners is shared across the process, so this check stops a second instance
            // or a repeated Init from adding another file listener and writing each line twice.
            bool isListenerRegistered = false;
            foreach (TraceListener listener in Trace.Listeners)
            {
                if (listener is DirectoryListener)
                {
                    isListenerRegistered = true;
                    break;
                }
            }

            if (!isListenerRegistered)
            {
                mTracer = new DirectoryListener(strPath, "PWLBL_DBHandler.txt");
                Trace.Listeners.Add(mTracer);
            }

            Trace.WriteLine("Starting Logging", cmCategory);
            Trace.WriteLine("Installation Path = " + mInstallationPath, cmCategory);
            Trace.WriteLine("Debug Logs = " + strPath, cmCategory);
            return true;
        }

        /// <summary>
        /// Returns true at once if the connection is already open, which is what lets helpers run
        /// inside a batch that the caller opened. Otherwise it waits for init and then opens a
        /// Closed connection.
        /// </summary>
        private bool OpenConn()
        {
            if (mConnection != null && mConnection.State == ConnectionState.Open)
            {
                return true;
            }

            // WaitOne(1000) returns false on each one-second timeout, so a wait logs one line per
            // second until an init method sets the event.
            while (!mMREInit.WaitOne(1000))
            {
                Trace.WriteLine("OpenConn Wait", cmCategory);
            }

            // Only a Closed connection is opened. A null connection or any other state falls
            // through to false.
            if (mConnection != null && mConnection.State == ConnectionState.Closed)
            {
                try
                {
                    mConnection.Open();
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: Could not open connection to database - Error Message: " + ex.Message, cmCategory);
                    Trace.WriteLine("Error: Could not open connection to database - Stack Trace: " + ex.StackTrace, cmCategory);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Closes an open connection and reports whether it ended up Closed. It expects mConnection
        /// to have been created by Init or CustomInit.
        /// </summary>
        private bool CloseConn()
        {
            if (mConnection != null && mConnection.State == ConnectionState.Open)
            {
                mConnection.Close();
            }

            if (mConnection.State == ConnectionState.Closed)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Runs a parameterless statement. It does not look for duplicate-key errors and leaves
        /// mIsDuplicateEntry unchanged. It returns false when the connection cannot be opened or
        /// the statement throws.
        /// </summary>
        private bool ExecuteNonQuery(string sql, bool closeConn = true)
        {
            bool retVal = OpenConn();

            if (retVal)
            {
                SqlCeCommand cmd = new SqlCeCommand(sql, mConnection);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ExecuteNonQuery(string) - SQL: " + sql, cmCategory);
                    Trace.WriteLine("Error: ExecuteNonQuery(string) Failed - Error Message: " + ex.Message, cmCategory);
                    Trace.WriteLine("Error: ExecuteNonQuery(string) Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                    retVal = false;
                }
                finally
                {
                    // Callers that pass false keep the connection open for further statements and
                    // must close it themselves.
                    if (closeConn)
                    {
                        CloseConn();
                    }
                }
            }
            
            if (retVal)
            {
                Trace.WriteLine("Execution Succeeded", cmCategory);
            }

            return retVal;
        }

        /// <summary>
        /// Runs a prepared command on the shared connection. It returns false on any failure and
        /// sets mIsDuplicateEntry when the failure is the duplicate-entry error, so callers can
        /// treat an existing row differently from a real error.
        /// </summary>
        private bool ExecuteNonQuery(SqlCeCommand cmd, bool closeConn = true)
        {
            mIsDuplicateEntry = false;
            bool retVal = OpenConn();

            if (retVal)
            {
                cmd.Connection = mConnection;

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SqlCeException sce)
                {
                    // The code's own comment marks this HResult and NativeError pair as a
                    // duplicate entry. It is the only case that sets the flag, and the call still
                    // returns false.
                    if ((sce.HResult == -2147217873) && (sce.NativeError == 25016))
                    {
                        Trace.WriteLine("Warning: ExecuteNonQuery(SqlCeCommand) - Error Message: " + sce.Message, cmCategory);
                        //duplicate entery
                        mIsDuplicateEntry = true;
                    }
                    else
                    {
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - HResult = " + sce.HResult.ToString(), cmCategory);
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - NativeError = " + sce.NativeError.ToString(), cmCategory);
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - SQL: " + cmd.CommandText, cmCategory);
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - Parameters Count: " + cmd.Parameters.Count, cmCategory);
                        for (int i = 0; i < cmd.Parameters.Count; i++)
                        {
                            Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - Parameter[" + i + "] : " + cmd.Parameters[i].Value.ToString(), cmCategory);
                        }
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - Error Message: " + sce.Message, cmCategory);
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - Stack Trace: " + sce.StackTrace, cmCategory);
                    }
                    // Both branches report failure. Only the log level and the flag differ.
                    retVal = false;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - SQL: " + cmd.CommandText, cmCategory);
                    Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - Parameters Count: " + cmd.Parameters.Count, cmCategory);
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) - Parameter[" + i + "] : " + cmd.Parameters[i].Value.ToString(), cmCategory);
                    }
                    Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) Failed - Error Message: " + ex.Message, cmCategory);
                    Trace.WriteLine("Error: ExecuteNonQuery(SqlCeCommand) Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                    retVal = false;
                }
                finally
                {
                    if (closeConn)
                    {
                        CloseConn();
                    }
                }
            }
            
            if (retVal)
            {
                Trace.WriteLine("Execution Succeeded", cmCategory);
            }

            return retVal;
        }

        /// <summary>
        /// Fill opens a closed connection itself and closes it again, and it leaves an already open
        /// connection open. The method returns null on error and an empty table when no rows match.
        /// </summary>
        private DataTable GetData(string sql)
        {
            SqlCeDataAdapter sda = new SqlCeDataAdapter(sql, mConnection);
            DataTable dt = new DataTable();

            try
            {
                //OK let SqlCeDataAdapter take care of opening and closing the connections, the reason is to avoid error "The connection is open in reader mode..."
                sda.Fill(dt);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetData(string) - SQL: " + sql, cmCategory);
                Trace.WriteLine("Error: GetData(string) Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: GetData(string) Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                return null;
            }

            Trace.WriteLine("GetData Succeeded", cmCategory);
            return dt;
        }

        /// <summary>
        /// Callers build commands without a connection, so the shared connection is attached here
        /// before the adapter uses it.
        /// </summary>
        private DataTable GetData(SqlCeCommand cmd)
        {
            cmd.Connection = mConnection;
            SqlCeDataAdapter sda = new SqlCeDataAdapter(cmd);
            DataTable dt = new DataTable();

            try
            {
                //OK let SqlCeDataAdapter take care of opening and closing the connections, the reason is to avoid error "The connection is open in reader mode..."
                sda.Fill(dt);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetData(SqlCeCommand) - SQL: " + cmd.CommandText, cmCategory);
                Trace.WriteLine("Error: GetData(SqlCeCommand) - Parameters Count: " + cmd.Parameters.Count, cmCategory);
                for (int i = 0; i < cmd.Parameters.Count; i++)
                {
                    Trace.WriteLine("Error: GetData(SqlCeCommand) - Parameter[" + i + "] : " + cmd.Parameters[i].Value.ToString(), cmCategory);
                }
                Trace.WriteLine("Error: GetData(SqlCeCommand) Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: GetData(SqlCeCommand) Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                return null;
            }

            Trace.WriteLine("GetData Succeeded", cmCategory);
            return dt;
        }

        /// <summary>
        /// Returns the first column of the first row. It returns null when the connection cannot be
        /// opened, when the query throws, or when no row matches, and callers read null as "not
        /// found".
        /// </summary>
        private object ExecuteScalar(string sql, bool closeConn = true)
        {
            SqlCeCommand cmd = new SqlCeCommand(sql, mConnection);

            if (!OpenConn())
            {
                return null;
            }

            object obj;
            try
            {
                obj = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: ExecuteScalar(string sql) - SQL: " + cmd.CommandText, cmCategory);
                Trace.WriteLine("Error: ExecuteScalar(string sql) Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: ExecuteScalar(string sql) Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                obj = null;
            }
            finally
            {
                if (closeConn)
                {
                    CloseConn();
                }
            }

            //Log for success
            if (obj != null)
            {
                Trace.WriteLine("Scalar Execution Succeeded", cmCategory);
            }

            return obj;
        }

        /// <summary>
        /// Same as the string overload, but for a command with parameters. The shared connection is
        /// attached first because callers create commands without one.
        /// </summary>
        private object ExecuteScalar(SqlCeCommand cmd, bool closeConn = true)
        {
            cmd.Connection = mConnection;

            if (!OpenConn())
            {
                return null;
            }

            object obj;
            try
            {
                obj = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: ExecuteScalar(SqlCeCommand) - SQL: " + cmd.CommandText, cmCategory);
                Trace.WriteLine("Error: ExecuteScalar(SqlCeCommand) - Parameters Count: " + cmd.Parameters.Count, cmCategory);
                for (int i = 0; i < cmd.Parameters.Count; i++)
                {
                    Trace.WriteLine("Error: ExecuteScalar(SqlCeCommand) - Parameter[" + i + "] : " + cmd.Parameters[i].Value.ToString(), cmCategory);
                }
                Trace.WriteLine("Error: ExecuteScalar(SqlCeCommand) Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: ExecuteScalar(SqlCeCommand) Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                obj = null;
            }
            finally
            {
                if (closeConn)
                {
                    CloseConn();
                }
            }

            //Log for success
            if(obj != null)
            {
                Trace.WriteLine("Scalar Execution Succeeded", cmCategory);
            }

            return obj;
        }

        /// <summary>
        /// Resolves an email address to a string SID. It uses the cache first; on a miss it runs a
        /// directory search for a user whose mail or smtp proxy address equals the email, then
        /// converts and caches the objectSid. Empty means the SID could not be resolved.
        /// </summary>
        private string GetSID(string email)
        {
            Trace.WriteLine("Getting SID for " + email, cmCategory);

            if (string.IsNullOrEmpty(email) || email.IndexOf("@") == -1)
            {
                Trace.WriteLine("Invalid email address: " + email, cmCategory);
                return string.Empty;
            }

            // The directory is queried only on a cache miss, and a hit also refreshes the entry's
            // timestamp.
            string sid = GetSIDFromCache(email);
            if (!string.IsNullOrEmpty(sid))
            {
                return sid;
            }

            // Takes the text after the first '@'. For "a@b" this is "b". The domain is used only
            // to reject inputs such as "a@" that have nothing after the '@'.
            string domain = email.Substring(email.IndexOf("@") + 1, email.Length - email.IndexOf("@") - 1);
            Trace.WriteLine("Domain: " + domain, cmCategory);

            if (string.IsNullOrEmpty(domain))
            {
                return string.Empty;
            }

            DirectoryEntry directoryEntry = null;
            DirectorySearcher searcher = null;
            SearchResult result = null;
            
            try
            {
                // The address is escaped before being placed in the filter, so characters such as
                // '*' or '(' are matched literally instead of changing the filter.
                directoryEntry = new DirectoryEntry();
                string filterEmail = EscapeLdapFilterValue(email);
                // The filter matches user objects whose mail attribute or proxyAddresses entry
                // equals the address. Only objectSid is loaded, and FindOne returns the first
                // match, or null when there is none.
                searcher = new DirectorySearcher(directoryEntry, "(&(objectclass=User)(|(mail=" + filterEmail + ")(proxyAddresses=smtp:" + filterEmail + ")))", new string[] { "objectSid" });
                result = searcher.FindOne();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetSID() Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: GetSID() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
            }
            finally
            {
                // The searcher and entry are disposed in finally, so they are released even when
                // the search throws.
                searcher.Dispose();
                directoryEntry.Dispose();
            }

            if (result == null)
            {
                Trace.WriteLine("Search result is empty...returning", cmCategory);
                return string.Empty;
            }

            byte[] bytes = null;
            // objectSid comes back as a collection of byte arrays. The first value is used.
            ResultPropertyValueCollection objProp = result.Properties["objectSid"];
            if (objProp.Count > 0)
            {
                bytes = (byte[])objProp[0];
            }

            if (bytes.Length > 0)
            {
                // The new SID is cached with the current time as its last access.
                sid = ConvertByteToStringSid(bytes);

                mSid.Add(email, new SIDTime(sid, DateTime.Now));

                Trace.WriteLine("GetSIDFromCache() - Email: [" + email + "] Sid: [" + sid + "]", cmCategory);
                return sid;
            }

            Trace.WriteLine("Sid is empty...returning", cmCategory);
            return string.Empty;
        }

        /// <summary>
        /// Replaces the five characters that have meaning in a directory filter with a backslash
        /// and two hex digits, and copies other characters unchanged. For example, "a*b(c)" becomes
        /// "a\2ab\28c\29".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        sb.Append(@"\5c");
                        break;
                    case '*':
                        sb.Append(@"\2a");
                        break;
                    case '(':
                        sb.Append(@"\28");
                        break;
                    case ')':
                        sb.Append(@"\29");
                        break;
                    case '\0':
                        sb.Append(@"\00");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the cached SID for an email address and stamps the entry with the current time.
        /// It returns empty on a miss. A hit also gives PerformDictionaryCleanUp a chance to run.
        /// </summary>
        private string GetSIDFromCache(string email)
        {
            Trace.WriteLine("GetSIDFromCache()", cmCategory);

            if (mSid.ContainsKey(email))
            {
                SIDTime sidTime = mSid[email];
                Trace.WriteLine("GetSIDFromCache() - Email: [" + email + "] Sid: [" + sidTime.SID + "]", cmCategory);

                //Re-order the list
                mSid.Remove(email);

                // SIDTime is a struct, so the timestamp is changed on the local copy and the copy
                // is added back. The Remove before it keeps Add from throwing on the existing key.
                sidTime.LastAccessed = DateTime.Now;
                mSid.Add(email, sidTime);

                // Cleanup is triggered only from a cache hit. Misses do not trigger it.
                PerformDictionaryCleanUp();

                return sidTime.SID;
            }

            Trace.WriteLine("GetSIDFromCache() - Email: [" + email + "] Sid not found...Getting Sid from Active Directory", cmCategory);
            return string.Empty;
        }

        /// <summary>
        /// Drops cache entries unused for more than cmDictionaryRetentionDays, but only once
        /// cmCleanUpFrequency days have passed since mLastCleanUp. Because mLastCleanUp is set only
        /// by the init methods, the condition stays true on later calls once it first holds.
        /// </summary>
        private void PerformDictionaryCleanUp()
        {
            if (mLastCleanUp.AddDays(cmCleanUpFrequency) < DateTime.Now)
            {
                Trace.WriteLine("Performing Dictionary CleanUp...", cmCategory);

                // Keys are collected first because removing entries while enumerating mSid.Keys
                // throws InvalidOperationException.
                ArrayList alKeysToRemove = new ArrayList();
                foreach (string key in mSid.Keys)
                {
                    if (mSid[key].LastAccessed.AddDays(cmDictionaryRetentionDays) < DateTime.Now)
                    {
                        alKeysToRemove.Add(key);
                    }
                }

                foreach (string key in alKeysToRemove)
                {
                    mSid.Remove(key);
                }

                Trace.WriteLine("Performing Dictionary CleanUp...Succeeded", cmCategory);
            }
        }

        /// <summary>
        /// Builds an "S-" string. It appends byte 0, then an authority, where bytes 1 to 6 are
        /// formatted as hex if byte 5 or 6 is non-zero and otherwise bytes 4 to 7 form a big-endian
        /// number. It then appends the byte 1 count of 32-bit values read from offset 8. For
        /// example, bytes 1,5,0,0,0,0,0,5,21,0,0,0 give "S-1", then "-5", then "-21" as the first
        /// of five values.
        /// </summary>
        private string ConvertByteToStringSid(byte[] sidBytes)
        {
            StringBuilder strSid = new StringBuilder();
            strSid.Append("S-");

            try
            {
                // Add SID revision.
                strSid.Append(sidBytes[0].ToString());

                // Next six bytes are SID authority value.
                if (sidBytes[6] != 0 || sidBytes[5] != 0)
                {
                    // The hex branch adds "-" and a "0x" string built from bytes 1 through 6.
                    string strAuth = String.Format("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}",
                        (Int16)sidBytes[1],
                        (Int16)sidBytes[2],
                        (Int16)sidBytes[3],
                        (Int16)sidBytes[4],
                        (Int16)sidBytes[5],
                        (Int16)sidBytes[6]);

                    strSid.Append("-");
                    strSid.Append(strAuth);
                }
                else
                {
                    // Bytes 4 to 7 form a big-endian number. With bytes 0,0,0,5 this gives
                    // authority 5.
                    Int64 authority = (((Int64)sidBytes[4] << 24) + (sidBytes[5] << 16) + (sidBytes[6] << 8) + sidBytes[7]);

                    strSid.Append("-");
                    strSid.Append(authority.ToString());
                }
                
                // Get number of sub-authorities.
                int subCount = Convert.ToInt32(sidBytes[1]);

                int pos = 0;
                // Loop through Sub-Authorities.
                for (int i = 0; i < subCount; i++)
                {
                    // Each value is 4 bytes long, and they start at offset 8, so value i begins at
                    // byte 8 + 4i: 8, 12, 16 and so on.
                    pos = 8 + i * 4;

                    // BitConverter reads in machine byte order, which is little-endian on x86 and
                    // x64, so the bytes 21,0,0,0 give 21.
                    UInt32 subAuthority = BitConverter.ToUInt32(sidBytes, pos);
                    strSid.Append("-");
                    strSid.Append(subAuthority.ToString());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: ConvertByteToStringSid() Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: ConvertByteToStringSid() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                // An array too short for the offsets read throws IndexOutOfRangeException, and the
                // method returns an empty string instead of a partial SID.
                return string.Empty;
            }

            return strSid.ToString();
        }

        /// <summary>
        /// Returns one column of addresses sorted in ascending order. It returns null when user is
        /// empty, when an '@' address cannot be resolved to a SID, or when the query fails.
        /// </summary>
        public DataTable GetWhitelistedEmails(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                return null;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return null;
                }
            }

            return GetWhitelistedEmailsBySID(sid);
        }

		/// <summary>
		/// SqlCe binds "?" placeholders by position, so the parameter name serves only as a label.
		/// </summary>
		private DataTable GetWhitelistedEmailsBySID(string sid)
		{
            Trace.WriteLine("GetWhitelistedEmails() - Sid: [" + sid + "]", cmCategory);

            StringBuilder strSql = new StringBuilder();
			strSql.Append("SELECT [Emails].[EmailAddress] ");
			strSql.Append("FROM [Users], [Whitelist], [Emails] ");
			strSql.Append("WHERE [Whitelist].[UserID] = [Users].[UserID] ");
			strSql.Append("AND [Whitelist].[EmailID] = [Emails].[EmailID] ");
			strSql.Append("AND [Users].[Sid] = ? ");
            strSql.Append("ORDER BY [Emails].[EmailAddress] ASC");
			
            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
			cmd.Parameters.Add(new SqlCeParameter("Sid", sid));
			return (GetData(cmd));
		}

        /// <summary>
        /// Counts Whitelist rows across all users, and returns -1 when the scalar comes back null.
        /// </summary>
        public int GetNumberOfWhitelistedEmails()
        {
            string strSql = "SELECT COUNT ([EmailID]) FROM [Whitelist]";
            
            object obj = ExecuteScalar(strSql);
            if (obj != null)
            {
                Trace.WriteLine("Number of Whitelisted Emails: " + Convert.ToInt32(obj), cmCategory);
                return Convert.ToInt32(obj);
            }

            Trace.WriteLine("Number of Whitelisted Emails could not be calculated...returning null ", cmCategory);
            return -1;
        }

        /// <summary>
        /// Counts one user's whitelisted addresses. It returns -1 only for an empty SID.
        /// Convert.ToInt32(null) yields 0, so a failed query reports 0.
        /// </summary>
        public int GetNumberOfWhitelistedEmails(string emailOrSid)
        {
            string sid = emailOrSid;
            if (emailOrSid.Contains("@"))
            {
                sid = GetSID(emailOrSid);
            }

            Trace.WriteLine("GetNumberOfWhitelistedEmails() - Email: [" + emailOrSid + "] Sid: [" + sid + "]", cmCategory);
            if (string.IsNullOrEmpty(sid))
            {
                Trace.WriteLine("Sid is null...returning", cmCategory);
                return -1;
            }

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT COUNT([Whitelist].[EmailID]) ");
            strSql.Append("FROM [Whitelist], [Users] ");
            strSql.Append("WHERE [Whitelist].[UserID] = [Users].[UserID] ");
            strSql.Append("AND [Users].[SID] = ?");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add("userid", sid);
            object obj = ExecuteScalar(cmd);

            Trace.WriteLine("Number of Whitelisted Emails: " + Convert.ToInt32(obj), cmCategory);
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Returns one page of whitelisted addresses across all users, grouped by SID. The page is
        /// cut by address order, and rows already shown on an earlier page are skipped when the
        /// last page is short.
        /// </summary>
        public Dictionary<string, List<string>> GetWhitelistedEmails(int pageNumber, int pageSize)
        {
            Trace.WriteLine(">> GetWhitelistedEmails(int pageNumber, int pageSize)", cmCategory);
            Trace.WriteLine("Page Number: " + pageNumber, cmCategory);
            Trace.WriteLine("Page Size: " + pageSize, cmCategory);

            Dictionary<string, List<string>> items = new Dictionary<string, List<string>>();
            // The nested TOP query takes the first pageNumber*pageSize rows in ascending order,
            // keeps the last pageSize of them by reversing the order, and then restores ascending
            // order. For page 3 of size 10, it takes the top 30 and keeps rows 21 to 30.
            string sql = "SELECT [EmailAddress], [Sid] FROM ( SELECT TOP (" + pageSize + ") [EmailID], [EmailAddress], [Sid] FROM ( SELECT TOP (" + pageNumber * pageSize + ") [Emails].[EmailID], [Emails].[EmailAddress], [Users].[Sid] FROM [Emails], [Whitelist], [Users] WHERE [Whitelist].[EmailID] = [Emails].[EmailID] AND [Whitelist].[UserID] = [Users].[UserId] ORDER BY [Emails].[EmailAddress] ASC ) AS [FirstRows] ORDER BY [FirstRows].[EmailAddress] DESC ) AS [Page] ORDER BY [Page].[EmailAddress] ASC";
            DataTable dt = GetData(sql);
            if (dt == null)
            {
                return null;
            }

            // One SID per user who has at least one whitelist row, taken from a GROUP BY query.
            // Its order sets the order in which page rows are grouped below.
            List<string> allSIDs = GetWhitelistSIDs();
            if (allSIDs == null)
            {
                return null;
            }

            // The whole-table count tells whether the inner TOP ran out of rows on the last page.
            SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM [Whitelist]", mConnection);
            object obj = ExecuteScalar(cmd);

            if (obj == null)
            {
                CloseConn();
                return items;
            }

            int numRecords = Convert.ToInt32(obj);
            int totalObtained = (pageNumber * pageSize);

            // With 25 rows, a page size of 10 and page 3, the inner TOP returns 25 rows, the page
            // holds rows 16 to 25, and numToSkip = 30 - 25 = 5 drops rows 16 to 20, leaving 21 to
            // 25. Page 1 never skips.
            int numToSkip = 0;
            if (pageNumber != 1)
            {
                if (numRecords < totalObtained)
                {
                    numToSkip = totalObtained - numRecords;
                }
            }

            DataView dv = new DataView(dt);
            bool gotOne = false;
            foreach (string strSid in allSIDs)
            {
                gotOne = false;
                // The SID is quoted into the DataView filter to select this user's rows from the
                // page.
                dv.RowFilter = "[sid] = '" + strSid + "'";
                if (dv.Count > 0)
                {
                    items.Add(strSid, new List<string>());

                    for (int i = 0; i < dv.Count; i++)
                    {
                        // The skip counter is shared across SIDs, so the skipped rows come from
                        // the first SIDs in allSIDs order, and within each SID in page order. The
                        // counter goes on falling below zero, and once it is at or below zero
                        // every later row is kept.
                        if (numToSkip-- <= 0)
                        {
                            items[strSid].Add(dv[i][0].ToString());
                            gotOne = true;
                        }
                    }

                    // A SID whose rows on this page were all skipped is removed, so no empty lists
                    // are returned.
                    if (!gotOne)
                    {
                        items.Remove(strSid);
                    }
                }
            }

            Trace.WriteLine("<< GetWhitelistedEmails(int pageNumber, int pageSize)", cmCategory);
            return items;
        }

        /// <summary>
        /// Returns one page of a single user's whitelisted addresses. Unlike the dictionary
        /// overload, rows are ordered by EmailID, which is insertion order, not by address. It
        /// returns null for an empty SID or a connection failure.
        /// </summary>
        public List<string> GetWhitelistedEmails(string emailOrSid, int pageNumber, int pageSize)
        {
            string sid = emailOrSid;
            if (emailOrSid.Contains("@"))
            {
                sid = GetSID(emailOrSid);
            }

            // The user ID is looked up before the empty-SID check. An unknown SID gives -1, and
            // the queries below then match no rows.
            int userId = GetUserID(sid);
            Trace.WriteLine("GetWhitelistedEmails() - Email: [" + emailOrSid + "] Sid: [" + sid + "] Page Number: [" + pageNumber + "] Page Size: [" + pageSize + "]", cmCategory);
            
            if (string.IsNullOrEmpty(sid))
            {
                Trace.WriteLine("Sid is null...returning", cmCategory);
                return null;
            }

            string strSql = "SELECT [EmailAddress] FROM ( SELECT TOP (" + pageSize + ") [EmailID], [EmailAddress] FROM ( SELECT TOP (" + (pageSize * pageNumber) + ") [Emails].[EmailID], [Emails].[EmailAddress] FROM [Emails], [Whitelist] WHERE [Whitelist].[EmailID] = [Emails].[EmailID] AND [Whitelist].[UserID] = " + userId + " ORDER BY [Emails].[EmailID] ASC )  AS [FirstRows] ORDER BY [FirstRows].[EmailID] DESC ) AS [Page] ORDER BY [Page].[EmailID] ASC";
            // One connection serves both the count and the reader. The count is run with closeConn
            // = false so that the connection is still open for ExecuteReader.
            if (!OpenConn())
            {
                return null;
            }

            List<string> emails = new List<string>();
            // Counts only this user's rows, with userId embedded as a number. The short-page skip
            // works as in the dictionary overload, for example with 25, 10 and page 3, skip 5.
            SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM [Whitelist] WHERE [userid] = " + userId, mConnection);
            object obj = ExecuteScalar(cmd, false);

            if (obj == null)
            {
                CloseConn();
                return emails;
            }

            int numRecords = Convert.ToInt32(obj);
            int totalObtained = (pageNumber * pageSize);

            int numToSkip = 0;
            if (pageNumber != 1)
            {
                if (numRecords < totalObtained)
                {
                    numToSkip = totalObtained - numRecords;
                }
            }

            using (SqlCeCommand cmdGetEmails = new SqlCeCommand(strSql, mConnection))
            {
                // The reader needs the connection to be open. It was opened above and is closed
                // after the loop.
                using (SqlCeDataReader reader = cmdGetEmails.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (numToSkip-- <= 0)
                        {
                            emails.Add(reader[0].ToString());
                        }
                    }

                    reader.Close();
                }
            }

            CloseConn();
            
            Trace.WriteLine("Returning List<string> with [" + emails.Count + "] emails", cmCategory);
            return emails;
        }

        /// <summary>
        /// Same as the whitelist overload but against Blacklist. It returns null when user is empty
        /// or an '@' address does not resolve.
        /// </summary>
        public DataTable GetBlacklistedEmails(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                return null;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return null;
                }
            }

            return GetBlacklistedEmailsBySID(sid);
        }

        /// <summary>
        /// Same as GetWhitelistedEmailsBySID against Blacklist, and it also rejects an empty SID
        /// itself.
        /// </summary>
        private DataTable GetBlacklistedEmailsBySID(string sid)
        {
            Trace.WriteLine("GetBlacklistedEmails() - Sid: [" + sid + "]", CPWLBL_DBHandler.cmCategory);
            
            if (string.IsNullOrEmpty(sid))
            {
                Trace.WriteLine("Sid is null...returning", cmCategory);
                return null;
            }

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT [Emails].[EmailAddress] ");
            strSql.Append("FROM [Users], [Blacklist], [Emails] ");
            strSql.Append("WHERE [Blacklist].[UserID] = [Users].[UserID] ");
            strSql.Append("AND [Blacklist].[EmailID] = [Emails].[EmailID] ");
            strSql.Append("AND [Users].[Sid] = ? ");
            strSql.Append("ORDER BY [Emails].[EmailAddress] ASC");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("Sid", sid));
            return (GetData(cmd));
        }

        /// <summary>
        /// Counts Blacklist rows across all users, or returns -1 when the scalar is null.
        /// </summary>
        public int GetNumberOfBlacklistedEmails()
        {
            string strSql = "SELECT COUNT ([EmailID]) FROM [Blacklist]";

            object obj = ExecuteScalar(strSql);
            if (obj != null)
            {
                Trace.WriteLine("Number of Blacklisted Emails: " + Convert.ToInt32(obj), cmCategory);
                return Convert.ToInt32(obj);
            }

            Trace.WriteLine("Number of Blacklisted Emails could not be calculated...returning null ", cmCategory);
            return -1;
        }

        /// <summary>
        /// Per-user blacklist count. It returns -1 for an empty SID, and because a null scalar
        /// converts to 0, a failed query gives 0.
        /// </summary>
        public int GetNumberOfBlacklistedEmails(string emailOrSid)
        {
            string sid = emailOrSid;
            if (emailOrSid.Contains("@"))
            {
                sid = GetSID(emailOrSid);
            }

            Trace.WriteLine("GetNumberOfBlacklistedEmails() - Email: [" + emailOrSid + "] Sid: [" + sid + "]", cmCategory);
            if (string.IsNullOrEmpty(sid))
            {
                Trace.WriteLine("Sid is null...returning", cmCategory);
                return -1;
            }

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT COUNT([Blacklist].[EmailID]) ");
            strSql.Append("FROM [Blacklist], [Users] ");
            strSql.Append("WHERE [Blacklist].[UserID] = [Users].[UserID] ");
            strSql.Append("AND [Users].[SID] = ?");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add("userid", sid);
            object obj = ExecuteScalar(cmd);

            Trace.WriteLine("Number of Blacklisted Emails: " + Convert.ToInt32(obj), cmCategory);
            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Blacklist counterpart of the paged dictionary query. It uses the same three-level TOP
        /// query, the same whole-table count and the same skip counter shared across SIDs.
        /// </summary>
        public Dictionary<string, List<string>> GetBlacklistedEmails(int pageNumber, int pageSize)
        {
            Trace.WriteLine(">> GetBlacklistedEmails(int pageNumber, int pageSize)", cmCategory);
            Trace.WriteLine("Page Number: " + pageNumber, cmCategory);
            Trace.WriteLine("Page Size: " + pageSize, cmCategory);

            Dictionary<string, List<string>> items = new Dictionary<string, List<string>>();
            // The inner query takes the first pageNumber*pageSize rows by address, the middle one
            // keeps the last pageSize, and the outer one restores ascending order.
            string sql = "SELECT [EmailAddress], [Sid] FROM ( SELECT TOP (" + pageSize + ") [EmailID], [EmailAddress], [Sid] FROM ( SELECT TOP ("  + (pageNumber * pageSize) + ") [Emails].[EmailID], [Emails].[EmailAddress], [Users].[Sid] FROM [Emails], [Blacklist], [Users] WHERE [Blacklist].[EmailID] = [Emails].[EmailID] AND [Blacklist].[UserID] = [Users].[UserId] ORDER BY [Emails].[EmailAddress] ASC ) AS [FirstRows] ORDER BY [FirstRows].[EmailAddress] DESC ) AS [Page] ORDER BY [Page].[EmailAddress] ASC";
            DataTable dt = GetData(sql);
            if (dt == null)
            {
                return null;
            }

            List<string> allSIDs = GetBlacklistSIDs();
            if (allSIDs == null)
            {
                return null;
            }

            SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM [Blacklist]", mConnection);
            object obj = ExecuteScalar(cmd);

            if (obj == null)
            {
                CloseConn();
                return items;
            }

            int numRecords = Convert.ToInt32(obj);
            int totalObtained = (pageNumber * pageSize);

            // With 25 rows, a page size of 10 and page 3, numToSkip is 5, which removes rows
            // already returned on page 2.
            int numToSkip = 0;
            if (pageNumber != 1)
            {
                if (numRecords < totalObtained)
                {
                    numToSkip = totalObtained - numRecords;
                }
            }

            DataView dv = new DataView(dt);
            bool gotOne = false;
            foreach (string strSid in allSIDs)
            {
                gotOne = false;
                dv.RowFilter = "[sid] = '" + strSid + "'";
                if (dv.Count > 0)
                {
                    items.Add(strSid, new List<string>());

                    for (int i = 0; i < dv.Count; i++)
                    {
                        if (numToSkip-- <= 0)
                        {
                            items[strSid].Add(dv[i][0].ToString());
                            gotOne = true;
                        }
                    }

                    if (!gotOne)
                    {
                        items.Remove(strSid);
                    }
                }
            }

            Trace.WriteLine("<< GetBlacklistedEmails(int pageNumber, int pageSize)", cmCategory);
            return items;
        }

        /// <summary>
        /// Blacklist counterpart of the per-user paged list. Rows are ordered by EmailID, and the
        /// connection is held open between the count and the reader.
        /// </summary>
        public List<string> GetBlacklistedEmails(string emailOrSid, int pageNumber, int pageSize)
        {
            string sid = emailOrSid;
            if (emailOrSid.Contains("@"))
            {
                sid = GetSID(emailOrSid);
            }

            int userId = GetUserID(sid);
            Trace.WriteLine("GetBlacklistlistedEmails() - Email: [" + emailOrSid + "] Sid: [" + sid + "] Page Number: [" + pageNumber + "] Page Size: [" + pageSize + "]", cmCategory);
            
            if (string.IsNullOrEmpty(sid))
            {
                Trace.WriteLine("Sid is null...returning", cmCategory);
                return null;
            }

            string strSql = "SELECT [EmailAddress] FROM ( SELECT TOP (" + pageSize + ") [EmailID], [EmailAddress] FROM ( SELECT TOP (" + (pageSize * pageNumber) + ") [Emails].[EmailID], [Emails].[EmailAddress] FROM [Emails], [Blacklist] WHERE [Blacklist].[EmailID] = [Emails].[EmailID] AND [Blacklist].[UserID] = " + userId + " ORDER BY [Emails].[EmailID] ASC )  AS [FirstRows] ORDER BY [FirstRows].[EmailID] DESC ) AS [Page] ORDER BY [Page].[EmailID] ASC";
            if (!OpenConn())
            {
                return null;
            }

            List<string> emails = new List<string>();
            SqlCeCommand cmd = new SqlCeCommand("SELECT COUNT(*) FROM [Blacklist] WHERE [userid] = " + userId, mConnection);
            object obj = ExecuteScalar(cmd, false);

            if (obj == null)
            {
                CloseConn();
                return emails;
            }

            // The same short-page skip applies. When page 1 is requested, or the requested rows
            // fit within the count, nothing is skipped.
            int numRecords = Convert.ToInt32(obj);
            int totalObtained = (pageNumber * pageSize);

            int numToSkip = 0;
            if (pageNumber != 1)
            {
                if (numRecords < totalObtained)
                {
                    numToSkip = totalObtained - numRecords;
                }
            }

            using (SqlCeCommand cmdGetEmails = new SqlCeCommand(strSql, mConnection))
            {
                using (SqlCeDataReader reader = cmdGetEmails.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (numToSkip-- <= 0)
                        {
                            emails.Add(reader[0].ToString());
                        }
                    }

                    reader.Close();
                }
            }

            CloseConn();

            Trace.WriteLine("Returning List<string> with [" + emails.Count + "] emails", cmCategory);
            return emails;
        }

        /// <summary>
        /// Wildcard entries are checked unless the caller asks otherwise.
        /// </summary>
        public bool IsEmailWhitelisted(string user, string emailToCheck)
        {
            return IsEmailWhitelisted(user, emailToCheck, true);
        }

        /// <summary>
        /// An empty user, or an '@' address with no SID, gives false instead of an error.
        /// </summary>
        public bool IsEmailWhitelisted(string user, string emailToCheck, bool wildCardCheck)
        {
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return false;
                }
            }

            return IsEmailWhitelistedBySID(sid, emailToCheck, wildCardCheck);
        }

        /// <summary>
        /// Reports true when the exact address is whitelisted for this SID, or when wildCardCheck
        /// is set and a stored pattern containing '*' matches it.
        /// </summary>
        private bool IsEmailWhitelistedBySID(string sid, string emailToCheck, bool wildCardCheck)
        {
            Trace.WriteLine("IsEmailWhitelisted() - User Sid: [" + sid + "] Email to Check: [" + emailToCheck + "]", cmCategory);
            
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT COUNT([Emails].[EmailID]) ");
            strSql.Append("FROM [Emails], [Users], [Whitelist] ");
            strSql.Append("WHERE [Users].[Sid] = ? ");
            strSql.Append("AND [Users].[UserID] = [Whitelist].[UserID] ");
            strSql.Append("AND [Whitelist].[EmailID] = [Emails].[EmailID] ");
            strSql.Append("AND [Emails].[EmailAddress] = ?");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("sid", sid));
            cmd.Parameters.Add(new SqlCeParameter("email", emailToCheck));
            // Only a count of exactly 1 is treated as a hit. A null scalar from a failed query
            // converts to 0 and falls through to the wildcard check.
            if (Convert.ToInt32(ExecuteScalar(cmd)) == 1)
            {
                Trace.WriteLine("Email to Check: [" + emailToCheck + "] is WHITELISTED by user: [" + sid + "]", cmCategory);
                return true;
            }

            if (wildCardCheck)
            {
                strSql.Clear();
                strSql.Append("SELECT [Emails].[EmailAddress] ");
                strSql.Append("FROM [Emails], [Users], [Whitelist] ");
                strSql.Append("WHERE [Users].[Sid] = ? ");
                strSql.Append("AND [Users].[UserID] = [Whitelist].[UserID] ");
                strSql.Append("AND [Whitelist].[EmailID] = [Emails].[EmailID] ");
                // In a LIKE pattern, '%' is the wildcard and '*' is literal, so this selects the
                // stored entries that contain an asterisk. Entries that use only '?' are not
                // fetched as patterns.
                strSql.Append("AND [Emails].[EmailAddress] LIKE '%*%'");

                cmd.CommandText = strSql.ToString();
                // The pattern query has one placeholder, so the old pair of parameters is replaced
                // with the SID alone.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlCeParameter("sid", sid));
                if (IsEmailWildCarded(GetData(cmd), sid, emailToCheck))
                {
                    Trace.WriteLine("Email to Check: [" + emailToCheck + "] is WILDCARD WHITELISTED by user: [" + sid + "]", cmCategory);
                    return true;
                }
            }

            Trace.WriteLine("Email to Check: [" + emailToCheck + "] is NOT WHITELISTED by user: [" + sid + "]", cmCategory);
            return false;
        }

        /// <summary>
        /// Wildcard entries are checked unless the caller asks otherwise.
        /// </summary>
        public bool IsEmailBlacklisted(string user, string emailToCheck)
        {
            return IsEmailBlacklisted(user, emailToCheck, true);
        }

        /// <summary>
        /// An empty user, or an '@' address with no SID, gives false.
        /// </summary>
        public bool IsEmailBlacklisted(string user, string emailToCheck, bool wildCardCheck)
        {
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return false;
                }
            }

            return IsEmailBlacklistedBySID(sid, emailToCheck, wildCardCheck);
        }

        /// <summary>
        /// Blacklist counterpart of IsEmailWhitelistedBySID. It tries an exact match first, where
        /// the count must equal 1, then the stored '*' patterns if wildCardCheck is set.
        /// </summary>
        private bool IsEmailBlacklistedBySID(string sid, string emailToCheck, bool wildCardCheck)
        {
            Trace.WriteLine("IsEmailBlacklisted() - User Sid: [" + sid + "] Email to Check: [" + emailToCheck + "]", cmCategory);
            
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT COUNT([Emails].[EmailID]) ");
            strSql.Append("FROM [Emails], [Users], [Blacklist] ");
            strSql.Append("WHERE [Users].[Sid] = ? ");
            strSql.Append("AND [Users].[UserID] = [Blacklist].[UserID] ");
            strSql.Append("AND [Blacklist].[EmailID] = [Emails].[EmailID] ");
            strSql.Append("AND [Emails].[EmailAddress] = ?");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("sid", sid));
            cmd.Parameters.Add(new SqlCeParameter("email", emailToCheck));
            // A failed scalar converts to 0 and is treated as not listed on the exact-match path.
            if (Convert.ToInt32(ExecuteScalar(cmd)) == 1)
            {
                Trace.WriteLine("Email to Check: [" + emailToCheck + "] is BLACKLISTED by user: [" + sid + "]", cmCategory);
                return true;
            }
            
            if (wildCardCheck)
            {
                strSql.Clear();
                strSql.Append("SELECT [Emails].[EmailAddress] ");
                strSql.Append("FROM [Emails], [Users], [Blacklist] ");
                strSql.Append("WHERE [Users].[Sid] = ? ");
                strSql.Append("AND [Users].[UserID] = [Blacklist].[UserID] ");
                strSql.Append("AND [Blacklist].[EmailID] = [Emails].[EmailID] ");
                strSql.Append("AND [Emails].[EmailAddress] LIKE '%*%'");

                cmd.CommandText = strSql.ToString();
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlCeParameter("sid", sid));
                if (IsEmailWildCarded(GetData(cmd), sid, emailToCheck))
                {
                    Trace.WriteLine("Email to Check: [" + emailToCheck + "] is WILDCARD BLACKLISTED by user: [" + sid + "]", cmCategory);
                    return true;
                }
            }

            Trace.WriteLine("Email to Check: [" + emailToCheck + "] is NOT BLACKLISTED by user: [" + sid + "]", cmCategory);
            return false;
        }

        /// <summary>
        /// Adds one address to the user's whitelist. The '@' form is resolved to a SID first.
        /// </summary>
        public bool AddToWhitelist(string user, string emailToWhitelist)
        {
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return false;
                }
            }

            return AddToWhitelistBySID(sid, emailToWhitelist);
        }

        /// <summary>
        /// Creates the Users and Emails rows if they are missing, links them in Whitelist and
        /// clears any pending delete-log record for the pair. Unlike the list overload, it leaves
        /// any Blacklist entry for the pair in place. Each helper opens and closes the connection
        /// itself.
        /// </summary>
        private bool AddToWhitelistBySID(string userSID, string emailToWhitelist)
        {
            Trace.WriteLine("AddToWhitelistBySID() - User Sid: [" + userSID + "]  Email to Whitelist: [" + emailToWhitelist + "]", cmCategory);

            if (!UserExists(userSID))
            {
                return false;
            }

            if (!EmailExists(emailToWhitelist))
            {
                return false;
            }

            //get the userID and emailID from the above two
            int userID = GetUserID(userSID);
            if (userID == -1)
            {
                return false;
            }

            int emailID = GetEmailID(emailToWhitelist);
            if (emailID == -1)
            {
                return false;
            }

            //And now insert this into the white list
            StringBuilder strSql = new StringBuilder();
            strSql.Append("INSERT INTO [Whitelist] ");
            strSql.Append("([Whitelist].[EmailID], [Whitelist].[UserID]) ");
            strSql.Append("VALUES(?,?)");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("emailId", emailID));
            cmd.Parameters.Add(new SqlCeParameter("userId", userID));

            // A failed insert, including a duplicate when the pair is already whitelisted, returns
            // false and leaves Whitelist_Delete untouched.
            if (!ExecuteNonQuery(cmd))
            {
                Trace.WriteLine("Failed to insert into whitelist..returning", cmCategory);
                return false;
            }
            
            //Remove from Whitelist_delete
            cmd.CommandText = "DELETE FROM [Whitelist_Delete] WHERE [Whitelist_Delete].[EmailID] = ? AND [Whitelist_Delete].[UserID] = ?";
            // The command keeps its two parameters, and because they are bound by position their
            // order, EmailID then UserID, matches the new WHERE clause. Re-adding the pair cancels
            // a removal that was logged earlier.
            return ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Bulk add on one connection opened here. Each address gets an Emails row if needed, is
        /// removed from this user's blacklist and is then inserted into Whitelist. numWhitelisted
        /// counts successful inserts, and the method returns true once the loop completes even when
        /// some inserts failed.
        /// </summary>
        public bool AddToWhitelist(string user, List<string> emailsToWhitelist, out int numWhitelisted)
        {
            Trace.WriteLine(">> AddToWhitelist(string user, List<string> emailsToWhitelist)", cmCategory);

            numWhitelisted = 0;
            // Opened once, with each helper passed closeConn = false. OpenConn inside the helpers
            // sees the open state and returns at once.
            if (!OpenConn())
            {
                return false;
            }
            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
            }
            if (string.IsNullOrEmpty(sid))
            {
                CloseConn();
                return false;
            }

            if (!UserExists(sid, false))
            {
                CloseConn();
                return false;
            }

            //get the userID from the above two
            int userID = GetUserID(sid, false);
            if (userID == -1)
            {
                CloseConn();
                return false;
            }

            //The command to remove items from blacklist
            SqlCeCommand cmdRemoveBlacklist = new SqlCeCommand("DELETE FROM [Blacklist] WHERE [Blacklist].[EmailId] = ? AND [Blacklist].[UserId] = ?");

            //And now insert this into the white list
            SqlCeCommand cmdInsertWhitelist = new SqlCeCommand("INSERT INTO [Whitelist] ([Whitelist].[EmailID], [Whitelist].[UserID]) VALUES (?,?)");

            // These commands are reused for each address. Their parameters are cleared at the top
            // of each iteration before new values are added.
            SqlCeCommand cmdGetEmail = new SqlCeCommand("SELECT [EmailID] FROM [Emails] WHERE [EmailAddress] = ?");
            SqlCeCommand cmdInsertEmail = new SqlCeCommand("INSERT INTO [Emails] ([EmailAddress]) VALUES(?)");

            foreach (string strEmail in emailsToWhitelist)
            {
                cmdRemoveBlacklist.Parameters.Clear();
                cmdInsertWhitelist.Parameters.Clear();
                cmdInsertEmail.Parameters.Clear();
                cmdGetEmail.Parameters.Clear();

                cmdGetEmail.Parameters.Add(new SqlCeParameter("emailaddress", strEmail));
                int emailID = -1;
                // A null result means the address has no Emails row yet.
                object obj = ExecuteScalar(cmdGetEmail, false);
                if (obj == null)
                {                   
                    cmdInsertEmail.Parameters.Add(new SqlCeParameter("emailaddress", strEmail));
                    
                    // A duplicate-key failure skips this address. Any other insert failure falls
                    // through to the second lookup, which decides whether to continue.
                    if (!ExecuteNonQuery(cmdInsertEmail, false) && mIsDuplicateEntry)
                    {
                        continue;
                    }

                    obj = ExecuteScalar(cmdGetEmail, false);
                    // When the ID is still missing, the whole batch stops with false. Addresses
                    // handled earlier in the loop stay committed.
                    if (obj == null)
                    {
                        Trace.WriteLine("AddToWhitelist(Bulk) - Could not get email ID...returning false", cmCategory);
                        CloseConn();

                        return false;
                    }
                }

                emailID = Convert.ToInt32(obj);
                cmdRemoveBlacklist.Parameters.Add(new SqlCeParameter("emailid", emailID));
                cmdRemoveBlacklist.Parameters.Add(new SqlCeParameter("userid", userID));
                // The delete succeeds even when no blacklist row matched, so false here means the
                // statement itself errored, and the whitelist insert is then skipped.
                if (ExecuteNonQuery(cmdRemoveBlacklist, false))
                {
                    cmdInsertWhitelist.Parameters.Add(new SqlCeParameter("emailid", emailID));
                    cmdInsertWhitelist.Parameters.Add(new SqlCeParameter("userid", userID));
                    // A failed insert is logged with the duplicate flag and not counted. An
                    // address that is already whitelisted ends up here.
                    if (!ExecuteNonQuery(cmdInsertWhitelist, false))
                    {
                        Trace.WriteLine("AddToWhitelist(string user, List<string> emailsToWhitelist) - Insert Record Failed - mIsDuplicateEntry = " + mIsDuplicateEntry.ToString(), cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("AddToWhitelist(string user, List<string> emailsToWhitelist) - Insert Record Success - mIsDuplicateEntry = " + mIsDuplicateEntry.ToString(), cmCategory);
                        ++numWhitelisted;
                    }
                }                
            }

            CloseConn();
            Trace.WriteLine("AddToWhitelist(string user, List<string> emailsToWhitelist) - Inserted Emails = " + numWhitelisted.ToString(), cmCategory);

            Trace.WriteLine("<< AddToWhitelist(string user, List<string> emailsToWhitelist)", cmCategory);
            return true;
        }

        /// <summary>
        /// Adds one address to the user's blacklist. The '@' form is resolved to a SID first.
        /// </summary>
        public bool AddToBlacklist(string user, string emailToBlacklist)
        {
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return false;
                }
            }

            return AddToBlacklistBySID(sid, emailToBlacklist);
        }

        /// <summary>
        /// Mirror of AddToWhitelistBySID for Blacklist. It creates the user and email rows on
        /// demand, inserts the pair, and then clears any matching Blacklist_Delete record. Any
        /// Whitelist entry is left in place.
        /// </summary>
        private bool AddToBlacklistBySID(string userSid, string emailToBlacklist)
        {
            Trace.WriteLine("AddToBlacklist() - User SID: [" + userSid + "] Email to Blacklist: [" + emailToBlacklist + "]", cmCategory);
            if (!UserExists(userSid))
            {
                return false;
            }

            if (!EmailExists(emailToBlacklist))
            {
                return false;
            }

            //get the userID and emailID from the above two
            int userID = GetUserID(userSid);
            if (userID == -1)
            {
                return false;
            }

            int emailID = GetEmailID(emailToBlacklist);
            if (emailID == -1)
            {
                return false;
            }

            //And now insert this into the black list
            StringBuilder strSql = new StringBuilder();
            strSql.Append("INSERT INTO [Blacklist] ");
            strSql.Append("([Blacklist].[EmailID], [Blacklist].[UserID]) ");
            strSql.Append("VALUES(?,?)");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("emailId", emailID));
            cmd.Parameters.Add(new SqlCeParameter("userId", userID));

            if (!ExecuteNonQuery(cmd))
            {
                Trace.WriteLine("Failed to insert into blacklist..returning", cmCategory);
                return false;
            }
            
            //Remove from blacklist_delete
            cmd.CommandText = "DELETE FROM [Blacklist_Delete] WHERE [Blacklist_Delete].[EmailID] = ? AND [Blacklist_Delete].[UserID] = ?";
            // The parameters are reused in the same positional order, EmailID then UserID, for the
            // delete-log cleanup.
            return ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Blacklist counterpart of the bulk add. Each address is removed from this user's
        /// whitelist before it is inserted into Blacklist, and numBlacklisted counts successful
        /// inserts only.
        /// </summary>
        public bool AddToBlacklist(string user, List<string> emailsToBlacklist, out int numBlacklisted)
        {
            Trace.WriteLine(">> AddToBlacklist(string user, List<string> emailsToBlacklist)", cmCategory);

            numBlacklisted = 0;
            if (!OpenConn())
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
            }

            if (string.IsNullOrEmpty(sid))
            {
                CloseConn();
                return false;
            }

            if (!UserExists(sid, false))
            {
                CloseConn();
                return false;
            }

            //get the userID from the above two
            int userID = GetUserID(sid, false);
            if (userID == -1)
            {
                CloseConn();
                return false;
            }

            //The command to remove items from whitelist
            SqlCeCommand cmdRemoveWhitelist = new SqlCeCommand("DELETE FROM [Whitelist] WHERE [Whitelist].[EmailId] = ? AND [Whitelist].[UserId] = ?");

            //And now insert this into the black list
            SqlCeCommand cmdInsertBlacklist = new SqlCeCommand("INSERT INTO [Blacklist] ([Blacklist].[EmailID], [Blacklist].[UserID]) VALUES (?,?)");

            SqlCeCommand cmdGetEmail = new SqlCeCommand("SELECT [EmailID] FROM [Emails] WHERE [EmailAddress] = ?");
            SqlCeCommand cmdInsertEmail = new SqlCeCommand("INSERT INTO [Emails] ([EmailAddress]) VALUES(?)");

            foreach(string strEmail in emailsToBlacklist)
            {
                cmdRemoveWhitelist.Parameters.Clear();
                cmdInsertBlacklist.Parameters.Clear();
                cmdInsertEmail.Parameters.Clear();
                cmdGetEmail.Parameters.Clear();

                cmdGetEmail.Parameters.Add(new SqlCeParameter("emailaddress", strEmail));
                int emailID = -1;
                // A null result means the address must first be inserted into Emails.
                object obj = ExecuteScalar(cmdGetEmail, false);
                if (obj == null)
                {
                    cmdInsertEmail.Parameters.Add(new SqlCeParameter("emailaddress", strEmail));
                    // A duplicate-key insert failure skips the address, and other failures are
                    // settled by the second lookup.
                    if (!ExecuteNonQuery(cmdInsertEmail, false) && (mIsDuplicateEntry))
                    {
                        continue;
                    }

                    obj = ExecuteScalar(cmdGetEmail, false);
                    if (obj == null)
                    {
                        Trace.WriteLine("AddToBlacklist(Bulk) - Could not get email ID...returning false", cmCategory);
                        CloseConn();

                        return false;
                    }
                }

                emailID = Convert.ToInt32(obj);
                cmdRemoveWhitelist.Parameters.Add(new SqlCeParameter("emailid", emailID));
                cmdRemoveWhitelist.Parameters.Add(new SqlCeParameter("userid", userID));
                // The insert runs only when the whitelist delete ran without error. A delete that
                // matched no row still counts as success.
                if (ExecuteNonQuery(cmdRemoveWhitelist, false))
                {
                    cmdInsertBlacklist.Parameters.Add(new SqlCeParameter("emailid", emailID));
                    cmdInsertBlacklist.Parameters.Add(new SqlCeParameter("userid", userID));
                    if (ExecuteNonQuery(cmdInsertBlacklist, false))
                    {
                        ++numBlacklisted;
                    }
                }                
            }

            CloseConn();
            Trace.WriteLine("AddToBlacklist(string user, List<string> emailsToBlacklist) - Inserted Emails = " + numBlacklisted.ToString(), cmCategory);

            Trace.WriteLine("<< AddToBlacklist(string user, List<string> emailsToBlacklist)", cmCategory);
            return true;
        }

        /// <summary>
        /// "Exists" here means the row exists after the call: a missing user is inserted. It
        /// returns false only when the lookup misses and the insert fails.
        /// </summary>
        private bool UserExists(string sid, bool closeConn = true)
        {
            if (GetUserID(sid, closeConn) != -1)
            {
                return true;
            }

            //if we are here it means that no users found in Users so add this into the db
            if (AddUser(sid, closeConn))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts a Users row for the SID. A duplicate-key failure counts as success, since the
        /// row is then present.
        /// </summary>
        private bool AddUser(string sid, bool closeConn = true)
        {
            Trace.WriteLine("Adding a user with sid: " + sid, cmCategory);

            string sql = "INSERT INTO [Users] ([Users].[Sid]) VALUES(?)";

            SqlCeCommand cmd = new SqlCeCommand(sql);
            cmd.Parameters.Add(new SqlCeParameter("sid", sid));

            if (!ExecuteNonQuery(cmd, closeConn) && !mIsDuplicateEntry)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes sure the address has an Emails row, inserting one through AddEmail when the lookup
        /// returns null. It opens and closes the connection on its own.
        /// </summary>
        private bool EmailExists(string email)
        {
            Trace.WriteLine("Checking if user [" + email + "] exists...", cmCategory);

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT [Emails].[EmailID] ");
            strSql.Append("FROM [Emails] ");
            strSql.Append("WHERE [Emails].[EmailAddress] = ?");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("email", email));

            object obj = ExecuteScalar(cmd);

            if (obj == null)
            {
                //the user does not exists...add the user
                Trace.WriteLine("User [" + email + "] does not exist....Adding the email as a new users...", cmCategory);
                
                return AddEmail(email);
            }

            Trace.WriteLine("User [" + email + "] exists", cmCategory);
            return true;
        }

        /// <summary>
        /// Returns false only when the insert failed with the duplicate-entry error. A success, or
        /// a failure of any other kind, returns true.
        /// </summary>
        private bool AddEmail(string email)
        {
            Trace.WriteLine("Adding [" + email + "] to Emails table...", cmCategory);
            string sql = "INSERT INTO [Emails] ([Emails].[EmailAddress]) VALUES(?)";

            SqlCeCommand cmd = new SqlCeCommand(sql);
            cmd.Parameters.Add(new SqlCeParameter("email", email));

            if (!ExecuteNonQuery(cmd) && (mIsDuplicateEntry))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the UserID for a SID, or -1 when no row matches or the query fails. closeConn is
        /// passed through so that bulk callers can keep their connection open.
        /// </summary>
        private int GetUserID(string sid, bool closeConn = true)
        {
            Trace.WriteLine("GetUserID from Sid: " + sid, cmCategory);
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ([Users].[UserID]) ");
            sb.Append("FROM [Users] ");
            sb.Append("WHERE [Users].[Sid] = ?");

            SqlCeCommand cmd = new SqlCeCommand(sb.ToString());
            cmd.Parameters.Add(new SqlCeParameter("sid", sid));

            object obj = ExecuteScalar(cmd, closeConn);

            if (obj != null)
            {
                Trace.WriteLine("User id found: " + Convert.ToInt32(obj), cmCategory);
                return Convert.ToInt32(obj);
            }

            Trace.WriteLine("User id not found...returning", cmCategory);
            return -1;
        }

        /// <summary>
        /// Returns the EmailID for an address, or -1 when it is absent or the lookup fails.
        /// </summary>
        private int GetEmailID(string email, bool closeConn = true)
        {
            Trace.WriteLine("Get the email id of [" + email + "] from table Emails", cmCategory);

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT ([Emails].[EmailID]) ");
            strSql.Append("FROM [Emails] ");
            strSql.Append("WHERE [Emails].[EmailAddress] = ?");

            SqlCeCommand cmd = new SqlCeCommand(strSql.ToString());
            cmd.Parameters.Add(new SqlCeParameter("email", email));

            object obj = ExecuteScalar(cmd, closeConn);

            if (obj != null)
            {
                Trace.WriteLine("Email id found: " + Convert.ToInt32(obj), cmCategory);
                return Convert.ToInt32(obj);
            }

            Trace.WriteLine("Email id not found...returning", cmCategory);
            return -1;
        }

        /// <summary>
        /// Removes one address from the user's whitelist. The '@' form is resolved to a SID first.
        /// </summary>
        public bool DeleteFromWhitelist(string user, string emailToRemove)
        {
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return false;
                }
            }

            return DeleteFromWhitelistBySID(sid, emailToRemove);
        }

        /// <summary>
        /// Removes each listed address from the user's whitelist, each in its own transaction
        /// together with its delete-log insert when sync is enabled. It stops at the first failure
        /// with false, and removals already committed stay in effect.
        /// </summary>
        public bool DeleteFromWhitelist(string user, List<string> emailsToDelete)
        {
            Trace.WriteLine(">> DeleteFromWhitelist(string user, List<string> emailsToDelete)", cmCategory);
            
            if (!OpenConn())
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
            }

            if (string.IsNullOrEmpty(sid))
            {
                CloseConn();
                return false;
            }

            // UserExists inserts a missing user, so an unknown SID gets a Users row here even
            // though nothing is then deleted for it.
            if (!UserExists(sid, false))
            {
                CloseConn();
                return false;
            }

            int userId = GetUserID(sid, false);
            if (userId == -1)
            {
                CloseConn();
                return false;
            }

            // The delete is by address through a subquery, so an address missing from Emails
            // deletes nothing and does not raise an error.
            SqlCeCommand cmdDeleteWhitelist = new SqlCeCommand("DELETE FROM [Whitelist] WHERE [Whitelist].[UserId] = ? AND [Whitelist].[EmailId] IN (SELECT [Emails].[EmailID] FROM [Emails] WHERE [Emails].[EmailAddress] = ?)", mConnection);
            
            //export entry to whitelist_delete
            SqlCeCommand cmdExportWhitelistDelete = new SqlCeCommand("INSERT INTO [Whitelist_Delete] ([Whitelist_Delete].[EmailID], [Whitelist_Delete].[UserID], [Whitelist_Delete].[Exported]) (SELECT [Emails].[EmailID], " + userId.ToString() + ", 0 FROM [Emails] WHERE [Emails].[EmailAddress] = ?)", mConnection);

            // The export command has userId embedded as a literal and logs the address's EmailID
            // with Exported 0 whenever the address exists in Emails, whether or not a whitelist
            // row was actually deleted.
            foreach (string strEmail in emailsToDelete)
            {
                // A new transaction for each address makes its delete and its log insert commit or
                // roll back together.
                SqlCeTransaction trnsDelete = mConnection.BeginTransaction();
                // Both commands must be enlisted in the current transaction, because SqlCe rejects
                // a command on a connection with a pending local transaction unless it is
                // enlisted.
                cmdDeleteWhitelist.Transaction = cmdExportWhitelistDelete.Transaction = trnsDelete;

                cmdDeleteWhitelist.Parameters.Clear();
                cmdDeleteWhitelist.Parameters.Add(new SqlCeParameter("userId", userId));
                cmdDeleteWhitelist.Parameters.Add(new SqlCeParameter("emailAddress", strEmail));

                try
                {
                    cmdDeleteWhitelist.ExecuteNonQuery();
                    if (IsSyncAgentEnabled)
                    {
                        cmdExportWhitelistDelete.Parameters.Clear();
                        cmdExportWhitelistDelete.Parameters.Add(new SqlCeParameter("emailAddress", strEmail));
                        cmdExportWhitelistDelete.ExecuteNonQuery();
                    }

                    trnsDelete.Commit();
                }
                catch(Exception ex)
                {
                    trnsDelete.Rollback();

                    if (IsSyncAgentEnabled)
                    {
                        Trace.WriteLine("Error: Could not delete [" + strEmail + "] from Whitelist table and inserting into Whitelist_delete", cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("Error: Could not delete [" + strEmail + "] from Whitelist table", cmCategory);
                    }

                    Trace.WriteLine("Error Message: " + ex.Message, cmCategory);
                    Trace.WriteLine("Error: " + ex.ToString(), cmCategory);
                    CloseConn();
                    return false;
                }
            }

            CloseConn();
            Trace.WriteLine("<< DeleteFromWhitelist(string user, List<string> emailsToDelete)", cmCategory);
            return true;
        }

        /// <summary>
        /// Deletes one pair, then, if sync is enabled, logs it in Whitelist_Delete as a second,
        /// separate statement. A failure of the log insert does not undo the delete.
        /// </summary>
        private bool DeleteFromWhitelistBySID(string userSid, string emailToRemove)
        {
            Trace.WriteLine("DeleteFromWhitelist() - User Sid: [" + userSid + "] Email to Remove: [" + emailToRemove + "]", cmCategory);
            
            //get the userID and emailID from the above two
            int userID = GetUserID(userSid);
            if (userID == -1)
            {
                return false;
            }

            int emailID = GetEmailID(emailToRemove);
            if (emailID == -1)
            {
                return false;
            }

            //And now delete this from the white list
            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [Whitelist] WHERE [Whitelist].[EmailId] = ? AND [Whitelist].[UserId] = ?");
            cmd.Parameters.Add(new SqlCeParameter("emailId", emailID));
            cmd.Parameters.Add(new SqlCeParameter("userId", userID));

            // A delete that matches no row still succeeds, so false means the statement errored.
            if (!ExecuteNonQuery(cmd))
            {
                Trace.WriteLine("Could not deleted items in whitelist_delete table...returning", cmCategory);
                return false;
            }

            if (!IsSyncAgentEnabled)
            {
                Trace.WriteLine("Synchronization Agent is not enabled...skipping saving delete entry to the whitelist_delete table", cmCategory);
                return true;
            }

            Trace.WriteLine("Synchronization Agent is enabled...saving delete entry to the whitelist_delete table", cmCategory);
            // The two parameters are reused in their positional order, EmailID then UserID, and
            // Exported is fixed at 0 until ExportPWLBL sets it.
            cmd.CommandText = "INSERT INTO [Whitelist_Delete] ([Whitelist_Delete].[EmailID], [Whitelist_Delete].[UserID], [Whitelist_Delete].[Exported]) VALUES(?, ?, 0)";

            if (!ExecuteNonQuery(cmd))
            {
                Trace.WriteLine("Could not insert deleted items in whitelist_delete table...returning", cmCategory);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the user's whole whitelist. With sync enabled it first copies each removed pair
        /// to Whitelist_Delete, with both steps in one transaction.
        /// </summary>
        public bool DeleteFromWhitelist(string user)
        {
            Trace.WriteLine(">> DeleteFromWhitelist(string user)", cmCategory);
            
            if (!OpenConn())
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
            }

            if (string.IsNullOrEmpty(sid))
            {
                CloseConn();
                return false;
            }

            if (!UserExists(sid, false))
            {
                CloseConn();
                return false;
            }

            int userId = GetUserID(sid, false);
            if (userId == -1)
            {
                CloseConn();
                return false;
            }

            SqlCeCommand cmdExport = null;
            if (IsSyncAgentEnabled)
            {
                // The user ID appears both as a selected literal and as the filter parameter, so
                // the log rows carry that user's ID.
                cmdExport = new SqlCeCommand("INSERT INTO [Whitelist_Delete] ([Whitelist_Delete].[EmailID], [Whitelist_Delete].[UserID], [Whitelist_Delete].[Exported]) (SELECT [Whitelist].[EmailID], " + userId + ", 0 FROM [Whitelist] WHERE [Whitelist].[UserID] = ?)", mConnection);
                cmdExport.Parameters.Add(new SqlCeParameter("userid", userId));
            }

            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [Whitelist] WHERE [Whitelist].[UserId] = ?", mConnection);
            cmd.Parameters.Add(new SqlCeParameter("userid", userId));

            // The export reads the rows that the delete removes, so it must run first inside the
            // same transaction.
            SqlCeTransaction trns = mConnection.BeginTransaction();
            try
            {
                //Use the same sql transaction so that both queries execute as a single unit
                cmd.Transaction = trns;
                if (IsSyncAgentEnabled)
                {
                    cmdExport.Transaction = trns;
                    cmdExport.ExecuteNonQuery();
                }

                cmd.ExecuteNonQuery();
                trns.Commit();
            }
            catch (Exception ex)
            {
                trns.Rollback();
                Trace.WriteLine("Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: " + ex.ToString(), cmCategory);
                // The finally block closes the connection on this early return as well.
                return false;
            }
            finally
            {
                CloseConn();
            }

            Trace.WriteLine("<< DeleteFromWhitelist(string user)", cmCategory);
            return true;
        }

        /// <summary>
        /// Removes one address from the user's blacklist. The '@' form is resolved to a SID first.
        /// </summary>
        public bool DeleteFromBlacklist(string user, string emailToRemove)
        {
            if (string.IsNullOrEmpty(user))
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
                if (string.IsNullOrEmpty(sid))
                {
                    Trace.WriteLine("Sid is null...returning", cmCategory);
                    return false;
                }
            }

            return DeleteFromBlacklistBySID(sid, emailToRemove);
        }

        /// <summary>
        /// Blacklist counterpart of DeleteFromWhitelistBySID. It deletes the pair, then logs it in
        /// Blacklist_Delete when sync is enabled, and the log insert is not undone with the delete.
        /// </summary>
        private bool DeleteFromBlacklistBySID(string userSid, string emailToRemove)
        {
            Trace.WriteLine("DeleteFromBlacklist() - User Sid: [" + userSid + "] Email to Remove: [" + emailToRemove + "]", cmCategory);
            
            //get the userID and emailID from the above two
            int userID = GetUserID(userSid);
            if (userID == -1)
            {
                return false;
            }

            int emailID = GetEmailID(emailToRemove);
            if (emailID == -1)
            {
                return false;
            }

            //And now delete this from the black list
            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [Blacklist] WHERE [Blacklist].[EmailId] = ? AND [Blacklist].[UserId] = ? ");
            cmd.Parameters.Add(new SqlCeParameter("emailId", emailID));
            cmd.Parameters.Add(new SqlCeParameter("userId", userID));

            if (!ExecuteNonQuery(cmd))
            {
                Trace.WriteLine("Could not deleted items in blacklist_delete table...returning", cmCategory);
                return false;
            }

            if (!IsSyncAgentEnabled)
            {
                Trace.WriteLine("Synchronization Agent is not enabled...skipping saving delete entry to the blacklist_delete table", cmCategory);
                return true;
            }

            Trace.WriteLine("Synchronization Agent is enabled...saving delete entry to the blacklist_delete table", cmCategory);
            // The same two parameters, EmailID then UserID, feed VALUES(?, ?, 0).
            cmd.CommandText = "INSERT INTO [Blacklist_Delete] ([Blacklist_Delete].[EmailID], [Blacklist_Delete].[UserID], [Blacklist_Delete].[Exported]) VALUES(?, ?, 0)";

            if (!ExecuteNonQuery(cmd))
            {
                Trace.WriteLine("Could not insert deleted items in blacklist_delete table...returning", cmCategory);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blacklist counterpart of the list delete. It uses one transaction per address and stops
        /// at the first failure, and addresses committed earlier stay removed.
        /// </summary>
        public bool DeleteFromBlacklist(string user, List<string> emailsToDelete)
        {
            Trace.WriteLine(">> DeleteFromBlacklist(string user, List<string> emailsToDelete)", cmCategory);
            
            if (!OpenConn())
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
            }
            if (string.IsNullOrEmpty(sid))
            {
                CloseConn();
                return false;
            }

            if (!UserExists(sid, false))
            {
                CloseConn();
                return false;
            }

            int userId = GetUserID(sid, false);
            if (userId == -1)
            {
                CloseConn();
                return false;
            }

            SqlCeCommand cmdDeleteBlacklist = new SqlCeCommand("DELETE FROM [Blacklist] WHERE [Blacklist].[UserId] = ? AND [Blacklist].[EmailId] IN (SELECT [Emails].[EmailID] FROM [Emails] WHERE [Emails].[EmailAddress] = ?)", mConnection);

            //export entry to blacklist_delete
            SqlCeCommand cmdExportBlacklistDelete = new SqlCeCommand("INSERT INTO [Blacklist_Delete] ([Blacklist_Delete].[EmailID], [Blacklist_Delete].[UserID], [Blacklist_Delete].[Exported]) (SELECT [Emails].[EmailID], " + userId.ToString() + ", 0 FROM [Emails] WHERE [Emails].[EmailAddress] = ?)", mConnection);

            // Each address's delete and optional log insert commit or roll back together.
            foreach (string strEmail in emailsToDelete)
            {
                SqlCeTransaction trnsDelete = mConnection.BeginTransaction();
                cmdDeleteBlacklist.Transaction = cmdExportBlacklistDelete.Transaction = trnsDelete;

                cmdDeleteBlacklist.Parameters.Clear();
                cmdDeleteBlacklist.Parameters.Add(new SqlCeParameter("userId", userId));
                cmdDeleteBlacklist.Parameters.Add(new SqlCeParameter("emailAddress", strEmail));

                try
                {
                    cmdDeleteBlacklist.ExecuteNonQuery();
                    if (IsSyncAgentEnabled)
                    {
                        cmdExportBlacklistDelete.Parameters.Clear();
                        cmdExportBlacklistDelete.Parameters.Add(new SqlCeParameter("emailAddress", strEmail));
                        cmdExportBlacklistDelete.ExecuteNonQuery();
                    }

                    trnsDelete.Commit();
                }
                catch (Exception ex)
                {
                    trnsDelete.Rollback();
                    if (IsSyncAgentEnabled)
                    {
                        Trace.WriteLine("Error: Could not delete [" + strEmail + "] from blacklist table and inserting into blacklist_delete", cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("Error: Could not delete [" + strEmail + "] from blacklist table", cmCategory);
                    }
                    
                    Trace.WriteLine("Error Message: " + ex.Message, cmCategory);
                    Trace.WriteLine("Error: " + ex.ToString(), cmCategory);
                    CloseConn();
                    return false;
                }
            }

            CloseConn();
            Trace.WriteLine("<< DeleteFromBlacklist(string user, List<string> emailsToDelete)", cmCategory);
            return true;
        }

        /// <summary>
        /// Clears the user's whole blacklist, copying the pairs to Blacklist_Delete first when sync
        /// is enabled, in one transaction.
        /// </summary>
        public bool DeleteFromBlacklist(string user)
        {
            Trace.WriteLine(">> DeleteFromBlacklist(string user)", cmCategory);
            
            if (!OpenConn())
            {
                return false;
            }

            string sid = user;
            if (user.Contains("@"))
            {
                sid = GetSID(user);
            }

            if (string.IsNullOrEmpty(sid))
            {
                CloseConn();
                return false;
            }

            if (!UserExists(sid, false))
            {
                CloseConn();
                return false;
            }

            int userId = GetUserID(sid, false);
            if (userId == -1)
            { 
                CloseConn();
                return false;
            }

            SqlCeCommand cmdExport = null;
            if (IsSyncAgentEnabled)
            {
                // The export copies the user's blacklist rows before the delete removes them.
                cmdExport = new SqlCeCommand("INSERT INTO [Blacklist_Delete] ([Blacklist_Delete].[EmailID], [Blacklist_Delete].[UserID], [Blacklist_Delete].[Exported]) (SELECT [Blacklist].[EmailID], " + userId + ", 0 FROM [Blacklist] WHERE [Blacklist].[UserID] = ?)", mConnection);
                cmdExport.Parameters.Add(new SqlCeParameter("userid", userId));
            }

            SqlCeCommand cmd = new SqlCeCommand("DELETE FROM [Blacklist] WHERE [Blacklist].[UserId] = ?", mConnection);
            cmd.Parameters.Add(new SqlCeParameter("userid", userId));

            //Export the items followed by deletion...all as one transaction
            SqlCeTransaction trns = mConnection.BeginTransaction();
            try
            {
                //Use the same sql transaction so that both queries execute as a single unit
                cmd.Transaction = trns;
                if (IsSyncAgentEnabled)
                {
                    cmdExport.Transaction = trns;
                    cmdExport.ExecuteNonQuery();
                }

                cmd.ExecuteNonQuery();
                trns.Commit();
            }
            catch (Exception ex)
            {
                trns.Rollback();
                Trace.WriteLine("Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: " + ex.ToString(), cmCategory);
                return false;
            }
            finally
            {
                CloseConn();
            }

            Trace.WriteLine("<< DeleteFromBlacklist(string user)", cmCategory);
            return true;
        }

        /// <summary>
        /// Builds a map from SID to that user's sorted whitelisted addresses. It loads three
        /// tables, namely users with entries, whitelisted addresses and user-to-email links, and
        /// joins them in memory through DataView filters.
        /// </summary>
        public Dictionary<string, List<string>> GetAllWhitelist()
        {
            Trace.WriteLine(">> GetAllWhitelist()", cmCategory);

            string strUsersTable = "SELECT [Users].[UserID], [Users].[SID] FROM [Users] WHERE [Users].[UserID] IN (SELECT [Whitelist].[UserID] FROM [Whitelist])";
            DataTable dtUsers = GetData(strUsersTable);
            Trace.WriteLine("GetAllWhitelist() - Got [" + dtUsers.Rows.Count + "] Users", cmCategory);

            string strEmailsTable = "SELECT [Emails].[EmailID], [Emails].[EmailAddress] FROM [Emails], [Whitelist], [Users] WHERE [Emails].[EmailID] = [Whitelist].[EmailID] AND [Whitelist].[UserID] = [Users].[UserID]";
            DataView dvEmails = new DataView(GetData(strEmailsTable));
            Trace.WriteLine("GetAllWhitelist() - Got [" + dvEmails.Count + "] Whitelisted Emails", cmCategory);

            string strLinks = "SELECT [Users].[UserID], [Whitelist].[EmailID] FROM [Users], [Whitelist] WHERE [Users].[UserID] = [Whitelist].[UserID]";
            DataView dvLinks = new DataView(GetData(strLinks));
            Trace.WriteLine("GetAllWhitelist() - Got [" + dvLinks.Count + "] Links between Emails and Users", cmCategory);

            Dictionary<string, List<string>> dictionaryItems = new Dictionary<string, List<string>>();
            List<string> emails;
            foreach (DataRow row in dtUsers.Rows)
            {
                Trace.WriteLine("Checking User [" + row[1].ToString() + "]...", cmCategory);
                // Narrows the links to the current user's ID.
                dvLinks.RowFilter = "[UserID] = " + row[0].ToString();
                emails = new List<string>();

                for (int i = 0; i < dvLinks.Count; i++)
                {
                    // Finds the address for each linked EmailID. The address query repeats an
                    // address once for each user who lists it, so taking the first match is
                    // enough.
                    dvEmails.RowFilter = "[EmailID] = " + dvLinks[i][1].ToString();
                    emails.Add(dvEmails[0][1].ToString());
                }

                // Addresses are sorted in memory, because the link query has no ORDER BY.
                emails.Sort();
                dictionaryItems.Add(row[1].ToString(), emails);
                Trace.WriteLine("Checking User [" + row[1].ToString() + "]...DONE", cmCategory);
            }

            Trace.WriteLine("<< GetAllWhitelist()", cmCategory);
            return dictionaryItems;
        }

        /// <summary>
        /// Blacklist counterpart of GetAllWhitelist. It builds the same SID-to-sorted-addresses map
        /// from three in-memory tables.
        /// </summary>
        public Dictionary<string, List<string>> GetAllBlacklist()
        {
            Trace.WriteLine(">> GetAllBlacklist()", cmCategory);

            string strUsersTable = "SELECT [Users].[UserID], [Users].[SID] FROM [Users] WHERE [Users].[UserID] IN (SELECT [Blacklist].[UserID] FROM [Blacklist])";
            DataTable dtUsers = GetData(strUsersTable);
            Trace.WriteLine("GetAllBlacklist() - Got [" + dtUsers.Rows.Count + "] Users", cmCategory);

            string strEmailsTable = "SELECT [Emails].[EmailID], [Emails].[EmailAddress] FROM [Emails], [Blacklist], [Users] WHERE [Emails].[EmailID] = [Blacklist].[EmailID] AND [Blacklist].[UserID] = [Users].[UserID]";
            DataView dvEmails = new DataView(GetData(strEmailsTable));
            Trace.WriteLine("GetAllBlacklist() - Got [" + dvEmails.Count + "] Blacklisted Emails", cmCategory);

            string strLinks = "SELECT [Users].[UserID], [Blacklist].[EmailID] FROM [Users], [Blacklist] WHERE [Users].[UserID] = [Blacklist].[UserID]";
            DataView dvLinks = new DataView(GetData(strLinks));
            Trace.WriteLine("GetAllBlacklist() - Got [" + dvLinks.Count + "] Links between Emails and Users", cmCategory);

            Dictionary<string, List<string>> dictionaryItems = new Dictionary<string, List<string>>();
            List<string> emails;
            foreach (DataRow row in dtUsers.Rows)
            {
                Trace.WriteLine("Checking User [" + row[1].ToString() + "]...", cmCategory);
                dvLinks.RowFilter = "[UserID] = " + row[0].ToString();

                emails = new List<string>();

                for (int i = 0; i < dvLinks.Count; i++)
                {
                    // Uses the first matching row for the address, since the email query can
                    // repeat an address for several users.
                    dvEmails.RowFilter = "[EmailID] = " + dvLinks[i][1].ToString();
                    Trace.WriteLine("User [" + row[1].ToString() + "] - Whitelists [" + dvEmails[0][1].ToString() + "]", cmCategory);
                    emails.Add(dvEmails[0][1].ToString());
                }

                emails.Sort();
                dictionaryItems.Add(row[1].ToString(), emails);
                Trace.WriteLine("Checking User [" + row[1].ToString() + "]...DONE", cmCategory);
            }

            Trace.WriteLine("<< GetAllBlacklist()", cmCategory);
            return dictionaryItems;
        }

        /// <summary>
        /// Writes the Whitelist, Blacklist, Emails and Users tables and the two delete logs into
        /// one XML file named after this host, then marks the logged deletions as exported. Any
        /// failure returns false.
        /// </summary>
        public bool ExportPWLBL()
        {
            DataSet ds = new DataSet("PWLBL");
            try
            {
                DataTable dtTable = GetData("SELECT * FROM Whitelist");
                if (dtTable == null)
                {
                    return false;
                }
                dtTable.TableName = "Whitelist";
                ds.Tables.Add(dtTable);

                dtTable = GetData("SELECT * FROM Blacklist");
                if (dtTable == null)
                {
                    return false;
                }
                dtTable.TableName = "Blacklist";
                ds.Tables.Add(dtTable);

                dtTable = GetData("SELECT * FROM Emails");
                if (dtTable == null)
                {
                    return false;
                }
                dtTable.TableName = "Emails";
                ds.Tables.Add(dtTable);

                dtTable = GetData("SELECT * FROM Users");
                if (dtTable == null)
                {
                    return false;
                }
                dtTable.TableName = "Users";
                ds.Tables.Add(dtTable);

                // The delete logs are exported without their Exported flag, with only the two ID
                // columns.
                dtTable = GetData("SELECT EmailID, UserID FROM Whitelist_Delete");
                if (dtTable == null)
                {
                    return false;
                }
                dtTable.TableName = "Whitelist_Delete";
                ds.Tables.Add(dtTable);

                dtTable = GetData("SELECT EmailID, UserID FROM Blacklist_Delete");
                if (dtTable == null)
                {
                    return false;
                }
                dtTable.TableName = "Blacklist_Delete";
                ds.Tables.Add(dtTable);

                //Export the xml to the base installation path / whatever path is passed to CustomInit()
                mDBPath = mDBPath.ToLowerInvariant();
                // The lowercased mDBPath is stored back in the field. For "c:\app\data\pwlbl.sdf",
                // cutting at the last "data" and adding the transfers part gives
                // "c:\app\transfers\pwlbl_".
                string strXmlPath = "";
                if (string.IsNullOrEmpty(mXmlPath))
                {
                    strXmlPath = mDBPath.Substring(0, mDBPath.LastIndexOf("data"));
                    strXmlPath += @"transfers\pwlbl_";
                }
                else
                {
                    strXmlPath = mXmlPath + @"pwlbl_";
                }

                
                // The file name ends with host.domain. For host "srv1" and domain "lan" this gives
                // "pwlbl_srv1.lan.xml", and an empty domain leaves "pwlbl_srv1..xml".
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                strXmlPath += string.Format("{0}.{1}", ipGlobalProperties.HostName, ipGlobalProperties.DomainName);
                strXmlPath += ".xml";

                Trace.WriteLine("ExportPWLBL() - Xml File Path: " + strXmlPath, cmCategory);
                
                // WriteXml creates the file or overwrites it.
                ds.WriteXml(strXmlPath);

                // The flags are set only after the file has been written, so a failed write leaves
                // the deletions unmarked for the next export.
                if (!ExecuteNonQuery("UPDATE [whitelist_delete] SET [Exported] = 1 WHERE 1 = 1"))
                {
                    Trace.WriteLine("Error: ExportPWLBL() Failed - Could not set exported value to true in [whitelist_delete] table", cmCategory);
                    return false;
                }

                if (!ExecuteNonQuery("UPDATE [blacklist_delete] SET [Exported] = 1 WHERE 1 = 1"))
                {
                    Trace.WriteLine("Error: ExportPWLBL() Failed - Could not set exported value to true in [blacklist_delete] table", cmCategory);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: ExportPWLBL() Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: ExportPWLBL() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                return false;
            }

            Trace.WriteLine("ExportPWLBL() - Succeeded", cmCategory);
            return true;
        }

        /// <summary>
        /// Replaces local data with the contents of "pwlbl.xml". This name has no host suffix,
        /// unlike the export files. IDs are remapped by address and SID because the inserts assign
        /// new identities. Each statement commits on its own, so a failure partway leaves tables
        /// cleared but only partly refilled.
        /// </summary>
        public bool ImportPWLBL()
        {
            string strPath = @"";
            // The path is derived like the export path, but the fixed name pwlbl.xml is read.
            if (string.IsNullOrEmpty(mXmlPath))
            {
                strPath = mDBPath.Substring(0, mDBPath.LastIndexOf("data"));
                strPath += @"transfers\pwlbl.xml";
            }
            else
            {
                strPath = mXmlPath + @"pwlbl.xml";
            }

            Trace.WriteLine("ImportPWLBL() - Xml File Path: " + strPath, cmCategory);

            // A missing file counts as success, with nothing to import.
            if (!File.Exists(strPath))
            {
                Trace.WriteLine("ImportPWLBL() - Xml File does not exist...returning", cmCategory);
                return true;
            }

            try
            {
                DataSet ds = new DataSet();
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so the reader loads no
                // external DTDs or entities while parsing.
                xmlSettings.DtdProcessing = DtdProcessing.Prohibit;
                xmlSettings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(strPath, xmlSettings))
                {
                    ds.ReadXml(xmlReader);
                }
                Trace.WriteLine("Loaded [" + ds.Tables.Count + "] tables from the XML file", cmCategory);

                if (ds.Tables.Count == 0)
                {
                    Trace.WriteLine("No tables where loaded (PWLBL not enabled?)...returning", cmCategory);
                    return true;
                }

                // Link tables are cleared before Users and Emails, and only tables present in the
                // file are cleared.
                if (ds.Tables.Contains("Whitelist"))
                {
                    if (DeleteAllRecords("Whitelist"))
                    {
                        Trace.WriteLine("Deleted all Whitelist records", cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("Error: Could not delete Whitelist records...returning", cmCategory);
                        return false;
                    }
                }

                if (ds.Tables.Contains("Blacklist"))
                {
                    if (DeleteAllRecords("Blacklist"))
                    {
                        Trace.WriteLine("Deleted all Blacklist records", cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("Error: Could not delete Blacklist records...returning", cmCategory);
                        return false;
                    }
                }

                if (ds.Tables.Contains("Users"))
                {
                    if (DeleteAllRecords("Users"))
                    {
                        Trace.WriteLine("Deleted all Users records", cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("Error: Could not delete Users records...returning", cmCategory);
                        return false;
                    }
                }

                if (ds.Tables.Contains("Emails"))
                {
                    if (DeleteAllRecords("Emails"))
                    {
                        Trace.WriteLine("Deleted all Emails records", cmCategory);
                    }
                    else
                    {
                        Trace.WriteLine("Error: Could not delete Emails records...returning", cmCategory);
                        return false;
                    }
                }

                DataTable dtTable;
                SqlCeCommand cmd = new SqlCeCommand();

                // Column 1 of the imported Emails table is taken as the address. The export wrote
                // the table with SELECT *, so this follows the local column order. New EmailIDs
                // come from the insert.
                if (ds.Tables.Contains("Emails"))
                {
                    dtTable = ds.Tables["Emails"];
                    cmd.CommandText = "INSERT INTO [Emails] ([Emails].[EmailAddress]) VALUES(?)";
                    foreach (DataRow row in dtTable.Rows)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("emailAddress", row[1].ToString());

                        if (!ExecuteNonQuery(cmd))
                        {
                            Trace.WriteLine("Error: ImportPWLBL() - Could not insert entries to [Emails] table", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - SQL - [" + cmd.CommandText + "]", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - Email Address - [" + row[0].ToString() + "]", cmCategory);
                            return false;
                        }
                    }
                    Trace.WriteLine("ImportPWLBL() - Successfully inserted all Email Addresses", cmCategory);
                }
                else
                {
                    Trace.WriteLine("ImportPWLBL() - Skipping inserting [Email] table because it was not synchronized", cmCategory);
                }


                // Column 1 of the imported Users table is taken as the SID, and new UserIDs are
                // assigned on insert.
                if (ds.Tables.Contains("Users"))
                {
                    dtTable = ds.Tables["Users"];
                    cmd.CommandText = "INSERT INTO [Users] ([Users].[Sid]) VALUES(?)";
                    foreach (DataRow row in dtTable.Rows)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("sid", row[1].ToString());

                        if (!ExecuteNonQuery(cmd))
                        {
                            Trace.WriteLine("Error: ImportPWLBL() - Could not insert entries to [Users] table", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - SQL - [" + cmd.CommandText + "]", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - Sid - [" + row[0].ToString() + "]", cmCategory);
                            return false;
                        }
                    }
                    Trace.WriteLine("ImportPWLBL() - Successfully inserted all Users", cmCategory);
                }
                else
                {
                    Trace.WriteLine("ImportPWLBL() - Skipping inserting [Users] table because it was not synchronized", cmCategory);
                }

                int emailID;
                int userID;

                // A link table can be rebuilt only when both referenced tables are present,
                // because their old IDs are resolved through them.
                if (ds.Tables.Contains("Whitelist") && ds.Tables.Contains("Emails") && ds.Tables.Contains("Users"))
                {
                    dtTable = ds.Tables["Whitelist"];
                    DataView dvEmails = new DataView(ds.Tables["Emails"]);
                    DataView dvUsers = new DataView(ds.Tables["Users"]);

                    foreach (DataRow row in dtTable.Rows)
                    {
                        // The file's old IDs locate the address and SID in the file's own tables.
                        // Those values are then looked up again locally to get the new IDs.
                        int iTempEmailID = Convert.ToInt32(row["EmailId"].ToString());
                        int iTempUserID = Convert.ToInt32(row["UserId"].ToString());

                        dvEmails.RowFilter = "EmailID = " + iTempEmailID;
                        dvUsers.RowFilter = "UserID = " + iTempUserID;

                        cmd.CommandText = "SELECT [Emails].[EmailID] FROM [Emails] WHERE [Emails].[EmailAddress] = ?";
                        cmd.Parameters.Clear();
                        // dvEmails[0] requires the file to contain the Emails row that the link
                        // refers to.
                        cmd.Parameters.Add("EmailAddress", dvEmails[0]["EmailAddress"]);
                        // A failed or missing lookup converts null to 0, and that 0 is then
                        // inserted as the ID.
                        emailID = Convert.ToInt32(ExecuteScalar(cmd));

                        cmd.CommandText = "SELECT [Users].[UserID] FROM [Users] WHERE [Users].[Sid] = ?";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("Sid", dvUsers[0]["Sid"]);
                        userID = Convert.ToInt32(ExecuteScalar(cmd));

                        cmd.CommandText = "INSERT INTO [Whitelist] ([Whitelist].[EmailID], [Whitelist].[UserID]) VALUES (?,?)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("EmailId", emailID);
                        // The names serve only as labels. The values bind by position to EmailID
                        // and then UserID.
                        cmd.Parameters.Add("Sid", userID);

                        if (!ExecuteNonQuery(cmd))
                        {
                            Trace.WriteLine("Error: ImportPWLBL() - Could not insert entries to [Whitelist] table", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - SQL - [" + cmd.CommandText + "]", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - EmailID - [" + emailID + "]  UserID - [" + userID + "]", cmCategory);
                            return false;
                        }
                    }
                    Trace.WriteLine("ImportPWLBL() - Successfully inserted Whitelist", cmCategory);
                }
                else
                {
                    Trace.WriteLine("ImportPWLBL() - Skipping inserting [Whitelist] table because it was not synchronized", cmCategory);
                }

                // Same remapping as for Whitelist: the file's old IDs lead to the address and SID,
                // which give the new local IDs to insert.
                if (ds.Tables.Contains("Blacklist") && ds.Tables.Contains("Emails") && ds.Tables.Contains("Users"))
                {
                    dtTable = ds.Tables["Blacklist"];
                    DataView dvEmails = new DataView(ds.Tables["Emails"]);
                    DataView dvUsers = new DataView(ds.Tables["Users"]);

                    foreach (DataRow row in dtTable.Rows)
                    {
                        int iTempEmailID = Convert.ToInt32(row["EmailId"].ToString());
                        int iTempUserID = Convert.ToInt32(row["UserId"].ToString());

                        dvEmails.RowFilter = "EmailID = " + iTempEmailID;
                        dvUsers.RowFilter = "UserID = " + iTempUserID;

                        cmd.CommandText = "SELECT [Emails].[EmailID] FROM [Emails] WHERE [Emails].[EmailAddress] = ?";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("EmailAddress", dvEmails[0]["EmailAddress"]);
                        emailID = Convert.ToInt32(ExecuteScalar(cmd));

                        cmd.CommandText = "SELECT [Users].[UserID] FROM [Users] WHERE [Users].[Sid] = ?";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("Sid", dvUsers[0]["Sid"]);
                        userID = Convert.ToInt32(ExecuteScalar(cmd));

                        cmd.CommandText = "INSERT INTO [Blacklist] ([Blacklist].[EmailID], [Blacklist].[UserID]) VALUES (?,?)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("EmailId", emailID);
                        cmd.Parameters.Add("Sid", userID);

                        if (!ExecuteNonQuery(cmd))
                        {
                            Trace.WriteLine("Error: ImportPWLBL() - Could not insert entries to [Blacklist] table", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - SQL - [" + cmd.CommandText + "]", cmCategory);
                            Trace.WriteLine("Error: ImportPWLBL() - EmailID - [" + emailID + "]  UserID - [" + userID + "]", cmCategory);
                            return false;
                        }
                    }
                    Trace.WriteLine("ImportPWLBL() - Successfully inserted Blacklist", cmCategory);
                }
                else
                {
                    Trace.WriteLine("ImportPWLBL() - Skipping inserting [Blacklist] table because it was not synchronized", cmCategory);
                }

                //OK we are done with inserts
                //Lastly synchronize the delted requests

                if (!ExecuteNonQuery("DELETE FROM [Whitelist_delete] WHERE [Whitelist_delete].[Exported] = 1"))
                {
                    Trace.WriteLine("Error: ImportPWLBL() - Could not delete entries from [Whitelist_delete] table", cmCategory);
                    return false;
                }
                Trace.WriteLine("ImportPWLBL() - Successfully deleted exported records from [Whitelist_delete] ", cmCategory);

                // Rows flagged Exported = 1 were written by ExportPWLBL, so they are removed from
                // both delete logs after the import. Rows logged since that export still have
                // Exported 0 and wait for the next export.
                if (!ExecuteNonQuery("DELETE FROM [Blacklist_delete] WHERE [Blacklist_delete].[Exported] = 1"))
                {
                    Trace.WriteLine("Error: ImportPWLBL() - Could not delete entries from [Blacklist_delete] table", cmCategory);
                    return false;
                }
                Trace.WriteLine("ImportPWLBL() - Successfully deleted exported records from [Blacklist_delete] ", cmCategory);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: ImportPWLBL() Failed - Error Message: " + ex.Message, cmCategory);
                Trace.WriteLine("Error: ImportPWLBL() Failed - Stack Trace: " + ex.StackTrace, cmCategory);
                return false;
            }

            Trace.WriteLine("ImportPWLBL() - Succeeded", cmCategory);
            return true;
        }

        /// <summary>
        /// Hands the directory and this instance's listener to CMergePWLBL.StartMerge and returns
        /// true whatever the merge does.
        /// </summary>
        public bool MergePWLBL(string virtualDirectory)
        {
            Trace.WriteLine("Virtual Directory: " + virtualDirectory, cmCategory);
            //Download the files and merge
            CMergePWLBL mergePWLBL = new CMergePWLBL();
            mergePWLBL.StartMerge(virtualDirectory, mTracer);

            Trace.WriteLine("MergePWLBL() - Succeeded", cmCategory);
            return true;
        }

        /// <summary>
        /// WHERE 1 = 1 matches every row. The table name is concatenated into the statement, and
        /// the callers shown pass only fixed table names.
        /// </summary>
        private bool DeleteAllRecords(string tableName)
        {
            return ExecuteNonQuery("DELETE FROM [" + tableName + "] WHERE 1 = 1");
        }

        /// <summary>
        /// Lists the SIDs of all users. It returns null when the connection cannot be opened.
        /// </summary>
        public List<string> GetAllSIDs()
        {
            List<string> sids = new List<string>();
            if (!OpenConn())
            {
                return null;
            }

            using (SqlCeCommand cmd = new SqlCeCommand("SELECT [Sid] FROM [Users]", mConnection))
            {
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sids.Add(reader[0].ToString());
                    }
                }
            }
            CloseConn();
            return sids;
        }

        /// <summary>
        /// GROUP BY gives one row per SID that has at least one whitelist entry. The paged
        /// dictionary query iterates over this list.
        /// </summary>
        public List<string> GetWhitelistSIDs()
        {
            List<string> sids = new List<string>();
            if (!OpenConn())
            {
                return null;
            }

            string strSql = "SELECT [sid] FROM [users], [whitelist] where [users].[userid] = [whitelist].[userid] group by [sid]";
            using (SqlCeCommand cmd = new SqlCeCommand(strSql, mConnection))
            {
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sids.Add(reader[0].ToString());
                    }
                }
            }
            CloseConn();
            return sids;
        }

        /// <summary>
        /// GROUP BY gives one row per SID that has at least one blacklist entry. The result is null
        /// when the connection cannot be opened.
        /// </summary>
        public List<string> GetBlacklistSIDs()
        {
            List<string> sids = new List<string>();
            if (!OpenConn())
            {
                return null;
            }

            string strSql = "SELECT [sid] FROM [users], [blacklist] where [users].[userid] = [blacklist].[userid] group by [sid]";
            using (SqlCeCommand cmd = new SqlCeCommand(strSql, mConnection))
            {
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sids.Add(reader[0].ToString());
                    }
                }
            }
            CloseConn();
            return sids;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Turns each stored entry into a regex through EscapeRegex and reports true on the first
        /// one that matches. Because the pattern is anchored, it must match the whole address, and
        /// the match is case-sensitive.
        /// </summary>
        private bool IsEmailWildCarded(DataTable dtWildCards, string sid, string emailToCheck)
        {
            Trace.WriteLine("Checking if email [" + emailToCheck + "] is wild carded...", cmCategory);

            foreach (DataRow row in dtWildCards.Rows)
            {
                Regex regEx = new Regex(EscapeRegex(row[0].ToString()));
                if (regEx.Matches(emailToCheck).Count > 0)
                {
                    Trace.WriteLine("Email to Check: [" + emailToCheck + "] is WILD CARD by user: [" + sid + "] with the regex [" + row[0].ToString() + "]", cmCategory);
                    return true;
                }
            }

            return false;
        }

        private string EscapeRegex(string regexPattern)
        {
            string pat = "";
            string bannedRegexChars = ".+/\\()][}{#";
            char c;
            foreach (char t in regexPattern)
            {
                c = t;
                if (bannedRegexChars.Contains(c.ToString()))
                {
                    pat += "\\";
                }
                pat += c;
            }
            // Escaping runs before these replacements, so the dots they add are left unescaped and
            // keep their wildcard meaning.
            pat = pat.Replace("*", ".*");
            pat = pat.Replace("?", ".");
            pat = "^" + pat + "$";
            return pat;
        }
        #endregion

        #region IRemotingComponent Implementation

        /// <summary>
        /// The preset path makes Init skip the registry lookup and its "data\" normalisation, so
        /// ConfigDir must end with a separator for GetDbPath's plain concatenation.
        /// </summary>
        public bool Init(string ConfigDir)
        {
            mInstallationPath = ConfigDir;
            return this.Init();
        }

        /// <summary>
        /// Delegates to Uninit.
        /// </summary>
        public void UnInit()
        {
            this.Uninit();
        }

        /// <summary>
        /// A null lease gives this remoting object an unlimited lifetime, so it is not disconnected
        /// between calls.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// When true, single, list and whole-list deletions also record their pairs in
        /// Whitelist_Delete or Blacklist_Delete for ExportPWLBL. The constructor sets it to false.
        /// </summary>
        public bool IsSyncAgentEnabled { get; set; }

        #endregion
	}
}
