/*
 * Code-behind for a configuration tab that edits what happens to mail flagged by the URI DNS
 * blocklist: quarantine, delete, or a chosen set of actions, plus logging. InitPage copies the
 * stored URIDNSBlocklistObj's Actions into the controls, and SavePage writes the controls back
 * into the same object and returns it. On each load, Page_Load fills in localized text and
 * registers a client script whose setEnabled cascades enabled states and whose validateInput
 * checks the entries in the browser. It also asks the remoting helper for server information and
 * turns RB_ExchangeSub and RB_ExchangeJunk on or off. Two hidden fields carry that server-side
 * decision to the script, so the cascade never re-enables a radio the server ruled out.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab page for the blocklist actions. The host page is expected to call InitPage before
    /// rendering and SavePage after postback; both cast their argument to URIDNSBlocklistObj, so
    /// passing any other type throws InvalidCastException.
    /// </summary>
    public class uridnsblocklistactions : TabPage
	{
        /// <summary>
        /// Receives the top container header markup built in Page_Load; SuffixContainer receives
        /// the matching closing markup.
        /// </summary>
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblActionHeader;
        /// <summary>
        /// RB_Quarantine, RB_DelMail and RB_PerformActions select the action type; only
        /// RB_PerformActions unlocks the detailed options below it in setEnabled.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
        protected System.Web.UI.WebControls.RadioButton RB_DelMail;
        protected System.Web.UI.WebControls.RadioButton RB_PerformActions;
        protected System.Web.UI.WebControls.CheckBox chkDeliverToMailbox;
        /// <summary>
        /// RB_Inbox, RB_ExchangeJunk and RB_ExchangeSub pick the delivery target and matter only
        /// while chkDeliverToMailbox is checked.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton RB_Inbox;
        protected System.Web.UI.WebControls.RadioButton RB_ExchangeJunk;
        protected System.Web.UI.WebControls.RadioButton RB_ExchangeSub;
        /// <summary>
        /// Shown only when the subfolder option is off for a server that meets the condition
        /// computed in Page_Load.
        /// </summary>
        protected System.Web.UI.WebControls.Label lbMoveExchangeSubDisabled;
        protected System.Web.UI.WebControls.TextBox TXB_SubFolder;
        protected System.Web.UI.WebControls.CheckBox chkSendToEmail;
        protected System.Web.UI.WebControls.TextBox TXB_Email;
        protected System.Web.UI.WebControls.CheckBox chkMoveToFolder;
        protected System.Web.UI.WebControls.TextBox TXB_Folder;
        protected System.Web.UI.WebControls.CheckBox chkTagEmail;
        protected System.Web.UI.WebControls.TextBox TXB_Tag;
        protected System.Web.UI.WebControls.Label lblSpecifyTag;
        /// <summary>
        /// Items are matched by the values "0", "1" and "2", which InitPage and SavePage map to
        /// ActionTagType.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlTag;
        protected System.Web.UI.WebControls.CheckBox chkAppendBlockReason;
        protected System.Web.UI.WebControls.Label lblLoggingOptionsHeader;
        protected System.Web.UI.WebControls.CheckBox CHK_Log;
        protected System.Web.UI.WebControls.TextBox TXB_LogFile;
        /// <summary>
        /// Hold "True" or "False" from bool.ToString(), the exact text the script compares against,
        /// so setEnabled keeps these radios disabled whatever the checkbox state.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;
        protected System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        /// <summary>
        /// Source of every localized string used in the page text and in the script's alert
        /// messages.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		/// <summary>
		/// Builds the localized chrome, emits the client script and applies server-dependent
		/// availability; runs on every request, postbacks included.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{

			// The header HTML goes straight into a Label's Text, so it renders as markup around
			// the tab content.
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			(ddlTag.Items.FindByValue("0")).Text = StringsProvider1.GetString("actionsPrependSubject");
			(ddlTag.Items.FindByValue("1")).Text = StringsProvider1.GetString("actionsAppendSubject");
			(ddlTag.Items.FindByValue("2")).Text = StringsProvider1.GetString("actionsTagHead");

            string sString = @"<script language=""javascript"" type=""text/javascript"">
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
   var chkTagEmail = document.getElementById(""" + this.chkTagEmail.ClientID + @""");
   var TXB_Tag = document.getElementById(""" + this.TXB_Tag.ClientID + @""");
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

            // The type and the key "cc3" identify the block, so it is registered once per page
            // even if this runs again in the same request.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc3", sString);
            // Server facts come from the remoting helper on every load and are not cached in view
            // state.
            MEC.Configuration.Base.IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
            MEC.Configuration.Base.ExchangeInfoObj eInfo = rh.GetExchangeInfo();

            if (eInfo.MoveToExchangeFodlerEnabled)
            {
                this.RB_ExchangeSub.Enabled = true;
                this.TXB_SubFolder.Enabled = true;
            }
            else
            {
                // The condition reduces to ModExch >= 4 && IsMailboxServer && !IsEdgeServer; for
                // example ModExch 4 on a mailbox, non-edge server shows the label, while the same
                // value on an edge server hides it.
                bool lb = (eInfo.ModExch >= 4 && !(eInfo.IsEdgeServer || !eInfo.IsMailboxServer));
                lbMoveExchangeSubDisabled.Visible = lb;
                this.RB_ExchangeSub.Enabled = false;
                this.TXB_SubFolder.Enabled = false;
            }
            // Records the final enabled state so the browser cascade cannot override it; a
            // disabled radio gives "True".
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();

            // ModExch 1 leaves the junk radio disabled and writes "True" to the hidden field; 2 or
            // higher enables it.
            if (eInfo.ModExch >= 2)
            {
                this.RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                this.RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();
        }

        /// <summary>
        /// Loads the stored action settings into the controls; tabId and postback are not read
        /// here.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            MEC.Configuration.Base.URIDNSBlocklistObj thisObj = (MEC.Configuration.Base.URIDNSBlocklistObj)obj;

            // Each radio is checked only when its enum value matches, so a stored type matching
            // none of the three leaves all three unchecked.
            RB_Quarantine.Checked = (thisObj.Actions.ActionType == MEC.Configuration.Base.ActionType.QARANTINE_EMAIL);
            RB_DelMail.Checked = (thisObj.Actions.ActionType == MEC.Configuration.Base.ActionType.DELETE_EMAIL);

            // Quarantine and delete take priority: if either is set, RB_PerformActions is forced
            // off rather than compared.
            if (RB_Quarantine.Checked || RB_DelMail.Checked)
            {
                RB_PerformActions.Checked = false;
            }
            else
            {
                RB_PerformActions.Checked = (thisObj.Actions.ActionType == MEC.Configuration.Base.ActionType.PERFORM_ACTIONS);
            }
            chkDeliverToMailbox.Checked = thisObj.Actions.IsDeliverEmailToMailbox;
            // The three delivery radios are set independently; an unmatched ActionDeliveryType
            // leaves all of them unchecked.
            RB_Inbox.Checked = (thisObj.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.DELIVER_TO_INBOX);
            RB_ExchangeJunk.Checked = (thisObj.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.DELIVER_TO_EXCHANGEJUNK);
            RB_ExchangeSub.Checked = (thisObj.Actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.DELIVER_TO_EXCHANGESUB);
            // Text values load even when their checkbox is off, so they reappear if the user
            // re-enables the option.
            TXB_SubFolder.Text = thisObj.Actions.ExchangeMailboxSubfolder;
            chkSendToEmail.Checked = thisObj.Actions.IsSendToEmail;
            TXB_Email.Text = thisObj.Actions.SendToEmail;
            chkMoveToFolder.Checked = thisObj.Actions.IsSaveToSpecifiedFolder;
            TXB_Folder.Text = thisObj.Actions.SaveToSpecifiedFolder;
            chkTagEmail.Checked = thisObj.Actions.IsTagEmailWithText;
            TXB_Tag.Text = thisObj.Actions.TagEmailWithText;

            // An ActionTagType other than these three leaves the dropdown at its markup default
            // selection.
            switch (thisObj.Actions.ActionTagType)
            {
                case MEC.Configuration.Base.ActionTagType.PrependSubject:
                    ddlTag.SelectedValue = "0";
                    break;
                case MEC.Configuration.Base.ActionTagType.AppendSubject:
                    ddlTag.SelectedValue = "1";
                    break;
                case MEC.Configuration.Base.ActionTagType.TagHead:
                    ddlTag.SelectedValue = "2";
                    break;
            }
            chkAppendBlockReason.Checked = thisObj.Actions.IsAppendBlockReasonToSubject;
            CHK_Log.Checked = thisObj.Actions.IsLog;
            TXB_LogFile.Text = thisObj.Actions.LogPath;
        }

        /// <summary>
        /// Writes the control state back into the passed object and returns that same instance, not
        /// a copy.
        /// </summary>
        public override object SavePage(object obj)
        {
            MEC.Configuration.Base.URIDNSBlocklistObj thisObj = (MEC.Configuration.Base.URIDNSBlocklistObj)obj;

            // Any state with neither quarantine nor delete checked is saved as PERFORM_ACTIONS,
            // even if RB_PerformActions is also unchecked.
            if (RB_Quarantine.Checked)
            {
                thisObj.Actions.ActionType = MEC.Configuration.Base.ActionType.QARANTINE_EMAIL;
            }
            else if (RB_DelMail.Checked)
            {
                thisObj.Actions.ActionType = MEC.Configuration.Base.ActionType.DELETE_EMAIL;
            }
            else
            {
                thisObj.Actions.ActionType = MEC.Configuration.Base.ActionType.PERFORM_ACTIONS;
            }
            thisObj.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;
            // With no delivery radio checked, ActionDeliveryType keeps whatever value the object
            // already had.
            if (RB_Inbox.Checked)
            {
                thisObj.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.DELIVER_TO_INBOX;
            }
            else if (RB_ExchangeJunk.Checked)
            {
                thisObj.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.DELIVER_TO_EXCHANGEJUNK;
            }
            else if (RB_ExchangeSub.Checked)
            {
                thisObj.Actions.ActionDeliveryType = MEC.Configuration.Base.ActionDeliveryType.DELIVER_TO_EXCHANGESUB;
            }
            // Text fields are saved regardless of their checkboxes, keeping values the user
            // entered for options now turned off.
            thisObj.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
            thisObj.Actions.IsSendToEmail = chkSendToEmail.Checked;
            thisObj.Actions.SendToEmail = TXB_Email.Text;
            thisObj.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            thisObj.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
            thisObj.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            thisObj.Actions.TagEmailWithText = TXB_Tag.Text;
            // A selected value outside "0" to "2" leaves ActionTagType unchanged.
            switch (ddlTag.SelectedValue)
            {
                case "0":
                    thisObj.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.PrependSubject;
                    break;
                case "1":
                    thisObj.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.AppendSubject;
                    break;
                case "2":
                    thisObj.Actions.ActionTagType = MEC.Configuration.Base.ActionTagType.TagHead;
                    break;
            }
            thisObj.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            thisObj.Actions.IsLog = CHK_Log.Checked;
            thisObj.Actions.LogPath = TXB_LogFile.Text; ;

            return thisObj;
        }

        /// <summary>
        /// Runs the provider's ISupportInitialize begin/end pair after base initialization, before
        /// Page_Load reads strings from it.
        /// </summary>
        override protected void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }

        public uridnsblocklistactions()
        {
        }
    }
}
