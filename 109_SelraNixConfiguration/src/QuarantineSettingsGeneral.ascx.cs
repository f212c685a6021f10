/*
 * Tab control that edits the quarantine email retention period as part of the settings page.
 * Page_Load adds container header and footer markup. InitPage copies EmailRetention from the
 * settings object into the numeric box on the first request only, and SavePage writes a non-empty
 * box value back into the object it is handed and returns that object for the next tab.
 */
using MailEssentials;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class QuarantineSettingsGeneral : TabPage
    {	
		protected System.Web.UI.WebControls.Literal PrefixContainer;
        protected Label LbDesc;
        protected System.Web.UI.WebControls.Literal LbRetentionPeriodTitle;
        protected System.Web.UI.WebControls.Literal LtSpmQurEmailReten;
        protected RadNumericTextBox TxtDaysToHoldQuarantine;
        protected System.Web.UI.WebControls.Literal LtDayRecommended;
        protected System.Web.UI.WebControls.Literal LtNote;
		protected Label	SuffixContainer;
						
		protected MEStringsProvider StringsProvider1;
		protected void Page_Load(object sender, EventArgs e)
        {			
		    this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/QuarantineSettingsGeneral_ascx.Title"), "~/Img/quarantine_general.gif");
			this.SuffixContainer.Text =MasterClass.getLowContainerHeader();
			}

		/// <summary>
		/// On postback nothing is loaded, so the posted value survives. A wrong object type or a
		/// missing GeneralSettings is caught and only logged.
		/// </summary>
		public override void InitPage(string tabId, object obj, bool postback)
		{
			if (!postback)
			{
				try
				{
					QuarantineSettingsObj Settings = (QuarantineSettingsObj)obj;
					this.TxtDaysToHoldQuarantine.Text = Settings.GeneralSettings.EmailRetention.ToString();
				}
				catch (Exception ex)
				{
					MasterClass.LogDebug("Error: in init page of QuarantineSettingsGeneral: " + ex);
				}
			}
		}

		/// <summary>
		/// An empty box leaves EmailRetention as the caller's object has it. Convert.ToInt32 turns
		/// "30" into 30 and throws FormatException on non-integer text, which reaches the caller's
		/// catch.
		/// </summary>
		public override object SavePage(object tmp)
		{
			QuarantineSettingsObj obj = (QuarantineSettingsObj)tmp;
			if (!string.IsNullOrEmpty(this.TxtDaysToHoldQuarantine.Text))
			{
				obj.GeneralSettings.EmailRetention = Convert.ToInt32(this.TxtDaysToHoldQuarantine.Text);
			}
			return obj;
		}
		protected override void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
	
	}
}
