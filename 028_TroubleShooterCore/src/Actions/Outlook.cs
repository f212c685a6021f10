/*
 * Reports the installed Outlook version, its bitness and the file version of Outlook.exe, read
 * from the registry and the file system. Execute calls GetOutlookVersion first and turns its
 * two-character result into an Office key name such as NN.0. Only when that name is non-empty does
 * it pass it to GetOutlookBitness and GetOutlookExecVersion. Those two read HKLM under the Office
 * key and fall back to the Wow6432Node copy. All three helpers catch their own exceptions and
 * return text in place of the value, so the action itself fails mainly when the output file cannot
 * be written.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Action for collecting MS Outlook info
    /// </summary>
    public class Outlook : IAction
    {
        public Outlook()
        {
        }

        /// <summary>
        /// Outlook action implementation
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("Outlook Action starting <<<");
            StreamWriter outFile = null;

            try
            {
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_Outlook);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    string outlookVersion = GetOutlookVersion();
                    // The helper returns only the major number, so .0 is appended to form the
                    // Office registry key name, turning NN into NN.0.
                    string mail = string.IsNullOrWhiteSpace(outlookVersion) ? string.Empty : string.Format("{0}.0", outlookVersion);
                    outFile.WriteLine(StringExt.InfoLine("MS Outlook version", mail));

                    // Without a version there is no key to look under, so bitness and executable
                    // details are left out and the file holds just the version line.
                    if (!string.IsNullOrWhiteSpace(mail))
                    {
                        outFile.WriteLine(StringExt.InfoLine("Bitness", GetOutlookBitness(mail)));
                        outFile.WriteLine();
                        outFile.WriteLine("MS Outlook executable file version");
                        // The helper returns either FileVersionInfo's multi-line text or an error
                        // message, which is written as is below the label.
                        outFile.WriteLine(GetOutlookExecVersion(mail));
                    }

                    outFile.Flush();
                }

                Log.Info("Outlook Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                action.Message = string.Format(Resources.Msg_Outlook, Resources.Name_Outlook);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: Outlook Action failed with error: {0}", ex));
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
        /// Get Outlook version
        /// </summary>
        /// <returns>Outlook version if available else string empty</returns>
        private String GetOutlookVersion()
        {
            RegistryKey key = null;
            // CurVer is read first through HKLM\SOFTWARE\Classes and then through
            // HKEY_CLASSES_ROOT, which also merges in per-user class registrations.
            String path = @"SOFTWARE\Classes\Outlook.Application\CurVer";
            String relativepath = @"Outlook.Application\CurVer";

            try
            {
                string version = string.Empty;

                using (key = Registry.LocalMachine.OpenSubKey(path, false))
                {
                    if (key != null)
                    {
                        // The default value of CurVer holds the versioned ProgID, such as
                        // Outlook.Application.NN.
                        version = Convert.ToString(key.GetValue(null));                       
                    }
                }

                // Get CurVer from HKEY_CLASSES_ROOT
                if (string.IsNullOrWhiteSpace(version))
                {
                    using (key = Registry.ClassesRoot.OpenSubKey(relativepath, false))
                    {
                        if (key != null)
                        {
                            version = Convert.ToString(key.GetValue(null));                            
                        }
                    }
                }

                // When both keys give nothing, an empty string is returned, which Execute treats
                // as no Outlook version.
                if (string.IsNullOrWhiteSpace(version))
                {
                    return string.Empty;                    
                }

                // Need last 2 chars of the version
                return StringExt.GetLast(version, 2);                
            }
            catch (Exception)
            {
                // Any registry error yields this fixed text instead of a version.
                return "Version not retrieved";
            }
        }

        /// <summary>
        /// Get MS Outlook Bitness
        /// </summary>
        /// <param name="version">Version of Outlook to be fetched</param>
        /// <returns>Bitness if available else customized message</returns>
        private string GetOutlookBitness(string version)
        {
            string keyName = "Bitness";
            RegistryKey key = null;
            // The version argument is the key name built by Execute, such as NN.0. The native path
            // is tried first, then the Wow6432Node path that 32-bit registrations use on 64-bit
            // Windows.
            String path = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Outlook", version);
            String wow6432pPath = string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Office\{0}\Outlook", version);

            try
            {
                string bitness = string.Empty;

                using (key = Registry.LocalMachine.OpenSubKey(path, false))
                {
                    if (key != null)
                    {
                        bitness = Convert.ToString(key.GetValue(keyName));                                            
                    }

                    // The fallback runs when the first key is missing or has no Bitness value.
                    if (string.IsNullOrWhiteSpace(bitness))
                    {
                        using (key = Registry.LocalMachine.OpenSubKey(wow6432pPath, false))
                        {
                            if (key != null)
                            {
                                bitness = Convert.ToString(key.GetValue(keyName));
                            }
                        }
                    }
                }

                // An absent value is also reported as x86.
                if (string.IsNullOrWhiteSpace(bitness))
                {
                    // not mentioned key means 32 bit
                    return "x86";
                }

                // The stored text is returned unchanged, for example x64.
                return bitness;
            }
            catch (Exception)
            {
                // Registry access errors are reported with a resource message rather than thrown.
                return Resources.Error_Outlook_bitness;
            }
        }

        /// <summary>
        /// Get MS Outlook executable file version
        /// </summary>
        /// <param name="version">Version of Outlook to be fetched</param>
        /// <returns>Executable file version if available else customized message</returns>
        private string GetOutlookExecVersion(string version)
        {
            string keyName = "Path";
            RegistryKey key = null;
            // Uses the same two-location lookup as for bitness, but reads the Path value under
            // InstallRoot, which holds the folder containing Outlook.exe.
            String path = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Outlook\InstallRoot", version);
            String wow6432pPath = string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Office\{0}\Outlook\InstallRoot", version);

            try
            {
                string installRootPath = string.Empty;

                using (key = Registry.LocalMachine.OpenSubKey(path, false))
                {
                    if (key != null)
                    {
                        installRootPath = Convert.ToString(key.GetValue(keyName));       
                    }
                    
                    if (string.IsNullOrWhiteSpace(installRootPath))
                    {
                        using (key = Registry.LocalMachine.OpenSubKey(wow6432pPath, false))
                        {
                            if (key != null)
                            {
                                installRootPath = Convert.ToString(key.GetValue(keyName));
                            }
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(installRootPath))
                {
                    return Resources.Error_Outlook_verion;
                }

                // Path.Combine adds a separator only if the stored folder lacks one, so both
                // C:\Office\ and C:\Office give C:\Office\Outlook.exe.
                installRootPath = Path.Combine(installRootPath, "Outlook.exe");
                if (File.Exists(installRootPath))
                {
                    // FileVersionInfo.ToString returns several labelled lines, such as file name,
                    // versions and language, which are written as one block.
                    return FileVersionInfo.GetVersionInfo(installRootPath).ToString();
                }
                
                // Outlook exe file not valid. So not proceeding further
                return Resources.Error_Outlook_verion;
            }
            catch (Exception)
            {
                // A missing key, a missing executable and any exception all return the same
                // resource text, so the output file cannot tell them apart.
                return Resources.Error_Outlook_verion;
            }
        }
    }
}
