/*
 * Reports which .NET Framework versions the registry marks as installed and copies a few runtime
 * files from each framework folder found into the target folder. Execute fills the install-root
 * list, then InstalledDotNetVersions walks the registry subkeys and calls GetDotNetVersion for
 * each key. That call collects version numbers and, as a side effect, records framework folders in
 * onDiskVersions. The version list is written to the action's file, and only afterwards does the
 * copy loop read onDiskVersions, so the enumeration must run first. Execute resets both list
 * fields at the start of each run.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Action for .Net framework details
    /// </summary>
    internal class DotNetFramework : IAction
    {
        private String productPath = String.Empty;
        private String filePath = String.Empty;

        /// <summary>
        /// List of dotnet versions found to be on the disk
        /// </summary>
        private List<String> onDiskVersions;

        /// <summary>
        /// List of dotnet install paths
        /// </summary>
        private List<String> dotnetInstallPaths;

        public DotNetFramework()
        {
        }

        /// <summary>
        /// Execute Action for collecting .Net framework detail
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("DotNetFramework Action starting <<<");

            string net = @"Microsoft.NET\Framework";
            string net64 = @"Microsoft.NET\Framework64";
            // These paths are relative to a framework version folder, and the config subfolder is
            // dropped on copy because only the file name is kept in the target.
            string[] filesToCopy = new string[] { @"config\machine.config", @"SOS.dll", @"mscordacwks.dll"};

            // The two framework roots under the Windows folder, 32-bit first and then 64-bit. This
            // list must be filled before InstalledDotNetVersions runs, because every version
            // subkey name is probed under both roots.
            dotnetInstallPaths = new List<string>();
            dotnetInstallPaths.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), net));
            dotnetInstallPaths.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), net64));


            // Filled by GetDotNetVersion with distinct folder paths and read afterwards by the
            // copy loop.
            onDiskVersions = new List<string>();
            StreamWriter outFile = null;

            try
            {
                ct.ThrowIfCancellationRequested();
                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_DotNet);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    // Enumerating the versions also fills onDiskVersions, which the copy loop
                    // below depends on.
                    foreach (Version version in InstalledDotNetVersions())
                    {
                        outFile.WriteLine(StringExt.InfoLine("Installed Framework version", version.ToString()));
                    }

                    outFile.Flush();
                }

                // Each folder has its own try, so a failure in one folder skips that folder's
                // remaining files but not the other folders.
                foreach (string s in onDiskVersions)
                {
                    try
                    {
                        foreach (string file in filesToCopy)
                        {
                            string source = Path.Combine(s, file);
                            if (File.Exists(source))
                            {
                                // Joins the action folder with the framework root name and the
                                // version folder name. For example, s = ...\Framework64\vX with
                                // Folder "dotnet" gives "dotnet Framework64 vX".
                                string net32or64Folder = string.Format("{0} {1} {2}", action.Folder, new DirectoryInfo(s).Parent.Name, new DirectoryInfo(s).Name);
                                // DirectoryInfo(...).Name keeps only the text after the last
                                // separator, so a Folder value containing a backslash is cut down
                                // to its final segment. Create does nothing if the folder already
                                // exists.
                                DirectoryInfo dir = new DirectoryInfo(Path.Combine(model.TargetFolder, new DirectoryInfo(net32or64Folder).Name));
                                dir.Create();
                                string target = Path.Combine(dir.ToString(), Path.GetFileName(file));
                                // File.Copy without overwrite throws if the target already exists,
                                // and the surrounding catch then skips the rest of this folder.
                                File.Copy(source, target);
                            }
                        }

                    }
                    catch (Exception)
                    { }
                }

                Log.Info("DotNetFramework Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                action.Message = string.Format(Resources.Msg_DotNet, Resources.Name_DotNet);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: DotNetFramework Action failed with error: {0}", ex));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns each distinct installed version once, in the order found, and returns an empty
        /// collection if the NDP key is missing. For every version subkey it probes both install
        /// roots. For each root it checks the subkey itself and its Client and Full children, since
        /// any of the three may carry Install and Version values.
        /// </summary>
        private Collection<Version> InstalledDotNetVersions()
        {
            Collection<Version> versions = new Collection<Version>();

            using (RegistryKey installedVersions = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP"))
            {
                if(installedVersions != null)
                {
                    string[] versionNames = installedVersions.GetSubKeyNames();
                    foreach (string versionName in versionNames)
                    {
                        foreach (string dotnetInstallPath in dotnetInstallPaths) 
                        {
                            // OpenSubKey returns null for a missing Client or Full child, and
                            // GetDotNetVersion accepts a null key, in which case it only checks
                            // the folder on disk.
                            using (RegistryKey versionKey = installedVersions.OpenSubKey(versionName))
                            using (RegistryKey clientKey = versionKey.OpenSubKey("Client"))
                            using (RegistryKey fullKey = versionKey.OpenSubKey("Full"))
                            {
                                GetDotNetVersion(versionKey, versionName, versions, dotnetInstallPath);
                                GetDotNetVersion(clientKey, versionName, versions, dotnetInstallPath);
                                GetDotNetVersion(fullKey, versionName, versions, dotnetInstallPath);
                            }
                        }
                    }
                }                                
            }

            return versions;
        }

        /// <summary>
        /// Does two independent things for one registry key. First it records a framework folder:
        /// the install root plus the subkey name if that directory exists, otherwise the key's
        /// InstallPath value. Then, if the key's Install value is 1, it adds the key's version to
        /// versions unless an equal Version is already there.
        /// </summary>
        private void GetDotNetVersion(RegistryKey parentKey, string subVersionName, Collection<Version> versions, string dotnetInstallPath)
        {
            string installPath = Path.Combine(dotnetInstallPath, subVersionName);
            if (System.IO.Directory.Exists(installPath))
            {
                if (!onDiskVersions.Contains(installPath))
                {
                    onDiskVersions.Add(installPath);
                }
            }            
            else if (parentKey != null && parentKey.GetValue("InstallPath") != null)
            {
                // InstallPath is recorded as stored without checking that the folder exists, and
                // the copy loop later tests each file with File.Exists.
                installPath = Convert.ToString(parentKey.GetValue("InstallPath"));
                if (!onDiskVersions.Contains(installPath))
                {
                    onDiskVersions.Add(installPath);
                }
            }

            if (parentKey != null)
            {
                // Convert.ToString gives an empty string for a missing value and "1" for a DWORD
                // of 1, so only an explicit 1 counts as installed.
                string install = Convert.ToString(parentKey.GetValue("Install"));
                if (install == "1")
                {
                    string version = Convert.ToString(parentKey.GetValue("Version"));
                    // Without a Version value the subkey name is used minus a leading v, so "v3.5"
                    // becomes "3.5". A string that Version cannot parse (it needs at least
                    // major.minor) throws, which ends the enumeration and makes Execute mark the
                    // action Failed.
                    if (string.IsNullOrEmpty(version))
                    {
                        if (subVersionName.StartsWith("v"))
                        {
                            version = subVersionName.Substring(1);
                        }
                        else
                        {
                            version = subVersionName;
                        }
                    }

                    Version dotNetVersion = new Version(version);
                    // Version compares by value, so a number reported by the parent, Client and
                    // Full keys, or under both install roots, is listed only once.
                    if (!versions.Contains(dotNetVersion))
                    {
                        versions.Add(dotNetVersion);
                    }
                }
            }
        }
    }
}
