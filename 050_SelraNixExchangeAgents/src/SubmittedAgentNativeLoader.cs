using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace SelraNix.ExchangeAgents
{
    /// <summary>
    /// Preloads the native dependency (propbag_x64.dll) from the known installation
    /// directories, so it is already loaded when the Scan Engine COM server that
    /// depends on it is activated.
    /// </summary>
    internal static class SubmittedAgentNativeLoader
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Preloads propbag_x64.dll from the first installation directory that holds it.
        /// </summary>
        internal static void PreloadNativeDependencies()
        {
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            string programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");

            var searchDirs = new List<string>();

            // Search both the 64-bit and the 32-bit Program Files directories;
            // the second one is skipped when both name the same directory.
            string[] pfRoots = string.Equals(programFilesX86, programFiles, StringComparison.OrdinalIgnoreCase)
                ? new string[] { programFiles }
                : new string[] { programFiles, programFilesX86 };
            foreach (string pfRoot in pfRoots)
            {
                if (string.IsNullOrEmpty(pfRoot))
                    continue;

                string landetroRoot = Path.Combine(pfRoot, "Contoso");

                // EmailSecurity / AntiSpam
                string mailEssDir = Path.Combine(landetroRoot, "MailEssentials");
                searchDirs.Add(Path.Combine(mailEssDir, "EmailSecurity"));
                searchDirs.Add(Path.Combine(mailEssDir, "AntiSpam"));

                // MailSecurity
                string cntSecDir = Path.Combine(landetroRoot, "SelraNix");
                searchDirs.Add(Path.Combine(cntSecDir, "MailSecurity"));
            }

            foreach (string dir in searchDirs)
            {
                try
                {
                    string propBagPath = Path.Combine(dir, "propbag_x64.dll");
                    if (File.Exists(propBagPath))
                    {
                        IntPtr hModule = LoadLibrary(propBagPath);
                        if (hModule != IntPtr.Zero)
                        {
                            Trace.WriteLine(
                                "Loaded native dependency: " + propBagPath,
                                "FenroTia");
                            return;
                        }
                    }
                }
                catch
                {
                    // Non-fatal: the next search directory is tried.
                }
            }
        }
    }
}
