/*
 * Renders the POP3 mailbox settings tab. On load it builds the container header and footer markup
 * and replaces the captions of the send-to and if-larger drop-down items with localized strings
 * looked up by each item's value. The inputs themselves are only read and written by client script
 * that calls the parent page's Load and Save web methods.
 */
using MailEssentials;
using MailEssentials.StringsProvider;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace SelraNix.Configuration
{
    public class POP2ExchangePOP3 : System.Web.UI.UserControl
    {
		protected Label PrefixContainer;
        protected CheckBox chkIsPOPEnabled;
        protected Label lblMailboxes;
        protected Label lblServer;
        protected TextBox txtServer;
        protected Label lblPort;
        protected TextBox txtPort;
        protected CheckBox chkSSL;
        protected CheckBox chkAcceptInvalidCertificate;
        protected Label lblLogin;
        protected TextBox txtLogin;
        protected Label lblPassword;
        protected TextBox txtPassword;
        protected HiddenField hdbPassword;
        protected Label lblDeliveryDesc;
        protected Label lblAlternateAddress;
        protected TextBox txtAlternativeAddress;
        protected Label lblSendMailTo;
        protected DropDownList ddlSendMailTo;
        protected Label lblPOP3Options;
        protected Label lblCheckEvery;
        protected TextBox txtCheckPeriod;
        protected Label lblMinutes;
        protected Label lblDoNotDownload;
        protected TextBox txtMaxSize;
        protected Label lblKB;
        protected Label lblDoNotDownload2;
        protected Label lblIfLarger;
        protected DropDownList ddlIfLarger;
		protected Label	SuffixContainer;
		protected MEStringsProvider StringsProvider1;
        /// <summary>
        /// Initializes the strings provider so the lookups in Page_Load work.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }
        protected void Page_Load(object sender, EventArgs e)
        {
			this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/POP2ExchangePOP3_ascx.Header"), "~/Img/pop_pop3.gif");
			this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// Captions come from the prefix plus the item Value, so each Value declared in markup
			// needs a matching string key; the Values themselves, which are what gets posted, stay
			// unchanged.
			foreach (ListItem li in this.ddlSendMailTo.Items)
			{
				li.Text = StringsProvider1.GetString("/POP2ExchangePOP3_ascx.ddlSendMailTo" + li.Value);
			}

			// Uses the same Value-to-key scheme for the options that apply when a message exceeds
			// the size limit.
			foreach (ListItem li in this.ddlIfLarger.Items)
			{
				li.Text = StringsProvider1.GetString("/POP2ExchangePOP3_ascx.ddlIfLarger" + li.Value);
			}

        }
    }
}
