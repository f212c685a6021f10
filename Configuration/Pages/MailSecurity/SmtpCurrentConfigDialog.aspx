<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpCurrentConfigDialog" %>
<%-- SMTP relay settings as the relay runs them (109 SmtpCurrentConfigDialog, ?returnUrl=). --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <asp:Label ID="lblMessage" runat="server" /><br />
    <telerik:RadGrid ID="grdCurrentConfig" runat="server" OnNeedDataSource="grdCurrentConfig_NeedDataSource" AutoGenerateColumns="true" />
    <asp:Label ID="lblSummary" runat="server" /><br />
    <asp:Button ID="btnRefresh" runat="server" Text="Refresh" OnClick="btnRefresh_Click" /><br />
    <asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" /><br />
  </form>
</body>
</html>
