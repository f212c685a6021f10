namespace SelraNix.Configuration
{
    public partial class SmtpCurrentConfigDialog
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::Telerik.Web.UI.RadGrid grdCurrentConfig;
        protected global::System.Web.UI.WebControls.Label lblSummary;
        protected global::System.Web.UI.WebControls.Button btnRefresh;
        protected global::System.Web.UI.WebControls.Button btnClose;
    }
}
