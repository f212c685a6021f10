<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews.AccessDenied" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Access denied</title>
</head>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="stringsProvider" runat="server">
      <me:StringsProviderSetting ControlID="ltError" />
      <me:StringsProviderSetting ControlID="LtLoginError" />
    </me:MEStringsProvider>
    <h1><asp:Literal ID="ltError" runat="server" /></h1>
    <p><asp:Literal ID="LtLoginError" runat="server" /></p>
    <p><a href="Pages/Login.aspx">Log in</a></p>
  </form>
</body>
</html>
