<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Common.Web.FEViews.navigation" %>
<%-- Tree of the page framework: settings/feconfig-FE.xml (FEHost) through settings/navigation.xsl (XSLTreePath). --%>
<!DOCTYPE html>
<html>
<head>
  <title>Navigation</title>
  <script type="text/javascript">
    // the content frame of the frameset; the tree frame is fraLeftFrame
    function contentFrame() { return window.parent.frames['fraMainFrame'] || window.parent; }
    function OpenURL(url) { contentFrame().location.href = url; }
    function SelectNode(href) { if (href) { window.name = 'fraLeftFrame'; OpenURL(href); } }
    function SelectSavedNode() { }
    function Refresh() { window.location.reload(); }
    function RefreshAndOpen(pagePath) { Refresh(); OpenURL(pagePath); }
  </script>
</head>
<body>
  <fe:ActionForm ID="Form1" runat="server">
    <radT:RadTreeView ID="TreeView" runat="server" />
  </fe:ActionForm>
</body>
</html>
