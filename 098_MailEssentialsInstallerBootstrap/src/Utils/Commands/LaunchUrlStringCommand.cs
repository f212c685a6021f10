using MailEssentials.Installer.Bootstrapper.Ux;
using System;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils.Commands
{
    /// <summary>
    /// Provides a command that launches an arbitrary file.
    /// </summary>
    public class LaunchUrlStringCommand : BaseCommand<string>
    {
        /// <summary>
        /// Gets or sets the Process Activator.
        /// </summary>
        /// <value>The Process Activator.</value>
        public IProcessActivator ProcessActivator { get; set; }

        /// <summary>
        /// Launches a URL in the default browser.
        /// </summary>
        public override void Execute(string parameter)
        {
            Log.Info("LaunchUrlString::Execute() >>");
            Log.Info("Url: {0}", parameter);

            try
            {
                ProcessActivator.Launch(parameter);
            }
            catch (Exception ex)
            {
                Log.Error("LaunchUrl Exception: {0}", ex);
            }

            Log.Info("LaunchUrlString::Execute() <<");
        }
    }
}
