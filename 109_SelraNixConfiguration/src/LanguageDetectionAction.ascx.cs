/*
 * Edits the action settings held in the Actions of a LanguageDetectionObj: quarantine, delete, or
 * perform actions such as delivering to a mailbox folder, forwarding to an address, saving to a
 * disk folder and tagging, plus optional logging. Page_Load localizes the page and registers a
 * client script. In that script, setEnabled keeps dependent controls in step and validateInput
 * checks entries before submit. Page_Load also disables Exchange delivery choices the server
 * cannot support. InitPage copies theObj.Actions into the controls and SavePage writes the
 * controls back into the same object, so the tag dropdown values 0, 1 and 2 must agree across all
 * three methods.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using MEC.ConfigurationServices.Base;

namespace SelraNix.Configuration
{
	public class LanguageDetectionAction : SelraNix.Configuration.TabPage
	{
		/// <summary>
		/// PrefixContainer and SuffixContainer receive the container header and footer markup that
		/// MasterClass builds in Page_Load.
		/// </summary>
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
		/// These carry 'True' or 'False' from Page_Load to the client script, marking Exchange
		/// delivery choices the server found unavailable.
		/// </summary>
		protected HiddenField hfJunkEmailPermanentlyDisabled;
		protected HiddenField hfSubFolderPermanentlyDisabled;
		protected Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;

		/// <summary>
		/// Runs on every request, postbacks included, so the script and the Exchange-based enabling
		/// are rebuilt each time; element ids in the script come from each control's ClientID, so
		/// they follow the rendered names.
		/// </summary>
		protected void Page_Load(System.Object sender, System.EventArgs e)
		{

			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
			
			// FindByValue returns null when no item has the value, so the markup must define items
			// valued 0, 1 and 2; InitPage selects by these same values and SavePage maps them back
			// to ActionTagType.
			ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
			ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
			ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");
			
			// setEnabled recomputes every dependent control's enabled state from the current
			// checkbox and radio states; the script is plain text built at runtime, and each
			// localized string below is placed inside a single-quoted JavaScript literal.
			string script = "<script language=\"javascript\" type=\"text/javascript\">\r\n";
			script += "function setEnabled()" + "\r\n";
			script += "{" + "\r\n";
			script += "\tvar quarantinerb = document.getElementById(\"" + RB_Quarantine.ClientID + "\");" + "\r\n";
			script += "\tvar deleteemailrb = document.getElementById(\"" + RB_DelMail.ClientID + "\");" + "\r\n";
			script += "   var performactionsrb = document.getElementById(\"" + RB_PerformActions.ClientID + "\");" + "\r\n";
			script += "   var delivertomailboxchk = document.getElementById(\"" + chkDeliverToMailbox.ClientID + "\");" + "\r\n";
			script += "   var inboxrb = document.getElementById(\"" + RB_Inbox.ClientID + "\");" + "\r\n";
			script += "   var exchangejunkrb = document.getElementById(\"" + RB_ExchangeJunk.ClientID + "\");" + "\r\n";
			script += "   var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");" + "\r\n";
			script += "   var subfoldertxt = document.getElementById(\"" + TXB_SubFolder.ClientID + "\");" + "\r\n";
			script += "   var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");" + "\r\n";
			script += "   var emailtxt = document.getElementById(\"" + TXB_Email.ClientID + "\");" + "\r\n";
			script += "   var movetofolderchk = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");" + "\r\n";
			script += "   var foldertxt = document.getElementById(\"" + TXB_Folder.ClientID + "\");" + "\r\n";
			script += "   var tagemailchk = document.getElementById(\"" + chkTagEmail.ClientID + "\");" + "\r\n";
			script += "   var tagtxt = document.getElementById(\"" + TXB_Tag.ClientID + "\");" + "\r\n";
			script += "   var tagddl = document.getElementById(\"" + ddlTag.ClientID + "\");" + "\r\n";
			script += "   var logchk = document.getElementById(\"" + CHK_Log.ClientID + "\");" + "\r\n";
			script += "   var logtxt = document.getElementById(\"" + TXB_LogFile.ClientID + "\");" + "\r\n";
			script += "   var blockreasonchk = document.getElementById(\"" + chkAppendBlockReason.ClientID + "\");" + "\r\n";
			// rowInfo is found by a fixed element id rather than a ClientID, and is shown only
			// while Perform actions is selected.
			script += "   var mteNotice = document.getElementById('rowInfo');" + "\r\n";
			script += "   var junkpermdisabled = document.getElementById(\"" + hfJunkEmailPermanentlyDisabled.ClientID + "\");" + "\r\n";
			script += "   var subpermdisabled = document.getElementById(\"" + hfSubFolderPermanentlyDisabled.ClientID + "\");" + "\r\n";
			// With quarantine or delete chosen, every action and delivery control is disabled; the
			// log controls are handled after this branch, so logging stays editable in all three
			// modes.
			script += "   if(!performactionsrb.checked)" + "\r\n";
			script += "   {" + "\r\n";
			script += "       EnableDisableControl(delivertomailboxchk, false);" + "\r\n";
			script += "       EnableDisableControl(inboxrb, false);" + "\r\n";
			script += "       EnableDisableControl(exchangejunkrb, false);" + "\r\n";
			script += "       EnableDisableControl(exchangesubrb, false);" + "\r\n";
			script += "       EnableDisableControl(subfoldertxt, false);" + "\r\n";
			script += "       EnableDisableControl(sendtoemailchk, false);" + "\r\n";
			script += "       EnableDisableControl(emailtxt, false);" + "\r\n";
			script += "       EnableDisableControl(movetofolderchk, false);"+ "\r\n";
			script += "       EnableDisableControl(foldertxt, false);" + "\r\n";
			script += "       EnableDisableControl(tagemailchk, false);" + "\r\n";
			script += "       EnableDisableControl(tagtxt, false);" + "\r\n";
			script += "       EnableDisableControl(tagddl, false);" + "\r\n";
			script += "       EnableDisableControl(blockreasonchk, false);"+ "\r\n";
			script += "       mteNotice.style.display = 'none';" + "\r\n";
			script += "   }" + "\r\n";
			script += "   else" + "\r\n";
			script += "   {" + "\r\n";
			script += "       mteNotice.style.display = 'block';" + "\r\n";
			script += "       EnableDisableControl(delivertomailboxchk, true);" + "\r\n";
			// The three folder choices follow the Deliver to mailbox checkbox, and the subfolder
			// text box also needs the subfolder radio, e.g. deliver ticked with Inbox selected
			// leaves the text box disabled.
			script += "       if (!delivertomailboxchk.checked)    " + "\r\n";
			script += "       {    " + "\r\n";
			script += "           EnableDisableControl(inboxrb, false); " + "\r\n";
			script += "           EnableDisableControl(exchangejunkrb, false); " + "\r\n";
			script += "           EnableDisableControl(exchangesubrb, false); " + "\r\n";
			script += "           EnableDisableControl(subfoldertxt, false); " + "\r\n";
			script += "       }    " + "\r\n";
			script += "       else " + "\r\n";
			script += "       { " + "\r\n";
			script += "           EnableDisableControl(inboxrb, true); " + "\r\n";
			script += "           EnableDisableControl(exchangejunkrb, true); " + "\r\n";
			script += "           EnableDisableControl(exchangesubrb, true); " + "\r\n";
			script += "           EnableDisableControl(subfoldertxt, exchangesubrb.checked); " + "\r\n";
			script += "       } " + "\r\n";
			// All option controls are enabled first, then each text box and the tag dropdown is
			// set again from its own checkbox, so a text box ends enabled only when its checkbox
			// is ticked.
			script += "       EnableDisableControl(sendtoemailchk, true); " + "\r\n";
			script += "       EnableDisableControl(emailtxt, true); " + "\r\n";
			script += "       EnableDisableControl(movetofolderchk, true); " + "\r\n";
			script += "       EnableDisableControl(foldertxt, true); " + "\r\n";
			script += "       EnableDisableControl(tagemailchk, true); " + "\r\n";
			script += "       EnableDisableControl(tagtxt, true); " + "\r\n";
			script += "       EnableDisableControl(tagddl, true); " + "\r\n";
			script += "       EnableDisableControl(blockreasonchk, true); " + "\r\n";
			script += "       EnableDisableControl(emailtxt, sendtoemailchk.checked); " + "\r\n";
			script += "       EnableDisableControl(foldertxt, movetofolderchk.checked); " + "\r\n";
			script += "       EnableDisableControl(tagtxt, tagemailchk.checked); " + "\r\n";
			script += "       EnableDisableControl(tagddl, tagemailchk.checked); " + "\r\n";
			script += "   }" + "\r\n";
			script += "   EnableDisableControl(logtxt, logchk.checked); " + "\r\n";
			// These run last so they override the enabling above; the hidden fields hold the
			// server's bool.ToString() text, so 'True' means Page_Load found the option
			// unavailable and no client-side toggling turns it back on.
			script += "   if (junkpermdisabled.value == 'True') " + "\r\n";
			script += "       EnableDisableControl(exchangejunkrb, false); " + "\r\n";
			script += "   if (subpermdisabled.value == 'True') " + "\r\n";
			script += "   { " + "\r\n";
			script += "       EnableDisableControl(exchangesubrb, false); " + "\r\n";
			script += "       EnableDisableControl(subfoldertxt, false); " + "\r\n";
			script += "   } " + "\r\n";
			script += "}\r\n";
			script += "\r\n";
			
			// The checks are joined with && so evaluation stops at the first failure and only one
			// alert appears, in the order log file, save folder, email, Exchange subfolder, chosen
			// options, tag; an exception is shown with alert instead of propagating.
			script += "function validateInput()\r\n";
			script += "{\r\n";
			script += "   try " + "\r\n";
			script += "   { " + "\r\n";
			script += "\t    if (CheckLogFile()==true && CheckMoveToFolder()==true && CheckEmailAddress()==true && CheckExchangeSubFolder()==true && CheckOptions()==true && CheckTags()==true)\r\n";
			script += "\t    {\r\n";
			script += "\t\t    return true;\r\n";
			script += "\t    }\r\n";
			script += "\t    else\r\n";
			script += "\t    {\r\n";
			script += "\t\t    return false;\r\n";
			script += "\t    }\r\n";
			script += "   } " + "\r\n";
			script += "   catch(err)\r\n";
			script += "   {\r\n";
			script += "       alert(err); " + 
			          "  }" + "\r\n";
			script += "   \r\n" + 
			          "}\r\n";
			script += "\r\n";
			// The log path is trimmed in place; the extension test looks only at the last three
			// characters, case-insensitively, so C:\a.LOG passes with 'log' while C:\a.csv fails
			// with 'csv'.
			script += "function CheckLogFile()" + "\r\n";
			script += "{" + "\r\n";
			script += "\tvar LogFileCheckBox = document.getElementById(\"" + CHK_Log.ClientID + "\");" + "\r\n";
			script += "\tvar LogFileTextBox = document.getElementById(\"" + TXB_LogFile.ClientID + "\");" + "\r\n";
			script += "\tvar instfolder = document.getElementById(\"folderhidden\");" + "\r\n";
			script += "\tLogFileTextBox.value = trm(LogFileTextBox.value);" + "\r\n";
			script += "   var isInvalidExtension = false;                                                               " + "\r\n";
			script += "    if (LogFileTextBox.value.length > 3)                                                          " + "\r\n";
			script += "    {                                                                                             " + "\r\n";
			script += "        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  " + "\r\n";
			script += "        if ((ext != 'txt') && (ext != 'log'))                                                      " + "\r\n";
			script += "            isInvalidExtension = true;                                                            " + "\r\n";
			script += "    }     " + "\r\n";
			// Both failures need logging ticked; a path of three characters or fewer, such as
			// 'a.x', fails the length test without reaching the extension test.
			script += "\tif ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) " + "\r\n";
			script += "\t{" + "\r\n";
			script += "\t\talert('" + StringsProvider1.GetString("actionsNoLogFileError") + "');" + "\r\n";
			script += "\t\treturn false;" + "\r\n";
			script += "\t}" + "\r\n";
			
			// This character test runs whether logging is ticked or not, so a path containing ",
			// /, *, ?, <, > or | stops validation even with logging off.
			script += "\tif (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)" + "\r\n";
			script += "\t{" + "\r\n";
			script += "\t\talert('" + StringsProvider1.GetString("actionsCharactersLogFileError") + "');" + "\r\n";
			script += "\t\treturn false;" + "\r\n";
			script += "\t}" + "\r\n";
			script += "\telse" + "\r\n";
			script += "\t{" + "\r\n";
			// The 255-character limit applies only while logging is ticked.
			script += "\t\tif (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)" + "\r\n";
			script += "\t\t{" + "\r\n";
			script += "\t\t\talert('" + StringsProvider1.GetString("actionsLongLogFileError") + "');" + "\r\n";
			script += "\t\t\treturn false;" + "\r\n";
			script += "\t\t}" + "\r\n";
			script += "\t\telse" + "\r\n";
			script += "\t\t{\t" + "\r\n";
			script += "\t\t\treturn true;" + "\r\n";
			script += "\t\t}" + "\r\n";
			script += "\t}" + "\r\n";
			script += "}" + "\r\n";
			script += "\r\n";
			
			// A ticked save-to-folder option needs a non-empty path; unlike the log path, this
			// value is not trimmed first.
			script += "function CheckMoveToFolder()" + "\r\n";
			script += "{" + "\r\n";
			script += "\tvar FolderTextBox = document.getElementById(\"" + TXB_Folder.ClientID + "\");" + "\r\n";
			script += "\tvar MoveToFolderRB = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");" + "\r\n";
			script += "\tif (MoveToFolderRB.checked == true && FolderTextBox.value==\"\")" + "\r\n";
			script += "\t{" + "\r\n";
			script += "\t\talert('" + StringsProvider1.GetString("actionsMoveFolderValueError") + "');" + "\r\n";
			script += "\t\treturn false;" + "\r\n";
			script += "\t}" + "\r\n";
			// The pattern needs a drive letter and colon, then optional backslash-led segments and
			// an optional trailing backslash: C:, C:\ and D:\Mail\Spam match, while Spam or
			// \\server\share do not.
			script += "   var rExp = /^(?:[a-zA-Z]\\:)(\\\\.+)*\\\\?$/;                      " + "\r\n";
			script += "   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) " + "\r\n";
			script += "   {                                                                           " + "\r\n";
			script += "       alert('" + StringsProvider1.GetString("actionsInvalidPathError") + "'); " + "\r\n";
			script += "       return false;                                                           " + "\r\n";
			script += "   }                                                                           " + "\r\n";
			// This character test also runs when the option is off, and its list omits the double
			// quote that the log-file check rejects.
			script += "\tif (FolderTextBox.value.indexOf(\"/\")!=-1 || FolderTextBox.value.indexOf(\"*\")!=-1 || FolderTextBox.value.indexOf(\"?\")!=-1 || FolderTextBox.value.indexOf(\"<\")!=-1 || FolderTextBox.value.indexOf(\">\")!=-1 || FolderTextBox.value.indexOf(\"|\")!=-1)" + "\r\n";
			script += "\t{" + "\r\n";
			script += "\t\talert('" + StringsProvider1.GetString("actionsMoveFolderCharactersError") + "');" + "\r\n";
			script += "\t\treturn false;" + "\r\n";
			script += "\t}" + "\r\n";
			script += "\telse" + "\r\n";
			script += "\t{" + "\r\n";
			script += "\t\treturn true;" + "\r\n";
			script += "\t}" + "\r\n";
			script += "}" + "\r\n";
			script += "\r\n";
			
			// The address is trimmed in place with String.prototype.trim and passed to
			// CheckEmailAddressMaster only when forwarding is ticked.
			script += "function CheckEmailAddress()" + "\r\n";
			script += "{" + "\r\n";
			script += "   var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");" + "\r\n";
			script += "   var emailtxt = document.getElementById(\"" + TXB_Email.ClientID + "\");" + "\r\n";
			script += "       emailtxt.value = emailtxt.value.trim(); " + "\r\n";
			script += "   " + "\r\n";
			script += "   if (sendtoemailchk.checked)" + "\r\n";
			script += "   {" + "\r\n";
			script += "\t    if(CheckEmailAddressMaster(emailtxt.value) == false) {" + "\r\n";
			script += "\t\t    alert('" + StringsProvider1.GetString("actionsInvalidEmail") + "');" + "\r\n";
			script += "\t        return false;" + "\r\n";
			script += "\t    }" + "\r\n";
			script += "   }" + "\r\n";
			script += "\treturn true;" + "\r\n";
			script += "}" + "\r\n";
			script += "\r\n";
			
			// When subfolder delivery is selected, the subfolder name must be non-blank after
			// trimming; the trimmed value is not written back to the box.
			script += "function CheckExchangeSubFolder()" + "\r\n";
			script += "{" + "\r\n";
			script += "   var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");" + "\r\n";
			script += "   var subfoldertxt = document.getElementById(\"" + TXB_SubFolder.ClientID + "\");" + "\r\n";
			script += "   if (exchangesubrb.checked)" + "\r\n";
			script += "   {" + "\r\n";
			script += "\t    if (trm(subfoldertxt.value) == \"\")" + "\r\n";
			script += "\t    {" + "\r\n";
			script += "\t\t    alert('" + StringsProvider1.GetString("actionsSubFolderEmptyError") + "');" + "\r\n";
			script += "\t\t    return false;" + "\r\n";
			script += "\t    }" + "\r\n";
			script += "   }" + "\r\n";
			script += "   return true;" + "\r\n";
			script += "}" + "\r\n";
			script += "\r\n";
			
			// A ticked tag option needs tag text that is non-blank after trimming.
			script += "function CheckTags()" + "\r\n";
			script += "{" + "\r\n";
			script += "   var chkTagEmail = document.getElementById(\"" + chkTagEmail.ClientID + "\");" + "\r\n";
			script += "   var TXB_Tag = document.getElementById(\"" + TXB_Tag.ClientID + "\");" + "\r\n";
			script += "   if (chkTagEmail.checked)" + "\r\n";
			script += "   {" + "\r\n";
			script += "\t    if (trm(TXB_Tag.value) == \"\")" + "\r\n";
			script += "\t    {" + "\r\n";
			script += "\t\t    alert('" + StringsProvider1.GetString("actionsNoTagError") + "');" + "\r\n";
			script += "\t\t    return false;" + "\r\n";
			script += "\t    }" + "\r\n";
			script += "   }" + "\r\n";
			script += "   return true;" + "\r\n";
			script += "}" + "\r\n";
			// With Perform actions selected, at least one of deliver, forward or save-to-folder
			// must be ticked; tagging or appending the block reason alone does not count. When
			// deliver is ticked, one of the three folder radios must also be selected.
			script += "function CheckOptions()" + "\r\n";
			script += "{" + "\r\n";
			script += "   var performactionsrb = document.getElementById(\"" + RB_PerformActions.ClientID + "\");" + "\r\n";
			script += "   var delivertomailboxchk = document.getElementById(\"" + chkDeliverToMailbox.ClientID + "\");" + "\r\n";
			script += "   var sendtoemailchk = document.getElementById(\"" + chkSendToEmail.ClientID + "\");" + "\r\n";
			script += "   var movetofolderchk = document.getElementById(\"" + chkMoveToFolder.ClientID + "\");" + "\r\n";
			script += "   var tagemailchk = document.getElementById(\"" + chkTagEmail.ClientID + "\");" + "\r\n";
			script += "   var appendblockreasonchk = document.getElementById(\"" + chkAppendBlockReason.ClientID + "\");" + "\r\n";
			script += "   var inboxrb = document.getElementById(\"" + RB_Inbox.ClientID + "\");" + "\r\n";
			script += "   var exchangerb = document.getElementById(\"" + RB_ExchangeJunk.ClientID + "\");" + "\r\n";
			script += "   var exchangesubrb = document.getElementById(\"" + RB_ExchangeSub.ClientID + "\");" + "\r\n";
			script += "   " + "\r\n";
			script += "   if (performactionsrb.checked) " + "\r\n";
			script += "   { " + "\r\n";
			script += "       " + "\r\n";
			script += "       if ((!delivertomailboxchk.checked)&&(!sendtoemailchk.checked)&&(!movetofolderchk.checked)) " + "\r\n";
			script += "       { " + "\r\n";
			script += "\t\t    alert('" + StringsProvider1.GetString("actionsChosenActionError") + "');" + "\r\n";
			script += "\t\t    return false;" + "\r\n";
			script += "       } " + "\r\n";
			script += "       if (delivertomailboxchk.checked) " + "\r\n";
			script += "       { " + "\r\n";
			script += "           if ((!inboxrb.checked)&&(!exchangerb.checked)&&(!exchangesubrb.checked)) " + "\r\n";
			script += "           { " + "\r\n";
			script += "\t\t        alert('" + StringsProvider1.GetString("actionsChosenFolderError") + "');" + "\r\n";
			script += "\t\t        return false;" + "\r\n";
			script += "           } " + "\r\n";
			script += "       } " + "\r\n";
			script += "   } " + "\r\n";
			script += "   " + "\r\n";
			script += "   return true;" + "\r\n";
			script += "}" + "\r\n";
			script += "</script>";
			// Registration is keyed on this control's type and the key cc3, so the block is
			// emitted only once per page.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc3", script);
			
			// The Exchange information returned here decides which mailbox folders can be offered
			// as delivery targets.
			IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
			ExchangeInfoObj exchange = remotingHelper.GetExchangeInfo();
			if (exchange.MoveToExchangeFodlerEnabled)
			{
				RB_ExchangeSub.Enabled = true;
				TXB_SubFolder.Enabled = true;
			}
			else
			{
				// The explanatory label is shown only for ModExch 4 or higher on a mailbox server
				// that is not an edge server; in other unavailable cases the subfolder controls
				// are just disabled.
				bool moveToFoldersDisabledByExchangeVersion = exchange.ModExch >= 4 && !exchange.IsEdgeServer && exchange.IsMailboxServer;
				lbMoveExchangeSubDisabled.Visible = moveToFoldersDisabledByExchangeVersion;
				RB_ExchangeSub.Enabled = false;
				TXB_SubFolder.Enabled = false;
			}
			
			// Passes the server-side decision to setEnabled, which would otherwise re-enable these
			// controls whenever Deliver to mailbox is ticked.
			hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();
			
			// The junk folder choice needs ModExch of at least 2; e.g. a value of 1 disables it
			// and stores 'True' in its hidden field.
			if (exchange.ModExch >= 2)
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
		/// obj must be a LanguageDetectionObj or the cast throws, and its Actions must be non-null
		/// because every control is read from it.
		/// </summary>
		public override void InitPage(string tabId, Object obj, bool postback)
		{
			
			LanguageDetectionObj theObj = (LanguageDetectionObj) obj;


			RB_Quarantine.Checked = (theObj.Actions.ActionType == ActionType.QUARANTINE);
			RB_DelMail.Checked = (theObj.Actions.ActionType == ActionType.DELETE);
			
			// Perform actions is ticked only for DO_NOTHING, so an ActionType outside the three
			// leaves all three radios unchecked.
			if (RB_Quarantine.Checked || RB_DelMail.Checked)
			{
				RB_PerformActions.Checked = false;
			}
			else
			{
				RB_PerformActions.Checked = (theObj.Actions.ActionType == ActionType.DO_NOTHING);
			}
			chkDeliverToMailbox.Checked = theObj.Actions.IsDeliverEmailToMailbox;
			// Each delivery radio is compared on its own, so an unmatched ActionDeliveryType
			// leaves all three unchecked, and CheckOptions then rejects the form if delivery is
			// ticked.
			RB_Inbox.Checked = (theObj.Actions.ActionDeliveryType == ActionDeliveryType.USER_INBOX);
			RB_ExchangeJunk.Checked = (theObj.Actions.ActionDeliveryType == ActionDeliveryType.EXCHANGE_JUNK);
			RB_ExchangeSub.Checked = (theObj.Actions.ActionDeliveryType == ActionDeliveryType.USER_SUBFOLDER);
			TXB_SubFolder.Text = theObj.Actions.ExchangeMailboxSubfolder;
			chkSendToEmail.Checked = theObj.Actions.IsSendToEmail;
			TXB_Email.Text = theObj.Actions.SendToEmail;
			chkMoveToFolder.Checked = theObj.Actions.IsSaveToSpecifiedFolder;
			TXB_Folder.Text = theObj.Actions.SaveToSpecifiedFolder;
			chkTagEmail.Checked = theObj.Actions.IsTagEmailWithText;
			TXB_Tag.Text = theObj.Actions.TagEmailWithText;
			
			// Tag types outside these three cases leave the dropdown's current selection
			// unchanged.
			switch (theObj.Actions.ActionTagType)
			{
				case ActionTagType.PREPEND_SUBJECT:
					ddlTag.SelectedValue = "0";
					break;
				case ActionTagType.APPEND_SUBJECT:
					ddlTag.SelectedValue = "1";
					break;
				case ActionTagType.TAG_HEADER:
					ddlTag.SelectedValue = "2";
					break;
			}
			
			chkAppendBlockReason.Checked = theObj.Actions.IsAppendBlockReasonToSubject;
			CHK_Log.Checked = theObj.Actions.IsLog;
			TXB_LogFile.Text = theObj.Actions.LogPath;
			
		
		}

		/// <summary>
		/// The same object passed in is updated and returned; text values are saved even when their
		/// checkbox is off.
		/// </summary>
		public override object SavePage(Object obj)
		{
			
			LanguageDetectionObj theObj = (LanguageDetectionObj) obj;
			
			if (RB_Quarantine.Checked == true)
				theObj.Actions.ActionType = ActionType.QUARANTINE;
			if (RB_DelMail.Checked == true)
				theObj.Actions.ActionType = ActionType.DELETE;
			// Any state other than quarantine or delete, including no radio checked, is stored as
			// DO_NOTHING, which InitPage shows as Perform actions.
			if (RB_Quarantine.Checked == false && RB_DelMail.Checked == false)
				theObj.Actions.ActionType = ActionType.DO_NOTHING;
			theObj.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;
			// When no delivery radio is checked, ActionDeliveryType keeps the value already in
			// theObj.
			if (RB_Inbox.Checked == true)
				theObj.Actions.ActionDeliveryType = ActionDeliveryType.USER_INBOX;
			else if (RB_ExchangeJunk.Checked == true)
				theObj.Actions.ActionDeliveryType = ActionDeliveryType.EXCHANGE_JUNK;
			else if (RB_ExchangeSub.Checked == true)
				theObj.Actions.ActionDeliveryType = ActionDeliveryType.USER_SUBFOLDER;
			theObj.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
			theObj.Actions.IsSendToEmail = chkSendToEmail.Checked;
			theObj.Actions.SendToEmail = TXB_Email.Text;
			theObj.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
			theObj.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
			theObj.Actions.IsTagEmailWithText = chkTagEmail.Checked;
			theObj.Actions.TagEmailWithText = TXB_Tag.Text;
			
			// A dropdown value other than 0, 1 or 2 leaves ActionTagType unchanged.
			switch (ddlTag.SelectedValue)
			{
				case "0":
					theObj.Actions.ActionTagType = ActionTagType.PREPEND_SUBJECT;
					break;
				case "1":
					theObj.Actions.ActionTagType = ActionTagType.APPEND_SUBJECT;
					break;
				case "2":
					theObj.Actions.ActionTagType = ActionTagType.TAG_HEADER;
					break;
			}
			
			theObj.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
			theObj.Actions.IsLog = CHK_Log.Checked;
			theObj.Actions.LogPath = TXB_LogFile.Text;
			
		
			return theObj;
		}
        protected override void OnInit(EventArgs e)
        {
            // The strings provider's BeginInit/EndInit pair runs after base initialisation and
            // before Page_Load reads strings from it.
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        }
    }
	
}
