/*
 * Settings page that reads one BayesianAnalysisObj from the remoting helper and hands it to every
 * TabPage found directly inside the tab strip's page views. On Apply it gathers each tab's values
 * back into a fresh object and sends that object to the remoting helper. Page_Load applies licence
 * handling and fetches the remoting helper on every request. Only on the first request does it
 * wire client validation, load settings and select the first tab. Saving reloads the settings
 * afterwards so the tabs show what the helper now holds, and Cancel just reloads.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using MEC.Configuration.Base;
using Telerik.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
	/// <summary>
	/// Summary description for BayesianAnalysis.
	/// </summary>
	public class BayesianAnalysis : System.Web.UI.Page
	{
	#region Private Methods

        /// <summary>
        /// Fetched anew in Page_Load on each request, because a page instance lives for one request
        /// only, so LoadSettings and SaveSettings depend on Page_Load having run first.
        /// </summary>
        private IRemotingHelper remotingHelper;      
	    private const string category = "ConfigurationUI";
                        
	    private void Page_Load(object sender, System.EventArgs e)
		{
           // Runs before the postback check, so licence handling applies on every request;
           // BTNApply_Click refuses to save while RadMultiPage1 is disabled, so the state this
           // call leaves on that control decides whether Apply does anything.
           PageLoadHelper.Licenses(this.RadMultiPage1, expiry_label, StringsProvider1);

            remotingHelper = MasterClass.GetRemotingHelperInstance();

			//Put user code to initialize the page here
			if (!Page.IsPostBack) 
			{
				// The onclick returns the result of the client-side isValid(), so a false result
				// cancels the submit and the Apply handler never runs.
				btnApply.Attributes.Add("onclick", "return(isValid());");
                // Settings load only on the first request; on postbacks the tab controls keep what
                // the browser posted until Apply or Cancel reloads them.
                LoadSettings();
                // Both the strip and its MultiPage are set to index 0 so the highlighted tab and
                // the visible page view agree.
                this.RadTabStrip1.SelectedIndex = 0;
                this.RadTabStrip1.MultiPage.SelectedIndex = 0;
			}

            // Captions are looked up by tab value, so the markup must contain tabs valued General,
            // Updates and Actions; a missing one makes the .Text access throw.
            this.RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/BayesianAnalysis_aspx.GeneralTab");
            this.RadTabStrip1.Tabs.FindTabByValue("Updates").Text = StringsProvider1.GetString("/BayesianAnalysis_aspx.UpdatesTab");
            this.RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/BayesianAnalysis_aspx.ActionsTab");

            PageLoadHelper.PluginGrouping(RadMultiPage1, expiry_label, StringsProvider1);
		}

        private void LoadSettings()
        {
            // A null result leaves every tab untouched rather than clearing it.
            BayesianAnalysisObj info = remotingHelper.GetBayesianInfo();

            if (info != null)
            {
                //Load values to each tab
                foreach (RadPageView page in this.RadTabStrip1.MultiPage.PageViews)
                {
                    // Only direct children of each page view are checked, so a TabPage nested
                    // inside another control is not loaded.
                    for (int i = 0; i < page.Controls.Count; i++)
                    {
                        Control childPage = page.Controls[i];
                        if (childPage is TabPage)
                        {
                            // Every tab receives the same info object and reads its own fields
                            // from it.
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
            // Starts from a new object, not the loaded one, so any field that no tab writes is
            // sent with whatever the constructor gives it.
            BayesianAnalysisObj info = new BayesianAnalysisObj();

            //Save Each Tab's values.
            foreach (RadPageView page in this.RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < page.Controls.Count; i++)
                {
                    Control childPage = page.Controls[i];
                    if (childPage is TabPage)
                    {
                        // Tabs are visited in page-view order and then control order, and each
                        // SavePage receives the object returned by the previous one, so a later
                        // tab that writes the same field wins; the result is cast back to
                        // BayesianAnalysisObj.
                        TabPage tabPage = (TabPage)childPage;
                        //Get TabPage's values.
                        info = (BayesianAnalysisObj)tabPage.SavePage(info);
                    }
                }
            }
            //Save BayesianAnalysisObj.
            this.remotingHelper.SetBayesianInfo(info);
            //load Settings.
            this.LoadSettings();
        }
        #region Control Events

        //---------control events------------
        private void BTNApply_Click(object sender, System.EventArgs e)
        {
            // While the pages are disabled, no save happens and no message is shown.
            if (!this.RadMultiPage1.Enabled) return;

            // The saved message is set only after SaveSettings returns, so an exception from the
            // remoting call skips it.
            SaveSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        private void BTNCancel_Click(object sender, System.EventArgs e)
        {
            // Discards unsaved edits by reloading from the remoting helper; if that returns null,
            // the tabs keep the edits.
            LoadSettings();
        }
		
		#endregion

		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Load and click handlers are attached
		/// before the page raises those events.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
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

            this.btnApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.btnCancel.Click += new System.EventHandler(this.BTNCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected System.Web.UI.WebControls.Label expiry_label;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;

        #region Protected Input Controls
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected Telerik.Web.UI.RadPageView Pageview3;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        #endregion
	}
}
