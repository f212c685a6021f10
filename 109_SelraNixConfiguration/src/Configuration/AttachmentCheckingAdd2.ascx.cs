/*
 * Backs the Actions tab: InitPage copies the block switch, chosen action, notifications, log
 * settings and move folder from an AttachmentRuleInfo into the controls, and SavePage copies them
 * back. The page's SaveSettings turns the action flags into a single ACTIONTYPE, so one action
 * radio is expected to be checked.
 */
namespace Configuration
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.FEViews;

	/// <summary>
	///		Summary description for AttachmentCheckingAdd2.
	/// </summary>
	public class AttachmentCheckingAdd2 : LANDETRO.Common.Web.FEViews.TabPage
	{
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Web.UI.WebControls.CheckBox CHK_Block;
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
		protected System.Web.UI.WebControls.RadioButton RB_DelMail;
		protected System.Web.UI.WebControls.RadioButton RB_MoveToFolder;
		protected System.Web.UI.WebControls.TextBox TXB_Folder;
		protected System.Web.UI.WebControls.CheckBox CHK_Log;
		protected System.Web.UI.WebControls.TextBox TXB_LogFile;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyUser;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyManager;
		protected System.Web.UI.HtmlControls.HtmlInputHidden logFullPath;
		protected System.Web.UI.WebControls.RadioButton RB_Delete;
		protected System.Web.UI.WebControls.Label LBL_Title;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

		/// <summary>
		/// Enables the action radios and the folder box while CHK_Block is checked, and disables
		/// them otherwise.
		/// </summary>
		private void SetControls()
		{
			// when block checkbox is checked
			if( !CHK_Block.Checked)
			{
				RB_Quarantine.Enabled = false;
				RB_DelMail.Enabled = false;
				RB_MoveToFolder.Enabled = false;
				TXB_Folder.Enabled= false;
			}
			else
			{
				RB_Quarantine.Enabled = true;
				RB_DelMail.Enabled = true;
				RB_MoveToFolder.Enabled = true;
				TXB_Folder.Enabled= true;
			}
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			AttachmentRuleInfo arInfo = (AttachmentRuleInfo)obj;
			CHK_Block.Checked = arInfo.blockattachment;
			RB_Quarantine.Checked = arInfo.quarantine;
			RB_DelMail.Checked = arInfo.deleteemail;
			RB_MoveToFolder.Checked = arInfo.movetofolder;
			CHK_NotifyUser.Checked = arInfo.notifyuser;
			CHK_NotifyManager.Checked = arInfo.notifymanager;
			CHK_Log.Checked = arInfo.logoccurrence;
			// Shows only the file name, because GetCurrentState strips the directory from the
			// stored log path.
			TXB_LogFile.Text = arInfo.logfile;
			TXB_Folder.Text = arInfo.foldername;
			CHK_Log.Checked = arInfo.logoccurrence;
			TXB_LogFile.Text = arInfo.logfile;
		}

		public override object SavePage(object obj)
		{
			AttachmentRuleInfo arInfo = (AttachmentRuleInfo)obj;

			/*
			* transfer info to rule object
			*/
			arInfo.blockattachment = CHK_Block.Checked;
			// Radio states come from the posted form. If several are true, SaveSettings keeps the
			// last in the order quarantine, deleteemail, movetofolder.
			arInfo.quarantine = RB_Quarantine.Checked;
			arInfo.deleteemail = RB_DelMail.Checked;
			arInfo.movetofolder = RB_MoveToFolder.Checked;
			arInfo.notifyuser = CHK_NotifyUser.Checked;
			arInfo.notifymanager = CHK_NotifyManager.Checked;
			arInfo.logoccurrence = CHK_Log.Checked;
			// The text passes on as typed; SaveSettings skips writing it only when it is a single
			// backslash.
			arInfo.logfile = TXB_LogFile.Text;
			arInfo.foldername = TXB_Folder.Text;

			return arInfo;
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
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
