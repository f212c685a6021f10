/*
 * Chooses the infected-mail action with three radio buttons. Action type 0 is quarantine, 1
 * deletes emails and 2 deletes files. InitPage selects the matching radio, and SavePage writes the
 * chosen one back to VirusScanInfo.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;

namespace Configuration
{
	public class VirusScan31 : TabPage
	{
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
		protected System.Web.UI.WebControls.RadioButton RB_DeleteFiles;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected System.Web.UI.WebControls.RadioButton RB_DeleteEmails;

		private void Page_Load(object sender, System.EventArgs e)
		{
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public override void InitPage(string tabid, object obj, bool postback)
		{
			VirusScanInfo scanInfo = (VirusScanInfo)obj;
			// Action types other than 0, 1 or 2 leave the radios as the markup sets them.
			if (scanInfo.actiontype==0)
			{
				RB_Quarantine.Checked=true;
				RB_DeleteFiles.Checked=false;
				RB_DeleteEmails.Checked=false;
			}
			if(scanInfo.actiontype==1)
			{
				RB_Quarantine.Checked=false;
				RB_DeleteFiles.Checked=false;
				RB_DeleteEmails.Checked=true;
			}
			if(scanInfo.actiontype==2)
			{
				RB_Quarantine.Checked=false;
				RB_DeleteFiles.Checked=true;
				RB_DeleteEmails.Checked=false;
				
			}
		}

		public override object SavePage(object obj)
		{
			VirusScanInfo scanInfo = (VirusScanInfo)obj;
			// Checks run in order, so the last checked radio decides the value. If none is
			// checked, actiontype keeps its incoming value.
			if(this.RB_Quarantine.Checked)
			{
				scanInfo.actiontype=0;
			}
			if (this.RB_DeleteEmails.Checked)
			{
				scanInfo.actiontype=1;
			}
			if(this.RB_DeleteFiles.Checked)
			{
				scanInfo.actiontype=2;
			}
			return scanInfo;
		}
	}
}
