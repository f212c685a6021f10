<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews._default" %>
<%@ Register TagPrefix="loc" Namespace="LANDETRO.Common.Web.Localization" Assembly="MailEssentials.StringsProvider" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Configuration</title>
  <meta http-equiv="refresh" content="0; url=Pages/Default.aspx" />
</head>
<body>
  <loc:StringsProvider ID="StringsProvider1" runat="server" />
  <p><a href="Pages/Default.aspx">Configuration</a></p>
</body>
</html>
