/*
 * Renders the dial-up settings tab. On load it builds the container header and footer markup and
 * fills the profile list from the remoting helper's dial-up entries. When there are no profiles it
 * forces dial-on-demand and disables the profile-dependent inputs. It also localizes the frequency
 * options by their values.
 */
using MailEssentials;
using MailEssentials.StringsProvider;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    public class POP2ExchangeDialup : System.Web.UI.UserControl
    {
		protected Label PrefixContainer;
        protected CheckBox chkIsDialogEnabled;
        protected Label lblMailboxes;
        protected Label lblDialupProfile;
        protected DropDownList ddlDialup;
        protected RadioButton rdbIfNoConDial;
        protected RadioButton rdbProcessWhenCon;
        protected RadioButton rdbDialOnDemand;
        protected Label lblUsername;
        protected TextBox txtUsername;
        protected Label lblPassword;
        protected TextBox txtPassword;
        protected Label lblProcessEvery;
        protected TextBox txtProcessEvery;
        protected Label lblSchedule;
        protected Label lblSendEvery;
        protected DropDownList ddlFrequency;
        protected Label lblAt;
        protected DropDownList ddlTime;
        protected ListBox lstSchedule;
		protected Label	SuffixContainer;
		protected MEStringsProvider StringsProvider1;
        /// <summary>
        /// Initializes the strings provider before Page_Load uses it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }
        protected void Page_Load(object sender, EventArgs e)
        {
			this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/POP2ExchangeDialup_ascx.Header"), "~/Img/pop_dialup.gif");
			this.SuffixContainer.Text = MasterClass.getLowContainerHeader();
            var dialups = MasterClass.GetRemotingHelperInstance().GetDialupList();            
            // The list is cleared first so items are not appended a second time on postback.
            ddlDialup.Items.Clear();
            foreach(var s in dialups)
            {
                this.ddlDialup.Items.Add(s);
            }
			// With no profiles available, only dial-on-demand makes sense, so it is checked and
			// the profile, other connection modes and credential boxes are disabled.
			if (dialups.Count == 0)
			{
				this.ddlDialup.Enabled = false;
				this.rdbDialOnDemand.Checked = true;
                this.rdbIfNoConDial.Enabled = false;
				this.rdbProcessWhenCon.Enabled = false;
				this.txtPassword.Enabled = false;
				this.txtUsername.Enabled = false;
			}

			foreach (ListItem li in this.ddlFrequency.Items)
			{
				// The resource key is the item's Value appended to a fixed prefix, e.g. Value "1"
				// reads "/POP2ExchangeDialup_ascx.ddlFrequency1"; the markup values must have
				// matching string entries.
				li.Text = StringsProvider1.GetString("/POP2ExchangeDialup_ascx.ddlFrequency" + li.Value);
			}
        }
    }
}
