<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews.Pages.LoggedOut" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Logged out</title>
</head>
<body>
  <form id="form1" runat="server">
    <p>You have logged out. <a href="Default.aspx">Log in again</a></p>
  </form>
</body>
</html>
