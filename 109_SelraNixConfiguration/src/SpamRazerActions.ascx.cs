/*
 * Maps the `Actions` part of a `SpamRazerObj` onto a tab of radio buttons, checkboxes and text
 * boxes, and maps it back. `InitPage` copies `settings.Actions` into the controls. A client script
 * built in `Page_Load` works on those controls in the browser. `SavePage` then writes the control
 * values into the same object and returns it. `Page_Load` also asks the remoting helper which
 * delivery targets the server supports. It disables `RB_ExchangeSub` and `RB_ExchangeJunk` when
 * they are unavailable, and records that in two hidden fields so the script can tell a permanently
 * disabled option from one that is merely switched off.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab control for the action type, the delivery target, forwarding, saving to a folder,
    /// tagging and logging; it overrides the `TabPage` hooks `InitPage` and `SavePage`.
    /// </summary>
    public class SpamRazerActions : TabPage
    {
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
        /// Holds "True" or "False" as text from `bool.ToString`, set in `Page_Load`; `setEnabled`
        /// looks it up as `junkpermdisabled`.
        /// </summary>
        protected HiddenField hfJunkEmailPermanentlyDisabled;
        protected HiddenField hfSubFolderPermanentlyDisabled;
        protected Label SuffixContainer;
        /// <summary>
        /// Supplies every localized caption and alert text on this tab; it must be initialized in
        /// `OnInit` before `Page_Load` calls `GetString`.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs on every request, including postbacks, so the script, captions and
        /// server-capability checks are rebuilt each time.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The markup must already define `ddlTag` items with values "0", "1" and "2";
            // otherwise `FindByValue` finds nothing and setting `Text` throws. The same three
            // values are mapped to `ActionTagType` in `InitPage` and `SavePage`.
            this.ddlTag.Items.FindByValue("0").Text = this.StringsProvider1.GetString("actionsPrependSubject");
            this.ddlTag.Items.FindByValue("1").Text = this.StringsProvider1.GetString("actionsAppendSubject");
            this.ddlTag.Items.FindByValue("2").Text = this.StringsProvider1.GetString("actionsTagHead");

            #region JS

            // Builds the browser script. Each control's `ClientID` is embedded because the
            // rendered IDs differ from the server names. `validateInput` chains the six checks
            // with `&&`, so only the first failing check shows its alert. `CheckLogFile` trims the
            // path, then requires at least 4 characters and a "txt" or "log" ending when logging
            // is on, for example "spam.log". `CheckMoveToFolder` requires a drive-letter path such
            // as "C:\Spam"; "Spam" alone is rejected. `CheckOptions` requires delivery, forwarding
            // or saving under `PerformActions`; tagging alone is not enough.
            string Script = @"<script language=""javascript"" type=""text/javascript"">
function setEnabled()
{
	var quarantinerb = document.getElementById(""" + this.RB_Quarantine.ClientID + @""");
	var deleteemailrb = document.getElementById(""" + this.RB_DelMail.ClientID + @""");
   var performactionsrb = document.getElementById(""" + this.RB_PerformActions.ClientID + @""");
   var delivertomailboxchk = document.getElementById(""" + this.chkDeliverToMailbox.ClientID + @""");
   var inboxrb = document.getElementById(""" + this.RB_Inbox.ClientID + @""");
   var exchangejunkrb = document.getElementById(""" + this.RB_ExchangeJunk.ClientID + @""");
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
   var mteNotice = document.getElementById('rowInfo');" +

   @"   var junkpermdisabled = document.getElementById(""" + this.hfJunkEmailPermanentlyDisabled.ClientID + @""");
   var subpermdisabled = document.getElementById(""" + this.hfSubFolderPermanentlyDisabled.ClientID + @""");
" +

ActionScriptHelper.GetActionScript() +
 @"}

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
		alert('" + this.StringsProvider1.GetString("actionsNoLogFileError") + @"');
		return false;
	}
	if (LogFileTextBox.value.indexOf(""\"""")!=-1 || LogFileTextBox.value.indexOf(""/"")!=-1 || LogFileTextBox.value.indexOf(""*"")!=-1 || LogFileTextBox.value.indexOf(""?"")!=-1 || LogFileTextBox.value.indexOf(""<"")!=-1 || LogFileTextBox.value.indexOf("">"")!=-1 || LogFileTextBox.value.indexOf(""|"")!=-1)
	{
		alert('" + this.StringsProvider1.GetString("actionsCharactersLogFileError") + @"');
		return false;
	}
	else
	{
		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)
		{
			alert('" + this.StringsProvider1.GetString("actionsLongLogFileError") + @"');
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
		alert('" + this.StringsProvider1.GetString("actionsMoveFolderValueError") + @"');
		return false;
	}
   var rExp = /^(?:[a-zA-Z]\:)(\\.+)*\\?$/;                      
   if (MoveToFolderRB.checked == true && !FolderTextBox.value.match(rExp)) 
   {                                                                           
       alert('" + this.StringsProvider1.GetString("actionsInvalidPathError") + @"'); 
       return false;                                                           
   }                                                                           
	if (FolderTextBox.value.indexOf(""/"")!=-1 || FolderTextBox.value.indexOf(""*"")!=-1 || FolderTextBox.value.indexOf(""?"")!=-1 || FolderTextBox.value.indexOf(""<"")!=-1 || FolderTextBox.value.indexOf("">"")!=-1 || FolderTextBox.value.indexOf(""|"")!=-1)
	{
		alert('" + this.StringsProvider1.GetString("actionsMoveFolderCharactersError") + @"');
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
		    alert('" + this.StringsProvider1.GetString("actionsInvalidEmail") + @"');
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
		    alert('" + this.StringsProvider1.GetString("actionsSubFolderEmptyError") + @"');
		    return false;
	    }
   }
   return true;
}

function CheckTags()
{
   var chkTagEmail = document.getElementById(""" + this.chkTagEmail.ClientID + @""");
   var TXB_Tag = document.getElementById(""" + this.TXB_Tag.ClientID + @""");
   if (chkTagEmail.checked)
   {
	    if (trm(TXB_Tag.value) == """")
	    {
		    alert('" + this.StringsProvider1.GetString("actionsNoTagError") + @"');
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
   var exchangerb = document.getElementById(""" + this.RB_ExchangeJunk.ClientID + @""");
   var exchangesubrb = document.getElementById(""" + this.RB_ExchangeSub.ClientID + @""");
   
   if (performactionsrb.checked) 
   { 
       
       if ((!delivertomailboxchk.checked)&&(!sendtoemailchk.checked)&&(!movetofolderchk.checked)) 
       { 
		    alert('" + this.StringsProvider1.GetString("actionsChosenActionError") + @"');
		    return false;
       } 
       if (delivertomailboxchk.checked) 
       { 
           if ((!inboxrb.checked)&&(!exchangerb.checked)&&(!exchangesubrb.checked)) 
           { 
		        alert('" + this.StringsProvider1.GetString("actionsChosenFolderError") + @"');
		        return false;
           } 
       } 
   } 
   
   return true;
}
</script>";

            // Registration under this control's type and a fixed key, so ASP.NET emits the block
            // only once per page even if `Page_Load` registers it again.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc3", Script);
            #endregion

            // Fetches the server capabilities on each load; the results decide which delivery
            // radio buttons can be used.
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj exchangeInfo = remotingHelper.GetExchangeInfo();

            bool canMoveToSubFolder = exchangeInfo.MoveToExchangeFodlerEnabled;

            // When moving to a mailbox subfolder is supported, both the radio button and its
            // folder text box are enabled together.
            if (canMoveToSubFolder)
            {
                this.RB_ExchangeSub.Enabled = true;
                this.TXB_SubFolder.Enabled = true;
            }
            else
            {
                // The explanatory label is shown only when `ModExch` is at least 4 on a non-edge
                // mailbox server. For example, `ModExch` 3 disables the subfolder option silently,
                // with the label hidden.
                bool showLabel = exchangeInfo.ModExch >= 4 && !exchangeInfo.IsEdgeServer && exchangeInfo.IsMailboxServer;
                this.lbMoveExchangeSubDisabled.Visible = showLabel;
                this.RB_ExchangeSub.Enabled = false;
                this.TXB_SubFolder.Enabled = false;
            }
            // Stored after both branches so it reflects the final enabled state; `setEnabled`
            // reads it as `subpermdisabled`.
            this.hfSubFolderPermanentlyDisabled.Value = (!this.RB_ExchangeSub.Enabled).ToString();

            // A `ModExch` of 2 or more enables `RB_ExchangeJunk`. This threshold is independent of
            // the subfolder check above, so with 3 the junk option is available while the label
            // rule needs 4.
            if (exchangeInfo.ModExch >= 2)
            {
                this.RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                this.RB_ExchangeJunk.Enabled = false;
            }

            this.hfJunkEmailPermanentlyDisabled.Value = (!this.RB_ExchangeJunk.Enabled).ToString();
        }

        /// <summary>
        /// Loads the saved settings into the controls. `obj` must be a `SpamRazerObj`, or the cast
        /// throws.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SpamRazerObj settings = (SpamRazerObj)obj;

            // The three action radio buttons are set one by one from `ActionType`. An `ActionType`
            // outside these three values leaves all of them unchecked.
            if (settings.Actions.ActionType == ActionType.Quarantine)
                this.RB_Quarantine.Checked = true;
            else
                this.RB_Quarantine.Checked = false;

            if (settings.Actions.ActionType == ActionType.DeleteMessage)
                this.RB_DelMail.Checked = true;
            else
                this.RB_DelMail.Checked = false;

            // `RB_PerformActions` is checked only when neither of the first two radio buttons is
            // checked and the stored type is `PerformAction`.
            if (this.RB_Quarantine.Checked == true || this.RB_DelMail.Checked == true)
                this.RB_PerformActions.Checked = false;
            else
            {
                if (settings.Actions.ActionType == ActionType.PerformAction)
                    this.RB_PerformActions.Checked = true;
                else
                    this.RB_PerformActions.Checked = false;
            }

            this.chkDeliverToMailbox.Checked = settings.Actions.IsDeliverEmailToMailbox;


            // At most one delivery radio button is checked, matching `ActionDeliveryType`; any
            // other value leaves all three unchecked.
            if (settings.Actions.ActionDeliveryType == ActionDeliveryType.Inbox)
                this.RB_Inbox.Checked = true;
            else
                this.RB_Inbox.Checked = false;

            if (settings.Actions.ActionDeliveryType == ActionDeliveryType.ExchangeJunk)
                this.RB_ExchangeJunk.Checked = true;
            else
                this.RB_ExchangeJunk.Checked = false;

            if (settings.Actions.ActionDeliveryType == ActionDeliveryType.ExchangeMailboxSubfolder)
                this.RB_ExchangeSub.Checked = true;
            else
                this.RB_ExchangeSub.Checked = false;

            // The subfolder text is loaded even when the subfolder option is disabled, so a
            // previously saved value survives a save.
            this.TXB_SubFolder.Text = settings.Actions.ExchangeMailboxSubfolder;

            this.chkSendToEmail.Checked = settings.Actions.IsSendToEmail;
            this.TXB_Email.Text = settings.Actions.SendToEmail;

            this.chkMoveToFolder.Checked = settings.Actions.IsSaveToSpecifiedFolder;
            this.TXB_Folder.Text = settings.Actions.SaveToSpecifiedFolder;

            this.chkTagEmail.Checked = settings.Actions.IsTagEmailWithText;
            this.TXB_Tag.Text = settings.Actions.TagEmailWithText;

            // A tag type outside these three cases leaves `ddlTag` on whatever item it already had
            // selected.
            switch (settings.Actions.ActionTagType)
            {
                case ActionTagType.PrependSubject:
                    this.ddlTag.SelectedValue = "0";
                    break;
                case ActionTagType.AppendSubject:
                    this.ddlTag.SelectedValue = "1";
                    break;
                case ActionTagType.TagHead:
                    this.ddlTag.SelectedValue = "2";
                    break;
            }

            this.chkAppendBlockReason.Checked = settings.Actions.IsAppendBlockReasonToSubject;

            this.CHK_Log.Checked = settings.Actions.IsLog;
            this.TXB_LogFile.Text = settings.Actions.LogPath;
        }
        /// <summary>
        /// Writes the control values into `obj` in place and returns that same instance.
        /// </summary>
        public override object SavePage(object obj)
        {
            SpamRazerObj settings = (SpamRazerObj)obj;

            // Quarantine and delete are tested separately. `PerformAction` is used whenever
            // neither is checked, so a stored `ActionType` that `InitPage` could not show is saved
            // back as `PerformAction`.
            if (this.RB_Quarantine.Checked == true)
                settings.Actions.ActionType = ActionType.Quarantine;

            if (this.RB_DelMail.Checked == true)
                settings.Actions.ActionType = ActionType.DeleteMessage;

            if (!this.RB_Quarantine.Checked && !this.RB_DelMail.Checked)
                settings.Actions.ActionType = ActionType.PerformAction;

            settings.Actions.IsDeliverEmailToMailbox = this.chkDeliverToMailbox.Checked;


            // If none of the three delivery radio buttons is checked, `ActionDeliveryType` keeps
            // its previous value.
            if (this.RB_Inbox.Checked == true)
                settings.Actions.ActionDeliveryType = ActionDeliveryType.Inbox;
            else if (this.RB_ExchangeJunk.Checked == true)
                settings.Actions.ActionDeliveryType = ActionDeliveryType.ExchangeJunk;
            else if (this.RB_ExchangeSub.Checked == true)
                settings.Actions.ActionDeliveryType = ActionDeliveryType.ExchangeMailboxSubfolder;

            // The subfolder, forwarding address, folder and tag texts are saved even when their
            // checkbox is off, so they reappear when the option is turned back on.
            settings.Actions.ExchangeMailboxSubfolder = this.TXB_SubFolder.Text;

            settings.Actions.IsSendToEmail = this.chkSendToEmail.Checked;
            settings.Actions.SendToEmail = this.TXB_Email.Text;

            settings.Actions.IsSaveToSpecifiedFolder = this.chkMoveToFolder.Checked;
            settings.Actions.SaveToSpecifiedFolder = this.TXB_Folder.Text;

            settings.Actions.IsTagEmailWithText = this.chkTagEmail.Checked;
            settings.Actions.TagEmailWithText = this.TXB_Tag.Text;

            // Any selected value other than "0", "1" or "2" leaves `ActionTagType` unchanged.
            switch (this.ddlTag.SelectedValue)
            {
                case "0":
                    settings.Actions.ActionTagType = ActionTagType.PrependSubject;
                    break;
                case "1":
                    settings.Actions.ActionTagType = ActionTagType.AppendSubject;
                    break;
                case "2":
                    settings.Actions.ActionTagType = ActionTagType.TagHead;
                    break;
            }

            settings.Actions.IsAppendBlockReasonToSubject = this.chkAppendBlockReason.Checked;

            settings.Actions.IsLog = this.CHK_Log.Checked;
            settings.Actions.LogPath = this.TXB_LogFile.Text;
            return obj;
        }
        /// <summary>
        /// Raises <see cref="E:System.Web.UI.Control.Init" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // `TabPage.OnInit` records the postback flag first. The strings provider is then put
            // through `BeginInit`/`EndInit`, which happens during Init and therefore before
            // `Page_Load` uses it.
            base.OnInit(e);
            ((ISupportInitialize)this.StringsProvider1).BeginInit();
            ((ISupportInitialize)this.StringsProvider1).EndInit();
        }
    }
}
