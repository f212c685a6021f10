using System;
using MailEssentials.Installer.UX.Core;
using MailEssentials.Installer.UX.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.UX.Commands
{
    /// <summary>
    /// Command to execute once a user is ready to go through the rest of the install
    /// process. This command will trigger the execution of the install process using
    /// a given LaunchAction.
    /// </summary>
    public class StartInstallCommand: BaseCommand<LanguageSelectionViewModel>
    {
        public StartInstallCommand(): this(LaunchAction.Install)
        {
        }

        public StartInstallCommand(LaunchAction action)
        {
            Action = action;
        }

        /// <summary>
        /// Method to start the installer using the selected LaunchAction.
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(LanguageSelectionViewModel parameter)
        {
            if (parameter != null)
            {
                Log.Info("Language Selected: {0} / {1}", parameter.SelectedLanguage.Culture, parameter.SelectedLanguage.DisplayName);
                InstallerCore.Instance.Engine.StringVariables["INTERNAL_LANGID"] = parameter.SelectedLanguage.InternalId;
                InstallerCore.Instance.Engine.StringVariables["TRANSFORMID"] = parameter.SelectedLanguage.Culture;
            }

            Log.Info("Invoking install action: {0}", Action);
            InstallerCore.Instance.Plan(Action);
        }

        /// <summary>
        /// The action to execute
        /// </summary>
        public LaunchAction Action { get; set; }
    }
}
