/*
 * Serves a configuration page for sender policy settings. It reads one settings object from a
 * remoting helper and hands it to every tab page control that sits directly in the tab strip's
 * page views. On Apply, those tabs fill a fresh object in turn, and the result is sent back.
 * SenderPolicyFramework owns this load and save cycle and the buttons, while
 * SenderPolicyFrameworkActions is one such tab, mapping the object's Actions part to radio
 * buttons, check boxes and text boxes. The actions tab also registers the client script that
 * checks input before Apply posts back, and it uses Exchange details to decide which delivery
 * options stay enabled.
 */
using System;
using System.Web;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;
using System.Security.Principal;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Hosts the tab strip and the Apply and Cancel buttons, and moves the settings object between
    /// the remoting helper and the tab pages.
    /// </summary>
    public class SenderPolicyFramework : Page
    {
        /// <summary>
        /// Set again in Page_Load on every request, including postbacks, because LoadSettings and
        /// SaveSettings rely on it and the button click handlers run after Load in the page
        /// lifecycle.
        /// </summary>
        IRemotingHelper remotingHelper;

        const string category = "ConfigurationUI";

        /// <summary>
        /// Passed to both PageLoadHelper calls together with the multipage and the strings
        /// provider.
        /// </summary>
        protected Label expiry_label;
        protected MEStringsProvider StringsProvider1;
        protected HtmlInputHidden folderhidden;
        protected Button btnApply;
        protected Button btnCancel;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadPageView Pageview2;
        protected RadPageView Pageview3;
        protected RadMultiPage RadMultiPage1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Runs on every request before anything else, and before the remoting helper is
            // fetched.
            PageLoadHelper.Licenses(this.RadMultiPage1, this.expiry_label, this.StringsProvider1);

            this.remotingHelper = MasterClass.GetRemotingHelperInstance();

            if ( !Page.IsPostBack)
            {
                // The Apply button's client click returns the result of validateInput, which the
                // actions tab registers; when it returns false, the browser does not post back and
                // the server-side Apply handler never runs.
                this.btnApply.Attributes.Add("onclick", "return(validateInput());");
                // Settings are loaded only on the first request; on a postback the controls keep
                // the values the user posted, so Apply saves the edits rather than the stored
                // values.
                LoadSettings();
                // Both the tab strip and its multipage are reset to index 0 so the first tab and
                // its page view are selected together.
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;
            }

            ((ControlItem)(RadTabStrip1.Tabs.FindTabByValue("General"))).Text = StringsProvider1.GetString("/SenderPolicyFramework_aspx.GeneralTab");
            ((ControlItem)(RadTabStrip1.Tabs.FindTabByValue("IPExceptions"))).Text = StringsProvider1.GetString("/SenderPolicyFramework_aspx.IPExceptionsTab");
            ((ControlItem)(RadTabStrip1.Tabs.FindTabByValue("EmailExceptions"))).Text = StringsProvider1.GetString("/SenderPolicyFramework_aspx.EmailExceptionsTab");
            ((ControlItem)(RadTabStrip1.Tabs.FindTabByValue("Actions"))).Text = StringsProvider1.GetString("/SenderPolicyFramework_aspx.ActionsTab");

            // Runs after the tab captions are set, on every request.
            PageLoadHelper.PluginGrouping(this.RadMultiPage1, this.expiry_label, this.StringsProvider1);
        }

        /// <summary>
        /// Fetches the stored settings and, when the result is not null, calls InitPage on each
        /// TabPage found among the direct child controls of each page view. TabPages nested deeper
        /// are not reached. When the fetch returns null, every control keeps its current value.
        /// </summary>
        private void LoadSettings()
        {
            SenderPolicyFrameworkObj spf = remotingHelper.GetSenderPolicyInfo();
            if (spf != null)
            {
                foreach (RadPageView pageview in RadTabStrip1.MultiPage.PageViews)
                {
                    for (int i = 0; i < pageview.Controls.Count; i++)
                    {
                        Control control = pageview.Controls[i];
                        if (control is TabPage)
                        {
                            TabPage tp = (TabPage)control;
                            // Every tab gets the same object and an empty tab id; each tab reads
                            // only the part it maps.
                            tp.InitPage("", spf, this.Page.IsPostBack); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the settings from scratch rather than editing the loaded copy. Each TabPage
        /// writes its fields into the object, and the object it returns is passed to the next tab
        /// in page view order. The result is sent to the remoting helper.
        /// </summary>
        private void SaveSettings()
        {
            SenderPolicyFrameworkObj spf = new SenderPolicyFrameworkObj() ; 
            foreach (RadPageView pageview in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageview.Controls.Count; i++)
                {
                   Control control = pageview.Controls[i];
                  if (control is TabPage)
                  {
                     TabPage tp = (TabPage)control;
                     // Each tab must return the object it was given (or a replacement) because the
                     // next tab continues from this return value; SenderPolicyFrameworkActions
                     // returns the same instance.
                     spf = (SenderPolicyFrameworkObj)tp.SavePage(spf);
                  }
                }
             }
             // Only the combined object is sent, once, after every tab has written to it.
             remotingHelper.SetSenderPolicyInfo(spf);
             // Reloads from the remoting helper so the form shows what was stored rather than what
             // was typed.
             LoadSettings();
        }

        
        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent wires Page_Load and the button handlers here, before base.OnInit, so
        /// they are attached before the Load and postback events are raised.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        { 
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.btnApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.btnCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        /// <summary>
        /// Saves the settings and shows the localized saved message in lblError, which is reused
        /// for status text.
        /// </summary>
        private void BTNApply_Click(object sender, System.EventArgs e)
        {
            // When the multipage is disabled, nothing is saved and no message appears; the
            // postback simply returns.
            if(RadMultiPage1.Enabled == false)
            {
                return;
            }
            
            SaveSettings();
            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("settingsSaved");
        }

        /// <summary>
        /// Discards unsaved edits by reinitializing every tab from the stored settings.
        /// </summary>
        private void BTNCancel_Click(object sender, System.EventArgs e)
        {
            LoadSettings();
        }

    }

    /// <summary>
    /// Tab page for the Actions part of the settings. It shows what happens to a message the check
    /// flags: quarantine, delete, or a set of actions such as delivering, forwarding, saving to a
    /// folder, tagging and logging. It also emits the client-side checks for these inputs.
    /// </summary>
    public class SenderPolicyFrameworkActions : TabPage
    {
        #region Web Form Designer generated code

        protected global::System.Web.UI.WebControls.Label PrefixContainer;

        protected global::System.Web.UI.WebControls.Label lblActionHeader;

        protected global::System.Web.UI.WebControls.RadioButton RB_Quarantine;

        protected global::System.Web.UI.WebControls.RadioButton RB_DelMail;

        protected global::System.Web.UI.WebControls.RadioButton RB_PerformActions;

        protected global::System.Web.UI.WebControls.CheckBox chkDeliverToMailbox;

        protected global::System.Web.UI.WebControls.RadioButton RB_Inbox;

        protected global::System.Web.UI.WebControls.RadioButton RB_ExchangeJunk;

        protected global::System.Web.UI.WebControls.RadioButton RB_ExchangeSub;

        protected global::System.Web.UI.WebControls.Label lbMoveExchangeSubDisabled;

        protected global::System.Web.UI.WebControls.TextBox TXB_SubFolder;

        protected global::System.Web.UI.WebControls.CheckBox chkSendToEmail;

        protected global::System.Web.UI.WebControls.TextBox TXB_Email;

        protected global::System.Web.UI.WebControls.CheckBox chkMoveToFolder;

        protected global::System.Web.UI.WebControls.TextBox TXB_Folder;

        protected global::System.Web.UI.WebControls.CheckBox chkTagEmail;

        protected global::System.Web.UI.WebControls.TextBox TXB_Tag;

        protected global::System.Web.UI.WebControls.Label lblSpecifyTag;

        protected global::System.Web.UI.WebControls.DropDownList ddlTag;

        protected global::System.Web.UI.WebControls.CheckBox chkAppendBlockReason;

        protected global::System.Web.UI.WebControls.Label lblLoggingOptionsHeader;

        protected global::System.Web.UI.WebControls.CheckBox CHK_Log;

        protected global::System.Web.UI.WebControls.TextBox TXB_LogFile;

        /// <summary>
        /// Carries "True" or "False" (from bool.ToString) to the client script, telling it the
        /// Exchange junk option was disabled on the server.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;

        /// <summary>
        /// Same as the junk flag, but for the Exchange subfolder option.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;

        protected global::System.Web.UI.WebControls.Label SuffixContainer;

        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs on every request, so the headers, dropdown captions, script and Exchange-dependent
        /// enabled states are rebuilt on postbacks as well.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Writing the toplogo container dynamically
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");
            // Writing the lowlogo container dynamically
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            // The dropdown must already hold items with values 0, 1 and 2; FindByValue returns
            // null for a value that is missing, and setting Text on it would then throw. These
            // same values are mapped to ActionTagType in InitPage and SavePage.
            ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            // The script embeds each control's ClientID, so it finds the rendered elements even
            // when they sit inside naming containers. Localized messages are written directly into
            // single-quoted JavaScript strings. validateInput chains its checks with &&, so it
            // stops at the first failing check and shows only that check's alert. In CheckLogFile,
            // the extension test applies only to names longer than three characters: "spf.log"
            // passes, while "spf.dat" fails when logging is on. The banned-character test applies
            // even when logging is off. CheckMoveToFolder's pattern needs a drive letter, so
            // "C:\Spam" passes and "\\server\share" fails. CheckOptions runs only when the
            // perform-actions option is chosen.
            ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");
            //Adding script dynamically
            var js = @"<script language=""javascript"" type=""text/javascript"">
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
" + ActionScriptHelper.GetActionScript() + @"}

function validateInput()
{
   try 
   { 
	    if (CheckLogFile()==true && CheckMoveToFolder()==true && CheckEmailAddress()==true && CheckExchangeSubFolder()==true && CheckOptions()==true && CheckTags()==true && CheckIPEmpty() && CheckEmailEmpty())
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
            // Registered under the key "cc3" for this type; ASP.NET emits a script block only once
            // per type and key, so repeated registration in one request does not duplicate it.
            this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc3", js);

            // Fetched locally here; this tab does not use the page's remotingHelper field.
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj eobj = remotingHelper.GetExchangeInfo();
            // The subfolder option and its text box stay usable only when the Exchange info allows
            // moving to an Exchange folder.
            RB_ExchangeSub.Enabled = (eobj.MoveToExchangeFodlerEnabled);
            TXB_SubFolder.Enabled = (eobj.MoveToExchangeFodlerEnabled);
            if (!eobj.MoveToExchangeFodlerEnabled) {
                // The notice label appears only when the folder move is disabled, ModExch is 4 or
                // more, and the server is neither an edge nor a client access server; in any other
                // case the option is simply greyed out.
                if ( (eobj.ModExch >= 4) && !eobj.IsEdgeServer && !eobj.IsClientAccessServer) {
                    lbMoveExchangeSubDisabled.Visible = true;
                }
                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;
            }
            // Records whether the subfolder radio ended up disabled, for the client script's
            // setEnabled logic.
            hfSubFolderPermanentlyDisabled.Value = (!RB_ExchangeSub.Enabled).ToString();

            // The Exchange junk option is enabled when ModExch is 2 or more; for example, a value
            // of 1 leaves it disabled and sets the hidden flag to "True".
            if (eobj.ModExch >= 2) {
                RB_ExchangeJunk.Enabled = true;
            } else {
                RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (!RB_ExchangeJunk.Enabled).ToString();
        }

        /// <summary>
        /// Copies the Actions part of the settings into the controls; obj must be a
        /// SenderPolicyFrameworkObj or the cast throws.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SenderPolicyFrameworkObj spfObj = (SenderPolicyFrameworkObj)obj;

            RB_Quarantine.Checked = (spfObj.Actions.ActionType == ActionType.Quarantine);
            RB_DelMail.Checked = (spfObj.Actions.ActionType == ActionType.DeleteMail);
            // Quarantine and delete take precedence: if either matches, perform actions is cleared
            // even if set earlier, so at most one of the three action radios ends up checked.
            if (RB_Quarantine.Checked || RB_DelMail.Checked)
            {
                RB_PerformActions.Checked = false;
            }
            else
            {
                RB_PerformActions.Checked = (spfObj.Actions.ActionType == ActionType.PerformActions);
            }
            chkDeliverToMailbox.Checked = spfObj.Actions.IsDeliverEmailToMailbox;
            // Each delivery radio is set from an equality test, so a delivery type other than
            // these three leaves all three unchecked.
            RB_Inbox.Checked = (spfObj.Actions.ActionDeliveryType == ActionDeliveryType.Inbox);
            RB_ExchangeJunk.Checked = (spfObj.Actions.ActionDeliveryType == ActionDeliveryType.ExchangeJunk);
            RB_ExchangeSub.Checked = (spfObj.Actions.ActionDeliveryType == ActionDeliveryType.ExchangeSubFoldler);
            TXB_SubFolder.Text = spfObj.Actions.ExchangeMailboxSubfolder;
            chkSendToEmail.Checked = spfObj.Actions.IsSendToEmail;
            TXB_Email.Text = spfObj.Actions.SendToEmail;
            chkMoveToFolder.Checked = spfObj.Actions.IsSaveToSpecifiedFolder;
            TXB_Folder.Text = spfObj.Actions.SaveToSpecifiedFolder;
            chkTagEmail.Checked = spfObj.Actions.IsTagEmailWithText;
            TXB_Tag.Text = spfObj.Actions.TagEmailWithText;
            // A tag type not listed here leaves the dropdown on its current selection.
            switch (spfObj.Actions.ActionTagType)
            {
                case ActionTagType.PrependSubject:
                    ddlTag.SelectedValue = "0";
                    break;
                case ActionTagType.AppendSubject:
                    ddlTag.SelectedValue = "1";
                    break;
                case ActionTagType.TagHead:
                    ddlTag.SelectedValue = "2";
                    break;
            }
            chkAppendBlockReason.Checked = spfObj.Actions.IsAppendBlockReasonToSubject;
            CHK_Log.Checked = spfObj.Actions.IsLog;
            TXB_LogFile.Text = spfObj.Actions.LogPath;
        }

        /// <summary>
        /// Writes the controls back into the Actions part of the passed object and returns that
        /// same instance for the next tab.
        /// </summary>
        public override object SavePage(object obj)
        {
            SenderPolicyFrameworkObj spfObj = (SenderPolicyFrameworkObj)obj;

            // Any state other than quarantine or delete, including no radio checked, is saved as
            // PerformActions.
            if (RB_Quarantine.Checked)
            {
                spfObj.Actions.ActionType = ActionType.Quarantine;
            }
            else if (RB_DelMail.Checked)
            {
                spfObj.Actions.ActionType = ActionType.DeleteMail;
            }
            else
            {
                spfObj.Actions.ActionType = ActionType.PerformActions;
            }
            spfObj.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;
            // If no delivery radio is checked, ActionDeliveryType keeps whatever value the passed
            // object already had.
            if (RB_Inbox.Checked)
            {
                spfObj.Actions.ActionDeliveryType = ActionDeliveryType.Inbox;
            }
            else if (RB_ExchangeJunk.Checked)
            {
                spfObj.Actions.ActionDeliveryType = ActionDeliveryType.ExchangeJunk;
            }
            else if (RB_ExchangeSub.Checked)
            {
                spfObj.Actions.ActionDeliveryType = ActionDeliveryType.ExchangeSubFoldler;
            }
            // Text fields are saved whatever the state of their check boxes, so a folder or
            // address typed while its option is off is still stored.
            spfObj.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;
            spfObj.Actions.IsSendToEmail = chkSendToEmail.Checked;
            spfObj.Actions.SendToEmail = TXB_Email.Text;
            spfObj.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
            spfObj.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;
            spfObj.Actions.IsTagEmailWithText = chkTagEmail.Checked;
            spfObj.Actions.TagEmailWithText = TXB_Tag.Text;
            // A selected value other than "0", "1" or "2" leaves ActionTagType as it was on the
            // object.
            switch (ddlTag.SelectedValue)
            {
                case "0":
                    spfObj.Actions.ActionTagType = ActionTagType.PrependSubject;
                    break;
                case "1":
                    spfObj.Actions.ActionTagType = ActionTagType.AppendSubject;
                    break;
                case "2":
                    spfObj.Actions.ActionTagType = ActionTagType.TagHead;
                    break;
            }
            spfObj.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            spfObj.Actions.IsLog = CHK_Log.Checked;
            spfObj.Actions.LogPath = TXB_LogFile.Text;
            return spfObj;
        }

        #endregion

        /// <summary>
        /// Completes the strings provider's initialization pair before base.OnInit, so the provider
        /// is ready before Page_Load reads localized strings from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            base.OnInit(e);
        }
    }
}
