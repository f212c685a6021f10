namespace SelraNix.Configuration
{
    public partial class CallHome
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
