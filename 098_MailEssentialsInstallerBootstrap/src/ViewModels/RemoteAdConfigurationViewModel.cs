/*
 * Tests remote AD settings on a background worker and, on success, records the result and moves to
 * email configuration.
 */
using System;
using System.ComponentModel;
using MEC.Sid;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class RemoteAdConfigurationViewModel : ConfigurationViewModelBase<RemoteAdConfigurationViewModel>
    {
        public RemoteAdConfigurationViewModel()
        {
            // The DoWork handler runs ConnectionWorkerWork, so once the worker is started the test
            // runs off the calling thread.
            _connectionTestWorker = new BackgroundWorker();
            _connectionTestWorker.DoWork += delegate
            {
                ConnectionWorkerWork();
            };
        }

        protected override void ProcessWorker(string decryptedPassword)
        {
            Log.Info("Checking remote ad settings ...");

            // The test may rewrite _useGfidirectory through the ref argument, so the branch below
            // reads the value it reports.
            bool testSuccessful = GetSId.IsRemoteADTestSuccessful(_domainControllerAddress, _userName, decryptedPassword,
                (int) _ldapPort, _useSsl, ref _useGfidirectory);

            if (testSuccessful)
            {
                // Success counts only when _useGfidirectory comes back false. That value is stored
                // lowercase in RAD_USEGFIDIRECTORY, and navigation happens from within the worker.
                if (_useGfidirectory == false)
                {
                    Installer.SetStringVariable("RAD_USEGFIDIRECTORY", _useGfidirectory.ToString().ToLower());
                    Log.Info("Testing ADSettings returned success");
                    RadTestSuccessful = true;
                    Navigator.NavigateTo<EmailConfigurationViewModel>();
                }
                else
                {
                    Log.Warn("Provided information point to a LANDETRO Directory installation. Test failed.");
                    RadTestFailed = true;
                }
            }
            else
            {
                Log.Warn("Testing ADSettings returned an null AD Items or count of AD Items is zero");
                RadTestFailed = true;
            }
        }
    }
}
