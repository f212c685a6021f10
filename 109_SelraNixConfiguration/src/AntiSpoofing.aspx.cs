/*
 * Serves the anti-spoofing settings page. On first load it checks the license and feature state,
 * localizes the two tabs, and fills every TabPage control from an AntiSpoofingObj fetched through
 * the remoting helper. Apply passes one new object through each TabPage's SavePage in turn, sends
 * the result back, then reloads the form so it shows the stored values. Cancel only reloads. The
 * Enabled flag of RadMultiPage1 carries the license and feature decision from the first load
 * through to Apply.
 */
using System;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using System.Text;

namespace SelraNix.Configuration
{
    public class AntiSpoofing : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected AntiSpoofingGeneral AntiSpoofingGeneral1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected AntiSpoofingActions AntiSpoofingActions1;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                string expiryMessage = "";

                // A true result can still come with an expiry message, so the message is shown
                // whether or not the pages are disabled.
                if (!MasterClass.GetPageLicenseInfo(ref expiryMessage, FeatureType.AntiSpamOnly, StringsProvider1)) { RadMultiPage1.Enabled = false; }

                if (expiryMessage.Length > 0)
                {
                    expiry_label.Text = expiryMessage;
                    expiry_label.Visible = true;
                }

                RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/AntiSpoofing_aspx.tbGeneral");
                RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/AntiSpoofing_aspx.tbActions");

                LoadSettings();

                // The feature check runs only when the license check passed, so a license message
                // already in expiry_label is not overwritten.
                if (this.RadMultiPage1.Enabled)
                {
                    bool enabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntiSpoofing);

                    if (!enabled)
                    {
                        this.RadMultiPage1.Enabled = enabled;
                        expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                        expiry_label.Visible = true;
                    }
                }
            }
        }

        private void LoadSettings()
        {
            AntiSpoofingObj antiSpoofingObj = MasterClass.GetRemotingHelperInstance().GetAntiSpoofing();

            // When the helper returns null, no tab is initialized and the controls keep their
            // current values.
            if (antiSpoofingObj != null)
            {
                foreach (Telerik.Web.UI.RadPageView rpv in RadTabStrip1.MultiPage.PageViews)
                {
                    // Only direct children of each page view are examined, so a TabPage nested
                    // deeper is skipped.
                    for (int i = 0; i < rpv.Controls.Count; i++)
                    {
                        System.Web.UI.Control c = rpv.Controls[i];

                        if (c is TabPage)
                        {
                            TabPage tp = (TabPage)c;

                            tp.InitPage("", antiSpoofingObj, this.Page.IsPostBack);
                        }
                    }
                }
            }
        }

        private void SaveSettings()
        {
            AntiSpoofingObj antiSpoofingObj = new AntiSpoofingObj();

            foreach (Telerik.Web.UI.RadPageView rpv in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < rpv.Controls.Count; i++)
                {
                    System.Web.UI.Control c = rpv.Controls[i];

                    if (c is TabPage)
                    {
                        TabPage tp = (TabPage)c;

                        // Each SavePage receives the object returned by the previous one, so
                        // page-view order decides which tab writes last.
                        antiSpoofingObj = (AntiSpoofingObj)tp.SavePage(antiSpoofingObj);
                    }
                }
            }

            MasterClass.GetRemotingHelperInstance().SaveAntiSpoofing(antiSpoofingObj);

            // Reloads so the form reflects what was just stored.
            LoadSettings();

            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        protected void btnApply_Click(object sender, EventArgs e)
        {
            // Enabled is false after a failed license or feature check and is kept in view state,
            // so the save is skipped without any message.
            if (!RadMultiPage1.Enabled)
            {
                return;
            }

            SaveSettings();
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadSettings();
        }

        protected override void OnInit(EventArgs e)
        {
            // Initializes the strings provider before Page_Load reads tab captions and messages
            // from it.
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            base.OnInit(e);
        }
    }
}
