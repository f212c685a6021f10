/*
 * Code-behind for the license pane, which signs a user in to the licensing API, lists their
 * licenses and puts the chosen product key on the LicenseKeyViewModel. The constructor first makes
 * sure the machine-level environment variables for the API's settings folder and service base URL
 * exist, because the later library calls depend on them. The login handler checks the typed
 * credentials and reuses or renews the authorization. It then fetches the licenses, tries to
 * upgrade keys the view model rejects, and fills the combo box. SelectionChanged and the
 * manual-entry OK button both write the key into the view model. The two SetState helpers show or
 * hide the license list and set the notification status.
 */
using MEC.UnicornLicSvc.Base;
using MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using Unicorn.AccountsApi.Client.Models;
using UnicornAuthorization;
using UnicornAuthorization.Exceptions;
using UnicornAuthorization.Providers;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// LicenseKeyPane.xaml change logic
    /// </summary>
    public partial class LicenseKeyPane
    {
        /// <summary>
        /// UnicornAPI request timeout in milliseconds
        /// </summary>
        private const int UNICORN_API_REQUEST_TIMOUT = 30 * 1000; //30sec

        /// <summary>
        /// Category string passed with every licensing library call in this pane.
        /// </summary>
        private const String CATEGORY = "UnicornInstallation";

        /// <summary>
        /// LicenseKeyPane constructor
        /// </summary>
        public LicenseKeyPane()
        {
            InitializeComponent();

            //If the system variables are not set (can happen after reboot during installation)
            //set them so that no error message will occur when the next authorization is attempted
            if (String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("UNICORNACCOUNTSAPICONFIGBASEPATH", EnvironmentVariableTarget.Machine)))
            {
                // The folder is built under CommonApplicationData and is also the value stored in
                // the variable.
                var unicornAPIConfigFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\LANDETRO\\UicornAPISettings";
                // Machine-target variables are written to the registry, so this needs an elevated
                // process. The value is only seen by processes that read the machine scope, as the
                // check above does.
                Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPICONFIGBASEPATH", unicornAPIConfigFile, EnvironmentVariableTarget.Machine);

                // CreateDirectory does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(unicornAPIConfigFile);

                // Access is given to the built-in Network Service account, resolved from its
                // well-known SID rather than a localized name.
                var identity = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NetworkServiceSid, null);
                // The bool result is not checked, so the constructor goes on even if the rules
                // were not applied.
                SetFullAccess(identity, unicornAPIConfigFile);
            }
            
            // This check is separate from the folder check, so each variable is filled in only
            // when it is missing.
            if (String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", EnvironmentVariableTarget.Machine)))
            {
                Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", "https://api.vendor.example/accounts/v2", EnvironmentVariableTarget.Machine);
            }
        }

        /// <summary>
        /// Grants the SID full control in two steps: a rule on the folder itself, then an
        /// inherit-only rule for the files and subfolders it contains. Returns false, and writes
        /// nothing, if either step is not made.
        /// </summary>
        bool SetFullAccess(System.Security.Principal.SecurityIdentifier user, string folder)
        {
            // add access rules
            var accessRule = new System.Security.AccessControl.FileSystemAccessRule(
                    user,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.None | System.Security.AccessControl.InheritanceFlags.None,
                    System.Security.AccessControl.PropagationFlags.NoPropagateInherit,
                    System.Security.AccessControl.AccessControlType.Allow);

            // The access rules are gathered on this in-memory object and reach the disk only at
            // SetAccessControl.
            var d = new System.IO.DirectoryInfo(folder);
            var accessControl = d.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
            bool modified;
            // Set replaces any allow rules this SID already has on the folder with this single
            // rule.
            accessControl.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Set, accessRule, out modified);
            if (modified == false)
            {
                return false;
            }

            accessRule = new System.Security.AccessControl.FileSystemAccessRule(
                    user,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                    System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow);

            // Add combines this rule with the one set above, so the folder and its children both
            // get full control.
            accessControl.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, accessRule, out modified);
            if (modified == false)
            {
                return false;
            }
            // The rules are written only after both changes succeed.
            d.SetAccessControl(accessControl);

            return true;
        }

        /// <summary>
        /// Event handler on ProcessManualLicenseKEHyperlink click to handle grid rendelement
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Route event</param>
        private void ProcessManualLicenseKEHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Shows the manual entry grid. The OK button handler hides it again.
            ManualLicenseKeyEntryGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Event handler on ManualLicenseKeyEntryOkButton click
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Route event</param>
        private void ManualLicenseKeyEntryOkButton_Click(object sender, RoutedEventArgs e)
        {
            // The grid is hidden even when the view model lookup below fails.
            ManualLicenseKeyEntryGrid.Visibility = Visibility.Hidden;

            var viewModel = (sender as Button).DataContext as LicenseKeyViewModel;
            if (viewModel != null)
            {
                // A null Text is stored as an empty string, so LicenseKey is never set to null
                // here.
                viewModel.LicenseKey = ManualLicenseKeyEntryInputBox.Text == null ? "" : ManualLicenseKeyEntryInputBox.Text;
            }
        }

        /// <summary>
        /// Event handler on LicenseKeyPaneLoginBtn click to invoke authenication
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Route event</param>
        private async void LicenseKeyPaneLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (sender as Button).DataContext as LicenseKeyViewModel;

            // Both values are trimmed, so input made only of spaces ends in the else branch at the
            // bottom.
            var username = LicenseKeyPaneUsernameTextBox?.Text.Trim();
            var password = LicenseKeyPanePasswordBox?.Password.Trim();
            if (!String.IsNullOrWhiteSpace(username) && !String.IsNullOrWhiteSpace(password))
            {
                CustomerInformationProvider userInformation = null;
                AuthorizationClient authorizationClient = null;
                // Short-circuit order: if initialization fails, token validation is skipped and a
                // new authorization is requested. Valid stored credentials skip straight to
                // listing licenses.
                if (!UnicornLicSvcBase.InitializeUnicornAPI(out userInformation, out authorizationClient, username)
                    || !await UnicornLicSvcBase.ValidateAuthorizationToken(userInformation, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY))
                {
                    // Both a false result and a UnicornLicSvcException give the same
                    // invalid-credentials state.
                    try
                    {
                        if (await UnicornLicSvcBase.CreateOrReAuthorizeUnicornLicense(username,
                                                                                      password,
                                                                                      userInformation,
                                                                                      authorizationClient,
                                                                                      UNICORN_API_REQUEST_TIMOUT,
                                                                                      CATEGORY) == false)
                        {
                            SetStateFailedAuthentication(LicenseKeyViewModel.NotificationStatus.InvalidUsernameOrPassword);
                            return;
                        }
                    }
                    catch (UnicornLicSvcException)
                    {
                        SetStateFailedAuthentication(LicenseKeyViewModel.NotificationStatus.InvalidUsernameOrPassword);
                        return;
                    }
                }

                // A null result means the list could not be fetched. An empty list is handled
                // below.
                var licenses = await UnicornLicSvcBase.GetAvailableLicenses(userInformation, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
                // Reflects only the first license, which is the one preselected in the combo box.
                bool isSelectedValid = false;

                if (licenses != null)
                {
                    //Initialize
                    var availableLicenses = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<String, string>>();
                    object availableLicenseToSelect = null;
                    bool foundLicenseToSelect = false;
                    // Each license gets one combo entry. Its key is the product key, or the
                    // upgraded key when an upgrade succeeds.
                    foreach (var item in licenses)
                    {
                        string productKey = item.ProductKey;
                        bool isSelected = true;

                        bool isUpgradable = false; ;

                        // Keys the view model rejects are offered for upgrade. Keys it accepts
                        // keep isSelected true and get no suffix.
                        if (!viewModel.ValidateLicenseKey(productKey))
                        {
                            //Verify if V20/V21 fre license are available
                            if (await UnicornLicSvcBase.VerifyLicenseUpgrade(productKey, userInformation, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY))
                            {
                                //upgrade free license key to v21
                                String upgradeProductKey = await UnicornLicSvcBase.UpgradeFreeLicense(productKey, userInformation, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
                                // An empty upgraded key counts as a failed upgrade. The original
                                // key is still listed, marked LNU.
                                if (String.IsNullOrEmpty(upgradeProductKey))
                                {
                                    // This status is overwritten after the loop by LicenseKeyValid
                                    // or LicenseKeyInvalid.
                                    viewModel.CurrentNotificationStatus = LicenseKeyViewModel.NotificationStatus.FailureUpgradeLANDETROKeyToV21;
                                    isSelected = false;
                                }
                                else
                                {
                                    productKey = upgradeProductKey;
                                    isUpgradable = true;
                                }
                            }
                            else
                            {
                                viewModel.CurrentNotificationStatus = LicenseKeyViewModel.NotificationStatus.FailureUpgradeLANDETROKeyToV21;
                                isSelected = false;
                            }
                        }

                        // Example: key K, Seats1 5, a free license that was upgraded to key U
                        // gives "U - [Seats: 5] [Edition: Trial]  - LU", with two spaces before
                        // the dash.
                        String displayInformation = productKey + " - " + "[Seats: " + item.Seats1 + "] " + "[Edition: " + GetEdition(item) + "] " + (isSelected ? (isUpgradable ? " - LU" : "") : " - LNU");
                        var element = new System.Collections.Generic.KeyValuePair<String, string>(productKey, displayInformation);

                        availableLicenses.Add(element);

                        // Only the first license in the returned order is preselected.
                        if (!foundLicenseToSelect)
                        {
                            foundLicenseToSelect = true;
                            availableLicenseToSelect = element;
                            isSelectedValid = isSelected;
                        }
                    }

                    // The array replaces the whole previous list on the view model.
                    viewModel.AvailableLicenses = availableLicenses.ToArray();
                    // For an empty list this is null, nothing is selected, and the status becomes
                    // LicenseKeyInvalid. Otherwise a change of selection raises SelectionChanged,
                    // which copies the key into the view model.
                    LicenseKeyPaneComboBox.SelectedItem = availableLicenseToSelect;
                }
                else
                {
                    SetStateFailedAuthentication(LicenseKeyViewModel.NotificationStatus.FailureListLicenseKeys);
                    return;
                }

                // The final status depends only on the preselected first license, not on later
                // ones.
                if (isSelectedValid)
                {
                    viewModel.CurrentNotificationStatus = LicenseKeyViewModel.NotificationStatus.LicenseKeyValid;
                }
                else
                {
                    viewModel.CurrentNotificationStatus = LicenseKeyViewModel.NotificationStatus.LicenseKeyInvalid;
                }

                SetStateSuccessfullyAuthenticated();

                userInformation = null;
                authorizationClient = null;
            }
            else
            {
                SetStateFailedAuthentication(LicenseKeyViewModel.NotificationStatus.InvalidUsernameOrPassword);
                return;
            }
        }

        /// <summary>
        /// Beta, free, trial and not-for-resale licenses all show as Trial, and any other license
        /// shows as Standard.
        /// </summary>
        private String GetEdition(License lic)
        {
            if (lic.IsBeta || lic.IsFree || lic.IsTrial || lic.IsNotForResale)
            {
                return "Trial";
            }
            else
            {
                return "Standard";
            }
        }

        /// <summary>
        /// Helper method that sets the UI state to correspond to an authenticated user
        /// </summary>
        private void SetStateSuccessfullyAuthenticated()
        {
            LicenseKeyPaneAvailableKeys.Visibility = Visibility.Visible;
            LicenseKeyPaneComboBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Helper method that sets the UI state to correspond to an unauthenticated user
        /// </summary>
        private void SetStateFailedAuthentication(LicenseKeyViewModel.NotificationStatus notificationStatus)
        {
            // Uses the pane's own DataContext, because the caller's sender may not be the button.
            var viewModel = base.DataContext as LicenseKeyViewModel;
            // The list and the key are cleared, so a failed attempt leaves no key from an earlier
            // login.
            viewModel.AvailableLicenses = new System.Collections.Generic.KeyValuePair<String, string>[0];
            viewModel.LicenseKey = String.Empty;
            viewModel.CurrentNotificationStatus = notificationStatus;
            LicenseKeyPaneAvailableKeys.Visibility = Visibility.Hidden;
            LicenseKeyPaneComboBox.Visibility = Visibility.Hidden;
        }

        private void LicenseKeyPaneComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = (sender as ComboBox).DataContext as LicenseKeyViewModel;
            // A null SelectedItem leaves LicenseKey as it was.
            if (LicenseKeyPaneComboBox.SelectedItem != null)
            {
                // The unboxing cast assumes every combo item is a KeyValuePair of two strings, as
                // built by the login handler.
                var selectedItemKeyValuePair = (System.Collections.Generic.KeyValuePair<String, string>)LicenseKeyPaneComboBox.SelectedItem;
                viewModel.LicenseKey = selectedItemKeyValuePair.Key;
            }
        }
    }
}
