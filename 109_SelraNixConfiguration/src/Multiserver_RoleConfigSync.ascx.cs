/*
 * Fills the configuration-sync tab's container header, with its localized title and sync image,
 * and its footer on each load. OnInit first runs the strings provider's BeginInit/EndInit pair,
 * and no settings are read or written here.
 */
using System;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Control fields are assigned from the markup by matching ID; only PrefixContainer and
    /// SuffixContainer are used here.
    /// </summary>
    public class MultiServer_RoleConfigSync : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblQuarAndReportingHeader;
        protected System.Web.UI.WebControls.Label lblTransferDataFromThisMachineTitle;
        protected System.Web.UI.WebControls.CheckBox chkTransferDataFromThisMachine;
        protected System.Web.UI.WebControls.Label lblTransferDataFromThisMachine;
        protected System.Web.UI.WebControls.Label lblTransferWarning;
        protected System.Web.UI.WebControls.Label lblSettingsHeader;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit(); 
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/MultiServer_RoleConfigSync_ascx.Header"), "~/Img/ms_config_sync.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }
    }
}
