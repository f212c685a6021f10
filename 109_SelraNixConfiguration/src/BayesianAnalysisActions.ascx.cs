/*
 * Binds the action and logging settings of a Bayesian analysis object to a tab of web controls.
 * InitPage copies the stored Actions values into the controls, and SavePage writes them back into
 * the same object, so both methods must map each setting the same way. Page_Load localizes the tag
 * list and registers a browser script that enables dependent controls and validates input before
 * submit. It also asks the remote helper for Exchange capabilities, which decide which delivery
 * folders are offered. That result reaches the script through two hidden fields, so the script
 * turns those options off again after its own enabling pass.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration {
    /// <summary>
    /// InitPage and SavePage both cast their argument to BayesianAnalysisObj, so passing any other
    /// object type throws InvalidCastException.
    /// </summary>
    public class BayesianAnalysisActions :TabPage {
        protected Label PrefixContainer;
        protected Label lblActionHeader;
        protected RadioButton RB_Quarantine;
        protected RadioButton RB_DelMail;
        protected RadioButton RB_PerformActions;
        protected CheckBox chkDeliverToMailbox;
        protected RadioButton RB_Inbox;
        protected RadioButton RB_ExchangeJunk;
        protected RadioButton RB_ExchangeSub;
        protected Label lbMoveExchangeSubDisabled;
        protected TextBox TXB_SubFolder;
        protected CheckBox chkSendToEmail;
        protected TextBox TXB_Email;
        protected CheckBox chkMoveToFolder;
        protected TextBox TXB_Folder;
        protected CheckBox chkTagEmail;
        protected TextBox TXB_Tag;
        protected Label lblSpecifyTag;
        protected DropDownList ddlTag;
        protected CheckBox chkAppendBlockReason;
        protected Label lblLoggingOptionsHeader;
        protected CheckBox CHK_Log;
        protected TextBox TXB_LogFile;
        /// <summary>
        /// Page_Load sets this field with bool.ToString, which gives "True" or "False". The browser
        /// script compares it with 'True' to keep the junk-folder radio disabled, whatever state
        /// the other checkboxes would give it.
        /// </summary>
        protected HiddenField hfJunkEmailPermanentlyDisabled;
        /// <summary>
        /// Page_Load sets this field in the same way. When it holds "True", the script disables
        /// both the subfolder radio and the subfolder text box.
        /// </summary>
        protected HiddenField hfSubFolderPermanentlyDisabled;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs on every request, postbacks included, before postback event handlers. The tag
        /// texts, the script and the Exchange-dependent control states are therefore rebuilt each
        /// time.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e) {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            
            // FindByValue returns null when no item has the given value. The list must already
            // hold items valued 0, 1 and 2, or these lines throw NullReferenceException. The same
            // three values are mapped to ActionTagType in InitPage and SavePage.
            ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");

            // The script is built as a string so that each control's generated ClientID and each
            // localized message can be embedded. In setEnabled, with custom actions unselected,
            // every action control is disabled and the element with id rowInfo is hidden. With
            // custom actions selected, the folder radios follow the deliver checkbox, the
            // subfolder box also needs its radio, and each text box or tag list follows its own
            // checkbox. The log box follows its checkbox in every case. The hidden-field tests run
            // last, so they override everything before them.
            String strJS = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                "function setEnabled()\r\n" +
                "{\r\n" +
                "	var quarantinerb = document.getElementById(\"" + RB_Quarantine.ClientID + "\");\r\n" +
                "	var deleteemailrb = document.getElementById(\"" + RB_DelMail.ClientID + "\");\r\n" +
                "   var performactionsrb = document.getElementById(\"" + RB_PerformActions.ClientID + "\");\r\n" +
                "   var delivertomailboxchk = document.getElementById(\"" + chkDeliverToMailbox.ClientID + "\");\r\n" +
                "   var inboxrb = document.getElementById(\"" + RB_Inbox.ClientID + "\");\r\n" +
                "   var exchangejunkrb = document.getElementById(\"" + RB_ExchangeJunk.ClientID + "\");\r\n" +
                "   var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");\r\n" +
                "   var subfoldertxt = document.getElementById(\"" + TXB_SubFolder.ClientID + "\");\r\n" +
                "   var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");\r\n" +
                "   var emailtxt = document.getElementById(\"" + TXB_Email.ClientID + "\");\r\n" +
                "   var movetofolderchk = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");\r\n" +
                "   var foldertxt = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
                "   var tagemailchk = document.getElementById(\"" + chkTagEmail.ClientID + "\");\r\n" +
                "   var tagtxt = document.getElementById(\"" + TXB_Tag.ClientID + "\");\r\n" +
                "   var tagddl = document.getElementById(\"" + ddlTag.ClientID + "\");\r\n" +
                "   var logchk = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
                "   var logtxt = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
                "   var blockreasonchk = document.getElementById(\"" + chkAppendBlockReason.ClientID + "\");\r\n" +
                "   var mteNotice = document.getElementById('rowInfo');\r\n" +
                "   var junkpermdisabled = document.getElementById(\"" + hfJunkEmailPermanentlyDisabled.ClientID + "\");\r\n" +
                "   var subpermdisabled = document.getElementById(\"" + hfSubFolderPermanentlyDisabled.ClientID + "\");\r\n" +
                "   if(!performactionsrb.checked)\r\n" +
                "   {\r\n" +
                "       EnableDisableControl(delivertomailboxchk, false);\r\n" +
                "       EnableDisableControl(inboxrb, false);\r\n" +
                "       EnableDisableControl(exchangejunkrb, false);\r\n" +
                "       EnableDisableControl(exchangesubrb, false);\r\n" +
                "       EnableDisableControl(subfoldertxt, false);\r\n" +
                "       EnableDisableControl(sendtoemailchk, false);\r\n" +
                "       EnableDisableControl(emailtxt, false);\r\n" +
                "       EnableDisableControl(movetofolderchk, false);\r\n" +
                "       EnableDisableControl(foldertxt, false);\r\n" +
                "       EnableDisableControl(tagemailchk, false);\r\n" +
                "       EnableDisableControl(tagtxt, false);\r\n" +
                "       EnableDisableControl(tagddl, false);\r\n" +
                "       EnableDisableControl(blockreasonchk, false);\r\n" +
                "       mteNotice.style.display = 'none';\r\n" +
                "   }\r\n" +
                "   else\r\n" +
                "   {\r\n" +
                "       mteNotice.style.display = 'block';\r\n" +
                "       EnableDisableControl(delivertomailboxchk, true);\r\n" +
                "       if (!delivertomailboxchk.checked)    \r\n" +
                "       {    \r\n" +
                "           EnableDisableControl(inboxrb, false); \r\n" +
                "           EnableDisableControl(exchangejunkrb, false); \r\n" +
                "           EnableDisableControl(exchangesubrb, false); \r\n" +
                "           EnableDisableControl(subfoldertxt, false); \r\n" +
                "       }    \r\n" +
                "       else \r\n" +
                "       { \r\n" +
                "           EnableDisableControl(inboxrb, true); \r\n" +
                "           EnableDisableControl(exchangejunkrb, true); \r\n" +
                "           EnableDisableControl(exchangesubrb, true); \r\n" +
                "           EnableDisableControl(subfoldertxt, exchangesubrb.checked); \r\n" +
                "       } \r\n" +
                "       EnableDisableControl(sendtoemailchk, true); \r\n" +
                "       EnableDisableControl(emailtxt, true); \r\n" +
                "       EnableDisableControl(movetofolderchk, true); \r\n" +
                "       EnableDisableControl(foldertxt, true); \r\n" +
                "       EnableDisableControl(tagemailchk, true); \r\n" +
                "       EnableDisableControl(tagtxt, true); \r\n" +
                "       EnableDisableControl(tagddl, true); \r\n" +
                "       EnableDisableControl(blockreasonchk, true); \r\n" +
                "       EnableDisableControl(emailtxt, sendtoemailchk.checked); \r\n" +
                "       EnableDisableControl(foldertxt, movetofolderchk.checked); \r\n" +
                "       EnableDisableControl(tagtxt, tagemailchk.checked); \r\n" +
                "       EnableDisableControl(tagddl, tagemailchk.checked); \r\n" +
                "   }\r\n" +
                "   EnableDisableControl(logtxt, logchk.checked); \r\n" +
                "   if (junkpermdisabled.value == \'True\') \r\n" +
                "       EnableDisableControl(exchangejunkrb, false); \r\n" +
                "   if (subpermdisabled.value == \'True\') \r\n" +
                "   { \r\n" +
                "       EnableDisableControl(exchangesubrb, false); \r\n" +
                "       EnableDisableControl(subfoldertxt, false); \r\n" +
                "   } \r\n" +
                "}\r\n" +
                "\r\n" +
                "function validateInput()\r\n" +
                "{\r\n" +
                "   try \r\n" +
                "   { \r\n" +
                "	    if (CheckLogFile()==true && CheckMoveToFolder()==true && CheckEmailAddress()==true && CheckExchangeSubFolder()==true && CheckOptions()==true && CheckTags()==true)\r\n" +
                "	    {\r\n" +
                "		    return true;\r\n" +
                "	    }\r\n" +
                "	    else\r\n" +
                "	    {\r\n" +
                "		    return false;\r\n" +
                "	    }\r\n" +
                "   } \r\n" +
                "   catch(err)\r\n" +
                "   {\r\n" +
                "       alert(err);   }\r\n" +
                "   \r\n" +
                "}\r\n" +
                "\r\n" +
                "function CheckLogFile()\r\n" +
                "{\r\n" +
                "	var LogFileCheckBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
                "	var LogFileTextBox = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
                "	var instfolder = document.getElementById(\"folderhidden\");\r\n" +
                "	LogFileTextBox.value = trm(LogFileTextBox.value);\r\n" +
                "   var isInvalidExtension = false;                                                               \r\n" +
                "    if (LogFileTextBox.value.length > 3)                                                          \r\n" +
                "    {                                                                                             \r\n" +
                "        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  \r\n" +
                "        if ((ext != \'txt\') && (ext != \'log\'))                                                      \r\n" +
                "            isInvalidExtension = true;                                                            \r\n" +
                "    }     \r\n" +
                "	if ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n" +
                "	{\r\n" +
                "		alert(\'" + StringsProvider1.GetString("actionsNoLogFileError") + "\');\r\n" +
                "		return false;\r\n" +
                "	}\r\n" +
                "	if (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n" +
                "	{\r\n" +
                "		alert(\'" + StringsProvider1.GetString("actionsCharactersLogFileError") + "\');\r\n" +
                "		return false;\r\n" +
                "	}\r\n" +
                "	else\r\n" +
                "	{\r\n" +
                "		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n" +
                "		{\r\n" +
                "			alert(\'" + StringsProvider1.GetString("actionsLongLogFileError") + "\');\r\n" +
                "			return false;\r\n" +
                "		}\r\n" +
                "		else\r\n" +
                "		{	\r\n" +
                "			return true;\r\n" +
                "		}\r\n" +
                "	}\r\n" +
                "}\r\n" +
                "\r\n" +
                "function CheckMoveToFolder()\r\n" +
                "{\r\n" +
                "	var FolderTextBox = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
                "	var MoveToFolderRB = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");\r\n" +
                "	if (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")\r\n" +
                "	{\r\n" +
                "		alert(\'" + StringsProvider1.GetString("actionsMoveFolderValueError") + "\');\r\n" +
                "		return false;\r\n" +
                "	}\r\n" +
                "   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
                "   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
                "   {                                                                           \r\n" +
                "       alert(\'" + StringsProvider1.GetString("actionsInvalidPathError") + "\'); \r\n" +
                "       return false;                                                           \r\n" +
                "   }                                                                           \r\n" +
                "	if (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)\r\n" +
                "	{\r\n" +
                "		alert(\'" + StringsProvider1.GetString("actionsMoveFolderCharactersError") + "\');\r\n" +
                "		return false;\r\n" +
                "	}\r\n" +
                "	else\r\n" +
                "	{\r\n" +
                "		return true;\r\n" +
                "	}\r\n" +
                "}\r\n" +
                "\r\n" +
                "function CheckEmailAddress()\r\n" +
                "{\r\n" +
                "   var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");\r\n" +
                "   var emailtxt = document.getElementById(\"" + TXB_Email.ClientID + "\");\r\n" +
                "   emailtxt.value = emailtxt.value.trim(); \r\n" +
                "   \r\n" +
                "   if (sendtoemailchk.checked)\r\n" +
                "   {\r\n" +
                "	    if(CheckEmailAddressMaster(emailtxt.value) == false) {\r\n" +
                "		    alert(\'" + StringsProvider1.GetString("actionsInvalidEmail") + "\');\r\n" +
                "	        return false;\r\n" +
                "	    }\r\n" +
                "   }\r\n" +
                "	return true;\r\n" +
                "}\r\n" +
                "\r\n" +
                "function CheckExchangeSubFolder()\r\n" +
                "{\r\n" +
                "   var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");\r\n" +
                "   var subfoldertxt = document.getElementById(\"" + TXB_SubFolder.ClientID + "\");\r\n" +
                "   if (exchangesubrb.checked)\r\n" +
                "   {\r\n" +
                "	    if (trm(subfoldertxt.value) == \"\")\r\n" +
                "	    {\r\n" +
                "		    alert(\'" + StringsProvider1.GetString("actionsSubFolderEmptyError") + "\');\r\n" +
                "		    return false;\r\n" +
                "	    }\r\n" +
                "   }\r\n" +
                "   return true;\r\n" +
                "}\r\n" +
                "\r\n" +
                "function CheckTags()\r\n" +
                "{\r\n" +
                "   var chkTagEmail = document.getElementById(\"" + chkTagEmail.ClientID + "\");\r\n" +
                "   var TXB_Tag = document.getElementById(\"" + TXB_Tag.ClientID + "\");\r\n" +
                "   if (chkTagEmail.checked)\r\n" +
                "   {\r\n" +
                "	    if (trm(TXB_Tag.value) == \"\")\r\n" +
                "	    {\r\n" +
                "		    alert(\'" + StringsProvider1.GetString("actionsNoTagError") + "\');\r\n" +
                "		    return false;\r\n" +
                "	    }\r\n" +
                "   }\r\n" +
                "   return true;\r\n" +
                "}\r\n" +
                "function CheckOptions()\r\n" +
                "{\r\n" +
                "   var performactionsrb = document.getElementById(\"" + RB_PerformActions.ClientID + "\");\r\n" +
                "   var delivertomailboxchk = document.getElementById(\"" + chkDeliverToMailbox.ClientID + "\");\r\n" +
                "   var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");\r\n" +
                "   var movetofolderchk = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");\r\n" +
                "   var tagemailchk = document.getElementById(\"" + chkTagEmail.ClientID + "\");\r\n" +
                "   var appendblockreasonchk = document.getElementById(\"" + chkAppendBlockReason.ClientID + "\");\r\n" +
                "   var inboxrb = document.getElementById(\"" + RB_Inbox.ClientID + "\");\r\n" +
                "   var exchangerb = document.getElementById(\"" + RB_ExchangeJunk.ClientID + "\");\r\n" +
                "   var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");\r\n" +
                "   \r\n" +
                "   if (performactionsrb.checked) \r\n" +
                "   { \r\n" +
                "       \r\n" +
                "       if ((!delivertomailboxchk.checked)&&(!sendtoemailchk.checked)&&(!movetofolderchk.checked)) \r\n" +
                "       { \r\n" +
                "		    alert(\'" + StringsProvider1.GetString("actionsChosenActionError") + "\');\r\n" +
                "		    return false;\r\n" +
                "       } \r\n" +
                "       if (delivertomailboxchk.checked) \r\n" +
                "       { \r\n" +
                "           if ((!inboxrb.checked)&&(!exchangerb.checked)&&(!exchangesubrb.checked)) \r\n" +
                "           { \r\n" +
                "		        alert(\'" + StringsProvider1.GetString("actionsChosenFolderError") + "\');\r\n" +
                "		        return false;\r\n" +
                "           } \r\n" +
                "       } \r\n" +
                "   } \r\n" +
                "   \r\n" +
                "   return true;\r\n" +
                "}\r\n" +
                "</script>";


            // validateInput runs its six checks left to right with &&, so the first failure shows
            // one alert and skips the rest. With logging on, CheckLogFile needs at least four
            // characters whose last three are txt or log in any case, and no more than 255; for
            // example, C:\Logs\bayes.LOG passes and a.doc fails. CheckMoveToFolder needs a
            // drive-letter path: C:\Spam matches its regex and \\server\share does not. Under
            // custom actions, CheckOptions needs delivery, forwarding or moving, because tagging
            // alone does not count. The block is keyed on this type plus "cc3".
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"cc3", strJS);

            // A helper instance is fetched on each request. GetExchangeInfo supplies the flags and
            // the ModExch value that decide which Exchange delivery folders can be chosen.
            IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj exchange_info = rh.GetExchangeInfo();

            // The subfolder radio and its text box are enabled only when the Exchange info reports
            // that moving to an Exchange folder is available.
            if (exchange_info.MoveToExchangeFodlerEnabled)
            {
                RB_ExchangeSub.Enabled = true;
                TXB_SubFolder.Enabled = true;
            }
            else
            {
                // The explanatory label needs all three conditions together. For example, ModExch
                // 4 on a mailbox server that is not an edge server shows it, while ModExch 3 or an
                // edge server hides it. Both subfolder controls are disabled either way.
                bool exchange_recommendation = exchange_info.ModExch >= 4 && !exchange_info.IsEdgeServer && exchange_info.IsMailboxServer;

                lbMoveExchangeSubDisabled.Visible = exchange_recommendation;
                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;
            }

            // setEnabled turns the subfolder radio on whenever delivery to the mailbox is checked.
            // Its final check on this value, which is "True" when the radio is disabled here,
            // turns the radio and the subfolder box back off.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();

            // The Exchange junk-folder radio is offered only when ModExch is 2 or more. For
            // example, a value of 1 disables it and stores "True" in its hidden field for the
            // script.
            if (exchange_info.ModExch >= 2)
            {
                RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();
        }

        /// <summary>
        /// The radio states come from ActionType. Quarantine or Delete checks its own button and
        /// clears PerformActions. Otherwise PerformActions is checked only for
        /// PerformCustomActions, so any other ActionType leaves all three radios unchecked.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback) {
            BayesianAnalysisObj myObj = (BayesianAnalysisObj)obj;

            RB_Quarantine.Checked = myObj.Actions.ActionType == ActionType.Quarantine ? true : false;
            RB_DelMail.Checked = myObj.Actions.ActionType == ActionType.Delete ? true : false;
            if ((RB_Quarantine.Checked == true) || (RB_DelMail.Checked == true))
                RB_PerformActions.Checked = false;
            else
                RB_PerformActions.Checked = myObj.Actions.ActionType == ActionType.PerformCustomActions ? true : false;

            chkDeliverToMailbox.Checked = myObj.Actions.IsDeliverEmailToMailbox;
            // Each delivery radio compares ActionDeliveryType with a different value. Exactly one
            // is checked for Inbox, JunkFolder or SubFolder, and none for any other value.
            RB_Inbox.Checked = myObj.Actions.ActionDeliveryType == ActionDeliveryType.Inbox ? true : false;
            RB_ExchangeJunk.Checked = myObj.Actions.ActionDeliveryType == ActionDeliveryType.JunkFolder ? true : false;
            RB_ExchangeSub.Checked = myObj.Actions.ActionDeliveryType == ActionDeliveryType.SubFolder ? true : false;
            TXB_SubFolder.Text = myObj.Actions.ExchangeMailboxSubfolder;

            chkSendToEmail.Checked = myObj.Actions.IsSendToEmail;
            TXB_Email.Text = myObj.Actions.SendToEmail;

            chkMoveToFolder.Checked = myObj.Actions.IsSaveToSpecifiedFolder;
            TXB_Folder.Text = myObj.Actions.SaveToSpecifiedFolder;

            chkTagEmail.Checked = myObj.Actions.IsTagEmailWithText;
            TXB_Tag.Text = myObj.Actions.TagEmailWithText;
            // An ActionTagType outside these three cases leaves the list's current selection
            // unchanged.
            switch (myObj.Actions.ActionTagType) {
                case ActionTagType.PrependSubject:
                    ddlTag.SelectedValue = "0";
                    break;
                case ActionTagType.AppendSubject:
                    ddlTag.SelectedValue = "1";
                    break;
                case ActionTagType.Header:
                    ddlTag.SelectedValue = "2";
                    break;
            }

            // The block-reason and log settings load independently of the action radios. The
            // browser script then enables the log path box only while CHK_Log is checked.
            chkAppendBlockReason.Checked = myObj.Actions.IsAppendBlockReasonToSubject;

            CHK_Log.Checked = myObj.Actions.IsLog;
            TXB_LogFile.Text = myObj.Actions.LogPath;
        }

        /// <summary>
        /// Writes the control values into the object passed in and returns that same object.
        /// ActionType becomes PerformCustomActions whenever neither Quarantine nor Delete is
        /// checked, including when no radio is checked. If both were checked, the later Delete
        /// assignment would win.
        /// </summary>
        public override object SavePage(object obj) {
            BayesianAnalysisObj myObj = (BayesianAnalysisObj)obj;

            if (RB_Quarantine.Checked == true)
                myObj.Actions.ActionType = ActionType.Quarantine;
            if (RB_DelMail.Checked == true)
                myObj.Actions.ActionType = ActionType.Delete;
            if ((RB_Quarantine.Checked == false) && (RB_DelMail.Checked == false))
                myObj.Actions.ActionType = ActionType.PerformCustomActions;

            myObj.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;
            // Inbox, junk folder and subfolder are tested in that order, and the first checked
            // radio wins. When none is checked, the object keeps its previous ActionDeliveryType.
            if (RB_Inbox.Checked == true)
                myObj.Actions.ActionDeliveryType = ActionDeliveryType.Inbox;
            else
                if (RB_ExchangeJunk.Checked == true)
                    myObj.Actions.ActionDeliveryType = ActionDeliveryType.JunkFolder;
                else
                    if (RB_ExchangeSub.Checked == true)
                        myObj.Actions.ActionDeliveryType = ActionDeliveryType.SubFolder;

            // Text values are saved even when their checkbox or radio is off. An entered
            // subfolder, address, folder, tag or log path therefore survives being switched off
            // and on again.
            myObj.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;

            myObj.Actions.IsSendToEmail = chkSendToEmail.Checked;
            myObj.Actions.SendToEmail = TXB_Email.Text;

            myObj.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            myObj.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;

            myObj.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            myObj.Actions.TagEmailWithText = TXB_Tag.Text;
            // A selected value other than 0, 1 or 2 leaves ActionTagType unchanged.
            switch (ddlTag.SelectedValue) {
                case "0":
                    myObj.Actions.ActionTagType = ActionTagType.PrependSubject;
                    break;
                case "1":
                    myObj.Actions.ActionTagType = ActionTagType.AppendSubject;
                    break;
                case "2":
                    myObj.Actions.ActionTagType = ActionTagType.Header;
                    break;
            }

            myObj.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;

            myObj.Actions.IsLog = CHK_Log.Checked;
            myObj.Actions.LogPath = TXB_LogFile.Text;

            return myObj;
        }

        #region Web Form Designer generated code
        /// <summary>
        /// After base initialization, StringsProvider1 is taken through ISupportInitialize
        /// BeginInit and then EndInit. This happens before Page_Load reads localized strings from
        /// it.
        /// </summary>
        override protected void OnInit(EventArgs e) {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion
    }
}
