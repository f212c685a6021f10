using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using MailEssentials.Logger;
using MEC;
using ML.Svc;
using System.IO;
using System.Management;

namespace MEC
{
    /// <summary>
    /// Implements the main SMTP Relay Manager thread
    /// </summary>
    [Serializable]
    public class SMTPRelayManagerThread
    {
        #region Member variables
        [NonSerialized]
        protected ReaderWriterLock _stopLock;
        [NonSerialized]
        protected SMTPRelayManager _smtpRelayManager;
        [NonSerialized]
        protected ManualResetEvent _stopEvent;
        [NonSerialized]
        protected IServiceHost _host;

        private const string _cat = "SMTPRelayManager";
        private const string _pluginName = "SMTPRelayManager";
        protected const int _maxExceptionsLog = 5;
        protected static int _exceptionCount = 0;

        // Monitor interval in milliseconds
        private int _monitorIntervalMs = 30000; // 30 seconds

        // Process monitoring
        [NonSerialized]
        private Process _smtpRelayProcess;
        private string _smtpRelayExePath;
        private string _smtpRelayWorkDir;
        private double _maxMemoryUsageMB = 500; // Max memory usage in MB before restart

        [NonSerialized]
        static readonly MailEssentials.Logger.ILoggerEx Log = LogManager.GetLogger(_cat);

        private int _fileCheckCounter = 0;
        private const int FILE_CHECK_INTERVAL = 10;
        private bool _recoveryMode = false;

        #endregion

        #region Deserialization handling
        /// <summary>
        /// Called when the object is deserialised
        /// Used to reinitialise non-XML serialisable variables
        /// </summary>
        /// <param name="context">Streaming context</param>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _stopLock = new ReaderWriterLock();
            _stopEvent = new ManualResetEvent(false);

            if (Log == null)
            {
                typeof(SMTPRelayManagerThread).GetField("Log", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                    ?.SetValue(null, LogManager.GetLogger(_cat));
            }

            Trace.WriteLine("SMTPRelayManagerThread deserialized, non-serializable fields reinitialized", _cat);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SMTPRelayManagerThread class
        /// </summary>
        /// <param name="smtpRelayManager">Parent SMTPRelayManager instance</param>
        /// <param name="stopLock">Reader/writer lock</param>
        /// <param name="stopEvent">Event to signal thread shutdown</param>
        /// <param name="host">Service host</param>
        public SMTPRelayManagerThread(SMTPRelayManager smtpRelayManager, ReaderWriterLock stopLock, ManualResetEvent stopEvent, IServiceHost host, 
            string smtpRelayExePath, string smtpRelayWorkDir)
        {
            _smtpRelayManager = smtpRelayManager;
            _stopLock = stopLock;
            _stopEvent = stopEvent;
            _host = host;
            _smtpRelayExePath = smtpRelayExePath;
            _smtpRelayWorkDir = smtpRelayWorkDir;

            // Start in recovery mode if the executable doesn't exist at startup
            _recoveryMode = !File.Exists(_smtpRelayExePath);
        }
        #endregion

        #region Process Management

        /// <summary>
        /// Attempts to find an existing SMTP Relay process using multiple detection methods
        /// </summary>
        /// <returns>Process object if found, null otherwise</returns>
        private Process FindExistingSMTPRelayProcess()
        {
            // First check if the stored process is still valid
            if (_smtpRelayProcess != null && !_smtpRelayProcess.HasExited)
            {
                return _smtpRelayProcess;
            }

            // Use advanced process identification to find any existing process
            Process processByIdentification = Utils.FindSMTPRelayProcess(_smtpRelayExePath, _smtpRelayWorkDir);

            if (processByIdentification != null)
            {
                Trace.WriteLine("Found SMTP Relay process with PID: " + processByIdentification.Id + " using advanced process identification", _cat);
                return processByIdentification;
            }

            return null;
        }

        /// <summary>
        /// Checks required files and logs warnings if missing
        /// </summary>
        private bool CheckRequiredFiles()
        {
            bool exeExists = File.Exists(_smtpRelayExePath);
            bool configExists = File.Exists(Path.Combine(_smtpRelayWorkDir, "smtprelay.ini"));

            // Handle recovery mode transitions
            if (_recoveryMode)
            {
                if (exeExists && configExists)
                {
                    Log.Info("Recovered from missing files - SMTP Relay executable and config are now available");
                    _recoveryMode = false;
                }
            }
            else if (!_recoveryMode)
            {
                if (!exeExists || !configExists)
                {
                    Log.Warn("SMTP Relay files are missing - entering recovery mode");
                    _recoveryMode = true;
                }
            }

            // Log appropriate warnings
            if (_recoveryMode)
            {
                if (!exeExists)
                    Log.Warn("Still waiting for SMTP Relay executable to become available at: " + _smtpRelayExePath);
                if (!configExists)
                    Log.Warn("Still waiting for SMTP Relay config to become available at: " + Path.Combine(_smtpRelayWorkDir, "smtprelay.ini"));
            }

            return exeExists && configExists;
        }

        /// <summary>
        /// Starts the SMTP Relay process if it's not already running
        /// </summary>
        /// <returns>True if process started successfully, false otherwise</returns>
        public bool StartSMTPRelayProcess()
        {
            try
            {
                if (!File.Exists(_smtpRelayExePath))
                {
                    Trace.WriteLine("Cannot start SMTP Relay process - executable not found at: " + _smtpRelayExePath, _cat);
                    return false;
                }

                // Check if SMTP Relay process is already running
                _smtpRelayProcess = FindExistingSMTPRelayProcess();
                if (_smtpRelayProcess != null)
                {
                    Trace.WriteLine("SMTP Relay process is already running with PID: " + _smtpRelayProcess.Id, _cat);
                    return true;
                }

                Trace.WriteLine("Starting SMTP Relay process...", _cat);

                _smtpRelayProcess = new Process();
                _smtpRelayProcess.StartInfo.FileName = _smtpRelayExePath;
                _smtpRelayProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(_smtpRelayExePath);
                _smtpRelayProcess.StartInfo.Arguments = "--config smtprelay.ini"; // SMTP Relay command line arguments
                _smtpRelayProcess.StartInfo.RedirectStandardOutput = true;
                _smtpRelayProcess.StartInfo.RedirectStandardError = true;
                _smtpRelayProcess.StartInfo.UseShellExecute = false;
                _smtpRelayProcess.StartInfo.CreateNoWindow = true;

                // Handle output and error redirection
                _smtpRelayProcess.OutputDataReceived += OnOutputDataReceived;
                _smtpRelayProcess.ErrorDataReceived += OnErrorDataReceived;

                try
                {
                    _smtpRelayProcess.Start();

                    // Try to begin reading output/error if redirection is working
                    try
                    {
                        _smtpRelayProcess.BeginOutputReadLine();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("BeginOutputReadLine() failed: " + ex.Message, _cat);
                    }

                    try
                    {
                        _smtpRelayProcess.BeginErrorReadLine();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("BeginErrorReadLine() failed: " + ex.Message, _cat);
                    }

                    // Log that process was started
                    Log.Info("Started SMTP Relay process with PID: " + _smtpRelayProcess.Id);
                    System.Threading.Interlocked.Exchange(ref _exceptionCount, 0);
                    return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR: Failed to start SMTP Relay process: " + ex.Message, _cat);
                    int count = System.Threading.Interlocked.Increment(ref _exceptionCount);
                    if (count < _maxExceptionsLog)
                        _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.ProcessStartFailed, ex));
                    else if (count == _maxExceptionsLog)
                        _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.LoggingStopped));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to start SMTP Relay process: " + ex.Message, _cat);
                int count = System.Threading.Interlocked.Increment(ref _exceptionCount);
                if (count < _maxExceptionsLog)
                    _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.ProcessStartFailed, ex));
                else if (count == _maxExceptionsLog)
                    _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.LoggingStopped));
                return false;
            }
        }

        /// <summary>
        /// Handles standard output data from SMTP Relay process
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                Trace.WriteLine("SMTP Relay output: " + e.Data, _cat);
                Log.Info("SMTP Relay: " + e.Data);
            }
        }

        /// <summary>
        /// Handles error output data from SMTP Relay process
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                Trace.WriteLine("SMTP Relay error: " + e.Data, _cat);
                Log.Error("SMTP Relay error: " + e.Data);
            }
        }

        /// <summary>
        /// Stops the SMTP Relay process
        /// </summary>
        /// <returns>True if process stopped successfully, false otherwise</returns>
        public bool StopSMTPRelayProcess()
        {
            try
            {
                // First try to stop the process we started ourselves
                if (_smtpRelayProcess != null && !_smtpRelayProcess.HasExited)
                {
                    Trace.WriteLine("Stopping SMTP Relay process with PID: " + _smtpRelayProcess.Id, _cat);

                    _smtpRelayProcess.CloseMainWindow();
                    if (!_smtpRelayProcess.WaitForExit(5000)) // Wait 5 seconds
                    {
                        Trace.WriteLine("SMTP Relay did not exit gracefully, killing process...", _cat);
                        _smtpRelayProcess.Kill();
                        _smtpRelayProcess.WaitForExit();
                    }

                    Log.Info("Stopped SMTP Relay process with PID: " + _smtpRelayProcess.Id);
                    _smtpRelayProcess.Dispose();
                    _smtpRelayProcess = null;
                    return true;
                }

                // Only try to kill other processes if we didn't find our own
                Process processByIdentification = Utils.FindSMTPRelayProcess(_smtpRelayExePath, _smtpRelayWorkDir);
                if (processByIdentification != null)
                {
                    try
                    {
                        Trace.WriteLine("Found additional SMTP Relay process with PID: " + processByIdentification.Id + ", stopping it", _cat);
                        processByIdentification.CloseMainWindow();
                        if (!processByIdentification.WaitForExit(5000))
                        {
                            processByIdentification.Kill();
                            processByIdentification.WaitForExit();
                        }
                        Log.Info("Stopped additional SMTP Relay process with PID: " + processByIdentification.Id);
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("ERROR: Failed to stop additional SMTP Relay process: " + ex.Message, _cat);
                    }
                }

                // Last resort: kill processes by pattern
                int killedCount = Utils.KillProcessesByPattern("smtp");
                if (killedCount > 0)
                {
                    Log.Info("Terminated " + killedCount + " SMTP Relay processes using enhanced safety checks");
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to stop SMTP Relay process: " + ex.Message, _cat);
                int count = System.Threading.Interlocked.Increment(ref _exceptionCount);
                if (count < _maxExceptionsLog)
                    _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.ProcessStopFailed, ex));
                else if (count == _maxExceptionsLog)
                    _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.LoggingStopped));
                return false;
            }
        }

        /// <summary>
        /// Checks if the SMTP Relay process needs to be restarted (crashed, etc.)
        /// </summary>
        /// <returns>True if process is running or was restarted successfully, false otherwise</returns>
        public bool CheckAndRestartProcess()
        {
            try
            {
                // Check files periodically
                _fileCheckCounter++;
                if (_fileCheckCounter >= FILE_CHECK_INTERVAL)
                {
                    _fileCheckCounter = 0;
                    bool filesReady = CheckRequiredFiles();

                    // If we were in recovery mode and files are now ready, start the process
                    if (_recoveryMode && filesReady)
                    {
                        return StartSMTPRelayProcess();
                    }

                    // If in recovery mode, don't do anything else until files are ready
                    if (_recoveryMode)
                    {
                        return false;
                    }
                    if (_smtpRelayProcess == null)
                    {
                        _smtpRelayProcess = FindExistingSMTPRelayProcess();
                        if (_smtpRelayProcess != null)
                        {
                            Log.Info("Found existing SMTP Relay process with PID: " + _smtpRelayProcess.Id + " during periodic check");
                            return true;
                        }
                    }
                }
                // If in recovery mode, don't do anything else until files are ready
                if (_recoveryMode)
                {
                    return false;
                }

                // Check if our process is still running
                if (_smtpRelayProcess == null || _smtpRelayProcess.HasExited)
                {
                    if (_smtpRelayProcess != null)
                    {
                        _smtpRelayProcess.Dispose();
                        _smtpRelayProcess = null;
                    }
                    // First check for any other existing process before starting a new one
                    _smtpRelayProcess = FindExistingSMTPRelayProcess();

                    if (_smtpRelayProcess == null)
                    {
                        Trace.WriteLine("SMTP Relay process is not running, restarting...", _cat);
                        Log.Warn("SMTP Relay process is not running, attempting to restart");
                        return StartSMTPRelayProcess();
                    }
                }

                // Check if process is responsive
                if (!Utils.IsProcessResponsive(_smtpRelayProcess))
                {
                    Trace.WriteLine("SMTP Relay process is not responding, restarting...", _cat);
                    Log.Warn("SMTP Relay process is not responding, restarting...");

                    StopSMTPRelayProcess();
                    return StartSMTPRelayProcess();
                }

                // Check memory usage
                double memoryUsageMB = Utils.GetProcessMemoryUsageMB(_smtpRelayProcess);
                if (memoryUsageMB > _maxMemoryUsageMB)
                {
                    Trace.WriteLine("SMTP Relay process using excessive memory (" + memoryUsageMB.ToString("F2") + " MB), restarting...", _cat);
                    Log.Warn("SMTP Relay process using excessive memory (" + memoryUsageMB.ToString("F2") + " MB), restarting...");

                    StopSMTPRelayProcess();
                    return StartSMTPRelayProcess();
                }

                // Log info if process is running (not restarting)
                if (DateTime.Now.Minute % 10 == 0) // Log every 10 minutes
                {
                    if (DateTime.Now.Second < 10)
                    {
                        Log.Info("SMTP Relay process running. Memory usage: " + memoryUsageMB.ToString("F2") + " MB");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Failed to check/restart SMTP Relay process: " + ex.Message, _cat);
                int count = System.Threading.Interlocked.Increment(ref _exceptionCount);
                if (count < _maxExceptionsLog)
                    _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.ProcessMonitoringFailed, ex));
                else if (count == _maxExceptionsLog)
                    _host.LogException(_cat, new SMTPRelayManagerException(SMTPRelayManagerErrorEnum.LoggingStopped));
                return false;
            }
        }

        #endregion

        #region Worker Thread Method

        /// <summary>
        /// Worker method for monitoring thread
        /// </summary>
        public void MonitorProcessWorker()
        {
            Trace.WriteLine("Monitor thread started", _cat);

            try
            {
                // Initial file check
                CheckRequiredFiles();

                // Try to find any existing SMTP Relay process before starting monitoring
                if (!_recoveryMode)
                {
                    _smtpRelayProcess = FindExistingSMTPRelayProcess();
                    if (_smtpRelayProcess != null)
                    {
                        Log.Info("Found existing SMTP Relay process with PID: " + _smtpRelayProcess.Id);
                    }
                }

                while (!_stopEvent.WaitOne(0, false))
                {
                    try
                    {
                        // Acquire reader lock for safety during shutdown
                        _stopLock.AcquireReaderLock(TimeSpan.FromSeconds(1));
                        try
                        {
                            // Check if the process needs to be restarted
                            CheckAndRestartProcess();
                        }
                        finally
                        {
                            _stopLock.ReleaseReaderLock();
                        }
                    }
                    catch (ApplicationException ex)
                    {
                        Trace.WriteLine("ERROR: Failed to acquire reader lock: " + ex.Message, _cat);
                    }

                    // Wait for the next monitoring cycle or until stop event is signalled
                    _stopEvent.WaitOne(_monitorIntervalMs, false);
                }
            }
            catch (ThreadAbortException)
            {
                // Thread is being aborted, exit normally
                Trace.WriteLine("Monitor thread aborted", _cat);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Exception in monitor thread: " + ex.Message, _cat);
                int count = Interlocked.Increment(ref _exceptionCount);
                if (count < _maxExceptionsLog)
                {
                    _host.LogException(_cat, new SMTPRelayManagerException(
                        SMTPRelayManagerErrorEnum.ProcessMonitoringFailed, ex));
                }
                else if (count == _maxExceptionsLog)
                {
                    _host.LogException(_cat, new SMTPRelayManagerException(
                        SMTPRelayManagerErrorEnum.LoggingStopped));
                }
            }

            Trace.WriteLine("Monitor thread stopped", _cat);
        }
        #endregion
    }
}
