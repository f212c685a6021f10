/*
 * Prepares the General tab of the mail monitoring editor. Page_Load builds the container header
 * and footer and gives the monitored-object, sender and recipient dropdowns localized item texts,
 * looking up each item by its value. The monitored-object dropdown gets labels for values "0" and
 * "1" from the ddlUser and ddlEmailAddress strings. The sender and recipient dropdowns also get
 * value "2" labelled with the ddlDomain string.
 */
using System;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class MailMonitoringGeneral : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label lblMailMonitorName;
        protected Label lblName;
        protected TextBox txtName;
        protected Label lblMailMonitoringGeneralHeader;
        protected Label rdbInbound;
        protected Label rdbOutbound;
        protected Label lblMonitoredEmailTitle;
        protected TextBox txtUserResolved;
        protected TextBox txtUserOrGroup;
        protected DropDownList ddlUserType;
        protected Label lblSenderTitle;
        protected TextBox txtSenderUserResolved;
        protected TextBox txtSenderUserOrGroup;
        protected DropDownList ddlSenderUserType;
        protected Label lblRecipientTitle;
        protected TextBox txtRecipientUserResolved;
        protected TextBox txtRecipientUserOrGroup;
        protected DropDownList ddlRecipientUserType;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialized before Page_Load reads texts from it.
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
             this.StringsProvider1.EndInit();
        
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // The header is built from the localized General title and its icon, and the footer
            // comes from getLowContainerHeader.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.Title") , "~/Img/mail_monitoring_general.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            //change drop down list text
            if (this.ddlUserType.Items.FindByValue("1") != null)
            {
                // Each item is looked up twice, once for the null check and once to set its Text;
                // a value absent from the markup leaves that item unchanged rather than throwing.
                this.ddlUserType.Items.FindByValue("1").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlEmailAddress"); 
            }

            if (this.ddlUserType.Items.FindByValue("0") != null)
            {
                this.ddlUserType.Items.FindByValue("0").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlUser");
            }

            if(this.ddlSenderUserType.Items.FindByValue("2") != null)
            {
                // Sender and recipient dropdowns have a third value, "2", which takes the domain
                // text.
                this.ddlSenderUserType.Items.FindByValue("2").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlDomain");
            }

            if(this.ddlSenderUserType.Items.FindByValue("1") != null)
            {
                this.ddlSenderUserType.Items.FindByValue("1").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlEmailAddress");
            }

            if(this.ddlSenderUserType.Items.FindByValue("0") != null)
            {
                this.ddlSenderUserType.Items.FindByValue("0").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlUser");
            }

            if(this.ddlRecipientUserType.Items.FindByValue("2") != null)
            {
                // Recipient labels repeat the sender ones for the same three values.
                this.ddlRecipientUserType.Items.FindByValue("2").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlDomain");
            }

            if (this.ddlRecipientUserType.Items.FindByValue("1") != null)
            {
                this.ddlRecipientUserType.Items.FindByValue("1").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlEmailAddress");
            }

            if(this.ddlRecipientUserType.Items.FindByValue("0") != null)
            {
                this.ddlRecipientUserType.Items.FindByValue("0").Text = this.StringsProvider1.GetString("/MailMonitoringGeneral_ascx.ddlUser");
            }
        }
    }
}
