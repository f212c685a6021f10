<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.TrojanActions" %>
<%-- Actions tab of trojanengine.aspx: notify and log. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_Log" CustomStringID="actions.CHK_Log" />
  <me:StringsProviderSetting ControlID="CHK_NotifyAdmin" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyManager" />
  <me:StringsProviderSetting ControlID="CHK_NotifyUser" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyUser" />
</me:MEStringsProvider>
<asp:CheckBox ID="CHK_Log" runat="server" /> <asp:TextBox ID="TXB_LogFile" runat="server" /><br />
<asp:CheckBox ID="CHK_NotifyAdmin" runat="server" /><br />
<asp:CheckBox ID="CHK_NotifyUser" runat="server" /><br />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
