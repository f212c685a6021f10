<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.warningpage" %>
<%@ Register TagPrefix="loc" Namespace="LANDETRO.Common.Web.Localization" Assembly="MailEssentials.StringsProvider" %>
<%-- Error notice of the quarantine pages (011 warningpage): ?stat=500 or 404, else an unknown error. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Quarantine</title>
</head>
<body>
  <form id="form1" runat="server">
    <loc:StringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="pageContents" runat="server" CssClass="warning" />
    <asp:Label ID="back" runat="server"><a href="javascript:history.go(-1);">Back</a></asp:Label>
  </form>
</body>
</html>
