/*
 * Code-behind for the general tab of the disclaimer editor, where the rule's name, its target kind
 * (domain or user/group), the domain and the position are chosen. Each request localizes the
 * header, the footer and the two position options. The domain drop-down is filled from the shared
 * settings only on the first request, so a posted selection is not overwritten. A client script is
 * registered that shows either the domain table or the user/group table depending on which radio
 * button is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class DisclaimerGeneral : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDisclaimerName;
        protected Label lblName;
        protected TextBox txtName;
        protected Label lblDisclaimerGeneralHeader;
        protected Label lblTypeTitle;
        protected RadioButton rdbDomain;
        protected RadioButton rdbUser;
        protected Label lblDomainTitle;
        protected DropDownList ddlDomain;
        protected Label lblUserOrGroup;
        protected Label txtResolved;
        protected Label txtUserOrGroup;
        protected Label lblPositionTitle;
        protected DropDownList ddlPosition;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        protected HiddenField hdnResolvedUser;
        protected HiddenField hdnUser;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion

		/// <summary>
		/// DisclaimerGeneral user control load action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DisclaimerGeneral_ascx.Header"), "~/Img/disclaimer_general.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
			
			// Options are located by their markup values "1" and "2", so both must exist; a
			// missing one makes FindByValue return null and the assignment throw.
			ddlPosition.Items.FindByValue("1").Text = StringsProvider1.GetString("/DisclaimerGeneral_ascx.ddlPositionTop");
			ddlPosition.Items.FindByValue("2").Text = StringsProvider1.GetString("/DisclaimerGeneral_ascx.ddlPositionBottom");

			// Items are cleared and refilled only outside postbacks, so a postback does not reset
			// the domain the user selected.
			if (!Page.IsPostBack)
			{
                List<SharedSettingsDomainsObj> domains = MasterClass.GetRemotingHelperInstance().GetSharedSettingsDomainList();

                ddlDomain.Items.Clear();
                foreach (var domain in domains)
                {
                    // Each domain name serves as both display text and value, so the selected
                    // value is the domain string itself.
                    ddlDomain.Items.Add(new ListItem(domain.Domain, domain.Domain));
                }
            }

            // The radio buttons are located through their server-generated ClientIDs, but
            // tblDomain and tblUserOrGroup are looked up by literal id. Those two elements must
            // therefore be plain HTML elements carrying exactly those ids.
            string script =
                "<script type=\"text/javascript\">" + Environment.NewLine +
                "function enableDisableAndSet() " + Environment.NewLine +
                "{" + Environment.NewLine +
                "	var rdbDomain = document.getElementById(\"" + rdbDomain.ClientID + "\"); " + Environment.NewLine +
                "	var rdbUser = document.getElementById(\"" + rdbUser.ClientID + "\"); " + Environment.NewLine +
                "   if (rdbDomain.checked) " + Environment.NewLine +
                "   { " + Environment.NewLine +
                "       document.getElementById('tblDomain').style.display = 'block'; " + Environment.NewLine +
                "       document.getElementById('tblUserOrGroup').style.display = 'none'; " + Environment.NewLine +
                "   } " + Environment.NewLine +
                "   else " + Environment.NewLine +
                "   { " + Environment.NewLine +
                "       document.getElementById('tblDomain').style.display = 'none'; " + Environment.NewLine +
                "       document.getElementById('tblUserOrGroup').style.display = 'block'; " + Environment.NewLine +
                "   } " + Environment.NewLine +
                "}" + Environment.NewLine +
                "</script>";
            
            // Registration is keyed by this control's type plus "script", so a second registration
            // with the same pair in one request is ignored and the block is emitted once.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "script", script);
        }
    }
}
