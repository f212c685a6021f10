namespace SelraNix.Configuration
{
    public partial class SmtpImportDialog
    {
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::System.Web.UI.WebControls.TextBox txtIniPath;
        protected global::System.Web.UI.WebControls.Label lblIniStatus;
        protected global::System.Web.UI.WebControls.RadioButtonList rblStrategy;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divStrategyHelp;
        protected global::Telerik.Web.UI.RadGrid grdPreview;
        protected global::System.Web.UI.WebControls.Label lblPreviewSummary;
        protected global::System.Web.UI.WebControls.Button btnImport;
        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
