/*
 * A tab page that edits the spam action settings held in AntiSpamSettingsObj.Actions: delete,
 * forward to an address, move to a folder, and write a log file. Page_Load emits client script
 * bound to the controls' client IDs. setActionsEnabled switches text boxes on and off, and
 * validateActions, with its helpers, checks the input before submission. InitPage copies the
 * settings into the controls, and SavePage copies them back into the same object and returns it.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using MEC.Configuration.Base;

	/// <summary>
	///		Summary description for AntiSpamSettingsActions.
	/// </summary>
	public class AntiSpamSettingsActions : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Label lblActions;
		protected System.Web.UI.WebControls.Label lblDesc;
		protected System.Web.UI.WebControls.RadioButton rdbDelete;
		protected System.Web.UI.WebControls.RadioButton rdbForwardEmail;
		protected System.Web.UI.WebControls.TextBox txtForwardEmail;
		protected System.Web.UI.WebControls.RadioButton rdbMoveToFolder;
		protected System.Web.UI.WebControls.TextBox txtFolder;
		protected System.Web.UI.WebControls.CheckBox chkLog;
		protected System.Web.UI.WebControls.TextBox txtLog;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		#region Web Form Designer generated code

		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).EndInit();
			// base.OnInit runs after the strings provider has finished initializing.
			base.OnInit(e);

		}
		#endregion

		/// <summary>
		/// The script is rebuilt and registered on every request because the client IDs and
		/// localized messages are embedded in it.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(Page,
				StringsProvider1.GetString("/AntiSpamSettingsActions_ascx._ctl0:Header"),
				"~/Img/actions.gif");

			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// In setActionsEnabled, a checked delete radio disables both text boxes. Otherwise the
			// folder box is disabled when forward is checked, and the forward box is disabled when
			// move is checked. For example, with forward checked, the forward box stays enabled
			// and the folder box is disabled. The log box simply follows the log check box.
			string strScript =
				"<script language=\"javascript\" type=\"text/javascript\">\r\n" +
				"function setActionsEnabled()\r\n{\r\n" +
				"	var deleterb = document.getElementById(\"" + this.rdbDelete.ClientID + "\");\r\n" +
				"	var forwardrb = document.getElementById(\"" + this.rdbForwardEmail.ClientID + "\");\r\n" +
				"   var moverb = document.getElementById(\"" + this.rdbMoveToFolder.ClientID + "\");\r\n" +
				"   var logchk = document.getElementById(\"" + this.chkLog.ClientID + "\");\r\n" +
				"   var forwardtxt = document.getElementById(\"" + this.txtForwardEmail.ClientID + "\");\r\n" +
				"   var foldertxt = document.getElementById(\"" + this.txtFolder.ClientID + "\");\r\n" +
				"   var logtxt = document.getElementById(\"" + this.txtLog.ClientID + "\");\r\n" +
				"   EnableDisableControl(forwardtxt, !deleterb.checked); \r\n" +
				"   EnableDisableControl(foldertxt, !deleterb.checked);  \r\n" +
				"   if(!deleterb.checked)  \r\n" +
				"   {  \r\n" +
				"       EnableDisableControl(foldertxt, !forwardrb.checked);  \r\n" +
				"       EnableDisableControl(forwardtxt, !moverb.checked);  \r\n" +
				"   }  \r\n" +
				"   EnableDisableControl(logtxt, logchk.checked);  \r\n" +
				"}\r\n" +
				"function validateActions()\r\n{\r\n";
			// When the Exchange move-to-folder option is off, "return true;" becomes the first
			// statement of validateActions. All of its later checks then never run, and submission
			// always passes.
			if (!MasterClass.GetRemotingHelperInstance().GetExchangeInfo().MoveToExchangeFodlerEnabled)
			{
				strScript +="	return true;\r\n";
			}
			// validateActions trims the forward address before checking it. The folder and log
			// checks run only when their option is checked. CheckMoveToFolder and CheckLogFile
			// ignore the argument passed to them and read their text boxes by ID.
			strScript +=
				"	var deleterb = document.getElementById(\"" + this.rdbDelete.ClientID + "\");\r\n" +
				"	var forwardrb = document.getElementById(\"" + this.rdbForwardEmail.ClientID + "\");\r\n" +
				"   var moverb = document.getElementById(\"" + this.rdbMoveToFolder.ClientID + "\");\r\n" +
				"   var logchk = document.getElementById(\"" + this.chkLog.ClientID + "\");\r\n" +
				"   var forwardtxt = document.getElementById(\"" + this.txtForwardEmail.ClientID + "\");\r\n" +
				"   var foldertxt = document.getElementById(\"" + this.txtFolder.ClientID + "\");\r\n" +
				"   var logtxt = document.getElementById(\"" + this.txtLog.ClientID + "\");\r\n" +
				"   if (forwardrb.checked) \r\n" +
				"   { \r\n" +
				"       forwardtxt.value = forwardtxt.value.trim(); \r\n" +
				"       if(!CheckEmailAddress(forwardtxt.value)) \r\n" +
				"       { \r\n" +
				"           return false; \r\n" +
				"       } \r\n" +
				"   } \r\n" +
				"   if (moverb.checked) \r\n" +
				"   { \r\n" +
				"       if(!CheckMoveToFolder(foldertxt.value)) \r\n" +
				"       { \r\n" +
				"           return false; \r\n" +
				"       } \r\n" +
				"   } \r\n" +
				"   if (logchk.checked) \r\n" +
				"   { \r\n" +
				"       if(!CheckLogFile(logtxt.value)) \r\n" +
				"       { \r\n" +
				"           return false; \r\n" +
				"       } \r\n" +
				"   } \r\n" +
				"   return true; \r\n" +
				"}\r\n" +
				"function CheckMoveToFolder()\r\n" +
				"{\r\n" +
				"	var FolderTextBox = document.getElementById(\"" + this.txtFolder.ClientID + "\");\r\n" +
				"	var MoveToFolderRB = document.getElementById(\"" + this.rdbMoveToFolder.ClientID + "\");\r\n" +
				"	if (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")\r\n" +
				"	{\r\n" +
				"		alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsMoveFolderValueError")) + "');\r\n" +
				"		return false;\r\n" +
				"	}\r\n" +
				"   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
				"   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
				"   {                                                                           \r\n" +
				"       alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsInvalidPathError")) + "'); \r\n" +
				"       return false;                                                           \r\n" +
				"   }                                                                           \r\n" +
				"	if (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)\r\n" +
				"	{\r\n" +
				"		alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsMoveFolderCharactersError")) + "');\r\n" +
				"		return false;\r\n" +
				"	}\r\n" +
				"	else\r\n" +
				"	{\r\n" +
				"		return true;\r\n" +
				"	}\r\n" +
				"}\r\n" +
				"function CheckLogFile()\r\n" +
				"{\r\n" +
				"	var LogFileCheckBox = document.getElementById(\"" + this.chkLog.ClientID + "\");\r\n" +
				"	var LogFileTextBox = document.getElementById(\"" + this.txtLog.ClientID + "\");\r\n" +
				"	LogFileTextBox.value = trm(LogFileTextBox.value);\r\n" +
				"   var isInvalidExtension = false;                                                               \r\n" +
				"    if (LogFileTextBox.value.length > 3)                                                          \r\n" +
				"    {                                                                                             \r\n" +
				"        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  \r\n" +
				"        if ((ext != 'txt') && (ext != 'log'))                                                      \r\n" +
				"            isInvalidExtension = true;                                                            \r\n" +
				"    }     \r\n" +
				"	if ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n" +
				"	{\r\n" +
				"		alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsNoLogFileError")) + "');\r\n" +
				"		return false;\r\n" +
				"	}\r\n" +
				"	if (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n" +
				"	{\r\n" +
				"		alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsCharactersLogFileError")) + "');\r\n" +
				"		return false;\r\n" +
				"	}\r\n" +
				"	else\r\n" +
				"	{\r\n" +
				"		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n" +
				"		{\r\n" +
				"			alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("actionsLongLogFileError")) + "');\r\n" +
				"			return false;\r\n" +
				"		}\r\n" +
				"		else\r\n" +
				"		{\t\r\n" +
				"\t\t\treturn true;\r\n" +
				"		}\r\n" +
				"	}\r\n" +
				"}\r\n" +
				"</script>";

			// Registration is keyed by type and name, so the block is emitted once per page even
			// if registered again.
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AntiSpamSettingsActions", strScript);
		}

		/// <summary>
		/// Only ActionType.Delete sets a radio here. Any other action type leaves rdbDelete as it
		/// was, while the move and forward radios come straight from their own flags.
		/// </summary>
		public override void InitPage(string tabId, Object obj, bool postback)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			ActionType at = ass.Actions.ActionType;
			switch (at)
			{
				case ActionType.Delete:
					rdbDelete.Checked = true;
					break;
			}
			// The folder, address and log path texts are loaded even when their options are off.
			rdbMoveToFolder.Checked = ass.Actions.IsSaveToSpecifiedFolder;
			txtFolder.Text = ass.Actions.SaveToSpecifiedFolder;
			rdbForwardEmail.Checked = ass.Actions.IsSendToEmail;
			txtForwardEmail.Text = ass.Actions.SendToEmail;
			chkLog.Checked = ass.Actions.IsLog;
			txtLog.Text = ass.Actions.LogPath;
		}

		/// <summary>
		/// ActionType is written only when delete is checked. Otherwise it keeps its previous
		/// value, and the move and forward choices are carried by the IsSaveToSpecifiedFolder and
		/// IsSendToEmail flags.
		/// </summary>
		public override object SavePage(object obj)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			if (rdbDelete.Checked)
			{
				ass.Actions.ActionType = ActionType.Delete;
			}
			ass.Actions.IsSaveToSpecifiedFolder = rdbMoveToFolder.Checked;
			// Text box values are saved whatever the radio state, so a disabled box still
			// overwrites the stored value.
			ass.Actions.SaveToSpecifiedFolder = txtFolder.Text;
			ass.Actions.IsSendToEmail = rdbForwardEmail.Checked;
			ass.Actions.SendToEmail = txtForwardEmail.Text;
			ass.Actions.IsLog = chkLog.Checked;
			ass.Actions.LogPath = txtLog.Text;
			return ass;
		}
	}
}
