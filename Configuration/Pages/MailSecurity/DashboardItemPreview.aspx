<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DashboardItemPreview" %>
<%-- One e-mail log record (109 DashboardItemPreview, ?Id=), opened from the dashboard's e-mail log. --%>
<!DOCTYPE html>
<html>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server">
      <me:StringsProviderSetting ControlID="lblMessageIdTitle" />
      <me:StringsProviderSetting ControlID="lblScanDateTitle" />
      <me:StringsProviderSetting ControlID="lblReceivedDateTitle" />
      <me:StringsProviderSetting ControlID="lblSenderTitle" />
      <me:StringsProviderSetting ControlID="lblRecipientTitle" />
      <me:StringsProviderSetting ControlID="lblSubjectTitle" />
      <me:StringsProviderSetting ControlID="lblScanDirectTitle" />
      <me:StringsProviderSetting ControlID="lblScanResultTitle" />
    </me:MEStringsProvider>
    <table>
      <tr><td><asp:Label ID="lblMessageIdTitle" runat="server" /></td><td><asp:Label ID="lblMessageId" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblScanDateTitle" runat="server" /></td><td><asp:Label ID="lblScanDate" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblReceivedDateTitle" runat="server" /></td><td><asp:Label ID="lblReceivedDate" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblSenderTitle" runat="server" /></td><td><asp:Label ID="lblSender" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblRecipientTitle" runat="server" /></td><td><asp:Label ID="lblRecipient" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblSubjectTitle" runat="server" /></td><td><asp:Label ID="lblSubject" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblScanDirectTitle" runat="server" /></td><td><asp:Label ID="lblScanDirect" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lblScanResultTitle" runat="server" /></td><td><asp:Label ID="lblScanResult" runat="server" /></td></tr>
      <tr id="trDkimStatus" runat="server" visible="false"><td><asp:Label ID="lblDkimStatusTitle" runat="server" /></td><td><asp:Label ID="lblDkimStatus" runat="server" /></td></tr>
    </table>
  </form>
</body>
</html>
