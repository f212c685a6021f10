using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.UiActions
{
    using LANDETRO.Installer.Actions.Core;
    using MailEssentials.Logger;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Installer 'UI thread' dialog actions.
    /// </summary>
    public class DialogCustomActions
    {
        /// <summary>
        /// Start background process to ask for more information with the installation requirements.
        /// </summary>
        /// <param name="session">The mods setup session.</param>
        /// <returns>MSI Install action result.</returns>
        [CustomAction]
        public static ActionResult InstallRequirementsTellMeMore(Session session)
        {
            var logger = session.GetLogger("TellMeMore");

            var actionData = session["INSTALLREQUIREMENTS"];

            if (String.IsNullOrEmpty(actionData))
            {
                logger.Info("Install Requirements is not set");
                return ActionResult.Success;
            }

            var actionStr = actionData.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            if (actionStr.Length < 2)
            {
                logger.Error("Not enough parameters ({0})", actionData);
                return ActionResult.Success;
            }

            logger.Info("Launching '{0}'", actionStr[1]);
            Process.Start(actionStr[1]);

            return ActionResult.Success;
        }
    }
}
