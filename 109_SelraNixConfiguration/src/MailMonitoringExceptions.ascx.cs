/*
 * Prepares display text for the Exceptions tab of the mail monitoring editor, which holds the
 * sender and recipient exception inputs and lists. Page_Load wraps the control in the shared
 * container header and footer and gives the two entry-type dropdowns localized item texts.
 */
using System;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class MailMonitoringExceptions : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label lblSenderExceptionHeader;
        protected Label lblSenderExceptionTitle;
        protected TextBox txtSenderExceptionUserResolved;
        protected TextBox txtSenderExceptionUserOrGroup;
        protected DropDownList ddlSenderExceptionUserType;
        protected ListBox lstSenderExceptions;
        protected Label lblRecipientExceptionHeader;
        protected Label lblRecipientExceptionTitle;
        protected TextBox txtRecipientExceptionUserResolved;
        protected TextBox txtRecipientExceptionUserOrGroup;
        protected DropDownList ddlRecipientExceptionUserType;
        protected ListBox lstRecipientExceptions;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// The strings provider is initialized here, before Page_Load reads texts from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
             this.StringsProvider1.EndInit();
        
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // The header uses the localized exceptions title and the exceptions icon, and
            // getLowContainerHeader supplies the matching footer text.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,this.StringsProvider1.GetString("/MailMonitoringExceptions_ascx.Title") , "~/Img/mail_monitoring_exceptions.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            //change drop down list text
            if(this.ddlRecipientExceptionUserType.Items.FindByValue("1") != null)
            {
                // Only values "0" and "1" get labels here, taken from the General control's
                // ddlUser and ddlEmailAddress keys. Each item is checked first, so one that is
                // missing from the markup is skipped instead of throwing.
                this.ddlRecipientExceptionUserType.Items.FindByValue("1").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlEmailAddress");  
            }

            if(this.ddlRecipientExceptionUserType.Items.FindByValue("0") != null)
            {
                this.ddlRecipientExceptionUserType.Items.FindByValue("0").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlUser");
            }
            
            if(this.ddlSenderExceptionUserType.Items.FindByValue("1") != null)
            {
                // The sender dropdown gets the same two labels as the recipient dropdown.
                this.ddlSenderExceptionUserType.Items.FindByValue("1").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlEmailAddress");
            }

            if (this.ddlSenderExceptionUserType.Items.FindByValue("0") != null)
            {
                this.ddlSenderExceptionUserType.Items.FindByValue("0").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlUser");
            }

            
        }
    }
}
