namespace LANDETRO.Common.Web.FEViews
{
	public partial class AccessDenied
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;

		protected global::System.Web.UI.WebControls.Literal ltError;

		protected global::System.Web.UI.WebControls.Literal LtLoginError;

		protected global::MailEssentials.StringsProvider.MEStringsProvider stringsProvider;
	}
}
