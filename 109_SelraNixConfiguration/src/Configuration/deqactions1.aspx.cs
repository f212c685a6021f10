/*
 * Tab page that edits the notify and log actions of a decompression check on a DEQInfo. InitPage
 * copies the notify-user, notify-admin and log flags and the log file name into the checkboxes and
 * text box. SavePage copies them back onto the same object and returns it. The log file text is
 * stored as typed, even when it is empty or logging is off.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.FEViews;
using MEC.ConfigurationServices;
using SelraNix.ML.Configuration;
using SelraNix.Quarantine;

namespace Configuration
{
	public class Deqactions : LANDETRO.Common.Web.FEViews.TabPage
	{
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.Label LBL_Desc;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyUser;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyAdmin;
		protected System.Web.UI.WebControls.CheckBox CHK_Log;
		protected System.Web.UI.WebControls.TextBox TXB_LogFile;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			DEQInfo deq = (DEQInfo)obj;
			CHK_NotifyUser.Checked = deq.notifyuser;
			CHK_NotifyAdmin.Checked = deq.notifyadmin;
			CHK_Log.Checked = deq.logoccurrence;
			TXB_LogFile.Text = deq.logfile;
		}

		/// <summary>
		/// Changes the passed object in place; the returned reference is that same DEQInfo.
		/// </summary>
		public override object SavePage(object obj)
		{
			DEQInfo deq = (DEQInfo)obj;
			deq.notifyuser = CHK_NotifyUser.Checked;
			deq.notifyadmin = CHK_NotifyAdmin.Checked;
			deq.logoccurrence = CHK_Log.Checked;
			deq.logfile = TXB_LogFile.Text;
			return deq;
		}


		protected override void OnInit(EventArgs e)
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
	}
}
