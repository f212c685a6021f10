/*
 * Runs the licensing settings page. On first load it shows license and sync notices, then lets
 * each TabPage control in the tab strip's multipage fill itself from the server's licensing data.
 * On Apply the tab pages write their values into one LicensingPageObj in turn. SaveSettings then
 * checks and stores the key and switches scanning features on a tier change, and the page
 * redirects to itself with a message query value that Page_Load turns into a status label. Static
 * web methods and an Ajax handler let client script store a manual key, refresh the license and
 * fetch third-party data without a full postback.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
//Business Layer
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.UnicornLicSvc.Base;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class Licensing3 : System.Web.UI.Page
    {
        /// <summary>
        /// Both services are fetched again on every Page_Load, so they are set before any click
        /// handler or SaveSettings runs.
        /// </summary>
        public ConfigurationService m_cs;
        public IRemotingHelper remotingHelper;
        protected MEStringsProvider StringsProvider1;
        protected Label expiry_label;
        protected Label sync_label;
        protected Button BTNApply;
        protected Button BTNCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadMultiPage RadMultiPage1;

        private void Page_Load(object sender, System.EventArgs e)
        {

            m_cs = MasterClass.GetConfigurationServiceInstance();
            remotingHelper = MasterClass.GetRemotingHelperInstance();

            string Info = "";
            // Info stays empty unless the helper fills it, and the expiry label is shown only for
            // a non-empty result.
            MasterClass.GetPageLicenseInfo(ref Info, FeatureType.Any, StringsProvider1);
            if (Info.Length > 0)
            {
                expiry_label.Text = Info;
                expiry_label.Visible = true;
            }

            // The message value is set by the redirects in propSheetView_SavingSettings, so the
            // outcome of a save shows after the page reloads with a plain GET.
            if (Request.QueryString["message"] != null)
            {
                if (Request.QueryString["message"] == "saved")
                {
                    lblError.Visible = true;
                    lblError.Text = StringsProvider1.GetString("settingsSaved");
                }
                else if (Request.QueryString["message"] == "savedandthirdparty")
                {
                    lblError.Visible = true;
                    // This text must match the warning built in SaveSettings exactly, because the
                    // saving handler compares label text to choose this redirect.
                    lblError.Text = "<img src='../../Img/warning.gif' /> " + StringsProvider1.GetString("/Licensing_aspx.Warning");
                }
            }

            // Set on every request, postbacks included, so the first tab's caption is always
            // localized.
            RadTabStrip1.Tabs[0].Text = StringsProvider1.GetString("/Licensing_aspx.Tab1");

            if (!Page.IsPostBack)
            {
                // Tab pages are filled from the server only on first load; on postback they keep
                // their posted values, which SavePage then reads.
                propSheetView_LoadingSettings(null, null);

                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;

                CentralizationObj obj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // The sync notice and tab marker appear only when multi-node setup is not disabled
                // and general settings sync is on.
                if (obj.MultiNodeSetup.Status != MultiNodeStatus.Disabled && obj.ConfigurationSync.IsGeneralSettingsEnabled) // Check if Multi-Node Setup and SYNC settings are enabled
                {
                    sync_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("centralizedConfigurationSomeMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                    sync_label.Visible = true;

                    RadTab tLicenseChildren = RadTabStrip1.Tabs.FindTabByValue("tbLic", true);
                    if (tLicenseChildren != null)
                    {
                        // Appends the synced icon to the tab's existing caption, such as turning a
                        // "License" tab into "License" followed by the icon image.
                        tLicenseChildren.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("tbLic", true).Text);
                    }
                }
            }
        }

        private void propSheetView_LoadingSettings(object sender, System.EventArgs e)
        {
            // One licensing object is fetched and handed to every tab page, so they all start from
            // the same server snapshot.
            LicensingPageObj obj = remotingHelper.GetLicensePageInfo();

            foreach (RadPageView objPage in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < objPage.Controls.Count; i++)
                {
                    Control ctrl = objPage.Controls[i];
                    if (ctrl is TabPage)
                    {
                        TabPage page = (TabPage)ctrl;
                        // Page.IsPostBack is false here, since this method's only caller runs it
                        // inside the !IsPostBack branch.
                        page.InitPage(string.Empty, obj, Page.IsPostBack);
                    }
                }
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so the Load and button handlers are attached
        /// before those events fire.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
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
            this.BTNApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.BTNCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        private bool SaveSettings(LicensingPageObj licInfo)
        {
            // Oldkey is captured before the new key is written, so the tier comparison and the
            // call-home check below compare the prior key to the new one.
            remotingHelper.Oldkey = remotingHelper.GetLicenseKey();
            //make sure we don't display a prior error title
            lblError.Text = "";

            // Verify the license key
            if (licInfo.LicenseKey.Trim().ToLowerInvariant() == "evaluation")
            {
                // A key that trims and lowercases to "evaluation", for example " Evaluation ", is
                // rejected before ValidateKey is called, with the same error as an invalid key.
                lblError.Visible = true;
                lblError.Text = string.Format("<span style='color:red;'>{0}</span>",  StringsProvider1.GetString("/Licensing_aspx.LKNotVerified"));
                return false;
            }

            if (remotingHelper.ValidateKey(licInfo.LicenseKey))
            {
                // The trimmed key is stored as SERIAL in the general rule and shared with the
                // server before the tier comparison.
                IRule rLicense = m_cs.Read("Rule://general/<General>");
                rLicense.SetValue("SERIAL", licInfo.LicenseKey.Trim());
                m_cs.Write(rLicense, false);
                rLicense.Close();            

                remotingHelper.SetSharedSerialNumber(licInfo.LicenseKey.Trim());                          
                LicenseType oldLicenseType = remotingHelper.GetLicenseType(remotingHelper.Oldkey);
                LicenseType newLicenseType = remotingHelper.GetLicenseType(licInfo.LicenseKey);   

                // Upgrade path: Standard to Professional or Enterprise only raises the warning
                // when a third-party VSAPI DLL is registered; settings are not changed.
                if (oldLicenseType == LicenseType.Standard)
                {
                    if ((newLicenseType == LicenseType.Professional) || (newLicenseType == LicenseType.Enterprise))
                    {
                        if (remotingHelper.IsThirdPartyVSAPIDLLRegistered())
                        {
                            lblError.Visible = true;
                            lblError.Text = "<img src='../../Img/warning.gif' /> " + StringsProvider1.GetString("/Licensing_aspx.Warning");
                        }
                    }
                }
                else if (newLicenseType == LicenseType.Standard)
                {
                    if ((oldLicenseType == LicenseType.Professional) || (oldLicenseType == LicenseType.Enterprise))
                    {
                        if (!remotingHelper.IsThirdPartyVSAPIDLLRegistered())
                        {
                            VSAPIObj oVsapiObj = new VSAPIObj();
                            oVsapiObj.IsEnabled = false;
                            oVsapiObj.IsBackgroundScanningEnabled = false;
                            oVsapiObj.IsProactiveScanningEnabled = false;
                            remotingHelper.SetVsapiOptions(oVsapiObj);
                        }

                        IRule rule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
                        // The finally block closes the rule even if SetValue or Write throws.
                        try
                        {
                            rule.SetValue("ENABLED", false);
                            MasterClass.GetConfigurationServiceInstance().Write(rule, false);
                        }
                        finally
                        {
                            rule.Close();
                        }
                    }
                }

                // The comparison ignores case, so re-entering "abc-123" as "ABC-123" makes no call
                // home.
                if (!remotingHelper.Oldkey.Equals(licInfo.LicenseKey,StringComparison.OrdinalIgnoreCase))
                    remotingHelper.callHome(CallHomeReason.LicenseKeyChanged);

                return true;
            }
            else
            {
                lblError.Visible = true;
                lblError.Text = string.Format("<span style='color:red;'>{0}</span>", StringsProvider1.GetString("/Licensing_aspx.LKNotVerified"));
                return false;

            }
        }

        private void propSheetView_SavingSettings(object sender, System.EventArgs e)
        {
            LicensingPageObj SaveObj = new LicensingPageObj();

            foreach (RadPageView objPage in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < objPage.Controls.Count; i++)
                {
                    Control ctrl = objPage.Controls[i];
                    if (ctrl is TabPage)
                    {
                        TabPage page = (TabPage)ctrl;
                        // Each TabPage receives the object built so far and returns it, so the
                        // fields filled by all pages add up to one LicensingPageObj.
                        SaveObj = (LicensingPageObj)page.SavePage(SaveObj);
                    }
                }
            }

            bool bl = SaveSettings(SaveObj);

            // The label text is the only signal of the third-party warning from SaveSettings.
            if ((lblError.Visible) &&
               (lblError.Text == "<img src='../../Img/warning.gif' /> " + StringsProvider1.GetString("/Licensing_aspx.Warning")))
            {
                // Response.Redirect(string) ends the response, so when the warning path runs, the
                // "saved" redirect below is never reached.
                Response.Redirect(Request.FilePath + "?message=savedandthirdparty");
            }

            // open the same page_load event with a message
            if (bl)
                Response.Redirect(Request.FilePath + "?message=saved");
        }

        private void propSheetView_Canceling(object sender, System.EventArgs e)
        {
            // Redirecting without a query string reloads the page from server data and drops any
            // pending status message.
            Response.Redirect(Request.FilePath, true);
        }

        private void BTNApply_Click(object sender, System.EventArgs e)
        {
            propSheetView_SavingSettings(null, null);
        }

        private void BTNCancel_Click(object sender, System.EventArgs e)
        {
            propSheetView_Canceling(null, null);
        }

        [System.Web.Services.WebMethod]
        public static bool SetManualKey(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                MasterClass.LogWarning("Key is empty");
                System.Web.HttpContext.Current.Response.Clear();
                System.Web.HttpContext.Current.Response.StatusCode = 400;
                return false;
            }

            HttpCookie keyCookie = new HttpCookie("LicKey");
            keyCookie.Value = key;
            keyCookie.Expires = DateTime.Now.AddDays(1);            
            // Removing any LicKey already in the response cookies keeps one value from being sent
            // twice; the new cookie lasts one day.
            System.Web.HttpContext.Current.Response.Cookies.Remove("LicKey");
            System.Web.HttpContext.Current.Response.Cookies.Add(keyCookie);

            UnicornLicSvcBase.desyncUnicorn();
            // Returns the value isAutoSyncUnicorn reports right after desyncUnicorn is called.
            return UnicornLicSvcBase.isAutoSyncUnicorn();
        }

        protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            MasterClass.LogDebug("Ajax Request: " + e.Argument);
            // Any argument except "CallHome" is only logged; "CallHome" asks for a license refresh
            // with reason SyncNow.
            if (e.Argument == "CallHome") // Do a license refresh upon "Sync Now" button
            {
                // This local helper hides the remotingHelper field, which is not yet set during
                // this static-free Ajax path.
                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                remotingHelper.callHome(CallHomeReason.SyncNow);
            }
            MasterClass.LogDebug("Ajax Request... Complete");
        }

        [System.Web.Services.WebMethod]
        public static ThirdPartyLicenseListObj Load3rdPartyData()
        {
            return MasterClass.GetRemotingHelperInstance().Get3rdPartyLicensingInfo();
        }
    }
}
