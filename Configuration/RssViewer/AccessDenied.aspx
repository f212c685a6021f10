<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.RssViewer.AccessDenied" %>
<%-- RSS viewer (123): the page for users without RSS access. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Access denied</title>
</head>
<body>
  <form id="form1" runat="server">
    <p>You do not have access to the quarantine RSS feeds.</p>
  </form>
</body>
</html>
