/*
 * Settings edits the shared AddInSettings object in two background passes. On load, one worker
 * decrypts the stored credentials and fills the controls. On OK, another worker checks the service
 * address, chooses Windows or explicit login, checks the credentials through Manager and stores
 * the chosen language, writing into Settings as each step runs. Worker threads change controls
 * only through InvokeForUI and the small delegate fields, which the load handler must create
 * before either worker starts. AcceptChanges carries the outcome: each failed step clears it and
 * shows a warning, and the completion handler closes the form only while it is still true.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Log = MEC.Outlook.Core.Log;
using MEC.Outlook.Core;
using System.Globalization;

namespace MEC.Outlook.Forms
{
    /// <summary>
    /// This is the class which is the settings form for the add-in
    /// </summary>
    public partial class SettingsForm : Form
    {
        // Instance of the AddInSettings class 
        public AddInSettings Settings { get; set; }

        // Boolean varible for changes flag
        public bool AcceptChanges { get; set; }

        // Boolean varible for refresh flag
        public bool RefreshContext { get; set; }

        /// <summary>
        /// Created on first need by the load handler, the OK worker or ValidateCredentials, then
        /// reused for every credential check this form makes.
        /// </summary>
        private MEC.Outlook.Core.Manager manager;

        /// <summary>
        /// Culture given to the constructor. The workers copy it onto their own thread because they
        /// do not take the culture of the thread that built the form. The parameterless constructor
        /// leaves it null.
        /// </summary>
        CultureInfo globalCulture = null;

        /// <summary>
        /// Either the backslash of Domain\User or the at sign splits a typed user name in
        /// ValidateCredentials.
        /// </summary>
        char[] separators = { '\\', '@' };

        public SettingsForm()
        {
            InitializeComponent();
        }

        public SettingsForm(CultureInfo ci)
        {
            // The cultures are set before InitializeComponent because the designer code reads
            // localized text and layout through ApplyResources, which looks them up by the current
            // UI culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            globalCulture = ci;
            InitializeComponent();
        }

        /// <summary>
        /// On load of the Settings form, read the current Settings and initialise all the controls
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">events</param>
        private void SettingsForm_Load(object sender, EventArgs e)
        {
            if (manager == null)
            {
                manager = new MEC.Outlook.Core.Manager();
            }

            Icon = Properties.Resources.MailEssentialsIcon;

            // Init our delegate for control text update
            uiDelegateText = new UIDelegateText(UIupdateCtrlText);
            // All four delegates must be assigned before the first InvokeForUI call below and
            // before the workers start, since every control update goes through them.
            uIDelegateEnable = new UIDelegateEnable(UIDelegateCtrlEnable);
            uiDelegateRadioBtn = new UIDelegateRadioBtn(UIDelegateRadioBtnCheck);
            uiDelegateCheckBox = new UIDelegateCheckBox(UIDelegateCheckBoxCheck);
            
            //Disable the OK button on load
            InvokeForUI(uIDelegateEnable, new object[] { btnOK, false });

            // Run a worker thread to load the initial settings information
            bgWorkerOnload.RunWorkerAsync();
        }

        /// <summary>
        /// Closes without any check. AcceptChanges keeps whatever the last OK pass left, or false
        /// if OK was never pressed.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // RunWorkerAsync throws while the worker is already running, so clicks during a check
            // are ignored here.
            if (!bgWorker.IsBusy)
            {
                AcceptChanges = true;

                //Disable the OK button otherwise a user can repeatedly click it and the thread will be called again
                InvokeForUI(uIDelegateEnable, new object[] { btnOK, false });
                
                //Call the background worker to do all the validation.
                bgWorker.RunWorkerAsync();
            }
        }

        // Delegate for UpdateCtrlText
        private delegate void UIDelegateText(Control control, String text);
        /// <summary>
        /// This and the three targets below run on the UI thread through InvokeForUI, and each sets
        /// a single property of the control passed in.
        /// </summary>
        private void UIupdateCtrlText(Control control, String text)
        {
            control.Text = text;
        }
          
        // Delegate for DelegateCtrlEnable
        private delegate void UIDelegateEnable(Control control, bool flag);
        private void UIDelegateCtrlEnable(Control control, bool flag)
        {
            control.Enabled = flag;
        }

        // Delegate for DelegateRadioBtnCheck
        private delegate void UIDelegateRadioBtn(RadioButton control, bool flag);
        private void UIDelegateRadioBtnCheck(RadioButton control, bool flag)
        {
            control.Checked = flag;
        }

        // Delegate for DelegateCheckBoxCheck
        private delegate void UIDelegateCheckBox(CheckBox control, bool flag);
        private void UIDelegateCheckBoxCheck(CheckBox control, bool flag)
        {
            control.Checked = flag;
        }

        // Delegate for UpdateCtrlText        
        private UIDelegateText uiDelegateText;
        private UIDelegateEnable uIDelegateEnable;
        private UIDelegateRadioBtn uiDelegateRadioBtn;
        private UIDelegateCheckBox uiDelegateCheckBox;

        volatile bool formClosing = false; // When closing the form we need to check outstanding delegates have cleared from the Queue.  

        /// <summary>
        /// Marshals a delegate onto the UI thread with Control.Invoke and waits for it to finish,
        /// so a worker sees its control change before its next step. When called from the UI thread
        /// itself, as in the load and radio handlers, the delegate simply runs in place.
        /// </summary>
        private void InvokeForUI(Delegate method, params object[] objects)
        {
            // Once closing has begun, updates are dropped instead of being sent to a form that is
            // going away.
            if (this.formClosing)
            {
                return;
            }

            try
            {
                this.Invoke(method, objects);
            }
            catch (ObjectDisposedException e)
            {
                // A form disposed while a worker still runs makes Invoke throw. The exception is
                // logged as a warning and the update is skipped.
                Log.Write(string.Format("Warning: InvokeForUI: Settings Form URL Form was disposed: {0}", e.Message));
            }
        }

        /// <summary>
        /// Form Closing event is decalred  - if it is set to false, we are fine, if it is true we know that worker threads are open and not all UI invokes are complete.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CredentialsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Set on the UI thread and read by the workers in InvokeForUI, which is why the field
            // is volatile.
            this.formClosing = true;
        }

        /// <summary>
        /// This method is trigged to enable or disable the custom location text box
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">events</param>
        private void RdBtnDefault_CheckedChanged(object sender, EventArgs e)
        {
            // Runs both when the default button is checked and when it is unchecked, so switching
            // to Custom also lands here and enables the custom box.
            if (rdBtnDefault.Checked)
            {
                InvokeForUI(uIDelegateEnable, new object[] { txtCustomLocation, false });
            }
            else
            {
                InvokeForUI(uIDelegateEnable, new object[] { txtCustomLocation, true });
            }
        }

        /// <summary>
        /// On load of the Form, this method is called with a background worker
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">events</param>
        private void BgWorkerOnLoad_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Worker threads start with their own culture, so the form's culture is applied
                // before any localized resource is read.
                if (globalCulture != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = globalCulture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = globalCulture;
                }

                if (!string.IsNullOrWhiteSpace(Settings.ClientProperties.EncUsername))
                {
                    // The stored domain and the decrypted user name are joined back into the
                    // Domain\User form that ValidateCredentials splits again. Domain CORP and user
                    // jsmith give CORP\jsmith. An empty domain gives \jsmith, which splits back
                    // into an empty domain and jsmith.
                    string Username = string.Format("{0}\\{1}", Settings.ClientProperties.Domain, Crypt.ToInsecureString(Crypt.DecryptString(Settings.ClientProperties.EncUsername)));

                    InvokeForUI(uiDelegateText, new object[] { txtUserName, Username });
                }

                // The password box is filled under the same test as the user name: the stored
                // encrypted user name must not be blank.
                if (!string.IsNullOrWhiteSpace(Settings.ClientProperties.EncUsername))
                {
                    InvokeForUI(uiDelegateText, new object[] { txtPassword, Crypt.ToInsecureString(Crypt.DecryptString(Settings.ClientProperties.EncPassword)) });
                }

                if (Settings.SaveCredentials)
                {
                    InvokeForUI(uiDelegateCheckBox, new object[] { chkBoxSaveCredentials, true });
                }
                else
                {
                    InvokeForUI(uiDelegateCheckBox, new object[] { chkBoxSaveCredentials, false });
                }

                //Set the URL of the web service
                string[] urlParts = (Settings.DefaultMElocation).Split('_');
                urlParts[urlParts.Length - 1] = "/";
                string defautURL = String.Join("", urlParts);                
                InvokeForUI(uiDelegateText, new object[] { txtDefaultLocation, defautURL });

                if (!string.IsNullOrWhiteSpace(Settings.CustomMElocation))
                {
                    InvokeForUI(uiDelegateText, new object[] { txtCustomLocation, Settings.CustomMElocation });
                }

                if (Settings.UseCustomMElocation)
                {
                    InvokeForUI(uiDelegateRadioBtn, new object[] { rdBtnCustom, true });
                }
                else
                {
                    // Checking the default button raises CheckedChanged only if it was not already
                    // checked, so the custom box is also disabled explicitly.
                    InvokeForUI(uiDelegateRadioBtn, new object[] { rdBtnDefault, true });
                    InvokeForUI(uIDelegateEnable, new object[] { txtCustomLocation, false });
                }

                //Initialise Combo Box with Language information
                InvokeForUI(new MethodInvoker(delegate()
                {
                    cmbBoxLang.DataSource = SupportedLanguages.GetLanguageNames();
                }));
               
                // The stored culture is lowered before the lookup, and its position in the culture
                // list becomes the combo index, selecting the name at that same position. A
                // culture that is not found gives -1, leaving the box with no selection.
                int languageIndex = SupportedLanguages.GetLanguageCultures().IndexOf(Settings.Language.ToLowerInvariant());
                InvokeForUI(new MethodInvoker(delegate()
                {
                    cmbBoxLang.SelectedIndex = languageIndex;
                }));

                if (Settings.ClientProperties.IgnoreSSLErros)
                {
                    InvokeForUI(uiDelegateCheckBox, new object[] { chkBoxIgnoreSSLErrors, true });
                }
                else
                {
                    InvokeForUI(uiDelegateCheckBox, new object[] { chkBoxIgnoreSSLErrors, false });
                }
            }
            catch (Exception ex)
            {
                //Log error
                Log.Write(string.Format("Error: Failure whilst reading WebService URL during Load with error: {0}", ex.Message));
                // Any failure while loading shows the URL warning, whichever setting caused it,
                // and the controls not yet reached keep their designer values.
                ManageError(Properties.Resources.Settings_FormTitle, Properties.Resources.WebServiceUrl_Fail);
                
            }
        }

        /// <summary>
        /// Runs on the UI thread after the load pass, whether it succeeded or failed. This is what
        /// first enables OK, so a check cannot start before the controls are filled.
        /// </summary>
        private void BgWorkerOnLoad_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            //Enable the OK button on load up completing
            InvokeForUI(uIDelegateEnable, new object[] { btnOK, true });
        }

        /// <summary>
        /// On Press of the Ok button, this method is called with a background worker
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">events</param>
        private void BgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                if (manager == null)
                {
                    manager = new MEC.Outlook.Core.Manager();
                }

                // Reset to true for this pass. Each failed step clears it, and the guarded steps
                // after it are skipped. The order matters: ValidateUserAuth writes IsWindowsAuth
                // and the service URL into Settings, and ValidateCredentials reads them.
                AcceptChanges = true;

                //Set the culture in addin
                if (globalCulture != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = globalCulture;
                    System.Threading.Thread.CurrentThread.CurrentCulture = globalCulture;
                }

                // Validation of Location Setting
                if (!ValidateLocationUrl())
                {
                    ManageError(Properties.Resources.Settings_FormTitle, Properties.Resources.WebServiceUrl_Fail);
                    AcceptChanges = false;
                }

                // Validation of Authentication
                if (AcceptChanges && !ValidateUserAuth())
                {
                    ManageError(Properties.Resources.Settings_FormTitle, Properties.Resources.Credentials_UserAuth_Error);
                    AcceptChanges = false;
                }

                // Validation of Credentials
                AuthCheck credentialStatus = AcceptChanges ? ValidateCredentials() : AuthCheck.Failure;
                // ValidateCredentials runs only when the earlier steps passed, so a rejected
                // address never reaches the Manager check. This guard only decides whether its
                // result is reported.
                if (AcceptChanges && credentialStatus != AuthCheck.Success)
                {
                    // Only non-success values reach GetMessage here, so it returns the credentials
                    // failure text.
                    ManageError(Properties.Resources.Settings_FormTitle, GetMessage(credentialStatus));
                    AcceptChanges = false;
                }

                // The language is stored last, only after the address and credentials have passed.
                if (AcceptChanges && !ValidateLanguage())
                {
                    ManageError(Properties.Resources.Settings_FormTitle, Properties.Resources.Language_Fail);
                    AcceptChanges = false;
                }
            }
            catch (Exception ex)
            {
                //Log error
                Log.Write(string.Format("Error: Failure whilst setting WebService URL with error: {0}", ex.Message));
                // An exception shows the URL warning and clears AcceptChanges.
                AcceptChanges = false;
                ManageError(Properties.Resources.Settings_FormTitle, Properties.Resources.WebServiceUrl_Fail);
            }
        }

        private bool ValidateLocationUrl()
        {
            // With the Default button chosen, no check is made and true is returned. After an
            // exception, whatever value had been reached is returned and the exception is only
            // logged.
            bool validated = true;
            
            try
            {
                Log.Write("Starting MailEssentials Location URL Validation...");

                if (rdBtnCustom.Checked)
                {
                    Log.Write("Starting URL Validation...");

                    if (string.IsNullOrWhiteSpace(txtCustomLocation.Text))
                    {
                        validated = false;
                        Log.Write("Custom WebService URL is empty.");
                    }
                    else
                    {
                        validated = true;
                        Uri result = null;
                        if (!(Uri.TryCreate(txtCustomLocation.Text, UriKind.Absolute, out result) &&
                            (result.Scheme == Uri.UriSchemeHttp
                            || result.Scheme == Uri.UriSchemeHttps)))
                        {
                            validated = false;
                            Log.Write("Web Client Service URL is invalid.");
                        }
                    }
                }

                // Written whether or not the address passed, so Settings records the radio choice
                // even when OK is rejected.
                Settings.UseCustomMElocation = rdBtnCustom.Checked;
            }
            catch (Exception ex)
            {
                //Log error
                Log.Write(string.Format("Error: Failure whilst validating Location URL with error: {0}", ex.Message));
            }

            return validated;
        }
        private bool ValidateUserAuth()
        {
            // Both branches set this to true, so false is returned only after an exception.
            bool validCheck = false;

            try
            {
                Log.Write("Starting User Domain Validation...");

                string Url = String.Empty;

                // A blank user name selects Windows login, and any text selects explicit
                // credentials. Both branches build the address the same way.
                if (string.IsNullOrWhiteSpace(txtUserName.Text))
                {
                    if (rdBtnCustom.Checked)
                    {
                        string extractedUrl = txtCustomLocation.Text.TrimEnd('/');
                        Url = string.Format("{0}{1}", extractedUrl, "_Services/");
                    }
                    else
                    {
                        Url = Settings.DefaultMElocation;
                    }
                    validCheck = true;
                    Settings.ClientProperties.IsWindowsAuth = true;
                }
                else
                {
                    if (rdBtnCustom.Checked)
                    {
                        string extractedUrl = txtCustomLocation.Text.TrimEnd('/');
                        Url = string.Format("{0}{1}", extractedUrl, "_Services/");
                    }
                    else
                    {
                        Url = Settings.DefaultMElocation;
                    }
                    validCheck = true;
                    Settings.ClientProperties.IsWindowsAuth = false;
                }

                // These values are copied into Settings before the credential check, so
                // ValidateCredentials and the Manager call see the new address and certificate
                // choice.
                Settings.CustomMElocation = txtCustomLocation.Text;
                Settings.ClientProperties.IgnoreSSLErros = chkBoxIgnoreSSLErrors.Checked;
                Settings.ClientProperties.URL = Url;
            }
            catch (Exception ex)
            {
                //Log error
                Log.Write(string.Format("Error: Failure whilst validating User Auth with error: {0}", ex.Message));
            }

            return validCheck;
        }

        /// <summary>
        /// This method is called, after the OK button on the form is pressed to validate the credentials
        /// This method will initiate a web connection to the service to ensure that the settings are valid
        /// </summary>
        /// <returns>
        /// AuthCheck result of the check
        /// </returns>        
        private AuthCheck ValidateCredentials()
        {
            // Starts as Failure, so a check interrupted by an exception returns a failure.
            AuthCheck validated = AuthCheck.Failure;

            try
            {
                Log.Write("Starting Credentials Validation...");

                if (manager == null)
                {
                    manager = new MEC.Outlook.Core.Manager();
                }

                // Credential validation
                string encUsername = String.Empty;
                string encPassword = String.Empty;
                string domain = String.Empty;                
                
                // Windows login clears any stored name, password and domain and turns saving off.
                // The locals stay empty, and those empty values are what the service check
                // receives.
                if (Settings.ClientProperties.IsWindowsAuth)
                {
                    Settings.ClientProperties.EncUsername = String.Empty;
                    Settings.ClientProperties.EncPassword = String.Empty;
                    Settings.ClientProperties.Domain = String.Empty;
                    Settings.SaveCredentials = false;
                }
                else
                {
                    // First we check if the user has specified a domain 
                    string[] Usernames = txtUserName.Text.Split(separators);
                    // Exactly two parts means a domain was given: CORP\jsmith gives domain CORP
                    // and user jsmith, while with an at sign the part after it is taken as
                    // the domain. Any other count, such as a plain name or a\b\c, keeps the whole
                    // text as the user name with no domain.
                    if (Usernames.Length == 2)
                    {
                        bool atForm = txtUserName.Text.IndexOf('@') >= 0;
                        domain = atForm ? Usernames[1] : Usernames[0];
                        encUsername = Crypt.EncryptString(Crypt.ToSecureString(atForm ? Usernames[0] : Usernames[1]));
                    }
                    else
                    {
                        domain = string.Empty;                        
                        encUsername = Crypt.EncryptString(Crypt.ToSecureString(txtUserName.Text));
                    }
                }

                // The password is encrypted only when a user name was typed, so Windows login
                // sends an empty password.
                if (txtUserName.Text.Length > 0)
                {
                    encPassword = Crypt.EncryptString(Crypt.ToSecureString(txtPassword.Text));
                }

                // The candidate values go to the service in a separate property set, so the
                // credentials in Settings stay as they were unless the check succeeds.
                ClientServiceProps Props = new ClientServiceProps();

                Props.EncPassword = encPassword;
                Props.EncUsername = encUsername;
                Props.Domain = domain;
                Props.URL = Settings.ClientProperties.URL;
                Props.IsWindowsAuth = Settings.ClientProperties.IsWindowsAuth;
                Props.IgnoreSSLErros = chkBoxIgnoreSSLErrors.Checked;

                validated = manager.AuthUserCheckTask(Props);

                // The new encrypted values, domain and save choice are copied into Settings only
                // on success.
                if (validated == AuthCheck.Success)
                {
                    Settings.ClientProperties.EncUsername = encUsername;
                    Settings.ClientProperties.EncPassword = encPassword;
                    Settings.ClientProperties.Domain = domain;
                    Settings.SaveCredentials = chkBoxSaveCredentials.Checked;
                    Settings.ClientProperties.IgnoreSSLErros = chkBoxIgnoreSSLErrors.Checked;
                    Log.Write("Authentication Successful!");
                }
                else
                {
                    Log.Write("Warning: Authentication Failed!");
                }
                // Runs after either outcome, so Windows login keeps saving off, as cleared above.
                if (Settings.ClientProperties.IsWindowsAuth)
                {
                    Settings.SaveCredentials = false;
                }
            }
            catch (Exception ex)
            {
                //Log error
                Log.Write(string.Format("Error: Failure whilst validating Credentials with error: {0}", ex.Message));
            }

            return validated;
        }

        private bool ValidateLanguage()
        {
            bool validated = false;

            try
            {
                Log.Write("Starting Language Validation...");

                Language language;

                int index = 0;
                // SelectedIndex is read on the UI thread through Invoke, which blocks this worker
                // until the value has been copied out.
                cmbBoxLang.Invoke(new MethodInvoker(delegate()
                {
                    index = cmbBoxLang.SelectedIndex;
                }));

                // The combo index is used directly as a position in the language list. If the
                // lookup throws, the catch logs it and false is returned.
                language = SupportedLanguages.GetLanguages()[index];

                Settings.Language = language.Culture;

                validated = true;
            }
            catch (Exception ex)
            {
                //Log error
                Log.Write(string.Format("Error: Failure whilst validating Language with error: {0}", ex.Message));
            }
            
            return validated;
        }

        private string GetMessage(AuthCheck check)
        {
            if(check == AuthCheck.Success)
            {
                return Properties.Resources.Credentials_Accept;
            }
            else
            {
                return Properties.Resources.Credentials_Fail;
            }
        }

        /// <summary>
        /// This is the event which is triggered when the background worker is complete
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">events</param>
        private void BgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Once the manage is complete, we need to enable the OK button
                InvokeForUI(uIDelegateEnable, new object[] { btnOK, true });
                // Runs on the UI thread. OK is enabled again first, so a rejected pass can be
                // corrected and retried, and the form closes only while AcceptChanges is still
                // true.
                if (AcceptChanges) 
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure in Settings Form background on work complete: {0}", ex.Message));
            }
        }

        /// <summary>
        /// This method is called to show a message box for a failed validation.
        /// </summary>
        /// <param name="title">string of the title of the message box</param>
        /// <param name="message">string of the message the message box should show</param>
        private void ManageError(string title, string message)
        {
            try
            {
                // Shown modally from the calling thread, so a worker that hits a failure waits
                // here until the user dismisses the box, and the next step starts only after that.
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Log.Write("Launching Message Window...");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure whilst showing Message Window: {0}", ex.Message));
            }
        }
    }
}
