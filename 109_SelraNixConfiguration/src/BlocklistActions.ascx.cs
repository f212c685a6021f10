/*
 * Edits what happens to mail caught by a blocklist: quarantine, delete, or a set of actions
 * (deliver to a mailbox folder, forward to an address, save to a disk folder, tag the message),
 * plus optional logging. InitPage copies blocklist.Actions into the controls and SavePage copies
 * the controls back into the same object. Page_Load registers client script that enables controls
 * to match the current choices and validates the input. It also asks the remoting helper what the
 * Exchange setup supports and disables the Exchange junk and subfolder options that cannot be
 * used. Two hidden fields record those limits so the client script keeps the options disabled.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


using MailEssentials.StringsProvider;
using MEC.Configuration.Base;


namespace SelraNix.Configuration
{
	public class BlocklistActions : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;

        protected Label lblActionHeader;
        protected RadioButton RB_Quarantine;
        protected RadioButton RB_DelMail;
        /// <summary>
        /// Client CheckOptions requires, when this is checked, at least one of deliver to mailbox,
        /// send to email or move to folder; tagging alone is not enough. When delivering to a
        /// mailbox, one of the three folder radios must also be checked.
        /// </summary>
        protected RadioButton RB_PerformActions;
        protected CheckBox chkDeliverToMailbox;
        protected RadioButton RB_Inbox;
        protected RadioButton RB_ExchangeJunk;
        protected RadioButton RB_ExchangeSub;
        protected System.Web.UI.WebControls.Label lbMoveExchangeSubDisabled;
        /// <summary>
        /// When the Exchange subfolder radio is checked, client CheckExchangeSubFolder rejects a
        /// value that is blank after trm.
        /// </summary>
        protected TextBox TXB_SubFolder;
        protected CheckBox chkSendToEmail;
        /// <summary>
        /// Client CheckEmailAddress trims this box in place and, only when forwarding is checked,
        /// passes the value to CheckEmailAddressMaster.
        /// </summary>
        protected TextBox TXB_Email;
        protected CheckBox chkMoveToFolder;
        /// <summary>
        /// Client CheckMoveToFolder needs a drive-letter path when moving is on: "C:\Spam" matches
        /// the pattern, while "Spam" or "\\server\share" does not. The check for /, *, ?, &lt;,
        /// &gt; and | runs even when moving is off.
        /// </summary>
        protected TextBox TXB_Folder;
        protected CheckBox chkTagEmail;
        /// <summary>
        /// When tagging is checked, client CheckTags rejects a tag that is blank after trm.
        /// </summary>
        protected TextBox TXB_Tag;
        protected Label lblSpecifyTag;
        protected DropDownList ddlTag;
        protected CheckBox chkAppendBlockReason;
        protected Label lblLoggingOptionsHeader;
        protected CheckBox CHK_Log;
        /// <summary>
        /// Client CheckLogFile trims this box in place. With logging on, it needs at least 4
        /// characters and, once longer than 3, an ending of txt or log ("spam.log" passes,
        /// "spam.doc" fails). It allows at most 255 characters. The ban on ", /, *, ?, &lt;, &gt;
        /// and | applies even with logging off.
        /// </summary>
        protected TextBox TXB_LogFile;
        /// <summary>
        /// Holds "True" when the server cannot offer the Exchange junk-folder option, so setEnabled
        /// never re-enables that radio.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;
        /// <summary>
        /// Holds "True" when the Exchange subfolder option is unavailable, keeping both its radio
        /// and text box disabled on the client.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;
        protected System.Web.UI.WebControls.Label SuffixContainer;

        protected MEStringsProvider StringsProvider1;

		/// <summary>
		/// Runs on every request: it sets the container header and footer, localizes the dropdown
		/// captions, registers the client script, then applies the Exchange capability limits to
		/// the junk and subfolder options.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Only the captions are replaced here; the values "0", "1" and "2" are the keys
            // InitPage and SavePage map to PrependSubject, AppendSubject and HeaderTag.
            ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");

            // When Perform actions is unchecked, setEnabled disables every action control and
            // hides the rowInfo notice. Otherwise it enables the action checkboxes and lets each
            // text box follow its checkbox. The delivery folder radios follow Deliver to mailbox,
            // and the subfolder box follows its radio. The log file box follows the log checkbox
            // in both cases. The two permanent-disable flags are applied last, so they override
            // every earlier step.
            string src = @"<script language=""javascript"" type=""text/javascript"">
function setEnabled()
{
	var quarantinerb = document.getElementById(""" + RB_Quarantine.ClientID + @""");
	var deleteemailrb = document.getElementById(""" + RB_DelMail.ClientID + @""");
    var performactionsrb = document.getElementById(""" + RB_PerformActions.ClientID + @""");
    var delivertomailboxchk = document.getElementById(""" + chkDeliverToMailbox.ClientID + @""");
    var inboxrb = document.getElementById(""" + RB_Inbox.ClientID + @""");
    var exchangejunkrb = document.getElementById(""" + RB_ExchangeJunk.ClientID + @""");
    var exchangesubrb = document.getElementById(""" + RB_ExchangeSub.ClientID + @""");
    var subfoldertxt = document.getElementById(""" + TXB_SubFolder.ClientID + @""");
    var sendtoemailchk = document.getElementById(""" + chkSendToEmail.ClientID + @""");
    var emailtxt = document.getElementById(""" + TXB_Email.ClientID + @""");
    var movetofolderchk = document.getElementById(""" + chkMoveToFolder.ClientID + @""");
    var foldertxt = document.getElementById(""" + TXB_Folder.ClientID + @""");
    var tagemailchk = document.getElementById(""" + chkTagEmail.ClientID + @""");
    var tagtxt = document.getElementById(""" + TXB_Tag.ClientID + @""");
    var tagddl = document.getElementById(""" + ddlTag.ClientID + @""");
    var logchk = document.getElementById(""" + CHK_Log.ClientID + @""");
    var logtxt = document.getElementById(""" + TXB_LogFile.ClientID + @""");
    var blockreasonchk = document.getElementById(""" + chkAppendBlockReason.ClientID + @""");
    var mteNotice = document.getElementById('rowInfo');
    var junkpermdisabled = document.getElementById(""" + hfJunkEmailPermanentlyDisabled.ClientID + @""");
    var subpermdisabled = document.getElementById(""" + hfSubFolderPermanentlyDisabled.ClientID + @""");
    if(!performactionsrb.checked)
    {
        EnableDisableControl(delivertomailboxchk, false);
        EnableDisableControl(inboxrb, false);
        EnableDisableControl(exchangejunkrb, false);
        EnableDisableControl(exchangesubrb, false);
        EnableDisableControl(subfoldertxt, false);
        EnableDisableControl(sendtoemailchk, false);
        EnableDisableControl(emailtxt, false);
        EnableDisableControl(movetofolderchk, false);
        EnableDisableControl(foldertxt, false);
        EnableDisableControl(tagemailchk, false);
        EnableDisableControl(tagtxt, false);
        EnableDisableControl(tagddl, false);
        EnableDisableControl(blockreasonchk, false);
        mteNotice.style.display = 'none';
    }
    else
    {
        mteNotice.style.display = 'block';
        EnableDisableControl(delivertomailboxchk, true);
        if (!delivertomailboxchk.checked)    
        {    
            EnableDisableControl(inboxrb, false); 
            EnableDisableControl(exchangejunkrb, false); 
            EnableDisableControl(exchangesubrb, false); 
            EnableDisableControl(subfoldertxt, false); 
        }    
        else 
        { 
            EnableDisableControl(inboxrb, true); 
            EnableDisableControl(exchangejunkrb, true); 
            EnableDisableControl(exchangesubrb, true); 
            EnableDisableControl(subfoldertxt, exchangesubrb.checked); 
        } 
        EnableDisableControl(sendtoemailchk, true); 
        EnableDisableControl(emailtxt, true); 
        EnableDisableControl(movetofolderchk, true); 
        EnableDisableControl(foldertxt, true); 
        EnableDisableControl(tagemailchk, true); 
        EnableDisableControl(tagtxt, true); 
        EnableDisableControl(tagddl, true); 
        EnableDisableControl(blockreasonchk, true); 
        EnableDisableControl(emailtxt, sendtoemailchk.checked); 
        EnableDisableControl(foldertxt, movetofolderchk.checked); 
        EnableDisableControl(tagtxt, tagemailchk.checked); 
        EnableDisableControl(tagddl, tagemailchk.checked); 
    }
    EnableDisableControl(logtxt, logchk.checked); 
    if (junkpermdisabled.value == 'True') 
        EnableDisableControl(exchangejunkrb, false); 
    if (subpermdisabled.value == 'True') 
    { 
        EnableDisableControl(exchangesubrb, false); 
        EnableDisableControl(subfoldertxt, false); 
    } 
}

function validateInput()
{
   try { 
	    if (CheckLogFile()==true && CheckMoveToFolder()==true && CheckEmailAddress()==true && CheckExchangeSubFolder()==true && CheckOptions()==true && CheckTags()==true)
	    {
		    return true;
	    }
	    else
	    {
		    return false;
	    }
   } catch(err)
   {
       alert(err);   }
   
}

function CheckLogFile()
{
	var LogFileCheckBox = document.getElementById(""" + CHK_Log.ClientID + @""");
	var LogFileTextBox = document.getElementById(""" + TXB_LogFile.ClientID + @""");
	var instfolder = document.getElementById(""folderhidden"");
	LogFileTextBox.value = trm(LogFileTextBox.value);
   var isInvalidExtension = false;                                                               
    if (LogFileTextBox.value.length > 3)                                                          
    {                                                                                             
        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  
        if ((ext != 'txt') && (ext != 'log'))                                                      
            isInvalidExtension = true;                                                            
    }     
	if ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) 
	{
		alert('" + StringsProvider1.GetString("actionsNoLogFileError") + @"');
		return false;
	}
	if (LogFileTextBox.value.indexOf(""\"""")!=-1 || LogFileTextBox.value.indexOf(""/"")!=-1 || LogFileTextBox.value.indexOf(""*"")!=-1 || LogFileTextBox.value.indexOf(""?"")!=-1 || LogFileTextBox.value.indexOf(""<"")!=-1 || LogFileTextBox.value.indexOf("">"")!=-1 || LogFileTextBox.value.indexOf(""|"")!=-1)
	{
		alert('" + StringsProvider1.GetString("actionsCharactersLogFileError") + @"');
		return false;
	}
	else
	{
		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)
		{
			alert('" + StringsProvider1.GetString("actionsLongLogFileError") + @"');
			return false;
		}
		else
		{	
			return true;
		}
	}
}

function CheckMoveToFolder()
{
	var FolderTextBox = document.getElementById(""" + TXB_Folder.ClientID + @""");
	var MoveToFolderRB = document.getElementById(""" + chkMoveToFolder.ClientID + @""");
	if (MoveToFolderRB.checked == true && FolderTextBox.value=="""")
	{
		alert('" + StringsProvider1.GetString("actionsMoveFolderValueError") + @"');
		return false;
	}
   var rExp = /^(?:[a-zA-Z]\:)(\\.+)*\\?$/;                      
   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) 
   {                                                                           
       alert('" + StringsProvider1.GetString("actionsInvalidPathError") + @"'); 
       return false;                                                           
   }                                                                           
	if (FolderTextBox.value.indexOf(""/"")!=-1 || FolderTextBox.value.indexOf(""*"")!=-1 || FolderTextBox.value.indexOf(""?"")!=-1 || FolderTextBox.value.indexOf(""<"")!=-1 || FolderTextBox.value.indexOf("">"")!=-1 || FolderTextBox.value.indexOf(""|"")!=-1)
	{
		alert('" + StringsProvider1.GetString("actionsMoveFolderCharactersError") + @"');
		return false;
	}
	else
	{
		return true;
	}
}

function CheckEmailAddress()
{
   var sendtoemailchk = document.getElementById(""" + chkSendToEmail.ClientID + @""");
   var emailtxt = document.getElementById(""" + TXB_Email.ClientID + @""");
       emailtxt.value = emailtxt.value.trim(); 
   
   if (sendtoemailchk.checked)
   {
	    if(CheckEmailAddressMaster(emailtxt.value) == false) {
		    alert('" + StringsProvider1.GetString("actionsInvalidEmail") + @"');
	        return false;
	    }
   }
	return true;
}

function CheckExchangeSubFolder()
{
   var exchangesubrb = document.getElementById(""" + RB_ExchangeSub.ClientID + @""");
   var subfoldertxt = document.getElementById(""" + TXB_SubFolder.ClientID + @""");
   if (exchangesubrb.checked)
   {
	    if (trm(subfoldertxt.value) == """")
	    {
		    alert('" + StringsProvider1.GetString("actionsSubFolderEmptyError") + @"');
		    return false;
	    }
   }
   return true;
}

function CheckTags()
{
   var chkTagEmail = document.getElementById(""" + chkTagEmail.ClientID + @""");
   var TXB_Tag = document.getElementById(""" + TXB_Tag.ClientID + @""");
   if (chkTagEmail.checked)
   {
	    if (trm(TXB_Tag.value) == """")
	    {
		    alert('" + StringsProvider1.GetString("actionsNoTagError") + @"');
		    return false;
	    }
   }
   return true;
}
function CheckOptions()
{
   var performactionsrb = document.getElementById(""" + RB_PerformActions.ClientID + @""");
   var delivertomailboxchk = document.getElementById(""" + chkDeliverToMailbox.ClientID + @""");
   var sendtoemailchk = document.getElementById(""" + chkSendToEmail.ClientID + @""");
   var movetofolderchk = document.getElementById(""" + chkMoveToFolder.ClientID + @""");
   var tagemailchk = document.getElementById(""" + chkTagEmail.ClientID + @""");
   var appendblockreasonchk = document.getElementById(""" + chkAppendBlockReason.ClientID + @""");
   var inboxrb = document.getElementById(""" + RB_Inbox.ClientID + @""");
   var exchangerb = document.getElementById(""" + RB_ExchangeJunk.ClientID + @""");
   var exchangesubrb = document.getElementById(""" + RB_ExchangeSub.ClientID + @""");
   
   if (performactionsrb.checked) 
   { 
       
       if ((!delivertomailboxchk.checked)&&(!sendtoemailchk.checked)&&(!movetofolderchk.checked)) 
       { 
		alert('" + StringsProvider1.GetString("actionsChosenActionError") + @"');
		return false;
       } 
       if (delivertomailboxchk.checked) 
       { 
           if ((!inboxrb.checked)&&(!exchangerb.checked)&&(!exchangesubrb.checked)) 
           { 
		        alert('" + StringsProvider1.GetString("actionsChosenFolderError") + @"');
		        return false;
           } 
       } 
   } 
   
   return true;
}
</script>";
            // Registered under key "cc3". validateInput joins the six checks with &&, so it stops
            // at the first failure and shows only that alert; a thrown error is shown in an alert
            // and the function then returns undefined rather than true.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc3", src);

            IRemotingHelper remoteInstance = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj exInfo = remoteInstance.GetExchangeInfo();
            // When moving into Exchange subfolders is not available, the explanatory label appears
            // only when ModExch is at least 4 on a mailbox server that is not an Edge server.
            if (exInfo.MoveToExchangeFodlerEnabled)
            {
                RB_ExchangeSub.Enabled = true;
                TXB_SubFolder.Enabled = true;
            }
            else
            {
                bool ex2013 = (exInfo.ModExch >= 4 && !exInfo.IsEdgeServer && exInfo.IsMailboxServer);
                lbMoveExchangeSubDisabled.Visible = ex2013;
                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;

            }
            // bool.ToString yields "True" or "False", matching the 'True' comparison in
            // setEnabled.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();
            // The Exchange junk-folder option needs ModExch of 2 or more.
            if (exInfo.ModExch >= 2)
            {
                RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();
        }


        public override void InitPage(string tabId, object obj, bool postback)
        {
            BlocklistObj blocklist = (BlocklistObj)obj;
            // ActionType holds one value, so at most one of the three radios ends up checked;
            // Perform actions is set only when the other two are off.
            RB_Quarantine.Checked = blocklist.Actions.ActionType == ActionType.Quarantine;
            RB_DelMail.Checked = blocklist.Actions.ActionType == ActionType.DeleteMail;
            if (RB_Quarantine.Checked || RB_DelMail.Checked)
            {
                RB_PerformActions.Checked = false;
            }
            else
            {
                RB_PerformActions.Checked = blocklist.Actions.ActionType == ActionType.PerformActions;
            }
            // The action details and their texts are loaded whatever the action type, so switching
            // to Perform actions later shows the earlier values.
            chkDeliverToMailbox.Checked = blocklist.Actions.IsDeliverEmailToMailbox;
            RB_Inbox.Checked = blocklist.Actions.ActionDeliveryType == ActionDeliveryType.MailboxInbox;
            RB_ExchangeJunk.Checked = blocklist.Actions.ActionDeliveryType == ActionDeliveryType.ExchangeJunkFolder;
            RB_ExchangeSub.Checked = blocklist.Actions.ActionDeliveryType == ActionDeliveryType.ExchangeSubFolder;
            TXB_SubFolder.Text = blocklist.Actions.ExchangeMailboxSubfolder;
            chkSendToEmail.Checked = blocklist.Actions.IsSendToEmail;
            TXB_Email.Text = blocklist.Actions.SendToEmail;
            chkMoveToFolder.Checked = blocklist.Actions.IsSaveToSpecifiedFolder;
            TXB_Folder.Text = blocklist.Actions.SaveToSpecifiedFolder;
            chkTagEmail.Checked = blocklist.Actions.IsTagEmailWithText;
            TXB_Tag.Text = blocklist.Actions.TagEmailWithText;
            // A tag type outside the three handled cases leaves the dropdown's current selection.
            switch (blocklist.Actions.ActionTagType)
            {
                case ActionTagType.PrependSubject:
                    ddlTag.SelectedValue = "0";
                    break;
                case ActionTagType.AppendSubject:
                    ddlTag.SelectedValue = "1";
                    break;
                case ActionTagType.HeaderTag:
                    ddlTag.SelectedValue = "2";
                    break;
                default:
                    break;
            }
            chkAppendBlockReason.Checked = blocklist.Actions.IsAppendBlockReasonToSubject;
            CHK_Log.Checked = blocklist.Actions.IsLog;
            TXB_LogFile.Text = blocklist.Actions.LogPath;
        }

        public override object SavePage(object obj)
        {
            BlocklistObj blocklist = (BlocklistObj)obj;
            // Anything other than the Quarantine or Delete radio is saved as PerformActions,
            // including the case where no radio is checked.
            if (RB_Quarantine.Checked)
            {
                blocklist.Actions.ActionType = ActionType.Quarantine;
            }
            else if (RB_DelMail.Checked)
            {
                blocklist.Actions.ActionType = ActionType.DeleteMail;
            }
            else
            {
                blocklist.Actions.ActionType = ActionType.PerformActions;
            }
            blocklist.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;
            // If no delivery radio is checked, the previous ActionDeliveryType is kept.
            if (RB_Inbox.Checked)
            {
                blocklist.Actions.ActionDeliveryType = ActionDeliveryType.MailboxInbox;
            }
            else if (RB_ExchangeJunk.Checked)
            {
                blocklist.Actions.ActionDeliveryType = ActionDeliveryType.ExchangeJunkFolder;
            }
            else if (RB_ExchangeSub.Checked)
            {
                blocklist.Actions.ActionDeliveryType = ActionDeliveryType.ExchangeSubFolder;
            }
            // Text fields are saved even when their checkbox is off, so the values survive being
            // switched off and on again.
            blocklist.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
            blocklist.Actions.IsSendToEmail = chkSendToEmail.Checked;
            blocklist.Actions.SendToEmail = TXB_Email.Text;
            blocklist.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            blocklist.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
            blocklist.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            blocklist.Actions.TagEmailWithText = TXB_Tag.Text;
            // A value outside "0" to "2" leaves ActionTagType unchanged.
            switch ( ddlTag.SelectedValue )
            {
                case "0":
                    blocklist.Actions.ActionTagType = ActionTagType.PrependSubject;
                    break;
                case "1":
                    blocklist.Actions.ActionTagType = ActionTagType.AppendSubject;
                    break;
                case "2":
                    blocklist.Actions.ActionTagType = ActionTagType.HeaderTag;
                    break;
                default:
                    break;
            }
            blocklist.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            blocklist.Actions.IsLog = CHK_Log.Checked;
            blocklist.Actions.LogPath = TXB_LogFile.Text;

            return blocklist;
        }

		protected override void OnInit(EventArgs e)
		{
			// The strings provider is initialized here, during Init, ahead of Page_Load reading
			// captions and alert texts from it.
			base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
	}
}
