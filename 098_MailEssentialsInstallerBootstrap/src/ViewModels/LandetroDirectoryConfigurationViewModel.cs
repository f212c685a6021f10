/*
 * Configures the directory connection and the WCF port on top of ConfigurationViewModelBase. A
 * BackgroundWorker runs ConnectionWorkerWork. ProcessWorker tests the connection using the entered
 * controller, credentials, LDAP port and SSL choice. On success it stores RAD_USEGFIDIRECTORY,
 * marks the test successful and moves to email configuration; on failure it only flags the test as
 * failed. Setup loads RAD_WCF_PORT or falls back to DefaultWcfPort, and Commit writes the port
 * back after the base commit.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils.ValidationRules;
using MailEssentials.Installer.Bootstrapper.Ux.ViewModelling;
using MailEssentials.Installer.Bootstrapper.Wizard;
using NLog;
using Microsoft.Win32;
using MailEssentials.Utilities.WPF.Localization;
using MEC.Sid;
using System;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class LandetroDirectoryConfigurationViewModel : ConfigurationViewModelBase<LandetroDirectoryConfigurationViewModel>
    {
        /// <summary>
        /// Used when RAD_WCF_PORT is not yet set. It is applied through the WcfPort setter, so it
        /// is also logged and announced to bindings.
        /// </summary>
        public const int DefaultWcfPort = 61000;
        
        private long _wcfPort;
        
        private readonly LandetroDirectoryUsernameValidationRule _usernameValidation = new LandetroDirectoryUsernameValidationRule();

        /// <summary>
        /// Only the DoWork handler is attached here. A BackgroundWorker runs that handler on a
        /// thread-pool thread once RunWorkerAsync is called.
        /// </summary>
        public LandetroDirectoryConfigurationViewModel()
        {
            _connectionTestWorker = new BackgroundWorker();
            _connectionTestWorker.DoWork += (sender, args) => ConnectionWorkerWork();
        }


        /// <summary>
        /// The test writes its outcome into _useGfidirectory by ref, so the branch below reads this
        /// call's result, not the earlier value of the field. On success the flag is stored
        /// lowercased, so True becomes "true".
        /// </summary>
        protected override void ProcessWorker(string decryptedPassword)
        {
            Log.Info(LocalizationCore.GetCurrentDictionary().Translate("status_workerradgfidirectoryconnecting"));
            GetSId.IsLandetroDirectoryTestSuccessful(
                _domainControllerAddress, _userName, decryptedPassword, (int)_ldapPort, _useSsl, ref _useGfidirectory);


            if (_useGfidirectory)
            {
                Installer.SetStringVariable("RAD_USEGFIDIRECTORY", _useGfidirectory.ToString().ToLower());
                Log.Info(LocalizationCore.GetCurrentDictionary().Translate("status_workerradgfidirectoryconnected"));
                _radTestSuccessful = true;
                Navigator.NavigateTo<EmailConfigurationViewModel>();
            }
            else
            {
                Log.Warn(LocalizationCore.GetCurrentDictionary().Translate("status_workerradgfidirectoryfailed"));
                _radTestFailed = true;
            }
        }

        /// <summary>
        /// TryGetIntegerVariable writes straight into the field, bypassing the setter, so success
        /// needs only an explicit notification. Otherwise the setter applies 61000, logs it and
        /// notifies.
        /// </summary>
        public override void Setup()
        {
            base.Setup();
            //Setup WCF port
            if (Installer.TryGetIntegerVariable("RAD_WCF_PORT", out _wcfPort))
            {
                OnPropertyChanged(x => x.WcfPort);
            }
            else
            {
                WcfPort = DefaultWcfPort;
            }
        }
        
        #region methods

        /// <summary>
        /// The base commit runs first, then the port is saved, so RAD_WCF_PORT holds whatever
        /// WcfPort last held, including the default.
        /// </summary>
        public override void Commit()
        {
            Log.Info("LandetroDirectoryConfigurationViewModel::Commit >>");

            base.Commit();
            Installer.SetIntegerVariable("RAD_WCF_PORT", _wcfPort);

            Log.Info("LandetroDirectoryConfigurationViewModel::Commit <<");
        }

        /// <summary>
        /// Any result other than ValidResult, checked under the current UI culture, logs a warning
        /// and rejects the user name.
        /// </summary>
        public override bool UserNameValidate()
        {
            if (_usernameValidation.Validate(_userName, CultureInfo.CurrentUICulture) != System.Windows.Controls.ValidationResult.ValidResult)
            {
                Log.Warn("Validation: Username is not in the correct format");
                return false;
            }

            return true;
        }

        #endregion

        #region interface

        public long WcfPort
        {
            get
            {
                return _wcfPort;
            }
            set
            {
                _wcfPort = value;
                Log.Info("WCFPort -> {0}", value);
                OnPropertyChanged(x => x.WcfPort);
            }
        }

        #endregion
    }
}
