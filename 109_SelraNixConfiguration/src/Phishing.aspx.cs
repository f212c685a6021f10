/*
 * Runs the phishing settings page. License and anti-spam plugin group checks can disable the
 * tabbed editor, and the tab captions are localized on every request. On first display, settings
 * from the remoting helper are pushed into each TabPage control. Apply chains a new PhishingObj
 * through every TabPage's SavePage, sends it to the server and reloads, while Cancel only reloads.
 * An import query-string parameter opens the second page view.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using Telerik.Web.UI;
using MailEssentials.Logger;

using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Phishing settings page
    /// </summary>
    public class Phishing : System.Web.UI.Page
	{
		private const string category = "ConfigurationUI";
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
		protected Telerik.Web.UI.RadPageView Pageview4;
		protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
		private IRemotingHelper remoteServerClass;

		#region Web Form Designer generated code

		/// <summary>
        /// Raises Init event
        /// Web Form Designer uses this function to populate their controls
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Method needed for Visual Studio.NET's Designer support.
		/// Do not modify the contents of this member by hand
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

		/// <summary>
		/// Raises load functionality
		/// Set initial properties
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// msg collects any license text and is shown whenever it is non-empty, even when the
			// check passes.
			string msg = ""; 
            LicensingPageObj licensingPageInfo = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo();
			if(!MasterClass.GetPageLicenseInfo(ref msg, FeatureType.AntiSpamOnly, this.StringsProvider1))
			{
                this.RadMultiPage1.Enabled = false;
			}
			if(msg.Length > 0)
			{
				expiry_label.Text = msg;
				expiry_label.Visible=true;
			}
			remoteServerClass = MasterClass.GetRemotingHelperInstance();
            // Attached on every request, postbacks included, so clicking Apply runs isValid()
            // first and submits only when it returns true.
            btnApply.Attributes.Add("onclick", "return(isValid());");
            // Settings load and the reset to the first tab happen only on the first request, so
            // postbacks keep edits and the current tab.
            if (!this.Page.IsPostBack)
			{
				LoadSettings();

				RadTabStrip1.SelectedIndex = 0; 
				RadTabStrip1.MultiPage.SelectedIndex = 0; 
			}

			RadTab tab = RadTabStrip1.Tabs.FindTabByValue("General");
			tab.Text = StringsProvider1.GetString("/Phishing_aspx.GeneralTab");

			tab = RadTabStrip1.Tabs.FindTabByValue("Keywords");
			tab.Text = StringsProvider1.GetString("/Phishing_aspx.KeywordsTab");

			tab = RadTabStrip1.Tabs.FindTabByValue("Updates");
			tab.Text = StringsProvider1.GetString("/Phishing_aspx.UpdatesTab");

			tab = RadTabStrip1.Tabs.FindTabByValue("Actions");
			tab.Text = StringsProvider1.GetString("/Phishing_aspx.ActionsTab");

            // The plugin group check applies only if licensing left the editor enabled. Its
            // message then overwrites any license text.
            if (this.RadMultiPage1.Enabled)
            {
                bool groupEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntispamFeatures);
                if (!groupEnabled)
                {
                    this.RadMultiPage1.Enabled = groupEnabled;
                    this.expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(this.StringsProvider1);
                    this.expiry_label.Visible = true;
                }
            }

            // Any value of import, on any request, selects index 1 on both the tab strip and the
            // multipage. This overrides the first-load reset to 0 and keeps the caption and the
            // view in step.
            if (Request.QueryString["import"] != null)
            {
                this.RadTabStrip1.SelectedIndex = 1;
                this.RadMultiPage1.SelectedIndex = 1;
            }
        }

		private void LoadSettings()
		{
			MEC.Configuration.Base.PhishingObj obj = remoteServerClass.GetPhishingInfo();
			// If the server returns no settings, the tab pages keep their current contents.
			if(obj != null)
			{
                foreach (RadPageView view in RadTabStrip1.MultiPage.PageViews)
                {
                    for (int i = 0; i < view.Controls.Count; i++)
                    {
                        System.Web.UI.Control c = view.Controls[i];
                        // Only direct children of each page view are examined, so a TabPage nested
                        // deeper inside another control receives no settings.
                        if (c is TabPage)
                        {
                            TabPage panel = (TabPage)c;
                            panel.InitPage("", obj, Page.IsPostBack);
                        }
                    }
                }
			}
		}

		private void SaveSettings()
		{
			PhishingObj obj = new PhishingObj();
			
			foreach(RadPageView view in this.RadTabStrip1.MultiPage.PageViews)
			{
				for (int i = 0; i < view.Controls.Count; i++)
				{
					System.Web.UI.Control c = view.Controls[i];
					if (c is TabPage)
					{
						TabPage panel = (TabPage)c;
						// Each TabPage adds its fields to the object and returns it for the next
						// page. The returned object must be a PhishingObj, or the cast throws.
						obj = (PhishingObj)panel.SavePage(obj);
					}
				}
			}
			
            remoteServerClass.SetPhishingInfo(obj);
			// Reloading shows the settings as the server now holds them.
			this.LoadSettings();
		}

		private void BTNApply_Click(object sender, System.EventArgs e)
		{
			// Page_Load has already run, so Enabled reflects both checks, and nothing is saved
			// while the editor is disabled.
			if(!this.RadMultiPage1.Enabled)
			{
				return;
			}
			this.SaveSettings();
			this.lblError.Visible = true;
			this.lblError.Text  = this.StringsProvider1.GetString("settingsSaved");
		}

		private void BTNCancel_Click(object sender, System.EventArgs e)
		{
			// Restores the stored settings and drops unsaved edits. The TabPages receive
			// IsPostBack as true here.
			this.LoadSettings();
		}
    }
}
