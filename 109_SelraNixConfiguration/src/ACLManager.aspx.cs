/*
 * Hosts the access-control tab strip and guards it. On load it redirects users without the
 * FullConfigAdmin role to the access-denied page, disables the tab pages when the license check
 * fails, and marks the tab as synced when a multi-node setup syncs access control. Apply and
 * Cancel do not save or reload anything directly. They walk every page view of the multipage and
 * call SavePage or InitPage on each TabPage child, so the acl control does its own work. Cancel
 * first refreshes the ACL object in Application and Session, so the controls reload from the
 * stored copy.
 */
namespace SelraNix.Configuration
{
    using System;
    using MailEssentials.StringsProvider;
    using Telerik.Web.UI;

    public class ACLManager : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Label sync_label;
        protected System.Web.UI.WebControls.Button BtnApply;
        protected System.Web.UI.WebControls.Button BtnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected RadTabStrip rtb1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView RadPageView1;
        protected acl acl1;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Context.User.IsInRole("FullConfigAdmin"))
            {
                Response.Redirect("~/AccessDenied.aspx");
            }

            string errorMessage = "";
            // The message test is separate from the license result, so any text placed in
            // errorMessage is shown whether or not the check passed; a failed check with empty
            // text only disables the pages.
            if (!MasterClass.GetPageLicenseInfo(ref errorMessage, FeatureType.Any, StringsProvider1))
            {
                // Disabling the multipage also blocks saving, because BtnApplyClick tests this
                // same flag.
                RadMultiPage1.Enabled = false;
            }
            if (errorMessage.Length > 0)
            {
                expiry_label.Text = errorMessage;
                expiry_label.Visible = true;
            }
            rtb1.Tabs[0].Text = StringsProvider1.GetString("/ACLManager_aspx.Tab0");
            // The synced marker needs two things: the node is in some multi-node state other than
            // None, and access-control sync is switched on.
            MEC.Configuration.Base.CentralizationObj cObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            //If its a server and is part of a mutlinode
            if (cObj.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.None)
            {
                if (cObj.ConfigurationSync.IsAccessControlEnabled)
                {
                    sync_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("centralizedConfigurationMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";                          
                    sync_label.Visible = true;
                    //Mark the tab icon as synced
                    Telerik.Web.UI.RadTab rtFpsAdv = this.rtb1.Tabs.FindTabByValue("tbAccessControl", true);
                    // The tab is found by value, searching nested tabs too; the null check lets
                    // the page load when no tab carries that value, and otherwise the tab's
                    // current text gets the synced icon appended.
                    if (rtFpsAdv != null)
                    {
                        rtFpsAdv.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", this.rtb1.Tabs.FindTabByValue("tbAccessControl", true).Text);
                    }
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            base.OnInit(e);
        }

        protected void BtnApplyClick(object sender, System.EventArgs e)
        {
            // Nothing is saved when Page_Load disabled the multipage after a failed license check.
            if (RadMultiPage1.Enabled)
            {
                MasterClass.LogDebug("Starting the Save of ACL");
                foreach (RadPageView rpv in this.rtb1.MultiPage.PageViews)
                {
                    for (Int16 i = 0; i < rpv.Controls.Count; i++)
                    {

                        System.Web.UI.Control activeControl = rpv.Controls[i];

                        // Only TabPage children are saved; literals and other controls in the page
                        // view are passed over.
                        if (activeControl is TabPage)
                        {

                            TabPage tp = (TabPage)activeControl;
                            tp.SavePage();
                        }
                    }
                }
                // The confirmation text is set whatever the TabPages did, since acl reports its
                // own validation and save errors in its own labels; a failed resource lookup is
                // only logged.
                try
                {
                    lblError.Text = StringsProvider1.GetString("/monitor_aspx.lblError_settingsSaved");
                    lblError.Visible = true;
                }
                catch (Exception er)
                {
                    MasterClass.LogError("aclmanager localization: " + er);
                }
            }
        }

        protected void BtnCancelClick(object sender, System.EventArgs e)
        {
            try
            {
                // Both stores get the freshly read object, and the session gets the same reference
                // as Application, so unsaved edits in the session copy are dropped before the
                // TabPages rebind.
                var rh = MasterClass.GetRemotingHelperInstance();
                if (rh != null)
                {
                    Application["ACL"] = rh.GetUserManagementObject();
                    Session["ACL"] = Application["ACL"];
                }
                foreach (RadPageView rpv in this.rtb1.MultiPage.PageViews)
                {
                    for (Int16 i = 0; i < rpv.Controls.Count; i++)
                    {
                        System.Web.UI.Control activeControl = rpv.Controls[i];
                        if (activeControl is TabPage)
                        {
                            TabPage tp = (TabPage)activeControl;
                            // acl ignores the tab id and object; with postback false it calls
                            // ReBind, and because its _tmp field starts null on each request,
                            // ReBind reads the Session copy set just above.
                            tp.InitPage("",null,false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a null result from a remoting call, is only logged at
                // debug level and the page renders without a reload.
                MasterClass.LogDebug(ex.ToString());
            }
        }
    }
}
