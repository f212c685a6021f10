/*
 * Reports whether an optional Windows feature exists and is enabled. It runs DISM with /online
 * /get-features and parses the text output into a map from feature name to enabled flag. Both
 * public queries take a lock on this instance and load the map only while it is empty, then read
 * it outside the lock. If DISM yields no features, every later call runs DISM again. Parsing pairs
 * each feature-name line with the state line that follows it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MailEssentials.Installer.Common.Utils;
using MailEssentials.Logger;

namespace MailEssentials.Installer.Common
{
    public class DismComponentFinder : IOsComponentFinder
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("DismComponentFinder");
        /// <summary>
        /// Maps each feature name to its enabled flag. A key that is present with false means the
        /// feature exists but its state was not "enabled", so IsAvailable returns true and
        /// IsInstalled returns false.
        /// </summary>
        private Dictionary<string, bool> _mapping = new Dictionary<string, bool>();
        private const string FeatureNameKey = "Feature Name :";
        private const string StateNameKey = "State :";

        public bool IsInstalled(string componentId)
        {
            lock (this)
            {
                if (_mapping.Count == 0)
                {
                    LoadOsComponents();
                }
            }
            if (!_mapping.ContainsKey(componentId))
            {
                return false;
            }
            return _mapping[componentId];
        }

        public bool IsAvailable(string componentId)
        {
            lock (this)
            {
                if (_mapping.Count == 0)
                {
                    LoadOsComponents();
                }
            }
            return _mapping.ContainsKey(componentId);
        }

        private void LoadOsComponents()
        {
            Log.Info("DismComponentFinder::LoadOsComponents() >> ");
            var dismPath = DismFinder.GetDismPath();
            Log.Info("Dism Path: {0}", dismPath);
            var handler = new System.Action<StreamReader>(reader =>
            {
                string line;
                string currid = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith(FeatureNameKey))
                    {
                        currid = line.Substring(FeatureNameKey.Length).Trim();
                        continue;
                    }
                    // A state line counts only after a name line, and resetting currid below makes
                    // a second state line without a new name ignored. For example, "Feature Name :
                    // X" followed by "State : Enabled" stores X as true, while "State : Disabled"
                    // stores X as false.
                    if (line.StartsWith(StateNameKey) && currid != null)
                    {
                        var state = line.Substring(StateNameKey.Length).Trim().ToLower();
                        _mapping[currid] = "enabled".Equals(state);
                        Log.Info("Found component [{0}][{1}]", currid, state);
                        currid = null;
                    }
                }
            });
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo(dismPath)
                {
                    Arguments = "/online /get-features",
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
                Log.Info("Detecting installed OS Components using DISM ...");
                process.Start();
                // Reads standard output on another thread while this one waits for exit, so the
                // child cannot stall on a full output pipe. EndInvoke passed as the callback
                // completes the asynchronous call.
                var reading = handler.BeginInvoke(process.StandardOutput, handler.EndInvoke, null);
                process.WaitForExit();
                // Also waits for the reader, because the process can exit before all of its
                // buffered output has been parsed into the map. The exit code is only logged, and
                // the map keeps whatever was parsed.
                reading.AsyncWaitHandle.WaitOne();
                var code = process.ExitCode;
                Log.Info("Detecting installed OS Components using DISM ... done [{0}]", code);
            }
            Log.Info("DismComponentFinder::LoadOsComponents() << ");
        }
    }
}
