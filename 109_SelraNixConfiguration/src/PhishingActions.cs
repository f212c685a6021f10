/*
 * Edits the actions applied to mail flagged by the scanner that this configuration object drives:
 * quarantine, delete, or a custom set of actions (mailbox delivery, forwarding, saving to a
 * folder, tagging, appending the block reason) plus optional logging. Page_Load localizes the
 * headers and tag dropdown, then registers client script that enables or disables controls and
 * validates input before submit. It also asks the remoting helper which Exchange delivery targets
 * the server supports and records that in two hidden fields that the script reads. InitPage copies
 * the configuration object's Actions into the controls, and SavePage writes the controls back into
 * the same object.
 */
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab page whose controls mirror the fields of the configuration object's Actions; the host
    /// loads it through InitPage and reads it back through SavePage, while Page_Load adds the
    /// client-side behaviour.
    /// </summary>
    public class PhishingActions : TabPage
    {
        /// <summary>
        /// Receives the header markup built in Page_Load; SuffixContainer receives the matching
        /// closing markup.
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
        /// <summary>
        /// Its items must carry the values "0", "1" and "2", because Page_Load relabels them with
        /// FindByValue, and InitPage and SavePage map those same values to tag types.
        /// </summary>
        protected DropDownList ddlTag;
        protected CheckBox chkAppendBlockReason;
        protected Label lblLoggingOptionsHeader;
        protected CheckBox CHK_Log;
        protected TextBox TXB_LogFile;
        /// <summary>
        /// Holds "True" or "False" from bool.ToString(); the client script compares it with 'True'
        /// to keep the Exchange junk folder radio disabled.
        /// </summary>
        protected HiddenField hfJunkEmailPermanentlyDisabled;
        /// <summary>
        /// Same convention as the junk-folder field, but it locks both the Exchange subfolder radio
        /// and its text box.
        /// </summary>
        protected HiddenField hfSubFolderPermanentlyDisabled;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
       
        /// <summary>
        /// Event fired on page load. Initializes javascript strings for validation and interface
        /// </summary>
        /// <param name="sender">passed argument</param>
        /// <param name="e">passed argument</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Combines the localized heading with the actions image into the container header; the
            // strings provider must already be initialized, which OnInit does.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            // FindByValue returns null when no item has that value, so a missing item in the
            // markup makes this line throw.
            ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");

            // The script embeds each control's ClientID so the browser code finds the rendered
            // elements, and inserts localized messages into single-quoted alerts. setEnabled
            // disables every action option when Perform actions is unchecked and hides the
            // 'rowInfo' row; otherwise it enables them and then narrows each text box to its own
            // checkbox. The log box always follows its checkbox, and the hidden fields are applied
            // last so Exchange options stay off. validateInput runs the checks in order and stops
            // at the first failure, which shows its own alert.
            string script =
                @"<script language=""javascript"" type=""text/javascript"">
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
   try 
   { 
	    if (CheckLogFile()==true && CheckMoveToFolder()==true && CheckEmailAddress()==true && CheckExchangeSubFolder()==true && CheckOptions()==true && CheckTags()==true)
	    {
		    return true;
	    }
	    else
	    {
		    return false;
	    }
   } 
   catch(err)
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
            // Registration is keyed on this type and "cc3", so the block is emitted once per page
            // even if Page_Load runs it again.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc3", script);

            // Exchange capabilities are queried on every load, postbacks included, so the enabled
            // state of the Exchange options is recomputed each time.
            var objremote = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj exchangeInfo = objremote.GetExchangeInfo();
            
            // check to see if edge, mailbox
            if (exchangeInfo.MoveToExchangeFodlerEnabled)
            {
              // If this passes, it should be safe to enabled Exchange SubFolder
              RB_ExchangeSub.Enabled = true;
              // The text box is enabled on the server together with the radio; the client script
              // still disables it when the subfolder radio is unchecked.
              TXB_SubFolder.Enabled = true;
            }
            else
            {
              // We can check to see if this is a warning
              bool warningBox = (exchangeInfo.ModExch >= 4 && !exchangeInfo.IsEdgeServer && exchangeInfo.IsMailboxServer);

              // The warning label appears only when the subfolder move is unavailable although
              // ModExch is at least 4 and the server is a mailbox server that is not an edge
              // server. For example, ModExch 4, mailbox, not edge gives a visible label, while
              // ModExch 3 keeps it hidden.
              lbMoveExchangeSubDisabled.Visible = warningBox;
              RB_ExchangeSub.Enabled = false;
              TXB_SubFolder.Enabled = false;
            }
            // Derived from the Enabled value just set, so it stays "True" exactly when the server
            // refused the option; setEnabled applies it after its own enabling so the browser
            // cannot turn the option back on.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();// If the Exchange Mailbox Subfolder is NOT enabled, then we can permanently disable it (i.e., it can never be enabled)

            // ModExch 2 or higher allows the Exchange junk mail folder; ModExch 1 disables the
            // radio and makes the hidden field below "True".
            if (exchangeInfo.ModExch >= 2) //supports junkmail folder
            {
                RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();// If the Exchange JunkMail Folder is NOT supported, disable it permanently (i.e., it can never be enabled)
        }

        /// <summary>
        /// Function loads the items and displays it in the interface
        /// </summary>
        /// <param name="tabId">id of the tab</param>
        /// <param name="obj">configuration object</param>
        /// <param name="postback">value of !Ispostback, for performance</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            // The cast throws InvalidCastException if the host passes any other type.
            PhishingObj config = (PhishingObj)obj;
            RB_Quarantine.Checked = config.Actions.ActionType == ActionType.Quarantine; 
            RB_DelMail.Checked = config.Actions.ActionType == ActionType.DeleteMail;
            // Keeps at most one of the three main radios checked. When ActionType matches none of
            // the three values, all of them end up unchecked.
            if ((RB_Quarantine.Checked) || (RB_DelMail.Checked))
            {
                RB_PerformActions.Checked = false;
            }
            else
            {
                RB_PerformActions.Checked = config.Actions.ActionType == ActionType.PerformActions;
            }
            chkDeliverToMailbox.Checked = config.Actions.IsDeliverEmailToMailbox;
            // Each radio tests for one delivery type. If the stored type matches none of them, no
            // folder is selected and CheckOptions blocks submit while delivery is checked.
            RB_Inbox.Checked = (config.Actions.ActionDeliveryType ==
                                                ActionDeliveryType.DeliverEmailToMailboxInbox);
            RB_ExchangeJunk.Checked = (config.Actions.ActionDeliveryType ==
                                                    ActionDeliveryType.DeliverEmailToMailboxExchangeJunkMailfolder);
            RB_ExchangeSub.Checked = (config.Actions.ActionDeliveryType ==
                                                    ActionDeliveryType.MoveEmailToSubfolderInMailbox);
            TXB_SubFolder.Text = config.Actions.ExchangeMailboxSubfolder;  
            chkSendToEmail.Checked = config.Actions.IsSendToEmail; 
            TXB_Email.Text = config.Actions.SendToEmail;
            chkMoveToFolder.Checked = config.Actions.IsSaveToSpecifiedFolder;
            TXB_Folder.Text = config.Actions.SaveToSpecifiedFolder;
            chkTagEmail.Checked = config.Actions.IsTagEmailWithText;
            TXB_Tag.Text = config.Actions.TagEmailWithText;
            // A tag type outside the three cases leaves the dropdown's current selection
            // unchanged.
            switch (config.Actions.ActionTagType)
            {
                case ActionTagType.PrependSubjectWithTag:
                    ddlTag.SelectedValue = "0";
                    break;
                case ActionTagType.AppendSubjectWithTag:
                    ddlTag.SelectedValue = "1";
                    break;
                case ActionTagType.AppendTagAfterMessageHeaders:
                    ddlTag.SelectedValue = "2";
                    break;
            }
            chkAppendBlockReason.Checked = config.Actions.IsAppendBlockReasonToSubject;
            CHK_Log.Checked = config.Actions.IsLog;
            TXB_LogFile.Text = config.Actions.LogPath;
        }

        /// <summary>
        /// Method saves the configuration page into the object page
        /// </summary>
        /// <param name="obj">configuration object</param>
        /// <returns>configuration object</returns>
        public override object SavePage(object obj)
        {
            PhishingObj config = (PhishingObj)obj;
            // Any state other than Quarantine or Delete checked is saved as PerformActions,
            // including the case where no main radio is checked.
            if (RB_Quarantine.Checked)
            {
                config.Actions.ActionType = ActionType.Quarantine;
            }
            else if (RB_DelMail.Checked)
            {
                config.Actions.ActionType = ActionType.DeleteMail;
            }
            else
            {
                config.Actions.ActionType = ActionType.PerformActions;
            }
            config.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;

            // When none of the three folder radios is checked, ActionDeliveryType keeps whatever
            // value the object already held.
            if (RB_Inbox.Checked)
            {
                config.Actions.ActionDeliveryType = ActionDeliveryType.DeliverEmailToMailboxInbox;
            }
            else if (RB_ExchangeJunk.Checked)
            {
                config.Actions.ActionDeliveryType = ActionDeliveryType.DeliverEmailToMailboxExchangeJunkMailfolder;
            }
            else if (RB_ExchangeSub.Checked)
            {
                config.Actions.ActionDeliveryType = ActionDeliveryType.MoveEmailToSubfolderInMailbox;
            }

            // Text values are saved whether or not their checkbox is ticked, so a path or address
            // typed earlier stays stored while its action is off.
            config.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
            config.Actions.IsSendToEmail = chkSendToEmail.Checked;
            config.Actions.SendToEmail = TXB_Email.Text; 
            config.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            config.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
            config.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            config.Actions.TagEmailWithText = TXB_Tag.Text;
            // A selected value other than "0", "1" or "2" leaves ActionTagType as it was.
            switch (ddlTag.SelectedValue)
            {
                case "0":
                    config.Actions.ActionTagType = ActionTagType.PrependSubjectWithTag;
                    break;
                case "1":
                    config.Actions.ActionTagType = ActionTagType.AppendSubjectWithTag;
                    break;
                case "2":
                    config.Actions.ActionTagType = ActionTagType.AppendTagAfterMessageHeaders;
                    break;
            }
            config.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            config.Actions.IsLog = CHK_Log.Checked;
            config.Actions.LogPath = TXB_LogFile.Text;
            // Returns the same instance it received, now updated in place, so the caller's
            // reference already holds the changes.
            return config;
        }

        /// <summary>
        /// Raises OnInit event
        /// </summary>
        /// <param name="e">passed arg</param>
        protected override void OnInit(EventArgs e)
        {
            // BeginInit and EndInit run during Init, which ASP.NET raises before Load, so the
            // strings provider is ready when Page_Load calls GetString.
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
    }
}
