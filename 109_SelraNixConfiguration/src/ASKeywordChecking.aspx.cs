/*
 * Runs a tabbed settings page for the body and subject condition lists of the content-checking
 * settings. On first load it fetches the settings through the remoting helper, drops duplicate
 * conditions case-insensitively, and hands one settings object to every TabPage control in the
 * multipage views. Apply starts a fresh settings object and passes it through each TabPage's
 * SavePage in turn. It sends the result back through the remoting helper and then reloads. Licence
 * and plugin-group checks can disable the multipage, and Apply does nothing while it is disabled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using SelraNix.Configuration;

namespace SelraNix.Configuration
{
    public class ASKeywordChecking : Page
    {
        protected Label expiry_label;
        protected Button btnApply;
        protected Button btnCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected ASKeywordCheckingGeneral pvGeneral;
        protected RadPageView Pageview2;
        protected ASKeywordCheckingSubject pvSubject;
        protected RadPageView Pageview3;
        protected ASKeywordCheckingActions pvActions;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The Apply postback goes ahead only if the client-side validateInput returns true,
            // because returning false from onclick cancels the submit.
            btnApply.Attributes.Add("onclick", "return(validateInput());");
            RadTabStrip1.Tabs.FindTabByValue("General", true).Text = StringsProvider1.GetString("/ASKeywordChecking_aspx.GeneralTab");
            RadTabStrip1.Tabs.FindTabByValue("Subject", true).Text = StringsProvider1.GetString("/ASKeywordChecking_aspx.SubjectTab");
            RadTabStrip1.Tabs.FindTabByValue("Actions", true).Text = StringsProvider1.GetString("/ASKeywordChecking_aspx.ActionsTab");

            expiry_label.Visible = false;

            String expMessage = String.Empty;
            // The licence result and the expiry message act separately, so a warning can be shown
            // while the tabs stay enabled.
            if (MasterClass.GetPageLicenseInfo(ref expMessage, FeatureType.AntiSpamOnly, StringsProvider1) == false)
                RadMultiPage1.Enabled = false;

            if (expMessage.Length > 0)
            {
                expiry_label.Text = expMessage;
                expiry_label.Visible = true;
            }

            if (!this.Page.IsPostBack)
            {
                LoadSettings();
                if (Request.QueryString["tab"] != null)
                {
                    // Setting both the strip and the multipage index keeps the tab heading and the
                    // visible view in step; for example, ?tab=2 opens the third tab. A value that
                    // is not a number makes Convert.ToInt32 throw.
                    RadTabStrip1.SelectedIndex = Convert.ToInt32(Request.QueryString["tab"]);
                    RadTabStrip1.MultiPage.SelectedIndex = Convert.ToInt32(Request.QueryString["tab"]);
                }
                else
                {
                    RadTabStrip1.SelectedIndex = 0;
                    RadTabStrip1.MultiPage.SelectedIndex = 0;
                }
            }

            // The plugin-group check runs only when licensing left the page enabled, and its
            // message replaces any expiry text.
            if (RadMultiPage1.Enabled == true)
            {
                bool plugInGroupEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.ContentManagement);
                if (!plugInGroupEnabled)
                {
                    RadMultiPage1.Enabled = plugInGroupEnabled;
                    expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    expiry_label.Visible = true;
                }
            }
        }

        #region Methods

        private void LoadSettings()
        {
            SpamContentCheckingObj spamContentCheckingInfo = MasterClass.GetRemotingHelperInstance().GetSpamContentCheckingInfo();
            ConditionComparer conditionComparer = new ConditionComparer();
            // Distinct keeps the first of any conditions that differ only by case; for example,
            // "Offer" followed by "OFFER" leaves just "Offer".
            spamContentCheckingInfo.BodyItems = spamContentCheckingInfo.BodyItems.Distinct(conditionComparer).ToList();
            spamContentCheckingInfo.SubjectItems = spamContentCheckingInfo.SubjectItems.Distinct(conditionComparer).ToList();

            foreach (RadPageView current in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < current.Controls.Count; i++)
                {
                    System.Web.UI.Control control = current.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage tabPage = (TabPage)control;
                        // Every TabPage receives the same object with an empty tab id, and each
                        // one reads the part it shows.
                        tabPage.InitPage("", spamContentCheckingInfo, this.Page.IsPostBack);
                    }
                }
            }
        }

        protected void BTNApply_Click(object sender, EventArgs e)
        {
            if (RadMultiPage1.Enabled == false)
                return;

            SaveSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        private void SaveSettings()
        {
            // Each SavePage result becomes the input for the next tab. If two tabs set the same
            // field, the one in the later page view wins.
            SpamContentCheckingObj spamContentCheckingObj = new SpamContentCheckingObj();
            foreach (RadPageView current in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < current.Controls.Count; i++)
                {
                    System.Web.UI.Control control = current.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage tabPage = (TabPage)control;
                        spamContentCheckingObj = (SpamContentCheckingObj)tabPage.SavePage(spamContentCheckingObj);
                    }
                }
            }
            MasterClass.GetRemotingHelperInstance().SetSpamContentCheckingInfo(spamContentCheckingObj);
            // Reloading after the save shows the stored, deduplicated settings rather than what
            // was typed.
            LoadSettings();
        }

        protected void BTNCancel_Click(object sender, EventArgs e)
        {
            // Cancel discards edits on the tabs by reloading the settings from the remoting
            // helper.
            LoadSettings();
        }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
    }

    /// <summary>
    /// Treats two conditions as equal when their Condition text matches after lower-casing; a null
    /// Condition would throw.
    /// </summary>
    internal class ConditionComparer : IEqualityComparer<SpamContentCheckingConditionObj>
    {
        #region IEqualityComparer Members

        public bool Equals(SpamContentCheckingConditionObj x, SpamContentCheckingConditionObj y)
        {
            return x.Condition.ToLower().Equals(y.Condition.ToLower());
        }

        public int GetHashCode(SpamContentCheckingConditionObj obj)
        {
            // The hash uses the same lower-cased text as Equals, so items that Distinct must merge
            // land in the same bucket.
            return obj.Condition.ToLower().GetHashCode();
        }

        #endregion
    }
}
