using MailEssentials.Installer.Bootstrapper.Ux;
using System;
using System.Diagnostics;
using System.IO;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands
{
    /// <summary>
    /// Provides a command that opens log files after an unexpected failure.
    /// </summary>
    public class LaunchFailureLogsCommand : BaseCommand
    {
        /// <summary>
        /// Gets or sets the Installer.
        /// </summary>
        /// <value>The installer.</value>
        public IInstallerCore Installer { get; set; }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            var logFile = Installer.GetStringVariable("WixBundleLog");

            //open open main bootstrapper log file
            string logFileName = logFile;
            if (File.Exists(logFileName))
            {
                try
                {
                    //launch log file
                    Process.Start("c:\\Windows\\system32\\notepad.exe", logFileName);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to display installlogs: {0}", ex);
                }
            }
        }
    }
}
