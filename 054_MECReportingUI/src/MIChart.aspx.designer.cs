namespace MEC.Reporting.UI
{
    public partial class MIChart
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label expiry_label;
        protected global::Telerik.Web.UI.RadTabStrip TabStrip;
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected global::Telerik.Web.UI.RadPageView RadPageView1;
        protected global::System.Web.UI.WebControls.Literal PrefixContainerCommunication;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAdmin;
        protected global::System.Web.UI.WebControls.Label lblSelectUserTitle;
        protected global::System.Web.UI.WebControls.TextBox txtUserDisplay;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden txtUserID;
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected global::System.Web.UI.WebControls.Button btnGenerate;
        protected global::System.Web.UI.WebControls.Label lblMIChartTitle;
        protected global::System.Web.UI.WebControls.Label lblGenerateError;
        protected global::System.Web.UI.WebControls.Image imgChartLoader;
        protected global::System.Web.UI.HtmlControls.HtmlTable tblMIStats;
        protected global::System.Web.UI.WebControls.Label lblTotalContactsTitle;
        protected global::System.Web.UI.WebControls.Label lblTotalContacts;
        protected global::System.Web.UI.WebControls.Label lblTotalContactsPercentage;
        protected global::System.Web.UI.WebControls.Label lblTotalInternalTitle;
        protected global::System.Web.UI.WebControls.Label lblTotalInternal;
        protected global::System.Web.UI.WebControls.Label lblTotalInternalPercentage;
        protected global::System.Web.UI.WebControls.Label lblTopInternalTitle;
        protected global::System.Web.UI.WebControls.Label lblTopInternal;
        protected global::System.Web.UI.WebControls.Label lblTopInternalCount;
        protected global::System.Web.UI.WebControls.Label lblTotalExternalTitle;
        protected global::System.Web.UI.WebControls.Label lblTotalExternal;
        protected global::System.Web.UI.WebControls.Label lblTotalExternalPercentage;
        protected global::System.Web.UI.WebControls.Label lblTopExternalTitle;
        protected global::System.Web.UI.WebControls.Label lblTopExternal;
        protected global::System.Web.UI.WebControls.Label lblTopExternalCount;
        protected global::System.Web.UI.HtmlControls.HtmlImage imgChart;
        protected global::Telerik.Web.UI.RadGrid grdChartTable;
        protected global::System.Web.UI.WebControls.Literal SuffixContainerCommunication;
        protected global::Telerik.Web.UI.RadPageView RadPageView2;
        protected global::System.Web.UI.WebControls.Label lblUserTrafficTitle;
        protected global::System.Web.UI.WebControls.Label lblUserTrafficSubTitle;
        protected global::System.Web.UI.WebControls.Label lblUserTrafficDesc;
        protected global::Telerik.Web.UI.RadPageView RadPageView3;
        protected global::System.Web.UI.WebControls.Label lblLargeEmailsTitle;
        protected global::System.Web.UI.WebControls.Label lblLargeEmailsSubTitle;
        protected global::System.Web.UI.WebControls.Label lblLargeEmailsDesc;
        protected global::Telerik.Web.UI.RadPageView RadPageView4;
        protected global::System.Web.UI.WebControls.Label lblDataLeakageTitle;
        protected global::System.Web.UI.WebControls.Label lblDataLeakageSubTitle;
        protected global::System.Web.UI.WebControls.Label lblDataLeakageDesc;
        protected global::Telerik.Web.UI.RadPageView RadPageView5;
        protected global::System.Web.UI.WebControls.Label lblMoreTitle;
        protected global::System.Web.UI.WebControls.Label lblMoreSubTitle;
        protected global::System.Web.UI.WebControls.Label lblMoreDesc;
        protected global::System.Web.UI.WebControls.Label lblWebUsage;
        protected global::System.Web.UI.WebControls.Label lblWebUsageDesc;
        protected global::System.Web.UI.WebControls.Label lblEmailResponsiveness;
        protected global::System.Web.UI.WebControls.Label lblEmailResponsivenessDesc;
        protected global::System.Web.UI.WebControls.Label lblOutsideOffice;
        protected global::System.Web.UI.WebControls.Label lblOutsideOfficeDesc;
        protected global::System.Web.UI.Timer tmrGeneration;
        protected global::System.Web.UI.Timer tmrContactsTable;
        protected global::Telerik.Web.UI.RadAjaxManager radAjaxManager;
        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
    }
}
