/*
 * Part of the add-in module class. It turns the saved user settings into the show/hide and enable
 * state of the ribbon buttons, the RM ribbon buttons, the btn* buttons and the context-menu
 * entries. It runs the credentials and settings dialogs; when the user accepts, their results go
 * back into the saved settings and into clientProps, which is pushed to the manager before
 * LaunchConfig runs. It also opens the user console and the local help page in a browser, and
 * shows result notifications through the captured synchronization context. The form flags and
 * handles, authSuccessed, clientProps and synchTasks are shared instance state that the request
 * methods and their FormClosing handlers read and write in turn.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;

using Outlook = Microsoft.Office.Interop.Outlook;

using AddinExpress.MSO;

using MEC.Outlook.Forms;
using MEC.Outlook.Core;
using MEC.Configuration.Base;

namespace IxraRel
{
    /// <summary>
    ///   Main Add-in class
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        #region Private instance initializer methods

        /// <summary>
        /// Builds synchTasks from the persistent sync flags, then applies the one-shot "Once"
        /// flags. Each one-shot flag forces its task on for this load and is cleared in settings.
        /// Example: OutlookJunkMESync=false and OutlookJunkMESyncOnce=true gives
        /// OutlookToMECSynch=true now, and Once=false is saved, so the next fresh load yields
        /// false.
        /// </summary>
        private void InitSynchTasks()
        {
            Log.Write("Getting Synch Tasks settings...");
            // Runs only while synchTasks is unset, so later changes to the sync settings are not
            // picked up by calling this again.
            if (synchTasks == null)
            {
                synchTasks = new SynchTasks();
                synchTasks.OutlookToMECSynch = IxraRel.Properties.Settings.Default.OutlookJunkMESync;
                synchTasks.OutlookContactsSynch = IxraRel.Properties.Settings.Default.OutlookContactsMESync;
                if (IxraRel.Properties.Settings.Default.OutlookJunkMESyncOnce)
                {
                    synchTasks.OutlookToMECSynch = true;

                    //Override settings
                    IxraRel.Properties.Settings.Default.OutlookJunkMESyncOnce = false;
                    // The cleared flag is saved at once, so the one-shot request is used up by
                    // this load and not by any later run of the task.
                    IxraRel.Properties.Settings.Default.Save();
                    Log.Write("Outlook Junk to ME Synch Task was set to run once. This task will be set off now.");
                }
                if (IxraRel.Properties.Settings.Default.OutlookContactsMESyncOnce)
                {
                    synchTasks.OutlookContactsSynch = true;

                    //Override settings
                    IxraRel.Properties.Settings.Default.OutlookContactsMESyncOnce = false;
                    IxraRel.Properties.Settings.Default.Save();
                    Log.Write("Outlook Contacts to ME Synch Task was set to run once. This task will be set off now.");
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copies each feature flag onto the Visible state of its matching controls in every
        /// control set. It then decides whether the spam and ham actions appear as a plain button
        /// or as the "Single" variant.
        /// </summary>
        private void LoadRibbonSettings()
        {
            Log.Write("Entering Load Ribbon Settings...");
            
            // The chained assignment gives the ribbon button and its RM twin the same value from
            // one setting.
            rbtnAddToBlockList.Visible = rbtnAddToBlockListRM.Visible = IxraRel.Properties.Settings.Default.PersonalBlocklist;
            rbtnAddToWhiteList.Visible = rbtnAddToWhiteListRM.Visible = IxraRel.Properties.Settings.Default.PersonalWhitelist;

            rbtnAddDomainToBlockList.Visible = rbtnAddDomainToBlockListRM.Visible = IxraRel.Properties.Settings.Default.PersonalBlocklistDomain;
            rbtnAddDomainToWhiteList.Visible = rbtnAddDomainToWhiteListRM.Visible = IxraRel.Properties.Settings.Default.PersonalWhitelistDomain;

            rbtnAddToGlobalBlockList.Visible = rbtnAddToGlobalBlockListRM.Visible = IxraRel.Properties.Settings.Default.GlobalBlocklist;
            rbtnAddToGlobalWhiteList.Visible = rbtnAddToGlobalWhiteListRM.Visible = IxraRel.Properties.Settings.Default.GlobalWhitelist;
            
            rbtnAddDomainToGlobalBlockList.Visible = rbtnAddDomainToGlobalBlockListRM.Visible = IxraRel.Properties.Settings.Default.GlobalBlocklistDomain;
            rbtnAddDomainToGlobalWhiteList.Visible = rbtnAddDomainToGlobalWhiteListRM.Visible = IxraRel.Properties.Settings.Default.GlobalWhitelistDomain;

            rbtnDiscussionList.Visible = rbtnDiscussionListRM.Visible = IxraRel.Properties.Settings.Default.DiscussionList;

            rbtnConsole.Visible = IxraRel.Properties.Settings.Default.UserConsole;
            
            // Only the Single and Ctx variants are reset here, so each branch below only has to
            // switch on what applies. When AddToSpam or AddToLegit is off, those variants stay
            // hidden.
            rbtnSpamSingle.Visible = false;
            rbtnSpamSingleRM.Visible = false;
            rbtnCtxSpamSingle.Visible = false;
            rbtnCtxSpam.Visible = false;

            rbtnHamSingle.Visible = false;
            rbtnHamSingleRM.Visible = false;
            rbtnCtxHamSingle.Visible = false;
            rbtnCtxHam.Visible = false;

            if (IxraRel.Properties.Settings.Default.AddToSpam)
            {
                rbtnSpam.Visible = true;
                rbtnSpamRM.Visible = true;
                rbtnCtxSpam.Visible = true;

                // This reads the Visible values just assigned above, so it must stay after them.
                // Example: all four block-list flags false and AddToSpam true shows
                // rbtnSpamSingle, rbtnSpamSingleRM and rbtnCtxSpamSingle, and hides rbtnSpam,
                // rbtnSpamRM and rbtnCtxSpam.
                if (!rbtnAddToBlockList.Visible &&
                    !rbtnAddDomainToBlockList.Visible &&
                    !rbtnAddToGlobalBlockList.Visible &&
                    !rbtnAddDomainToGlobalBlockList.Visible)
                {
                    rbtnSpamSingle.Visible = true;
                    rbtnSpamSingleRM.Visible = true;
                    rbtnCtxSpamSingle.Visible = true;

                    rbtnSpam.Visible = false;
                    rbtnSpamRM.Visible = false;
                    rbtnCtxSpam.Visible = false;
                }
            }
            
            if (IxraRel.Properties.Settings.Default.AddToLegit)
            {
                rbtnHam.Visible = true;
                rbtnHamRM.Visible = true;
                rbtnCtxHam.Visible = true;

                // The ham side also counts the discussion list, so one visible discussion-list
                // button is enough to keep the plain ham buttons.
                if (!rbtnAddToWhiteList.Visible &&
                    !rbtnAddDomainToWhiteList.Visible &&
                    !rbtnAddToGlobalWhiteList.Visible &&
                    !rbtnAddDomainToGlobalWhiteList.Visible &&
                    !rbtnDiscussionList.Visible)
                {
                    rbtnHamSingle.Visible = true;
                    rbtnHamSingleRM.Visible = true;
                    rbtnCtxHamSingle.Visible = true;

                    rbtnHam.Visible = false;
                    rbtnHamRM.Visible = false;
                    rbtnCtxHam.Visible = false;
                }
            }

            // The btn* set follows the same flags but has no Single substitution; its spam and ham
            // buttons depend only on AddToSpam and AddToLegit.
            btnAddToBlockList.Visible = btnAddToBlockListRM.Visible = IxraRel.Properties.Settings.Default.PersonalBlocklist;
            btnAddToWhiteList.Visible = btnAddToWhiteListRM.Visible = IxraRel.Properties.Settings.Default.PersonalWhitelist;

            btnAddDomainToBlockList.Visible = btnAddDomainToBlockListRM.Visible = IxraRel.Properties.Settings.Default.PersonalBlocklistDomain;
            btnAddDomainToWhiteList.Visible = btnAddDomainToWhiteListRM.Visible = IxraRel.Properties.Settings.Default.PersonalWhitelistDomain;

            btnAddToGlobalBlockList.Visible = btnAddToGlobalBlockListRM.Visible = IxraRel.Properties.Settings.Default.GlobalBlocklist;
            btnAddToGlobalWhiteList.Visible = btnAddToGlobalWhiteListRM.Visible = IxraRel.Properties.Settings.Default.GlobalWhitelist;

            btnAddDomainToGlobalBlockList.Visible = btnAddDomainToGlobalBlockListRM.Visible = IxraRel.Properties.Settings.Default.GlobalBlocklistDomain;
            btnAddDomainToGlobalWhiteList.Visible = btnAddDomainToGlobalWhiteListRM.Visible = IxraRel.Properties.Settings.Default.GlobalWhitelistDomain;

            btnDiscussionList.Visible = btnDiscussionListRM.Visible = IxraRel.Properties.Settings.Default.DiscussionList;

            btnConsole.Visible = IxraRel.Properties.Settings.Default.UserConsole;
           
            // popCtxSpam is shown or hidden together with the spam buttons, so the context popup
            // disappears when the feature is off.
            if (IxraRel.Properties.Settings.Default.AddToSpam)
            {
                btnSpam.Visible = true;
                btnSpamRM.Visible = true;
                btnCtxSpam.Visible = true;
                popCtxSpam.Visible = true;
            }
            else
            {
                btnSpam.Visible = false;
                btnSpamRM.Visible = false;
                btnCtxSpam.Visible = false;
                popCtxSpam.Visible = false;
            }
            if (IxraRel.Properties.Settings.Default.AddToLegit)
            {
                btnHam.Visible = true;
                btnHamRM.Visible = true;
                btnCtxHam.Visible = true;
                popCtxHam.Visible = true;
            }
            else
            {
                btnHam.Visible = false;
                btnHamRM.Visible = false;
                btnCtxHam.Visible = false;
                popCtxHam.Visible = false;
            }

            // Each chained line keeps the ribbon context-menu entry and the btnCtx entry in step
            // with one setting.
            rbtnCtxAddToBlockList.Visible = btnCtxAddToBlockList.Visible = IxraRel.Properties.Settings.Default.PersonalBlocklist;
            rbtnCtxAddToWhiteList.Visible = btnCtxAddToWhiteList.Visible = IxraRel.Properties.Settings.Default.PersonalWhitelist;

            rbtnCtxAddDomainToBlockList.Visible = btnCtxAddDomainToBlockList.Visible = IxraRel.Properties.Settings.Default.PersonalBlocklistDomain;
            rbtnCtxAddDomainToWhiteList.Visible = btnCtxAddDomainToWhiteList.Visible = IxraRel.Properties.Settings.Default.PersonalWhitelistDomain;

            rbtnCtxAddToGlobalBlockList.Visible = btnCtxAddToGlobalBlockList.Visible = IxraRel.Properties.Settings.Default.GlobalBlocklist;
            rbtnCtxAddToGlobalWhiteList.Visible = btnCtxAddToGlobalWhiteList.Visible = IxraRel.Properties.Settings.Default.GlobalWhitelist;

            rbtnCtxAddDomainToGlobalBlockList.Visible = btnCtxAddDomainToGlobalBlockList.Visible = IxraRel.Properties.Settings.Default.GlobalBlocklistDomain;
            rbtnCtxAddDomainToGlobalWhiteList.Visible = btnCtxAddDomainToGlobalWhiteList.Visible = IxraRel.Properties.Settings.Default.GlobalWhitelistDomain;

            rbtnCtxAddToDiscussionList.Visible = btnCtxDiscussionList.Visible = IxraRel.Properties.Settings.Default.DiscussionList;

            // Logs the raw setting values, not the resulting Visible states.
            Log.Write(string.Format("Personal Blocklist available: {0}", IxraRel.Properties.Settings.Default.PersonalBlocklist));
            Log.Write(string.Format("Personal Whitelist available: {0}", IxraRel.Properties.Settings.Default.PersonalWhitelist));
            Log.Write(string.Format("Personal Blocklist Domain available: {0}", IxraRel.Properties.Settings.Default.PersonalBlocklistDomain));
            Log.Write(string.Format("Personal Whitelist Domain available: {0}", IxraRel.Properties.Settings.Default.PersonalWhitelistDomain));
            Log.Write(string.Format("Global Blocklist available: {0}", IxraRel.Properties.Settings.Default.GlobalBlocklist));
            Log.Write(string.Format("Global Whitelist available: {0}", IxraRel.Properties.Settings.Default.GlobalWhitelist));
            Log.Write(string.Format("Global Blocklist Domain available: {0}", IxraRel.Properties.Settings.Default.GlobalBlocklistDomain));
            Log.Write(string.Format("Global Whitelist Domain available: {0}", IxraRel.Properties.Settings.Default.GlobalWhitelistDomain));
            Log.Write(string.Format("Discussion available: {0}", IxraRel.Properties.Settings.Default.DiscussionList));
            Log.Write(string.Format("Spam available: {0}", IxraRel.Properties.Settings.Default.AddToSpam));
            Log.Write(string.Format("Ham available: {0}", IxraRel.Properties.Settings.Default.AddToLegit));
            Log.Write(string.Format("Outlook Junk Options to LANDETRO MailEssentials Synch: {0}", IxraRel.Properties.Settings.Default.OutlookJunkMESync));
            Log.Write(string.Format("Outlook Contacts to LANDETRO MailEssentials Personal Whitelist Synch: {0}", IxraRel.Properties.Settings.Default.OutlookContactsMESync));
            Log.Write(string.Format("User Console: {0}", IxraRel.Properties.Settings.Default.UserConsole));
            Log.Write("Updating Configuration finished!");
            Log.Write("Load Ribbon Settings finished!");
        }

        /// <summary>
        /// Applies enabled only to the controls of features that are switched on; controls of
        /// switched-off features keep whatever state they had. Example: AddToLegit=false,
        /// AddToSpam=true and enabled=false disables only the spam controls.
        /// </summary>
        private void EnableRibbonFeatures(bool enabled)
        {
            try
            {
                // This runs whatever enabled is. Once both features are off, the context menu and
                // tag menu are disabled, and nothing in this method enables them again.
                if ((!IxraRel.Properties.Settings.Default.AddToLegit) && (!IxraRel.Properties.Settings.Default.AddToSpam))
                {
                    popCtxMailEssentials.Enabled = false;
                    rMenuCtxSpamTag.Enabled = false;                  
                }
                
                if (IxraRel.Properties.Settings.Default.AddToLegit)
                {
                    rbtnHam.Enabled = enabled;
                    rbtnHamSingle.Enabled = enabled;
                    popHam.Enabled = enabled;
                    popCtxHam.Enabled = enabled;
                    rbtnCtxHam.Enabled = enabled;
                }

                if (IxraRel.Properties.Settings.Default.AddToSpam)
                {
                    rbtnSpam.Enabled = enabled;
                    rbtnSpamSingle.Enabled = enabled;
                    popSpam.Enabled = enabled;
                    popCtxSpam.Enabled = enabled;
                    rbtnCtxSpam.Enabled = enabled;
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Enable Ribbon Features: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Same rule as EnableRibbonFeatures, but for the RM controls only; it does not touch the
        /// context menus or the both-features-off case.
        /// </summary>
        private void EnableRibbonRMFeatures(bool enabled)
        {
            try
            {
                if (IxraRel.Properties.Settings.Default.AddToLegit)
                {
                    rbtnHamRM.Enabled = enabled;
                    rbtnHamSingleRM.Enabled = enabled;
                    popHamRM.Enabled = enabled;
                }

                if (IxraRel.Properties.Settings.Default.AddToSpam)
                {
                    rbtnSpamRM.Enabled = enabled;
                    rbtnSpamSingleRM.Enabled = enabled;
                    popSpamRM.Enabled = enabled;
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Enable Ribbon Features: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Returns the cached authSuccessed when it is already true. Otherwise it runs the
        /// credentials request and reads the flag afterwards. With a modal dialog,
        /// CredentialsForm_Closing has set the flag by the time ShowDialog returns. If the form was
        /// already open, the request only focuses it and returns at once, so the current flag is
        /// reported.
        /// </summary>
        private bool Authenticated()
        {
            if (authSuccessed)
                return true;

            CredentialsFormRequest();

            return authSuccessed;
        }
        /// <summary>
        /// Reuses the open credentials form when the displayed flag and a stored handle exist;
        /// otherwise it creates one and records its handle. It sets the service URL and either
        /// shows the form modally or focuses the open one. The result is handled in
        /// CredentialsForm_Closing.
        /// </summary>
        internal void CredentialsFormRequest()
        {
            bool showCalled = false;

            Log.Write("Launching Credentials Form...");
            CredentialsForm cf = null;

            try
            {
                if ((authFormDisplayed) && (authFormHandle != IntPtr.Zero))
                {
                    cf = Control.FromHandle(authFormHandle) as CredentialsForm;
                }
                else
                {
                    authFormDisplayed = true;
                    cf = new CredentialsForm(globalCulture);
                    // Reading Handle creates the window handle now, so a later call can find this
                    // form through Control.FromHandle.
                    authFormHandle = cf.Handle;
                }
                cf.FormClosing += new FormClosingEventHandler(CredentialsForm_Closing);

                string webSvrUrl = string.Empty;

                if (IxraRel.Properties.Settings.Default.UseCustomMElocation)
                {
                    webSvrUrl = IxraRel.Properties.Settings.Default.CustomMElocation;
                    webSvrUrl = webSvrUrl.TrimEnd(new char[] { '/' });
                    webSvrUrl = string.Format("{0}{1}", webSvrUrl, "_Services/");
                }
                else
                    webSvrUrl = Manager.GetWebServiceUrlFromRegistry();

                cf.WebServiceUrl = webSvrUrl;

                // A visible form means a dialog from an earlier call is still open. Focusing is
                // posted to the form's thread with BeginInvoke, and showCalled stops the finally
                // block from disposing that open form.
                if (cf.Visible)
                {
                    showCalled = true;
                    cf.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => FocusForm(cf)));
                }
                else
                    cf.ShowDialog();
            }
            catch (Exception ex)
            {
                // Clearing the flag on failure lets the next request create a fresh form instead
                // of looking up a stale handle.
                authFormDisplayed = false;
                Log.Write(string.Format("Error: Failure during Credentials Input task: {0}", ex.ToString()));
            }
            finally
            {
                // Disposes a form that this call showed modally. The closing handler disposes only
                // forms that are not modal, so modal ones are left to this block.
                if (cf != null && !showCalled)
                    cf.Dispose();
            }
        }

        /// <summary>
        /// Acts only when the form reports AcceptChanges; a cancelled form changes nothing except
        /// the displayed flag. On success it saves the encrypted credentials, or just marks them as
        /// not stored. It then rebuilds clientProps from the form, pushes them to the manager and
        /// calls LaunchConfig.
        /// </summary>
        void CredentialsForm_Closing(object sender, FormClosingEventArgs e)
        {
            CredentialsForm cd = null;

            try
            {
                cd = sender as CredentialsForm;
                if (cd.AcceptChanges)
                {
                    authSuccessed = cd.SuccessAuth;

                    if (authSuccessed)
                    {
                        if (cd.SaveCredentials)
                        {
                            IxraRel.Properties.Settings.Default.Username = cd.EncryptedUsername;
                            IxraRel.Properties.Settings.Default.Password = cd.EncryptedPassword;
                            IxraRel.Properties.Settings.Default.Domain = cd.UserDomain;
                            IxraRel.Properties.Settings.Default.CredentialsStored = true;
                            IxraRel.Properties.Settings.Default.ContextValue = -1;
                            IxraRel.Properties.Settings.Default.Save();
                        }
                        else
                        {
                            // When saving is declined, only CredentialsStored and ContextValue
                            // change; Username, Password and Domain already in settings are not
                            // cleared here.
                            IxraRel.Properties.Settings.Default.CredentialsStored = false;
                            IxraRel.Properties.Settings.Default.ContextValue = -1;
                            IxraRel.Properties.Settings.Default.Save();
                        }

                        // Windows authentication is switched off, because the form's username and
                        // password are what authenticated.
                        clientProps.IsWindowsAuth = false;
                        clientProps.URL = cd.WebServiceUrl;
                        clientProps.EncUsername = cd.EncryptedUsername;
                        clientProps.EncPassword = cd.EncryptedPassword;
                        clientProps.Domain = cd.UserDomain;
                        GetManager().PushClient(clientProps);

                        LaunchConfig();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Closing of Credentials Input task: {0}", ex.ToString()));
            }
            finally
            {
                // Always cleared, so the next CredentialsFormRequest builds a new form instead of
                // reusing the handle of a closing one.
                authFormDisplayed = false;
                if (!cd.Modal)
                    cd.Dispose();
            }
        }

        /// <summary>
        /// Same reuse-or-create pattern as CredentialsFormRequest, but for the settings dialog.
        /// Results are written back in SettingsForm_Closing.
        /// </summary>
        public void SettingsFormRequest()
        {
            bool showCalled = false;

            Log.Write("Launching Settings Form...");
            SettingsForm sf = null;

            try
            {
                if ((settingsFormDisplayed) && (settingsFormHandle != IntPtr.Zero))
                {
                    sf = Control.FromHandle(settingsFormHandle) as SettingsForm;
                }
                else
                {
                    settingsFormDisplayed = true;
                    sf = new SettingsForm(globalCulture);
                    settingsFormHandle = sf.Handle;
                }

                // The form's Settings is refilled from disk on every call, even when an already
                // open form is reused.
                sf.Settings = GetAddInSettings();
                
                sf.FormClosing += new FormClosingEventHandler(SettingsForm_Closing);
                if (sf.Visible)
                {
                    showCalled = true;
                    sf.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => FocusForm(sf)));
                }
                else
                    sf.ShowDialog();
            }
            catch (Exception ex)
            {
                settingsFormDisplayed = false;
                Log.Write(string.Format("Error: Failure during Settings Form task: {0}", ex.ToString()));
            }
            finally
            {
                if (sf != null && !showCalled)
                    sf.Dispose();
            }
        }

        /// <summary>
        /// Calls Reload first, so values come from the settings store and any unsaved in-memory
        /// changes are dropped. If an exception occurs, it is logged and the partly filled object
        /// is still returned.
        /// </summary>
        private AddInSettings GetAddInSettings()
        {
            AddInSettings adfs = new AddInSettings();

            try
            {
                IxraRel.Properties.Settings.Default.Reload();

                adfs.UseCustomMElocation = IxraRel.Properties.Settings.Default.UseCustomMElocation;
                adfs.CustomMElocation = IxraRel.Properties.Settings.Default.CustomMElocation;
                adfs.DefaultMElocation = Manager.GetWebServiceUrlFromRegistry();
                // The language code is lowercased with the invariant culture, so the form gets one
                // consistent casing.
                adfs.Language = IxraRel.Properties.Settings.Default.Language.ToLowerInvariant();
                adfs.ClientProperties = new ClientServiceProps();
                adfs.ClientProperties.Domain = IxraRel.Properties.Settings.Default.Domain;
                adfs.ClientProperties.EncUsername = IxraRel.Properties.Settings.Default.Username;
                adfs.ClientProperties.EncPassword = IxraRel.Properties.Settings.Default.Password;
                // ClientProperties.URL is taken from CustomMElocation even when
                // UseCustomMElocation is false; the registry URL is passed separately as
                // DefaultMElocation.
                adfs.ClientProperties.URL = IxraRel.Properties.Settings.Default.CustomMElocation;
                adfs.ClientProperties.IgnoreSSLErros = IxraRel.Properties.Settings.Default.IgnoreSSLErrors;
                adfs.ClientProperties.IsWindowsAuth = IxraRel.Properties.Settings.Default.WindowsAuth;
                adfs.UseCustomMElocation = IxraRel.Properties.Settings.Default.UseCustomMElocation;
                adfs.SaveCredentials = IxraRel.Properties.Settings.Default.CredentialsStored;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure Getting Add In Settings: {0}", ex.ToString()));
            }

            return adfs;
        }

        /// <summary>
        /// On an accepted form, persists the location, authentication, SSL and language choices. It
        /// then copies the form's client properties into clientProps, pushes them to the manager
        /// and calls LaunchConfig. A cancelled form changes nothing.
        /// </summary>
        void SettingsForm_Closing(object sender, FormClosingEventArgs e)
        {
            SettingsForm cd = null;

            try
            {
                cd = sender as SettingsForm;

                if (cd.AcceptChanges)
                {
                    IxraRel.Properties.Settings.Default.UseCustomMElocation = cd.Settings.UseCustomMElocation;
                    IxraRel.Properties.Settings.Default.CustomMElocation = cd.Settings.CustomMElocation;
                    IxraRel.Properties.Settings.Default.WindowsAuth = cd.Settings.ClientProperties.IsWindowsAuth;
                    IxraRel.Properties.Settings.Default.IgnoreSSLErrors = cd.Settings.ClientProperties.IgnoreSSLErros;
                    IxraRel.Properties.Settings.Default.CredentialsStored = cd.Settings.SaveCredentials;

                    if (cd.Settings.SaveCredentials)
                    {
                        IxraRel.Properties.Settings.Default.Username = cd.Settings.ClientProperties.EncUsername;
                        IxraRel.Properties.Settings.Default.Password = cd.Settings.ClientProperties.EncPassword;
                        IxraRel.Properties.Settings.Default.Domain = cd.Settings.ClientProperties.Domain;
                    }
                    else
                    {
                        // With saving declined, the stored credentials are blanked on disk, while
                        // clientProps below still takes the form's credentials for the running
                        // session.
                        IxraRel.Properties.Settings.Default.Username = string.Empty;
                        IxraRel.Properties.Settings.Default.Password = string.Empty;
                        IxraRel.Properties.Settings.Default.Domain = string.Empty;
                    }

                    IxraRel.Properties.Settings.Default.Language = cd.Settings.Language;                        
                    IxraRel.Properties.Settings.Default.Save();

                    //Refresh ClientProps and Manager
                    clientProps.EncUsername = cd.Settings.ClientProperties.EncUsername;
                    clientProps.EncPassword = cd.Settings.ClientProperties.EncPassword;
                    clientProps.Domain = cd.Settings.ClientProperties.Domain;
                    clientProps.URL = cd.Settings.ClientProperties.URL;
                    clientProps.IsWindowsAuth = cd.Settings.ClientProperties.IsWindowsAuth;
                    clientProps.IgnoreSSLErros = cd.Settings.ClientProperties.IgnoreSSLErros;
                    // The push comes after every clientProps field has been set, so the manager
                    // receives the complete new values.
                    GetManager().PushClient(clientProps);

                    LaunchConfig();
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Closing of WebService URL Settings task: {0}", ex.ToString()));
            }
            finally
            {
                settingsFormDisplayed = false;
                if (!cd.Modal)
                    cd.Dispose();
            }
        }

        /// <summary>
        /// Builds the console address from the custom location, used as is, or from the registry
        /// service URL. Process.Start then opens the resulting address through the shell.
        /// </summary>
        public void UserConsoleRequest()
        {
            Log.Write("Launching User Console...");
            try
            {
                string userConsoleUri = string.Empty;
                string[] splitted;

                if (IxraRel.Properties.Settings.Default.UseCustomMElocation)
                {
                    userConsoleUri = IxraRel.Properties.Settings.Default.CustomMElocation;
                    Log.Write(string.Format("User Console: location from user settings: {0}", userConsoleUri));
                }
                else
                {
                    userConsoleUri = Manager.GetWebServiceUrlFromRegistry();
                    splitted = userConsoleUri.Split(new char[] { '_' });
                    splitted[splitted.Length - 1] = "/";
                    userConsoleUri = string.Join("", splitted);
                    Log.Write(string.Format("User Console: location from registry: {0}", userConsoleUri));
                }
                string querystring = string.Format("{0}/{1}", userConsoleUri, "Pages/Default.aspx?UserConsole=true");
                Log.Write(string.Format("Launching User Console using: {0}", querystring.ToString()));
                System.Diagnostics.Process.Start(querystring.ToString());
            }
            catch (Exception ex)
            {
                settingsFormDisplayed = false;
                Log.Write(string.Format("Error: Failure launching User Console: {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Builds the notification form from the message item and posts UpdateUI with it to
        /// synchronizationContext. Post queues the call without waiting, so Notify returns before
        /// the form is shown. The notificationForm field holds only the most recent form.
        /// </summary>
        private void Notify(object sender, MessageItem messageItem)
        {
            try
            {
                notificationForm = new NotificationForm(messageItem.NotificationTitle, messageItem.Notification, GetNotificationType(messageItem.Result));
                synchronizationContext.Post(new SendOrPostCallback(UpdateUI), notificationForm);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Notify: {0}", ex));
            }
        }
        /// <summary>
        /// Runs on the synchronization context and casts the state back to the NotificationForm
        /// that Notify posted.
        /// </summary>
        private void UpdateUI(object state)
        {
            ((NotificationForm)state).ShowNotification(3);
        }

        /// <summary>
        /// NonExisting and SubmitOk give Success, Exists gives Warning, and every other result
        /// falls through to Error.
        /// </summary>
        private NotificationType GetNotificationType(ClientAccessResult result)
        {
            if (result.Equals(ClientAccessResult.NonExisting) || result.Equals(ClientAccessResult.SubmitOk))
                return NotificationType.Success;

            if (result.Equals(ClientAccessResult.Exists))
                return NotificationType.Warning;

            return NotificationType.Error;
        }
        /// <summary>
        /// Creates a new modal About form on each call and gives it settings freshly reloaded
        /// through GetAddInSettings.
        /// </summary>
        internal void AboutFormRequest()
        {
            Log.Write("Launching About Form...");
            AboutForm af = null;

            try
            {
                af = new AboutForm();
                af.Settings = GetAddInSettings();
                af.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during About Box task: {0}", ex.ToString()));
            }
            finally
            {
                af.Dispose();
            }
        }
        /// <summary>
        /// Uses the saved language, or the registry language when the setting is blank. The part
        /// before '-' picks the help folder, and the feature query is appended to a file URI that
        /// is opened in the default browser.
        /// </summary>
        internal void HelpRequest()
        {
            Log.Write("Launching Help...");
            try
            {
                string language = string.Empty;

                if (string.IsNullOrWhiteSpace(IxraRel.Properties.Settings.Default.Language))
                {
                    language = Manager.GetLanguageFromRegistry();
                }
                else
                {
                    language = IxraRel.Properties.Settings.Default.Language;
                }

                // Example: "de-DE" splits to ["de", "DE"], so the page is <install
                // folder>\Help\de\meplug.htm. A language with no '-' is used whole.
                string[] twos = language.Split(new char[] { '-' });

                string helpFile = Path.Combine(Manager.GetInstallationFolder(), "Help", twos[0], "meplug.htm");

                string helpQuery = BuildHelpQuery();

                // The URI is wrapped in double quotes because it is passed as the browser's
                // argument string; this keeps a path with spaces as one argument.
                string finalPath = string.Format("\"file://{0}?{1}\"", helpFile, helpQuery);

                Log.Write(string.Format("Help URI called: {0}", finalPath));

                System.Diagnostics.Process.Start(Manager.GetDefaultBrowserPath(), finalPath);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Help task: {0}", ex.ToString()));
            }
        }
        /// <summary>
        /// Appends "key=0|" for each switched-off feature; switched-on features add nothing. With
        /// everything on, the result is empty and the URI ends in "?". Example: AddToSpam=false and
        /// PersonalBlocklist=false gives "S=0|B=0|BD=0|".
        /// </summary>
        private string BuildHelpQuery()
        {
            try
            {
                StringBuilder result = new StringBuilder();

                if (!IxraRel.Properties.Settings.Default.AddToLegit)
                {
                    result.Append("H=0|");
                }
                if (!IxraRel.Properties.Settings.Default.AddToSpam)
                {
                    result.Append("S=0|");
                }
                if (!IxraRel.Properties.Settings.Default.MoveToInbox)
                {
                    result.Append("MTI=0|");
                }
                if (!IxraRel.Properties.Settings.Default.MoveToJunk)
                {
                    result.Append("MTJ=0|");
                }
                if (!IxraRel.Properties.Settings.Default.DiscussionList)
                {
                    result.Append("DL=0|");
                }
                if (!IxraRel.Properties.Settings.Default.PersonalBlocklist)
                {
                    // The domain key follows the list flag here, not the separate
                    // PersonalBlocklistDomain setting; the personal and global whitelist and
                    // global blocklist pairs below work the same way.
                    result.Append("B=0|");
                    result.Append("BD=0|");
                }
                if (!IxraRel.Properties.Settings.Default.PersonalWhitelist)
                {
                    result.Append("W=0|");
                    result.Append("WD=0|");
                }
                if (!IxraRel.Properties.Settings.Default.GlobalBlocklist)
                {
                    result.Append("GB=0|");
                    result.Append("GBD=0|");
                }
                if (!IxraRel.Properties.Settings.Default.GlobalWhitelist)
                {
                    result.Append("GW=0|");
                    result.Append("GWD=0|");
                }
                if (!IxraRel.Properties.Settings.Default.OverrideOutlookJunk)
                {
                    result.Append("OOJ=0|");
                }
                if (!IxraRel.Properties.Settings.Default.UserConsole)
                {
                    result.Append("CON=0|");
                }

                return result.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Build Help Query: {0}", ex.ToString()));
                // On failure the help page is still opened, with an empty query.
                return string.Empty;
            }
        }

        #endregion

    }
}
