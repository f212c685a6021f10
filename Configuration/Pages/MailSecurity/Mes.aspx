<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.Mes" %>
<%-- Message page (109 Mes): fixed texts from the strings file. --%>
<!DOCTYPE html>
<html>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server">
      <me:StringsProviderSetting ControlID="lbl_Mes1" />
      <me:StringsProviderSetting ControlID="lbl_Mes2" />
      <me:StringsProviderSetting ControlID="lbl_Mes3" />
      <me:StringsProviderSetting ControlID="lbl_Mes4" />
      <me:StringsProviderSetting ControlID="lbl_Link" />
      <me:StringsProviderSetting ControlID="lbl_Link2" />
    </me:MEStringsProvider>
    <p><asp:Label ID="lbl_Mes1" runat="server" /></p>
    <p><asp:Label ID="lbl_Mes2" runat="server" /></p>
    <p><asp:Label ID="lbl_Mes3" runat="server" /></p>
    <p><asp:Label ID="lbl_Mes4" runat="server" /></p>
    <p><a href="../Default.aspx"><asp:Label ID="lbl_Link" runat="server" /></a> <a href="general.aspx"><asp:Label ID="lbl_Link2" runat="server" /></a></p>
  </form>
</body>
</html>
