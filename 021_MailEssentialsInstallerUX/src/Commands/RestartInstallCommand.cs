using MailEssentials.Installer.UX.Core;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.UX.Commands
{
    /// <summary>
    /// Command that can be executed during the apply phase after plan is completed.
    /// </summary>
    public class RestartInstallCommand : BaseCommand<ApplyCompleteEventArgs>
    {
        public override void Execute(ApplyCompleteEventArgs parameter)
        {
            Log.Info("Checking if a restart is necessary [{0}][{1}]...", parameter.Restart, parameter.Status);
            if (parameter.Restart != ApplyRestart.None)
            {
                Log.Info("Restarting machine ...");
                parameter.Result = Result.Restart;
            }
        }
    }
}
