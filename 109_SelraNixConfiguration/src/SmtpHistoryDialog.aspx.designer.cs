namespace SelraNix.Configuration
{
    public partial class SmtpHistoryDialog
    {
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::System.Web.UI.WebControls.DropDownList ddlFilterField;
        protected global::System.Web.UI.WebControls.TextBox txtFilterUser;
        protected global::System.Web.UI.WebControls.DropDownList ddlChangeType;
        protected global::System.Web.UI.WebControls.Button btnFilter;
        protected global::System.Web.UI.WebControls.Button btnClearFilter;
        protected global::System.Web.UI.WebControls.Button btnCreateSnapshot;
        protected global::Telerik.Web.UI.RadGrid grdHistory;
        protected global::System.Web.UI.WebControls.Label lblHistorySummary;
        protected global::System.Web.UI.WebControls.Panel pnlRollbackConfirm;
        protected global::System.Web.UI.WebControls.Label lblRollbackId;
        protected global::System.Web.UI.WebControls.TextBox txtRollbackReason;
        protected global::System.Web.UI.WebControls.Button btnConfirmRollback;
        protected global::System.Web.UI.WebControls.Button btnCancelRollback;
        protected global::System.Web.UI.WebControls.Panel pnlPreview;
        protected global::System.Web.UI.WebControls.Label lblPreviewId;
        protected global::Telerik.Web.UI.RadGrid grdPreview;
        protected global::System.Web.UI.WebControls.Button btnClosePreview;
        protected global::Telerik.Web.UI.RadTabStrip tabMain;
        protected global::Telerik.Web.UI.RadMultiPage multiPage1;
        protected global::Telerik.Web.UI.RadPageView pageHistory;
        protected global::Telerik.Web.UI.RadPageView pageBackups;
        protected global::Telerik.Web.UI.RadGrid grdBackups;
        protected global::System.Web.UI.WebControls.Label lblBackupSummary;
        protected global::System.Web.UI.WebControls.Panel pnlBackupPreview;
        protected global::System.Web.UI.WebControls.Label lblBackupPreviewName;
        protected global::Telerik.Web.UI.RadGrid grdBackupPreview;
        protected global::System.Web.UI.WebControls.Button btnCloseBackupPreview;
        protected global::System.Web.UI.WebControls.Panel pnlCreateBackup;
        protected global::System.Web.UI.WebControls.TextBox txtBackupName;
        protected global::System.Web.UI.WebControls.TextBox txtBackupDescription;
        protected global::System.Web.UI.WebControls.Button btnConfirmCreateBackup;
        protected global::System.Web.UI.WebControls.Button btnCancelCreateBackup;
        protected global::System.Web.UI.WebControls.Button btnNewBackup;
        protected global::System.Web.UI.WebControls.Button btnClose;
    }
}
