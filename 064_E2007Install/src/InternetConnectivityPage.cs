/*
 * Wizard page that lets the user choose a direct Internet connection or a proxy, and writes that
 * choice to two settings stores, hlp and hlp_avapi. On activation, the current proxy is read back
 * from hlp_avapi into the page's ProxySettings object, decrypting stored credentials. The
 * configure button opens ProxySettingsFrm on that same object, and Next validates it and saves it.
 * Credentials are encoded differently for each store, and any exception while saving keeps the
 * wizard on this page.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using Wizard.UI;
using MEC.AutoUpdate;
using FenvoDex;
using System.Diagnostics;
using e2k7;

namespace E2007Install
{
    /// <summary>
    /// Summary description for InternetConnectivityPage.
    /// </summary>
    public class InternetConnectivityPage : Wizard.UI.InternalWizardPage
    {
        private const string CATEGORY = "e2k7wizard";

        private GlobalData LocalWizardGlobalData;
        /// <summary>
        /// One instance is shared by SetActive, ProxySettingsFrm and WizardNext, so what Next saves
        /// is whatever this object holds at that moment.
        /// </summary>
        private ProxySettings proxysettings = new ProxySettings();
        private System.Windows.Forms.RadioButton radioButtonConnectProxy;
        private System.Windows.Forms.RadioButton radioButtonConnectDirect;
        private System.Windows.Forms.Label label1;
        private Button buttonConfigureProxy;

        // constructor
        public InternetConnectivityPage(GlobalData WizardGlobalData)
        {
            System.Diagnostics.Trace.WriteLine("MoveToExchangePage::InternetConnectivityPage()", InternetConnectivityPage.CATEGORY);

            this.InitializeComponent();

            this.wizardBanner1.Subtitle = resources.ConnectivitySubTitle;
            this.wizardBanner1.Title = resources.ConnectivityTitle;

            this.LocalWizardGlobalData = WizardGlobalData;

            // The designer checks the direct option, so the configure button starts disabled.
            enable_disable_proxy_button();
        }
        
        // InternetConnectivityPage_WizardNext
        private void InternetConnectivityPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("MoveToExchangePage::InternetConnectivityPage_WizardNext()", InternetConnectivityPage.CATEGORY);

            try
            {
                //save the correct proxy settings
                if (this.radioButtonConnectDirect.Checked)
                {
                    // Direct mode clears both stores: proxy off, empty address and credentials,
                    // port 8080 and type 0.
                    hlp.SetProxySettings(false, "", 8080, false, "", "", 0);
                    hlp_avapi.SetProxySettings(false, "", 8080, false, "", "", 0);
                }
                else
                {
                    // An empty address blocks Next with a warning. The credential check below
                    // applies only when use_credentials is set, and then both username and
                    // password must be non-empty.
                    if (proxysettings.address.Length > 0)
                    {
                        //avapi
                        if (proxysettings.use_credentials == true)
                        {
                            if (proxysettings.username.Length == 0 || proxysettings.password.Length == 0)
                            {
                                System.Windows.Forms.MessageBox.Show(resources.PROXYSERVERMSG1, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                e.Cancel = true;
                                return;
                            }
                        }

                        // hlp gets the username as is and only the password encrypted with
                        // LANDETROCrypto.SimpleEncrypt. If this write succeeds and the next one
                        // throws, this write is not undone.
                        hlp.SetProxySettings(true, proxysettings.address, proxysettings.port, proxysettings.use_credentials, proxysettings.username, LANDETROCrypto.SimpleEncrypt("PROXY_KEY_PLACEHOLDER", proxysettings.password), proxysettings.type);

                        AuDriver audriver = new AuDriver();
                        // hlp_avapi gets both username and password passed through AuDriver.Enc;
                        // this is the store SetActive reads back.
                        hlp_avapi.SetProxySettings(true, proxysettings.address, proxysettings.port, proxysettings.use_credentials, audriver.Enc(proxysettings.username), audriver.Enc(proxysettings.password), proxysettings.type);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(resources.PRXCONFIGURESERVER, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        e.Cancel = true;
                    }
                }
            }
            catch (System.Exception internetcon_ex)
            {                
                // A failure in either store is logged, shown to the user and cancels navigation.
                Trace.WriteLine("error: InternetConnectivityPage: " + internetcon_ex.Message, CATEGORY);
                MessageBox.Show(internetcon_ex.Message, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }

        // buttonConfigureProxy_Click
        private void buttonConfigureProxy_Click(object sender, EventArgs e)
        {

            // The dialog is given the shared object rather than a copy, since ProxySettings is a
            // class; the dialog's result is not checked.
            ProxySettingsFrm frm = new ProxySettingsFrm(this.proxysettings);
            frm.ShowDialog();
        }

        // radioButtonConnectDirect_CheckedChanged
        private void radioButtonConnectDirect_CheckedChanged(object sender, EventArgs e)
        {
            // Only this radio's event is wired; because both options sit in the same panel,
            // selecting the proxy option also unchecks this one and raises this event.
            enable_disable_proxy_button();
        }

        // enable_disable_proxy_button
        private void enable_disable_proxy_button()
        {
            if (this.radioButtonConnectDirect.Checked)
            {
                buttonConfigureProxy.Enabled = false;
            }
            else
            {
                buttonConfigureProxy.Enabled = true;
            }
        }

        // InternetConnectivityPage_QueryCancel
        private void InternetConnectivityPage_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // No is the default button, so pressing Enter keeps the wizard open; only Yes lets the
            // cancel proceed.
            if (DialogResult.Yes == MessageBox.Show(resources.WantToQuit, resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        // InternetConnectivityPage_SetActive
        private void InternetConnectivityPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Defaults are kept for any value the read does not fill.
            bool use_proxy = false;
            string proxy_address = "";
            int proxy_port = 8080;
            bool use_credentials = false;
            string username = "";
            string password = "";
            int proxy_type_from_avapi = 0;
            // Only hlp_avapi is read; if it returns false, proxysettings keeps whatever it already
            // held.
            if (hlp_avapi.GetProxySettings(ref use_proxy, ref proxy_address, ref proxy_port, ref use_credentials, ref username, ref password, ref proxy_type_from_avapi))
            {
                // A stored use_proxy of false does not re-check the direct option, and the
                // address, port and type below are copied either way.
                if (use_proxy)
                {
                    radioButtonConnectProxy.Checked = true;
                }

                //set details..
                proxysettings.address = proxy_address;
                proxysettings.port = proxy_port;
                proxysettings.use_credentials = use_credentials;
                proxysettings.type = proxy_type_from_avapi;

                AuDriver audriver = new AuDriver();

                // An empty stored username leaves the previous value in proxysettings unchanged;
                // the same holds for the password below.
                if (username.Length > 0)
                {
                    try
                    {
                        // Dec2 is tried first and Dec on failure, so values stored in either form
                        // can be read; if Dec also throws, the exception leaves SetActive.
                        string tmp = audriver.Dec2(username);
                        proxysettings.username = tmp;
                    }
                    catch (Exception e33)
                    {
                        Trace.WriteLine(string.Format("failed username DataProtection decryption: {0}", e33.Message), CATEGORY);
                        proxysettings.username = audriver.Dec(username);
                    }
                }

                if (password.Length > 0)
                {
                    try
                    {
                        string tmp = audriver.Dec2(password);
                        proxysettings.password = tmp;
                    }
                    catch (Exception e33)
                    {
                        Trace.WriteLine(string.Format("failed password DataProtection decryption: {0}", e33.Message), CATEGORY);
                        proxysettings.password = audriver.Dec(password);
                    }
                }
            }

            // Silent mode advances at once, so WizardNext saves whatever was just loaded.
            if (this.LocalWizardGlobalData.IsWizardSilent)
                this.GetWizard().NextButton.PerformClick();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InternetConnectivityPage));
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonConnectDirect = new System.Windows.Forms.RadioButton();
            this.radioButtonConnectProxy = new System.Windows.Forms.RadioButton();
            this.buttonConfigureProxy = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonConfigureProxy);
            this.panel1.Controls.Add(this.radioButtonConnectProxy);
            this.panel1.Controls.Add(this.radioButtonConnectDirect);
            this.panel1.Controls.Add(this.label1);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // radioButtonConnectDirect
            // 
            resources.ApplyResources(this.radioButtonConnectDirect, "radioButtonConnectDirect");
            this.radioButtonConnectDirect.Checked = true;
            this.radioButtonConnectDirect.Name = "radioButtonConnectDirect";
            this.radioButtonConnectDirect.TabStop = true;
            this.radioButtonConnectDirect.UseVisualStyleBackColor = true;
            this.radioButtonConnectDirect.CheckedChanged += new System.EventHandler(this.radioButtonConnectDirect_CheckedChanged);
            // 
            // radioButtonConnectProxy
            // 
            resources.ApplyResources(this.radioButtonConnectProxy, "radioButtonConnectProxy");
            this.radioButtonConnectProxy.Name = "radioButtonConnectProxy";
            this.radioButtonConnectProxy.UseVisualStyleBackColor = true;
            // 
            // buttonConfigureProxy
            // 
            resources.ApplyResources(this.buttonConfigureProxy, "buttonConfigureProxy");
            this.buttonConfigureProxy.Name = "buttonConfigureProxy";
            this.buttonConfigureProxy.UseVisualStyleBackColor = true;
            this.buttonConfigureProxy.Click += new System.EventHandler(this.buttonConfigureProxy_Click);
            // 
            // InternetConnectivityPage
            // 
            this.Name = "InternetConnectivityPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.InternetConnectivityPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.InternetConnectivityPage_WizardNext);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.InternetConnectivityPage_QueryCancel);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
