using MEC;
using MEC.Configuration.Base;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Globalization;

namespace LANDETRO.MailEssentials.RestApi
{
    [RoutePrefix("api/appmanager/logs")]
    public class AppManagerLogsController : ApiController
    {
        private static readonly string LANDETROAgentLogDir = Environment.OSVersion.Platform == PlatformID.Win32NT
            ? @"C:\ProgramData\LANDETROAgent\Logs"
            : @"/var/logs/gfiagent"; // Linux
        private static readonly string LANDETROAgentLogFile = "gfiagent.log";
        private readonly IRemotingHelper _remoteHelper;

        private static string GetProductInstallPath()
        {
            var s = ConfigurationManager.AppSettings["ProductInstallPath"];
            if (!string.IsNullOrEmpty(s) && Directory.Exists(s)) return s;
            var reg = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials", "InstallPath", null) as string;
            if (!string.IsNullOrEmpty(reg) && Directory.Exists(reg)) return reg;
            return @"C:\Program Files (x86)\LANDETRO\MailEssentials";
        }

        // Static collection to store download requests and their content
        private static readonly ConcurrentDictionary<string, DownloadFileData> _downloadFiles = new ConcurrentDictionary<string, DownloadFileData>();

        public AppManagerLogsController()
        {
            var remotingActivator = new RemotingActivator();
            _remoteHelper = (IRemotingHelper)remotingActivator.GetObject(typeof(IRemotingHelper));
        }

        /// <summary>
        /// Get debug log file information.
        /// 
        /// GET /api/appmanager/logs/debug/files
        /// 
        /// Returns a hardcoded list of debug log files with their information,
        /// marking them as disabled if the file is not found.
        /// </summary>
        /// <returns>List of debug log files with metadata</returns>
        [HttpGet]
        [Route("debug/files")]
        public IHttpActionResult GetDebugLogFiles()
        {
            try
            {
                // Hardcoded list of all supported debug log files
                List<string> logFiles = new List<string>
                {
                    "MEC.Trace.Log",
                    "LANDETRO.MailEssentials.log",
                    "ErrorLog.txt",
                    "DiagnosticInfo.log",
                    "MEC.ASConfig.log",
                    "MEC.ASEngine.log",
                    "MEC.ESConfig.log",
                    "MEC.ESEngine.log",
                    "MEC.RemotingHelper.log",
                    "MEC.Services.log",
                    "MEC.AntiSpam.log",
                    "MEC.Exchange.log",
                    "MEC.UpdateClient.log",
                    "MEC.DBAccess.log",
                    "antiphish2.txt",
                    "ase_greylisting.landetro_log.txt",
                    "ase_spamrazer.landetro_log.txt",
                    "ase_whitelist.landetro_log.txt",
                    "AuSpamrazer.landetro_log.txt",
                    "autowhitelist.landetro_log.txt",
                    "ConfigurationServices.log",
                    "QuarantineService.log",
                    "ReportingService.log",
                    "Directory.ScanService.log",
                    "Dashboard.log",
                    "LandetroAsRoutedAgent.log",
                    "InSink.log",
                    "MEDashBoardPlugin.log",
                    "mestrxlib.landetro_log.txt",
                    "patchsvc.txt"
                };

                // Get actual debug logs folder path
                string installPath = GetProductInstallPath();
                string debugLogsPath = Path.Combine(installPath, "DebugLogs");
                Directory.CreateDirectory(debugLogsPath); // ensure folder exists early

                // Create a dictionary to store existing log files by name
                Dictionary<string, FileInfo> existingLogFiles = new Dictionary<string, FileInfo>();

                // Get all .log and .txt files in the debug logs directory
                if (Directory.Exists(debugLogsPath))
                {
                    // First try exact file extension matching
                    var logExtensions = Directory.EnumerateFiles(debugLogsPath, "*.log", SearchOption.TopDirectoryOnly);
                    var txtExtensions = Directory.EnumerateFiles(debugLogsPath, "*.txt", SearchOption.TopDirectoryOnly);

                    // Combine and process all files
                    foreach (string filePath in logExtensions.Concat(txtExtensions))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        existingLogFiles[fileInfo.Name] = fileInfo;
                    }
                }

                // Create the final result list
                List<DebugLogFileInfo> result = new List<DebugLogFileInfo>();

                // Process all hardcoded log files
                foreach (string logFile in logFiles)
                {
                    bool exists = existingLogFiles.ContainsKey(logFile);
                    var fileInfo = exists ? existingLogFiles[logFile] : null;

                    result.Add(new DebugLogFileInfo
                    {
                        LogFileName = logFile,
                        Size = exists ? fileInfo.Length : 0,
                        LastModified = exists ? fileInfo.LastWriteTime : DateTime.MinValue,
                        IsEnabled = exists
                    });

                    // Remove from dictionary so we can add any remaining files later
                    if (exists)
                    {
                        existingLogFiles.Remove(logFile);
                    }
                }

                // Add any additional log files that exist but weren't in our hardcoded list
                foreach (var existingLog in existingLogFiles)
                {
                    result.Add(new DebugLogFileInfo
                    {
                        LogFileName = existingLog.Key,
                        Size = existingLog.Value.Length,
                        LastModified = existingLog.Value.LastWriteTime,
                        IsEnabled = true  // Since it exists, it's available for viewing
                    });
                }

                // Sort the results - first by IsEnabled (available vs. not available), then by date (newest first), then by name
                result = result
                    .OrderByDescending(f => f.IsEnabled)  // Available files first
                    .ThenByDescending(f => f.LastModified)
                    .ThenBy(f => f.LogFileName)
                    .ToList();

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Implementation for getting debug logs with pagination support
        /// </summary>
        private IHttpActionResult GetDebugLogsInternal(string filename, int startLine = 0, int countLines = 100,
            DateTime? startDate = null, DateTime? endDate = null)
        {
            try
            {
                string installPath = GetProductInstallPath();
                string debugLogsPath = Path.Combine(installPath, "DebugLogs");
                string fullPath = Path.Combine(debugLogsPath, filename);

                // Check if file exists
                if (!File.Exists(fullPath))
                {
                    // Return an empty log result with total items = 0
                    return Ok(new LogViewportResult
                    {
                        Viewport = new List<LogViewportResult.LogViewportItem>(),
                        TotalItems = 0
                    });
                }

                // Read the entire file
                var allLines = new List<string>();
                using (var fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fs))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        allLines.Add(line);
                    }
                }

                // Filter lines by date if needed
                var filteredLines = new List<string>();
                string timestampFormat = "yyyy-MM-dd,HH:mm:ss,fff"; // Format for debug logs

                foreach (var line in allLines)
                {
                    // Apply date filtering if specified
                    bool includeLine = true;

                    if (startDate.HasValue || endDate.HasValue)
                    {
                        // Debug logs typically begin with a timestamp
                        if (line.Length >= 23 && DateTime.TryParseExact(
                            line.Substring(0, 23),
                            timestampFormat,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out DateTime logDate))
                        {
                            if (startDate.HasValue && logDate < startDate.Value) includeLine = false;
                            if (endDate.HasValue && logDate > endDate.Value) includeLine = false;
                        }
                    }

                    if (includeLine)
                    {
                        filteredLines.Add(line);
                    }
                }

                // Apply pagination
                int totalItems = filteredLines.Count;

                // Ensure startLine is valid
                if (startLine < 0)
                {
                    startLine = 0;
                }
                else if (startLine >= totalItems)
                {
                    startLine = totalItems;
                }

                // Calculate pagination parameters
                int endLine = Math.Min(startLine + countLines, totalItems);
                int actualCount = endLine - startLine;

                // Extract the requested lines
                var paginatedLines = new List<string>();
                for (int i = startLine; i < endLine; i++)
                {
                    paginatedLines.Add(filteredLines[i]);
                }

                // Create the result with the paginated lines
                var result = new LogViewportResult
                {
                    Viewport = paginatedLines.Select(line => new LogViewportResult.LogViewportItem(line, filename)).ToList(),
                    TotalItems = totalItems
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Implementation for deleting debug log files
        /// </summary>
        private IHttpActionResult DeleteDebugFilesInternal(string filename, bool confirm)
        {
            try
            {
                // Validate the filename to prevent path traversal attacks
                if (string.IsNullOrEmpty(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    return BadRequest("Invalid filename");
                }

                if (!confirm)
                {
                    return BadRequest("Confirmation required to delete log file. Set confirm=true to proceed.");
                }

                string installPath = GetProductInstallPath();
                string debugLogsPath = Path.Combine(installPath, "DebugLogs");
                string fullPath = Path.Combine(debugLogsPath, filename);

                // Ensure debug logs directory exists
                if (!Directory.Exists(debugLogsPath))
                {
                    Directory.CreateDirectory(debugLogsPath);
                }

                // If file doesn't exist, create an empty file
                if (!File.Exists(fullPath))
                {
                    try
                    {
                        // Create an empty file
                        using (File.Create(fullPath)) { }
                        System.Diagnostics.Debug.WriteLine($"Created empty log file: {fullPath}");
                        return Ok(new { Message = $"Debug log file '{filename}' created as empty file." });
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"Error creating empty log file {fullPath}: {ex.Message}");
                        return InternalServerError(ex);
                    }
                }

                // Get original file size for verification
                long originalSize = 0;
                try
                {
                    originalSize = new FileInfo(fullPath).Length;
                    System.Diagnostics.Debug.WriteLine($"Original file size: {originalSize} bytes");

                    if (originalSize == 0)
                    {
                        System.Diagnostics.Debug.WriteLine($"File is already empty, no action needed");
                        return Ok(new { Message = $"Debug log file '{filename}' is already empty." });
                    }
                }
                catch (Exception sizeEx)
                {
                    System.Diagnostics.Debug.WriteLine($"Error getting file size: {sizeEx.Message}");
                    // Continue with deletion attempt regardless
                }

                // Get associated service for this log file (if any)
                string associatedService = LogServiceManager.GetServiceForLog(filename);
                bool serviceWasRunning = false;
                bool serviceStopped = false;

                // Check and stop the service if needed
                if (!string.IsNullOrEmpty(associatedService) && LogServiceManager.ServiceExists(associatedService))
                {
                    serviceWasRunning = LogServiceManager.IsServiceRunning(associatedService);
                    if (serviceWasRunning)
                    {
                        System.Diagnostics.Debug.WriteLine($"Service {associatedService} is running, stopping it before file operations...");
                        serviceStopped = LogServiceManager.StopService(associatedService, 30);

                        if (serviceStopped)
                        {
                            System.Diagnostics.Debug.WriteLine($"Service {associatedService} stopped successfully");
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine($"Failed to stop service {associatedService}");
                            // Continue with the operation anyway
                        }
                    }
                    else
                    {
                        // Service exists but wasn't running
                        serviceStopped = true; // Consider this as success
                    }
                }

                // Method 1: Try to truncate the file content to zero bytes directly (preserves the file)
                try
                {
                    // Make sure we're not a readonly attribute
                    var fileInfo = new FileInfo(fullPath);
                    if (fileInfo.Exists)
                    {
                        // Remove ReadOnly attribute if present
                        if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                        }

                        // Open with FileMode.Truncate to clear file content while preserving the file
                        using (var fs = new FileStream(fullPath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                        {
                            // This will automatically truncate the file to 0 bytes
                        }

                        // If we successfully truncated, restart service and return success
                        if (serviceStopped && serviceWasRunning)
                        {
                            bool startSuccess = LogServiceManager.StartService(associatedService, 30);
                            if (startSuccess)
                            {
                                System.Diagnostics.Debug.WriteLine($"Service {associatedService} restarted successfully");
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine($"Failed to restart service {associatedService}");
                            }
                        }

                        return Ok(new { Message = $"Debug log file '{filename}' cleared successfully." });
                    }

                    return NotFound();
                }
                catch (Exception truncateEx)
                {
                    System.Diagnostics.Debug.WriteLine($"Truncate method failed: {truncateEx.Message}");

                    // Method 2: If that fails, try an atomic two-step approach with retries
                    int maxRetries = 2;  // Reduced retry count as we're using services stop approach
                    int retryDelay = 100; // 100ms between retries
                    Exception lastException = null;

                    for (int retryCount = 0; retryCount < maxRetries; retryCount++)
                    {
                        try
                        {
                            // First, change file attributes to normal (remove read-only if set)
                            try
                            {
                                if (File.Exists(fullPath))
                                {
                                    File.SetAttributes(fullPath, FileAttributes.Normal);
                                }
                            }
                            catch (Exception attrEx)
                            {
                                System.Diagnostics.Debug.WriteLine($"Failed to reset file attributes on attempt {retryCount + 1}: {attrEx.Message}");
                                // Continue with deletion attempt regardless
                            }

                            // Try to delete the file
                            try
                            {
                                File.Delete(fullPath);

                                // Immediately create a new empty file
                                using (File.Create(fullPath)) { }

                                System.Diagnostics.Debug.WriteLine($"File deleted and recreated successfully on attempt {retryCount + 1}");
                            }
                            catch (Exception deleteEx)
                            {
                                System.Diagnostics.Debug.WriteLine($"Delete method failed on attempt {retryCount + 1}: {deleteEx.Message}");
                                throw; // Re-throw to go to the next level
                            }

                            // Restart the service if it was stopped and was running
                            if (serviceStopped && serviceWasRunning)
                            {
                                bool startSuccess = LogServiceManager.StartService(associatedService, 30);
                                if (startSuccess)
                                {
                                    System.Diagnostics.Debug.WriteLine($"Service {associatedService} restarted successfully");
                                }
                                else
                                {
                                    System.Diagnostics.Debug.WriteLine($"Failed to restart service {associatedService}");
                                }
                            }

                            return Ok(new { Message = $"Debug log file '{filename}' deleted and recreated successfully." });
                        }
                        catch (Exception ex)
                        {
                            lastException = ex;
                            System.Diagnostics.Debug.WriteLine($"Error on attempt {retryCount + 1} for {fullPath}: {ex.Message}");

                            // Wait before retrying
                            Thread.Sleep(retryDelay);
                        }
                    }

                    // Method 3: If standard deletion fails, try using cmd.exe
                    // This should be a rare fallback and may require elevated permissions
                    try
                    {
                        using (var process = new Process())
                        {
                            process.StartInfo.FileName = "cmd.exe";
                            process.StartInfo.Arguments = $"/c copy /y NUL \"{fullPath}\" > NUL";
                            process.StartInfo.UseShellExecute = false;
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.Verb = "runas"; // Request elevation if UAC is enabled

                            System.Diagnostics.Debug.WriteLine($"Trying last-resort method with cmd.exe for file: {fullPath}");
                            process.Start();
                            process.WaitForExit();

                            if (process.ExitCode == 0)
                            {
                                // Restart the service if it was stopped and was running
                                if (serviceStopped && serviceWasRunning)
                                {
                                    bool startSuccess = LogServiceManager.StartService(associatedService, 30);
                                    if (startSuccess)
                                    {
                                        System.Diagnostics.Debug.WriteLine($"Service {associatedService} restarted successfully");
                                    }
                                    else
                                    {
                                        System.Diagnostics.Debug.WriteLine($"Failed to restart service {associatedService}");
                                    }
                                }

                                return Ok(new { Message = $"Debug log file '{filename}' successfully cleared with elevated permissions." });
                            }
                            else
                            {
                                System.Diagnostics.Debug.WriteLine($"cmd.exe method returned exit code: {process.ExitCode}");
                            }
                        }
                    }
                    catch (Exception cmdEx)
                    {
                        System.Diagnostics.Debug.WriteLine($"cmd.exe method failed: {cmdEx.Message}");
                    }

                    // Method 4: Final fallback attempt - try to at least create a new file
                    if (!File.Exists(fullPath))
                    {
                        try
                        {
                            // If file is completely gone, create a new one
                            using (File.Create(fullPath)) { }

                            // Restart the service if it was stopped and was running
                            if (serviceStopped && serviceWasRunning)
                            {
                                bool startSuccess = LogServiceManager.StartService(associatedService, 30);
                                if (startSuccess)
                                {
                                    System.Diagnostics.Debug.WriteLine($"Service {associatedService} restarted successfully");
                                }
                                else
                                {
                                    System.Diagnostics.Debug.WriteLine($"Failed to restart service {associatedService}");
                                }
                            }

                            return Ok(new { Message = $"Debug log file '{filename}' cleared successfully." });
                        }
                        catch (Exception recreateEx)
                        {
                            System.Diagnostics.Debug.WriteLine($"Recreation failed: {recreateEx.Message}");
                            lastException = recreateEx;

                            // Absolute last resort - try using cmd.exe
                            try
                            {
                                using (var process = new Process())
                                {
                                    process.StartInfo.FileName = "cmd.exe";
                                    process.StartInfo.Arguments = $"/c type nul > \"{fullPath}\"";
                                    process.StartInfo.UseShellExecute = false;
                                    process.StartInfo.CreateNoWindow = true;

                                    System.Diagnostics.Debug.WriteLine($"Trying cmd.exe as final resort");
                                    process.Start();
                                    process.WaitForExit();

                                    if (process.ExitCode == 0 && File.Exists(fullPath))
                                    {
                                        // Restart the service if it was stopped and was running
                                        if (serviceStopped && serviceWasRunning)
                                        {
                                            bool startSuccess = LogServiceManager.StartService(associatedService, 30);
                                            if (startSuccess)
                                            {
                                                System.Diagnostics.Debug.WriteLine($"Service {associatedService} restarted successfully");
                                            }
                                            else
                                            {
                                                System.Diagnostics.Debug.WriteLine($"Failed to restart service {associatedService}");
                                            }
                                        }

                                        return Ok(new { Message = $"Debug log file '{filename}' cleared successfully." });
                                    }
                                }
                            }
                            catch (Exception finalEx)
                            {
                                System.Diagnostics.Debug.WriteLine($"Final attempt failed: {finalEx.Message}");
                            }
                        }
                    }
                    else
                    {
                        // Last check - maybe the file exists but is empty (which is what we want)
                        long finalSize = new FileInfo(fullPath).Length;

                        // Restart the service if it was stopped and was running
                        if (serviceStopped && serviceWasRunning)
                        {
                            LogServiceManager.StartService(associatedService, 30);
                        }
                        if (finalSize == 0)
                        {
                            return Ok(new { Message = $"Debug log file '{filename}' cleared successfully." });
                        }

                        // If file size decreased significantly and maybe just taken by a new service
                        if (originalSize > 0 && finalSize < originalSize * 0.1)
                        {
                            return Ok(new { Message = $"Debug log file '{filename}' was significantly reduced in size." });
                        }

                        // Check if file size hasn't changed
                        if (originalSize > 0 && finalSize >= originalSize)
                        {
                            System.Diagnostics.Debug.WriteLine($"File size unchanged after operations: {finalSize} bytes");
                            return InternalServerError(lastException ?? new Exception($"Failed to clear debug log file '{filename}'."));
                        }

                        // As a fallback, check if at least size changed slightly
                        return Ok(new { Message = $"Debug log file '{filename}' was processed, but may have been written to by a service." });
                    }

                    // Restart the service if it was stopped and was running
                    if (serviceStopped && serviceWasRunning)
                    {
                        LogServiceManager.StartService(associatedService, 30);
                    }

                    // If all methods failed, return a conflict with detailed information
                    var responseData = new
                    {
                        Message = $"Could not clear file '{filename}' after multiple attempts. The file may be in use by another process.",
                        Details = lastException?.Message
                    };

                    return Content(HttpStatusCode.Conflict, responseData);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"General error in DeleteDebugFiles: {ex.Message}");
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Delete all debug log files.
        /// 
        /// POST /api/appmanager/logs/deleteAll/debug
        /// 
        /// Deletes all debug log files, truncating those that cannot be deleted.
        /// The main service is stopped before and restarted in the background after clearing.
        /// </summary>
        /// <param name="confirm">Confirmation flag required to proceed with the operation</param>
        /// <returns>Success message or error details</returns>
        [HttpPost]
        [Route("deleteAll/debug")]
        public IHttpActionResult DeleteAllDebugLogFiles([FromUri] bool confirm = false)
        {
            try
            {
                // Check confirmation first - this is a destructive operation
                if (!confirm)
                {
                    return BadRequest("Confirmation required to delete all debug log files. Set confirm=true to proceed.");
                }

                // Get the actual path to the debug logs directory
                string installPath = GetProductInstallPath();
                string logsRoot = Path.Combine(installPath, "DebugLogs");

                // Ensure debug logs directory exists
                if (!Directory.Exists(logsRoot))
                {
                    Directory.CreateDirectory(logsRoot);
                    return Ok(new { Message = "Debug logs directory was empty. Created directory." });
                }

                // STEP 1: Stop the main service
                int deletedCount = 0;
                var failedFiles = new List<string>();

                // Get references to the services we need to manage temporarily
                bool wasAttendantRunning = LogServiceManager.IsServiceRunning("gfimesattendant");
                System.Diagnostics.Debug.WriteLine($"Service 'gfimesattendant' running status: {wasAttendantRunning}");
                bool stoppedAttendant = false;

                // IMPORTANT: First stop the main service, which will cascade stop other services
                // This stops the parent service which automatically stops dependent services
                // preventing them from restarting due to file access
                if (wasAttendantRunning)
                {
                    System.Diagnostics.Debug.WriteLine("Stopping main service to prevent dependent services from restarting");
                    stoppedAttendant = LogServiceManager.StopService("gfimesattendant", 30);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("Main service 'gfimesattendant' not running, nothing to stop");
                }

                // STEP 2: Delete or truncate all log files, regardless of service
                // Get all files from the debug logs directory
                try
                {
                    string[] allFiles = Directory.GetFiles(logsRoot);
                    System.Diagnostics.Debug.WriteLine($"Found {allFiles.Length} debug log files");

                    foreach (string filePath in allFiles)
                    {
                        try
                        {
                            string fileName = Path.GetFileName(filePath);

                            // Try to delete or truncate
                            try
                            {
                                // First try to delete the file completely
                                File.Delete(filePath);
                                deletedCount++;
                            }
                            catch (IOException)
                            {
                                // If delete fails, try to truncate
                                try
                                {
                                    using (var fs = new FileStream(filePath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                                    {
                                        // Automatically truncated to zero length
                                    }
                                    deletedCount++;
                                }
                                catch (Exception)
                                {
                                    // All approaches failed
                                    failedFiles.Add(fileName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine($"Error processing file: {ex.Message}");
                            string fileName = Path.GetFileName(filePath);
                            failedFiles.Add(fileName);
                        }
                    }
                }
                catch (Exception enumEx)
                {
                    System.Diagnostics.Debug.WriteLine($"Error enumerating debug log files: {enumEx.Message}");
                    return InternalServerError(enumEx);
                }

                // STEP 3: Restart services in the correct order in a background thread
                bool needToRestartMainService = stoppedAttendant && wasAttendantRunning;

                // Store the final value of processed files for the closure
                int finalDeletedCount = deletedCount;
                List<string> finalFailedFiles = failedFiles;

                if (needToRestartMainService)
                {
                    System.Diagnostics.Debug.WriteLine("Starting background task to restart services in correct order");

                    // Start a background task for service restart sequence
                    Task.Run(() => {
                        try
                        {
                            // First restart dependent services
                            var remainingServices = LogServiceManager.DependentServices;
                            foreach (var serviceName in remainingServices)
                            {
                                try
                                {
                                    if (LogServiceManager.ServiceExists(serviceName))
                                    {
                                        // Only start if it should be running
                                        if (!LogServiceManager.IsServiceRunning(serviceName))
                                        {
                                            bool started = LogServiceManager.StartService(serviceName, 10);
                                            System.Diagnostics.Debug.WriteLine($"Started dependent service {serviceName}: {(started ? "Success" : "Failed")}");
                                            Thread.Sleep(500); // Brief pause
                                        }
                                        else
                                        {
                                            System.Diagnostics.Debug.WriteLine($"Dependent service {serviceName} already running");
                                        }
                                    }
                                }
                                catch (Exception svcEx)
                                {
                                    System.Diagnostics.Debug.WriteLine($"Error starting dependent service {serviceName}: {svcEx.Message}");
                                }
                            }

                            // Wait a reasonable time for dependent services to stabilize
                            Thread.Sleep(5000);

                            // Now start main service
                            try
                            {
                                if (LogServiceManager.ServiceExists("gfimesattendant"))
                                {
                                    if (!LogServiceManager.IsServiceRunning("gfimesattendant"))
                                    {
                                        bool mainStarted = LogServiceManager.StartService("gfimesattendant", 30);
                                        System.Diagnostics.Debug.WriteLine($"Started main service gfimesattendant: {(mainStarted ? "Success" : "Failed")}");
                                    }
                                    else
                                    {
                                        System.Diagnostics.Debug.WriteLine("Main service gfimesattendant already running");
                                    }
                                }
                            }
                            catch (Exception mainSvcEx)
                            {
                                System.Diagnostics.Debug.WriteLine($"Error starting main service: {mainSvcEx.Message}");
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine($"Background service restart error: {ex.Message}");
                        }
                    });
                }

                // Return success immediately with a message that services are restarting
                return Ok(new
                {
                    Message = $"Debug logs cleared. Successfully deleted or cleared {finalDeletedCount} log files. " +
                             $"{finalFailedFiles.Count} files could not be cleared.",
                    ClearedFiles = finalDeletedCount,
                    FailedFiles = finalFailedFiles,
                    ServiceStatus = "Services are being restarted asynchronously. Check the status using GET /api/appmanager/logs/services/status endpoint."
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error in DeleteAllDebugLogFiles: {ex.Message}");
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Process a group of services with a specific timeout
        /// </summary>
        private void ProcessServiceGroup(string serviceName, List<string> serviceFiles, string logsRoot,
            ref int attemptedCount, ref int deletedCount, List<string> failedFiles, int timeoutSeconds)
        {
            if (serviceFiles.Count == 0) return;

            System.Diagnostics.Debug.WriteLine($"STEP 1: Processing {serviceFiles.Count} files for service {serviceName} with timeout {timeoutSeconds} seconds");

            // Track if we stopped the service
            bool serviceWasRunning = false;
            bool serviceWasStopped = false;

            // Check if service exists and is running
            if (LogServiceManager.ServiceExists(serviceName))
            {
                serviceWasRunning = LogServiceManager.IsServiceRunning(serviceName);

                if (serviceWasRunning)
                {
                    System.Diagnostics.Debug.WriteLine($"Stopping service {serviceName} with {timeoutSeconds} second timeout...");
                    serviceWasStopped = LogServiceManager.StopService(serviceName, timeoutSeconds);

                    if (serviceWasStopped)
                    {
                        System.Diagnostics.Debug.WriteLine($"Service {serviceName} stopped successfully");
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Failed to stop service {serviceName}, but continuing with file operations");
                    }
                }
                else
                {
                    // Service isn't running, consider it already "stopped"
                    serviceWasStopped = true;
                    System.Diagnostics.Debug.WriteLine($"Service {serviceName} is not running, no need to stop it");
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine($"Service {serviceName} not found, proceeding with file operations anyway");
            }

            // Process all files for this service (whether service was running or not)
            foreach (var fileName in serviceFiles)
            {
                attemptedCount++; // Track attempts for better logging
                string filePath = Path.Combine(logsRoot, fileName);

                bool success = TruncateOrClearFile(filePath);
                if (success)
                    deletedCount++;
                else
                    failedFiles.Add(fileName);
            }

            // Now restart the service if we stopped it and were running
            if (serviceWasRunning && serviceWasStopped && LogServiceManager.ServiceExists(serviceName))
            {
                try
                {
                    bool started = LogServiceManager.StartService(serviceName, timeoutSeconds);
                    if (started)
                    {
                        System.Diagnostics.Debug.WriteLine($"Service {serviceName} restarted successfully");
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"Failed to restart service {serviceName}");
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error restarting service {serviceName}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Performs following truncate/delete attempts for a log file if zero length fails.
        /// </summary>
        private bool TruncateOrClearFile(string filePath)
        {
            // Method 1: First try to create a new empty file
            if (!File.Exists(filePath))
            {
                try
                {
                    // If the file doesn't exist, create it as empty
                    using (File.Create(filePath)) { }
                    System.Diagnostics.Debug.WriteLine($"Created empty debug log file: {filePath}");
                    return true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Failed to create empty file {filePath}: {ex.Message}");
                    return false;
                }
            }

            // File exists, check its size
            try
            {
                var fileInfo = new FileInfo(filePath);
                if (fileInfo.Length == 0)
                {
                    // File is already empty, nothing to do
                    return true;
                }
            }
            catch
            {
                // Didn't throw yet, continue with attempts
            }

            // Method 2: Try to truncate with FileMode.Truncate (completely gets rid of file stream to 0)
            try
            {
                var fileInfo = new FileInfo(filePath);

                // Remove read-only attribute if needed
                if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                }

                // Open with Truncate flag - this explicitly ensures file size is set to 0
                using (var fs = new FileStream(filePath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                {
                    // Stream automatically truncated to 0 bytes
                }

                System.Diagnostics.Debug.WriteLine($"Successfully truncated {filePath} to zero length");
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Truncate method failed for {filePath}: {ex.Message}");
                // Continue to the next method
            }

            // Method 3: Alternative approach - overwrite with empty content
            try
            {
                File.WriteAllText(filePath, string.Empty);
                System.Diagnostics.Debug.WriteLine($"Successfully cleared {filePath} with WriteAllText");
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"WriteAllText method failed for {filePath}: {ex.Message}");
                // Continue to the next method
            }

            // Method 4: Last resort: try deleting and recreating the file
            try
            {
                File.Delete(filePath);

                // Create the file immediately to reduce chance of race condition
                using (File.Create(filePath)) { }

                System.Diagnostics.Debug.WriteLine($"Successfully recreated {filePath} after deletion");
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Delete/recreate failed for {filePath}: {ex.Message}");

                // All methods failed
                System.Diagnostics.Debug.WriteLine($"All methods failed for {filePath}");
                return false;
            }
        }

        /// <summary>
        /// Get logs by type with pagination and filtering support.
        /// 
        /// GET /api/appmanager/logs/{logType}?startDate={datetime}&endDate={datetime}&searchText={string}&fromLine={int}&countLines={int}&sortField={string}&sortOrder={asc|desc}
        /// 
        /// Returns logs with modern sorting capabilities.
        /// </summary>
        /// <param name="logType">Type of logs to retrieve (action, debug, or agent)</param>
        /// <param name="startDate">Optional start date filter</param>
        /// <param name="endDate">Optional end date filter</param>
        /// <param name="searchText">Optional text search filter</param>
        /// <param name="fromLine">Optional start line number (default: -1 from beginning)</param>
        /// <param name="countLines">Optional number of lines to return (default: 100)</param>
        /// <param name="sortField">Optional field to sort by (timestamp, level, source, eventId)</param>
        /// <param name="sortOrder">Optional sort order (asc or desc, default: desc)</param>
        /// <returns>Log content with metadata</returns>
        [HttpGet]
        [Route("{logType}")]
        public IHttpActionResult GetLogsByType(
            AppManagerLogsController.LogType logType,
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] string searchText = null,
            [FromUri] int fromLine = -1,
            [FromUri] int countLines = 100,
            [FromUri] string sortField = null,
            [FromUri] string sortOrder = "desc")
        {
            // Simply call GetLogsInternal with all supported logTypes
            return GetLogsInternal(
                logType,
                startDate,
                endDate,
                searchText,
                fromLine,
                countLines,
                sortField,
                sortOrder
            );
        }

        /// <summary>
        /// Clear a specific log file by type.
        /// 
        /// POST /api/appmanager/logs/deleteLog/{logType}?confirm=true
        /// 
        /// The logType parameter determines which log file type to delete.
        /// Requires confirmation parameter to be true to proceed.
        /// </summary>
        /// <param name="logType">Type of log to delete: debug, action, or agent</param>
        /// <param name="confirm">Confirmation flag required to proceed with the operation</param>
        /// <returns>Success message or error details</returns>
        [HttpPost]
        [Route("deleteLog/{logType}")]
        public IHttpActionResult DeleteLogFile(
            AppManagerLogsController.LogType logType,
            [FromUri] bool confirm = false)
        {
            return DeleteLogFileInternal(logType, confirm);
        }

        /// <summary>
        /// Internal implementation for deleting a specific log file by type
        /// </summary>
        private IHttpActionResult DeleteLogFileInternal(LogType logType, bool confirm)
        {
            if (!confirm)
            {
                return BadRequest("Please confirm deletion by setting 'confirm' parameter to true");
            }

            // Determine what type of log this is
            string debugLogFileName = GetDebugLogFileName(logType);
            if (debugLogFileName != null)
            {
                return DeleteDebugFilesInternal(debugLogFileName, confirm);
            }

            string actionComponentName = GetActionLogComponentName(logType);
            if (actionComponentName != null)
            {
                return DeleteActionLogsInternal(actionComponentName, confirm);
            }

            if (logType == LogType.agent)
            {
                return DeleteAgentLogsInternal(confirm);
            }

            return NotFound();
        }

        /// <summary>
        /// Implementation for deleting agent logs.
        /// </summary>
        /// <param name="confirm">Confirmation flag required to proceed with the delete operation</param>
        /// <returns>Success message or error details</returns>
        private IHttpActionResult DeleteAgentLogsInternal(bool confirm)
        {
            // Get the log path directly
            string logPath = Path.Combine(LANDETROAgentLogDir, LANDETROAgentLogFile);

            // Check if log file exists
            if (!File.Exists(logPath))
            {
                return NotFound();
            }

            try
            {
                // Try truncation
                bool truncateSucceeded = false;
                string failureInfo = string.Empty;

                try
                {
                    // Open with Truncate mode to keep the file but clear contents
                    using (var fs = new FileStream(logPath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // Stream will be automatically truncated to 0 length
                    }

                    truncateSucceeded = true;
                }
                catch (Exception truncEx)
                {
                    failureInfo += $"Truncate method failed: {truncEx.Message}. ";
                }

                if (truncateSucceeded)
                {
                    return Ok(new { Message = $"Agent log cleared successfully" });
                }
                else
                {
                    return InternalServerError(
                        new Exception($"Failed to clear agent log. {failureInfo}"));
                }
            }
            catch (Exception ex)
            {
                // File access exceptions common for system log files
                return InternalServerError(
                    new Exception($"Unexpected error clearing agent log: {ex.Message}", ex));
            }
        }

        /// <summary>
        /// Internal method to get logs with modern sorting capabilities
        /// </summary>
        private IHttpActionResult GetLogsInternal(LogType logType, DateTime? startDate = null,
            DateTime? endDate = null, string searchText = null, int fromLine = -1, int countLines = 100,
            string sortField = null, string sortOrder = "desc")
        {
            try
            {
                // Determine what type of log this is
                string debugLogFileName = GetDebugLogFileName(logType);
                if (debugLogFileName != null)
                {
                    return GetDebugLogsInternal(debugLogFileName, fromLine, countLines, startDate, endDate);
                }

                string actionComponentName = GetActionLogComponentName(logType);
                if (actionComponentName != null)
                {
                    return GetActionLogInternal(actionComponentName, fromLine, countLines, startDate, endDate);
                }

                if (logType == LogType.agent)
                {
                    return GetAgentLogs(startDate, endDate, searchText, fromLine, countLines, sortField, sortOrder);
                }
                else
                {
                    // Any other log type falls back to the agent log
                    return GetAgentLogs(startDate, endDate, searchText, fromLine, countLines);
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Get event logs filtered for SYNC operations (Directory Synchronization, LDAP, etc.)
        /// </summary>
        private IHttpActionResult GetEventLogsFilteredForSync(
            DateTime? startDate = null,
            DateTime? endDate = null,
            string searchText = null,
            int fromLine = -1,
            int countLines = 100)
        {
            var allEventLogs = GetAllEventLogs();

            if (allEventLogs == null)
            {
                return Ok(new LogViewportResult
                {
                    Viewport = new List<LogViewportResult.LogViewportItem>(),
                    TotalItems = 0
                });
            }

            // Define keywords and sources related to SYNC services
            var syncKeywords = new[] {
                "sync", "synchronization", "directory", "ldap", "active directory", "ad",
                "exchange", "pop2exchange", "pop3", "imap", "autoupui"
            };

            // Filter event logs related to sync operations
            var syncEventLogs = allEventLogs.AsEnumerable()
                .Where(log => syncKeywords.Any(keyword =>
                    (log.Log != null && log.Log.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (log.Subject != null && log.Subject.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)));

            // Apply date filtering if specified
            if (startDate.HasValue)
            {
                syncEventLogs = syncEventLogs.Where(log => log.Date >= startDate.Value);
            }

            if (endDate.HasValue)
            {
                syncEventLogs = syncEventLogs.Where(log => log.Date <= endDate.Value);
            }

            // Apply text search if specified
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                syncEventLogs = syncEventLogs.Where(log =>
                    (log.Log != null && log.Log.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (log.Subject != null && log.Subject.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0));
            }

            // Convert to list for processing
            var filteredLogs = syncEventLogs.ToList();

            // Sort by date in descending order by default (newest first)
            filteredLogs = filteredLogs.OrderByDescending(e => e.Date).ToList();

            // Apply pagination
            var totalCount = filteredLogs.Count;
            var paginatedLogs = filteredLogs
                .Skip(fromLine >= 0 ? fromLine : 0)
                .Take(countLines)
                .ToList();

            // Convert to string format compatible with LogEntry.Parse
            var logEntries = paginatedLogs.Select(log => new LogEntry
            {
                Timestamp = log.Date,
                Level = GetLogLevelFromEventLogEntry(log.EntryType),
                Source = "Sync",
                Message = log.Log ?? log.Subject,
                EventId = log.EventID
            }).ToList();

            var lines = logEntries.Select(entry => entry.ToString()).ToList();

            var result = new LogViewportResult
            {
                Viewport = lines.Select(log => new LogViewportResult.LogViewportItem(log)).ToList(),
                TotalItems = totalCount
            };

            return Ok(result);
        }

        /// <summary>
        /// Get agent logs with pagination and filtering support.
        /// 
        /// GET /api/appmanager/logs/agent?startDate={datetime}&endDate={datetime}&searchText={string}&fromLine={int}&countLines={int}&sortField={string}&sortOrder={asc|desc}
        /// 
        /// Returns logs with modern sorting capabilities.
        /// </summary>
        /// <param name="startDate">Optional start date filter</param>
        /// <param name="endDate">Optional end date filter</param>
        /// <param name="searchText">Optional text search filter</param>
        /// <param name="fromLine">Optional start line number (default: -1 from beginning)</param>
        /// <param name="countLines">Optional number of lines to return (default: 100)</param>
        /// <param name="sortField">Optional field to sort by (timestamp, level, source, eventId)</param>
        /// <param name="sortOrder">Optional sort order (asc or desc, default: desc)</param>
        /// <returns>Log content with metadata</returns>
        private IHttpActionResult GetAgentLogs(DateTime? startDate = null,
            DateTime? endDate = null, string searchText = null, int fromLine = -1, int countLines = 100,
            string sortField = null, string sortOrder = "desc")
        {
            try
            {
                // Get task log path directly
                string logPath = Path.Combine(LANDETROAgentLogDir, LANDETROAgentLogFile);

                if (!File.Exists(logPath))
                {
                    return NotFound();
                }

                // Read the log file content
                List<string> allLines = new List<string>();
                using (var fs = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fs))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!string.IsNullOrWhiteSpace(line))
                        {
                            allLines.Add(line);
                        }
                    }
                }

                // Apply date filtering if specified
                List<string> filteredLines = new List<string>();
                foreach (var line in allLines)
                {
                    // Apply date and search filtering
                    bool includeLine = true;

                    // Date filtering
                    if (startDate.HasValue || endDate.HasValue)
                    {
                        if (line.Length >= 19 && DateTime.TryParse(line.Substring(0, 19), out DateTime logDate))
                        {
                            if (startDate.HasValue && logDate < startDate.Value) includeLine = false;
                            if (endDate.HasValue && logDate > endDate.Value) includeLine = false;
                        }
                    }

                    // Text search filtering
                    if (includeLine && !string.IsNullOrEmpty(searchText))
                    {
                        if (line.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) < 0)
                            includeLine = false;
                    }

                    if (includeLine) filteredLines.Add(line);
                }

                // Apply sorting
                if (string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase))
                {
                    // Default is already ascending order by line number
                }
                else
                {
                    // Reverse for descending order
                    filteredLines.Reverse();
                }

                // Apply pagination
                int startIndex = fromLine >= 0 ? fromLine : 0;
                int totalCount = filteredLines.Count;
                int count = countLines > 0 ? countLines : 100;

                var result = startIndex < totalCount
                    ? filteredLines.Skip(startIndex).Take(count).ToList()
                    : new List<string>();

                // Create viewport result format for consistency with other endpoints
                var viewportResult = new LogViewportResult
                {
                    Viewport = result.Select(log => new LogViewportResult.LogViewportItem(log)).ToList(),
                    TotalItems = totalCount
                };

                return Ok(viewportResult);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // New models for download endpoint

        /// <summary>
        /// Simple helper class to store downloaded file data
        /// </summary>
        private class DownloadFileData
        {
            public byte[] Content { get; set; }
            public string ContentType { get; set; }
            public string FileName { get; set; }
        }

        /// <summary>
        /// Download logs as a file.
        /// </summary>
        /// <param name="logType">Type of logs to download (debug, action, or agent)</param>
        /// <param name="type">Format type (PlainText or Html)</param>
        /// <param name="startDate">Optional start date filter</param>
        /// <param name="endDate">Optional end date filter</param>
        /// <param name="searchText">Optional text search filter</param>
        /// <param name="maxSize">Maximum file size in MB (default: 10MB)</param>
        /// <returns>Download URL and file information</returns>
        [HttpGet]
        [Route("download")]
        public IHttpActionResult DownloadLogs(
            [FromUri] AppManagerLogsController.LogType logType = AppManagerLogsController.LogType.agent,
            [FromUri] string type = "PlainText",
            [FromUri] DateTime? startDate = null,
            [FromUri] DateTime? endDate = null,
            [FromUri] string searchText = null,
            [FromUri] int maxSize = 10)
        {
            try
            {
                // Validate parameters
                if (type != "PlainText" && type != "Html")
                {
                    return BadRequest("Format must be either 'PlainText' or 'Html'");
                }

                if (maxSize <= 0 || maxSize > 10)
                {
                    return BadRequest("Max size must be between 1 and 10 MB");
                }

                // Generate file name
                string fileName = $"{logType.ToString().ToLower()}.log.{(type.ToLower() == "plaintext" ? "txt" : "html")}";

                // Log file identifier for tracking logs
                System.Diagnostics.Debug.WriteLine($"Download requested - Type: {logType}, Format: {type}, File: {fileName}");

                // Get logs content - simpler approach to ensure consistent handling
                // All logs now use the same pagination model
                List<string> logLines = new List<string>();

                // Retrieve logs directly from internal method to avoid HTTP conversion issues
                IHttpActionResult logsResult = GetLogsInternal(
                    logType,
                    startDate,
                    endDate,
                    searchText,
                    -1, // From beginning
                    int.MaxValue); // All lines

                logLines = GetLogsForDownload(logsResult);

                // Format logs based on type
                string content;
                string contentType;

                if (type == "PlainText")
                {
                    // Plain text format
                    content = string.Join(Environment.NewLine, logLines);
                    contentType = "text/plain";
                }
                else
                {
                    // HTML format
                    var sb = new StringBuilder();
                    sb.AppendLine("<!DOCTYPE html>");
                    sb.AppendLine("<html>");
                    sb.AppendLine("<head>");
                    sb.AppendLine($"<title>LANDETRO MailEssentials {logType} Logs</title>");
                    sb.AppendLine("<style>");
                    sb.AppendLine("body { font-family: Arial, sans-serif; margin: 20px; }");
                    sb.AppendLine("h1 { color: #0066cc; }");
                    sb.AppendLine("table { border-collapse: collapse; width: 100%; }");
                    sb.AppendLine("th, td { border: 1px solid #ddd; padding: 8px; text-align: left; }");
                    sb.AppendLine("tr:nth-child(even) { background-color: #f2f2f2; }");
                    sb.AppendLine("th { background-color: #0066cc; color: white; }");
                    sb.AppendLine(".error { color: red; }");
                    sb.AppendLine(".info { color: green; }");
                    sb.AppendLine(".warning { color: orange; }");
                    sb.AppendLine("</style>");
                    sb.AppendLine("</head>");
                    sb.AppendLine("<body>");
                    sb.AppendLine($"<h1>LANDETRO MailEssentials {logType} Logs</h1>");
                    sb.AppendLine($"<p>Generated on: {DateTime.Now}</p>");

                    if (startDate.HasValue || endDate.HasValue || !string.IsNullOrWhiteSpace(searchText))
                    {
                        sb.AppendLine("<p>Filters applied:</p>");
                        sb.AppendLine("<ul>");
                        if (startDate.HasValue) sb.AppendLine($"<li>Start Date: {startDate.Value:yyyy-MM-dd}</li>");
                        if (endDate.HasValue) sb.AppendLine($"<li>End Date: {endDate.Value:yyyy-MM-dd}</li>");
                        if (!string.IsNullOrWhiteSpace(searchText)) sb.AppendLine($"<li>Search Text: {HtmlEncode(searchText)}</li>");
                        sb.AppendLine("</ul>");
                    }

                    sb.AppendLine("<table>");
                    sb.AppendLine("<tr><th>Log Entry</th></tr>");

                    // Add all log lines to the HTML table
                    foreach (var line in logLines)
                    {
                        string rowClass = "info";
                        if (line.Contains("[ERROR]")) rowClass = "error";
                        else if (line.Contains("[WARNING]")) rowClass = "warning";

                        sb.AppendLine($"<tr><td class=\"{rowClass}\">{HtmlEncode(line)}</td></tr>");
                    }

                    sb.AppendLine("</table>");
                    sb.AppendLine("</body>");
                    sb.AppendLine("</html>");

                    content = sb.ToString();
                    contentType = "text/html";
                }

                // Convert to byte array
                byte[] fileBytes = Encoding.UTF8.GetBytes(content);

                // Check if file size exceeds maximum
                long maxByteSize = maxSize * 1024 * 1024;
                if (fileBytes.Length > maxByteSize)
                {
                    // Truncate contents to fit within the size limit
                    if (type == "PlainText")
                    {
                        // For plain text, we can truncate the string directly
                        // Use binary search to find the maximum string length that fits within the limit
                        int min = 0;
                        int max = content.Length;
                        int currentSize = 0;
                        string truncatedContent = "";
                        string truncationNotice = Environment.NewLine + "... (Content truncated due to size limit)";
                        byte[] bytes = null;

                        // Binary search to find optimal length
                        while (min <= max)
                        {
                            currentSize = min + (max - min) / 2;
                            truncatedContent = content.Substring(0, currentSize) + truncationNotice;

                            // Test new content
                            bytes = Encoding.UTF8.GetBytes(truncatedContent);

                            if (bytes.Length > maxByteSize)
                            {
                                // Too large, adjust search range
                                max = currentSize - 1;
                            }
                            else if (bytes.Length < maxByteSize * 0.95)
                            {
                                // Under 95% of limit, adjust lower bound
                                min = currentSize + 1;
                            }
                            else
                            {
                                // We're close enough (95-100% of limit)
                                break;
                            }
                        }

                        // Use the truncated content
                        content = truncatedContent;
                    }
                    else
                    {
                        // For HTML, we need to truncate the log entries but preserve HTML structure
                        // First, let's find where the table starts
                        int tableStartIndex = content.IndexOf("<table>") + "<table>".Length;
                        string header = content.Substring(0, tableStartIndex);

                        // Then we need to find the closing tags
                        string footer = "</table></body></html>";
                        string truncationRow = "<tr><td colspan=\"4\"><i>... (Content truncated due to size limit)</i></td></tr>";

                        // Binary search for how many log lines we can include
                        int minEntries = 0;
                        int maxEntries = logLines.Count;
                        int currentEntries = 0;
                        string truncatedContent = "";
                        byte[] bytes = null;

                        while (minEntries <= maxEntries)
                        {
                            currentEntries = minEntries + (maxEntries - minEntries) / 2;

                            // Build truncated HTML with only the entries we can fit
                            StringBuilder truncatedSb = new StringBuilder(header);
                            for (int i = 0; i < currentEntries; i++)
                            {
                                if (i < logLines.Count)
                                {
                                    string line = logLines[i];
                                    string rowClass = "info";
                                    if (line.Contains("[ERROR]")) rowClass = "error";
                                    else if (line.Contains("[WARNING]")) rowClass = "warning";

                                    truncatedSb.AppendLine($"<tr><td class=\"{rowClass}\">{HtmlEncode(line)}</td></tr>");
                                }
                            }

                            // Add truncation notice and footer
                            truncatedSb.AppendLine(truncationRow);
                            truncatedSb.AppendLine(footer);

                            truncatedContent = truncatedSb.ToString();
                            bytes = Encoding.UTF8.GetBytes(truncatedContent);

                            if (bytes.Length > maxByteSize)
                            {
                                // Too large, adjust search range
                                maxEntries = currentEntries - 1;
                            }
                            else if (bytes.Length < maxByteSize * 0.95)
                            {
                                // Under 95% of limit, adjust lower bound
                                minEntries = currentEntries + 1;
                            }
                            else
                            {
                                // We're close enough (95-100% of limit)
                                break;
                            }
                        }

                        // Final content with optimal number of entries
                        content = truncatedContent;

                        // Recalculate truncated byte count with final content
                        int finalEntryCount = Math.Min(currentEntries, logLines.Count);
                        StringBuilder finalSb = new StringBuilder(header);

                        for (int i = 0; i < finalEntryCount; i++)
                        {
                            string line = logLines[i];
                            string rowClass = "info";
                            if (line.Contains("[ERROR]")) rowClass = "error";
                            else if (line.Contains("[WARNING]")) rowClass = "warning";

                            finalSb.AppendLine($"<tr><td class=\"{rowClass}\">{HtmlEncode(line)}</td></tr>");
                        }

                        finalSb.AppendLine("<tr><td colspan=\"4\"><i>... (Content truncated due to size limit)</i></td></tr>");
                        finalSb.AppendLine(footer);

                        content = finalSb.ToString();
                    }

                    // Update file size with truncated content
                    fileBytes = Encoding.UTF8.GetBytes(content);
                }

                // Create response with download URL
                var fileData = new DownloadFileData
                {
                    Content = fileBytes,
                    ContentType = contentType,
                    FileName = fileName
                };

                // Store the file data with a unique key based on filename
                string downloadKey = $"{Guid.NewGuid():N}_{fileName}";
                _downloadFiles.AddOrUpdate(downloadKey, fileData, (key, oldValue) => fileData);

                // Return the download URL and file info
                return Ok(new
                {
                    DownloadUrl = $"/logs/download/{downloadKey}",
                    Name = fileName,
                    Size = fileBytes.Length
                });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Get a downloaded log file.
        /// </summary>
        /// <param name="fileName">Name of the file to download</param>
        /// <returns>The file content</returns>
        [HttpGet]
        [Route("download/{fileName}")]
        public HttpResponseMessage GetDownloadedFile(string fileName)
        {
            try
            {
                // Check if file exists in our download collection
                if (!_downloadFiles.TryGetValue(fileName, out var fileData))
                {
                    var response = Request.CreateResponse(HttpStatusCode.NotFound);
                    response.Content = new StringContent("File not found");
                    return response;
                }

                // Create response
                var responseMessage = Request.CreateResponse(HttpStatusCode.OK);
                responseMessage.Content = new ByteArrayContent(fileData.Content);
                responseMessage.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(fileData.ContentType);

                // Set content disposition with filename
                responseMessage.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment");
                responseMessage.Content.Headers.ContentDisposition.FileName = fileData.FileName;

                // Remove from cache after serving
                _downloadFiles.TryRemove(fileName, out _);

                return responseMessage;
            }
            catch (Exception ex)
            {
                var response = Request.CreateResponse(HttpStatusCode.InternalServerError);
                response.Content = new StringContent("An error occurred: " + ex.Message);
                return response;
            }
        }

        #region Helper Methods

        /// <summary>
        /// HTML encode text to prevent XSS and formatting issues
        /// </summary>
        private static string HtmlEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return text
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&#39;");
        }

        /// <summary>
        /// Extract log lines from the result of any log retrieval method
        /// </summary>
        private List<string> GetLogsForDownload(IHttpActionResult result)
        {
            try
            {
                var response = result.ExecuteAsync(default(CancellationToken)).Result;
                if (response.IsSuccessStatusCode)
                {
                    // New LogViewportResult format
                    try
                    {
                        var viewportResult = response.Content.ReadAsAsync<LogViewportResult>().Result;
                        if (viewportResult != null && viewportResult.Viewport != null)
                        {
                            return viewportResult.Viewport.Select(item => item.Content).ToList();
                        }
                    }
                    catch
                    {
                        // If that fails, try the original LogQueryResult format as fallback
                        try
                        {
                            var logResult = response.Content.ReadAsAsync<LogQueryResult>().Result;
                            return logResult.Logs ?? new List<string>();
                        }
                        catch
                        {
                            // If all deserialization attempts fail, return empty list
                        }
                    }
                }
            }
            catch (Exception)
            {
                // On any error, return empty list
            }

            return new List<string>();
        }

        /// <summary>
        /// Convert EventLogEntryType to string level
        /// </summary>
        private string GetLogLevelFromEventLogEntry(EventLogEntryType entryType)
        {
            switch (entryType)
            {
                case EventLogEntryType.Error:
                    return "ERROR";
                case EventLogEntryType.Warning:
                    return "WARNING";
                case EventLogEntryType.Information:
                    return "INFO";
                default:
                    return "INFO";
            }
        }

        /// <summary>
        /// Get all event logs from the remote service
        /// </summary>
        /// <returns>List of event logs</returns>
        private List<EventLogConfig> GetAllEventLogs()
        {
            return _remoteHelper.GetAllEventLogs();
        }

        /// <summary>
        /// Search logs without downloading the entire file, from RemoteAppManager WFSearch
        /// </summary>
        /// <remarks>
        /// GET /api/appmanager/logs/search?forward={forward}&fromLine={fromLine}&toLine={toLine}&what={what}&logName={logName}
        /// </remarks>
        /// <param name="forward">Search forward direction, default true</param>
        /// <param name="fromLine">Starting line number to search from, default 1</param>
        /// <param name="toLine">Ending line number to search up to, default end of file</param>
        /// <param name="what">Text to search for</param>
        /// <param name="logName">Name of the log to search in</param>
        /// <returns>Search result with ID for retrieving progress</returns>
        [HttpGet]
        [Route("search")]
        public IHttpActionResult SearchLogs(
            [FromUri] bool forward = true,
            [FromUri] int fromLine = 1,
            [FromUri] int toLine = -1,
            [FromUri] string what = null,
            [FromUri] string logName = "agent") // Default to agent logs since that's the primary use case
        {
            try
            {
                if (string.IsNullOrEmpty(what))
                {
                    return BadRequest("Search text is required");
                }

                // Generate a unique search ID
                string searchId = Guid.NewGuid().ToString("N").Substring(0, 8);

                // Store the search parameters and reset state
                var newState = new SearchState
                {
                    Params = new SearchParams
                    {
                        Forward = forward,
                        FromLine = fromLine,
                        ToLine = toLine,
                        What = what,
                        LogName = logName
                    },
                    Status = "InProgress",
                    Percentage = 0,
                    Results = new List<string>(),
                    FirstLine = -1,
                    TotalItems = 0,
                    LastUpdated = DateTime.Now
                };

                // Store the search state
                _activeSearches.AddOrUpdate(searchId, newState, (key, oldValue) => newState);

                // Start the search in a background task
                Task.Run(() => PerformSearch(searchId));

                // Return the search ID immediately
                return Ok(new { SearchId = searchId });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Get search in progress, using result descriptions from RemoteAppManager WFSearchProgress
        /// </summary>
        /// <param name="searchId">ID of the search to get progress for</param>
        /// <param name="countLines">Number of lines to return from the matching results</param>
        /// <returns>Search results and progress information</returns>
        [HttpGet]
        [Route("search/progress")]
        public IHttpActionResult GetSearchProgress([FromUri] string searchId, [FromUri] int countLines = 0)
        {
            try
            {
                if (string.IsNullOrEmpty(searchId))
                {
                    return BadRequest("Search ID is required");
                }

                // Get the search state
                if (!_activeSearches.TryGetValue(searchId, out var searchState))
                {
                    return NotFound();
                }

                // Special case: Return error if search is completed and no results and already returned empty result
                if ((searchState.Status == "Complete" || searchState.Status == "ResultNotFound") &&
                    (searchState.Results == null || searchState.Results.Count == 0) &&
                    searchState.HasReturnedInitialResult)
                {
                    // This exactly matches the behavior of WFSearchProgress when no more results are available
                    return Ok(new
                    {
                        Error = new
                        {
                            Code = 1000,
                            Text = "Cannot get search result."
                        }
                    });
                }

                // Paginate the results
                var viewport = searchState.Results
                    .Take(countLines > 0 ? countLines : 100)
                    .Select(log => new LogViewportResult.LogViewportItem(log))
                    .ToList();

                // Translate internal status to frontend expected status
                string frontendStatus = searchState.Status;
                if (searchState.Status == "Complete")
                {
                    frontendStatus = "ResultFound"; // Frontend expects 'ResultFound' for completed search with results
                }
                else if (searchState.Status == "InProgress")
                {
                    frontendStatus = "Searching"; // Frontend expects 'Searching' for in-progress search
                }

                // Build progress response
                var response = new SearchProgressResult
                {
                    Viewport = viewport,
                    FirstLine = searchState.FirstLine,
                    TotalItems = searchState.TotalItems,
                    Status = frontendStatus,
                    Percentage = searchState.Percentage
                };

                // Mark that we've returned the initial result
                searchState.HasReturnedInitialResult = true;

                // Stale search detection
                if (searchState.Status != "InProgress" && (DateTime.Now - searchState.LastUpdated).TotalMinutes > 5)
                {
                    // Remove completed searches after 5 minutes to prevent memory leaks
                    _activeSearches.TryRemove(searchId, out _);
                }

                return Ok(response);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Perform search operation in the background
        /// </summary>
        private async Task PerformSearch(string searchId)
        {
            try
            {
                if (!_activeSearches.TryGetValue(searchId, out var searchState))
                {
                    return;
                }

                var searchParams = searchState.Params;

                // Exit if the search has been cancelled
                if (searchState.Status == "Cancelled")
                {
                    return;
                }

                // Calculate the number of lines to retrieve
                int resultCountLines;
                if (searchParams.ToLine < 0)
                {
                    // Get all lines if toLine is not specified
                    resultCountLines = int.MaxValue;
                }
                else
                {
                    resultCountLines = searchParams.ToLine - searchParams.FromLine + 1;
                }

                // Exit if the search has been cancelled
                if (searchState.Status == "Cancelled")
                {
                    return;
                }

                // Handle the known log types
                if (Enum.TryParse<LogType>(searchParams.LogName, true, out var logType))
                {
                    // Get logs using our existing method
                    var logResult = GetLogsInternal(
                        logType,
                        null,
                        null,
                        null, // No content filtering here, we'll do that separately for search
                        0,
                        int.MaxValue, // Get all logs, we'll filter and paginate later
                        null,
                        "desc");

                    // Exit if the search has been cancelled
                    if (searchState.Status == "Cancelled")
                    {
                        return;
                    }

                    // Convert the result to a list of strings using our existing method
                    var typeResponse = logResult.ExecuteAsync(default(CancellationToken)).Result;
                    if (!typeResponse.IsSuccessStatusCode)
                    {
                        searchState.Status = "Error";
                        searchState.Percentage = 100;
                        return;
                    }

                    // Exit if the search has been cancelled
                    if (searchState.Status == "Cancelled")
                    {
                        return;
                    }

                    var typeViewportResult = typeResponse.Content.ReadAsAsync<LogViewportResult>().Result;

                    if (typeViewportResult == null || typeViewportResult.Viewport == null)
                    {
                        searchState.Status = "ResultNotFound";
                        searchState.Percentage = 100;
                        return;
                    }

                    var allLines = typeViewportResult.Viewport
                        .Select(item => item.Content)
                        .ToList();

                    // Filter lines by search text
                    var filteredLines = new List<string>();
                    if (!string.IsNullOrWhiteSpace(searchParams.What))
                    {
                        foreach (var line in allLines)
                        {
                            if (line != null && line.IndexOf(searchParams.What, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                filteredLines.Add(line);
                            }
                        }
                    }
                    else
                    {
                        filteredLines = allLines;
                    }

                    // Apply pagination
                    int skip = searchParams.FromLine > 0 ? searchParams.FromLine - 1 : 0;
                    int take = resultCountLines > 0 ? resultCountLines : 100;

                    var pagedResults = filteredLines
                        .Skip(skip)
                        .Take(Math.Min(take, filteredLines.Count - skip))
                        .ToList();

                    // Update search state with results
                    searchState.Results = pagedResults;
                    searchState.TotalItems = filteredLines.Count;
                    searchState.FirstLine = filteredLines.Count > 0 ? searchParams.FromLine : -1;
                    searchState.Status = filteredLines.Count > 0 ? "Complete" : "ResultNotFound";
                    searchState.Percentage = 100;
                }
                else
                {
                    // Unknown log name
                    string logNameLower = searchParams.LogName.ToLower();

                    // Default empty result -> "Cannot get search result"
                    searchState.Status = "ResultNotFound";
                    searchState.Percentage = 100;
                }
            }
            catch (Exception)
            {
                // Update status if search fails
                if (_activeSearches.TryGetValue(searchId, out var errorState))
                {
                    errorState.Status = "Error";
                    errorState.Percentage = 100;
                }
            }
        }

        /// <summary>
        /// Cancel an ongoing search operation.
        /// </summary>
        /// <param name="searchId">ID of the search to cancel</param>
        /// <returns>Result of the cancellation operation</returns>
        [HttpPost]
        [Route("search/cancel")]
        public IHttpActionResult CancelSearch([FromUri] string searchId)
        {
            try
            {
                if (string.IsNullOrEmpty(searchId))
                {
                    return BadRequest("Search ID is required");
                }

                // Simply remove the search from the tracking collection
                if (!_activeSearches.TryGetValue(searchId, out var searchState))
                {
                    // Return success even if the search ID isn't found (idempotent operation)
                    return Ok(new { Status = "Cancelled", Message = "Search has been cancelled" });
                }

                // Remove the search from our tracking collection
                _activeSearches.TryRemove(searchId, out _);

                return Ok(new { Status = "Cancelled", Message = "Search has been cancelled" });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Get a list of all available action log components and their status.
        /// 
        /// GET /api/appmanager/logs/action/files
        /// 
        /// Returns a list of all antispam/antispoofing components that have logs 
        /// (whether their logging is enabled or disabled).
        /// Response format matches the debug files list.
        /// </summary>
        /// <param name="fullDetails">When true, returns complete details; when false (default), returns simplified file info</param>
        /// <returns>List of action logs with information about each</returns>
        [HttpGet]
        [Route("action/files")]
        public IHttpActionResult GetActionLogFiles([FromUri] bool fullDetails = false)
        {
            try
            {
                var actionLogs = GetAllActionComponents();

                // Copy the results
                var sortedLogs = actionLogs.ToList();

                // Return full object or simplified response based on parameter
                if (fullDetails)
                {
                    return Ok(new
                    {
                        Files = sortedLogs,
                        Count = sortedLogs.Count
                    });
                }
                else
                {
                    // Create same response format as debug files
                    var simplifiedLogs = sortedLogs.Select(log => new
                    {
                        LogFileName = log.Name,
                        Size = log.Size,
                        LastModified = log.LastModified,
                        IsEnabled = log.IsEnabled,
                        LogFilePath = !string.IsNullOrEmpty(log.LogPath) ? Path.GetFileName(log.LogPath) : ""
                    });

                    return Ok(new
                    {
                        Files = simplifiedLogs,
                        Count = simplifiedLogs.Count()
                    });
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Gets all antispam/antispoofing components using remote service helper
        /// </summary>
        private List<ActionLogInfo> GetAllActionComponents()
        {
            var actionLogs = new List<ActionLogInfo>();

            try
            {
                // Get all configurations via remote helper
                var spamRazer = _remoteHelper.GetSpamRazerInfo();
                var phishing = _remoteHelper.GetPhishingInfo();
                var directoryHarvesting = _remoteHelper.GetDirectoryHarvestingInfo();
                var emailBlocklist = _remoteHelper.GetBlocklistInfo();
                var emailWhitelist = _remoteHelper.GetWhiteListInfo();
                var ipBlocklist = _remoteHelper.GetIPBlocklistInfo();
                var dnsbl = _remoteHelper.GetIPDNSBlocklistInfo();
                var surbl = _remoteHelper.GetURIDNSBlocklistInfo();
                var spf = _remoteHelper.GetSenderPolicyInfo();
                var antiSpoofing = _remoteHelper.GetAntiSpoofing();
                var greylisting = _remoteHelper.GetGreylistInfo();
                var languageDetection = _remoteHelper.GetLanguageDetectionInfo();
                var headerChecking = _remoteHelper.GetHeaderCheckingInfo();
                var spamContentChecking = _remoteHelper.GetSpamContentCheckingInfo();
                var bayesian = _remoteHelper.GetBayesianInfo();
                var antiSpamGlobalActions = _remoteHelper.GetGlobalActionsInfo();
                var newSenders = _remoteHelper.GetNewSendersInfo();

                // LogPath is a property of GenericActionsObj
                AddComponentToList(actionLogs, "SpamRazer", spamRazer?.Actions);
                AddComponentToList(actionLogs, "Phishing", phishing?.Actions);
                AddComponentToList(actionLogs, "DirectoryHarvesting", directoryHarvesting?.Actions);
                AddComponentToList(actionLogs, "EmailBlocklist", emailBlocklist?.Actions);
                AddComponentToList(actionLogs, "EmailWhitelist", emailWhitelist?.Actions);
                AddComponentToList(actionLogs, "IPBlocklist", ipBlocklist?.Actions);
                AddComponentToList(actionLogs, "DNSBL", dnsbl?.Actions);
                AddComponentToList(actionLogs, "SURBL", surbl?.Actions);
                AddComponentToList(actionLogs, "SPF", spf?.Actions);
                AddComponentToList(actionLogs, "AntiSpoofing", antiSpoofing?.Actions);
                AddComponentToList(actionLogs, "Greylisting", greylisting?.Actions);
                AddComponentToList(actionLogs, "LanguageDetection", languageDetection?.Actions);
                AddComponentToList(actionLogs, "HeaderChecking", headerChecking?.Actions);
                AddComponentToList(actionLogs, "SpamContentChecking", spamContentChecking?.Actions);
                AddComponentToList(actionLogs, "Bayesian", bayesian?.Actions);
                AddComponentToList(actionLogs, "GlobalActions", antiSpamGlobalActions);
                AddComponentToList(actionLogs, "NewSenders", newSenders?.Actions);
            }
            catch (Exception)
            {
                throw;
            }

            return actionLogs;
        }

        /// <summary>
        /// Helper method to safely add an action's log information to the list
        /// </summary>
        private void AddComponentToList(List<ActionLogInfo> list, string componentName, GenericActionsObj action)
        {
            if (action == null) return;

            string logPath = string.Empty;

            // First check for custom LogPath
            if (!string.IsNullOrEmpty(action.LogPath))
            {
                logPath = action.LogPath;
            }
            // If no custom LogPath, try to determine the default path based on action type
            else
            {
                // Default log paths based on action type
                logPath = Path.Combine(
                    GetProductInstallPath(),
                    "Antispam", "Logs",
                    string.Format("{0}.log", action.ActionType.ToString().ToLowerInvariant())
                );
            }

            var logInfo = new ActionLogInfo
            {
                Name = componentName,
                LogPath = logPath,
                IsEnabled = action.IsLog,
                Size = 0,
                LastModified = DateTime.Now
            };

            // Check if the log file exists and get its info
            if (File.Exists(logPath))
            {
                var fileInfo = new FileInfo(logPath);
                logInfo.Size = fileInfo.Length;
                logInfo.LastModified = fileInfo.LastWriteTime;
            }

            // Always add the component to the list, whether logging is enabled or not
            // This allows us to show components that exist but have logging disabled
            list.Add(logInfo);
        }

        /// <summary>
        /// Get logs for a specific anti-spam component with pagination and filtering support.
        /// </summary>
        /// <param name="component">Name of the component to get logs for</param>
        /// <param name="fromLine">Optional start line number (default: -1 from beginning)</param>
        /// <param name="countLines">Optional number of lines to return (default: 100)</param>
        /// <param name="startDate">Optional start date filter</param>
        /// <param name="endDate">Optional end date filter</param>
        /// <returns>Log content with metadata</returns>
        private IHttpActionResult GetActionLogInternal(string component, int fromLine = -1, int countLines = 100,
            DateTime? startDate = null, DateTime? endDate = null)
        {
            // Get all action log components
            var actionLogs = GetActionLogComponents();

            // Find the specific component
            var logInfo = actionLogs.FirstOrDefault(l => l.Name.Equals(component, StringComparison.OrdinalIgnoreCase));

            if (logInfo == null)
            {
                return Content(HttpStatusCode.NotFound, new
                {
                    Message = $"Action log for component '{component}' not found or logging is disabled."
                });
            }

            // Validate if logging is enabled for this component
            if (!IsLoggingEnabledForComponent(component))
            {
                return Content(HttpStatusCode.NotFound, new
                {
                    Message = $"Logging for component '{component}' has been disabled."
                });
            }

            // Check if the log file exists
            if (!File.Exists(logInfo.LogPath))
            {
                // Return an empty log result with total items = 0 (consistent with debug logs)
                return Ok(new LogViewportResult
                {
                    Viewport = new List<LogViewportResult.LogViewportItem>(),
                    TotalItems = 0
                });
            }

            // Handle log retrieval with file info
            var fileInfo = new FileInfo(logInfo.LogPath);

            // Read all lines then filter by date
            var allLines = new List<string>();
            using (var fs = new FileStream(logInfo.LogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs))
            {
                string readLine;
                while ((readLine = reader.ReadLine()) != null)
                {
                    allLines.Add(readLine);
                }
            }

            // Filter lines by date if needed
            string[] pagedLines;
            var filteredLines = new List<string>();
            string timestampFormat = "yyyy-MM-dd,HH:mm:ss,fff"; // Format for debug logs

            foreach (var line in allLines)
            {
                // Apply date filtering if specified
                bool includeLine = true;

                if (startDate.HasValue || endDate.HasValue)
                {
                    // Debug logs typically begin with a timestamp
                    if (line.Length >= 23 && DateTime.TryParseExact(
                        line.Substring(0, 23),
                        timestampFormat,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out DateTime logDate))
                    {
                        if (startDate.HasValue && logDate < startDate.Value) includeLine = false;
                        if (endDate.HasValue && logDate > endDate.Value) includeLine = false;
                    }
                }

                if (includeLine)
                {
                    filteredLines.Add(line);
                }
            }

            // Calculate pagination parameters
            int startIndex = fromLine >= 0 ? fromLine : 0;
            int totalCount = filteredLines.Count;
            int count = countLines > 0 ? countLines : 100;

            // Apply pagination manually
            if (startIndex < totalCount)
            {
                pagedLines = filteredLines.Skip(startIndex).Take(Math.Min(count, totalCount - startIndex)).ToArray();
            }
            else
            {
                pagedLines = new string[0];
            }

            // Create the result with paginated lines
            var result = new LogViewportResult
            {
                Viewport = pagedLines.Select(line => new LogViewportResult.LogViewportItem(line, logInfo.Name)).ToList(),
                TotalItems = totalCount
            };

            return Ok(result);
        }

        /// <summary>
        /// Read last N lines from a file efficiently
        /// </summary>
        private string[] ReadLastLines(string filePath, int lineCount)
        {
            if (lineCount <= 0)
                return new string[0];

            // Keep only the last lineCount lines while reading
            var queue = new Queue<string>(lineCount);
            string line;

            using (var reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(reader))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    if (queue.Count >= lineCount)
                    {
                        queue.Dequeue();
                    }
                    queue.Enqueue(line);
                }
            }

            return queue.ToArray();
        }

        /// <summary>
        /// Gets all action log components with information about whether they are log-enabled
        /// </summary>
        private List<ActionLogInfo> GetActionLogComponents()
        {
            var actionLogs = new List<ActionLogInfo>();

            try
            {
                // Get all configurations via remote helper
                var spamRazer = _remoteHelper.GetSpamRazerInfo();
                var phishing = _remoteHelper.GetPhishingInfo();
                var directoryHarvesting = _remoteHelper.GetDirectoryHarvestingInfo();
                var emailBlocklist = _remoteHelper.GetBlocklistInfo();
                var emailWhitelist = _remoteHelper.GetWhiteListInfo();
                var ipBlocklist = _remoteHelper.GetIPBlocklistInfo();
                var dnsbl = _remoteHelper.GetIPDNSBlocklistInfo();
                var surbl = _remoteHelper.GetURIDNSBlocklistInfo();
                var spf = _remoteHelper.GetSenderPolicyInfo();
                var antiSpoofing = _remoteHelper.GetAntiSpoofing();
                var greylisting = _remoteHelper.GetGreylistInfo();
                var languageDetection = _remoteHelper.GetLanguageDetectionInfo();
                var headerChecking = _remoteHelper.GetHeaderCheckingInfo();
                var spamContentChecking = _remoteHelper.GetSpamContentCheckingInfo();
                var bayesian = _remoteHelper.GetBayesianInfo();
                var antiSpamGlobalActions = _remoteHelper.GetGlobalActionsInfo();
                var newSenders = _remoteHelper.GetNewSendersInfo();

                // Check each service and add to list if logging is enabled
                AddActionLogIfEnabled(actionLogs, "SpamRazer", spamRazer?.Actions);
                AddActionLogIfEnabled(actionLogs, "Phishing", phishing?.Actions);
                AddActionLogIfEnabled(actionLogs, "DirectoryHarvesting", directoryHarvesting?.Actions);
                AddActionLogIfEnabled(actionLogs, "EmailBlocklist", emailBlocklist?.Actions);
                AddActionLogIfEnabled(actionLogs, "EmailWhitelist", emailWhitelist?.Actions);
                AddActionLogIfEnabled(actionLogs, "IPBlocklist", ipBlocklist?.Actions);
                AddActionLogIfEnabled(actionLogs, "DNSBL", dnsbl?.Actions);
                AddActionLogIfEnabled(actionLogs, "SURBL", surbl?.Actions);
                AddActionLogIfEnabled(actionLogs, "SPF", spf?.Actions);
                AddActionLogIfEnabled(actionLogs, "AntiSpoofing", antiSpoofing?.Actions);
                AddActionLogIfEnabled(actionLogs, "Greylisting", greylisting?.Actions);
                AddActionLogIfEnabled(actionLogs, "LanguageDetection", languageDetection?.Actions);
                AddActionLogIfEnabled(actionLogs, "HeaderChecking", headerChecking?.Actions);
                AddActionLogIfEnabled(actionLogs, "SpamContentChecking", spamContentChecking?.Actions);
                AddActionLogIfEnabled(actionLogs, "Bayesian", bayesian?.Actions);
                AddActionLogIfEnabled(actionLogs, "GlobalActions", antiSpamGlobalActions);
                AddActionLogIfEnabled(actionLogs, "NewSenders", newSenders?.Actions);
            }
            catch (Exception)
            {
                throw;
            }

            return actionLogs;
        }

        /// <summary>
        /// Helper method to check if an action has logging enabled and add to list if true
        /// </summary>
        private void AddActionLogIfEnabled(List<ActionLogInfo> actionLogs, string componentName, GenericActionsObj action)
        {
            try
            {
                // Only include components where logging is enabled
                if (action == null || !action.IsLog)
                {
                    return;
                }

                // Get the log path from the action object (may be null)
                var logPath = GetActionLogPath(action);

                var logInfo = new ActionLogInfo
                {
                    Name = componentName,
                    LogPath = logPath,
                    IsEnabled = action.IsLog
                };

                // Check if the log file exists and get its info
                if (File.Exists(logPath))
                {
                    var fileInfo = new FileInfo(logPath);
                    logInfo.Size = fileInfo.Length;
                    logInfo.LastModified = fileInfo.LastWriteTime;
                }
                else
                {
                    // Set defaults if file doesn't exist
                    logInfo.Size = 0;
                    logInfo.LastModified = DateTime.Now;
                }

                actionLogs.Add(logInfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks if logging is enabled for a specific component
        /// </summary>
        private bool IsLoggingEnabledForComponent(string componentName)
        {
            // Get the action config for the specific component
            try
            {
                GenericActionsObj actions = null;

                // Map component name to appropriate service method
                switch (componentName.ToLowerInvariant())
                {
                    case "spamrazer": actions = _remoteHelper.GetSpamRazerInfo()?.Actions; break;
                    case "phishing": actions = _remoteHelper.GetPhishingInfo()?.Actions; break;
                    case "directoryharvesting": actions = _remoteHelper.GetDirectoryHarvestingInfo()?.Actions; break;
                    case "emailblocklist": actions = _remoteHelper.GetBlocklistInfo()?.Actions; break;
                    case "emailwhitelist": actions = _remoteHelper.GetWhiteListInfo()?.Actions; break;
                    case "ipblocklist": actions = _remoteHelper.GetIPBlocklistInfo()?.Actions; break;
                    case "dnsbl": actions = _remoteHelper.GetIPDNSBlocklistInfo()?.Actions; break;
                    case "surbl": actions = _remoteHelper.GetURIDNSBlocklistInfo()?.Actions; break;
                    case "spf": actions = _remoteHelper.GetSenderPolicyInfo()?.Actions; break;
                    case "antispoofing": actions = _remoteHelper.GetAntiSpoofing()?.Actions; break;
                    case "greylisting": actions = _remoteHelper.GetGreylistInfo()?.Actions; break;
                    case "languagedetection": actions = _remoteHelper.GetLanguageDetectionInfo()?.Actions; break;
                    case "headerchecking": actions = _remoteHelper.GetHeaderCheckingInfo()?.Actions; break;
                    case "spamcontentchecking": actions = _remoteHelper.GetSpamContentCheckingInfo()?.Actions; break;
                    case "bayesian": actions = _remoteHelper.GetBayesianInfo()?.Actions; break;
                    case "globalactions": actions = _remoteHelper.GetGlobalActionsInfo(); break;
                    case "newsenders": actions = _remoteHelper.GetNewSendersInfo()?.Actions; break;
                    default: return false; // Not found
                }

                return actions != null && actions.IsLog;
            }
            catch (Exception)
            {
                return false; // Assume not logging if can't determine config
            }
        }

        /// <summary>
        /// Gets the log path for an action, defaulting if not specified
        /// </summary>
        private string GetActionLogPath(GenericActionsObj action)
        {
            if (!string.IsNullOrEmpty(action.LogPath))
            {
                return action.LogPath;
            }

            // Default log paths based on action type
            string actionName = string.Format("{0}.log", action.ActionType).ToLowerInvariant();
            return Path.Combine(GetProductInstallPath(), "Antispam", "Logs", actionName);
        }

        /// <summary>
        /// Delete an action log file for an anti-spam component.
        /// 
        /// Used by POST /api/appmanager/logs/deleteLog/{logType}?confirm=true
        /// 
        /// Note: This clears the content of the file rather than deleting it,
        /// which allows the service to continue logging to the file.
        /// </summary>
        /// <param name="logName">Name of the log to delete</param>
        /// <param name="confirm">Confirmation flag required to proceed with the delete operation</param>
        /// <returns>Success message or error details</returns>
        private IHttpActionResult DeleteActionLogsInternal(string logName, bool confirm)
        {
            if (!confirm)
            {
                return Content(HttpStatusCode.BadRequest, new
                {
                    Message = "Confirmation required. Set confirm=true to delete the log file."
                });
            }

            try
            {
                // First try to find the log by name in our discovered logs
                var actionLogs = GetActionLogComponents();
                var logInfo = actionLogs.FirstOrDefault(l => l.Name.Equals(logName, StringComparison.OrdinalIgnoreCase));

                if (logInfo == null)
                {
                    return Content(HttpStatusCode.NotFound, new
                    {
                        Message = $"Action log '{logName}' not found"
                    });
                }

                // Check if the file exists
                if (!File.Exists(logInfo.LogPath))
                {
                    // Since it doesn't exist, we can create an empty file
                    try
                    {
                        // Ensure the directory exists
                        string directory = Path.GetDirectoryName(logInfo.LogPath);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        // Create empty file
                        using (File.Create(logInfo.LogPath)) { }
                    }
                    catch (Exception)
                    {
                    }

                    return Ok(new
                    {
                        Message = $"Successfully deleted action log: {logName}"
                    });
                }

                // Try to truncate with retries (aggressive retry policy)
                bool success = false;
                int maxRetries = 3;
                int retryDelay = 500;

                for (int retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        // Truncate the file
                        using (var fs = new FileStream(logInfo.LogPath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                        {
                            // Stream truncates automatically
                        }

                        success = true;
                        break;
                    }
                    catch (IOException)
                    {
                        // Wait then retry on IO errors
                        Thread.Sleep(retryDelay);
                    }
                }

                // If truncation failed, try deleting and recreating
                if (!success)
                {
                    for (int retry = 0; retry < maxRetries; retry++)
                    {
                        try
                        {
                            File.Delete(logInfo.LogPath);
                            using (File.Create(logInfo.LogPath)) { }
                            success = true;
                            break;
                        }
                        catch (IOException) when (retry < maxRetries - 1)
                        {
                            // Wait then retry
                            Thread.Sleep(retryDelay);
                        }
                    }
                }

                // If all retries failed, return service locked error
                if (!success)
                {
                    return Content(HttpStatusCode.InternalServerError, new
                    {
                        Message = "Failed to delete action log file after multiple attempts. The file may be locked by another process."
                    });
                }

                return Ok(new
                {
                    Message = $"Successfully deleted action log: {logName}"
                });
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, new
                {
                    Message = $"Error deleting action log: {ex.Message}"
                });
            }
        }

        /// <summary>
        /// Clear all action log files for all anti-spam components.
        /// 
        /// POST /api/appmanager/logs/deleteAll/action?confirm=true
        /// 
        /// Note: This clears the content of files rather than deleting them,
        /// which allows services to continue logging to the files.
        /// </summary>
        /// <param name="confirm">Confirmation flag required to proceed with the delete operation</param>
        /// <returns>Success message or error details</returns>
        [HttpPost]
        [Route("deleteAll/action")]
        public IHttpActionResult DeleteAllActionLogs([FromUri] bool confirm = false)
        {
            if (!confirm)
            {
                return Content(HttpStatusCode.BadRequest, new
                {
                    Message = "Confirmation required. Set confirm=true to delete all action log files."
                });
            }

            try
            {
                // Get all available anti-spam components
                var actionLogs = GetActionLogComponents();

                // Need to track results for each component
                List<string> successfulDeletes = new List<string>();
                List<string> failedDeleteLocal = new List<string>();

                // Process each file
                foreach (var log in actionLogs)
                {
                    // Aggressive retry parameters
                    int maxRetries = 3;
                    int retryDelay = 500;
                    bool success = false;

                    try
                    {
                        // First try to simply truncate the file to zero length (preserves the file handle)
                        if (File.Exists(log.LogPath))
                        {
                            // Try the truncate method first (keeps file handle, just changes size)
                            for (int retry = 0; retry < maxRetries; retry++)
                            {
                                try
                                {
                                    using (var fs = new FileStream(log.LogPath, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                                    {
                                        // Stream will be automatically truncated to 0 bytes
                                    }

                                    success = true;
                                    break; // Break on success
                                }
                                catch (IOException)
                                {
                                    // Retry after delay
                                    Thread.Sleep(retryDelay);
                                }
                            }

                            // If truncate failed after retries, try delete and recreate
                            if (!success)
                            {
                                for (int retry = 0; retry < maxRetries; retry++)
                                {
                                    try
                                    {
                                        File.Delete(log.LogPath);
                                        using (File.Create(log.LogPath)) { }

                                        success = true;
                                        break; // Break on success
                                    }
                                    catch (IOException) when (retry < maxRetries - 1)
                                    {
                                        // Retry after delay
                                        Thread.Sleep(retryDelay);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Create the file if it doesn't exist
                            try
                            {
                                // Ensure the directory exists
                                string directory = Path.GetDirectoryName(log.LogPath);
                                if (!Directory.Exists(directory))
                                {
                                    Directory.CreateDirectory(directory);
                                }

                                // Create empty file
                                using (File.Create(log.LogPath)) { }
                            }
                            catch (Exception)
                            {
                                // Continue anyway
                            }

                            success = true;
                        }

                        // Track result
                        if (success)
                        {
                            successfulDeletes.Add(log.Name);
                        }
                        else
                        {
                            failedDeleteLocal.Add(log.Name);
                        }
                    }
                    catch (Exception)
                    {
                        failedDeleteLocal.Add(log.Name);
                    }
                }

                // Prepare response information
                if (failedDeleteLocal.Count > 0)
                {
                    return Content(HttpStatusCode.Conflict, new
                    {
                        Message = "Some action logs could not be deleted",
                        SuccessfulDeletes = successfulDeletes,
                        FailedDeletes = failedDeleteLocal
                    });
                }

                return Ok(new
                {
                    Message = $"Successfully cleared {successfulDeletes.Count} action log(s)",
                    ClearedLogs = successfulDeletes
                });
            }
            catch (Exception ex)
            {
                return Content(HttpStatusCode.InternalServerError, new
                {
                    Message = $"Error deleting action logs: {ex.Message}"
                });
            }
        }

        private string GetDebugLogFileName(LogType logType)
        {
            switch (logType)
            {
                case LogType.asConfigurationServices: return "ASConfigurationServices.log";
                case LogType.autoUpdate: return "AutoUpdate.log";
                case LogType.centralizedVarManager: return "CentralizedVarManager.log";
                case LogType.configurationServices: return "ConfigurationServices.log";
                case LogType.dashboard: return "Dashboard.log";
                case LogType.diagnosticInfo: return "DiagnosticInfo.log";
                case LogType.directoryScanService: return "Directory.ScanService.log";
                case LogType.errorLog: return "ErrorLog.txt";
                case LogType.landetroMailEssentials: return "LANDETRO.MailEssentials.log";
                case LogType.landetroAsRoutedAgent: return "ZalmeZa.log";
                case LogType.fenroTia: return "FenroTia.log";
                case LogType.iisVirtualDirectory: return "IISVirtualDirectory.log";
                case LogType.inSink: return "InSink.log";
                case LogType.localizationProvider: return "LocalizationProvider.log";
                case LogType.meDashBoardPlugin: return "MEDashBoardPlugin.log";
                case LogType.mecAntiSpam: return "MEC.AntiSpam.log";
                case LogType.mecAsConfig: return "MEC.ASConfig.log";
                case LogType.mecAsEngine: return "MEC.ASEngine.log";
                case LogType.mecDbAccess: return "MEC.DBAccess.log";
                case LogType.mecEsConfig: return "MEC.ESConfig.log";
                case LogType.mecEsEngine: return "MEC.ESEngine.log";
                case LogType.mecExchange: return "MEC.Exchange.log";
                case LogType.mecRemotingHelper: return "MEC.RemotingHelper.log";
                case LogType.mecServices: return "MEC.Services.log";
                case LogType.mecTrace: return "MEC.Trace.Log";
                case LogType.mecUpdateClient: return "MEC.UpdateClient.log";
                case LogType.mailEssentialsLogger: return "MailEssentialsLogger.log";
                case LogType.mestrxlibLandetroLog: return "mestrxlib.landetro_log.txt";
                case LogType.patchsvc: return "patchsvc.txt";
                case LogType.quarantineService: return "QuarantineService.log";
                case LogType.regcount91: return "regcount91.landetro_log.txt";
                case LogType.reportingService: return "ReportingService.log";
                case LogType.scriptHostLandetroLog: return "scripthost.landetro_log.txt";
                case LogType.sid: return "sid.log";
                case LogType.switchboard: return "switchboard.log";
                case LogType.unpackplg: return "unpackplg.txt";
                case LogType.unpckeng: return "unpckeng.txt";
                case LogType.antiphish2: return "antiphish2.txt";
                case LogType.aseGreylistingLandetroLog: return "ase_greylisting.landetro_log.txt";
                case LogType.aseSpamrazerLandetroLog: return "ase_spamrazer.landetro_log.txt";
                case LogType.aseWhitelistLandetroLog: return "ase_whitelist.landetro_log.txt";
                case LogType.autowhitelistLandetroLog: return "autowhitelist.landetro_log.txt";
                case LogType.auSpamrazerLandetroLog: return "AuSpamrazer.landetro_log.txt";
                case LogType.gfimdb: return "gfimdb.txt";
                case LogType.middlemanMidmonLandetroLog: return "middleman_midmon.landetro_log.txt";
                case LogType.middlemanMidmonRecLandetroLog: return "middleman_midmon_rec.landetro_log.txt";
                case LogType.repositoryLandetroLog: return "repository.landetro_log.txt";
                case LogType.usertimecnt: return "usertimecnt.txt";
                default: return null;
            }
        }
        /// <summary>
        /// Maps log type enum values to action component names
        /// </summary>
        private string GetActionLogComponentName(LogType logType)
        {
            switch (logType)
            {
                case LogType.spamrazer: return "SpamRazer";
                case LogType.purbl: return "Phishing";
                case LogType.directoryharvest: return "DirectoryHarvesting";
                case LogType.blocklist: return "EmailBlocklist";
                case LogType.whitelist: return "EmailWhitelist";
                case LogType.ipblocklist: return "IPBlocklist";
                case LogType.dnsbl: return "DNSBL";
                case LogType.surbl: return "SURBL";
                case LogType.spf: return "SPF";
                case LogType.antispoofing: return "AntiSpoofing";
                case LogType.greylisting: return "Greylisting";
                case LogType.languagedetection: return "LanguageDetection";
                case LogType.headerchecking: return "HeaderChecking";
                case LogType.keywordchecking: return "SpamContentChecking";
                case LogType.bayesian: return "Bayesian";
                case LogType.antispamglobal: return "GlobalActions";
                case LogType.newsenders: return "NewSenders";
                default: return null;
            }
        }

        /// <summary>
        /// Get status of all MEC services used by the Refresh button
        /// </summary>
        [HttpGet]
        [Route("services/status")]
        public IHttpActionResult GetServicesStatus()
        {
            try
            {
                // Group services for clearer status reporting
                var serviceGroups = new List<object>();

                // Check main services
                bool mainServiceExists = LogServiceManager.ServiceExists("gfimesattendant");
                bool mainServiceRunning = LogServiceManager.IsServiceRunning("gfimesattendant");

                serviceGroups.Add(new
                {
                    Name = "gfimesattendant",
                    DisplayName = "LANDETRO MailEssentials Attendant",
                    Exists = mainServiceExists,
                    Status = mainServiceExists ? (mainServiceRunning ? "Running" : "Stopped") : "Not Installed",
                    IsRequired = true // Main service is always required
                });

                // Check dependent services
                foreach (var serviceName in LogServiceManager.DependentServices)
                {
                    bool exists = LogServiceManager.ServiceExists(serviceName);
                    bool running = LogServiceManager.IsServiceRunning(serviceName);
                    string displayName = GetServiceDisplayName(serviceName);

                    serviceGroups.Add(new
                    {
                        Name = serviceName,
                        DisplayName = displayName,
                        Exists = exists,
                        Status = exists ? (running ? "Running" : "Stopped") : "Not Installed",
                        IsRequired = false
                    });
                }

                return Ok(new
                {
                    Services = serviceGroups,
                    // Every service must be running or not installed
                    AllServicesOperational = serviceGroups.All(s =>
                        ((dynamic)s).Status == "Running" || ((dynamic)s).Status == "Not Installed"),
                    MainServiceRunning = mainServiceRunning
                });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Gets a user-friendly display name for a service
        /// </summary>
        private string GetServiceDisplayName(string serviceName)
        {
            switch (serviceName.ToLowerInvariant())
            {
                case "gfiscans": return "LANDETRO MailEssentials AS Scan Engine";
                case "gfimesavupdate": return "LANDETRO MailEssentials AutoUpdate";
                case "gfiscanm": return "LANDETRO MailEssentials AV Scan Engine";
                case "gfimesbackend": return "LANDETRO MailEssentials Backend";
                case "gfiasmsecatt": return "LANDETRO MailEssentials Legacy Attendant";
                case "gfimesqashost": return "LANDETRO MailEssentials Quarantine Action Services";
                case "listserv": return "LANDETRO MailEssentials List Server";
                case "gfipop2exch": return "LANDETRO MailEssentials POP to Exchange";
                default: return serviceName;
            }
        }

        // Static instance to store search states
        private static readonly ConcurrentDictionary<string, SearchState> _activeSearches =
            new ConcurrentDictionary<string, SearchState>();

        /// <summary>
        /// Enum representing the different types of logs available in the system
        /// </summary>
        public enum LogType
        {
            // Action logs (antispam/antispoofing components)
            spamrazer,
            purbl,
            directoryharvest,
            blocklist,
            whitelist,
            ipblocklist,
            dnsbl,
            surbl,
            spf,
            antispoofing,
            greylisting,
            languagedetection,
            headerchecking,
            keywordchecking,
            bayesian,
            antispamglobal,
            newsenders,

            // Debug logs
            asConfigurationServices,
            autoUpdate,
            centralizedVarManager,
            configurationServices,
            dashboard,
            diagnosticInfo,
            directoryScanService,
            errorLog,
            landetroMailEssentials,
            landetroAsRoutedAgent,
            fenroTia,
            iisVirtualDirectory,
            inSink,
            localizationProvider,
            meDashBoardPlugin,
            mecAntiSpam,
            mecAsConfig,
            mecAsEngine,
            mecDbAccess,
            mecEsConfig,
            mecEsEngine,
            mecExchange,
            mecRemotingHelper,
            mecServices,
            mecTrace,
            mecUpdateClient,
            mailEssentialsLogger,
            mestrxlibLandetroLog,
            patchsvc,
            quarantineService,
            regcount91,
            reportingService,
            scriptHostLandetroLog,
            sid,
            switchboard,
            unpackplg,
            unpckeng,
            antiphish2,
            aseGreylistingLandetroLog,
            aseSpamrazerLandetroLog,
            aseWhitelistLandetroLog,
            autowhitelistLandetroLog,
            auSpamrazerLandetroLog,
            gfimdb,
            middlemanMidmonLandetroLog,
            middlemanMidmonRecLandetroLog,
            repositoryLandetroLog,
            usertimecnt,

            // Agent logs
            agent,
        }

        /// <summary>
        /// Class to store debug log file information for the debug logs
        /// </summary>
        public class DebugLogFileInfo
        {
            public string LogFileName { get; set; }
            public long Size { get; set; }
            public DateTime LastModified { get; set; }
            public bool IsEnabled { get; set; }
        }


        /// <summary>
        /// Simple class to represent log entries
        /// </summary>
        private class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public string Level { get; set; }
            public string Source { get; set; }
            public string Message { get; set; }
            public int EventId { get; set; }

            public override string ToString()
            {
                return Message ?? string.Empty;
            }

            public static LogEntry Parse(string line)
            {
                // Return null for empty lines to ensure consistent counting
                if (string.IsNullOrWhiteSpace(line))
                    return null;

                // For compatibility with the rest of the code that expects LogEntry objects
                // We'll just wrap the line in a LogEntry without trying to parse components
                return new LogEntry
                {
                    Message = line
                };
            }
        }

        /// <summary>
        /// Pagination information for paginated API responses
        /// </summary>
        public class PaginationInfo
        {
            public int PageSize { get; set; }
            public int PageNumber { get; set; }
            public int TotalRecords { get; set; }
            public int TotalPages => (int)Math.Ceiling((double)TotalRecords / PageSize);
        }

        /// <summary>
        /// Log query result container with pagination support
        /// </summary>
        public class LogQueryResult
        {
            public List<string> Logs { get; set; }
            public PaginationInfo Pagination { get; set; }

            public LogQueryResult()
            {
                Logs = new List<string>();
                Pagination = new PaginationInfo();
            }
        }

        /// <summary>
        /// Log viewport result for modern pagination pattern with line numbers
        /// </summary>
        public class LogViewportResult
        {
            public List<LogViewportItem> Viewport { get; set; }
            public int TotalItems { get; set; }

            public LogViewportResult()
            {
                Viewport = new List<LogViewportItem>();
                TotalItems = 0;
            }

            public class LogViewportItem
            {
                public string Content { get; set; }
                public string Highlight { get; set; }

                public LogViewportItem(string content, string highlight = "")
                {
                    Content = content;
                    Highlight = highlight;
                }
            }
        }

        /// <summary>
        /// Search parameters based on WFSearchParams
        /// </summary>
        private class SearchParams
        {
            public bool Forward { get; set; }
            public int FromLine { get; set; }
            public int ToLine { get; set; }
            public string What { get; set; }
            public string LogName { get; set; }
        }

        /// <summary>
        /// Search progress result based on WFSearchResult
        /// </summary>
        private class SearchProgressResult
        {
            public List<LogViewportResult.LogViewportItem> Viewport { get; set; }
            public int FirstLine { get; set; }
            public int TotalItems { get; set; }
            public string Status { get; set; }
            public int Percentage { get; set; }
        }

        /// <summary>
        /// Search state to track ongoing searches
        /// </summary>
        private class SearchState
        {
            public SearchParams Params { get; set; }
            public string Status { get; set; }
            public int Percentage { get; set; }
            public List<string> Results { get; set; }
            public int FirstLine { get; set; }
            public int TotalItems { get; set; }
            public DateTime LastUpdated { get; set; }
            // Flag to track if we've returned at least one result
            // This helps replicate the WFSearchProgress behavior when no results are found
            public bool HasReturnedInitialResult { get; set; }
        }

        /// <summary>
        /// Action log information class for antispam/antispoofing components
        /// </summary>
        public class ActionLogInfo
        {
            public string Name { get; set; }
            public string LogPath { get; set; }
            public long Size { get; set; }
            public DateTime LastModified { get; set; }
            public bool IsEnabled { get; set; }
        }
        #endregion
    }
}
