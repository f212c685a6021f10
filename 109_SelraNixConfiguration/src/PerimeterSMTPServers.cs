/*
 * Edits the perimeter SMTP server list on a single-tab page. The first load reads the settings
 * over remoting and hands them to every TabPage control in the multipage. Apply passes a fresh
 * settings object through each tab to collect its values, sends the result back, and reloads the
 * tabs, while Cancel only reloads. A failed license check disables the multipage, and Apply then
 * does nothing. A sync notice is shown when a multi-node setup synchronises perimeter servers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class PerimeterSMTPServers : System.Web.UI.Page
    {
        protected Label expiry_label;
        protected Label sync_label;
        protected Button btnApply;
        protected Button btnCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView Pageview3;
        protected AntiSpamSettingsPerimeterSMTPServer pv3;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string expiryLabelString = "";
            // The label is cleared on every request so a message from an earlier request is not
            // left showing.
            expiry_label.Text = string.Empty;
            if (!MasterClass.GetPageLicenseInfo(ref expiryLabelString, FeatureType.Any, StringsProvider1))
                RadMultiPage1.Enabled = false;
            
            if (expiryLabelString.Length > 0)
           {
                expiry_label.Text = expiryLabelString;
                expiry_label.Visible = true;
           }

            // Settings load only on the first request. Page_Load runs before click handlers, so
            // reloading on a postback would overwrite the user's edits before Apply reads them.
            if (!Page.IsPostBack)
            {
                // The returned value of validateInput decides whether the click submits: false
                // cancels the postback.
                btnApply.Attributes.Add("onclick", "return(validateInput());");
                this.LoadSettings();

                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }

            RadTabStrip1.Tabs.FindTabByValue("Perimeter SMTP Servers").Text = StringsProvider1.GetString("/AntiSpamSettings_aspx.PerimeterTab");

            if (!Page.IsPostBack)
            {
                CentralizationObj cObject = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // The notice needs both conditions. A single-node setup never shows it, even with
                // perimeter sync enabled.
                if (cObject.MultiNodeSetup.Status != MultiNodeStatus.SingleNode &&
                    cObject.ConfigurationSync.IsPerimeterSmtpServersEnabled)
                {
                    sync_label.Text = MasterClass.GetInfoBubbleStart() + String.Format(StringsProvider1.GetString("centralizedConfigurationMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                    sync_label.Visible = true;
                }
            }
        }

        /// <summary>
        /// A null settings object leaves the tabs untouched. Only direct children of each page view
        /// that are TabPage controls are initialized, each with an empty first argument and the
        /// postback flag.
        /// </summary>
        private void LoadSettings()
        {
            PerimeterSMTPServersObj objPerimeterSMTPServers = MasterClass.GetRemotingHelperInstance().GetPerimeterSMTPInfo();

            if (objPerimeterSMTPServers != null)
            {
                foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
                {
                    for (int i = 0; i < pageView.Controls.Count; i++)
                    {
                        //get next control
                        System.Web.UI.Control ctrl = pageView.Controls[i];

                        if (ctrl is TabPage)
                        {
                            TabPage sTab = (TabPage)ctrl;
                            sTab.InitPage("", objPerimeterSMTPServers, this.Page.IsPostBack);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The object is chained through the tabs, with each SavePage receiving the object returned
        /// by the previous tab, so every tab adds its own values. After sending the settings, the
        /// tabs are reloaded from the server so they show what was stored.
        /// </summary>
        private void SaveSettings()
        {
            PerimeterSMTPServersObj objPerimeterSMTPServers = new PerimeterSMTPServersObj();

            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    //get next control
                    System.Web.UI.Control ctrl = pageView.Controls[i];

                    if (ctrl is TabPage)
                    {
                        TabPage sTab = (TabPage)ctrl;
                        objPerimeterSMTPServers = (PerimeterSMTPServersObj)sTab.SavePage(objPerimeterSMTPServers);
                    }
                }
            }

            MasterClass.GetRemotingHelperInstance().SetPerimeterSMTPInfo(objPerimeterSMTPServers);
            this.LoadSettings();
        }

        /// <summary>
        /// A disabled multipage means the license check failed, so Apply saves nothing and shows no
        /// message.
        /// </summary>
        protected void btnApply_Click(object sender, EventArgs e)
        {
            if (RadMultiPage1.Enabled == false)
                return;

            this.SaveSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        /// <summary>
        /// Cancel discards unsaved edits by reloading the stored settings into every tab.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            this.LoadSettings();
        }
    }
}
