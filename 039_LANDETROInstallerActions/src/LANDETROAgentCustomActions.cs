using LANDETRO.Installer.Actions.Core;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace LANDETRO.Installer.Actions
{
    public class LANDETROAgentCustomActions
    {
        /// <summary>
        /// Constants related to LANDETRO Agent installation and management
        /// </summary>
        private static class LANDETROAgentConstants
        {
            public const string ProductName = "LANDETRO-MailEssentials";
            public const string DefaultInstallPath = @"C:\Program Files (x86)\LANDETRO\Mail Essentials";
            public const string DefaultUninstallPath = @"C:\Program Files (x86)\LANDETRO\Mail Essentials";
            public const string DefaultDownloadUrl = "https://appmanager.vendor.example/1.2.latest/windows-amd64/";
            public const string AgentUrlPropertyName = "LANDETRO_AGENT_URL";
            public const string LandetroAgentDirName = "LANDETROAgent";
            public const string SetupExeName = "LANDETROAgentSetup.exe";
            public const string UninstallExeName = "LANDETROAgentUninstaller.exe";
        }

        /// <summary>
        /// Gets the URL for downloading LANDETRO Agent files from the custom URL or uses the default
        /// </summary>
        /// <param name="session">Installer session</param>
        /// <returns>The URL to use for downloading LANDETRO Agent files</returns>
        private static string GetDownloadUrl(Session session)
        {
            string downloadUrl = session["LANDETRO_AGENT_URL"];

            if (String.IsNullOrEmpty(downloadUrl))
            {
                SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));
                log.Info("No custom agent URL provided via {0} property, using default URL", LANDETROAgentConstants.AgentUrlPropertyName);
                downloadUrl = LANDETROAgentConstants.DefaultDownloadUrl;
            }
            else
            {
                SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));
                log.Info("Using custom agent URL from {0} property: {1}", LANDETROAgentConstants.AgentUrlPropertyName, downloadUrl);

                // Ensure URL ends with a separator
                if (!downloadUrl.EndsWith("/"))
                {
                    downloadUrl += "/";
                }
            }

            return downloadUrl;
        }

        /// <summary>
        /// Gets the URL for downloading the LANDETRO Agent setup executable
        /// </summary>
        /// <param name="session">Installer session</param>
        /// <returns>The URL to download the LANDETRO Agent setup from</returns>
        private static string GetSetupUrl(Session session)
        {
            string baseUrl = GetDownloadUrl(session);
            return baseUrl + LANDETROAgentConstants.SetupExeName;
        }

        /// <summary>
        /// Gets the URL for downloading the LANDETRO Agent uninstaller
        /// </summary>
        /// <param name="session">Installer session</param>
        /// <returns>The URL to download the LANDETRO Agent uninstaller from</returns>
        private static string GetUninstallUrl(Session session)
        {
            string baseUrl = GetDownloadUrl(session);
            return baseUrl + LANDETROAgentConstants.UninstallExeName;
        }

        /// <summary>
        /// Gets the installation directory from the session or uses the default
        /// </summary>
        /// <param name="session">Installer session</param>
        /// <returns>The installation directory</returns>
        private static string GetInstallDirectory(Session session)
        {
            SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));
            string installDir = session["INSTALLDIR"];

            if (string.IsNullOrEmpty(installDir))
            {
                log.Warn("Installation directory not found in session, using default path");
                return LANDETROAgentConstants.DefaultInstallPath;
            }

            return installDir;
        }

        /// <summary>
        /// Creates a directory if it doesn't already exist
        /// </summary>
        /// <param name="dirPath">The directory path to create</param>
        /// <param name="session">Installer session</param>
        /// <returns>True if the directory was successfully created or already exists, false otherwise</returns>
        private static bool CreateDirectoryIfNotExists(string dirPath, Session session)
        {
            SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));

            try
            {
                if (!Directory.Exists(dirPath))
                {
                    log.Info($"Creating directory: {dirPath}");
                    Directory.CreateDirectory(dirPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error($"Failed to create directory {dirPath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Downloads a file from a URL to a local path
        /// </summary>
        /// <param name="url">The URL of the file to download</param>
        /// <param name="outputPath">The local path where the file should be saved</param>
        /// <param name="session">Installer session</param>
        /// <returns>True if the download was successful, false otherwise</returns>
        private static bool DownloadFile(string url, string outputPath, Session session)
        {
            SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));

            try
            {
                log.Info($"Downloading file from {url} to {outputPath}");

                // Ensure we're using TLS 1.2 for downloads
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 60000; // 60 seconds
                request.ReadWriteTimeout = 60000; // 60 seconds

                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (FileStream fileStream = new FileStream(outputPath, FileMode.Create))
                {
                    byte[] buffer = new byte[8192]; // 8KB buffer
                    int bytesRead;

                    while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Error($"Failed to download file from {url}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Installs the LANDETRO Agent by executing the setup executable with appropriate arguments
        /// </summary>
        /// <param name="setupExePath">The path to the setup executable</param>
        /// <param name="installDir">The installation directory for LANDETRO Mail Essentials</param>
        /// <param name="session">Installer session</param>
        /// <returns>True if installation was successful, false otherwise</returns>
        private static bool InstallAgent(string setupExePath, string installDir, Session session)
        {
            SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));
            log.Info("Installing LANDETRO Agent");

            // The paths need to have double backslashes for proper escaping in the command line
            string escapedInstallPath = installDir.Replace("\\", "\\\\").TrimEnd('\\');
            string agentUrl = GetDownloadUrl(session).Replace("\"", "%22");

            string arguments = $"{LANDETROAgentConstants.ProductName} \"{escapedInstallPath}\" \"{agentUrl}\"";

            int maxRetries = 3;
            int attempt = 0;
            bool success = false;

            while (attempt < maxRetries && !success)
            {
                log.Info($"Attempt {attempt + 1} of {maxRetries} to install LANDETRO Agent");
                success = StartHiddenProcess(setupExePath, arguments, session);

                if (!success)
                {
                    attempt++;
                    if (attempt < maxRetries)
                    {
                        log.Info("Retrying LANDETRO Agent installation in 5 seconds...");
                        Thread.Sleep(5000); // Wait 5 seconds before retrying
                    }
                }
            }

            if (!success)
            {
                log.Error($"Failed to install LANDETRO Agent after {maxRetries} attempts");
            }

            return success;
        }

        /// <summary>
        /// Uninstalls the LANDETRO Agent by executing the uninstaller with appropriate arguments
        /// </summary>
        /// <param name="uninstallExePath">The path to the uninstaller executable</param>
        /// <param name="installDir">The installation directory for LANDETRO Mail Essentials</param>
        /// <param name="session">Installer session</param>
        /// <returns>True if uninstallation was successful, false otherwise</returns>
        private static bool UninstallAgent(string uninstallExePath, string installDir, Session session)
        {
            SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));
            log.Info("Uninstalling LANDETRO Agent");

            // The paths need to have double backslashes for proper escaping in the command line
            string escapedInstallPath = installDir.Replace("\\", "\\\\").TrimEnd('\\');
            string arguments = $"{LANDETROAgentConstants.ProductName} \"{escapedInstallPath}\"";

            return StartHiddenProcess(uninstallExePath, arguments, session);
        }

        /// <summary>
        /// Starts a process with hidden window and waits for it to complete
        /// </summary>
        /// <param name="filePath">Path to the executable</param>
        /// <param name="arguments">Command line arguments</param>
        /// <param name="session">Installer session</param>
        /// <returns>True if the process completed successfully (exit code 0), false otherwise</returns>
        private static bool StartHiddenProcess(string filePath, string arguments, Session session)
        {
            SetupLogger log = session.GetLogger(nameof(LANDETROAgentCustomActions));

            try
            {
                log.Info($"Starting process: {filePath} {arguments}");

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (Process process = Process.Start(startInfo))
                {
                    if (process == null)
                    {
                        log.Error($"Failed to start process {filePath}: Process.Start returned null");
                        return false;
                    }

                    // Wait for 5 minutes (300,000 ms) maximum for the process to finish
                    bool processExited = process.WaitForExit(300000);

                    // Check if the process exited within the timeout period
                    if (!processExited)
                    {
                        log.Error($"Process {filePath} did not exit within the timeout period");

                        // Try to kill the process if it's still running
                        try
                        {
                            process.Kill();
                            log.Info("Process was forcibly terminated");
                        }
                        catch (Exception killEx)
                        {
                            log.Error($"Failed to terminate process: {killEx.Message}");
                        }

                        return false;
                    }

                    log.Info($"Process exited with code: {process.ExitCode}");
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                log.Error($"Failed to start process {filePath}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Custom action to install LANDETRO Agent
        /// </summary>
        [CustomAction(nameof(InstallLANDETROAgent))]
        public static ActionResult InstallLANDETROAgent(Session session)
        {
            var log = session.GetLogger(nameof(LANDETROAgentCustomActions));
            log.Info("InstallLANDETROAgent: Start");

            try
            {
                // Get the installation directory from the session
                string installDir = GetInstallDirectory(session);
                log.Info($"InstallLANDETROAgent: Using installation directory: {installDir}");

                // Create LANDETROAgent directory in the installation path
                string landetroAgentDir = Path.Combine(installDir, LANDETROAgentConstants.LandetroAgentDirName);
                if (!CreateDirectoryIfNotExists(landetroAgentDir, session))
                {
                    log.Error("InstallLANDETROAgent: Failed to create LANDETRO Agent directory");
                    return ActionResult.Failure;
                }

                // Download LANDETRO Agent setup
                string setupExePath = Path.Combine(landetroAgentDir, LANDETROAgentConstants.SetupExeName);
                string setupUrl = GetSetupUrl(session);
                
                if (!DownloadFile(setupUrl, setupExePath, session))
                {
                    log.Error("InstallLANDETROAgent: Failed to download LANDETRO Agent setup");
                    return ActionResult.Failure;
                }

                // Execute the LANDETRO Agent setup
                if (!InstallAgent(setupExePath, installDir, session))
                {
                    log.Error("InstallLANDETROAgent: Failed to install LANDETRO Agent");
                    return ActionResult.Failure;
                }

                log.Info("InstallLANDETROAgent: End");
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                log.Error($"InstallLANDETROAgent: Exception occurred: {ex.Message}");
                return ActionResult.Failure;
            }
        }

        /// <summary>
        /// Custom action to uninstall LANDETRO Agent
        /// </summary>
        [CustomAction(nameof(UninstallLANDETROAgent))]
        public static ActionResult UninstallLANDETROAgent(Session session)
        {
            var log = session.GetLogger(nameof(LANDETROAgentCustomActions));
            log.Info("UninstallLANDETROAgent: Start");

            try
            {
                // Get the installation directory from the session
                string installDir = GetInstallDirectory(session);
                log.Info($"UninstallLANDETROAgent: Using installation directory: {installDir}");

                // Create LANDETROAgent directory in the installation path
                string landetroAgentDir = Path.Combine(installDir, LANDETROAgentConstants.LandetroAgentDirName);
                if (!CreateDirectoryIfNotExists(landetroAgentDir, session))
                {
                    log.Error("UninstallLANDETROAgent: Failed to create LANDETRO Agent directory");
                    return ActionResult.Failure;
                }
                // Download LANDETRO Agent uninstaller
                string uninstallExePath = Path.Combine(landetroAgentDir, LANDETROAgentConstants.UninstallExeName);
                string uninstallUrl = GetUninstallUrl(session);
                
                if (!DownloadFile(uninstallUrl, uninstallExePath, session))
                {
                    log.Error("UninstallLANDETROAgent: Failed to download LANDETRO Agent uninstaller");
                    return ActionResult.Failure;
                }

                // Execute the LANDETRO Agent uninstaller
                if (!UninstallAgent(uninstallExePath, installDir, session))
                {
                    log.Error("UninstallLANDETROAgent: Failed to uninstall LANDETRO Agent");
                    return ActionResult.Failure;
                }
                log.Info("UninstallLANDETROAgent: End");
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                log.Error($"UninstallLANDETROAgent: Exception occurred: {ex.Message}");
                return ActionResult.Failure;
            }
        }
    }
}
