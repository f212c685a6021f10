/*
 * Edits a mail-handling settings record through a tabbed ASP.NET page. The record holds a chosen
 * disposition: quarantine, delete, or a set of actions such as delivering to a mailbox folder,
 * forwarding to an address, saving to a disk folder, tagging and logging. NewSenders fetches the
 * record from a remoting helper and hands it to each TabPage child of every page view through
 * InitPage. On Apply it threads a fresh record through each tab's SavePage, sends it back and
 * reloads. HeaderCheckingActions is one such tab: its Page_Load registers browser script that
 * enables and disables its controls and defines validateInput, which NewSenders binds to the Apply
 * button so that invalid input cancels the postback. Server-side Exchange capabilities reach that
 * script through two hidden fields holding "True" or "False".
 */
namespace SelraNix.Configuration {
    using System;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Configuration;
    using System.ComponentModel;
    using MailEssentials.StringsProvider;
    using MEC.Configuration.Base;
    
    
    /// <summary>
    /// Tab for the action settings. InitPage copies a HeaderCheckingObj's Actions into the controls
    /// and SavePage copies them back. Page_Load builds the client script and applies the
    /// Exchange-dependent limits on the junk and subfolder delivery options.
    /// </summary>
    public class HeaderCheckingActions : TabPage {
        
        #region Properties
        
        /// <summary>
        /// Receives the header markup that MasterClass builds in Page_Load; SuffixContainer
        /// receives the closing markup.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;

        protected global::System.Web.UI.WebControls.Label lblActionHeader;

        protected global::System.Web.UI.WebControls.RadioButton RB_Quarantine;

        protected global::System.Web.UI.WebControls.RadioButton RB_DelMail;

        protected global::System.Web.UI.WebControls.RadioButton RB_PerformActions;

        protected global::System.Web.UI.WebControls.CheckBox chkDeliverToMailbox;

        protected global::System.Web.UI.WebControls.RadioButton RB_Inbox;

        protected global::System.Web.UI.WebControls.RadioButton RB_ExchangeJunk;

        protected global::System.Web.UI.WebControls.RadioButton RB_ExchangeSub;

        /// <summary>
        /// Page_Load sets its visibility only when subfolder delivery is off; when subfolder
        /// delivery is on, the markup default stands.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lbMoveExchangeSubDisabled;

        protected global::System.Web.UI.WebControls.TextBox TXB_SubFolder;

        protected global::System.Web.UI.WebControls.CheckBox chkSendToEmail;

        protected global::System.Web.UI.WebControls.TextBox TXB_Email;

        protected global::System.Web.UI.WebControls.CheckBox chkMoveToFolder;

        protected global::System.Web.UI.WebControls.TextBox TXB_Folder;

        protected global::System.Web.UI.WebControls.CheckBox chkTagEmail;

        protected global::System.Web.UI.WebControls.TextBox TXB_Tag;

        protected global::System.Web.UI.WebControls.Label lblSpecifyTag;

        /// <summary>
        /// Items must carry the values "0", "1" and "2". Page_Load relabels them, and InitPage and
        /// SavePage map them to prepend to subject, append to subject and add header.
        /// </summary>
        protected global::System.Web.UI.WebControls.DropDownList ddlTag;

        protected global::System.Web.UI.WebControls.CheckBox chkAppendBlockReason;

        protected global::System.Web.UI.WebControls.Label lblLoggingOptionsHeader;

        protected global::System.Web.UI.WebControls.CheckBox CHK_Log;

        protected global::System.Web.UI.WebControls.TextBox TXB_LogFile;

        /// <summary>
        /// Holds "True" when the server disabled the junk-folder radio button. setEnabled reads it
        /// last, so the button stays disabled whatever the other checkboxes say.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;

        /// <summary>
        /// Same role for subfolder delivery: when it holds "True", setEnabled disables both the
        /// subfolder radio button and its text box.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;

        protected global::System.Web.UI.WebControls.Label SuffixContainer;

        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        #endregion
        
        /// <summary>
        /// Runs on every request, so the labels, the script and the Exchange limits are set again
        /// each time.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e) {
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();
            // FindByValue returns null when no item has the value, so each of these lines needs
            // the matching item in the markup.
            ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");
            // Each control is located by its ClientID, because rendered element ids differ from
            // server ids inside naming containers. setEnabled disables every action control unless
            // Perform actions is selected. It then enables each text field only when its checkbox
            // is ticked, and applies the two permanent-disable hidden fields last so the server
            // limits win. validateInput runs CheckOptions, CheckExchangeSubFolder,
            // CheckEmailAddress, CheckMoveToFolder and CheckTags only for Perform actions, turning
            // any script error into an alert and a false return. It runs CheckLogFile in every
            // case, and && stops at the first false, so the user sees one alert.
            string strscript = "<script language=\"javascript\" type=\"text/javascript\">\r\nfunction setEnabled()\r\n{\r\n" +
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
"   if (junkpermdisabled.value == 'True') \r\n" +
"       EnableDisableControl(exchangejunkrb, false); \r\n" +
"   if (subpermdisabled.value == 'True') \r\n" +
"   { \r\n" +
"       EnableDisableControl(exchangesubrb, false); \r\n" +
"       EnableDisableControl(subfoldertxt, false); \r\n" +
"   } \r\n" +
"}\r\n" +
"\r\n" +
"function validateInput()\r\n" +
"{\r\n" +
"    var PerformActionsRadioButton = document.getElementById(\"" + RB_PerformActions.ClientID + "\");\r\n" +
"    var result = true; \r\n" +
"    if (PerformActionsRadioButton.checked) { \r\n" +
"        try \r\n" +
"        { \r\n" +
"            result = result && \r\n" +
"                     CheckOptions() === true && \r\n" +
"                     CheckExchangeSubFolder() === true && \r\n" +
"                     CheckEmailAddress() === true && \r\n" +
"                     CheckMoveToFolder() === true && \r\n" +
"                     CheckTags() === true; \r\n" +
"        } \r\n" +
"        catch (err) \r\n" +
"        { \r\n" +
"            alert(err); \r\n" +
"            return false; \r\n" +
"        } \r\n" +
"    } \r\n" +
"    result = result && CheckLogFile() === true; \r\n" +
"    return result; \r\n" +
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
"        if ((ext != 'txt') && (ext != 'log'))                                                      \r\n" +
"            isInvalidExtension = true;                                                            \r\n" +
"    }     \r\n" +
"	if ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n" +
"	{\r\n" +
"		alert('" + StringsProvider1.GetString("actionsNoLogFileError") + "');\r\n" +
"		return false;\r\n" +
"	}\r\n" +
"	if (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n" +
"	{\r\n" +
"		alert('" + StringsProvider1.GetString("actionsCharactersLogFileError") + "');\r\n" +
"		return false;\r\n" +
"	}\r\n" +
"	else\r\n" +
"	{\r\n" +
"		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n" +
"		{\r\n" +
"			alert('" + StringsProvider1.GetString("actionsLongLogFileError") + "');\r\n" +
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
"		alert('" + StringsProvider1.GetString("actionsMoveFolderValueError") + "');\r\n" +
"		return false;\r\n" +
"	}\r\n" +
"   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
"   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
"   {                                                                           \r\n" +
"       alert('" + StringsProvider1.GetString("actionsInvalidPathError") + "'); \r\n" +
"       return false;                                                           \r\n" +
"   }                                                                           \r\n" +
"	if (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)\r\n" +
"	{\r\n" +
"		alert('" + StringsProvider1.GetString("actionsMoveFolderCharactersError") + "');\r\n" +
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
"       emailtxt.value = emailtxt.value.trim(); \r\n" +
"   \r\n" +
"   if (sendtoemailchk.checked)\r\n" +
"   {\r\n" +
"	    if(CheckEmailAddressMaster(emailtxt.value) == false) {\r\n" +
"		    alert('" + StringsProvider1.GetString("actionsInvalidEmail") + "');\r\n" +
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
"   var delivertomailboxchk = document.getElementById(\"" + chkDeliverToMailbox.ClientID + "\");\r\n" +
"   if (delivertomailboxchk.checked && \r\n" +
"       exchangesubrb.checked)\r\n" +
"   {\r\n" +
"	    if (trm(subfoldertxt.value) == \"\")\r\n" +
"	    {\r\n" +
"		    alert('" + StringsProvider1.GetString("actionsSubFolderEmptyError") + "');\r\n" +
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
"		    alert('" + StringsProvider1.GetString("actionsNoTagError") + "');\r\n" +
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
"		    alert('" + StringsProvider1.GetString("actionsChosenActionError") + "');\r\n" +
"		    return false;\r\n" +
"       } \r\n" +
"       if (delivertomailboxchk.checked) \r\n" +
"       { \r\n" +
"           if ((!inboxrb.checked)&&(!exchangerb.checked)&&(!exchangesubrb.checked)) \r\n" +
"           { \r\n" +
"		        alert('" + StringsProvider1.GetString("actionsChosenFolderError") + "');\r\n" +
"		        return false;\r\n" +
"           } \r\n" +
"       } \r\n" +
"   } \r\n" +
"   \r\n" +
"   return true;\r\n" +
"}\r\n" +
"</script>";
            // Registering under this tab's type and the key "cc3" makes a repeat registration a
            // no-op. CheckLogFile trims the path and, with logging on, needs at least four
            // characters ending in txt or log, so "c:\a.log" passes and "a.csv" fails. Quote,
            // slash, star, question mark, angle brackets and pipe are refused even with logging
            // off. CheckMoveToFolder needs a drive-letter path such as "C:\Spam". CheckOptions
            // needs delivery, forwarding or saving, so tagging alone is rejected, and delivery
            // also needs one folder choice.
            this.Page.ClientScript.RegisterClientScriptBlock (this.GetType(), "cc3", strscript);
            
            // Exchange capability is read from the remoting helper on each request and decides
            // which delivery options the server allows.
            MEC.Configuration.Base.IRemotingHelper clsRemotingClass = MasterClass.GetRemotingHelperInstance();
            MEC.Configuration.Base.ExchangeInfoObj objExchange = clsRemotingClass.GetExchangeInfo();

            if (objExchange.MoveToExchangeFodlerEnabled)
            {
                RB_ExchangeSub.Enabled = true;
                TXB_SubFolder.Enabled = true;
            }
            else
            {
                // When subfolder moves are off, the explanatory label is shown only if ModExch is
                // at least 4, the server is not an edge server and it is a mailbox server;
                // otherwise the label is hidden.
                bool isExchagePostR2 = (objExchange.ModExch >= 4 && !objExchange.IsEdgeServer && objExchange.IsMailboxServer);
                lbMoveExchangeSubDisabled.Visible = isExchagePostR2;
                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;
            }
            // bool.ToString gives "True" or "False", which is exactly what setEnabled compares
            // against, so the browser keeps the option disabled after the user toggles other
            // controls.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();

            // The junk-folder option is allowed only when ModExch is at least 2; with a value of 1
            // it is disabled and the hidden field below becomes "True".
            if (objExchange.ModExch >= 2)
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
        /// Copies Actions from the passed record into the controls. The object is cast to
        /// HeaderCheckingObj, so an object that is neither that type nor derived from it throws
        /// InvalidCastException. The tabId and postback arguments are not used.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            MEC.Configuration.Base.HeaderCheckingObj objTemp = (MEC.Configuration.Base.HeaderCheckingObj)obj;
            // With an ActionType that matches none of the three values, all three disposition
            // radio buttons end up unchecked.
            RB_Quarantine.Checked = (objTemp.Actions.ActionType == MEC.Configuration.Base.ActionType.Quarantine);
            RB_DelMail.Checked = (objTemp.Actions.ActionType == MEC.Configuration.Base.ActionType.Delete);
            //if 'Quarantine this email' or 'Delete email' radio buttons are checked, then the 'Perform the following actions' radio button will be unchecked, otherwise whatever value will be assigned in database
            if (RB_Quarantine.Checked || RB_DelMail.Checked)
                RB_PerformActions.Checked = false;
            else
                RB_PerformActions.Checked = (objTemp.Actions.ActionType == MEC.Configuration.Base.ActionType.PerformActions);

            this.chkDeliverToMailbox.Checked = objTemp.Actions.IsDeliverEmailToMailbox;
            // Each delivery radio button compares against the stored ActionDeliveryType, so an
            // unrecognized value leaves all three unchecked. CheckOptions then rejects that state
            // if delivery to mailbox is ticked.
            this.RB_Inbox.Checked = (objTemp.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.Inbox);
            this.RB_ExchangeJunk.Checked = (objTemp.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.Junk);
            this.RB_ExchangeSub.Checked = (objTemp.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.Subfolder);
            this.TXB_SubFolder.Text = objTemp.Actions.ExchangeMailboxSubfolder;
            this.chkSendToEmail.Checked = objTemp.Actions.IsSendToEmail;
            this.TXB_Email.Text = objTemp.Actions.SendToEmail;
            this.chkMoveToFolder.Checked = objTemp.Actions.IsSaveToSpecifiedFolder;
            this.TXB_Folder.Text = objTemp.Actions.SaveToSpecifiedFolder;
            this.chkTagEmail.Checked = objTemp.Actions.IsTagEmailWithText;
            this.TXB_Tag.Text = objTemp.Actions.TagEmailWithText;
            // An ActionTagType outside the three cases leaves the drop-down on whatever item it
            // already shows.
            switch (objTemp.Actions.ActionTagType)
            {
                case MEC.Configuration.Base.ActionTagType.PrependToSubject:
                    this.ddlTag.SelectedValue = "0";
                    break;
                case MEC.Configuration.Base.ActionTagType.AppendToSubject:
                    this.ddlTag.SelectedValue = "1";
                    break;
                case MEC.Configuration.Base.ActionTagType.AddHeader:
                    this.ddlTag.SelectedValue = "2";
                    break;
            }
            this.chkAppendBlockReason.Checked = objTemp.Actions.IsAppendBlockReasonToSubject;
            this.CHK_Log.Checked = objTemp.Actions.IsLog;
            this.TXB_LogFile.Text = objTemp.Actions.LogPath;
        }
        
        /// <summary>
        /// Writes the controls into the passed record's Actions and returns the same instance,
        /// letting the caller chain tabs through one object.
        /// </summary>
        public override object SavePage(object obj)
        {
            MEC.Configuration.Base.HeaderCheckingObj objTemp = (MEC.Configuration.Base.HeaderCheckingObj)obj;
            // The checks run in order, so if both Quarantine and Delete were checked, Delete would
            // win. When neither is checked, a stored Quarantine or Delete is kept, and any other
            // stored value becomes PerformActions.
            if (RB_Quarantine.Checked)
                objTemp.Actions.ActionType = MEC.Configuration.Base.ActionType.Quarantine;
            if (RB_DelMail.Checked)
                objTemp.Actions.ActionType = MEC.Configuration.Base.ActionType.Delete;
            if (objTemp.Actions.ActionType != MEC.Configuration.Base.ActionType.Quarantine && objTemp.Actions.ActionType != MEC.Configuration.Base.ActionType.Delete)
                objTemp.Actions.ActionType = MEC.Configuration.Base.ActionType.PerformActions;
            objTemp.Actions.IsDeliverEmailToMailbox = this.chkDeliverToMailbox.Checked;
            // With no delivery radio button checked, ActionDeliveryType keeps the value already in
            // the record.
            if (RB_Inbox.Checked)
                objTemp.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.Inbox;
            else if (RB_ExchangeJunk.Checked)
                objTemp.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.Junk;
            else if (RB_ExchangeSub.Checked)
                objTemp.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.Subfolder;
            // Text fields are saved as typed even when their checkbox is off, so the values
            // reappear when the option is ticked again.
            objTemp.Actions.ExchangeMailboxSubfolder = this.TXB_SubFolder.Text;
            objTemp.Actions.IsSendToEmail = this.chkSendToEmail.Checked;
            objTemp.Actions.SendToEmail = this.TXB_Email.Text;
            objTemp.Actions.IsSaveToSpecifiedFolder = this.chkMoveToFolder.Checked;
            objTemp.Actions.SaveToSpecifiedFolder = this.TXB_Folder.Text;
            objTemp.Actions.IsTagEmailWithText = this.chkTagEmail.Checked;
            objTemp.Actions.TagEmailWithText = this.TXB_Tag.Text;
            // A SelectedValue other than "0", "1" or "2" leaves ActionTagType unchanged.
            switch (this.ddlTag.SelectedValue)
            {
                case "0":
                    objTemp.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.PrependToSubject;
                    break;
                case "1":
                    objTemp.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.AppendToSubject;
                    break;
                case "2":
                    objTemp.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.AddHeader;
                    break;
            }
            objTemp.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            objTemp.Actions.IsLog = this.CHK_Log.Checked;
            objTemp.Actions.LogPath = this.TXB_LogFile.Text;
            return objTemp;
        }
        /// <summary>
        /// BeginInit and EndInit bracket the strings provider's initialization before Page_Load
        /// reads strings from it.
        /// </summary>
        protected override void OnInit(System.EventArgs e) {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
    }
    
    /// <summary>
    /// Page hosting the tabs. Page_Load gates editing on licensing and plugin state, and
    /// LoadSettings fans the stored record out to the tabs. SaveSettings gathers the record back
    /// from the tabs and stores it through the remoting helper.
    /// </summary>
    public class NewSenders : System.Web.UI.Page {
        
        /// <summary>
        /// Fetched in every Page_Load, because a new page instance serves each request;
        /// LoadSettings and SaveSettings depend on it being set first.
        /// </summary>
        private MEC.Configuration.Base.IRemotingHelper remoteServerClass;
        
        private const string category = "ConfigurationUI";
        
        #region Properties
        
        protected global::System.Web.UI.WebControls.Label expiry_label;

        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;

        protected global::System.Web.UI.WebControls.Button btnApply;
        
        protected global::System.Web.UI.WebControls.Button btnCancel;
        
        /// <summary>
        /// Made visible after a successful Apply, showing the saved message.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblError;
        
        protected global::System.Web.UI.WebControls.Panel PN_Space;
        
        protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;
        
        protected global::Telerik.Web.UI.RadPageView PageView1;

        protected global::Telerik.Web.UI.RadPageView Pageview2;

        protected global::Telerik.Web.UI.RadPageView Pageview3;

        /// <summary>
        /// Its Enabled flag doubles as the edit gate: Page_Load clears it for license or plugin
        /// problems, and BTNApply_Click refuses to save while it is false.
        /// </summary>
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        #endregion
        
        /// <summary>
        /// The license check both decides whether editing is allowed and may fill in a message. The
        /// message is shown whenever it is non-empty, even if the license check passes.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            String strMessage = "";
            if (!MasterClass.GetPageLicenseInfo(ref strMessage, FeatureType.AntiSpamOnly, StringsProvider1))
                RadMultiPage1.Enabled = false;
            if (strMessage.Length > 0)
            {
                this.expiry_label.Text = strMessage;
                this.expiry_label.Visible = true;
            }
            
            // Must run before LoadSettings, which calls the helper.
            remoteServerClass = MasterClass.GetRemotingHelperInstance();
            if (!this.Page.IsPostBack)
            {
                // The onclick returns the result of validateInput, which the actions tab's
                // registered script defines, so a false result stops the postback. Settings load
                // only on the first request; later requests keep the posted control values.
                this.btnApply.Attributes.Add("onclick", "return(validateInput());");
                this.LoadSettings();
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }
            // Tab captions are set on every request and need tabs with the values General,
            // Exceptions and Actions.
            RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/NewSender_aspx.GeneralTab");
            RadTabStrip1.Tabs.FindTabByValue("Exceptions").Text = StringsProvider1.GetString("/NewSender_aspx.ExceptionsTab");
            RadTabStrip1.Tabs.FindTabByValue("Actions").Text = StringsProvider1.GetString("/NewSender_aspx.ActionsTab");
            // The plugin check is skipped when the license already disabled editing, so its
            // message never replaces the license message.
            if (RadMultiPage1.Enabled)
            {
                bool result = MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntiSpamOnly);
                if (!result)
                {
                    RadMultiPage1.Enabled = result;
                    this.expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    this.expiry_label.Visible = true;
                }
            }
        }
        /// <summary>
        /// Only controls that are direct children of a page view and derive from TabPage receive
        /// the record; nested tabs are not reached. A null record from the server leaves the
        /// controls as they are.
        /// </summary>
        private void LoadSettings()
        {
            MEC.Configuration.Base.NewSendersObj objTemp = remoteServerClass.GetNewSendersInfo();
            if (objTemp != null)
            {
                foreach (Telerik.Web.UI.RadPageView objView in this.RadTabStrip1.MultiPage.PageViews)
                {
                    //iterate over pageview controls to initialize them
                    for (int i = 0; i < objView.Controls.Count; i++)
                    {
                        System.Web.UI.Control objControl = objView.Controls[i];
                        if (objControl is TabPage)
                        {
                            TabPage objTabControl = (TabPage)objControl;
                            // The tab id is passed empty, and the postback flag reflects the
                            // current request.
                            objTabControl.InitPage("", objTemp, this.Page.IsPostBack);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a new record and passes it through each tab's SavePage in page-view order, each
        /// tab receiving what the previous one returned. Fields that no tab sets keep their
        /// defaults in the new record.
        /// </summary>
        private void SaveSettings()
        {
            MEC.Configuration.Base.NewSendersObj objTemp = new MEC.Configuration.Base.NewSendersObj();
            //iterate over all pageviews
            foreach (Telerik.Web.UI.RadPageView objView in this.RadTabStrip1.MultiPage.PageViews)
            {
                //iterate over pageview controls to collect their settings
                for (int i = 0; i < objView.Controls.Count; i++)
                {
                    System.Web.UI.Control objControl = objView.Controls[i];
                    if (objControl is TabPage)
                    {
                        TabPage objTabControl = (TabPage)objControl;
                        objTemp = (MEC.Configuration.Base.NewSendersObj)objTabControl.SavePage(objTemp);
                    }
                }
            }
            // After storing, the settings are reloaded so the controls show what the server now
            // returns.
            remoteServerClass.SetNewSendersInfo(objTemp);
            this.LoadSettings();
        }
        
        
        /// <summary>
        /// Returns without saving while the multipage is disabled, so Apply does nothing while
        /// editing is off.
        /// </summary>
        private void BTNApply_Click(object sender, System.EventArgs e) {
            if (!RadMultiPage1.Enabled)
                return;
            this.SaveSettings();
            this.lblError.Visible = true;
            this.lblError.Text = this.StringsProvider1.GetString("settingsSaved");
        }
        
        /// <summary>
        /// Discards edits by reloading the stored record into every tab.
        /// </summary>
        private void BTNCancel_Click(object sender, System.EventArgs e) {
            LoadSettings();
        }
        
        #region Web Form Designer generated code
        /// <summary>
        /// Wiring happens during Init, before the Load event, so Page_Load and the button handlers
        /// are attached in time for this request.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.btnApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.btnCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
        
    }
    
}
