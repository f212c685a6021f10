<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews.Pages.Updating" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Updating</title>
  <script type="text/javascript">
    // asks the page method every 10 s; reloads the console when the update is ready to restart
    function checkReady() {
      PageMethods.IsUpdatingReady(function (ready) {
        if (ready) window.location.href = "Default.aspx"; else window.setTimeout(checkReady, 10000);
      }, function () { window.setTimeout(checkReady, 10000); });
    }
  </script>
</head>
<body onload="window.setTimeout(checkReady, 10000);">
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
    <asp:Label ID="lblUpdating" runat="server" />
  </form>
</body>
</html>
