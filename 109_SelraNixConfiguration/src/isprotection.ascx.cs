/*
 * Tab page that switches information store protection on or off, chooses between VSAPI and EWS
 * scanning, and renders the engine table. It shares state with the host page through the Session
 * flag IsVSAPIAvailable and the IsInfo object. InitPage reads the EWS rule and IsInfo to set the
 * checkbox, radio buttons and table. SavePage writes the choice into IsInfo and into the EWS
 * rule's ENABLED value. Page_Load builds the container header and footer and hides the VSAPI/EWS
 * choice rows when VSAPI is unavailable.
 */
#region

using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.ConfigurationServices.Base;

#endregion

namespace SelraNix.Configuration
{
    /// <summary>
    ///     Tab page that enables information store protection and lists the scanning engines.
    /// </summary>
    public class isprotection : TabPage
    {
        protected Label PrefixContainer;
        protected CheckBox CHK_Enable;
        protected Label LBL_EnableDesc;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected Label LBL_VSEData;

        protected Label SuffixContainer;

        protected RadioButton rdbVSAPI;
        protected RadioButton rdbEWS;

        protected HtmlTableRow trVSAPI;
        protected HtmlTableRow trVSAPIDesc;
        protected HtmlTableRow trEWS;
        protected HtmlTableRow trEWSDesc;
        protected HtmlTableRow trEWSAlone;
        protected HtmlTableRow trProtocol;

        #region Page Load Handler

        private void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page,
              StringsProvider1.GetString("/isprotection_ascx.Title"), "~/Img/dbprotection.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            ExchangeInfoObj exchangeInfo = MasterClass.GetRemotingHelperInstance().GetExchangeInfo();

            bool isVSAPIAvailable = Convert.ToBoolean(Session["IsVSAPIAvailable"]);
            // Without VSAPI only EWS is possible, so the choice and protocol rows are hidden and
            // the EWS-only row is shown instead; SavePage relies on trEWS being hidden in that
            // case.
            if (!isVSAPIAvailable)
            {
                trVSAPI.Visible = false;
                trVSAPIDesc.Visible = false;
                trEWS.Visible = false;
                trEWSDesc.Visible = false;
                trProtocol.Visible = false;
                trEWSAlone.Visible = true;
            }
        }

        #endregion Page Load Handler

        #region Overridden Methods

        public override object SavePage(object obj)
        {
            IsInfo isInfo = (IsInfo) obj;

            bool isVSAPIAvailable = Convert.ToBoolean(Session["IsVSAPIAvailable"]);

            // VSAPI scanning is stored as enabled only when the box is checked, VSAPI is available
            // and the VSAPI radio is selected.
            isInfo.vsapioptions.IsEnabled = CHK_Enable.Checked && isVSAPIAvailable && rdbVSAPI.Checked;

            // Records the checkbox alone; the host page uses it to decide whether engine scan
            // flags are set or cleared.
            isInfo.IsISEnabled = CHK_Enable.Checked;

            IRule ruleEws = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
            try
            {
                // EWS is enabled when the box is checked and either the choice rows are hidden or
                // the EWS radio is chosen; for example, a checked box with VSAPI unavailable gives
                // EWS true and VSAPI false.
                ruleEws.SetValue("ENABLED", (CHK_Enable.Checked && (!trEWS.Visible || rdbEWS.Checked)));
                MasterClass.GetConfigurationServiceInstance().Write(ruleEws, false);
            }
            finally
            {
                ruleEws.Close();
            }

            // The same object that was passed in is returned, so the host page keeps these
            // changes.
            return isInfo;
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            IsInfo isInfo = (IsInfo) obj;

            IRule ruleEws = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
            bool ewsEnabled = false;
            try
            {
                ewsEnabled = Convert.ToBoolean(ruleEws.GetValue("ENABLED"));
            }
            finally
            {
                ruleEws.Close();
            }

            ExchangeInfoObj exchangeInfo = MasterClass.GetRemotingHelperInstance().GetExchangeInfo();

            bool isVSAPIAvailable = Convert.ToBoolean(Session["IsVSAPIAvailable"]);
            // The box is checked if either mechanism is active; when both are active, the VSAPI
            // radio wins.
            CHK_Enable.Checked = (isVSAPIAvailable && isInfo.vsapioptions.IsEnabled) || ewsEnabled;

            if (isVSAPIAvailable && isInfo.vsapioptions.IsEnabled)
            {
                rdbVSAPI.Checked = true;
            }
            else if (ewsEnabled)
            {
                rdbEWS.Checked = true;
            }


            // Builds the table as raw HTML; each vseData row supplies the icon, engine name,
            // status, license and priority cells in that order, inserted as they are.
            LBL_VSEData.Text = "<table class=\"grouptable\"><tr><td class=\"grouptable_cell_header\">" +
                               StringsProvider1.GetString("/isprotection_ascx.tbhISVStatus") + "</td></tr>";
            LBL_VSEData.Text +=
                "<tr><td  class=\"grouptable_cell_item\"><table class=\"itemtable\"><tr><td class=\"itemtable_cell_header\">&nbsp;</td><td class=\"itemtable_cell_header\">" +
                StringsProvider1.GetString("/isprotection_ascx.tbhEngine") +
                "</td><td class=\"itemtable_cell_header\">" +
                StringsProvider1.GetString("/isprotection_ascx.tbhStatus") +
                "</td><td class=\"itemtable_cell_header\">" +
                StringsProvider1.GetString("/isprotection_ascx.tbhLicense") +
                "</td><td class=\"itemtable_cell_header\">" +
                StringsProvider1.GetString("/isprotection_ascx.tbhPriority") + "</td></tr>";
            foreach (string[] content in isInfo.vseData)
            {
                LBL_VSEData.Text += "<tr><td class=\"itemtable_cell_item\">" + content[0] +
                                    "</td><td class=\"itemtable_cell_item\">" + content[1] +
                                    "</td><td class=\"itemtable_cell_item\">" + content[2] +
                                    "</td><td class=\"itemtable_cell_item\">" + content[3] +
                                    "</td><td class=\"itemtable_cell_item\" style=\"text-align:center\">" + content[4] +
                                    "</td></tr>";
            }

            LBL_VSEData.Text += "</table></td></tr></table>";
        }

        /// <summary>
        ///     Initializes the event handlers.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///     Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize) StringsProvider1).BeginInit();
            this.Load += this.Page_Load;
            ((System.ComponentModel.ISupportInitialize) StringsProvider1).EndInit();
        }

        #endregion Overridden Methods
    }
}
