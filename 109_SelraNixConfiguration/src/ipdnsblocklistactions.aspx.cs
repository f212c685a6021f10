/*
 * Builds an ASP.NET settings tab that edits the Actions part of an IPDNSBlocklistObj, the settings
 * for what happens to messages handled by the DNS_BL filter and whether they are logged. InitPage
 * copies the stored Actions values into the controls, and SavePage copies them back into the same
 * object. Page_Load sets localized texts and asks the remoting helper whether the DNS_BL filter is
 * active and which delivery destinations the server allows. It then registers client script
 * defining setEnabled, which greys controls as options change, and validateInput, which checks
 * input. Two hidden fields filled with "True" or "False" carry the server's limits to that script,
 * and OnInit must complete the strings provider setup before any GetString call.
 */
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    /// <summary>
    /// A TabPage whose InitPage and SavePage overrides are the load and store hooks; both cast
    /// their argument to IPDNSBlocklistObj, so any other object type throws InvalidCastException.
    /// </summary>
    public class ipdnsblocklistactions : TabPage
    {
        /// <summary>
        /// This label and SuffixContainer get their Text in Page_Load from the MasterClass header
        /// helpers, not from markup.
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
        /// Item values "0", "1" and "2" link this list to the ActionTagType switches in InitPage
        /// and SavePage and to the texts set in Page_Load; all three values must exist, or
        /// FindByValue returns null and Page_Load throws.
        /// </summary>
        protected DropDownList ddlTag;
        protected CheckBox chkAppendBlockReason;
        protected Label lblLoggingOptionsHeader;
        protected CheckBox CHK_Log;
        protected TextBox TXB_LogFile;
        /// <summary>
        /// Together with hfSubFolderPermanentlyDisabled, this sends "True" or "False"
        /// (bool.ToString) to the browser so setEnabled can keep RB_ExchangeJunk, RB_ExchangeSub
        /// and TXB_SubFolder off after enabling the rest. The script compares exactly against
        /// 'True', so the casing from ToString matters.
        /// </summary>
        protected HiddenField hfJunkEmailPermanentlyDisabled;
        protected HiddenField hfSubFolderPermanentlyDisabled;
        /// <summary>
        /// Supplies every localized string, both for server controls and for the alert texts built
        /// into the client script; OnInit runs its BeginInit/EndInit pair first.
        /// </summary>
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        /// <summary>
        /// Initializes the GUI when the page loads.
        /// </summary>
        /// <param name="sender">Sender of the request.</param>
        /// <param name="e">Arguments of the event.</param> 
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, since there is no IsPostBack check, so
            // texts, script and enabled states are rebuilt each time.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();
            this.ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            this.ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            this.ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            // False when the DNS_BL filter level is FilterLevel_None; in that case the script ends
            // setEnabled by disabling the whole tblActions table.
            bool filterEnabled = IsActionsEnabled();
            string GrayScript = "";
            // Appended just before the closing brace of setEnabled, so it runs after every
            // per-control enable and overrides them; when the filter is active the string stays
            // empty and adds nothing.
            if (!filterEnabled)
                GrayScript = @"EnableDisableControl(tblActions, false);
";
            // Client IDs are spliced in because ASP.NET naming containers decide the rendered ids.
            // setEnabled works as a fixed cascade. If RB_PerformActions is unchecked, every action
            // control is disabled and rowInfo is hidden. Otherwise rowInfo shows, the destination
            // radios follow chkDeliverToMailbox, TXB_SubFolder follows RB_ExchangeSub, and each
            // text box or tag list follows its checkbox. The log box always follows CHK_Log.
            // Hidden-field overrides come last so server limits win. For example, with
            // chkDeliverToMailbox ticked but hfJunkEmailPermanentlyDisabled "True",
            // RB_ExchangeJunk is enabled and then disabled again.
            string Script = @"<script language=""javascript"" type=""text/javascript"">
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
   var tblActions = document.getElementById('tblActions');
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
" + GrayScript + @"}

function validateInput()
{
   var tblActions = document.getElementById('tblActions');
   try 
   { 
       if (!tblActions.disabled)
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
       else 
       { 
	        if (CheckLogFile()==true)
	        {
		        return true;
	        }
	        else
	        {
		        return false;
	        }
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

            // Keyed by this type and "cc3", so a repeat registration with the same pair is
            // ignored. validateInput runs all six checks while tblActions is enabled, but only
            // CheckLogFile when it is disabled. && stops at the first failing check, so one alert
            // shows. With logging on, CheckLogFile needs at least 4 characters ending in txt or
            // log: "C:\x.log" passes and "a.csv" fails. CheckMoveToFolder needs a drive-letter
            // path such as "C:\Spam". CheckOptions requires delivery, forwarding or a folder move,
            // so tagging alone is rejected.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc3", Script);
            // Server capabilities decide which delivery destinations are offered; the Enabled
            // values set below are then mirrored into the hidden fields for the script.
            ExchangeInfoObj eii = remotingHelper.GetExchangeInfo();
            if (eii.MoveToExchangeFodlerEnabled)
            {
                this.RB_ExchangeSub.Enabled = true;
                this.TXB_SubFolder.Enabled = true;
            }
            else
            {
                // Only decides whether the label lbMoveExchangeSubDisabled is shown, since the
                // subfolder option is disabled either way. For example, ModExch 4 on a mailbox
                // server that is not an edge server shows the label, while ModExch 3 hides it.
                bool inMailboxRole = eii.ModExch >= 4 && !eii.IsEdgeServer && eii.IsMailboxServer;
                lbMoveExchangeSubDisabled.Visible = inMailboxRole;
                this.RB_ExchangeSub.Enabled = false;
                this.TXB_SubFolder.Enabled = false;
            }
            // Must run after both branches have set RB_ExchangeSub.Enabled, so the hidden field
            // reflects the final state.
            hfSubFolderPermanentlyDisabled.Value = (!this.RB_ExchangeSub.Enabled).ToString();
            // RB_ExchangeJunk is offered only when ModExch is 2 or more; a value of 1 leaves it
            // disabled and hfJunkEmailPermanentlyDisabled set to "True".
            if (eii.ModExch >= 2)
            {
                this.RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                this.RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (!this.RB_ExchangeJunk.Enabled).ToString();
        }

        /// <summary>
        /// Scans the filter priority list for the DNS_BL entry and reports whether its level is
        /// anything other than FilterLevel_None. The loop stops at the first match. If no DNS_BL
        /// filter is listed, the result stays true and the actions remain editable. It makes its
        /// own remoting call rather than using the helper fetched in Page_Load.
        /// </summary>
        private bool IsActionsEnabled()
        {
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            FilterPriorityObj pInfo = remotingHelper.GetFilterPriorityInfo();
            bool IsActionsEnabled = true;
            foreach (FilterObj filter in pInfo.Filters)
            {
                if (filter.Id == (short)FilterType.DNS_BL)
                {
                    if (filter.FilterLevel != FilterLevelType.FilterLevel_None)
                    {
                        IsActionsEnabled = true;
                    }
                    else
                    {
                        IsActionsEnabled = false;
                    }
                    break;
                }
            }
            return IsActionsEnabled;
        }

        /// <summary>
        /// Read the configuration object settings to setup the page.
        /// </summary>
        /// <param name="tabId">ID of tab</param>
        /// <param name="obj">The configuration object.</param>
        /// <param name="postback">Indicates if the page was posted back.</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            // setting.Actions is dereferenced throughout, so the object must arrive with Actions
            // set.
            IPDNSBlocklistObj setting = (IPDNSBlocklistObj)obj;
            // If ActionType matches none of the three choices, all three radios stay unchecked,
            // and setEnabled then treats the actions as off.
            this.RB_Quarantine.Checked = setting.Actions.ActionType == ActionType.ActionType_Quarantine;
            this.RB_DelMail.Checked = setting.Actions.ActionType == ActionType.ActionType_DeleteEmail;
            // PerformActions is cleared whenever either other radio is checked, and otherwise set
            // only on an exact ActionType_PerformActions match.
            if (this.RB_Quarantine.Checked || this.RB_DelMail.Checked)
            {
                this.RB_PerformActions.Checked = false;
            }
            else
            {
                this.RB_PerformActions.Checked = setting.Actions.ActionType == ActionType.ActionType_PerformActions;
            }
            // Checkbox states and their text values load independently. A stored address, folder,
            // tag or subfolder is shown even when its option is off, and it survives a later save.
            this.chkDeliverToMailbox.Checked = setting.Actions.IsDeliverEmailToMailbox;
            // At most one of these three radios ends up checked. An unknown ActionDeliveryType
            // leaves all unchecked, which CheckOptions rejects when actions are performed and
            // delivery to mailbox is on.
            this.RB_Inbox.Checked = setting.Actions.ActionDeliveryType == ActionDeliveryType.ActionDeliveryType_Inbox;
            this.RB_ExchangeJunk.Checked = setting.Actions.ActionDeliveryType == ActionDeliveryType.ActionDeliveryType_ExchangeJunk;
            this.RB_ExchangeSub.Checked = setting.Actions.ActionDeliveryType == ActionDeliveryType.ActionDeliveryType_ExchangeMailboxSubfolder;
            this.TXB_SubFolder.Text = setting.Actions.ExchangeMailboxSubfolder;
            this.chkSendToEmail.Checked = setting.Actions.IsSendToEmail;
            this.TXB_Email.Text = setting.Actions.SendToEmail;
            this.chkMoveToFolder.Checked = setting.Actions.IsSaveToSpecifiedFolder;
            this.TXB_Folder.Text = setting.Actions.SaveToSpecifiedFolder;
            this.chkTagEmail.Checked = setting.Actions.IsTagEmailWithText;
            this.TXB_Tag.Text = setting.Actions.TagEmailWithText;
            // Maps the tag type onto the "0", "1" and "2" values of ddlTag; any other tag type
            // leaves the list's current selection untouched.
            switch (setting.Actions.ActionTagType)
            {
                case ActionTagType.ActionTagType_PrependSubject:
                    this.ddlTag.SelectedValue = "0";
                    break;
                case ActionTagType.ActionTagType_AppendSubject:
                    this.ddlTag.SelectedValue = "1";
                    break;
                case ActionTagType.ActionTagType_PrependHead:
                    this.ddlTag.SelectedValue = "2";
                    break;
            }
            this.chkAppendBlockReason.Checked = setting.Actions.IsAppendBlockReasonToSubject;
            this.CHK_Log.Checked = setting.Actions.IsLog;
            this.TXB_LogFile.Text = setting.Actions.LogPath;
        }

        /// <summary>
        /// Updates the configuration object when save is clicked.
        /// </summary>
        /// <param name="obj">The configuration object.</param>
        /// <returns>The config object containing the new set of options.</returns>
        public override object SavePage(object obj)
        {
            // Writes the controls back into the object it was given and returns that same object,
            // so the caller's reference sees the changes.
            IPDNSBlocklistObj setting = (IPDNSBlocklistObj)obj;
            // PerformActions is the fallback: if neither RB_Quarantine nor RB_DelMail is checked,
            // the result is PerformActions even when no radio was checked at all.
            if (RB_Quarantine.Checked)
            {
                setting.Actions.ActionType = ActionType.ActionType_Quarantine;
            }
            else if (RB_DelMail.Checked)
            {
                setting.Actions.ActionType = ActionType.ActionType_DeleteEmail;
            }
            else
            {
                setting.Actions.ActionType = ActionType.ActionType_PerformActions;
            }
            setting.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;

            // With none of the delivery radios checked, the previous ActionDeliveryType is kept,
            // because there is no final else.
            if (RB_Inbox.Checked)
            {
                setting.Actions.ActionDeliveryType = ActionDeliveryType.ActionDeliveryType_Inbox;
            }
            else if (RB_ExchangeJunk.Checked)
            {
                setting.Actions.ActionDeliveryType = ActionDeliveryType.ActionDeliveryType_ExchangeJunk;
            }
            else if (RB_ExchangeSub.Checked)
            {
                setting.Actions.ActionDeliveryType = ActionDeliveryType.ActionDeliveryType_ExchangeMailboxSubfolder;
            }
            // Text values are saved whether or not their checkbox is ticked, matching how InitPage
            // loads them.
            setting.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
            setting.Actions.IsSendToEmail = chkSendToEmail.Checked;
            setting.Actions.SendToEmail = TXB_Email.Text;
            setting.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            setting.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
            setting.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            setting.Actions.TagEmailWithText = TXB_Tag.Text;
            // Reverses the InitPage switch; a SelectedValue outside "0" to "2" keeps the stored
            // ActionTagType.
            switch (ddlTag.SelectedValue)
            {
                case "0":
                    setting.Actions.ActionTagType = ActionTagType.ActionTagType_PrependSubject;
                    break;
                case "1":
                    setting.Actions.ActionTagType = ActionTagType.ActionTagType_AppendSubject;
                    break;
                case "2":
                    setting.Actions.ActionTagType = ActionTagType.ActionTagType_PrependHead;
                    break;
            }
            setting.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            setting.Actions.IsLog = CHK_Log.Checked;
            setting.Actions.LogPath = TXB_LogFile.Text;
            return setting;
        }

        /// <summary>
        /// base.OnInit runs first, then the BeginInit/EndInit pair completes StringsProvider1 setup
        /// in the Init phase, which ASP.NET runs before Page_Load reads strings from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
    }
}
