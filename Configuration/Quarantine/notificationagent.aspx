<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.notificationAgent" %>
<%@ Register TagPrefix="loc" Namespace="LANDETRO.Common.Web.Localization" Assembly="MailEssentials.StringsProvider" %>
<%-- Result of an action on a quarantined item (011 notificationAgent, the name its callers give it):
     ?longID=<item id>&action=approve|delete|resubmit|deletenotify|stripapprove does the action (the link of a
     notification e-mail); the past forms (approved, deleted, ...) only show the result. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Quarantine</title>
</head>
<body>
  <form id="form1" runat="server">
    <loc:StringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="Label1" runat="server" />
  </form>
</body>
</html>
