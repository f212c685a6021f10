namespace SelraNix.Configuration
{
    public partial class SmtpServerConfiguration
    {
        protected global::System.Web.UI.WebControls.Label lblStatus;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Label lblSuccess;
        protected global::System.Web.UI.WebControls.Label lblServiceRestart;
        protected global::System.Web.UI.WebControls.Label lblConfigStatus;
        protected global::System.Web.UI.WebControls.LinkButton lnkViewHistory;
        protected global::System.Web.UI.WebControls.LinkButton lnkImportINI;
        protected global::System.Web.UI.WebControls.LinkButton lnkGenerateINI;
        protected global::System.Web.UI.WebControls.LinkButton lnkTestConfig;
        protected global::System.Web.UI.WebControls.Panel pnlTestResults;
        protected global::System.Web.UI.WebControls.Literal litTestResults;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Button btnImport;
        protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected global::Telerik.Web.UI.RadPageView PageView1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanelBasic;
        protected global::Telerik.Web.UI.RadPanelBar RadPanelBarBasic;
        protected global::SelraNix.Configuration.SmtpServerConfigurationBasic BasicSettingsControl;
        protected global::System.Web.UI.UpdatePanel UpdatePanelSecurity;
        protected global::Telerik.Web.UI.RadPanelBar RadPanelBarSecurity;
        protected global::SelraNix.Configuration.SmtpServerConfigurationSecurity SecuritySettingsControl;
        protected global::System.Web.UI.UpdatePanel UpdatePanelAdvanced;
        protected global::Telerik.Web.UI.RadPanelBar RadPanelBarAdvanced;
        protected global::SelraNix.Configuration.SmtpServerConfigurationAdvanced AdvancedSettingsControl;
    }
}
