/*
 * Edits what happens to infected mail and how it is reported. InitPage copies VirusScanInfo's
 * action type, notify flags, log flag and log file into the controls. SavePage copies them back.
 * Action type 0 means quarantine and 1 means delete.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;

namespace Configuration
{
	public class VirusActions : TabPage
	{
		protected System.Web.UI.WebControls.RadioButton RB_Delete;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyUser;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyAdmin;
		protected System.Web.UI.WebControls.Label LBL_Desc;
		protected System.Web.UI.WebControls.CheckBox CHK_Log;
		protected System.Web.UI.WebControls.TextBox TXB_LogFile;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			VirusScanInfo scanInfo = (VirusScanInfo)obj;
			// Action types other than 0 or 1 leave both radio buttons as the markup sets them.
			if (scanInfo.actiontype==0)
			{
				RB_Quarantine.Checked=true;
				RB_Delete.Checked=false;

			}
			if(scanInfo.actiontype==1)
			{
				RB_Quarantine.Checked=false;
				RB_Delete.Checked=true;
			}
			CHK_NotifyUser.Checked = scanInfo.notifyuser;
			CHK_NotifyAdmin.Checked = scanInfo.notifyadmin;
			CHK_Log.Checked = scanInfo.logoccurrence;
			TXB_LogFile.Text = scanInfo.logfile;
		}

		public override object SavePage(object obj)
		{
			VirusScanInfo scanInfo = (VirusScanInfo)obj;
			// The checks run in order, so a later match overwrites an earlier one. If neither
			// radio is checked, actiontype keeps its incoming value.
			if(this.RB_Quarantine.Checked)
			{
				scanInfo.actiontype=0;
			}
			if (this.RB_Delete.Checked)
			{
				scanInfo.actiontype=1;
			}
			scanInfo.logoccurrence = CHK_Log.Checked;
			scanInfo.notifyadmin = CHK_NotifyAdmin.Checked;
			scanInfo.notifyuser = CHK_NotifyUser.Checked;
			// The log file path is stored exactly as typed.
			scanInfo.logfile = TXB_LogFile.Text;
			return scanInfo;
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
	}
}
