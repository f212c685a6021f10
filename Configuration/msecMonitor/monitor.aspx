<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.msecMonitor.monitor" %>
<%-- Realtime monitor (010): processed and quarantined counters, failed mails, the tail of the product log (remote
     monitor 071), the licence warning, and the page's auto-refresh. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Realtime monitor</title>
</head>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="ContainerPrefix" runat="server" />
    <asp:Label ID="expiry_label" runat="server" />
    <asp:Label ID="box1Title" runat="server" Text="Counters" />
    <asp:Label ID="numItems" runat="server" Text="Processed e-mails:" />
    <asp:Label ID="numPItems" runat="server" />
    <asp:Label ID="numQuarantined" runat="server" Text="Quarantined e-mails:" />
    <asp:Label ID="numQItems" runat="server" />
    <asp:Label ID="numFailed" runat="server" Text="Failed e-mails:" />
    <asp:Label ID="numFItems" runat="server" />
    <asp:Label ID="failedMsg" runat="server" />
    <asp:Label ID="failedMsgL" runat="server" />
    <asp:Label ID="box2Title" runat="server" Text="Product log" />
    <asp:Label ID="dateTitle" runat="server" Text="Date" />
    <asp:Label ID="detailsTitle" runat="server" Text="Details" />
    <asp:Label ID="contentTable" runat="server" />
    <asp:Label ID="enableRefresh" runat="server" />
    <asp:CheckBox ID="refreshCheckBox" runat="server" Text="Refresh the page every" />
    <asp:TextBox ID="refreshTextBox" runat="server" />
    <asp:Label ID="refreshUnit" runat="server" Text="seconds" />
    <asp:Button ID="RefreshButton" runat="server" Text="Refresh" />
    <asp:Label ID="ContainerSuffix" runat="server" />
  </form>
</body>
</html>
