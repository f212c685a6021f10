/*
 * Handles a request to leave setup: it can first ask a localized Yes/No question, then tells the
 * bootstrapper engine to quit with ExitCode. When it is called with the CancelEventArgs of a
 * window's Closing event, which the OnClosing attached behaviour passes in, it sets Cancel so that
 * a declined confirmation keeps the window open.
 */
using System.ComponentModel;
using System.Windows;
using MailEssentials.Installer.UX.Core;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.UX.Commands
{
    public class ExitInstallCommand : BaseCommand
    {
        public ExitInstallCommand()
        {
            ExitCode = 0;
            ShowWarning = false;
        }

        public override void Execute(object o)
        {
            var cancelArgs = o as CancelEventArgs;
            // Starts as Yes so that, with ShowWarning off, the quit path runs without a prompt.
            MessageBoxResult result = MessageBoxResult.Yes;
            ILocalizationDictionary dictionary = LocalizationCore.GetCurrentDictionary();
            string warningMessage = dictionary.Translate("ExitInstallCommand", "WarningMessage");
            // Falls back to built-in text when the current dictionary returns nothing for this
            // key.
            if (string.IsNullOrEmpty(warningMessage)) warningMessage = "**Are you sure you want to cancel setup?";
            string warningTitle = dictionary.Translate("ExitInstallCommand", "WarningTitle");
            if (string.IsNullOrEmpty(warningTitle)) warningTitle = "**Cancel Setup";

            if (ShowWarning)
            {
                result = MessageBox.Show(warningMessage,
                                            warningTitle, MessageBoxButton.YesNo,
                                            MessageBoxImage.Warning);
            }
            
            if (result == MessageBoxResult.Yes)
            {
                InstallerCore.Instance.Engine.Quit(ExitCode);
                // Lets the window finish closing; this is skipped when the parameter is not a
                // CancelEventArgs.
                if (cancelArgs != null) cancelArgs.Cancel = false;

            }
            else
            {
                // Answering No cancels the Closing event, so the window stays open and the engine
                // keeps running.
                if (cancelArgs != null) cancelArgs.Cancel = true;
            }
        }

        public int ExitCode
        {
            get;
            set;
        }

        public bool ShowWarning
        {
            get;
            set;
        }
    }
}
