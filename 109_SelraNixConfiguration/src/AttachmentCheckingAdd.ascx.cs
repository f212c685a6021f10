/*
 * Builds the actions tab of an attachment-rule editor, where the user chooses whether and how a
 * matching attachment is blocked, logged and reported. InitPage copies an AttachmentRuleInfo into
 * the controls, and SavePage writes the controls back into the same object. Page_Load sets the
 * container header and footer and registers browser script. That script greys out the block
 * options while blocking is off. It also checks the log file and target folder before the form is
 * submitted.
 */
namespace SelraNix.Configuration
{
    using System;
    using System.Web.UI.WebControls;

    public class AttachmentCheckingAdd2 : TabPage
    {

        #region Controls

        /// <summary>
        /// These controls are bound from the markup. Page_Load splices their ClientID values into
        /// the script so that it finds the rendered elements.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox CHK_Block;
        protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
        protected System.Web.UI.WebControls.RadioButton RB_DelMail;
        protected System.Web.UI.WebControls.RadioButton RB_MoveToFolder;
        protected System.Web.UI.WebControls.CheckBox chkAutoSanitize;
        protected System.Web.UI.WebControls.TextBox TXB_Folder;
        protected System.Web.UI.WebControls.CheckBox CHK_Log;
        protected System.Web.UI.WebControls.TextBox TXB_LogFile;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.CheckBox CHK_NotifyUser;
        protected System.Web.UI.WebControls.CheckBox CHK_NotifyManager;
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected RadioButton RB_Delete;
        #endregion

        /// <summary>
        /// In the script, CheckLogFile trims the name with trm, then compares the last three
        /// characters in lower case with txt or log when the name is longer than three characters.
        /// With logging on, "backup.log" passes, "notes.doc" fails and "abc" fails as too short.
        /// Because no dot is required, "catalog" passes. The check for quote, slash, star, question
        /// mark, angle bracket or pipe runs even with logging off. The 254-character limit applies
        /// only with logging on.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {

            // The header label gets the localized tab title and the actions icon. The footer label
            // closes the same container.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,
                         StringsProvider1.GetString("/AttachmentCheckingAdd2_ascx.Title"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // In the script, setEnabled follows the block checkbox: it enables or disables the
            // quarantine, auto-sanitize, delete-mail and move radios and their labels. The folder
            // textbox is enabled only when blocking is on and the move radio is checked.
            // setLogFileEnabled ties the log-file textbox to the log checkbox. validateInput
            // returns true only when CheckRuleName, checkFileSize, CheckLogFile and
            // CheckMoveToFolder all return true. The && operator stops at the first failure, so at
            // most one alert appears.
            string scr = "<script type=\"text/javascript\">\r\n" +
            "function setEnabled()\r\n" +
            "{\r\n" +
			"	var blockBox = document.getElementById(\"" + CHK_Block.ClientID + "\");\r\n" +
			"	\r\n" +
			"	var quarantinerb = document.getElementById(\"" + RB_Quarantine.ClientID + "\");\r\n" +
			"	EnableDisableControl(quarantinerb, blockBox.checked);\r\n" +
			"	\r\n" +
			"	var chkautosanitize = document.getElementById(\"" + chkAutoSanitize.ClientID + "\");\r\n" +
			"	EnableDisableControl(chkautosanitize, blockBox.checked);\r\n" +
			"	\r\n" +
			"	\r\n" +
			"	var deleteemailrb = document.getElementById(\"" + RB_DelMail.ClientID + "\");\r\n" +
			"	EnableDisableControl(deleteemailrb, blockBox.checked);\r\n" +
			"	\r\n" +
			"	var movetofolderrb = document.getElementById(\"" + RB_MoveToFolder.ClientID + "\");\r\n" +
			"	EnableDisableControl(movetofolderrb, blockBox.checked);\r\n" +
			"	\r\n" +
			"	var movetofoldertxb = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
			"	if (blockBox.checked)\r\n" +
			"		EnableDisableControl(movetofoldertxb, movetofolderrb.checked);\r\n" +
			"	else\r\n" +
			"		EnableDisableControl(movetofoldertxb, blockBox.checked);\r\n" +
			"	\r\n" +
			"	\r\n" +
			"	var labels = document.getElementsByTagName(\"label\")\r\n" +
			"	for (i=0; i<labels.length; i++)\r\n" +
			"	{\r\n" +
			"		if ((labels[i].htmlFor == \"" + RB_Quarantine.ClientID + "\") || (labels[i].htmlFor == \"" + RB_Delete.ClientID + "\") || (labels[i].htmlFor == \"" + RB_DelMail.ClientID + "\") || (labels[i].htmlFor == \"" + RB_MoveToFolder.ClientID + "\")|| (labels[i].htmlFor == \"" + chkAutoSanitize.ClientID + "\"))\r\n" +
			"			EnableDisableControl(labels[i], blockBox.checked);\r\n" +
			"	}\r\n" +
			"}\r\n" +
			"\r\n" +
			"function setLogFileEnabled()\r\n" +
			"{\r\n" +
			"	var logBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
			"	var logBoxTxb = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
            "	var logBrowseButton = document.getElementById(\"BTNBrowse\");\r\n" +
            "	EnableDisableControl(logBoxTxb, logBox.checked);\r\n" +
			"}\r\n" +
			"\r\n" +
			"function validateInput()\r\n" +
			"{\r\n" +
			"	return CheckRuleName()==true && checkFileSize()==true && CheckLogFile()==true && CheckMoveToFolder()==true;\r\n" +
			"}\r\n"+
			"\r\n"+
			"function CheckLogFile()\r\n"+
			"{\r\n"+
			"	var LogFileCheckBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n"+
			"	var LogFileTextBox = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n"+
			"	var instfolder = document.getElementById(\"folderhidden\");\r\n"+
			"	LogFileTextBox.value = trm(LogFileTextBox.value);\r\n" +
            "   var isInvalidExtension = false;                                                               \r\n" +
            "    if (LogFileTextBox.value.length > 3)                                                          \r\n" +
            "    {                                                                                             \r\n" +
            "        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  \r\n" +
            "        if ((ext != 'txt') && (ext != 'log'))                                                      \r\n" +
            "            isInvalidExtension = true;                                                            \r\n" +
            "    }     \r\n" +
            "	if ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n"+
			"	{\r\n"+
			"		alert(\"" + StringsProvider1.GetString("actionsNoLogFileError") + "\");\r\n"+
			"		return false;\r\n"+
			"	}\r\n"+
			"	if (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n"+
			"	{\r\n"+
			"		alert(\"" + StringsProvider1.GetString("actionsCharactersLogFileError") + "\");\r\n"+
			"		return false;\r\n"+
			"	}\r\n"+
			"	else\r\n"+
			"	{\r\n"+
			"		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>254)\r\n"+
			"		{\r\n"+
			"			alert(\"" + StringsProvider1.GetString("actionsLongLogFileError") + "\");\r\n"+
			"			return false;\r\n"+
			"		}\r\n"+
			"		else\r\n"+
			"		{	\r\n"+
			"			return true;\r\n"+
			"		}\r\n"+
			"	}\r\n"+
			"}\r\n"+
			"\r\n" +
			"function CheckMoveToFolder()\r\n" +
            "{\r\n" +
            "	var FolderTextBox = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
            "//	alert(FolderTextBox);\r\n" +
            "	var MoveToFolderRB = document.getElementById(\"" + RB_MoveToFolder.ClientID + "\");\r\n" +
            "//	alert(MoveToFolderRB);\r\n" +
            "	if (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")\r\n" +
            "	{\r\n" +
            "		alert(\"" + StringsProvider1.GetString("actionsMoveFolderValueError") + "\");\r\n" +
            "		return false;\r\n" +
            "	}\r\n" +
            "   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
            "   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
            "   {                                                                           \r\n" +
            "       alert('" + StringsProvider1.GetString("actionsInvalidPathError").Replace("'", "\\'") + "'); \r\n" +
            "       return false;                                                           \r\n" +
            "   }                                                                           \r\n" +
            "	if (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)\r\n" +
            "	{\r\n" +
            "		alert(\"" + StringsProvider1.GetString("actionsMoveFolderCharactersError") + "\");\r\n" +
            "		return false;\r\n" +
            "	}\r\n" +
            "	else\r\n" +
            "	{\r\n" +
            "		return true;\r\n" +
            "	}\r\n" +
            "}\r\n" +            
			"</script>";

            // The script is registered under the key ac2 for this type, so it is emitted once per
            // page. Within it, CheckMoveToFolder applies two checks only while the move radio is
            // checked: the folder must not be empty, and it must start with a drive letter and
            // colon followed by optional backslash segments. For example, "C:\Quarantine" passes
            // and "Quarantine" fails. The bad-character check runs whatever the radio state.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ac2", scr);
        }
        #region   SetControls

        /// <summary>
        /// Mirrors part of setEnabled on the server. The three action radios and the folder textbox
        /// are enabled exactly when the block checkbox is checked. Unlike the script, the folder
        /// box here does not depend on the move radio.
        /// </summary>
        private void SetControls()
        {
			if (!CHK_Block.Checked)
			{
				RB_Quarantine.Enabled = false;
				RB_DelMail.Enabled = false;
				RB_MoveToFolder.Enabled = false;
				TXB_Folder.Enabled = false;
			}
			else
			{
				RB_Quarantine.Enabled = true;
				RB_DelMail.Enabled = true;
				RB_MoveToFolder.Enabled = true;
				TXB_Folder.Enabled = true;
			}
        }
        #endregion

        #region   TABPAGE setters
        /// <summary>
        /// Casting obj to AttachmentRuleInfo throws if a different type is passed. Each checkbox,
        /// radio and textbox takes the matching rule field. tabId and postback do not affect the
        /// result.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            AttachmentRuleInfo ar = (AttachmentRuleInfo)obj;

            CHK_Block.Checked		= ar.blockattachment;
            RB_Quarantine.Checked	= ar.quarantine;
            chkAutoSanitize.Checked = ar.isAutomaticSanitize;
            RB_DelMail.Checked		= ar.deleteemail;
            RB_MoveToFolder.Checked	= ar.movetofolder;
            CHK_NotifyUser.Checked	= ar.notifyuser;
            CHK_NotifyManager.Checked      = ar.notifymanager;
            CHK_Log.Checked			= ar.logoccurrence;
            TXB_LogFile.Text		= ar.logfile;
			TXB_Folder.Text			= ar.foldername;
            CHK_Log.Checked         = ar.logoccurrence;
            TXB_LogFile.Text        = ar.logfile;
        }

        /// <summary>
        /// Mutates the rule passed in and returns that same instance. Radio states are copied
        /// independently, so the rule ends up with whichever action the browser posted as checked.
        /// </summary>
        public override object SavePage(object obj)
        {
            AttachmentRuleInfo ar = (AttachmentRuleInfo)obj;

            ar.blockattachment	    = CHK_Block.Checked;
            ar.quarantine			= RB_Quarantine.Checked;
            ar.deleteemail			= RB_DelMail.Checked;
            ar.movetofolder			= RB_MoveToFolder.Checked;
            ar.notifyuser			= CHK_NotifyUser.Checked;
            ar.notifymanager		= CHK_NotifyManager.Checked;
            ar.logoccurrence		= CHK_Log.Checked;
            ar.logfile				= TXB_LogFile.Text;
			ar.foldername			= TXB_Folder.Text;
            ar.isAutomaticSanitize  = chkAutoSanitize.Checked;
            return ar;
        }
        #endregion




        #region Web Form Designer Generated Code
        /// <summary>
        /// InitializeComponent attaches Page_Load to Load before base.OnInit runs, so the handler
        /// is in place for this request's load phase.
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
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
