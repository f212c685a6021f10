/*
 * Tab page of the anti-spoofing settings that shows and collects the actions taken on a flagged
 * message: quarantine, delete, or a set of delivery, forwarding, folder, tagging and logging
 * options. The host page calls InitPage with an AntiSpoofingObj to fill the controls and SavePage
 * to copy them back into that same object. Page_Load reads Exchange information on each request to
 * decide which delivery options can be enabled and stores that decision in hidden fields.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

using MEC.Configuration.Base;
using MEC.ConfigurationServices;   
 
namespace SelraNix.Configuration
{
	public class AntiSpoofingActions : TabPage
	{
        protected System.Web.UI.WebControls.Literal PrefixContainer;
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
        protected System.Web.UI.WebControls.HiddenField hfJunkEmailPermanentlyDisabled;
        protected System.Web.UI.WebControls.HiddenField hfSubFolderPermanentlyDisabled;
        protected System.Web.UI.WebControls.Literal SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Literal LtToHideActions;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("actionsHeader"), "~/Img/actions.gif");

            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            #region "Tag Email with Text: Dropdown list"
            // Only the text is localized; the values "0", "1" and "2" are what InitPage and
            // SavePage map to ActionTagType.
            ddlTag.Items.FindByValue("0").Text = StringsProvider1.GetString("actionsPrependSubject");
            ddlTag.Items.FindByValue("1").Text = StringsProvider1.GetString("actionsAppendSubject");
            ddlTag.Items.FindByValue("2").Text = StringsProvider1.GetString("actionsTagHead");
            #endregion

            IRemotingHelper landetroRemote = MasterClass.GetRemotingHelperInstance();
            ExchangeInfoObj exInfoObj = landetroRemote.GetExchangeInfo();

            // When moving to an Exchange folder is off, the subfolder option is always disabled.
            // The explanatory label appears only when ModExch is at least 4, the server is not an
            // edge server and it is a mailbox server.
            if (exInfoObj.MoveToExchangeFodlerEnabled == false)
            {
                bool mailboxServerCondition = (exInfoObj.ModExch >= 4 && exInfoObj.IsEdgeServer == false && exInfoObj.IsMailboxServer == true);

                lbMoveExchangeSubDisabled.Visible = mailboxServerCondition;

                RB_ExchangeSub.Enabled = false;
                TXB_SubFolder.Enabled = false;
            }
            else
            {
                RB_ExchangeSub.Enabled = true;
                TXB_SubFolder.Enabled = true;
            }
            // bool.ToString writes "True" or "False", recording for client-side code whether the
            // option is disabled by the server rather than by the user's choices.
            hfSubFolderPermanentlyDisabled.Value = (RB_ExchangeSub.Enabled == false).ToString();

            // The junk-folder option needs ModExch of 2 or more; otherwise it is disabled and
            // flagged in the hidden field the same way.
            if (exInfoObj.ModExch >= 2)
            {
                RB_ExchangeJunk.Enabled = true;
            }
            else
            {
                RB_ExchangeJunk.Enabled = false;
            }
            hfJunkEmailPermanentlyDisabled.Value = (RB_ExchangeJunk.Enabled == false).ToString();
        }

		/// <summary>
		/// obj must be an AntiSpoofingObj, or the cast throws. The tabId and postback arguments are
		/// not used here.
		/// </summary>
		public override void InitPage(string tabId, object obj, bool postback)
		{
			AntiSpoofingObj asObj = (AntiSpoofingObj) obj;

			RB_Quarantine.Checked = (asObj.Actions.ActionType == ActionType.Quarantine);
			RB_DelMail.Checked = (asObj.Actions.ActionType == ActionType.DeleteEmail);

			// Perform-actions is selected only when the stored type is PerformActions and neither
			// quarantine nor delete matched.
			if (RB_Quarantine.Checked || RB_DelMail.Checked)
			{
				RB_PerformActions.Checked = false;
			}
			else
			{
				RB_PerformActions.Checked = (asObj.Actions.ActionType == ActionType.PerformActions);
			}

            chkDeliverToMailbox.Checked = asObj.Actions.IsDeliverEmailToMailbox;

			RB_Inbox.Checked = (asObj.Actions.ActionDeliveryType == ActionDeliveryType.DeliverToMailRecipientsInbox);
			RB_ExchangeJunk.Checked = (asObj.Actions.ActionDeliveryType == ActionDeliveryType.MoveToExchangeUserJunkEmailFolder);
			RB_ExchangeSub.Checked = (asObj.Actions.ActionDeliveryType == ActionDeliveryType.MoveToExchangeUserMailboxSubfolder);
			TXB_SubFolder.Text = asObj.Actions.ExchangeMailboxSubfolder;

			chkSendToEmail.Checked = asObj.Actions.IsSendToEmail;
			TXB_Email.Text = asObj.Actions.SendToEmail;

			chkMoveToFolder.Checked = asObj.Actions.IsSaveToSpecifiedFolder;
			TXB_Folder.Text = asObj.Actions.SaveToSpecifiedFolder;

			chkTagEmail.Checked = asObj.Actions.IsTagEmailWithText;
			TXB_Tag.Text = asObj.Actions.TagEmailWithText;

			// Tag types other than the three listed leave the dropdown's current selection
			// unchanged.
			switch (asObj.Actions.ActionTagType)
			{
                case ActionTagType.PrependSubject:
                    ddlTag.SelectedValue = "0";
					break;

                case ActionTagType.AppendSubject:
                    ddlTag.SelectedValue = "1";
					break;

                case ActionTagType.TagHeader:
                    ddlTag.SelectedValue = "2";
					break;
			}

			chkAppendBlockReason.Checked = asObj.Actions.IsAppendBlockReasonToSubject;

			CHK_Log.Checked = asObj.Actions.IsLog;
			TXB_LogFile.Text = asObj.Actions.LogPath;

            // In SMTP mode, a script calling HideAction is emitted into the page so the client
            // hides the action options.
            if (asObj.RunningInSmtpMode)
            {
                LtToHideActions.Text = "<script type=\"text/javascript\">HideAction();</script>";
            }
		}


		/// <summary>
		/// Writes the control state into the passed AntiSpoofingObj and returns that same instance.
		/// Any radio state other than quarantine or delete is saved as PerformActions.
		/// </summary>
		public override object SavePage(object obj)
		{
			AntiSpoofingObj asObj = (AntiSpoofingObj) obj;

			if (RB_Quarantine.Checked)
			{
                asObj.Actions.ActionType = ActionType.Quarantine;
			}
			else if (RB_DelMail.Checked)
			{
                asObj.Actions.ActionType = ActionType.DeleteEmail;
			}
            else
			{
                asObj.Actions.ActionType = ActionType.PerformActions;
			}

            asObj.Actions.IsDeliverEmailToMailbox = chkDeliverToMailbox.Checked;

			// If none of the three delivery radios is checked, ActionDeliveryType keeps its
			// previous value; the subfolder text below is saved regardless.
			if (RB_Inbox.Checked)
			{
                asObj.Actions.ActionDeliveryType = ActionDeliveryType.DeliverToMailRecipientsInbox;
			}
			else if (RB_ExchangeJunk.Checked)
			{
				asObj.Actions.ActionDeliveryType = ActionDeliveryType.MoveToExchangeUserJunkEmailFolder;
			}
			else if (RB_ExchangeSub.Checked)
			{
				asObj.Actions.ActionDeliveryType = ActionDeliveryType.MoveToExchangeUserMailboxSubfolder;
			}
            asObj.Actions.ExchangeMailboxSubfolder = TXB_SubFolder.Text;

			asObj.Actions.IsSendToEmail = chkSendToEmail.Checked;
			asObj.Actions.SendToEmail = TXB_Email.Text;

			asObj.Actions.IsSaveToSpecifiedFolder = chkMoveToFolder.Checked;
			asObj.Actions.SaveToSpecifiedFolder = TXB_Folder.Text;

			asObj.Actions.IsTagEmailWithText = chkTagEmail.Checked;
			asObj.Actions.TagEmailWithText = TXB_Tag.Text;

			// A selected value outside "0" to "2" leaves ActionTagType unchanged.
			switch (ddlTag.SelectedValue)
			{
				case "0":
                    asObj.Actions.ActionTagType = ActionTagType.PrependSubject;
					break;

				case "1":
                    asObj.Actions.ActionTagType = ActionTagType.AppendSubject;
					break;

				case "2":
                    asObj.Actions.ActionTagType = ActionTagType.TagHeader;
					break;
			}

			asObj.Actions.IsAppendBlockReasonToSubject = chkAppendBlockReason.Checked;
            asObj.Actions.IsLog = CHK_Log.Checked;

			asObj.Actions.LogPath = TXB_LogFile.Text;

			return asObj;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			base.OnInit(e);
			// The strings provider is initialized after the base init, before Page_Load uses it
			// for the localized headers and dropdown text.
			StringsProvider1.BeginInit();
			StringsProvider1.EndInit();
		}
		
		#endregion

	}
}
