<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews.Pages.Default" %>
<%-- The console: navigation tree (settings/feconfig.xml or feconfig-Basic.xml, edited by the page for the user's roles)
     on the left, the chosen page in the content frame on the right; the page framework's tree frame (navigation.aspx,
     hidden) beside it, through which the quarantine pages open a page in the content frame. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Configuration</title>
  <style type="text/css">
    html, body, form { height: 100%; margin: 0; }
    #loadingBar { position: absolute; top: 0; right: 0; padding: 2px 8px; background: #ffc; }
    .header { height: 28px; padding: 4px 8px; text-align: right; border-bottom: 1px solid #ccc; }
  </style>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server">
      <script type="text/javascript">
        var showNagware = false, daysleft, isextended, dtExp, isNfr, buyaddress, evaladdress;
        function removeLoadingBar() { var b = document.getElementById('loadingBar'); if (b) b.style.display = 'none'; }
        // a clicked tree node opens its page (Value) in the content frame; nodes with a NavigateUrl are plain links
        function openNodePage(sender, args) {
          var url = args.get_node().get_value();
          if (!url) return;
          var bar = document.getElementById('loadingBar'); if (bar) bar.style.display = '';
          document.getElementById('<%= iFrameContent.ClientID %>').src = url;
        }
      </script>
    </telerik:RadCodeBlock>
    <div id="loadingBar">Loading...</div>
    <div class="header">
      <asp:Label ID="lblUsername" runat="server" />
      <asp:LinkButton ID="btnLogOut" runat="server" OnClick="btnLogOut_Click" />
    </div>
    <telerik:RadSplitter ID="TrsDiv" runat="server" Width="100%" Height="90%">
      <telerik:RadPane ID="RadPaneNavigation" runat="server" Width="260px" Scrolling="Both">
        <telerik:RadTreeView ID="RadTreeViewNavigation" runat="server" OnClientNodeClicked="openNodePage" />
      </telerik:RadPane>
      <telerik:RadSplitBar ID="RadSplitBar2" runat="server" />
      <telerik:RadPane ID="RadPaneContent" runat="server" Scrolling="None">
        <iframe id="iFrameContent" runat="server" name="fraMainFrame" style="width: 100%; height: 100%; border: 0;"></iframe>
        <iframe name="fraLeftFrame" src="../navigation.aspx" style="display: none;"></iframe>
      </telerik:RadPane>
    </telerik:RadSplitter>
    <telerik:RadWindowManager ID="RadWindowManager1" runat="server">
      <Windows>
        <telerik:RadWindow ID="evalWindow" runat="server" NavigateUrl="../warning.aspx" Modal="true" VisibleOnPageLoad="false" />
      </Windows>
    </telerik:RadWindowManager>
    <asp:Literal ID="LcNagwareScript" runat="server" />
  </form>
</body>
</html>
