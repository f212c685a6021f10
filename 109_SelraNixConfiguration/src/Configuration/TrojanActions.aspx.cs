/*
 * Edits the notification and logging part of a TrojanInfo as a property sheet tab. InitPage copies
 * the user and administrator notice flags, the log flag and the log file path into the controls.
 * SavePage copies them back onto the object it is given.
 */
namespace Configuration
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.PageView;
	using LANDETRO.Common.Web.FECore;
	using LANDETRO.Common.Web.FEViews;
	using MEC.ConfigurationServices;
	using System.Xml.XPath;
    using MEC.ConfigurationServices.Base;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting;

	/// <summary>
	/// Summary description for TrojanActions.
	/// </summary>
	/// 

	public class TrojanActions : TabPage 
	{
		protected System.Web.UI.WebControls.TextBox TXB_LogFile;

		protected System.Web.UI.WebControls.CheckBox CHK_Log;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyAdmin;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyUser;
		protected System.Web.UI.WebControls.Label LBL_Desc;
	protected System.Web.UI.WebControls.Label LBL_Title;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}


		public override void InitPage(string tabId, object obj, bool postback)
		{
			TrojanInfo tI = (TrojanInfo) obj;

			CHK_Log.Checked = tI.log;
			CHK_NotifyUser.Checked = tI.notifyuser;
			CHK_NotifyAdmin.Checked = tI.notifyadmin;
			// ValidatePage below always returns true, so whatever is typed here is saved as it
			// stands.
			TXB_LogFile.Text = tI.logfile;
		}

		public override object SavePage(object obj)
		{
			TrojanInfo tI = (TrojanInfo) obj;

			// Writes onto the object passed in and returns it, so the scan and security fields on
			// that object stay as they are.
			tI.log = CHK_Log.Checked;
			tI.notifyuser = CHK_NotifyUser.Checked;
			tI.notifyadmin = CHK_NotifyAdmin.Checked;
			tI.logfile = TXB_LogFile.Text;

			return tI;
		}

		public override bool ValidatePage()
		{
			return true;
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
