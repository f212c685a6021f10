/*
 * Hosts the spam digest settings screen, whose tab views each hold TabPage controls that are
 * filled from one SpamDigestObj fetched through the remoting helper. Loading and saving both walk
 * the direct children of every page view and hand the same object to each TabPage in turn, so each
 * tab reads or fills only its own fields. When quarantine settings are shown in centralized mode
 * the tab pages are disabled and Apply saves nothing. Ajax requests from the client rebuild the
 * day lists of the administrator and recipient tabs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

using MEC.Configuration.Base;
using MailEssentials;
using MailEssentials.StringsProvider;
using Telerik.Web.UI;


#region SelraNix.Configuration namespace...

namespace SelraNix.Configuration
{
    public class SpamDigest : System.Web.UI.Page
    {
        protected Label expiry_label;
        protected Button btnApply;
        protected Button btnCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected SpamDigestAdmin pv1;
        protected RadPageView Pageview2;
        protected SpamDigestRecip Pv2;
        protected RadPageView Pageview3;
        protected SpamDigestRecipList Pv3;
        protected MEStringsProvider StringsProvider1;
        protected RadAjaxManager radAjaxManager;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Checked only on first load; WebControl keeps Enabled in view state, so the
                // disabled state carries over to postbacks.
                CentralizationObj centralObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                RadMultiPage1.Enabled = (centralObj.QuarantineSettings.Status != CentralizationStatus.displayInCentralized);
            }
            if (!Page.IsPostBack)
            {
                // Returning the script's result from onclick lets validateInput cancel the submit
                // by returning false.
                btnApply.Attributes.Add("onclick", "return(validateInput());");
                LoadSettings();
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }
            ((ControlItem)RadTabStrip1.Tabs.FindTabByValue("Administrator Digest")).Text = StringsProvider1.GetString("/SpamDigest_aspx.AdminDigestTab");
            ((ControlItem)RadTabStrip1.Tabs.FindTabByValue("Recipient Digest")).Text = StringsProvider1.GetString("/SpamDigest_aspx.RecipDigestTab");
            ((ControlItem)RadTabStrip1.Tabs.FindTabByValue("Recipient List")).Text = StringsProvider1.GetString("/SpamDigest_aspx.RecipListTab");
        }

        private void LoadSettings()
        {
            SpamDigestObj spamDigestObj = MasterClass.GetRemotingHelperInstance().GetSpamDigestInfo();

            // A null result leaves every tab with the control values it already has.
            if (spamDigestObj != null)
            {
                foreach (Control pv in RadTabStrip1.MultiPage.PageViews)
                {
                    for (int i = 0; i < pv.Controls.Count; i++)
                    {
                        Control c = pv.Controls[i];
                        // Only direct children of each page view are checked, so a TabPage nested
                        // deeper is neither loaded nor saved.
                        if (c is TabPage)
                        {
                            TabPage tab = (TabPage)c;
                            tab.InitPage("", spamDigestObj, Page.IsPostBack);
                        }
                    }
                }
            }
        }

        private void SaveSettings()
        {
            // A new object is passed through the TabPages, and each one sets its own fields and
            // returns the object for the next tab.
            SpamDigestObj spamDigestObj = new SpamDigestObj();
            foreach (Control pv in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pv.Controls.Count; i++)
                {
                    Control c = pv.Controls[i];
                    if (c is TabPage)
                    {
                        TabPage tab = (TabPage)c;
                        spamDigestObj = (SpamDigestObj)tab.SavePage(spamDigestObj);
                    }
                }
            }
            MasterClass.GetRemotingHelperInstance().SetSpamDigestInfo(spamDigestObj);
            // Reloading reinitializes every tab, day lists included, from what the remoting helper
            // now returns.
            LoadSettings();
        }

        protected void BTNApply_Click(object sender, EventArgs e)
        {
            // In centralized display mode the handler stops here, before anything is saved or the
            // confirmation is shown.
            if (!RadMultiPage1.Enabled) return;
            SaveSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        protected void BTNCancel_Click(object sender, EventArgs e)
        {
            // Discards unsaved edits by reinitializing every tab from the stored settings.
            LoadSettings();
        }

        #region Ajax
        protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            MasterClass.LogDebug("Ajax Request: " + e.Argument);

            // The argument picks which tab rebuilds its day list; any other argument only writes
            // the two log entries.
            if (e.Argument == "PopulateAdminDays")
            {
                pv1.PopulateAdminDays();
            }

            if (e.Argument == "PopulateRecipDays")
            {
                Pv2.PopulateRecipDays();
            }

            MasterClass.LogDebug("Ajax Request... Complete");
        }

        /// <summary>
        /// The strings provider is initialized here, ahead of Page_Load, which reads tab captions
        /// and the saved message from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
        }

        #endregion
    }
}

#endregion
