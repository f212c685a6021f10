<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews._default" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Configuration</title>
  <meta http-equiv="refresh" content="0; url=Pages/Default.aspx" />
</head>
<body>
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <p><a href="Pages/Default.aspx">Configuration</a></p>
</body>
</html>
