/*
 * A final pane that can run the post-install wizard executable from INSTALLDIR before moving on to
 * SetupCompleteViewModel. When LaunchPostInstallWizard is set, Next clears _canMoveForward so
 * Validated reports false, then starts the background worker. In interactive mode it also asks the
 * controller to refresh the pane. The worker runs e2k7wiz.exe with "clean-silent" or "clean",
 * waits for it to exit, then navigates on. Otherwise Next navigates straight to the completion
 * pane.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using NLog;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class LaunchPostInstallWizardViewModel : ApplyCompleteViewModel<SetupCompleteViewModel>
    {
        public IWizardNavigator Navigator {get;set;}
        public IInstallerCore Installer { get; set; }

        public LaunchPostInstallWizardViewModel() 
        {
            FinishButtonEnabled = false;
            NavigationButtonsEnabled = true;
            BackButtonEnabled = false;
            // Starts true, so the pane validates until Next begins the launch.
            _canMoveForward = true;
            _worker = new BackgroundWorker();
            _worker.DoWork += (sender, args) =>
                                  {
                                    var INSTALLDIR = Installer.GetStringVariable("INSTALLDIR");
                                    Log.Info("Launching post install wizard from [{0}]", INSTALLDIR);
                                    // WaitForExit blocks the worker thread rather than the UI
                                    // until the tool finishes; navigation follows only after that.
                                    using (var process = Process.Start(Path.Combine(INSTALLDIR, "e2k7wiz.exe"), IsSilent ? "clean-silent" : "clean"))
                                        process.WaitForExit();
                                    Navigator.NavigateTo<SetupCompleteViewModel>();
                                  };
        }

        bool _canMoveForward;

        public bool LaunchPostInstallWizard { get; set; }

        readonly BackgroundWorker _worker;
        public override bool Validated()
        {
             return _canMoveForward;
        }

        public override void Next(IWizardNavigator navigator)
        {
            if (LaunchPostInstallWizard)
            {
                _canMoveForward = false;
                _worker.RunWorkerAsync();
                if(!IsSilent)
                    WizardController.NotifyPaneChange();
            }
            else
            {
                Navigator.NavigateTo<SetupCompleteViewModel>();
            }
        }
    }
}
