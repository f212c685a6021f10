/*
 * Shows product version details on a tabbed page. On every request it checks the license: if the
 * check fails the tabbed content is disabled, and any expiry text is shown. On the first,
 * non-postback load it reads version data through the remoting helper into a VerInfo and passes
 * that object to each TabPage placed directly in the page views. serverClass must be set in
 * Page_Load before GetCurrentState runs. Tab captions are reset from the strings provider on every
 * request, postbacks included.
 */
using System;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Plain data holder. GetCurrentState fills it, and it reaches each tab page as the object
    /// argument of InitPage.
    /// </summary>
    public class VerInfo
    {
        public string version;
        public string build;
        public string description;
        public string companyname;
        public string displayversion;
    }

    public class VersionInfo3 : System.Web.UI.Page
    {
        protected MEStringsProvider StringsProvider1;
        protected Label expiry_label;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadMultiPage RadMultiPage1;
        public Type serverType;
        public IRemotingHelper serverClass;

        // Ajax Load/Reload
        private void Page_Load(object sender, EventArgs e)
        {
            serverClass = MasterClass.GetRemotingHelperInstance();
            var expiry = "";
            // GetPageLicenseInfo fills expiry by reference and returns false when the license
            // check fails; in that case the whole multipage is disabled.
            if (MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.Any, StringsProvider1) == false)
                // license expired for feature //
            {
                RadMultiPage1.Enabled = false;
            }
            if (expiry.Length > 0)
            {
                expiry_label.Text = expiry;
                expiry_label.Visible = true;
            }

            // Settings and the first tab are loaded only on the first request, so a postback keeps
            // the selected tab and the controls' posted state.
            if (!Page.IsPostBack)
            {
                propSheetView_LoadingSettings(null, null);
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }

            // set the tab strings //
            RadTabStrip1.Tabs.FindTabByValue("Version").Text = StringsProvider1.GetString("/VersionInfo_aspx.Tab0");
            RadTabStrip1.Tabs.FindTabByValue("3rdParty").Text = StringsProvider1.GetString("/VersionInfo_aspx.Tab1");
        }

        private void GetCurrentState(ref VerInfo verInfo)
        {
            // The returned array is read by position: 0 is the version, 1 the build, 2 the
            // description and 5 the display version; 3 and 4 are not used here.
            var checkres = serverClass.GetVersionInformation();
            var buildnum = checkres[1];
            var version = checkres[0];
            var description = checkres[2];
            verInfo.build = buildnum;
            verInfo.version = version;
            verInfo.description = description;
            verInfo.companyname = "&#169; LANDETRO Software. All rights reserved.";
            verInfo.displayversion = checkres[5];
        }

        private void propSheetView_LoadingSettings(object sender, EventArgs e)
        {
            // get the status from the config file //
            var versionInfo = new VerInfo();
            GetCurrentState(ref versionInfo);

            //set the values to tab controls //
            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                // Only controls placed directly in each page view are checked, so a TabPage nested
                // deeper would not receive the data.
                for (var i = 0; i < pageView.Controls.Count; i++)
                {
                    var tabPage = pageView.Controls[i] as TabPage;
                    if (tabPage != null)
                    {
                        // Page.IsPostBack is false on the only shown call path, since Page_Load
                        // calls this method only on the first load.
                        tabPage.InitPage("", versionInfo, Page.IsPostBack);
                    }
                }
            }
        }

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so Page_Load is already attached when the
        /// Load event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // VersionInfo
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

        }
    }
}
