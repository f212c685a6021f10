<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.Deqactions" %>
<%-- Actions tab of deqoptions.aspx: block, quarantine, delete or move, notify and log. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtNotificationOptions" CustomStringID="/ContentCheckingAdd3_ascx.LtNotificationOptions" />
  <me:StringsProviderSetting ControlID="CHK_NotifyAdmin" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyManager" />
  <me:StringsProviderSetting ControlID="CHK_NotifyUser" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyUser" />
  <me:StringsProviderSetting ControlID="LtLoggingOptions" CustomStringID="actions.lblLoggingOptionsHeader" />
  <me:StringsProviderSetting ControlID="CHK_Log" CustomStringID="actions.CHK_Log" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtNotificationOptions" runat="server" />
<asp:CheckBox ID="CHK_NotifyAdmin" runat="server" />
<asp:CheckBox ID="CHK_NotifyUser" runat="server" />
<asp:Literal ID="LtLoggingOptions" runat="server" />
<asp:CheckBox ID="CHK_Log" runat="server" />
<asp:TextBox ID="TXB_LogFile" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<asp:Label ID="Label1" runat="server" />
