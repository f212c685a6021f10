/*
 * Hosts the trojan scanner settings page. It reads the scan rule and the auto-update rule from the
 * configuration service into one TrojanInfo, then hands that object to every TabPage control
 * inside the tab strip's page views. On Apply it threads a fresh TrojanInfo through each tab's
 * SavePage before writing both rules back, but only if the session ID recorded on the first
 * request still matches. Licensing and plugin-group checks can disable the whole tab set. When
 * multi-node sync of advanced email security settings is on, saved values are also pushed through
 * the remoting helper.
 */
using MailEssentials.StringsProvider;
using MEC;
using MEC.Configuration.Base;
using MEC.Configuration.Base.AdvancedEmailSecurityRules;
using MEC.ConfigurationServices;
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class TrojanEngine : System.Web.UI.Page
    {
        protected MEStringsProvider StringsProvider1;
        protected Label SessionContainer;
        
        protected Label expiry_label;
        protected Label sync_label;
        protected HtmlInputHidden folderhidden;
        protected Button BTNApply;
        protected Button BTNCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadPageView Pageview2;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView Pageview3;

        public Type serverType;
        /// <summary>
        /// Obtained anew on every load; GetCurrentState and SaveSettings both read and write rules
        /// through it.
        /// </summary>
        public ConfigurationService m_cs;

        private void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Storing any value keeps ASP.NET from issuing a new session ID on each request.
                // The ID shown in SessionContainer, which view state carries across postbacks, can
                // then be compared later by checkSessionId.
                Session["dummy"] = "dummy";
                SessionContainer.Text = Session.SessionID;
            }

            m_cs = MasterClass.GetConfigurationServiceInstance();
            
            string message = "";
            // A false return disables editing, while any returned message is shown even when the
            // license check passes.
            if (!MasterClass.GetPageLicenseInfo(ref message, FeatureType.EmailSecurityOnly, StringsProvider1))
            {
                RadMultiPage1.Enabled = false;
            }
            if (message.Length > 0)
            {
                expiry_label.Text = message;
                expiry_label.Visible = true;
            }

            if (!Page.IsPostBack)
            {
                // Settings are loaded only on the first request; on postbacks the tab controls
                // keep their posted values so Apply can read them.
                propSheetView_LoadingSettings(null, null);
            }

            if (!Page.IsPostBack)
            {
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;

                RadTabStrip1.Tabs.FindTabByValue("tbGeneral").Text = StringsProvider1.GetString("/trojanengine_aspx.tbGeneral");
                RadTabStrip1.Tabs.FindTabByValue("tbActions").Text = StringsProvider1.GetString("/trojanengine_aspx.tbActions");
                RadTabStrip1.Tabs.FindTabByValue("tbUpdates").Text = StringsProvider1.GetString("/trojanengine_aspx.tbUpdates");
            }

            // validateInput is client script; returning false from it cancels the submit, so no
            // server Click handler runs.
            BTNApply.Attributes.Add("onclick", "return(validateInput());");
            if (RadMultiPage1.Enabled)
            {
                // Checked only when the license left the pages enabled, so the feature-not-enabled
                // message replaces the license message only in that case.
                bool flag = MasterClass.IsPluginGroupEnabled(GroupedPlugin.EmailSecurity);
                if (!flag)
                {
                    RadMultiPage1.Enabled = flag;
                    expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    expiry_label.Visible = true;
                }
            }

            if (!this.Page.IsPostBack)
            {
                var instance = MasterClass.GetRemotingHelperInstance();
                var cenObj = instance.GetCentralizationSettings();
                // The synchronized-configuration notice shows only when a multi-node setup exists
                // and advanced email security settings are included in sync. SaveSettings uses the
                // same test before pushing values.
                if (cenObj.MultiNodeSetup.Status != MultiNodeStatus.Unconfigured && cenObj.ConfigurationSync.IsAdvancedEmailSecuritySettingsEnabled)
                {
                    sync_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("centralizedConfigurationMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                    sync_label.Visible = true;
                }
            }
        }

        private void GetCurrentState(ref TrojanInfo trojanInfo)
        {
            // TrojanHelper.ProcessTrojanRule receives the info object first; the auto-update rule
            // values below are then read here.
            TrojanHelper.ProcessTrojanRule(m_cs, ref trojanInfo);

            IRule updateRule = m_cs.Read("Rule://autoupdate/SED");
            trojanInfo.enablechecks = Convert.ToBoolean(updateRule.GetValue("ENABLERULE"));
            trojanInfo.dlfrequency = Convert.ToInt32(updateRule.GetValue("INTERVAL"));
            // A null parse result shows the localized 'Never' text instead of a date.
            DateTime? dateTime = MasterClass.GetFormattedUpdateDate(updateRule.GetValue("LASTUPDATE").ToString());
            if (dateTime == null)
            {
                trojanInfo.lastdownload = StringsProvider1.GetString("/emailexploitproperties_aspx.Never");
            }
            else
            {
                trojanInfo.lastdownload = dateTime.ToString();
            }
            trojanInfo.enablenotifyonsuccess = Convert.ToBoolean(updateRule.GetValue("ENABLENOTIFYONSUCCESS"));
            bool checkUpdates = Convert.ToBoolean(updateRule.GetValue("CHECKUPDATES"));
            // nodownload holds CHECKUPDATES as 1 or 0; SaveSettings turns any nonzero value back
            // into true.
            if (checkUpdates)
            {
                trojanInfo.nodownload = 1;
            }
            else
            {
                trojanInfo.nodownload = 0;
            }
            updateRule.Close();


            IRemotingHelper remoteHelper = MasterClass.GetRemotingHelperInstance();
            LicensingPageObj LicObj = remoteHelper.GetLicensePageInfo();

            // Updates are allowed with an active or pardoned subscription. isevalexpired becomes
            // true only for a whole-product evaluation whose email security status is Expired.
            trojanInfo.isavupdateable = (LicObj.IsSubscribed || LicObj.IsSubscriptionPardoned);
            trojanInfo.isavgraceperiodexpired = LicObj.IsGracePeriodExpired;
            if (LicObj.IsWholeProductEvaluation)
            {
                if (LicObj.EmailSecurityStatus == EngineLicenseStatus.Expired)
                {
                    trojanInfo.isevalexpired = true;
                }
                else
                {
                    trojanInfo.isevalexpired = false;
                }
            }
            else
            {
                trojanInfo.isevalexpired = false;
            }
        }

        private void SaveSettings(TrojanInfo trojanInfo)
        {
            // A mismatched or missing session ID turns the whole save into a silent no-op,
            // including the saved message.
            if (checkSessionId())
            {
                IRule rule = m_cs.Read("Rule://sed/sed");
                // Later checks override earlier ones: high gives 100, medium 500 and low 2000. If
                // several flags are set the last true one wins, so medium and low both true gives
                // 2000; with none set, 100 stays.
                int internalLevel = 100;
                try
                {
                if (trojanInfo.securityhigh)
                {
                    internalLevel = 100;
                }
                if (trojanInfo.securitymedium)
                {
                    internalLevel = 500;
                }
                if (trojanInfo.securitylow)
                {
                    internalLevel = 2000;
                }

                rule.SetValue("SCANOUTBOUND", trojanInfo.checkoutbound);
                rule.SetValue("SCANINBOUND", trojanInfo.checkinbound);
                rule.SetValue("ENABLERULE", trojanInfo.enabled);
                rule.SetValue("SECURITYLEVEL", internalLevel);
                rule.SetValue("NOTIFYUSER", trojanInfo.notifyuser);
                rule.SetValue("NOTIFYMANAGER", trojanInfo.notifyadmin);
                rule.SetValue("LOG", trojanInfo.log);
                rule.SetValue("LOGFILE", trojanInfo.logfile);
                m_cs.Write(rule, false);
                }
                finally
                {
                    // Closing in finally releases the scan rule even if Write throws, before the
                    // update rule is opened.
                    rule.Close();
                }

                IRule updateRule = m_cs.Read("Rule://autoupdate/SED");
                updateRule.SetValue("ENABLERULE", trojanInfo.enablechecks);
                updateRule.SetValue("INTERVAL", trojanInfo.dlfrequency);
                updateRule.SetValue("ENABLENOTIFYONSUCCESS", trojanInfo.enablenotifyonsuccess);

                // CHECKUPDATES is written only when update checks are enabled; otherwise the
                // stored value stays as it was.
                if (trojanInfo.enablechecks)
                {
                    bool checkUpdates = false;
                    if (trojanInfo.nodownload == 0)
                    {
                        checkUpdates = false;
                    }
                    else
                    {
                        checkUpdates = true;
                    }
                    updateRule.SetValue("CHECKUPDATES", checkUpdates);

                }
                m_cs.Write(updateRule, false);
                updateRule.Close();



                lblError.Visible = true;
                lblError.Text = StringsProvider1.GetString("settingsSaved");

                var instance = MasterClass.GetRemotingHelperInstance();
                var cenObj = instance.GetCentralizationSettings();

                // The centralized copy takes CheckUpdates straight from nodownload whether or not
                // update checks are enabled. It reuses the security level computed above.
                if (cenObj.MultiNodeSetup.Status != MultiNodeStatus.Unconfigured && cenObj.ConfigurationSync.IsAdvancedEmailSecuritySettingsEnabled)
                {
                    var obj = new Trojan()
                {
                    EnableRule = trojanInfo.enabled,
                    ScanInbound = trojanInfo.checkinbound,
                    ScanOutbound = trojanInfo.checkoutbound,
                    SecurityLevel = internalLevel,
                    NotifyManager = trojanInfo.notifyadmin,
                    NotifyUser = trojanInfo.notifyuser,
                    Log = trojanInfo.log,
                    LogFile = trojanInfo.logfile,
                    AutoUpdate = new AutoUpdate()
                    {
                        EnableRule = trojanInfo.enablechecks,
                        Interval = trojanInfo.dlfrequency,
                        EnableNotifyOnSuccess = trojanInfo.enablenotifyonsuccess,
                        CheckUpdates = Convert.ToBoolean(trojanInfo.nodownload)
                    }
                };
                
                    instance.SetTrojan(obj);
                }
            }
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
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

        private void propSheetView_LoadingSettings(object sender, EventArgs e)
        {
            TrojanInfo Info = new TrojanInfo();
            GetCurrentState(ref Info);
            // Only direct children of each page view are visited, so a TabPage nested deeper
            // inside another control is not initialized.
            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    Control control = pageView.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage tabPage = (TabPage)control;
                        // Every tab receives the same TrojanInfo instance filled by
                        // GetCurrentState.
                        tabPage.InitPage("", Info, Page.IsPostBack);
                    }
                }
            }
        }

        private void propSheetView_SavingSettings(object sender, EventArgs e)
        {
            // Starts from a new TrojanInfo, so any field that no tab sets keeps its field default
            // when SaveSettings writes it.
            TrojanInfo Info = new TrojanInfo();
            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    Control control = pageView.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage tabPage = (TabPage)control;
                        Info = (TrojanInfo)tabPage.SavePage(Info);
                    }
                }
            }
            SaveSettings(Info);
            // Reloading after the save refreshes every tab from the stored rules, so the controls
            // show what was actually persisted.
            propSheetView_LoadingSettings(null, null);
        }

        private void propSheetView_Canceling(object sender, EventArgs e)
        {
            // Redirecting to the same path drops the posted edits; the fresh request is not a
            // postback, so stored settings load again.
            Response.Redirect(Request.FilePath, true);
        }

        private bool checkSessionId()
        {
            if (SessionContainer != null)
            {
                // SessionContainer's text comes from view state and holds the ID captured on the
                // first request; a different current ID returns false.
                if (SessionContainer.Text != Session.SessionID)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        private void BTNApply_Click(object sender, EventArgs e)
        {
            // Guards the server side too, because license or plugin checks in Page_Load may have
            // disabled the pages for this request.
            if (!RadMultiPage1.Enabled)
            {
                return;
            }
            propSheetView_SavingSettings(null, null);
        }

        private void BTNCancel_Click(object sender, EventArgs e)
        {
            // Same as propSheetView_Canceling; passing true stops this request right after the
            // redirect.
            Response.Redirect(Request.FilePath, true);
        }
    }

    /// <summary>
    /// Flat data object shared by the page and all tabs. SaveSettings maps the three security flags
    /// to one numeric level, and nodownload holds 0 or 1.
    /// </summary>
    public class TrojanInfo
    {
        public bool enabled;
        public bool checkinbound;
        public bool checkoutbound;
        public bool securitymedium;
        public bool securityhigh;
        public bool securitylow;
        public bool notifyuser;
        public bool notifyadmin;
        public bool log;
        public string logfile;

        public bool enablechecks;
        public int nodownload;
        public string lastdownload = "";
        public int dlfrequency;

        public bool enablenotifyonsuccess;
        public bool isavupdateable;
        public bool isavgraceperiodexpired;
        public bool isevalexpired;
    }
}
