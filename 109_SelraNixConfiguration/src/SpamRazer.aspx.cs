/*
 * Code-behind for the anti-spam engine settings page, with General, Updates and Actions tabs.
 * Page_Load first runs the shared license check and the anti-spam engine group check, and disables
 * the tab pages and shows a bubble when either fails. Settings travel as one SpamRazerObj:
 * LoadSettings gets it from the remoting helper and hands it to every TabPage control, while
 * SaveSettings lets each TabPage write into it in turn, sends it back, then reloads. Apply saves
 * only while the tabs are enabled, and Cancel reloads the server values.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using SelraNix.Configuration;

namespace SelraNix.Configuration
{
    public class SpamRazer : System.Web.UI.Page
    {
       
        /// <summary>
        /// Set in Page_Load before LoadSettings is first called; the click handlers run after Load,
        /// so they also find it set.
        /// </summary>
        private IRemotingHelper remoteServerClass;
        protected Label expiry_label;
        protected MEStringsProvider StringsProvider1;
        protected Button btnApply;
        protected Button btnCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadPageView Pageview2;
        protected RadPageView Pageview3;
        protected RadMultiPage RadMultiPage1;
        

        private void Page_Load(object sender, System.EventArgs e)
        {
            string message = "";
               LicensingPageObj obj = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo();
               bool lictest = MasterClass.GetPageLicenseInfo(ref message, FeatureType.AntiSpamOnly, StringsProvider1);
               // A false result disables the whole multipage, and any non-empty message is shown
               // either way.
               if (!MasterClass.GetPageLicenseInfo(ref message, FeatureType.AntiSpamOnly, StringsProvider1))
            {
                RadMultiPage1.Enabled = false;
            }
            if (message.Length > 0)
            {
                expiry_label.Text = message;
                expiry_label.Visible = true;
            }
            
            remoteServerClass = MasterClass.GetRemotingHelperInstance();
            if (!this.Page.IsPostBack)
            {
                // Apply first runs the page's client-side isValid(), and a false return cancels
                // the postback.
                btnApply.Attributes.Add("onclick", "return(isValid());");
                LoadSettings();
                RadTabStrip1.SelectedIndex = 0;
                // Tab and page selection are set only on first load, so postbacks keep the user's
                // current tab.
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }
            // Tab captions are localized on every request and found by their Value keys.
            RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/SpamRazer_aspx.GeneralTab");
            RadTabStrip1.Tabs.FindTabByValue("Updates").Text = StringsProvider1.GetString("/SpamRazer_aspx.UpdatesTab");
            RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/SpamRazer_aspx.ActionsTab");
            // The engine check runs only if the license check left the pages enabled, and its
            // message then replaces the license message.
            if (RadMultiPage1.Enabled)
            {
                bool antiSpamEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.GroupedPluginAntiSpamEngine);
                if (!antiSpamEnabled)
                {
                    RadMultiPage1.Enabled = antiSpamEnabled;
                    expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    expiry_label.Visible = true;
                }
            }
        }
        private void LoadSettings()
        {
            SpamRazerObj tempObj = new SpamRazerObj();
            tempObj = remoteServerClass.GetSpamRazerInfo();
            if (tempObj != null)
            {
                // Only direct children of each page view are inspected, so TabPage controls nested
                // deeper are not initialized. A null result leaves the controls as they are.
                foreach (Telerik.Web.UI.RadPageView page in RadTabStrip1.MultiPage.PageViews)
                {
                    for (int ctrli = 0; ctrli < page.Controls.Count; ctrli++)
                    {
                        Control c = page.Controls[ctrli] ;
                        if (c is TabPage)
                        {
                            TabPage mypage = (TabPage)c;
                            mypage.InitPage("", tempObj, this.Page.IsPostBack);
                        }
                    }
                }
            }
        }

        private void SaveSettings()
        {
            SpamRazerObj tempObj = new SpamRazerObj();
            foreach (Telerik.Web.UI.RadPageView page in RadTabStrip1.MultiPage.PageViews)
            {
                for (int ctrli = 0; ctrli < page.Controls.Count; ctrli++)
                {
                    Control c = page.Controls[ctrli];
                    if (c is TabPage)
                    {
                        TabPage mypage = (TabPage)c;
                        // Each TabPage receives the object returned by the previous one, so all
                        // tabs fill the same settings object in page-view order.
                        tempObj = (SpamRazerObj)mypage.SavePage(tempObj);
                    }
                }
            }
            // After sending, the settings are read back so the controls show what the server
            // stored before the saved notice appears.
            remoteServerClass.SetSpamRazerInfo(tempObj);
            //reload configuration from the server
            LoadSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
            
        }

        private void BTNApply_Click(object sender, System.EventArgs e)
        {
            // Disabled tabs mean a license or feature problem, so nothing is saved.
            if (!this.RadMultiPage1.Enabled)
            {
                return;
            }
            this.SaveSettings();
        }

        private void BTNCancel_Click(object sender, System.EventArgs e)
        {
            // Discards unsaved edits by reloading the server's settings.
            this.LoadSettings();
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs first, so the Load and Click handlers are attached before
            // the rest of the page lifecycle runs.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            this.btnApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.btnCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
    }
}
