/*
 * Static helpers for locating, checking and ending a relay process, plus a small INI file reader
 * and writer. The finder methods each look processes up a different way (by name, by the folder of
 * the executable, or by command-line text via WMI). FindSMTPRelayProcess chains them in a fixed
 * order and returns the first hit. The kill methods end matching processes and return how many
 * they ended. The responsiveness and memory checks take an already found Process. IniFile loads a
 * whole file into per-section dictionaries on construction and writes them back only when Save is
 * called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using MailEssentials.Logger;

namespace MEC
{
    public static class Utils
    {
        #region Consts

        /// <summary>
        /// Shared by every static helper and by no instance state, so errors from all lookups land
        /// in one logger named after this class.
        /// </summary>
        private static readonly ILoggerEx Log = LogManager.GetLogger(nameof(Utils));
        /// <summary>
        /// WM_NULL does nothing in the target window, so sending it only tests whether the window's
        /// message loop answers.
        /// </summary>
        private const uint WM_NULL = 0;
        /// <summary>
        /// Makes SendMessageTimeout return at once instead of waiting the full timeout when the
        /// system already considers the window hung.
        /// </summary>
        private const uint SMTO_ABORTIFHUNG = 0x0002;

        #endregion

        #region Win32 API Imports

        /// <summary>
        /// Returns zero when the call times out or fails, and non-zero when the target window
        /// processed the message.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg,
            IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

        /// <summary>
        /// Guards against a stale MainWindowHandle that no longer refers to a live window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool IsWindow(IntPtr hWnd);

        #endregion

        #region Process Management (Minimal Utility Methods Only)

        public static Process FindProcessByName(string processName)
        {
            // Returns only processes whose name matches exactly, without the .exe extension.
            var processes = Process.GetProcessesByName(processName);
            // No match yields null rather than an exception, so callers can fall through to
            // another lookup.
            if (processes.Length == 0)
                return null;
            // When several instances share the name, the first in the returned array is taken.
            return processes[0];
        }

        /// <summary>
        /// Find process by command line (useful for console applications)
        /// </summary>
        public static Process FindProcessByCommandLine(string commandLinePattern)
        {
            try
            {
                // Queries every process through WMI because Process does not expose another
                // process's command line.
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT ProcessId, CommandLine FROM Win32_Process"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // CommandLine can be null, for example for processes the caller cannot
                        // read, so those entries are skipped.
                        string cmdLine = obj["CommandLine"]?.ToString();
                        // Case-insensitive substring match, so the pattern "smtprelay.exe" also
                        // matches a quoted full path such as "C:\Relay\SmtpRelay.exe" --port 25.
                        if (!string.IsNullOrEmpty(cmdLine) &&
                            cmdLine.IndexOf(commandLinePattern, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // WMI hands back the id as a boxed value, so it is converted before
                            // the Process lookup.
                            int pid = Convert.ToInt32(obj["ProcessId"]);
                            try
                            {
                                return Process.GetProcessById(pid);
                            }
                            catch (ArgumentException)
                            {
                                // Process ended between query and GetProcessById
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any WMI or conversion failure is logged and ends the search with null, the same
                // result as finding nothing.
                Log.Error($"Error finding process by command line: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Find process by working directory (useful for identifying processes from specific locations)
        /// </summary>
        public static Process FindProcessByWorkingDirectory(string workingDir)
        {
            try
            {
                // Resolves a relative path against the current directory and drops trailing
                // separators, so "C:\Relay\" and "C:\Relay" compare equal.
                workingDir = Path.GetFullPath(workingDir).TrimEnd('\\', '/');

                using (var searcher = new ManagementObjectSearcher(
                    "SELECT ProcessId, ExecutablePath FROM Win32_Process"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        // The comparison uses the folder holding each process's executable, not
                        // the process's current working directory.
                        string execPath = obj["ExecutablePath"]?.ToString();
                        if (!string.IsNullOrEmpty(execPath))
                        {
                            string execDir = Path.GetDirectoryName(execPath);
                            // Root folders such as "C:\" give a null directory name and are
                            // skipped.
                            if (execDir != null && string.Equals(execDir.TrimEnd('\\', '/'),
                                    workingDir, StringComparison.OrdinalIgnoreCase))
                            {
                                int pid = Convert.ToInt32(obj["ProcessId"]);
                                try
                                {
                                    return Process.GetProcessById(pid);
                                }
                                catch (ArgumentException)
                                {
                                    // Process ended between query and GetProcessById
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error finding process by working directory: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Find the most likely candidate process for SMTP relay (comprehensive approach)
        /// </summary>
        public static Process FindSMTPRelayProcess(string exePath, string workDir)
        {
            // For "C:\Relay\smtprelay.exe" this gives "smtprelay", the form GetProcessesByName
            // expects.
            string exeName = Path.GetFileNameWithoutExtension(exePath);

            // Method 1: Find by process name
            var process = FindProcessByName(exeName);
            // Each stage returns on its first hit, so later and looser stages run only when the
            // stricter ones found nothing.
            if (process != null) return process;

            // Method 2: Find by working directory
            if (!string.IsNullOrEmpty(workDir))
            {
                // Skipped when no directory is given, since the empty string would fail in
                // GetFullPath.
                process = FindProcessByWorkingDirectory(workDir);
                if (process != null) return process;
            }

            // Method 3: Find by command line containing exe name
            string exeFileName = Path.GetFileName(exePath);
            // Uses the file name with extension, e.g. "smtprelay.exe", as command-line text.
            process = FindProcessByCommandLine(exeFileName);
            if (process != null) return process;

            // Method 4: Find any process with similar name pattern
            try
            {
                // Last resort: any process whose lower-cased name contains both "smtp" and
                // "relay", in whatever order GetProcesses returns them.
                foreach (var p in Process.GetProcesses())
                {
                    try
                    {
                        string procName = p.ProcessName.ToLowerInvariant();
                        if (procName.Contains("smtp") && procName.Contains("relay"))
                        {
                            // Matches here are not checked against exePath, so an unrelated
                            // process with such a name can be returned.
                            return p;
                        }
                    }
                    catch { /* Skip processes we can't access */ }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error during process pattern matching: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Kill processes forcefully by name
        /// </summary>
        public static int KillProcessesByName(string processName)
        {
            // Counts only Kill calls that returned without throwing.
            int killedCount = 0;
            try
            {
                var processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    try
                    {
                        // Kill ends the process at once, with no chance for it to shut down
                        // cleanly.
                        process.Kill();
                        killedCount++;
                    }
                    catch (Exception ex)
                    {
                        // One failure, such as access denied or a process that already exited, is
                        // logged and the loop moves on to the rest.
                        Log.Error($"Error killing process {process.Id}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error killing processes by name: {ex.Message}");
            }
            return killedCount;
        }

        /// <summary>
        /// Kill processes by pattern matching
        /// </summary>
        public static int KillProcessesByPattern(string pattern)
        {
            // Terminates in two passes: gather candidates by name, then confirm each one by its
            // executable path before ending it.
            int killedCount = 0;

            try
            {
                // Get all processes that might be SMTP Relay
                var allProcesses = Process.GetProcesses();
                var candidatesForTermination = new List<Process>();

                foreach (var process in allProcesses)
                {
                    try
                    {
                        // Reading ProcessName can throw for a process that exits mid-loop; the
                        // empty catch below skips it.
                        string processName = process.ProcessName.ToLowerInvariant();

                        // Check for various SMTP Relay identifiers
                        if (processName.Contains(pattern.ToLowerInvariant()) && (
                            processName.Contains("relay") ||
                            processName == "smtprelay" ||
                            processName == "smtp-relay"))
                        {
                            // With pattern "smtp", a process named "smtprelay" gets here because
                            // its name contains both "smtp" and "relay".
                            candidatesForTermination.Add(process);
                        }
                    }
                    catch { /* Skip processes we can't access */ }
                }

                // Attempt to terminate all matching processes
                foreach (var process in candidatesForTermination)
                {
                    try
                    {
                        // Additional safety check - verify this is actually our process
                        bool isTargetProcess = false;

                        try
                        {
                            // MainModule can throw for processes the caller cannot inspect; the
                            // catch below then falls back to the exact name "smtprelay".
                            string mainModule = process.MainModule?.FileName ?? string.Empty;
                            // Check if executable name contains our target
                            if (!string.IsNullOrEmpty(mainModule) &&
                                (mainModule.ToLowerInvariant().Contains("smtprelay.exe") ||
                                 mainModule.ToLowerInvariant().Contains("smtp-relay.exe")))
                            {
                                // A path such as "C:\Relay\SmtpRelay.exe" is accepted because the
                                // check runs on the lower-cased path.
                                isTargetProcess = true;
                            }
                            else
                            {
                                // Fallback to process name check
                                string procName = process.ProcessName.ToLowerInvariant();
                                // Without a matching module path, only the exact names "smtprelay"
                                // and "smtp-relay" count as targets.
                                isTargetProcess = procName == "smtprelay" || procName == "smtp-relay";
                            }
                        }
                        catch
                        {
                            // If we can't check executable path, rely on process name
                            isTargetProcess = process.ProcessName.ToLowerInvariant() == "smtprelay";
                        }

                        // CloseMainWindow only posts a close request to a process that has a main
                        // window; a console process waits the full 3000 ms and is then killed.
                        if (isTargetProcess)
                        {
                            // Terminate the process
                            process.CloseMainWindow(); // Try graceful shutdown first

                            // Wait a reasonable time for graceful termination
                            bool exited = process.WaitForExit(3000);

                            // Kill runs only after the graceful wait fails, so a process that
                            // exits within 3 s is never force-killed.
                            if (!exited)
                            {
                                // If still running after waiting, force kill
                                process.Kill();
                            }

                            // The count rises once Kill or the wait has returned without throwing.
                            Log.Info($"Terminated SMTP Relay process: {process.ProcessName} (PID: {process.Id})");
                            killedCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one process is logged and the loop moves on to the other
                        // candidates.
                        Log.Error($"Error killing process {process.Id}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // An empty pattern matches every name, leaving the relay checks as the only
                // filter.
                Log.Error($"Error killing processes by pattern: {ex.Message}");
            }

            return killedCount;
        }

        /// <summary>
        /// Check if a process is running and responding
        /// </summary>
        public static bool IsProcessResponsive(Process process)
        {
            // Any failure reports false, so the caller cannot tell a hung window from an
            // unreadable or exited process.
            try
            {
                // HasExited throws for processes the caller cannot open; that lands in the
                // Win32Exception or InvalidOperationException handler below.
                if (process == null || process.HasExited)
                    return false;

                // Zero for processes without a visible main window, which includes typical console
                // and service processes.
                IntPtr handle = process.MainWindowHandle;

                // If no window, process is still responsive via other means (console app)
                if (handle == IntPtr.Zero || !IsWindow(handle))
                    return true;

                // For windowed processes, check responsiveness
                IntPtr result;
                // Waits at most 1000 ms for the window thread to handle WM_NULL.
                IntPtr rc = SendMessageTimeout(handle, WM_NULL, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 1000, out result);

                // A non-zero result means the message was processed in time, so the window is
                // taken as responsive.
                return (rc != IntPtr.Zero);
            }
            catch (Win32Exception)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            catch (Exception ex)
            {
                Log.Error($"Error checking if process is responsive: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Get memory consumption of process (in MB) with error handling
        /// </summary>
        public static double GetProcessMemoryUsageMB(Process process)
        {
            try
            {
                // Zero is also returned for null, exited or failing processes, so a zero reading
                // does not prove an idle process.
                if (process == null || process.HasExited) return 0;
                // Refresh drops the values Process cached on an earlier read, so the figure is
                // current.
                process.Refresh();
                // Converts bytes to mebibytes: 52,428,800 bytes / 1,048,576 = 50.0.
                return process.PrivateMemorySize64 / (1024.0 * 1024.0);
            }
            catch (Exception ex)
            {
                Log.Error($"Error getting process memory usage: {ex.Message}");
                return 0;
            }
        }

        #endregion

        #region IniFile functions

        /// <summary>
        /// Keeps sections and keys in dictionaries that ignore case, so "[Relay]" and "[relay]" are
        /// one section, and "Port" and "PORT" are one key.
        /// </summary>
        [Serializable]
        public class IniFile
        {
            private string _filePath;
            /// <summary>
            /// The key "" holds keys that appear before any section header.
            /// </summary>
            private Dictionary<string, Dictionary<string, string>> _sections;

            public IniFile(string filePath)
            {
                _filePath = filePath;
                _sections = new Dictionary<string, Dictionary<string, string>>(
                    StringComparer.OrdinalIgnoreCase);

                // Reads the file at construction time; later changes to the file on disk are not
                // seen.
                Load();
            }

            private void Load()
            {
                // A missing file leaves the dictionary empty, and values are then only added
                // through SetValue.
                if (!File.Exists(_filePath)) return;

                var currentSection = "";
                var section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Created up front so key lines before the first header have a section to go into.
                _sections[currentSection] = section;

                string[] lines = File.ReadAllLines(_filePath);

                foreach (string line in lines)
                {
                    string trimmed = line.Trim();

                    // Blank lines and lines starting with # or ; are dropped here and are not
                    // written back by Save.
                    if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#") || trimmed.StartsWith(";"))
                        continue;

                    // Check if it's a section header
                    if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    {
                        // "[Relay]" becomes "Relay"; text inside the brackets is not trimmed.
                        currentSection = trimmed.Substring(1, trimmed.Length - 2);
                        // A repeated header reopens the existing section, so its keys merge and a
                        // later duplicate key overwrites the earlier one.
                        if (!_sections.TryGetValue(currentSection, out section))
                        {
                            section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            _sections[currentSection] = section;
                        }
                        continue;
                    }

                    // Parse key=value
                    int pos = trimmed.IndexOf('=');
                    // Requires a non-empty key: "=x" and lines without '=' are ignored.
                    if (pos > 0)
                    {
                        string key = trimmed.Substring(0, pos).Trim();
                        // Splits at the first '=', so "Url = a=b " gives key "Url" and value
                        // "a=b".
                        string value = trimmed.Substring(pos + 1).Trim();
                        section[key] = value;
                    }
                }
            }

            /// <summary>
            /// Rewrites the whole file from memory, so comments, blank lines and the original key
            /// order are not kept.
            /// </summary>
            public void Save()
            {
                var sb = new StringBuilder();

                // Save default section (no section header)
                if (_sections.TryGetValue("", out var defaultSection) && defaultSection.Count > 0)
                {
                    foreach (var kvp in defaultSection)
                    {
                        sb.AppendLine($"{kvp.Key}={kvp.Value}");
                    }
                    sb.AppendLine();
                }

                // Save named sections
                foreach (var section in _sections)
                {
                    if (!string.IsNullOrEmpty(section.Key))
                    {
                        sb.AppendLine($"[{section.Key}]");
                        foreach (var kvp in section.Value)
                        {
                            sb.AppendLine($"{kvp.Key}={kvp.Value}");
                        }
                        sb.AppendLine();
                    }
                }

                // Overwrites the file and creates it if it does not exist.
                File.WriteAllText(_filePath, sb.ToString());
            }

            public string GetStrVal(string key, string defaultValue, string section)
            {
                // Section and key must not be null, since Dictionary lookup throws on a null key.
                if (_sections.TryGetValue(section, out var sec) && sec.TryGetValue(key, out var value))
                {
                    return value;
                }
                return defaultValue;
            }

            public int GetIntVal(string key, int defaultValue, string section)
            {
                // An empty fallback fails int.TryParse, so a missing key and a non-numeric value
                // both yield defaultValue.
                string strValue = GetStrVal(key, string.Empty, section);
                if (int.TryParse(strValue, out int result))
                    return result;
                return defaultValue;
            }

            public bool GetBoolVal(string key, bool defaultValue, string section)
            {
                string strValue = GetStrVal(key, string.Empty, section);
                // The default applies only when the key is missing or its value is empty.
                if (string.IsNullOrEmpty(strValue)) return defaultValue;

                strValue = strValue.ToLowerInvariant();
                // Only "true", "yes", "1" or "on", in any case, mean true; any other text, such as
                // "no" or "2", gives false rather than the default.
                return strValue == "true" || strValue == "yes" || strValue == "1" || strValue == "on";
            }

            public void SetValue(string key, string value, string section)
            {
                // Setting a value in a new section creates that section, and Save then writes it.
                if (!_sections.TryGetValue(section, out var sec))
                {
                    sec = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    _sections[section] = sec;
                }

                sec[key] = value;
            }

            public void SetValue(string key, int value, string section)
            {
                // Uses the current culture's number format.
                SetValue(key, value.ToString(), section);
            }

            public void SetValue(string key, bool value, string section)
            {
                // Writes lower-case "true" or "false", which GetBoolVal reads back.
                SetValue(key, value ? "true" : "false", section);
            }

            // Overloads without section parameter for backward compatibility
            public string GetStrVal(string key, string defaultValue) => GetStrVal(key, defaultValue, "");
            /// <summary>
            /// These overloads all work on the "" section, the keys that Save writes before any
            /// header.
            /// </summary>
            public int GetIntVal(string key, int defaultValue) => GetIntVal(key, defaultValue, "");
            public bool GetBoolVal(string key, bool defaultValue) => GetBoolVal(key, defaultValue, "");
            public void SetValue(string key, string value) => SetValue(key, value, "");
            public void SetValue(string key, int value) => SetValue(key, value, "");
            public void SetValue(string key, bool value) => SetValue(key, value, "");
        }

        #endregion
    }
}
