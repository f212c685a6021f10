namespace SelraNix.Configuration
{
    public partial class reportAutoPurge
    {
        protected global::System.Web.UI.WebControls.Literal PrefixContainer;

        protected global::System.Web.UI.WebControls.Label LtTabTitle;

        protected global::System.Web.UI.WebControls.Label LbReportAutoPurgeDesc;

        protected global::System.Web.UI.WebControls.CheckBox CbEnableAutoPurge;

        protected global::Telerik.Web.UI.RadNumericTextBox TxtMonthsToStore;

        protected global::System.Web.UI.WebControls.Literal LtNumberDesc;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;

        protected global::Telerik.Web.UI.RadAjaxManager telAjaxMan;

        protected global::System.Web.UI.WebControls.Label SuffixContainer;

        protected global::MailEssentials.StringsProvider.MEStringsProvider stringsProvider;
    }
}
