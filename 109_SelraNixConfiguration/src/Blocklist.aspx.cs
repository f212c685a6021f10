/*
 * Blocklist settings page that loads one BlocklistObj from the remoting helper into every TabPage
 * directly inside the tab strip's page views. On Apply it collects the tabs back into a new
 * object, sends it and reloads. Page_Load disables the pages when the anti-spam licence check
 * fails and hides the personal blocklist tab when user management does not use Active Directory.
 * It marks tabs that take part in multi-node configuration sync with an icon, and finally disables
 * the pages when the blocklist plugin group is not enabled. Apply does nothing while the pages are
 * disabled.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;


namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for Blocklist.
    /// </summary>
    public class Blocklist : System.Web.UI.Page
    {
        /// <summary>
        /// Set in Page_Load on every request before LoadSettings or SaveSettings can run.
        /// </summary>
        private IRemotingHelper remotingHelper;

        #region Input Controls
        protected System.Web.UI.WebControls.Label expiry_label;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected Telerik.Web.UI.RadPageView Pageview3;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadAjaxManager radAjaxManager;
        #endregion

        #region Eventhandlers

        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                string strExpInfo = "";
                // strExpInfo is passed by ref and can hold expiry text whether or not the check
                // passes, which is why it is shown independently of the Enabled decision.
                if (!MasterClass.GetPageLicenseInfo(ref strExpInfo, FeatureType.AntiSpamOnly, StringsProvider1))
                {
                    // Disabling the multipage also stops BTNApply_Click from saving.
                    RadMultiPage1.Enabled = false;
                }
                if (strExpInfo.Length > 0)
                {
                    expiry_label.Text = strExpInfo;
                    expiry_label.Visible = true;
                }
            }

            remotingHelper = MasterClass.GetRemotingHelperInstance();

            //Put user code to initialize the page here
            if (!Page.IsPostBack)
            {
                // A false result from the client-side validateInput() cancels the postback.
                btnApply.Attributes.Add("onclick", "return(validateInput());");

                LoadSettings();
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;

                //Check if the PBL tab should be shown twice
                //i.e. Once for both Domain and Non-Domain setup
                UserManagement user = new UserManagement();
                // The user management object from the remoting helper is stored in both Session
                // and Application under ACL, and it immediately replaces the UserManagement
                // created on the line above.
                Session["ACL"] = Application["ACL"] = user = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                // Without Active Directory the personal blocklist tab is hidden; it is checked for
                // null first because the markup need not contain that tab.
                if (!user.UsingActiveDirectory)
                {
                    if (RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist") != null)
                        RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist").Visible = false;
                }
            }
            // Captions are reset on every request, so the sync icon appended below goes onto a
            // fresh caption and does not pile up across postbacks.
            RadTabStrip1.Tabs.FindTabByValue("Blocklist").Text = StringsProvider1.GetString("/Blocklist_aspx.BlocklistTab");
            RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/Blocklist_aspx.ActionsTab");
            if (RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist") != null)
                RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist").Text = StringsProvider1.GetString("/Blocklist_aspx.PblTab");

            // Fetched on every request; when the multi-node setup is disabled, no sync marks or
            // notice are added.
            var cenSettings = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            if (cenSettings.MultiNodeSetup.Status != MultiNodeStatus.Disabled)
            {
                bool bHaveSync = false;
                if (cenSettings.ConfigurationSync.IsGlobalBLEnabled)
                {
                    bHaveSync = true;
                    // The caption becomes HTML, made of the translated text followed by an img
                    // tag, so a caption of Blocklist becomes Blocklist followed by the icon.
                    RadTabStrip1.Tabs.FindTabByValue("Blocklist").Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("Blocklist").Text);
                }
                // The personal tab is marked only if it exists and personal list sync is on.
                if (RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist") != null && cenSettings.ConfigurationSync.IsPersonalWLBLEnabled)
                {
                    bHaveSync = true;
                    RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist").Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("Personal Blocklist").Text);
                }

                // The notice is added only on the first request; on postbacks expiry_label keeps
                // its text and visibility through view state.
                if (bHaveSync && !Page.IsPostBack)
                {
                    string sCenMessage = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("centralizedConfigurationSomeMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                    // The Contains check keeps the same bubble from being appended twice if the
                    // label already holds it.
                    if (!expiry_label.Text.Contains(sCenMessage))
                    {
                        expiry_label.Text += sCenMessage;
                    }
                    expiry_label.Visible = true;
                }
            }

            // The plugin group check runs only when the licence check left the pages enabled. Its
            // message replaces any expiry or sync text in the label instead of being appended to
            // it.
            if (RadMultiPage1.Enabled)
            {
            bool isLicensed = MasterClass.IsPluginGroupEnabled(GroupedPlugin.ZtC_Blocklist);
            if (!isLicensed)
            {
                    RadMultiPage1.Enabled = isLicensed;
                expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    expiry_label.Visible = true;
            }
        }
        }

        /// <summary>
        /// Checks the direct children of parentControl for an exact ID match first, and only if
        /// none matches does it recurse into each child in order. It returns the first hit or null.
        /// For example, if B is a direct child holding the ID, the first loop returns B at once; if
        /// the ID sits only inside child A's subtree, the second loop returns it before looking
        /// into later children.
        /// </summary>
        private Control FindControl(Control parentControl, string controlID)
        {
            Control ctrl = null;
            foreach (Control ctrl_child in parentControl.Controls)
            {
                if (ctrl_child.ID == controlID)
                {
                    ctrl = ctrl_child;
                    break;
                }
            }
            if (ctrl == null)
            {
                foreach (Control ctrl_child in parentControl.Controls)
                {
                    ctrl = FindControl(ctrl_child, controlID);
                    if (ctrl != null)
                    {
                        break;
                    }
                }
            }
            return ctrl;
        }


        private void LoadSettings()
        {
            // A null result leaves all tabs as they are.
            BlocklistObj info = remotingHelper.GetBlocklistInfo();

            if (info != null)
            {
                //Load values to each tab
                foreach (RadPageView page in this.RadTabStrip1.MultiPage.PageViews)
                {
                    // Only direct children of each page view are loaded.
                    for (int i = 0; i < page.Controls.Count; i++)
                    {
                        Control childPage = page.Controls[i];
                        if (childPage is TabPage)
                        {
                            TabPage tabPage = (TabPage)childPage;

                            // init each Tab on the page
                            tabPage.InitPage("", info, Page.IsPostBack);
                        }
                    }
                }
            }
        }

        private void SaveSettings()
        {
            // Starts from a new object, so fields that no tab writes keep their constructor
            // values.
            BlocklistObj info = new BlocklistObj();

            //Save Each Tab's values.
            foreach (RadPageView page in this.RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < page.Controls.Count; i++)
                {
                    Control childPage = page.Controls[i];
                    if (childPage is TabPage)
                    {
                        // Tabs are visited in page-view order and then control order. Each
                        // SavePage receives the object returned by the previous one, and its
                        // result is cast back to BlocklistObj.
                        TabPage tabPage = (TabPage)childPage;
                        //Get TabPage's values.
                        info = (BlocklistObj)tabPage.SavePage(info);
                    }
                }
            }
            //Save BlocklistObj.
            remotingHelper.SetBlocklistInfo(info);

            //load Settings.
            LoadSettings();

        }

        //---------control events------------
        private void BTNApply_Click(object sender, System.EventArgs e)
        {
            // No save and no message while the licence or plugin checks have disabled the pages.
            if (!RadMultiPage1.Enabled) return;

            this.SaveSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        private void BTNCancel_Click(object sender, System.EventArgs e)
        {
            // Reloads from the remoting helper, discarding unsaved edits.
            LoadSettings();
        }
        #endregion

        #region Web Form Designer generated code


        /// <summary>
        /// Raises OnInit Event
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnInit(EventArgs e)
        {
            // Runs before base.OnInit so the Load and click handlers are attached before those
            // events fire.
            InitializeComponent();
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
        #endregion
    }
}
