/*
 * Drives a settings tab for new-sender handling: which action to take on a matching message and
 * the options that go with it. Page_Load puts localized text on the header and tag dropdown,
 * registers a browser script that enables or disables dependent controls and checks input before
 * submit, and asks the remoting helper whether delivery to an Exchange subfolder can be offered.
 * InitPage copies a NewSendersObj's Actions into the controls, and SavePage copies the controls
 * back into the same object. Both use the same mapping between dropdown values 0, 1 and 2 and
 * ActionTagType. Two hidden fields pass server-side enabled state to the script.
 */
using System;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mail;
using System.Text;
using MailEssentials.StringsProvider;
using MEC.UnicornLicSvc.Base;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab page whose controls mirror the Actions settings of a NewSendersObj; the object passed to
    /// InitPage and SavePage must be a NewSendersObj, or the casts there throw
    /// InvalidCastException.
    /// </summary>
    public class NewSendersActions : TabPage
	{
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblActionHeader;
        protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
        protected System.Web.UI.WebControls.RadioButton RB_DelMail;
        protected System.Web.UI.WebControls.RadioButton RB_PerformActions;
        protected System.Web.UI.WebControls.CheckBox chkDeliverToMailbox;
        protected System.Web.UI.WebControls.RadioButton RB_Inbox;
        protected System.Web.UI.WebControls.RadioButton RB_ExchangeJunk;
        protected System.Web.UI.WebControls.RadioButton RB_ExchangeSub;
        protected System.Web.UI.WebControls.Label lbMoveExchangeSubDisabled;
        protected System.Web.UI.WebControls.TextBox TXB_SubFolder;
        protected System.Web.UI.WebControls.CheckBox chkSendToEmail;
        protected System.Web.UI.WebControls.TextBox TXB_Email;
        protected System.Web.UI.WebControls.CheckBox chkMoveToFolder;
        protected System.Web.UI.WebControls.TextBox TXB_Folder;
        protected System.Web.UI.WebControls.CheckBox chkTagEmail;
        protected System.Web.UI.WebControls.TextBox TXB_Tag;
        protected System.Web.UI.WebControls.Label lblSpecifyTag;
        protected System.Web.UI.WebControls.DropDownList ddlTag;
        protected System.Web.UI.WebControls.CheckBox chkAppendBlockReason;
        protected System.Web.UI.WebControls.Label lblLoggingOptionsHeader;
        protected System.Web.UI.WebControls.CheckBox CHK_Log;
        protected System.Web.UI.WebControls.TextBox TXB_LogFile;
        /// <summary>
        /// Hold "True" or "False" from Page_Load, saying whether the matching radio button was
        /// disabled on the server, so the browser script does not turn it back on.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;
        /// <summary>
        /// The script's setEnabled compares this value with 'True', which matches what
        /// bool.ToString() produces.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

		#region Web Form Designer generated code

		/// <summary>
		/// The strings provider gets its BeginInit/EndInit pair before base.OnInit runs, so it is
		/// initialized before later page stages such as Page_Load call GetString.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

			base.OnInit(e);
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
            // Wraps the localized actions header and icon in the container markup shown above the
            // tab; SuffixContainer closes it below.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

			
			// Relies on the dropdown already holding items with values "0", "1" and "2", because
			// FindByValue returns null for a missing value; InitPage and SavePage use these same
			// values for the tag types.
			ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
			ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
			ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");

			// Client script built as one string, with each control's ClientID and localized error
			// texts spliced in, so the functions find the rendered elements and show translated
			// alerts. setEnabled turns the action options on only when "perform actions" is
			// chosen. Within those options, each text box follows its checkbox, and the subfolder
			// box follows its radio button. setEnabled also keeps the subfolder controls off
			// whenever the server marked them disabled. validateInput runs the checks in a fixed
			// order and stops at the first failure. For example, a log file ending in ".doc" fails
			// the extension check before the folder or e-mail checks run. Error texts sit inside
			// single quotes, so a text containing an apostrophe would end the literal.
			string script = @"<script language=""javascript"" type=""text/javascript"">
function setEnabled()
{
	var quarantinerb = document.getElementById(""" + this.RB_Quarantine.ClientID + @""");
	var deleteemailrb = document.getElementById(""" + this.RB_DelMail.ClientID + @""");
   var performactionsrb = document.getElementById(""" + this.RB_PerformActions.ClientID + @""");
   var delivertomailboxchk = document.getElementById(""" + this.chkDeliverToMailbox.ClientID + @""");
   var inboxrb = document.getElementById(""" + this.RB_Inbox.ClientID + @""");
   var exchangesubrb = document.getElementById(""" + this.RB_ExchangeSub.ClientID + @""");
   var subfoldertxt = document.getElementById(""" + this.TXB_SubFolder.ClientID + @""");
   var sendtoemailchk = document.getElementById(""" + this.chkSendToEmail.ClientID + @""");
   var emailtxt = document.getElementById(""" + this.TXB_Email.ClientID + @""");
   var movetofolderchk = document.getElementById(""" + this.chkMoveToFolder.ClientID + @""");
   var foldertxt = document.getElementById(""" + this.TXB_Folder.ClientID + @""");
   var tagemailchk = document.getElementById(""" + this.chkTagEmail.ClientID + @""");
   var tagtxt = document.getElementById(""" + this.TXB_Tag.ClientID + @""");
   var tagddl = document.getElementById(""" + this.ddlTag.ClientID + @""");
   var logchk = document.getElementById(""" + this.CHK_Log.ClientID + @""");
   var logtxt = document.getElementById(""" + this.TXB_LogFile.ClientID + @""");
   var blockreasonchk = document.getElementById(""" + this.chkAppendBlockReason.ClientID + @""");
   var mteNotice = document.getElementById('rowInfo');
   var junkpermdisabled = document.getElementById(""" + this.hfJunkEmailPermanentlyDisabled.ClientID + @""");
   var subpermdisabled = document.getElementById(""" + this.hfSubFolderPermanentlyDisabled.ClientID + @""");
   if(!performactionsrb.checked)
   {
       EnableDisableControl(delivertomailboxchk, false);
       EnableDisableControl(inboxrb, false);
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
           EnableDisableControl(exchangesubrb, false);  
           EnableDisableControl(subfoldertxt, false);  
       }     
       else  
       {  
           EnableDisableControl(inboxrb, true);  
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
       alert(err); }
   
}

function CheckLogFile()
{
	var LogFileCheckBox = document.getElementById(""" + this.CHK_Log.ClientID + @""");
	var LogFileTextBox = document.getElementById(""" + this.TXB_LogFile.ClientID + @""");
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
	var FolderTextBox = document.getElementById(""" + this.TXB_Folder.ClientID + @""");
	var MoveToFolderRB = document.getElementById(""" + this.chkMoveToFolder.ClientID + @""");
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
   var sendtoemailchk = document.getElementById(""" + this.chkSendToEmail.ClientID + @""");
   var emailtxt = document.getElementById(""" + this.TXB_Email.ClientID + @""");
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
   var exchangesubrb = document.getElementById(""" + this.RB_ExchangeSub.ClientID + @""");
   var subfoldertxt = document.getElementById(""" + this.TXB_SubFolder.ClientID + @""");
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
   var chkTagEmailsTxt = document.getElementById(""" + this.chkTagEmail.ClientID + @""");
   var TXB_TagTxt = document.getElementById(""" + this.TXB_Tag.ClientID + @""");
   if (chkTagEmailsTxt.checked)
   {
	    if (trm(TXB_TagTxt.value) == """")
	    {
		    alert('" + StringsProvider1.GetString("actionsNoTagError") + @"');
		    return false;
	    }
   }
   return true;
}
function CheckOptions()
{
   var performactionsrb = document.getElementById(""" + this.RB_PerformActions.ClientID + @""");
   var delivertomailboxchk = document.getElementById(""" + this.chkDeliverToMailbox.ClientID + @""");
   var sendtoemailchk = document.getElementById(""" + this.chkSendToEmail.ClientID + @""");
   var movetofolderchk = document.getElementById(""" + this.chkMoveToFolder.ClientID + @""");
   var tagemailchk = document.getElementById(""" + this.chkTagEmail.ClientID + @""");
   var appendblockreasonchk = document.getElementById(""" + this.chkAppendBlockReason.ClientID + @""");
   var inboxrb = document.getElementById(""" + this.RB_Inbox.ClientID + @""");
   var exchangesubrb = document.getElementById(""" + this.RB_ExchangeSub.ClientID + @""");
   
   if (performactionsrb.checked) 
   { 
       
       if ((!delivertomailboxchk.checked)&&(!sendtoemailchk.checked)&&(!movetofolderchk.checked)) 
       { 
		    alert('" + StringsProvider1.GetString("actionsChosenActionError") + @"');
		    return false;
       } 
       if (delivertomailboxchk.checked) 
       { 
           if ((!inboxrb.checked)&&(!exchangesubrb.checked)) 
           { 
		        alert('" + StringsProvider1.GetString("actionsChosenFolderError") + @"');
		        return false;
           } 
       } 
   } 
   
   return true;
}
</script>";

			// Registered under the page type and the key "cc3", so the block is emitted at most
			// once per page even if Page_Load runs for more than one instance.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc3", script);

            // Exchange information is fetched on every load, postbacks included, so the enabled
            // state of the subfolder option reflects the server's current answer.
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj infoObj = remotingHelper.GetExchangeInfo();

            // When moving to an Exchange folder is allowed, the subfolder radio and text box are
            // switched on; otherwise both are switched off.
            if (infoObj.MoveToExchangeFodlerEnabled)
            {
                RB_ExchangeSub.Enabled = true;
                TXB_SubFolder.Enabled = true;
            }
            else
            {
                // The notice explaining the disabled subfolder option is shown only when ModExch
                // is 4 or more, the server is not an edge server and it is a mailbox server. In
                // every other case the option is disabled silently.
                bool parseToBool = infoObj.ModExch >= 4 && infoObj.IsEdgeServer == false && infoObj.IsMailboxServer;
                lbMoveExchangeSubDisabled.Visible = parseToBool;
                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;
            }
            // These are written after the Enabled flags are final so the script sees the same
            // state the server rendered. RB_ExchangeJunk's flag is taken as it stands, because
            // this method never changes it.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();

		}

        /// <summary>
		/// Sets tab data
		/// </summary>
		/// <param name="obj">new senders settings (NewSendersObj)</param>
		override public void InitPage(string tabId, object obj, bool postback)
		{
            // The three main action radios are derived from the single ActionType value. If the
            // type is none of QUARANTINE, DELETE_EMAIL or PERFORM_ACTIONS, all three end up
            // unchecked.
            NewSendersObj objObj = (NewSendersObj)obj;
            
            this.RB_Quarantine.Checked = (objObj.Actions.ActionType == ActionType.QUARANTINE ? true : false);
            this.RB_DelMail.Checked = (objObj.Actions.ActionType == ActionType.DELETE_EMAIL ? true : false);
            if (this.RB_Quarantine.Checked || this.RB_DelMail.Checked)
            {
                this.RB_PerformActions.Checked = false;
            }
            else
            {
                this.RB_PerformActions.Checked = (objObj.Actions.ActionType == ActionType.PERFORM_ACTIONS ? true : false);
            }

			// Inbox and subfolder radios each reflect one ActionDeliveryType value. Any other
			// delivery type leaves both unchecked, and this method does not set RB_ExchangeJunk.
			this.chkDeliverToMailbox.Checked = objObj.Actions.IsDeliverEmailToMailbox;
			this.RB_Inbox.Checked = (objObj.Actions.ActionDeliveryType == ActionDeliveryType.INBOX ? true : false);
            this.RB_ExchangeSub.Checked = (objObj.Actions.ActionDeliveryType == ActionDeliveryType.EXCHANGE_SUBFOLDER ? true : false);
			// Text values are loaded even when their checkbox is off, so a value saved earlier
			// reappears when the option is switched back on.
			this.TXB_SubFolder.Text = objObj.Actions.ExchangeMailboxSubfolder;
			this.chkSendToEmail.Checked = objObj.Actions.IsSendToEmail;
			this.TXB_Email.Text = objObj.Actions.SendToEmail;
			this.chkMoveToFolder.Checked = objObj.Actions.IsSaveToSpecifiedFolder;
			this.TXB_Folder.Text = objObj.Actions.SaveToSpecifiedFolder;
			this.chkTagEmail.Checked = objObj.Actions.IsTagEmailWithText;
			this.TXB_Tag.Text = objObj.Actions.TagEmailWithText;
            // Maps the tag type to the dropdown values set up in Page_Load. For example,
            // APPEND_SUBJECT selects "1". Any other tag type leaves the current selection
            // unchanged.
            switch (objObj.Actions.ActionTagType)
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
			this.chkAppendBlockReason.Checked = objObj.Actions.IsAppendBlockReasonToSubject;
			this.CHK_Log.Checked = objObj.Actions.IsLog;
			this.TXB_LogFile.Text = objObj.Actions.LogPath;

		}

        /// <summary>
		/// Saves current tab data in the settings object.
		/// </summary>
		/// <param name="obj">new senders settings (NewSendersObj)</param>
		override public object SavePage(object obj)
		{
            // The checks run in order: Quarantine, then DelMail, and anything else falls through
            // to PERFORM_ACTIONS. So if neither of the first two is checked, the saved type is
            // PERFORM_ACTIONS even when no radio is checked.
            NewSendersObj objObj = (NewSendersObj)obj;
			if (this.RB_Quarantine.Checked)
			{
				objObj.Actions.ActionType = ActionType.QUARANTINE;
			}
			else if (this.RB_DelMail.Checked)
			{
				objObj.Actions.ActionType = ActionType.DELETE_EMAIL;
			}
			else
			{
				objObj.Actions.ActionType = ActionType.PERFORM_ACTIONS;
			}
			objObj.Actions.IsDeliverEmailToMailbox = this.chkDeliverToMailbox.Checked;
			// If none of the three delivery radios is checked, ActionDeliveryType keeps whatever
			// value the object already held.
			if (this.RB_Inbox.Checked)
			{
                objObj.Actions.ActionDeliveryType = ActionDeliveryType.INBOX;
			} 
            else if (this.RB_ExchangeJunk.Checked)
			{
                objObj.Actions.ActionDeliveryType = ActionDeliveryType.EXCHANGE_JUNK;
			}
			else if (this.RB_ExchangeSub.Checked)
			{
                objObj.Actions.ActionDeliveryType = ActionDeliveryType.EXCHANGE_SUBFOLDER;
			}
			// Text fields are saved whatever their checkbox state, so entered values persist while
			// an option is off; the browser-side checks, not this method, enforce that required
			// fields are filled.
			objObj.Actions.ExchangeMailboxSubfolder = this.TXB_SubFolder.Text;
			objObj.Actions.IsSendToEmail = this.chkSendToEmail.Checked;
			objObj.Actions.SendToEmail = this.TXB_Email.Text;
			objObj.Actions.IsSaveToSpecifiedFolder = this.chkMoveToFolder.Checked;
			objObj.Actions.SaveToSpecifiedFolder = this.TXB_Folder.Text;
			objObj.Actions.IsTagEmailWithText= this.chkTagEmail.Checked;
			objObj.Actions.TagEmailWithText = this.TXB_Tag.Text;
            // Reverses the mapping used in InitPage. For example, "2" becomes TAG_HEADER. Any
            // other value leaves ActionTagType unchanged.
            switch (ddlTag.SelectedValue)
            {
                case "0":
                    objObj.Actions.ActionTagType = ActionTagType.PREPEND_SUBJECT;
                    break;
                case "1":
                    objObj.Actions.ActionTagType = ActionTagType.APPEND_SUBJECT;
                    break;
                case "2":
                    objObj.Actions.ActionTagType = ActionTagType.TAG_HEADER;
                    break;
            }
			objObj.Actions.IsAppendBlockReasonToSubject = this.chkAppendBlockReason.Checked;
			objObj.Actions.IsLog = this.CHK_Log.Checked;
			objObj.Actions.LogPath = this.TXB_LogFile.Text;
            // The same object that was passed in is returned after being changed in place.
            return objObj;
		}
	}
}
