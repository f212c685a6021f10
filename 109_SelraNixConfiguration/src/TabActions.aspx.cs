/*
 * Edits the actions applied to messages caught by a content check: quarantine, delete, or a set of
 * actions (deliver to a mailbox folder, send to an address, move to a disk folder, tag, append the
 * block reason), plus logging. InitPage copies the Actions of a SpamContentCheckingObj into the
 * controls. SavePage copies the controls back onto that same object and returns it. Page_Load
 * localizes texts and registers client script that enables dependent controls and validates input.
 * It also queries Exchange information to disable delivery options and passes those disables to
 * the script through two hidden fields.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelraNix.Configuration
{
	/// <summary>
	/// Tab page whose state lives only in its controls, exposed as protected fields, between the
	/// InitPage and SavePage calls.
	/// </summary>
	public class ASKeywordCheckingActions : TabPage
	{
		/// <summary>
		/// Receives the header markup built in Page_Load; SuffixContainer holds the matching lower
		/// markup.
		/// </summary>
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Label lblActionHeader;
		/// <summary>
		/// Together with RB_DelMail and RB_PerformActions this forms the top-level action choice;
		/// SavePage treats anything other than quarantine or delete as perform actions.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
		protected System.Web.UI.WebControls.RadioButton RB_DelMail;
		/// <summary>
		/// In the client script, checking this shows the element with id rowInfo and enables the
		/// sub-options; clearing it hides that element and disables every sub-option. CheckOptions
		/// then requires at least one of deliver, send or move to be checked, so tagging or
		/// appending the block reason alone fails validation.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButton RB_PerformActions;
		/// <summary>
		/// When checked, CheckOptions requires one of RB_Inbox, RB_ExchangeJunk or RB_ExchangeSub
		/// to be selected before submit; the three radios are enabled on the client only while this
		/// box is checked.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox chkDeliverToMailbox;
		protected System.Web.UI.WebControls.RadioButton RB_Inbox;
		protected System.Web.UI.WebControls.RadioButton RB_ExchangeJunk;
		protected System.Web.UI.WebControls.RadioButton RB_ExchangeSub;
		/// <summary>
		/// Made visible only under the Exchange conditions tested in Page_Load when the subfolder
		/// option is unavailable.
		/// </summary>
		protected System.Web.UI.WebControls.Label lbMoveExchangeSubDisabled;
		/// <summary>
		/// Enabled on the client only while RB_ExchangeSub is checked. CheckExchangeSubFolder
		/// rejects a blank value (after trm) whenever that radio is checked.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TXB_SubFolder;
		protected System.Web.UI.WebControls.CheckBox chkSendToEmail;
		/// <summary>
		/// The script trims this value in place, and calls CheckEmailAddressMaster on it only when
		/// chkSendToEmail is checked.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TXB_Email;
		protected System.Web.UI.WebControls.CheckBox chkMoveToFolder;
		/// <summary>
		/// When chkMoveToFolder is checked, the script requires a drive-letter path matching its
		/// regular expression. For example, C:\Spam passes, while a bare Spam or a path starting
		/// with two backslashes fails. The characters / * ? &lt; &gt; | are rejected even when the
		/// box is unchecked.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TXB_Folder;
		/// <summary>
		/// Drives both TXB_Tag and ddlTag on the client: both are enabled only while this box is
		/// checked.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox chkTagEmail;
		/// <summary>
		/// Must be non-blank after trm when chkTagEmail is checked.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TXB_Tag;
		protected System.Web.UI.WebControls.Label lblSpecifyTag;
		/// <summary>
		/// Items must carry the values "0", "1" and "2". Page_Load looks them up by value, and
		/// InitPage and SavePage map them to Prepend, Append and TagHeader.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList ddlTag;
		/// <summary>
		/// Enabled only while RB_PerformActions is checked, and it does not count toward the
		/// one-action rule in CheckOptions.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox chkAppendBlockReason;
		protected System.Web.UI.WebControls.Label lblLoggingOptionsHeader;
		/// <summary>
		/// TXB_LogFile follows this box on the client whatever action is chosen.
		/// </summary>
		protected System.Web.UI.WebControls.CheckBox CHK_Log;
		/// <summary>
		/// The script trims the value. When it is longer than 3 characters, it compares only the
		/// last three letters, case-insensitively, with txt and log: backup.LOG passes, spam.doc
		/// fails. The characters " / * ? &lt; &gt; | are rejected even when CHK_Log is unchecked.
		/// The minimum of 4 characters and the 255-character limit apply only when it is checked.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TXB_LogFile;
		/// <summary>
		/// Holds "True" or "False" from Boolean.ToString. The script compares against 'True', so
		/// the casing must stay as Boolean.ToString produces it.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;
		/// <summary>
		/// Same role for the subfolder radio and text box. setEnabled applies both hidden fields
		/// last, so they override any enabling done earlier in that function.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		/// <summary>
		/// Source of every localized string on this tab, including the alert messages baked into
		/// the client script.
		/// </summary>
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		
		// load
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The label text receives the header string returned for this page, built from the
			// localized heading and the actions image path.
			PrefixContainer.Text=MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
			SuffixContainer.Text=MasterClass.getLowContainerHeader();

			// FindByValue returns null when no item has the value, so a dropdown missing item "0",
			// "1" or "2" makes these lines throw a NullReferenceException.
			ddlTag.Items.FindByValue("0").Text=StringsProvider1.GetString("actionsPrependSubject");
			ddlTag.Items.FindByValue("1").Text=StringsProvider1.GetString("actionsAppendSubject");
			ddlTag.Items.FindByValue("2").Text=StringsProvider1.GetString("actionsTagHead");

			// the Javascript for this tabpage
			string src="<script language=\"javascript\" type=\"text/javascript\">\r\n"+
				"function setEnabled()\r\n"+
				"{\r\n"+
				"	var quarantinerb = document.getElementById(\""+RB_Quarantine.ClientID+"\");\r\n"+
				"	var deleteemailrb = document.getElementById(\""+RB_DelMail.ClientID+"\");\r\n"+
                " var performactionsrb = document.getElementById(\"" + RB_PerformActions.ClientID + "\");\r\n" +
                " var delivertomailboxchk = document.getElementById(\"" + chkDeliverToMailbox.ClientID + "\");\r\n" +
                " var inboxrb = document.getElementById(\"" + RB_Inbox.ClientID + "\");\r\n" +
                " var exchangejunkrb = document.getElementById(\"" + RB_ExchangeJunk.ClientID + "\");\r\n" +
                " var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");\r\n" +
                " var subfoldertxt = document.getElementById(\"" + TXB_SubFolder.ClientID + "\");\r\n" +
                " var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");\r\n" +
                " var emailtxt = document.getElementById(\"" + TXB_Email.ClientID + "\");\r\n" +
                " var movetofolderchk = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");\r\n" +
                " var foldertxt = document.getElementById(\"" + TXB_Folder.ClientID + "\");\r\n" +
                " var tagemailchk = document.getElementById(\"" + chkTagEmail.ClientID + "\");\r\n" +
                " var tagtxt = document.getElementById(\"" + TXB_Tag.ClientID + "\");\r\n" +
				" var tagddl = document.getElementById(\""+ddlTag.ClientID+"\");\r\n"+
                " var logchk = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
                " var logtxt = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
                " var blockreasonchk = document.getElementById(\"" + chkAppendBlockReason.ClientID + "\");\r\n" +
                " var mteNotice = document.getElementById('rowInfo');\r\n" +
                " var junkpermdisabled = document.getElementById(\"" + hfJunkEmailPermanentlyDisabled.ClientID + "\");\r\n" +
                " var subpermdisabled = document.getElementById(\"" + hfSubFolderPermanentlyDisabled.ClientID + "\");\r\n" +
                " if(!performactionsrb.checked)\r\n" +
                " {\r\n" +
                "	EnableDisableControl(delivertomailboxchk,false);\r\n" +
                "	EnableDisableControl(inboxrb,false);\r\n" +
                "	EnableDisableControl(exchangejunkrb,false);\r\n" +
                "	EnableDisableControl(exchangesubrb,false);\r\n" +
                "	EnableDisableControl(subfoldertxt,false);\r\n" +
                "	EnableDisableControl(sendtoemailchk,false);\r\n" +
                "	EnableDisableControl(emailtxt,false);\r\n" +
                "	EnableDisableControl(movetofolderchk,false);\r\n" +
                "	EnableDisableControl(foldertxt,false);\r\n" +
                "	EnableDisableControl(tagemailchk,false);\r\n" +
				"	EnableDisableControl(tagtxt,false);\r\n" +
				"	EnableDisableControl(tagddl,false);\r\n" +
                "	EnableDisableControl(blockreasonchk,false);\r\n" +
                "   mteNotice.style.display = 'none';\r\n" +
                " }\r\n" +
                " else\r\n" +
                " {\r\n" +
                "   mteNotice.style.display = 'block';\r\n" +
                "   EnableDisableControl(delivertomailboxchk,true);\r\n" +
                "   if (!delivertomailboxchk.checked)    \r\n" +
					"   {    \r\n" +
					"		EnableDisableControl(inboxrb,false); \r\n" +
                    "		EnableDisableControl(exchangejunkrb,false); \r\n" +
                    "		EnableDisableControl(exchangesubrb,false); \r\n" +
                    "		EnableDisableControl(subfoldertxt,false); \r\n" +
					"   }    \r\n" +
					"   else \r\n" +
					"   { \r\n" +
					"	EnableDisableControl(inboxrb,true); \r\n" +
					"	EnableDisableControl(exchangejunkrb,true); \r\n" +
					"	EnableDisableControl(exchangesubrb,true); \r\n" +
					"	EnableDisableControl(subfoldertxt,exchangesubrb.checked); \r\n" +
					"   } \r\n" +
					"   EnableDisableControl(sendtoemailchk,true); \r\n" +
					"   EnableDisableControl(movetofolderchk,true); \r\n" +
					"   EnableDisableControl(tagemailchk,true); \r\n" +
					"   EnableDisableControl(blockreasonchk,true); \r\n" +
					"	EnableDisableControl(emailtxt,sendtoemailchk.checked); \r\n" +
					"   EnableDisableControl(foldertxt,movetofolderchk.checked); \r\n" +
					"   EnableDisableControl(tagtxt,tagemailchk.checked); \r\n" +
					"   EnableDisableControl(tagddl,tagemailchk.checked); \r\n" +
					"} \r\n" +
					"EnableDisableControl(logtxt,logchk.checked); \r\n" +
					"if (junkpermdisabled.value == 'True') \r\n" +
					"    EnableDisableControl(exchangejunkrb,false); \r\n" +
					"if (subpermdisabled.value == 'True') \r\n" +
					"{ \r\n" +
					"    EnableDisableControl(exchangesubrb,false); \r\n" +
					"    EnableDisableControl(subfoldertxt,false); \r\n" + 
					"} \r\n" +
				"}\r\n"+
				"\r\n"+
				"function validateInput()\r\n"+
				"{\r\n" +
                "   try \r\n" +
                "   { \r\n" +
					"	    if (CheckLogFile()==true && CheckMoveToFolder()==true && CheckEmailAddress()==true && CheckExchangeSubFolder()==true && CheckOptions()==true && CheckTags()==true)\r\n"+
					"	    {\r\n"+
					"		    return true;\r\n"+
					"	    }\r\n"+
					"	    else\r\n"+
					"	    {\r\n"+
					"		    return false;\r\n"+
					"	    }\r\n" +
                "   } \r\n" +
                "   catch(err)\r\n" +
                "   {\r\n" +
                "       alert(err);" +
                "   }\r\n" +
                "   \r\n" +
				"}\r\n"+
				"\r\n"+
                "function CheckLogFile()\r\n"+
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
                "		alert('"+StringsProvider1.GetString("actionsNoLogFileError")+"');\r\n" +
                "		return false;\r\n" +
                "	}\r\n" +
                "	if (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n" +
                "	{\r\n" +
                "		alert('"+StringsProvider1.GetString("actionsCharactersLogFileError")+"');\r\n" +
                "		return false;\r\n" +
                "	}\r\n" +
                "	else\r\n" +
                "	{\r\n" +
                "		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n" +
                "		{\r\n" +
                "			alert('"+StringsProvider1.GetString("actionsLongLogFileError")+"');\r\n" +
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
                "	var MoveToFolderRB = document.getElementById(\""+chkMoveToFolder.ClientID+"\");\r\n" +
					"	if (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")\r\n"+
					"	{\r\n"+
					"		alert('"+StringsProvider1.GetString("actionsMoveFolderValueError")+"');\r\n"+
					"		return false;\r\n"+
					"	}\r\n"+
                "   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      \r\n" +
                "   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) \r\n" +
                "   {                                                                           \r\n" +
                "       alert('"+StringsProvider1.GetString("actionsInvalidPathError")+"'); \r\n" +
                "       return false;                                                           \r\n" +
                "   }                                                                           \r\n" +
					"	if (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)\r\n"+
					"	{\r\n"+
					"		alert('"+StringsProvider1.GetString("actionsMoveFolderCharactersError")+"');\r\n"+
					"		return false;\r\n"+
					"	}\r\n"+
					"	else\r\n"+
					"	{\r\n"+
					"		return true;\r\n"+
					"	}\r\n"+
				"}\r\n" +
				"\r\n" +
                "function CheckEmailAddress()\r\n" +
                "{\r\n" +
                "   var sendtoemailchk = document.getElementById(\""+chkSendToEmail.ClientID+"\");\r\n" +
                "   var emailtxt = document.getElementById(\""+TXB_Email.ClientID+"\");\r\n" +
                "   emailtxt.value = emailtxt.value.trim(); \r\n"+
					"   \r\n"+
					"   if (sendtoemailchk.checked)\r\n"+
					"   {\r\n"+
					"	    if(CheckEmailAddressMaster(emailtxt.value) == false) {\r\n"+
					"		    alert('"+StringsProvider1.GetString("actionsInvalidEmail")+"');\r\n"+
					"	        return false;\r\n"+
					"	    }\r\n"+
					"   }\r\n"+
					"	return true;\r\n"+
				"}\r\n"+
				"\r\n"+
				"function CheckExchangeSubFolder()\r\n"+
				"{\r\n" +
                "   var exchangesubrb = document.getElementById(\""+RB_ExchangeSub.ClientID+"\");\r\n" +
                "   var subfoldertxt = document.getElementById(\""+TXB_SubFolder.ClientID+"\");\r\n" +
					"   if (exchangesubrb.checked)\r\n" +
					"   {\r\n"+
					"	    if (trm(subfoldertxt.value) == \"\")\r\n"+
					"	    {\r\n"+
					"		    alert('"+StringsProvider1.GetString("actionsSubFolderEmptyError")+"');\r\n"+
					"		    return false;\r\n"+
					"	    }\r\n" +
					"   }\r\n"+
					"   return true;\r\n"+
				"}\r\n"+
				"\r\n" +
				"function CheckTags()\r\n"+
				"{\r\n" +
                "   var chkTagEmail = document.getElementById(\""+chkTagEmail.ClientID+"\");\r\n" +
                "   var TXB_Tag = document.getElementById(\""+TXB_Tag.ClientID+"\");\r\n" +
					"   if (chkTagEmail.checked)\r\n" +
					"   {\r\n"+
					"	    if (trm(TXB_Tag.value) == \"\")\r\n"+
					"	    {\r\n"+
					"		    alert('"+StringsProvider1.GetString("actionsNoTagError")+"');\r\n"+
					"		    return false;\r\n"+
					"	    }\r\n" +
					"   }\r\n"+
					"   return true;\r\n"+
				"}\r\n" +
				"function CheckOptions()\r\n" +
				"{\r\n" +
                "   var performactionsrb = document.getElementById(\""+RB_PerformActions.ClientID+"\");\r\n" +
                "   var delivertomailboxchk = document.getElementById(\""+chkDeliverToMailbox.ClientID+"\");\r\n" +
                "   var sendtoemailchk = document.getElementById(\""+chkSendToEmail.ClientID+"\");\r\n" +
                "   var movetofolderchk = document.getElementById(\""+chkMoveToFolder.ClientID+"\");\r\n" +
                "   var tagemailchk = document.getElementById(\""+chkTagEmail.ClientID+"\");\r\n" +
                "   var appendblockreasonchk = document.getElementById(\""+chkAppendBlockReason.ClientID+"\");\r\n" +
                "   var inboxrb = document.getElementById(\""+RB_Inbox.ClientID+"\");\r\n" +
                "   var exchangerb = document.getElementById(\""+RB_ExchangeJunk.ClientID+"\");\r\n" +
                "   var exchangesubrb = document.getElementById(\""+RB_ExchangeSub.ClientID+"\");\r\n" +
					"   \r\n" +
					"   if (performactionsrb.checked) \r\n" +
					"   { \r\n"+
					"       \r\n" +
					"       if ((!delivertomailboxchk.checked)&&(!sendtoemailchk.checked)&&(!movetofolderchk.checked)) \r\n" +
					"       { \r\n"+
					"		    alert('"+StringsProvider1.GetString("actionsChosenActionError")+"');\r\n"+
					"		    return false;\r\n" +
					"       } \r\n" +
					"       if (delivertomailboxchk.checked) \r\n"+
					"       { \r\n" +
					"           if ((!inboxrb.checked)&&(!exchangerb.checked)&&(!exchangesubrb.checked)) \r\n" +
					"           { \r\n" +
					"		        alert('"+StringsProvider1.GetString("actionsChosenFolderError")+"');\r\n" +
					"		        return false;\r\n" +
					"           } \r\n" +
					"       } \r\n" +
					"   } \r\n" +
					"   \r\n" +
					"   return true;\r\n" +
				"}\r\n" +
                "</script>";

			// The script is built as one string with each control's ClientID inlined, so the
			// JavaScript finds the rendered elements whatever naming prefixes ASP.NET adds.
			// ASP.NET keeps only one block per type and key. setEnabled re-derives all enabling
			// from the checked states. validateInput chains its checks with &&, so the first
			// failing check shows its alert and the rest are skipped. The order is log file, move
			// folder, email, Exchange subfolder, options, tags.
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc3", src);


            // Exchange information is fetched on every load, postback included, so availability of
            // the Exchange options follows the values returned on each request.
            MEC.Configuration.Base.IRemotingHelper helper = MasterClass.GetRemotingHelperInstance();
            MEC.Configuration.Base.ExchangeInfoObj exInfo = helper.GetExchangeInfo();
            // When true, the subfolder radio and its text box are enabled on the server side;
            // setEnabled on the client still governs them.
            if (exInfo.MoveToExchangeFodlerEnabled)
            {
                RB_ExchangeSub.Enabled = true;
                TXB_SubFolder.Enabled = true;
            }
            else
            {
                // The explanatory label appears only when ModExch is at least 4 and the server is
                // neither an edge nor a client access server. Otherwise the option is disabled
                // with no label.
                if (exInfo.ModExch >= 4 && !exInfo.IsEdgeServer && !exInfo.IsClientAccessServer)
                {
                    lbMoveExchangeSubDisabled.Visible = true;
                }
                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;
            }
            // Example: MoveToExchangeFodlerEnabled is false, so Enabled is false and the value
            // becomes "True". setEnabled then keeps RB_ExchangeSub and TXB_SubFolder disabled,
            // even after checking the deliver box re-enables the other folder radios.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();

            // The Exchange junk radio depends only on ModExch being 2 or more.
            if (exInfo.ModExch >= 2)
            {
                RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                RB_ExchangeJunk.Enabled = false;
            }
            // Same "True"/"False" handoff as for the subfolder, here for the junk radio.
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();
            
		}
		
		// initializing
		public override void InitPage(string tabId, object obj, bool postback)
		{
            // The cast throws InvalidCastException when obj is another type. A null obj passes the
            // cast but fails at the first member access.
            MEC.Configuration.Base.SpamContentCheckingObj cContentChecking = (MEC.Configuration.Base.SpamContentCheckingObj)obj;

            //Action
            RB_Quarantine.Checked = (cContentChecking.Actions.ActionType == MEC.Configuration.Base.ActionType.ActionTypeQuarantine);
            RB_DelMail.Checked = (cContentChecking.Actions.ActionType == MEC.Configuration.Base.ActionType.ActionTypeDeleteMail);
            // At most one of the three action radios ends up checked. An ActionType matching none
            // of them leaves all three cleared.
            if (RB_Quarantine.Checked || RB_DelMail.Checked)
            {
                RB_PerformActions.Checked = false;
            }
            else
            {
                RB_PerformActions.Checked = (cContentChecking.Actions.ActionType == MEC.Configuration.Base.ActionType.ActionTypePerformActions);
            }
            //Action - Deliver Email To Mailbox
            chkDeliverToMailbox.Checked = cContentChecking.Actions.IsDeliverEmailToMailbox;
            // Each radio compares against a single ActionDeliveryType, so an unlisted value leaves
            // all three unchecked. CheckOptions would then demand a folder choice if deliver is
            // checked.
            RB_Inbox.Checked = (cContentChecking.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.Inbox);
            RB_ExchangeJunk.Checked = (cContentChecking.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.ExchangeJunk);
            RB_ExchangeSub.Checked = (cContentChecking.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.ExchangeSub);
            // Text fields are filled regardless of their checkboxes, so options that are switched
            // off still show their stored values.
            TXB_SubFolder.Text = cContentChecking.Actions.ExchangeMailboxSubfolder;
            //Action - Send To Email
            chkSendToEmail.Checked = cContentChecking.Actions.IsSendToEmail;
            TXB_Email.Text = cContentChecking.Actions.SendToEmail;
            //Action - Move To Folder
            chkMoveToFolder.Checked = cContentChecking.Actions.IsSaveToSpecifiedFolder;
            TXB_Folder.Text = cContentChecking.Actions.SaveToSpecifiedFolder;
            //Action - Tag Email With
            chkTagEmail.Checked = cContentChecking.Actions.IsTagEmailWithText;
            TXB_Tag.Text = cContentChecking.Actions.TagEmailWithText;
            // A tag type outside these three cases leaves the dropdown's current selection in
            // place.
            switch (cContentChecking.Actions.ActionTagType)
            {
                case MEC.Configuration.Base.ActionTagType.Prepend:
                    ddlTag.SelectedValue = "0";
                    break;
                case MEC.Configuration.Base.ActionTagType.Append:
                    ddlTag.SelectedValue = "1";
                    break;
                case MEC.Configuration.Base.ActionTagType.TagHeader:
                    ddlTag.SelectedValue = "2";
                    break;
            }
            //Action - Append Block Reason To Subject
            chkAppendBlockReason.Checked = cContentChecking.Actions.IsAppendBlockReasonToSubject;
            // Logging options
            CHK_Log.Checked = cContentChecking.Actions.IsLog;
            // The log path is loaded even when logging is off; client validation only enforces its
            // format while CHK_Log is checked.
            TXB_LogFile.Text = cContentChecking.Actions.LogPath;
		}

		
		// saving
		public override object SavePage(object obj)
		{
            // Same cast rule as InitPage. The object is modified in place rather than copied.
            MEC.Configuration.Base.SpamContentCheckingObj cContentChecking = (MEC.Configuration.Base.SpamContentCheckingObj)obj;

            //Action
            if (RB_Quarantine.Checked) cContentChecking.Actions.ActionType = MEC.Configuration.Base.ActionType.ActionTypeQuarantine;
            if (RB_DelMail.Checked) cContentChecking.Actions.ActionType = MEC.Configuration.Base.ActionType.ActionTypeDeleteMail;
            // Any state other than quarantine or delete, including no radio checked at all, saves
            // as PerformActions. Example: a stored ActionType outside the three loads with every
            // radio cleared and saves back as PerformActions.
            if (!RB_Quarantine.Checked && !RB_DelMail.Checked)
                cContentChecking.Actions.ActionType = MEC.Configuration.Base.ActionType.ActionTypePerformActions;
            //Action - Deliver Email To Mailbox
            cContentChecking.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;
            // If no delivery radio is checked, ActionDeliveryType keeps whatever value the object
            // already had.
            if (RB_Inbox.Checked) cContentChecking.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.Inbox;
            else if (RB_ExchangeJunk.Checked) cContentChecking.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.ExchangeJunk;
            else if (RB_ExchangeSub.Checked) cContentChecking.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.ExchangeSub;
            // Text values are saved even when their option is off, so reopening the tab shows them
            // again.
            cContentChecking.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
            //Action - Send To Email
            cContentChecking.Actions.IsSendToEmail = chkSendToEmail.Checked;
            cContentChecking.Actions.SendToEmail = TXB_Email.Text;
            //Action - Move To Folder
            cContentChecking.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            cContentChecking.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
            //Action - Tag Email With
            cContentChecking.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            cContentChecking.Actions.TagEmailWithText = TXB_Tag.Text;
            // A selected value other than "0", "1" or "2" leaves ActionTagType unchanged on the
            // object.
            switch (ddlTag.SelectedValue)
            {
                case "0":
                    cContentChecking.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.Prepend;
                    break;
                case "1":
                    cContentChecking.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.Append;
                    break;
                case "2":
                    cContentChecking.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.TagHeader;
                    break;
            }
            //Action - Append Block Reason To Subject
            cContentChecking.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            //Action - Logging options
            cContentChecking.Actions.IsLog = CHK_Log.Checked;
            cContentChecking.Actions.LogPath = TXB_LogFile.Text;

            // The returned object is the same instance that was received, with its Actions fields
            // overwritten from the controls.
            return cContentChecking;
        }

		#region Web Form Designer generated code
		/// <summary>
		/// Runs the ISupportInitialize BeginInit/EndInit pair on StringsProvider1 during page
		/// initialization, which happens before Page_Load calls GetString on it.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
		#endregion

	}
}
