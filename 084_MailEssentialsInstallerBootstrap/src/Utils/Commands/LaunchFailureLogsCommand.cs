/*
 * Opens the bundle log in Notepad. It reads the "WixBundleLog" variable from the installer core
 * and, if a file exists at that path, starts notepad.exe on it. If no file exists there, nothing
 * happens, and a failure to start the process is logged, not thrown.
 */
using System.Diagnostics;
using System.IO;
using MailEssentials.Installer.Bootstrapper.Ux;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Utils.Commands
{
    public class LaunchFailureLogsCommand : BaseCommand
    {
        public IInstallerCore Installer { get; set; }

        public override void Execute()
        {
            string logFile = Installer.GetStringVariable("WixBundleLog");

            string installLogFilePath = logFile;
            if (File.Exists(installLogFilePath))
            {
                try
                {
                    Process.Start(@"c:\Windows\system32\notepad.exe", installLogFilePath);
                }
                catch (System.Exception ex)
                {
                    Log.Error("Failed to display installlogs: {0}", ex);
                }
            }
        }
    }
}
