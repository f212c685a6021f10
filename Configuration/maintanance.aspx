<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.maintanance" %>
<%@ Register TagPrefix="loc" Namespace="LANDETRO.Common.Web.Localization" Assembly="MailEssentials.StringsProvider" %>
<%-- The quarantine store is in maintenance (011 maintanance; the quarantine pages send here, ~/maintanance.aspx). --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Quarantine maintenance</title>
</head>
<body>
  <form id="form1" runat="server">
    <loc:StringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="LBL_warning" runat="server" CssClass="message_warning" Text="The quarantine store is being maintained. Try again later." />
  </form>
</body>
</html>
