using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml.XPath;
using System.Xml.Xsl;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	public class HeaderChecking : System.Web.UI.Page
	{  
		private IRemotingHelper remoteServerClass = null;
		private const string category = "ConfigurationUI";
		protected Label expiry_label;
		
		protected MEStringsProvider StringsProvider1;

		protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;

		protected Button btnApply;
		protected Button btnCancel;
		protected Label lblError;
		protected Panel PN_Space;

		protected RadTabStrip RadTabStrip1;
		protected RadPageView PageView1;
		protected RadPageView Pageview2;
		protected RadMultiPage RadMultiPage1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			//check license
			string expiry = "";
			if(!MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.AntiSpamOnly,StringsProvider1))
				RadMultiPage1.Enabled = false;

			if(expiry.Length > 0)
			{
				expiry_label.Text = expiry;
				expiry_label.Visible = true;
			}

			remoteServerClass = MasterClass.GetRemotingHelperInstance();

			if(!Page.IsPostBack)
			{
				btnApply.Attributes.Add("onclick", "return(validateInput() && isAnyLanguageChecked() && isGeneralValuesValid());");
				LoadSettings();
				RadTabStrip1.SelectedIndex = 0;
				RadTabStrip1.MultiPage.SelectedIndex = 0;
			}

			RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/HeaderChecking_aspx.GeneralTab");
			RadTabStrip1.Tabs.FindTabByValue("Languages").Text = StringsProvider1.GetString("/HeaderChecking_aspx.LanguagesTab");
			RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/HeaderChecking_aspx.ActionsTab");
		
			//Check if this feature is disabled
			if(RadMultiPage1.Enabled)
			{
				bool isActive = MasterClass.IsPluginGroupEnabled(MEC.Configuration.Base.GroupedPlugin.AntiSpam);
				
				if(!isActive)
				{
					RadMultiPage1.Enabled = isActive;
					expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
					expiry_label.Visible = true;
				}
			}
		}
        
		#region Web Form Designer generated code
		/// <summary>
		/// Raises the System.Web.UI.Control.Init event. This method notifies the server control that
		/// it should perform actions common to each HTTP request for the page it is associated with,
		/// such as setting up a database query. 
		/// </summary>
		/// <param name="e">An System.EventArgs object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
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
		
		/*
		*	Load settings
		*/
		private void LoadSettings()
		{
			HeaderCheckingObj settings = remoteServerClass.GetHeaderCheckingInfo();

			if(settings == null)
				return;

			foreach(RadPageView pageview in RadTabStrip1.MultiPage.PageViews)
				//iterate through all controls
				for(int index = 0; index < pageview.Controls.Count; index ++)
				{
					Control c = pageview.Controls[index];

					//if it is a settings Tabpage then set its values
					if(c is TabPage)
					{
						TabPage tabpage = (TabPage)c;
						tabpage.InitPage("", settings, Page.IsPostBack);
					}
				}
		}

		private void SaveSettings()
		{
			HeaderCheckingObj settings = new HeaderCheckingObj();
			
			foreach(RadPageView pageview in RadTabStrip1.MultiPage.PageViews)
				//iterate through all controls
				for(int index = 0; index < pageview.Controls.Count; index ++)
				{
					Control c = pageview.Controls[index];

					//if it is a settings Tabpage then get its value
					if(c is TabPage)
					{		
						TabPage tabpage = (TabPage)c;
						settings = (HeaderCheckingObj)tabpage.SavePage(settings);
					}
				}

			remoteServerClass.SetHeaderCheckingInfo(settings);

			LoadSettings();
		}

		private void BTNApply_Click(object sender, System.EventArgs e)
		{
			//if it is disabled (license) then exit
			if(!RadMultiPage1.Enabled)
				return;

			SaveSettings();
			this.lblError.Visible = true;
			this.lblError.Text = StringsProvider1.GetString("settingsSaved");
		}

		private void BTNCancel_Click(object sender, System.EventArgs e)
		{
			LoadSettings();
		}
	}
}
