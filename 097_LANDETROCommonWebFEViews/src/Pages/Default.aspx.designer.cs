namespace LANDETRO.Common.Web.FEViews.Pages
{
	public partial class Default
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;

		protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;

		protected global::System.Web.UI.WebControls.LinkButton btnLogOut;

		protected global::System.Web.UI.WebControls.Label lblUsername;

		protected global::Telerik.Web.UI.RadSplitter TrsDiv;

		protected global::Telerik.Web.UI.RadPane RadPaneNavigation;

		protected global::Telerik.Web.UI.RadTreeView RadTreeViewNavigation;

		protected global::Telerik.Web.UI.RadSplitBar RadSplitBar2;

		protected global::Telerik.Web.UI.RadPane RadPaneContent;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl iFrameContent;

		protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

		protected global::Telerik.Web.UI.RadWindow evalWindow;

		protected global::System.Web.UI.WebControls.Literal LcNagwareScript;
	}
}
