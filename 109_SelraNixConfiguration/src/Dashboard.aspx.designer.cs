namespace SelraNix.Configuration
{
    public partial class Dashboard
    {
        protected global::System.Web.UI.WebControls.Label expiry_label;

        protected global::System.Web.UI.WebControls.Label lblRefresh;

        protected global::System.Web.UI.HtmlControls.HtmlInputButton btnRefresh;

        protected global::Telerik.Web.UI.RadTabStrip tsTabStrip;

        protected global::Telerik.Web.UI.RadTab tabEvents;

        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;

        protected global::Telerik.Web.UI.RadPageView pvDashboard;

        protected DashboardStats crlDashboardStats;

        protected global::Telerik.Web.UI.RadPageView pvLogs;

        protected DashboardLogs crlDashboardLogs;

        protected global::Telerik.Web.UI.RadPageView pvUpdates;

        protected DashboardUpdates crlDashboardUpdates;

        protected global::Telerik.Web.UI.RadPageView pvEvents;

        protected DashboardEvents crlDashboardEvents;

        protected global::Telerik.Web.UI.RadPageView pvPOP2Exchange;

        protected DashboardPOP2Exchange crlDashboardPOP;

        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnScrollTop;

        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnScrollLeft;
    }
}
