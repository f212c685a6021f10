namespace SelraNix.Configuration
{

    public partial class QuarantineSettingsUserSettings
    {
        protected global::System.Web.UI.WebControls.Literal PrefixContainer;
        protected global::System.Web.UI.WebControls.Label LblDesc;
        protected global::System.Web.UI.WebControls.Literal LbUserQuarantineReportTitle;
        protected global::System.Web.UI.WebControls.CheckBox CbSendAtIntervals;
        protected global::System.Web.UI.WebControls.Literal LbUserQuarantineSpecifyDayTime;
        protected global::System.Web.UI.WebControls.Label LbSendEvery;
        protected global::System.Web.UI.WebControls.DropDownList DdlRuleType;
        protected global::System.Web.UI.WebControls.Label LbAt;
        protected global::System.Web.UI.WebControls.DropDownList DdlRuleHour;
        protected global::System.Web.UI.WebControls.Button BtnAddRule;
        protected global::Telerik.Web.UI.RadListBox RlbRuleList;
        protected global::System.Web.UI.WebControls.Button BtnRemoveRule;
        protected global::System.Web.UI.WebControls.Literal LbListOfEmailForReport;
        protected global::System.Web.UI.WebControls.RadioButtonList RblWhoReceivedReports;
        protected global::System.Web.UI.WebControls.TextBox TxtAddEmail;
        protected global::System.Web.UI.WebControls.Button BtnAddEmail;
        protected global::Telerik.Web.UI.RadListBox RlbEmails;
        protected global::System.Web.UI.WebControls.Button BtnRemoveEmail;
        protected global::System.Web.UI.WebControls.HiddenField HfDeleteEmails;
        protected global::System.Web.UI.WebControls.Button BtnExportEmails;
        protected global::System.Web.UI.WebControls.Label lbDescEmailUpload;
        protected global::System.Web.UI.WebControls.FileUpload FuEmailImport;
        protected global::System.Web.UI.WebControls.Button BtnImportEmails;
        protected global::System.Web.UI.WebControls.Label lbLoadingEmails;
        protected global::System.Web.UI.WebControls.Label LtNoOfEmailsAdded;
        protected global::System.Web.UI.WebControls.Label SuffixContainer;
        protected global::MailEssentials.StringsProvider.MEStringsProvider stringsProvider;
    }
}
