// Stand-in for the namespace of the third-party library's slider extender (Telerik.Web.AjaxControlToolkitSlider).
// What it really does: nothing; a page imports the namespace but uses none of its types, so the
// namespace only has to exist. It holds one internal marker type for that reason.
namespace Telerik.Web.AjaxControlToolkitSlider
{
    internal static class NamespaceMarker { }
}
