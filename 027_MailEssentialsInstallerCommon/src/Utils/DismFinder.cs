/*
 * Builds the path to dism.exe in the system folder, choosing the native 64-bit copy when a 32-bit
 * process runs on 64-bit Windows.
 */
using System;
using System.IO;

namespace MailEssentials.Installer.Common.Utils
{
    public static class DismFinder
    {
        public static string GetDismPath()
        {
            var syspath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            if (!Environment.Is64BitProcess)
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    var winPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                    // sysnative bypasses the System32 redirection that a 32-bit process gets, so
                    // the 64-bit DISM runs.
                    return Path.Combine(winPath, "sysnative", "dism.exe");
                }
                return Path.Combine(syspath, "dism.exe");
            }
            return Path.Combine(syspath, "dism.exe");
        }
    }
}
