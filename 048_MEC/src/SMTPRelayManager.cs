/*
 * Decides from registry settings whether a local SMTP relay executable should be supervised. If it
 * should, this service plugin keeps the relay's INI configuration in place and starts, stops and
 * reports on the process. Init reads an INI file that names a registry key, then takes the relay's
 * working directory and the local-SMTP flag from that key. It then checks for the executable and
 * INI and launches a background monitor thread on an SMTPRelayManagerThread worker. Start
 * regenerates the INI through a remoting helper and then starts the process under a shared writer
 * lock; Stop and Pause stop it under the same lock, and the status query takes a reader lock. The
 * lock and stop event are shared with the monitor worker, and Start, Stop and Pause return early
 * unless Init has found local SMTP enabled.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;
using System.Runtime.Serialization;
using ML.Svc;
using MEC.Configuration.Base;
using MailEssentials.Logger;
using Microsoft.Win32;

namespace MEC
{
    /// <summary>
    /// Serializable so its path and flag fields persist; the thread, lock, event and host are
    /// excluded and must be rebuilt or supplied again after deserialization.
    /// </summary>
    [Serializable]
    public class SMTPRelayManager : ISMTPRelayManager, IServicePlugin
    {
        /// <summary>
        /// Supplied by Init and used by every catch block to report exceptions, so the other public
        /// methods expect Init to have run first.
        /// </summary>
        [NonSerialized]
        protected IServiceHost _host;
        /// <summary>
        /// Background thread running the worker's MonitorProcessWorker; Init and Start check
        /// IsAlive so they do not start a second one while it runs.
        /// </summary>
        [NonSerialized]
        protected Thread _monitorThread;
        /// <summary>
        /// Worker that starts, stops and monitors the process; it is constructed with this
        /// instance's lock, stop event, host and paths.
        /// </summary>
        [NonSerialized]
        protected SMTPRelayManagerThread _smtpRelayManagerThread;
        /// <summary>
        /// Serializes process start and stop between this class and the monitor worker. Callers
        /// here wait up to five seconds, and ReaderWriterLock throws ApplicationException on
        /// timeout, which each caller's catch block turns into a logged failure.
        /// </summary>
        [NonSerialized]
        protected ReaderWriterLock _processLock = new ReaderWriterLock();
        /// <summary>
        /// Starts unsignalled; Stop sets it for the monitor worker, and Init and Start reset it so
        /// a newly started monitor does not see an old stop signal.
        /// </summary>
        [NonSerialized]
        protected ManualResetEvent _stopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Full path of the relay executable, built in both places as the working directory joined
        /// with smtprelay.exe.
        /// </summary>
        protected string _smtpRelayExePath = string.Empty;
        /// <summary>
        /// Set from the registry 'path' value plus a smtprelay subfolder; it stays empty when no
        /// key or value is found, and the file paths derived from it are then relative.
        /// </summary>
        protected string _smtpRelayWorkDir = string.Empty;
        /// <summary>
        /// Set only by ValidateAndReportConfigurationStatus during Init; Start and the status query
        /// rely on this value without checking the file again.
        /// </summary>
        protected bool _smtpRelayExeAvailable = false;
        /// <summary>
        /// True once an INI is known to exist or has been written; set by the validation step and
        /// by each method that writes the INI.
        /// </summary>
        protected bool _smtpRelayConfigAvailable = false;
        /// <summary>
        /// Master switch read by Start, Stop and Pause; false by default and after any registry
        /// read failure, and set true only by a positive use_local_smtp value.
        /// </summary>
        protected bool _isUsingLocalSMTP = false;

        /// <summary>
        /// File name looked up in three install locations by ReadRegistryKeyFromIni.
        /// </summary>
        private const string REGKEY_INIFILE = "registrykey.ini";
        
        /// <summary>
        /// Category string passed to Trace.WriteLine and to the host's exception log.
        /// </summary>
        private const string _cat = "SMTPRelayManager";

        public string GetPluginName()
        {
            return "MEC.SMTPRelayManager";
        }

        /// <summary>
        /// Runs after deserialization, where field initializers do not run. The lock and event are
        /// recreated so later calls find them set. The thread fields stay null, which is why Start
        /// builds the worker again when it is missing.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _processLock = new ReaderWriterLock();
            _stopEvent = new ManualResetEvent(false);
            
            // Assigns the static logger through reflection only when it is null; normally its
            // static initializer has already set it.
            if (SMTPRelayManager.Log == null)
            {
                typeof(SMTPRelayManager).GetField("Log", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    ?.SetValue(null, LogManager.GetLogger(_cat));
            }
            
            Trace.WriteLine("SMTPRelayManager was deserialized, non-serializable fields reinitialized", _cat);
        }

        /// <summary>
        /// Static, so one logger is shared by all instances and is not part of any instance's
        /// serialized state.
        /// </summary>
        [NonSerialized]
        private static readonly ILoggerEx Log = LogManager.GetLogger("SMTPRelayManager");

        /// <summary>
        /// Detects the local-SMTP setting. When it is enabled, prepares the working directory and
        /// INI and launches the monitor thread. Returns true even when an exception occurs, after
        /// reporting it to the host, so plugin loading continues.
        /// </summary>
        public bool Init(IServiceHost host)
        {
            _host = host;
            
            try
            {
                // Clears a stop signal left by an earlier Stop; any failure here is ignored so
                // detection still runs.
                try
                {
                    _stopEvent.Reset();
                }
                catch { }
                
                // Must run before the executable path is built, because it fills in the working
                // directory and the local-SMTP flag.
                CheckifUsingLocalSMTP();
                
                if (!_isUsingLocalSMTP)
                {
                    Log.Info("SMTP Relay Manager nothing to do - system is not using local smtp");
                    // Returning here leaves _smtpRelayManagerThread null; Start checks the same
                    // flag and returns before using it.
                    return true;
                }
                
                _smtpRelayExePath = Path.Combine(_smtpRelayWorkDir, "smtprelay.exe");
                Trace.WriteLine("SMTP Relay executable path: " + _smtpRelayExePath, _cat);

                // Also tries to create a missing working directory, so the default INI below has a
                // folder to be written to.
                ValidateAndReportConfigurationStatus();
                if (!_smtpRelayConfigAvailable)
                {
                    // Writes a default only when validation found no INI; an existing file is left
                    // as it is.
                    TryCreateDefaultConfigFile();
                }
                
                // A new worker is built on every Init; if an older monitor thread is still alive,
                // it keeps running the MonitorProcessWorker of the worker it was started with.
                _smtpRelayManagerThread = new SMTPRelayManagerThread(
                    this, _processLock, _stopEvent, _host,
                    _smtpRelayExePath, _smtpRelayWorkDir);

                if (_monitorThread == null || !_monitorThread.IsAlive)
                {
                    _monitorThread = new Thread(_smtpRelayManagerThread.MonitorProcessWorker);
                    // A background thread does not keep the process alive at shutdown.
                    _monitorThread.IsBackground = true;
                    _monitorThread.Start();
                }
                else
                {
                    Log.Warn("SMTP Relay monitor thread already running; will not start a second instance");
                }
                
                Trace.WriteLine("SMTP Relay Manager initialized successfully", _cat);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to initialize SMTP Relay Manager: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.InitializationFailed, ex));
                return true;
            }
        }

        /// <summary>
        /// Regenerates the INI and starts the relay process. Returns false only when an exception
        /// escapes, for example when the writer lock is not granted in time.
        /// </summary>
        public bool Start()
        {
            try
            {
                Trace.WriteLine("Starting SMTP Relay Manager...", _cat);
                Log.Info("Starting SMTP Relay Manager");
                
                if (!_isUsingLocalSMTP)
                {
                    Log.Info("SMTP Relay Manager not starting - system is not in user mode");
                    return true;
                }
                
                try
                {
                    _stopEvent.Reset();
                }
                catch { }

                // Covers a deserialized instance, whose worker field is null; the path is rebuilt
                // from the persisted working directory.
                if (_smtpRelayManagerThread == null)
                {
                    _smtpRelayExePath = Path.Combine(_smtpRelayWorkDir, "smtprelay.exe");
                    _smtpRelayManagerThread = new SMTPRelayManagerThread(
                        this, _processLock, _stopEvent, _host,
                        _smtpRelayExePath, _smtpRelayWorkDir);
                }

                if (_monitorThread == null || !_monitorThread.IsAlive)
                {
                    _monitorThread = new Thread(_smtpRelayManagerThread.MonitorProcessWorker);
                    _monitorThread.IsBackground = true;
                    _monitorThread.Start();
                }
                // Runs before the process start so the relay reads the freshly generated or
                // imported INI.
                GenerateIniFromDatabase();

                // Uses the flag recorded during Init; when it is false, no start is attempted
                // here.
                if (_smtpRelayExeAvailable)
                {
                    // Held across the start call so the monitor worker cannot start or stop the
                    // process at the same moment. If the lock is not granted within five seconds,
                    // the exception skips the start and Start returns false.
                    _processLock.AcquireWriterLock(TimeSpan.FromSeconds(5));
                    try
                    {
                        // A false result is only logged; Start still returns true.
                        if (_smtpRelayManagerThread.StartSMTPRelayProcess())
                        {
                            Log.Info("SMTP Relay process started successfully");
                        }
                        else
                        {
                            Log.Warn("Failed to start SMTP Relay process - monitoring thread will attempt to start it");
                        }
                    }
                    finally
                    {
                        _processLock.ReleaseWriterLock();
                    }
                }
                else
                {
                    Log.Warn("SMTP Relay executable not available - monitoring thread will check periodically");
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to start SMTP Relay Manager: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.StartFailed, ex));
                return false;
            }
        }

        /// <summary>
        /// Sets the stop event before stopping the process under the writer lock, so the worker
        /// already has the signal when the process exits. It then waits for the monitor thread.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (!_isUsingLocalSMTP)
                {
                    Log.Info("SMTP Relay Manager nothing to stop - system is not in user mode");
                    return;
                }
                
                Trace.WriteLine("Stopping SMTP Relay Manager...", _cat);
                Log.Info("Stopping SMTP Relay Manager");

                _stopEvent.Set();

                _processLock.AcquireWriterLock(TimeSpan.FromSeconds(5));
                try
                {
                    // Null-conditional because Init may have returned before creating the worker.
                    _smtpRelayManagerThread?.StopSMTPRelayProcess();
                }
                finally
                {
                    _processLock.ReleaseWriterLock();
                }

                if (_monitorThread != null && _monitorThread.IsAlive)
                {
                    // Waits up to five seconds for the worker to finish on its own before Abort is
                    // used. If the lock above timed out, its exception has already jumped to the
                    // catch, and this wait is skipped.
                    _monitorThread.Join(5000);
                    if (_monitorThread.IsAlive)
                    {
                        _monitorThread.Abort();
                    }
                }
                
                Trace.WriteLine("SMTP Relay Manager stopped", _cat);
                Log.Info("SMTP Relay Manager stopped");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to stop SMTP Relay Manager: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.StopFailed, ex));
            }
        }

        /// <summary>
        /// Stops the relay process under the writer lock. Unlike Stop, it leaves the stop event
        /// unset and the monitor thread running.
        /// </summary>
        public void Pause()
        {
            try
            {
                Trace.WriteLine("Pausing SMTP Relay Manager...", _cat);
                Log.Info("Pausing SMTP Relay Manager");
                
                if (!_isUsingLocalSMTP)
                {
                    Log.Info("SMTP Relay Manager not pausing - system is not in user mode");
                    return;
                }

                _processLock.AcquireWriterLock(TimeSpan.FromSeconds(5));
                try
                {
                    _smtpRelayManagerThread.StopSMTPRelayProcess();
                }
                finally
                {
                    _processLock.ReleaseWriterLock();
                }
                
                Trace.WriteLine("SMTP Relay Manager paused", _cat);
                Log.Info("SMTP Relay Manager paused");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to pause SMTP Relay Manager: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.PauseFailed, ex));
            }
        }

        /// <summary>
        /// Returns the INI text, or a message string when the file is missing or unreadable, so
        /// callers always receive text and never null.
        /// </summary>
        public string ReadSMTPRelayConfig()
        {
            try
            {
                string iniPath = Path.Combine(_smtpRelayWorkDir, "smtprelay.ini");
                
                if (File.Exists(iniPath))
                {
                    return File.ReadAllText(iniPath);
                }
                else
                {
                    return "Configuration file not found";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to read SMTP Relay configuration: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.ConfigReadFailed, ex));
                return "Error reading configuration: " + ex.Message;
            }
        }

        /// <summary>
        /// Replaces the whole INI with the given text; File.WriteAllText without an encoding writes
        /// UTF-8 without a byte-order mark. The method marks the config available but does not
        /// restart the running process itself.
        /// </summary>
        public bool WriteSMTPRelayConfig(string config)
        {
            try
            {
                string iniPath = Path.Combine(_smtpRelayWorkDir, "smtprelay.ini");
                File.WriteAllText(iniPath, config);
                
                _smtpRelayConfigAvailable = true;
                Trace.WriteLine("SMTP Relay configuration updated", _cat);
                Log.Info("SMTP Relay configuration updated");
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to write SMTP Relay configuration: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.ConfigWriteFailed, ex));
                return false;
            }
        }

        /// <summary>
        /// Builds a one-line status string. The availability flags are checked first; then, under a
        /// reader lock, the running process is located and its identity checked before its memory
        /// and responsiveness are reported.
        /// </summary>
        public string GetSMTPRelayStatus()
        {
            try
            {
                if (!_smtpRelayExeAvailable)
                {
                    return "SMTP Relay executable not available";
                }

                if (!_smtpRelayConfigAvailable)
                {
                    return "SMTP Relay configuration file not available";
                }

                // A reader lock lets status queries run alongside each other while excluding a
                // start or stop in progress.
                _processLock.AcquireReaderLock(TimeSpan.FromSeconds(5));
                try
                {
                    // The using statement covers the whole if/else that follows, so the Process
                    // handle is disposed on every return path.
                    using (Process process = Utils.FindSMTPRelayProcess(_smtpRelayExePath, _smtpRelayWorkDir))
                    
                    if (process != null && !process.HasExited)
                    {
                        bool isVerified = false;
                        string processPath = string.Empty;
                        
                        // Reading MainModule of another process can throw, for example when access
                        // is denied or the bitness differs; the empty path then selects the
                        // name-based check below.
                        try
                        {
                            if (process.MainModule != null)
                            {
                                processPath = process.MainModule.FileName;
                            }
                            else
                            {
                                processPath = string.Empty;
                            }
                        }
                        catch
                        {
                            processPath = string.Empty;
                        }
                        
                        if (!string.IsNullOrEmpty(processPath))
                        {
                            // Matches either the configured path exactly, ignoring case, or any
                            // path containing smtprelay.exe; for D:\app\smtprelay\smtprelay.exe
                            // both tests pass.
                            isVerified = processPath.Equals(_smtpRelayExePath, StringComparison.OrdinalIgnoreCase) ||
                                        processPath.ToLowerInvariant().Contains("smtprelay.exe");
                        }
                        else
                        {
                            // Without a path, ProcessName is compared with the configured file
                            // name minus its extension, so a process named smtprelay matches an
                            // exe path ending in smtprelay.exe.
                            isVerified = process.ProcessName.Equals(
                                Path.GetFileNameWithoutExtension(_smtpRelayExePath),
                                StringComparison.OrdinalIgnoreCase);
                        }
                        
                        if (isVerified)
                        {
                            double memUsage = Utils.GetProcessMemoryUsageMB(process);
                            bool isResponsive = Utils.IsProcessResponsive(process);
                            
                            // F2 formats memory to two decimals, so 12.3456 MB shows as 12.35 MB.
                            string status = $"SMTP Relay process is running (PID: {process.Id}, " +
                                            $"Memory: {memUsage:F2} MB, Responsive: {isResponsive})";
                            
                            if (!string.IsNullOrEmpty(processPath))
                            {
                                status += $" - Path: {processPath}";
                            }
                            
                            return status;
                        }
                        else
                        {
                            Log.Warn($"Found process with PID {process.Id} that might be SMTP Relay but couldn't verify identity");
                            return "Found a potential SMTP Relay process but couldn't confirm its identity";
                        }
                    }
                    else
                    {
                        return "SMTP Relay process is not running";
                    }
                }
                finally
                {
                    _processLock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to get SMTP Relay status: " + ex.Message, _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.StatusCheckFailed, ex));
                return "Error checking SMTP Relay status: " + ex.Message;
            }
        }
        
        /// <summary>
        /// Called from Init after the exe path is set. Records whether the executable and INI exist
        /// and logs each result, creating a missing working directory along the way. A failed
        /// CreateDirectory is only logged, and the File.Exists checks that follow then report
        /// false.
        /// </summary>
        private void ValidateAndReportConfigurationStatus()
        {
            if (!Directory.Exists(_smtpRelayWorkDir))
            {
                Trace.WriteLine("WARNING: SMTP Relay working directory not found: " + _smtpRelayWorkDir, _cat);
                Log.Warn("SMTP Relay working directory not found: " + _smtpRelayWorkDir);
                
                try
                {
                    Directory.CreateDirectory(_smtpRelayWorkDir);
                    Trace.WriteLine("Created SMTP Relay working directory: " + _smtpRelayWorkDir, _cat);
                    Log.Info("Created SMTP Relay working directory: " + _smtpRelayWorkDir);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR: Could not create working directory: " + ex.Message, _cat);
                    Log.Error("Could not create working directory: " + ex.Message);
                }
            }
            
            _smtpRelayExeAvailable = File.Exists(_smtpRelayExePath);
            if (!_smtpRelayExeAvailable)
            {
                Trace.WriteLine("WARNING: SMTP Relay executable not found: " + _smtpRelayExePath, _cat);
                Log.Warn("SMTP Relay executable not found: " + _smtpRelayExePath);
            }
            else
            {
                Trace.WriteLine("SMTP Relay executable found: " + _smtpRelayExePath, _cat);
                Log.Info("SMTP Relay executable found: " + _smtpRelayExePath);
            }
            
            string iniPath = Path.Combine(_smtpRelayWorkDir, "smtprelay.ini");
            _smtpRelayConfigAvailable = File.Exists(iniPath);
            if (!_smtpRelayConfigAvailable)
            {
                Trace.WriteLine("WARNING: SMTP Relay configuration file not found: " + iniPath, _cat);
                Log.Warn("SMTP Relay configuration file not found: " + iniPath);
            }
            else
            {
                Trace.WriteLine("SMTP Relay configuration file found: " + iniPath, _cat);
                Log.Info("SMTP Relay configuration file found: " + iniPath);
            }
        }
        /// <summary>
        /// Writes a fixed default INI that listens on loopback port 25 for IPv4 and IPv6, but only
        /// when no INI exists. Failures are logged and leave the config flag unchanged.
        /// </summary>
        private void TryCreateDefaultConfigFile()
        {
            try
            {
                string iniPath = Path.Combine(_smtpRelayWorkDir, "smtprelay.ini");
                
                if (File.Exists(iniPath))
                {
                    return;
                }

                Trace.WriteLine("Creating default SMTP Relay configuration file: " + iniPath, _cat);
                Log.Info("Creating default SMTP Relay configuration file: " + iniPath);

                string defaultIni =
                    "; smtprelay configuration\r\n" +
                    "; Created by SMTP Relay Manager because no INI existed yet.\r\n" +
                    "; You can change these settings via the SMTP Configuration Utility.\r\n" +
                    "\r\n" +
                    "hostname = localhost.localdomain\r\n" +
                    "listen = 127.0.0.1:25 [::1]:25\r\n" +
                    "log_level = info\r\n";
                // Passing false omits the UTF-8 byte-order mark from the file.
                UTF8Encoding enc = new UTF8Encoding(false);
                File.WriteAllText(iniPath, defaultIni, enc);

                _smtpRelayConfigAvailable = true;
                Trace.WriteLine("Created default SMTP Relay configuration file", _cat);
                Log.Info("Created default SMTP Relay configuration file with sample settings");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to create default configuration file: " + ex.Message, _cat);
                Log.Error("Failed to create default configuration file: " + ex.Message);
            }
        }
        /// <summary>
        /// Used only by GenerateIniFromDatabase when generation reports an error and no INI exists,
        /// so the relay still has a configuration; an existing file is never replaced.
        /// </summary>
        private void EnsureMinimalIniExists(string iniPath)
        {
            try
            {
                if (File.Exists(iniPath))
                {
                    return;
                }

                string minimalIni =
                    "; smtprelay configuration\r\n" +
                    "; Created as a fallback because INI generation failed and no INI existed.\r\n" +
                    "\r\n" +
                    "hostname = localhost.localdomain\r\n" +
                    "listen = 127.0.0.1:25 [::1]:25\r\n" +
                    "log_level = info\r\n";

                UTF8Encoding enc = new UTF8Encoding(false);
                File.WriteAllText(iniPath, minimalIni, enc);
                _smtpRelayConfigAvailable = true;

                Log.Warn("Created minimal fallback smtprelay.ini at: " + iniPath);
                Trace.WriteLine("Created minimal fallback smtprelay.ini at: " + iniPath, _cat);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to create minimal fallback smtprelay.ini: " + ex.Message);
                Trace.WriteLine("WARNING: Failed to create minimal fallback smtprelay.ini: " + ex.ToString(), _cat);
            }
        }

        /// <summary>
        /// Takes the working directory and the local-SMTP flag from HKLM, trying the 64-bit
        /// registry view and then the 32-bit one. The key path comes from the INI; that key's
        /// 'path' value gives the working directory, and its Config subkey holds modexch and
        /// use_local_smtp.
        /// </summary>
        private void CheckifUsingLocalSMTP()
        {
            try
            {
                string registryKey = ReadRegistryKeyFromIni();
                
                // An empty key name from the INI skips all registry reads, leaving the flag false
                // and the working directory empty.
                if (!string.IsNullOrEmpty(registryKey))
                {
                    // Path.Combine joins registry path parts here, so a key of SOFTWARE\X gives
                    // SOFTWARE\X\Config.
                    string modExchKeyPath = Path.Combine(registryKey, "Config");

                    RegistryView[] views = { RegistryView.Registry64, RegistryView.Registry32 };

                    // The loop moves on to the 32-bit view when the 64-bit view lacks
                    // use_local_smtp or holds an unparseable value. A 'path' value found in the
                    // 32-bit view then replaces the working directory taken from the 64-bit view.
                    foreach (RegistryView view in views)
                    {
                        using (RegistryKey baseKey = RegistryKey.OpenBaseKey(
                            RegistryHive.LocalMachine, view))
                        {
                            using (RegistryKey key = baseKey.OpenSubKey(registryKey))
                            {
                                if (key != null)
                                {
                                    Trace.WriteLine("Registry path: " + registryKey + " (view: " + view + ")", _cat);
                                    Log.Info("Registry path: " + registryKey + " (view: " + view + ")");

                                    object pathObj = key.GetValue("path");
                                    if (pathObj != null)
                                    {
                                        _smtpRelayWorkDir = Path.Combine(pathObj.ToString(), "smtprelay");
                                        Trace.WriteLine("SMTP Relay working directory: " + _smtpRelayWorkDir, _cat);
                                    }
                                }
                            }
                            
                            using (RegistryKey modExchKey = baseKey.OpenSubKey(modExchKeyPath))
                            {
                                if (modExchKey != null)
                                {
                                    object modexchValue = modExchKey.GetValue("modexch");
                                    if (modexchValue != null)
                                    {
                                        // A non-numeric modexch string makes Convert.ToInt32
                                        // throw, and the outer catch then sets the flag false.
                                        int modexchInt = Convert.ToInt32(modexchValue);
                                        Trace.WriteLine("modexch value from registry: " + modexchInt, _cat);
                                        Log.Info("Exchange mode detected: " + modexchInt);

                                        // A modexch of 3 or more ends the whole check with the
                                        // flag false, without reading use_local_smtp or the other
                                        // view; 2 falls through, 3 returns.
                                        if (modexchInt >= 3)
                                        {
                                            _isUsingLocalSMTP = false;
                                            Trace.WriteLine("Exchange detected (modexch=" + modexchInt + "), SMTP relay disabled", _cat);
                                            Log.Info("Exchange detected (modexch=" + modexchInt + "), SMTP relay will not start");
                                            return;
                                        }
                                    }
                                    
                                    object value = modExchKey.GetValue("use_local_smtp");
                                    if (value != null)
                                    {
                                        int intValue;
                                        if (!TryParseRegistryInt(value, out intValue))
                                        {
                                            Trace.WriteLine("WARNING: Could not parse use_local_smtp value '" + value + "' (type: " + value.GetType().FullName + ")", _cat);
                                            Log.Warn("Could not parse use_local_smtp value '" + value + "' (type: " + value.GetType().FullName + "), assuming not in user mode");
                                            // Skips to the next view rather than ending the check.
                                            continue;
                                        }
                                        // Any positive value enables management, while 0 or a
                                        // negative value disables it; the loop stops at the first
                                        // view that holds a parseable value.
                                        _isUsingLocalSMTP = intValue > 0;
                                        Trace.WriteLine("Using local SMTP value from registry: " + intValue + " (view: " + view + ")", _cat);
                                        Log.Info("System operating in user mode: " + _isUsingLocalSMTP);
                                        break;
                                    }
                                    else
                                    {
                                        Trace.WriteLine("Registry value 'use_local_smtp' not found (view: " + view + ")", _cat);
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine("Registry key not found: " + modExchKeyPath + " (view: " + view + ")", _cat);
                                    Log.Warn("Registry key not found: " + modExchKeyPath + " (view: " + view + ")");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to check user mode: " + ex.Message, _cat);
                Log.Error("Failed to check user mode: " + ex.Message);
                _isUsingLocalSMTP = false;
            }
        }

        /// <summary>
        /// Converts a registry value of a common type to an int and returns false instead of
        /// throwing. Numeric types are cast and booleans map to 1 or 0. Strings are trimmed and
        /// stripped of leading '#' marks, then parsed as an integer or a boolean: "# 5" yields 5,
        /// "True" yields 1, and "abc" returns false.
        /// </summary>
        private static bool TryParseRegistryInt(object registryValue, out int value)
        {
            value = 0;
            if (registryValue == null) return false;
            try
            {
                if (registryValue is int) { value = (int)registryValue; return true; }
                if (registryValue is long) { value = (int)(long)registryValue; return true; }
                if (registryValue is short) { value = (short)registryValue; return true; }
                if (registryValue is byte) { value = (byte)registryValue; return true; }
                if (registryValue is bool) { value = ((bool)registryValue) ? 1 : 0; return true; }
                
                // Other types fall back to ToString; a string array, for example, becomes its type
                // name, which then fails both parses.
                string s = registryValue as string ?? registryValue.ToString();
                if (string.IsNullOrWhiteSpace(s)) return false;
                
                s = s.Trim();
                // Removes any number of leading '#' characters along with spaces after them, so
                // "## 1" becomes "1".
                while (s.Length > 0 && s[0] == '#')
                    s = s.Substring(1).TrimStart();
                
                if (Int32.TryParse(s, out value)) return true;
                
                bool b;
                if (Boolean.TryParse(s, out b)) { value = b ? 1 : 0; return true; }
                return false;
            }
            catch { return false; }
        }
                
        /// <summary>
        /// Uses the first existing INI among the application base directory and two Program Files
        /// folders and returns the suitekey value from its [registrykey] section. Returns an empty
        /// string when the file, section or key is missing or reading fails.
        /// </summary>
        private string ReadRegistryKeyFromIni()
        {
            try
            {
                string[] possibleIniLocations = new string[]
                {
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, REGKEY_INIFILE),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), 
                        "LANDETRO", "MailEssentials", REGKEY_INIFILE),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 
                        "LANDETRO", "MailEssentials", REGKEY_INIFILE)
                };

                string iniPath = null;
                foreach (string path in possibleIniLocations)
                {
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        iniPath = path;
                        break;
                    }
                }
                
                if (string.IsNullOrEmpty(iniPath))
                {
                    Trace.WriteLine("Registry key ini file not found in any expected location", _cat);
                    return string.Empty;
                }

                string[] lines = File.ReadAllLines(iniPath);
                string currentSection = string.Empty;

                foreach (string line in lines)
                {
                    string trimmedLine = line.Trim();
                    
                    // Section names match case-insensitively, so [RegistryKey] also counts; lines
                    // before the first header are ignored because the section starts empty.
                    if (trimmedLine.StartsWith("[") && trimmedLine.EndsWith("]"))
                    {
                        currentSection = trimmedLine.Substring(1, trimmedLine.Length - 2);
                    }
                    else if (currentSection.Equals("registrykey", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only lines with exactly one '=' are used, so a value that itself
                        // contains '=' is skipped, as are lines with no '=' at all.
                        string[] parts = trimmedLine.Split('=');
                        if (parts.Length == 2)
                        {
                            string key = parts[0].Trim();
                            string value = parts[1].Trim();
                            
                            if (key.Equals("suitekey", StringComparison.OrdinalIgnoreCase))
                            {
                                Trace.WriteLine("Registry key from ini file (" + iniPath + "): " + value, _cat);
                                // The first suitekey in the section is returned; any later
                                // duplicate is never read.
                                return value;
                            }
                        }
                    }
                }

                Trace.WriteLine("Registry key 'suitekey' not found in ini file: " + iniPath, _cat);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to read registry key from ini file: " + ex.Message, _cat);
            }
            return string.Empty;
        }
        /// <summary>
        /// Asks the remoting helper to write smtprelay.ini from the database. An existing INI is
        /// first imported into an empty database so its settings carry over. Failures fall back to
        /// the existing INI or a minimal one, and exceptions are caught here, so Start is never
        /// interrupted by this step.
        /// </summary>
        private void GenerateIniFromDatabase()
        {
            try
            {
                string iniPath = Path.Combine(_smtpRelayWorkDir, "smtprelay.ini");
                
                Log.Info("Attempting to generate smtprelay.ini from database configuration");
                Trace.WriteLine("Generating INI from database: " + iniPath, _cat);
                
                RemotingActivator activator = new RemotingActivator();
                // A failure to obtain the helper goes to the outer catch, which reports it but
                // creates no fallback INI.
                IRemotingHelper helper = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));
                try
                {
                    // Import happens only when an INI exists and the database returns no SMTP
                    // settings; when settings are present, generation uses them as they are.
                    if (File.Exists(iniPath))
                    {
                        Hashtable dbCfg = helper.GetSmtpRelayConfig();
                        if (dbCfg == null || dbCfg.Count == 0)
                        {
                            Log.Info("Existing smtprelay.ini found and SMTP DB config is empty; importing INI configuration into database before generation");
                            Trace.WriteLine("INI exists and DB empty; importing INI → DB: " + iniPath, _cat);
                            Hashtable importRes = helper.ImportSmtpConfigFromIni(iniPath, "MergeIniPriority");
                            // Success is read only when it is present as a bool; any other reply
                            // is passed over without logging.
                            if (importRes != null && importRes.ContainsKey("Success") && importRes["Success"] is bool)
                            {
                                bool ok = (bool)importRes["Success"];
                                string msg = importRes.ContainsKey("Message") ? (importRes["Message"] ?? "").ToString() : "";
                                if (ok)
                                {
                                    Log.Info("INI import completed successfully: " + msg);
                                    Trace.WriteLine("INI import completed successfully: " + msg, _cat);
                                }
                                else
                                {
                                    Log.Warn("INI import reported failure; will continue with best-effort generation: " + msg);
                                    Trace.WriteLine("WARNING: INI import reported failure: " + msg, _cat);
                                }
                            }
                        }
                    }
                }
                catch (Exception importEx)
                {
                    // Import errors are contained here so generation still runs.
                    Log.Warn("INI → DB import attempt failed; continuing with generation: " + importEx.Message);
                    Trace.WriteLine("WARNING: INI → DB import attempt failed: " + importEx.ToString(), _cat);
                }
                // The helper signals failure with a result string starting with ERROR rather than
                // by throwing.
                string result = helper.GenerateSmtpIniFile(iniPath);
                
                if (result.StartsWith("ERROR"))
                {
                    Log.Warn("Failed to generate INI from database, will use existing INI if available: " + result);
                    Trace.WriteLine("WARNING: INI generation failed: " + result, _cat);
                    
                    if (File.Exists(iniPath))
                    {
                        Log.Info("Existing smtprelay.ini file found, will use it");
                        Trace.WriteLine("Using existing INI file: " + iniPath, _cat);
                    }
                    else
                    {
                        Log.Error("No INI file available after generation attempt - creating minimal fallback INI");
                        Trace.WriteLine("ERROR: No INI file available at: " + iniPath + " - creating minimal fallback INI", _cat);
                        EnsureMinimalIniExists(iniPath);
                    }
                }
                else
                {
                    Log.Info("Successfully generated smtprelay.ini from database configuration");
                    Trace.WriteLine("INI generation successful: " + result, _cat);
                    // The config is marked available only on success; on failure the flag keeps
                    // its earlier value.
                    _smtpRelayConfigAvailable = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception while generating INI from database: " + ex.Message);
                Trace.WriteLine("ERROR: Exception in GenerateIniFromDatabase: " + ex.ToString(), _cat);
                _host.LogException(_cat, new SMTPRelayManagerException(
                    SMTPRelayManagerErrorEnum.ConfigGenerationFailed, ex));
                
                // Only logs whether an INI exists; unlike the error-string branch, no fallback
                // file is created here.
                string existingIniPath = Path.Combine(_smtpRelayWorkDir, "smtprelay.ini");
                if (File.Exists(existingIniPath))
                {
                    Log.Info("Will use existing smtprelay.ini file");
                }
            }
        }
    }
}
