/*
 * Edits the action part of an advanced filtering rule: whether matching mail is blocked and how
 * (quarantine, delete, move to a folder), auto-sanitizing, notifications and occurrence logging.
 * InitPage copies an AdvancedRuleInfo onto the controls, and SavePage copies them back into the
 * same object; both override TabPage. Page_Load registers client functions that grey out dependent
 * controls and validate input. validateInput also calls CheckRuleName and IsRegexValid, which
 * AdvancedFilteringGeneral registers, so both tabs must be on the same page for validation to run.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
	public class AdvancedFilteringActions : TabPage
	{
		protected Label PrefixContainer;
		protected Literal LtActions;
		protected CheckBox chkBlock;
		protected RadioButton rbQuarantine;
		protected RadioButton rbDelMail;
		protected RadioButton rbMoveToFolder;
		protected TextBox txtFolder;
		protected CheckBox chkAutoSanitize;
		protected RadioButton rbDelete;
		protected Literal LtNotifOptions;
		protected CheckBox chkNotifyManager;
		protected CheckBox chkNotifyUser;
		protected Literal LtLoggingOptions;
		protected CheckBox chkLog;
		protected TextBox txtLogFile;
		protected Label SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected HtmlInputHidden logFullPath;

		/// <summary>
		/// Sets the localized header and footer and registers the client script. Its validateInput
		/// returns true only if the rule name, log file, move-to-folder and regex checks all pass,
		/// and it stops at the first failing check, which shows its own alert.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,
				StringsProvider1.GetString("/AdvancedFilteringActions_ascx.Title"), "~/Img/actions.gif");

			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// setEnabled makes the three block options, the auto-sanitize box and their labels
			// follow the block checkbox. The folder text box is enabled only when blocking is on
			// and move-to-folder is chosen. setLogFileEnabled makes the log path box follow the
			// log checkbox. ClientIDs are inlined when the script is built, so the lookups find
			// the rendered elements inside any naming container.
			string script = "<script type=\"text/javascript\">\r\n" +
							"function setEnabled()\r\n" +
							"{\r\n" +
							"\tvar blockBox = document.getElementById(\"" + chkBlock.ClientID + "\");\r\n" +
							"\tvar quarantinerb = document.getElementById(\"" + rbQuarantine.ClientID + "\");\r\n" +
							"\tEnableDisableControl(quarantinerb, blockBox.checked); \r\n" +
							"\tvar deleteemailrb = document.getElementById(\"" + rbDelMail.ClientID + "\");\r\n" +
							"\tEnableDisableControl(deleteemailrb, blockBox.checked);\r\n" +
							"\tvar movetofolderrb = document.getElementById(\"" + rbMoveToFolder.ClientID + "\");\r\n" +
							"\tEnableDisableControl(movetofolderrb, blockBox.checked);\r\n" +
							"\tvar movetofoldertxb = document.getElementById(\"" + txtFolder.ClientID + "\");\r\n" +
							"\tvar chkautosanitize = document.getElementById(\"" + chkAutoSanitize.ClientID + "\");\r\n" +
							"\tEnableDisableControl(chkautosanitize, blockBox.checked);\r\n" +
							"\tif (blockBox.checked)\r\n" +
							"\t\tEnableDisableControl(movetofoldertxb, movetofolderrb.checked);\r\n" +
							"\telse\r\n" +
							"\t\tEnableDisableControl(movetofoldertxb, blockBox.checked);\r\n" +
							"\t\r\n" +
							"\t\t\r\n" +
							"\tvar labels = document.getElementsByTagName(\"label\")\r\n" +
							"\tfor (i=0; i<labels.length; i++)\r\n" +
							"\t{\r\n" +
							"\t\tif ((labels[i].htmlFor == \"" + rbQuarantine.ClientID + "\") || (labels[i].htmlFor == \"" + rbDelete.ClientID + "\") || (labels[i].htmlFor == \"" + rbDelMail.ClientID + "\") || (labels[i].htmlFor == \"" + rbMoveToFolder.ClientID + "\") || (labels[i].htmlFor == \"" + chkAutoSanitize.ClientID + "\"))\r\n" +
							"\t\t\tEnableDisableControl(labels[i], blockBox.checked);\r\n" +
							"\t}\r\n" +
							"\t\t//var movetofolderlbl =\r\n" +
							"\t//alert(\"Hello\");\r\n" +
							"}\r\n" +
							"\r\n" +
							"function setLogFileEnabled()\r\n" +
							"{\r\n" +
							"\tvar logBox = document.getElementById(\"" + chkLog.ClientID + "\");\r\n" +
							"\tvar logBoxTxb = document.getElementById(\"" + txtLogFile.ClientID + "\");\r\n" +
							"\tvar logBrowseButton = document.getElementById(\"BTNBrowse\");\r\n" +
								"\tEnableDisableControl(logBoxTxb, logBox.checked);\r\n" +
							"}\r\n" +
							"\r\n" +
							"function validateInput()\r\n" +
							"{\r\n" +
								"\tif (CheckRuleName()==true && CheckLogFile()==true && CheckMoveToFolder()==true && IsRegexValid() == true)\r\n" +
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
							"\tvar LogFileCheckBox = document.getElementById(\"" + chkLog.ClientID + "\");\r\n" +
							"\tvar LogFileTextBox = document.getElementById(\"" + txtLogFile.ClientID + "\");\r\n" +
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
							"\t\talert(\"" + StringsProvider1.GetString("/QuarMode_ascx.jsPathHasInvalidCharacters") + "\");\r\n" +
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
							"\tvar FolderTextBox = document.getElementById(\"" + txtFolder.ClientID + "\");\r\n" +
							"//\talert(FolderTextBox);\r\n" +
							"\tvar MoveToFolderRB = document.getElementById(\"" + rbMoveToFolder.ClientID + "\");\r\n" +
							"//\talert(MoveToFolderRB);\r\n" +
							"\tif (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")\r\n" +
							"\t{\r\n" +
							"\t\talert(\"" + StringsProvider1.GetString("actionsMoveFolderValueError") + "\");\r\n" +
							"\t\treturn false;\r\n" +
							"\t}\r\n" +
							"   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
							"   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
							"   {                                                                           \r\n" +
							"       alert('" + StringsProvider1.GetString("actionsInvalidPathError") + "'); \r\n" +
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
			// CheckLogFile passes the path through trm and writes it back. When logging is on, it
			// rejects paths under 4 characters, or paths whose last three characters lowercased
			// are not txt or log (C:\a.LOG passes, C:\a.doc fails), or paths over 255 characters;
			// it rejects " / * ? < > | whether or not logging is on. CheckMoveToFolder, when
			// move-to-folder is chosen, requires a non-empty drive letter and colon with optional
			// backslash parts (C:\Mail passes, Mail fails), and it rejects / * ? < > | in any
			// value.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script2", script);
		}

		/// <summary>
		/// Casts obj to AdvancedRuleInfo, so any other type throws InvalidCastException. It only
		/// assigns controls and ignores tabId and postback.
		/// </summary>
		public override void InitPage(string tabId,  object obj, bool postback)
		{
			AdvancedRuleInfo info = (AdvancedRuleInfo)obj;

			chkBlock.Checked = info.isBlock;
			rbQuarantine.Checked = info.isQuarantine;
			rbDelMail.Checked = info.isDeleteEmail;
			rbMoveToFolder.Checked = info.isMoveToFolder;
			chkNotifyUser.Checked = info.isNotifyUser;
			chkNotifyManager.Checked = info.isNotifyManager;
			chkLog.Checked = info.isLogOccurrence;
			txtLogFile.Text = info.logFile;
			txtFolder.Text = info.foldername;
			chkAutoSanitize.Checked = info.isAutoSantize;
		}

		/// <summary>
		/// Writes every control value into the passed info object and returns that same instance,
		/// so the caller's object is changed in place.
		/// </summary>
		public override object SavePage(object obj)
		{
			AdvancedRuleInfo info = (AdvancedRuleInfo)obj;
			info.isBlock = chkBlock.Checked;

			info.isQuarantine = rbQuarantine.Checked;
			info.isDeleteEmail = rbDelMail.Checked;
			info.isMoveToFolder = rbMoveToFolder.Checked;
			info.isNotifyUser = chkNotifyUser.Checked;
			info.isNotifyManager = chkNotifyManager.Checked;
			info.isLogOccurrence = chkLog.Checked;
			info.logFile = txtLogFile.Text;
			info.foldername = txtFolder.Text;
			info.isAutoSantize = chkAutoSanitize.Checked;
			return info; 
		}

		/// <summary>
		/// Initialises the strings provider before the base init so the GetString calls in
		/// Page_Load see a ready provider.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			StringsProvider1.BeginInit();
			StringsProvider1.EndInit();
			base.OnInit(e);
		}
	}
}
