<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpTestDialog" %>
<%-- SMTP relay settings test (109 SmtpTestDialog, ?returnUrl=): the current settings and the checks TestSmtpConfiguration runs. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <asp:Literal ID="litConfigDisplay" runat="server" /><br />
    <asp:Button ID="btnRunTests" runat="server" Text="RunTests" OnClick="btnRunTests_Click" /><br />
    <asp:Panel ID="pnlTestResults" runat="server" /><br />
    <asp:Literal ID="litTestResults" runat="server" /><br />
    <asp:Button ID="btnBack" runat="server" Text="Back" OnClick="btnBack_Click" />
  </form>
</body>
</html>
