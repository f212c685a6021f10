/*
 * Holds the actions, notification and logging tab of a content rule editor, which reads and writes
 * a ContentRuleInfo. Page_Load fills the header and footer labels and registers a browser script.
 * The script looks up the server controls by their rendered ClientIDs to grey out dependent
 * options and to validate the log file and target folder before submit. InitPage copies rule
 * fields into the controls, and SavePage copies the posted control states back into the same
 * object and returns it. Any field added to one of these two methods must also be added to the
 * other, or it will not round-trip.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Text;

	public class ContentCheckingAdd3 : TabPage
	{
		/// <summary>
		/// Receives the header markup built in Page_Load; SuffixContainer receives the matching
		/// footer.
		/// </summary>
		protected Label PrefixContainer;
		protected System.Web.UI.WebControls.Literal LtActions;
		protected System.Web.UI.WebControls.CheckBox CHK_Block;
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
		protected System.Web.UI.WebControls.RadioButton RB_Delete;
		protected System.Web.UI.WebControls.RadioButton RB_DelMail;
		protected System.Web.UI.WebControls.RadioButton RB_MoveToFolder;
		protected System.Web.UI.WebControls.TextBox TXB_Folder;
		protected System.Web.UI.WebControls.CheckBox chkAutoSanitize;
		protected System.Web.UI.WebControls.Literal LtNotificationOptions;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyManager;
        protected System.Web.UI.WebControls.CheckBox CHK_NotifyUser;
		protected System.Web.UI.WebControls.Literal LtLoggingOptions;
		protected System.Web.UI.WebControls.CheckBox CHK_Log;
		protected System.Web.UI.WebControls.TextBox TXB_LogFile;
		protected Label SuffixContainer;
		/// <summary>
		/// Supplies the localized tab title and every alert text embedded in the script, looked up
		/// by key through GetString.
		/// </summary>
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected HtmlInputHidden logFullPath;
		

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The header combines the localized title with the icon path passed as the third
			// argument.
			PrefixContainer.Text		= MasterClass.getTopContainerHeader(this.Page, 
				StringsProvider1.GetString("/ContentCheckingAdd3_ascx.Title"), "~/Img/actions.gif");
			SuffixContainer.Text		= MasterClass.getLowContainerHeader();
			
			// The script is assembled on the server because each control's ClientID is only known
			// at run time, inside whatever naming containers hold this control. setEnabled turns
			// on the quarantine, delete-email, move-to-folder and auto-sanitize options and their
			// labels only while blocking is checked. The folder box is enabled only when blocking
			// and move-to-folder are both checked. In CheckLogFile, "app.log" (length 7) gives the
			// extension "log" and passes. "ab.x" gives "b.x" and fails, and "abc" fails the length
			// check whenever logging is checked. In CheckMoveToFolder, the regular expression
			// needs a drive letter and colon, so "C:\Quarantine" passes and "Quarantine" fails.
			// The forbidden-character checks in both functions run even when their checkbox or
			// radio is off, while the 255-character limit applies only with logging on.
			string startupScript =
				"<script type=\"text/javascript\">\r\n" +
				"function setEnabled()\r\n" +
				"{\r\n" +
				"\tvar blockBox = document.getElementById(\"" + CHK_Block.ClientID + "\");\r\n" +
				"\t//alert(blockBox.checked);\r\n" +
				"\tvar quarantinerb = document.getElementById(\"" + RB_Quarantine.ClientID + "\");\r\n" +
				"\tEnableDisableControl(quarantinerb, blockBox.checked);\r\n" +
				"\t\t//var quarantinelbl = document.getElementById(\"" + CHK_Block.ClientID + "\")\r\n" +
				"\t//var deleteattrb = document.getElementById(\"" + RB_Delete.ClientID + "\");\r\n" +
				"\r\n" +
				"\tvar deleteemailrb = document.getElementById(\"" + RB_DelMail.ClientID + "\");\r\n" +
				"\tEnableDisableControl(deleteemailrb, blockBox.checked);\r\n" +
				"\t\t//var deleteemaillbl =\r\n" +
				"\tvar movetofolderrb = document.getElementById(\"" + RB_MoveToFolder.ClientID + "\");\r\n" +
				"\tEnableDisableControl(movetofolderrb, blockBox.checked);\r\n" +
				"\t\r\n" +
				"\tvar movetofoldertxb = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
				"\t//alert (movetofoldertxb);\r\n" +
				"\tvar chkautosanitize = document.getElementById(\"" + chkAutoSanitize.ClientID + "\");\r\n" +
				"\tEnableDisableControl(chkautosanitize, blockBox.checked);\r\n" +
				"\t//alert (movetofoldertxb);\r\n" +
				"\tif (blockBox.checked)\r\n" +
				"\t\tEnableDisableControl(movetofoldertxb, movetofolderrb.checked);\r\n" +
				"\telse\r\n" +
				"\t\tEnableDisableControl(movetofoldertxb, blockBox.checked);\r\n" +
				"\t\r\n" +
				"\t\t\r\n" +
				"\tvar labels = document.getElementsByTagName(\"label\")\r\n" +
				"\tfor (i=0; i<labels.length; i++)\r\n" +
				"\t{\r\n" +
				"\t\tif ((labels[i].htmlFor == \"" + RB_Quarantine.ClientID + "\") || (labels[i].htmlFor == \"" + RB_Delete.ClientID + "\") || (labels[i].htmlFor == \"" + RB_DelMail.ClientID + "\") || (labels[i].htmlFor == \"" + RB_MoveToFolder.ClientID + "\") || (labels[i].htmlFor == \"" + chkAutoSanitize.ClientID + "\"))\r\n" +
				"\t\t\tEnableDisableControl(labels[i], blockBox.checked);\r\n" +
				"\t}\r\n" +
				"\t\t//var movetofolderlbl =\r\n" +
				"\t//alert(\"Hello\");\r\n" +
				"}\r\n" +
				"\r\n" +
				"function setLogFileEnabled()\r\n" +
				"{\r\n" +
				"\tvar logBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
				"\tvar logBoxTxb = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
				"\tvar logBrowseButton = document.getElementById(\"BTNBrowse\");\r\n" +
				"\tEnableDisableControl(logBoxTxb, logBox.checked);\r\n" +
				"}\r\n" +
				"\r\n" +
				"function validateInput()\r\n" +
				"{\r\n" +
				"\tif (CheckRuleName()==true && CheckLogFile()==true && CheckMoveToFolder()==true)\r\n" +
				"\t{\r\n" +
				"\t\treturn true;\r\n" +
				"\t}\r\n" +
				"\telse\r\n" +
				"\t{\r\n" +
				"\t\treturn false;\r\n" +
				"\t}\r\n" +
				"\r\n" +
				"}\r\n" +
				"\r\n" +
				"function CheckLogFile()\r\n" +
				"{\r\n" +
				"\tvar LogFileCheckBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
				"\tvar LogFileTextBox = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
				"\tvar instfolder = document.getElementById(\"folderhidden\");\r\n" +
				"\tLogFileTextBox.value = trm(LogFileTextBox.value);\r\n" +
				"   var isInvalidExtension = false;                                                               \r\n" +
				"    if (LogFileTextBox.value.length > 3)                                                          \r\n" +
				"    {                                                                                             \r\n" +
				"        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  \r\n" +
				"        if ((ext != 'txt') && (ext != 'log'))                                                      \r\n" +
				"            isInvalidExtension = true;                                                            \r\n" +
				"    }     \r\n" +
				"\tif ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n" +
				"\t{\r\n" +
				"\t\talert(\"" + StringsProvider1.GetString("actionsNoLogFileError") + "\");\r\n" +
				"\t\treturn false;\r\n" +
				"\t}\r\n" +
				"\tif (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n" +
				"\t{\r\n" +
				"\t\talert(\"" + StringsProvider1.GetString("actionsCharactersLogFileError") + "\");\r\n" +
				"\t\treturn false;\r\n" +
				"\t}\r\n" +
				"\telse\r\n" +
				"\t{\r\n" +
				"\t\tif (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n" +
				"\t\t{\r\n" +
				"\t\t\talert(\"" + StringsProvider1.GetString("actionsLongLogFileError") + "\");\r\n" +
				"\t\t\treturn false;\r\n" +
				"\t\t}\r\n" +
				"\t\telse\r\n" +
				"\t\t{\t\r\n" +
				"\t\t\treturn true;\r\n" +
				"\t\t}\r\n" +
				"\t}\r\n" +
				"}\r\n" +
				"\r\n" +
				"function CheckMoveToFolder()\r\n" +
				"{\r\n" +
				"\tvar FolderTextBox = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
				"//\talert(FolderTextBox);\r\n" +
				"\tvar MoveToFolderRB = document.getElementById(\"" + RB_MoveToFolder.ClientID + "\");\r\n" +
				"//\talert(MoveToFolderRB);\r\n" +
				"\tif (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")\r\n" +
				"\t{\r\n" +
				"\t\talert(\"" + StringsProvider1.GetString("actionsMoveFolderValueError") + "\");\r\n" +
				"\t\treturn false;\r\n" +
				"\t}\r\n" +
                "   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
                "   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
                "   {                                                                           \r\n" +
                "       alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsInvalidPathError")) + "'); \r\n" +
                "       return false;                                                           \r\n" +
                "   }                                                                           \r\n" +
				"\tif (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)\r\n" +
				"\t{\r\n" +
				"\t\talert(\"" + StringsProvider1.GetString("actionsMoveFolderCharactersError") + "\");\r\n" +
				"\t\treturn false;\r\n" +
				"\t}\r\n" +
				"\telse\r\n" +
				"\t{\r\n" +
				"\t\treturn true;\r\n" +
				"\t}\r\n" +
				"}\r\n" +
				"\r\n" +
				"</script>";
			// Registration is keyed by this control's type and "cc3", so a second registration
			// with the same key on one page is ignored. The block is emitted near the top of the
			// form, so its functions exist before any control markup that calls them.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc3", startupScript);
		}

		/// <summary>
		/// obj must be a ContentRuleInfo, otherwise the cast throws InvalidCastException before any
		/// control is touched. On return, each control shows the stored rule's state.
		/// </summary>
		public override void InitPage(string tabId, object obj, bool postback)
		{
			ContentRuleInfo ccInfo = (ContentRuleInfo) obj;
			CHK_Block.Checked			= ccInfo.blockattachment;
			RB_Quarantine.Checked		= ccInfo.quarantine;
			RB_DelMail.Checked			= ccInfo.deleteemail;
			RB_MoveToFolder.Checked		= ccInfo.movetofolder;
			CHK_NotifyUser.Checked		= ccInfo.notifyuser;
			CHK_NotifyManager.Checked	= ccInfo.notifymanager;
			CHK_Log.Checked				= ccInfo.logoccurrence;
			TXB_LogFile.Text			= ccInfo.logfile;

			// The folder text is loaded even when move-to-folder is off, so a previously typed
			// path survives toggling the option.
			TXB_Folder.Text				= ccInfo.foldername;
			CHK_Log.Checked				= ccInfo.logoccurrence;
			TXB_LogFile.Text			= ccInfo.logfile;
			chkAutoSanitize.Checked		= ccInfo.isAustoSantize;

		}

		/// <summary>
		/// Mutates and returns the object it was given rather than a copy, so the caller sees the
		/// changes through either reference. The checkbox and radio states read here are the posted
		/// values.
		/// </summary>
		public override object SavePage(object obj)
		{
			ContentRuleInfo ccInfo = (ContentRuleInfo) obj;
			// Fields are written regardless of blocking, so disabled action options still save
			// whatever state they last held.
			ccInfo.blockattachment	= CHK_Block.Checked;
			ccInfo.quarantine		= RB_Quarantine.Checked;
			ccInfo.deleteemail		= RB_DelMail.Checked;
			ccInfo.movetofolder		= RB_MoveToFolder.Checked;
			ccInfo.notifyuser		= CHK_NotifyUser.Checked;
			ccInfo.notifymanager	= CHK_NotifyManager.Checked;
			ccInfo.logoccurrence	= CHK_Log.Checked;
			ccInfo.logfile			= TXB_LogFile.Text;
			ccInfo.foldername		= TXB_Folder.Text;
			ccInfo.isAustoSantize	= chkAutoSanitize.Checked;
			return ccInfo;
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit raises the Init event, so StringsProvider1
		/// has finished its initialization before Page_Load calls GetString.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}

	}
}
