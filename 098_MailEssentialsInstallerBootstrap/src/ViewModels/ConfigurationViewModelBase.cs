/*
 * Shared base for wizard panes that collect directory connection settings (server, LDAP port, SSL,
 * user name and password), test them on a background worker, and write them to installer
 * variables. Setup loads earlier values from the RAD_* variables, and each bound property logs and
 * notifies on every change. Next starts the connection test unless one is already running. The
 * subclass's ProcessWorker does the actual check, while ConnectionWorkerWork manages the progress,
 * failure and Next-button state around it. Commit writes the same RAD_* variables back, and the
 * password stays encrypted throughout except when it is handed to ProcessWorker.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Windows;
using System.Windows.Media.Animation;
using FenvoDex;
using MailEssentials.Configuration;
using MailEssentials.Installer.Bootstrapper.Ux;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Common;
using MEC.Configuration.Base;
using static MEC.Sid.GetSId;
using MEC.UnicornLicSvc.Base;
using ADDescription = MEC.Sid.GetSId.ADSettings;


namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public abstract class ConfigurationViewModelBase<T> : WizardPaneModel<T> where T : ConfigurationViewModelBase<T>
    {
        /// <summary>
        /// These are the standard LDAP ports, plain and over SSL. UseSsl moves between them only
        /// while the port is still at one of these two defaults.
        /// </summary>
        protected static readonly int DefaultLdapPort = 389;
        protected static readonly int DefaultLdapPortSsl = 636;

        protected string _userName;
        /// <summary>
        /// Holds the encrypted form of the password, or null when it is empty. It is decrypted only
        /// inside ConnectionWorkerWork.
        /// </summary>
        protected string _password;
        protected string _domainControllerAddress;
        protected long _ldapPort;
        protected bool _useSsl;
        protected bool _radTestInProgress;
        protected bool _radTestSuccessful;
        protected bool _radTestFailed;
        protected BackgroundWorker _connectionTestWorker;
        protected string _radTestFailureMessage;

        /// <summary>
        /// No property here exposes this value; it is read in Setup and written in Commit, and
        /// subclasses can set it because it is protected.
        /// </summary>
        protected bool _useGfidirectory;

        public IWizardNavigator Navigator { get; set; }
        public IInstallerCore Installer { get; set; }


        /// <summary>
        /// Setting the message also notifies ShowRadTestFailureMessage, which is derived from it
        /// and has no setter of its own.
        /// </summary>
        public string RadTestFailureMessage
        {
            get { return _radTestFailureMessage; }
            set
            {
                _radTestFailureMessage = value;
                OnPropertyChanged(x => x.RadTestFailureMessage);
                OnPropertyChanged(x => x.ShowRadTestFailureMessage);
            }
        }

        public bool RadTestInProgress
        {
            get { return _radTestInProgress; }
            set
            {
                _radTestInProgress = value;
                OnPropertyChanged(x => x.RadTestInProgress);
            }
        }

        public bool ShowRadTestFailureMessage
        {
            get { return !String.IsNullOrEmpty(_radTestFailureMessage); }
        }

        public bool RadTestSuccessful
        {
            get { return _radTestSuccessful; }
            set
            {
                _radTestSuccessful = value;
                OnPropertyChanged(x => x.RadTestSuccessful);
            }
        }

        public bool RadTestFailed
        {
            get { return _radTestFailed; }
            set
            {
                _radTestFailed = value;
                OnPropertyChanged(x => x.RadTestFailed);
            }
        }

        public string Username
        {
            get { return _userName; }
            set
            {
                _userName = value;
                Log.Info("Username -> [{0}]", value);
                OnPropertyChanged(x => x.Username);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                // Non-empty input is encrypted with the RemoteAD key before it is stored, so the
                // getter returns ciphertext rather than the typed text. Empty or null input stores
                // null, and only a mask is logged for a real password.
                if (!String.IsNullOrEmpty(value))
                {
                    _password = LANDETROCrypto.SimpleEncrypt(MEEncryptKeys.RemoteAD, value);
                    Log.Info("Password -> [{0}]", "********");
                }
                else
                {
                    _password = null;
                    Log.Info("Password -> [{0}]", value);
                }
                OnPropertyChanged(x => x.Password);
            }
        }

        public string DomainControllerAddress
        {
            get { return _domainControllerAddress; }
            set
            {
                _domainControllerAddress = value;
                Log.Info("DCAddr -> {0}", value);
                OnPropertyChanged(x => x.DomainControllerAddress);
            }
        }

        public long LdapPort
        {
            get { return _ldapPort; }
            set
            {
                _ldapPort = value;
                Log.Info("LDAPort -> {0}", value);
                OnPropertyChanged(x => x.LdapPort);
            }
        }

        public bool UseSsl
        {
            get { return _useSsl; }
            set
            {
                _useSsl = value;
                Log.Info("UseSSL -> {0}", value);
                OnPropertyChanged(x => x.UseSsl);

                //UseSsl = true
                if (_useSsl && _ldapPort == DefaultLdapPort)
                {
                    _ldapPort = DefaultLdapPortSsl;
                    OnPropertyChanged(x => x.LdapPort);
                    return;
                }

                //UseSsl = false
                if (!_useSsl && _ldapPort == DefaultLdapPortSsl)
                {
                    _ldapPort = DefaultLdapPort;
                    OnPropertyChanged(x => x.LdapPort);
                }
            }
        }

        public override void Next(IWizardNavigator navigator)
        {
            // A click is ignored while a test is running, so two tests never overlap. Otherwise
            // RunWorkerAsync hands the navigator to the worker as its argument.
            if (_connectionTestWorker.IsBusy)
            {
                return;
            }
            _connectionTestWorker.RunWorkerAsync(navigator);
        }

        public override void Commit()
        {
            // RAD_DISABLED is always written as "false", and the booleans are lowercased, so True
            // becomes "true". Setup's case-insensitive parse reads these values back.
            Installer.SetStringVariable("RAD_DISABLED", false.ToString().ToLower());
            Installer.SetStringVariable("RAD_HOST", _domainControllerAddress);
            Installer.SetIntegerVariable("RAD_PORT", _ldapPort);
            Installer.SetStringVariable("RAD_USERNAME", _userName);
            Installer.SetStringVariable("RAD_PASSWORD", _password);
            Installer.SetStringVariable("RAD_USESSL", _useSsl.ToString().ToLower());
            Installer.SetStringVariable("RAD_USEGFIDIRECTORY", _useGfidirectory.ToString().ToLower());
        }

        public override bool Validated()
        {
            // Checks stop at the first failure, and only the empty user name case logs here. Ports
            // outside 1..65535 fail, for example 0 or 70000.
            if (String.IsNullOrWhiteSpace(_userName))
            {
                Log.Warn("Validation: Username is empty");
                return false;
            }
            if (!UserNameValidate())
            {
                return false;
            }
            if (String.IsNullOrWhiteSpace(_domainControllerAddress))
            {
                return false;
            }
            if (_ldapPort == 0 || _ldapPort > ushort.MaxValue)
            {
                return false;
            }
            // This tests the stored ciphertext, which the Password setter turns into null for
            // empty input.
            if (String.IsNullOrWhiteSpace(_password))
            {
                return false;
            }
            return base.Validated();
        }

        /// <summary>
        /// Hook for subclasses to add user name rules; the default accepts any name that passed the
        /// blank check.
        /// </summary>
        public virtual bool UserNameValidate()
        {
            return true;
        }

        /// <summary>
        /// Subclasses perform the real connection test here using the plain password. Any exception
        /// thrown from here is reported through the catch blocks in ConnectionWorkerWork.
        /// </summary>
        protected abstract void ProcessWorker(string decPassword);

        protected void ConnectionWorkerWork()
        {
            Log.Info("ConnectionTestWorker::DoWork() >>");
            // set ui state for connection test in progress
            RadTestFailureMessage = String.Empty;
            NextButtonEnabled = false;
            RadTestSuccessful = false;
            RadTestFailed = false;
            RadTestInProgress = true;

            // This label is used only in the error log messages below.
            var source = this is RemoteAdConfigurationViewModel ? "RemoteAD" : "LANDETRO Directory";

            try
            {
                // _password holds ciphertext, so it must be decrypted before the test.
                var decryptedPassword = LANDETROCrypto.SimpleDecrypt(MEEncryptKeys.RemoteAD, _password);

                var uiData = new ADDescription
                {
                    IsLocalAD = false,
                    RemoteAD = new RemoteAD()
                    {
                        IsSSL = _useSsl,
                        Password = decryptedPassword,
                        Port = (int)_ldapPort,
                        Server = _domainControllerAddress,
                        Username = _userName,
                        IsLANDETRODirectory = _useGfidirectory,
                    }
                };

                ProcessWorker(decryptedPassword);
            }
            catch (AuthenticationException x)
            {
                // Authentication, directory-not-found and COM failures put their exception message
                // on screen through RadTestFailureMessage.
                RadTestInProgress = false;
                RadTestFailureMessage = x.Message;
                RadTestFailed = true;
                System.Diagnostics.Trace.WriteLine(String.Format("Worker Exception {0}", x));
            }
            catch (ActiveDirectoryObjectNotFoundException x)
            {
                RadTestInProgress = false;
                RadTestFailureMessage = x.Message;
                RadTestFailed = true;
                System.Diagnostics.Trace.WriteLine(String.Format("Worker Exception {0}", x));
            }
            catch (COMException smtpEx)
            {
                RadTestInProgress = false;
                RadTestFailed = true;
                RadTestFailureMessage = smtpEx.Message;
                Log.Error("Failed to test connection with {0}: {1}", source, smtpEx);
            }
            catch (Exception ex)
            {
                // Other exceptions are logged but keep the empty message from the reset above, so
                // ShowRadTestFailureMessage stays false for them.
                RadTestInProgress = false;
                RadTestFailed = true;
                Log.Error("Failed to test connection with {0}: {1}", source, ex);
            }
            finally
            {
                // This runs on success and failure alike, so Next is re-enabled and the progress
                // flag is cleared after every test.
                RadTestInProgress = false;
                NextButtonEnabled = true;
            }
            Log.Info("ConnectionTestWorker::DoWork() <<");
        }

        public override void Setup()
        {
            // After the base setup, values are read straight into the backing fields and then
            // notified, bypassing the setters. As a result, a saved password is taken as
            // ciphertext and not encrypted again, and the SSL port switch does not run.
            base.Setup();

            //Load existing configuration 
            if (Installer.TryGetStringVariable("RAD_HOST", out _domainControllerAddress))
            {
                OnPropertyChanged(x => x.DomainControllerAddress);
            }

            if (Installer.TryGetIntegerVariable("RAD_PORT", out _ldapPort))
            {
                OnPropertyChanged(x => x.LdapPort);
            }
            else
            {
                // When no port is saved, the property setter is used instead, so 389 is logged and
                // notified.
                LdapPort = DefaultLdapPort;
            }

            if (Installer.TryGetStringVariable("RAD_USERNAME", out _userName))
            {
                OnPropertyChanged(x => x.Username);
            }

            if (Installer.TryGetStringVariable("RAD_PASSWORD", out _password))
            {
                OnPropertyChanged(x => x.Password);
            }

            string radUseSsl;
            if (Installer.TryGetStringVariable("RAD_USESSL", out radUseSsl))
            {
                // The text is compared case-insensitively against "True", so the lowercase "true"
                // written by Commit reads back as true; any other text gives false.
                _useSsl = String.Compare(radUseSsl, bool.TrueString, StringComparison.OrdinalIgnoreCase) == 0;
                OnPropertyChanged(x => x.UseSsl);
            }

            string radUseLandetroDirectory;
            if (Installer.TryGetStringVariable("RAD_USEGFIDIRECTORY", out radUseLandetroDirectory))
            {
                // This value is loaded without a change notification because no property exposes
                // it.
                _useGfidirectory = String.Compare(radUseLandetroDirectory, bool.TrueString, StringComparison.OrdinalIgnoreCase) == 0;
            }
        }
    }
}
