/*
 * Runs the whitelist settings page, which is a tab strip over a multipage where each page view
 * holds a TabPage-derived control, and fans load and save calls out to all of those controls. On
 * first load it checks licensing, localizes the tab captions, marks tabs whose settings are synced
 * across nodes, pushes the stored WhitelistObj into every tab, and hides the personal tab unless
 * user management uses Active Directory. Apply passes one fresh WhitelistObj through each tab's
 * SavePage in page order, stores the result, switches off new-senders handling if the listed
 * whitelist kinds all ended up disabled, and reloads. Any exception disables the multipage and
 * shows its message in lblError.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;
using MailEssentials.ControlLists;
using System.Linq;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class Whitelist : System.Web.UI.Page
    {
        protected Label expiry_label;
        protected Button btnApply;
        protected Button btnCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected WhitelistGeneral pv1;
        protected RadPageView Pageview2;
        protected WhitelistAuto pv2;
        protected RadPageView Pageview3;
        protected WhitelistKeywordBody pv3;
        protected RadPageView Pageview4;
        protected WhitelistPersonal pv4;
        protected RadPageView Pageview5;
        protected WhitelistIP pv5;
        protected RadPageView Pageview6;
        protected WhitelistKeywordActions pv6;
        protected RadWindowManager radWinMan;
        protected RadAjaxManager radAjaxManager;
        protected MEStringsProvider StringsProvider1;
        /// <summary>
        /// Reassigned in Page_Load on every request, postbacks included, because a page instance
        /// lasts only one request and LoadSettings and SaveSettings dereference it when called
        /// later from the button handlers.
        /// </summary>
        private IRemotingHelper remotingHelper;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    string expirymessage = "";
                    // Check licensing
                    if (!MasterClass.GetPageLicenseInfo(ref expirymessage, FeatureType.AntiSpamOnly, StringsProvider1))
                    {
                        // A failed licence check disables all tab content, but the expiry message
                        // below can still be shown.
                        RadMultiPage1.Enabled = false;
                    }
                    // The message is shown whenever it is non-empty, whatever the licence check
                    // returned.
                    if (expirymessage.Length > 0)
                    {
                        expiry_label.Text = expirymessage;
                        expiry_label.Visible = true;
                    }
                }
                remotingHelper = MasterClass.GetRemotingHelperInstance();
                // Tabs are looked up by their fixed values. Only the personal tab lookup is
                // null-checked, so a missing value here throws, and the catch below disables the
                // page.
                RadTabStrip1.Tabs.FindTabByValue("Whitelist").Text = StringsProvider1.GetString("/Whitelist_aspx.WhitelistTab");
                RadTabStrip1.Tabs.FindTabByValue("Auto Whitelist").Text = StringsProvider1.GetString("/Whitelist_aspx.AutoWhitelistTab");

                RadTabStrip1.Tabs.FindTabByValue("Keyword Whitelist").Text = StringsProvider1.GetString("/Whitelist_aspx.KeywordWhitelistTab");
                // The personal tab may be absent from the strip, so every access to it is guarded.
                if (RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist") != null)
                {
                    RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist").Text = StringsProvider1.GetString("/Whitelist_aspx.PersonalWhitelistTab");
                }
                RadTabStrip1.Tabs.FindTabByValue("IP Whitelist").Text = StringsProvider1.GetString("/Whitelist_aspx.IPWhitelistTab");
                RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/Whitelist_aspx.ActionsTab");

                CentralizationObj c = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // In a multi-node setup, each whitelist kind whose sync flag is set gets the
                // synced icon appended to its caption. For example, "Whitelist" becomes "Whitelist
                // <img .../>".
                if (c.MultiNodeSetup.Status != MultiNodeStatus.None)
                {
                    bool addInfo = false;
                    if (c.ConfigurationSync.IsAutoWhitelistEnabled)
                    {
                        addInfo = true;
                        RadTabStrip1.Tabs.FindTabByValue("Auto Whitelist").Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("Auto Whitelist").Text);
                    }
                    if (c.ConfigurationSync.IsGlobalWLEnabled)
                    {
                        addInfo = true;
                        RadTabStrip1.Tabs.FindTabByValue("Whitelist").Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("Whitelist").Text);
                    }
                    if (RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist") != null && c.ConfigurationSync.IsPersonalWLBLEnabled)
                    {
                        addInfo = true;
                        RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist").Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist").Text);
                    }
                    // The explanatory bubble is appended only on first load, so it is added once
                    // rather than on every postback.
                    if (addInfo && !this.Page.IsPostBack)
                    {
                        expiry_label.Text += MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("centralizedConfigurationSomeMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                        expiry_label.Visible = true;
                    }
                }

                if (!this.Page.IsPostBack)
                {
                    // Settings are loaded only on first load. On postbacks the tabs keep the
                    // user's edits, so Apply can read them.
                    LoadSettings();
                    RadTabStrip1.SelectedIndex = 0;
                    RadTabStrip1.MultiPage.SelectedIndex = 0;
                    UserManagement userManagementObject = new UserManagement();
                    // Stores the user management object in both session and application state.
                    // WhitelistPersonal reads it from there, session first, before asking the
                    // remoting helper. The object created on the line above is replaced
                    // immediately.
                    Session["ACL"] = Application["ACL"] = userManagementObject = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                    // Without Active Directory the personal tab is hidden, and WhitelistPersonal
                    // skips its own setup in the same case.
                    if (userManagementObject.UsingActiveDirectory == false)
                    {
                        if (RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist") != null)
                        {
                            RadTabStrip1.Tabs.FindTabByValue("Personal Whitelist").Visible = false;
                        }
                    }
                }
                // The plugin check runs only if nothing has disabled the page yet. Its message
                // assigns expiry_label.Text rather than appending to it, so it replaces any expiry
                // or sync text.
                if (RadMultiPage1.Enabled == true)
                {
                    bool pluginEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.WhiteList);
                    if (!pluginEnabled)
                    {
                        RadMultiPage1.Enabled = pluginEnabled;
                        expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                        expiry_label.Visible = true;
                    }
                }
                // On first load "?tab=2" selects the third tab in both the multipage and the
                // strip. A non-numeric value makes Convert.ToInt32 throw a FormatException, which
                // the catch below handles.
                if (!IsPostBack && Request.QueryString["tab"] != null)
                {
                    RadMultiPage1.SelectedIndex = Convert.ToInt32(Request.QueryString["tab"]);
                    RadTabStrip1.SelectedIndex = Convert.ToInt32(Request.QueryString["tab"]);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" Whitelist.aspx: " + ex);
                RadMultiPage1.Enabled = false;
                lblError.Text = ex.Message;
                lblError.Visible = true;
            }
        }


        /// <summary>
        /// Clears session entries whose keys start with "tmp", then gives the current WhitelistObj
        /// to every TabPage found directly inside each page view. Errors are logged and disable the
        /// page.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                try
                {
                    // The keys are copied to an array first because removing from Session while
                    // enumerating its Keys would break the enumeration.
                    var sessionsToRemove = Session.Keys.Cast<string>().Where(key => key.StartsWith("tmp")).ToArray();
                    foreach (string key in sessionsToRemove)
                    {
                        Session.Remove(key);
                    }
                }
                catch (Exception ex)
                {
                    MasterClass.LogError(" removing tmp sessions" + ex);
                }
                WhitelistObj wo = remotingHelper.GetWhiteListInfo();
                // When the service returns null, the tabs keep whatever values they already hold.
                if (wo != null)
                {
                    foreach (RadPageView rp in RadTabStrip1.MultiPage.PageViews)
                    {
                        // Only direct children of each page view are checked, so a TabPage nested
                        // deeper would not be loaded or saved.
                        for (int ctrl = 0; ctrl < rp.Controls.Count; ctrl++)
                        {
                            Control c = rp.Controls[ctrl];
                            if (c is TabPage)
                            {
                                TabPage tp = (TabPage)c;
                                tp.InitPage("", wo, this.Page.IsPostBack);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("whitelist LoadSettings: " + ex);
                RadMultiPage1.Enabled = false;
                lblError.Text = ex.Message;
                lblError.Visible = true;
            }
        }

        /// <summary>
        /// Not wrapped in a try block, so a failure here propagates out of BTNApply_Click.
        /// </summary>
        private void SaveSettings()
        {
            // Starts from a new object, so any field that no tab's SavePage sets keeps its default
            // value instead of the stored one.
            WhitelistObj wo = new WhitelistObj();

            foreach (RadPageView rp in RadTabStrip1.MultiPage.PageViews)
            {
                for (int ctrl = 0; ctrl < rp.Controls.Count; ctrl++)
                {
                    Control c = rp.Controls[ctrl];
                    if (c is TabPage)
                    {
                        TabPage tp = (TabPage)c;
                        // Each SavePage gets the object built so far and returns the one to pass
                        // on. The result is assigned back so a tab could return a different
                        // instance.
                        wo = (WhitelistObj)tp.SavePage(wo);
                    }
                }
            }
            remotingHelper.SetWhitelistInfo(wo);

            // If the five listed flags are all false (the personalized flag is not part of this
            // test), new-senders handling is switched off and the user is told in a 420x210 alert.
            if (wo.IsBodyKeywordWhitelistEnabled == false && wo.IsEmailAutoWhitelistEnabled == false && wo.IsGeneralWhitelistEnabled == false && wo.IsIPWhitelistEnabled == false && wo.IsSubjectKeywordWhitelistEnabled == false)
            {
                NewSendersObj No = remotingHelper.GetNewSendersInfo();
                if (No != null && No.isEnabled == true)
                {
                    No.isEnabled = false;
                    remotingHelper.SetNewSendersInfo(No);
                    radWinMan.RadAlert(StringsProvider1.GetString("/Whitelist_aspx.NewSendersNeedWhiteList"), 420, 210, StringsProvider1.GetString("/Whitelist_aspx.NewSendersNeedWhiteListHeader"), "");
                }
            }
            // Reloading shows the tabs what was actually stored and clears the "tmp" session
            // entries again.
            LoadSettings();
        }

        protected void BTNApply_Click(object sender, EventArgs e)
        {
            // Apply does nothing while the page is disabled by licensing, the plugin check or an
            // earlier error.
            if (RadMultiPage1.Enabled == false)
            {
                return;
            }
            SaveSettings();
            // lblError is reused to show the success message.
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        protected void BTNCancel_Click(object sender, EventArgs e)
        {
            // Cancel discards unsaved edits by reloading the stored settings into every tab.
            LoadSettings();
        }
        
        override protected void OnInit(EventArgs e)
        {
            // The strings provider component is initialized before the page's Init event handlers
            // run.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
    }
}
