/*
 * Presents the anti-spam settings as tabs whose content controls implement TabPage, and moves data
 * between those controls and the server through a remoting helper. LoadSettings fetches six
 * settings sections into one AntiSpamSettingsObj and gives it to each TabPage. SaveSettings passes
 * a fresh object through each TabPage to collect edits, writes all six sections back and reloads.
 * Page_Load sets the licensing state, tab captions and the visibility of the Global Actions tab on
 * every request.
 */
using System;
using Telerik.Web.UI;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class AntiSpamSettings : System.Web.UI.Page
    {
        /// <summary>
        /// Assigned in Page_Load on every request; LoadSettings and SaveSettings depend on it being
        /// set first.
        /// </summary>
        private IRemotingHelper remotingHelper;
        protected System.Web.UI.WebControls.Label expiry_label;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadPageView Pageview2;
        protected RadPageView Pageview3;
        protected RadPageView Pageview4;
        protected RadPageView Pageview5;
        protected RadPageView Pageview6;
        protected RadPageView Pageview7;
        protected RadMultiPage RadMultiPage1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            string licMsg = "";
            // Runs on postbacks too, so an unlicensed page is disabled before any click handler
            // runs. The Apply handler checks this Enabled flag.
            if (!MasterClass.GetPageLicenseInfo(ref licMsg, FeatureType.Any, StringsProvider1))
            {
                RadMultiPage1.Enabled = false;
            }

            if (licMsg.Length > 0)
            {
                // Assigned rather than appended, and it may be overwritten further down by the
                // feature-not-enabled message.
                expiry_label.Text = licMsg;
                expiry_label.Visible = true;
            }
            remotingHelper = MasterClass.GetRemotingHelperInstance();

            if (!this.Page.IsPostBack)
            {
                // The Apply button runs validateInput() in the browser first; a false return
                // cancels the postback.
                btnApply.Attributes.Add("onclick", "return(validateInput());");
                //Get the settings
                LoadSettings();
                // Both the strip and its MultiPage are reset so that the first tab and its view
                // match on first display.
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }
            // Captions are localized on every request. "Global Actions" is null-checked because
            // that tab may be absent, while the other values are expected to exist. "General" gets
            // a fixed caption.
            RadTabStrip1.Tabs.FindTabByValue("Anti-spam logging").Text = StringsProvider1.GetString("/AntiSpamSettings_aspx.LoggingTab");
            if(RadTabStrip1.Tabs.FindTabByValue("Global Actions") != null)
            {
                RadTabStrip1.Tabs.FindTabByValue("Global Actions").Text = StringsProvider1.GetString("/AntiSpamSettings_aspx.ActionsTab");
            }
            RadTabStrip1.Tabs.FindTabByValue("Remote Commands").Text = StringsProvider1.GetString("/AntiSpamSettings_aspx.RemoteTab");
            RadTabStrip1.Tabs.FindTabByValue("Public Folder Scanning").Text = StringsProvider1.GetString("/AntiSpamSettings_aspx.PublicFolderTab");
            RadTabStrip1.Tabs.FindTabByValue("DNS Server").Text = StringsProvider1.GetString("/AntiSpamSettings_aspx.DNSTab");
            RadTabStrip1.Tabs.FindTabByValue("General").Text = "General";
            
            ExchangeInfoObj exchangeInfo = this.remotingHelper.GetExchangeInfo();
            // When moving to Exchange folders is off, the Global Actions tab and Pageview2 are
            // hidden together.
            if (exchangeInfo.MoveToExchangeFodlerEnabled == false)
            {
                if (RadTabStrip1.Tabs.FindTabByValue("Global Actions") != null)
                {
                    RadTabStrip1.Tabs.FindTabByValue("Global Actions").Visible = false;
                }
                if (Pageview2 != null)
                {
                    Pageview2.Visible = false;
                }
            }
            

            // The plugin check runs only if the license check left the tabs enabled, so its
            // message replaces, rather than joins, the earlier one.
            if (RadMultiPage1.Enabled)
            {
                bool licensed = MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntiSpam);
                if (!licensed)
                {
                    RadMultiPage1.Enabled = licensed;
                    expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    expiry_label.Visible = true;
                }
            }
        }

        /// <summary>
        /// Load settings into the form
        /// </summary>
        private void LoadSettings()
        {
            AntiSpamSettingsObj settings = new AntiSpamSettingsObj();
            settings.AntiSpamLogging = this.remotingHelper.GetLoggingInfo();
            settings.Actions = this.remotingHelper.GetGlobalActionsInfo();
            settings.DNSServer = this.remotingHelper.GetDNSInfo();
            settings.PublicFolderScanning = this.remotingHelper.GetPublicFolderScanningInfo();
            settings.RemoteCommands = this.remotingHelper.GetRemoteCommandsInfo();
            settings.General = this.remotingHelper.GetGeneralInfo();

            //Find all tab pages
            if (settings != null)
            {
                // Only direct children of each page view are examined. Every TabPage receives the
                // same settings object along with the postback flag.
                foreach (RadPageView _tabStrip in this.RadTabStrip1.MultiPage.PageViews)
                {
                    for (Int32 cnt = 0; cnt < _tabStrip.Controls.Count; cnt++)
                    {
                        System.Web.UI.Control tmpCtrl = _tabStrip.Controls[cnt];
                        //Found a TabPage
                        if (tmpCtrl is TabPage)
                        {
                            TabPage _plugin = (TabPage)tmpCtrl;
                            _plugin.InitPage("", settings, this.Page.IsPostBack);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the settings
        /// </summary>
        private void SaveSettings()
        {
            // Starts empty. Each TabPage's SavePage returns the object handed to the next one, in
            // page-view order, so all tabs add to one result.
            AntiSpamSettingsObj newSettigns = new AntiSpamSettingsObj();

            //Find all tab pages
            foreach (RadPageView _tabStrip in this.RadTabStrip1.MultiPage.PageViews)
            {
                for (Int32 cnt = 0; cnt < _tabStrip.Controls.Count; cnt++)
                {
                    System.Web.UI.Control tmpCtrl = _tabStrip.Controls[cnt];
                    //Found a TabPage
                    if (tmpCtrl is TabPage)
                    {
                        TabPage _plugin = (TabPage)tmpCtrl;
                        newSettigns = (AntiSpamSettingsObj)_plugin.SavePage(newSettigns);

                    }
                }
            }
            // All six sections are written back in one pass, after every tab has contributed.
            this.remotingHelper.SetLoggingInfo(newSettigns.AntiSpamLogging);
            this.remotingHelper.SetGlobalActionsInfo(newSettigns.Actions);
            this.remotingHelper.SetDNSInfo(newSettigns.DNSServer);
            this.remotingHelper.SetPublicFolderScanningInfo(newSettigns.PublicFolderScanning);
            this.remotingHelper.SetRemoteCommandsInfo(newSettigns.RemoteCommands);
            this.remotingHelper.SetGeneralInfo(newSettigns.General);

            // Reloading shows the values as stored rather than as typed.
            LoadSettings();
        }

        private void BTNApply_Click(object sender, System.EventArgs e)
        {
            // Saving is refused when licensing disabled the tabs. The confirmation label is shown
            // only after a save.
            if(!this.RadMultiPage1.Enabled)
            {
                return;
            }

            SaveSettings();

            lblError.Visible = true;
            lblError.Text = this.StringsProvider1.GetString("settingsSaved");
        }

        private void BTNCancel_Click(object sender, System.EventArgs e)
        {
            // Cancel discards unsaved edits by reloading from the server.
            LoadSettings();
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.btnApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.btnCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }
}
