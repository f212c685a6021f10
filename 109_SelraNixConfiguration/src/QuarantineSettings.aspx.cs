/*
 * Edits quarantine settings by delegating to the TabPage controls placed in each page view.
 * Page_Load shows a notice linking to the central host when centralized quarantine is enabled and
 * reachable, then any licence expiry text, then loads the settings. LoadSettings disables editing
 * on the first request when settings are centralized and passes the fetched settings object to
 * each tab's InitPage. SaveSettings threads a fresh settings object through each tab's SavePage,
 * sends it to the remoting helper and reloads. Apply and Cancel rely on _remotingHelper being set
 * in Page_Load, which runs before postback event handlers.
 */
using MailEssentials;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
namespace SelraNix.Configuration
{
    public class QuarantineSettings : System.Web.UI.Page
	{
		/// <summary>
		/// Assigned in Page_Load; LoadSettings and SaveSettings dereference it, so neither may run
		/// before Page_Load.
		/// </summary>
		private IRemotingHelper _remotingHelper;
        protected Label expiry_label;
        protected HtmlInputHidden folderhidden;
        protected Button BTNApply;
        protected Button BTNCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected QuarantineSettingsGeneral QuarantineSettingsGeneral1;
        protected RadPageView Pageview2;
        protected QuarantineSettingsUserSettings QuarantineSettingsUserSettings1;
		protected MEStringsProvider StringsProvider1;
		protected void Page_Load(object sender, EventArgs e)
        {
			CentralizationObj obj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
			if ((obj.QuarantineSettings.Status == CentralizationStatus.Enabled) && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
			{
				// HostURL is inserted both as the link target and as the visible link text.
				string link = string.Format("<a href='{0}/pages/default.aspx?page=Quarantine/NewSearch.aspx?quicksearch=true' target='_blank' style='color:black'>{0}</a>", obj.QuarantineSettings.HostURL);
				expiry_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("/ResultsDisplayControl_ascx.CentralizedQuarantineMessage"), link) + MasterClass.GetBubbleEnd() + "<br/>";
				expiry_label.Visible = true;
			}

            string expiry_line = "";
            MasterClass.GetPageLicenseInfo(ref expiry_line, FeatureType.AntiSpamOnly,StringsProvider1);
            // Text is assigned, not appended, so expiry text replaces the centralized-quarantine
            // notice set above.
            if(expiry_line.Length>0)
            {
                expiry_label.Text=expiry_line;
                expiry_label.Visible=true;
            }

			_remotingHelper = MasterClass.GetRemotingHelperInstance();
            // Passing IsPostBack lets tabs skip overwriting the values the user just posted.
            this.LoadSettings(this.IsPostBack);
			this.RadTabStrip1.Tabs.FindTabByValue("tbGenOp", true).Text = StringsProvider1.GetString("/QuarantineSettings_aspx.tbGenOp");
			this.RadTabStrip1.Tabs.FindTabByValue("tbUsSet", true).Text = StringsProvider1.GetString("/QuarantineSettings_aspx.tbUsSet");	
        }

        protected void BtnApplyClick(object sender, EventArgs e)
        {
            // Apply does nothing while the tab area is disabled, which LoadSettings does for
            // centralized settings or after a load error.
            if(!RadMultiPage1.Enabled)
            {
                return;
            }
            this.SaveSettings();
        }

        protected void BtnCancelClick(object sender, EventArgs e)
        {
            lblError.Text = string.Empty;
            // Reloads as a first request, so tabs overwrite the posted values with the stored
            // settings.
            this.LoadSettings(false);
        }

        private void SaveSettings()
        {
			lblError.Text = "";
			try
			{
				// Starts from a new object; any field that no tab sets keeps its default value
				// when saved.
				QuarantineSettingsObj obj = new QuarantineSettingsObj();

				foreach (RadPageView page in RadTabStrip1.MultiPage.PageViews)
				{
					for (int i = 0; i < page.Controls.Count; i++)
					{
						if (page.Controls[i] is TabPage)
						{
							TabPage temp = (TabPage)page.Controls[i];
							// The object returned by each tab is passed to the next, in page-view
							// and control order.
							obj = (QuarantineSettingsObj)temp.SavePage(obj);
						}
					}
				}

				_remotingHelper.SaveQuarantineSettings(obj);
				this.lblError.Visible = true;
				lblError.Text = StringsProvider1.GetString("settingsSaved");
			}
			catch (Exception ex)
			{
				this.lblError.Visible = true;
				this.lblError.Text = StringsProvider1.GetString("/general_aspx.ValidationError");
				MasterClass.LogDebug("Failed to Save Quarantine Settings: " + ex);
			}
			// Runs after success and failure alike, refreshing the controls from the stored
			// settings.
			LoadSettings(false);
		}

		private void LoadSettings(bool isPostBack)
		{
			try
			{
                if(!isPostBack)
                {

				    CentralizationObj obj = _remotingHelper.GetCentralizationSettings();
				    // Checked only on the first request; centralized settings make the tabs
				    // read-only.
				    this.RadMultiPage1.Enabled = !(obj.QuarantineSettings.Status == CentralizationStatus.Enabled);
                }
				QuarantineSettingsObj Settings = _remotingHelper.GetQuarantineSettings();
                // With no stored settings the tabs are left with their current values.
                if(Settings==null)
                {
                    return;    
                }
            
				foreach (RadPageView page in RadTabStrip1.MultiPage.PageViews)
				{
					for (int i = 0; i < page.Controls.Count; i++)
					{
						if (page.Controls[i] is TabPage)
						{
							TabPage temp = (TabPage)page.Controls[i];
							temp.InitPage("", Settings, isPostBack);
						}
					}
				}
			}
			catch  (Exception ex)
			{
				MasterClass.LogDebug("Error in LoadSettings of QuaantineSettings: " + ex);
				// A load failure disables editing so Apply cannot save partially loaded values.
				this.RadMultiPage1.Enabled = false;
				this.lblError.Visible = true;
				this.lblError.Text = StringsProvider1.GetString("/general_aspx.ValidationError");
			}
		}

        protected override void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
	}
}
