namespace MEC.RssViewer
{
    public partial class AccessDenied
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
