/*
 * Backs the multi-node setup tab. On each load it fills the container header and footer and shows
 * whether this server's connections are up. The status reads Online, in bold green with the active
 * image, only when both the configuration connection and the quarantine/reporting connection
 * report alive. If either one is down it reads Offline in red.
 */
using System;
using System.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// ASP.NET assigns these fields from the markup by matching ID; this class touches only
    /// PrefixContainer, SuffixContainer, imgStatus and lblStatus.
    /// </summary>
    public class MultiServer_RoleConfigMultiNodeSetup : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.CheckBox chkMultiInstall;
        protected System.Web.UI.WebControls.Label lblEnableMultiInstall;
        protected System.Web.UI.WebControls.RadioButton rdbMaster;
        protected System.Web.UI.WebControls.Label lblMaster;
        protected System.Web.UI.WebControls.RadioButton rdbSlave;
        protected System.Web.UI.WebControls.Label lblSlave;
        protected System.Web.UI.WebControls.Label lblMasterServer;
        protected System.Web.UI.WebControls.Label lblMasterCredentials;
        protected System.Web.UI.WebControls.Label lblMasterUsername;
        protected System.Web.UI.WebControls.TextBox txtMasterUsername;
        protected System.Web.UI.WebControls.Label lblMasterPassword;
        protected System.Web.UI.WebControls.TextBox txtMasterPassword;
        protected System.Web.UI.WebControls.Label lblSyncConfig;
        protected System.Web.UI.WebControls.Label lblConfigPort;
        protected System.Web.UI.WebControls.TextBox txtMasterConfigPort;
        protected System.Web.UI.WebControls.CheckBox chkMasterSyncQuarAndReporting;
        protected System.Web.UI.WebControls.Label lblMasterSyncQuarAndReporting;
        protected System.Web.UI.WebControls.Label lblHost;
        protected System.Web.UI.WebControls.DropDownList ddlQuarHost;
        protected System.Web.UI.WebControls.Label lblPort;
        protected System.Web.UI.WebControls.TextBox txtMasterQuarPort;
        protected System.Web.UI.WebControls.Label lblSlaveServer;
        protected System.Web.UI.WebControls.Label lblURL;
        protected System.Web.UI.WebControls.TextBox txtURL;
        protected System.Web.UI.WebControls.Label lblURLEx;
        protected System.Web.UI.WebControls.Label lblSlaveCredentials;
        protected System.Web.UI.WebControls.Label lblSlaveUsername;
        protected System.Web.UI.WebControls.TextBox txtSlaveUsername;
        protected System.Web.UI.WebControls.Label lblSlavePassword;
        protected System.Web.UI.WebControls.TextBox txtSlavePassword;
        protected System.Web.UI.WebControls.Label lblAdvancedTitle;
        protected System.Web.UI.WebControls.Label lblSlaveConfigPort;
        protected System.Web.UI.WebControls.TextBox txtSlaveConfigPort;
        protected System.Web.UI.WebControls.Label lblSlaveQuarPort;
        protected System.Web.UI.WebControls.TextBox txtSlaveQuarPort;
        protected System.Web.UI.WebControls.Label lblNetwork;
        protected System.Web.UI.WebControls.Label lblStatusTitle;
        protected System.Web.UI.HtmlControls.HtmlImage imgStatus;
        protected System.Web.UI.WebControls.Label lblStatus;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs the strings provider through its ISupportInitialize pair during init, before
        /// Page_Load looks up strings.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit(); 
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // The header gets this control's localized title and the node-setup image; the footer
            // comes from MasterClass.getLowContainerHeader.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/MultiServer_RoleConfigMultiNodeSetup_ascx.Header"), "~/Img/ms_node_setup.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Each property is read through its own GetRemotingHelperInstance call. The && stops
            // at the first, so the quarantine/reporting state is read only when the configuration
            // connection is alive.
            if (MasterClass.GetRemotingHelperInstance().IsConfigurationConnectionAlive && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
            {
                imgStatus.Src = "../../img/connectionActive.gif";
                // Title and alt use the same localized text, so the tooltip and the alternate text
                // agree. Attributes.Add runs on every load, postbacks included.
                imgStatus.Attributes.Add("title", this.StringsProvider1.GetString("/DashboardStats_ascx.imgMasterStatusAlive"));
                imgStatus.Attributes.Add("alt", this.StringsProvider1.GetString("/DashboardStats_ascx.imgMasterStatusAlive"));
                lblStatus.Text = this.StringsProvider1.GetString("/MultiServer_RoleConfigMultiNodeSetup_ascx.Online");
                lblStatus.ForeColor = System.Drawing.Color.Green;
                lblStatus.Font.Bold = true;
            }
            else
            {
                // Every case other than both connections alive lands here; for example,
                // configuration alive with quarantine/reporting down still shows Offline.
                imgStatus.Src = "../../img/connectionInactive.gif";
                imgStatus.Attributes.Add("title", this.StringsProvider1.GetString("/DashboardStats_ascx.imgQuarAndReportStatusDead"));
                imgStatus.Attributes.Add("alt", this.StringsProvider1.GetString("/DashboardStats_ascx.imgQuarAndReportStatusDead"));
                lblStatus.Text = this.StringsProvider1.GetString("/MultiServer_RoleConfigMultiNodeSetup_ascx.Offline");
                lblStatus.ForeColor = System.Drawing.Color.Red;
                lblStatus.Font.Bold = true;
            }

        }
    }
}
