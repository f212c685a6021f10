<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsLogging" %>
<%-- Anti-spam logging tab of AntiSpamSettings.aspx: log file rotation by size or by time. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblRotationHeader" />
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="chkRotation" />
  <me:StringsProviderSetting ControlID="rdbBySize" />
  <me:StringsProviderSetting ControlID="rdbByTime" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Panel ID="PN_Languages" runat="server">
  <asp:Label ID="lblRotationHeader" runat="server" /><br />
  <asp:Label ID="lblDesc" runat="server" /><br />
  <asp:CheckBox ID="chkRotation" runat="server" onclick="setLoggingEnabled();" /><br />
  <asp:RadioButton ID="rdbBySize" runat="server" GroupName="rotation" onclick="setLoggingEnabled();" /> <asp:TextBox ID="txtSize" runat="server" Columns="6" /><br />
  <asp:RadioButton ID="rdbByTime" runat="server" GroupName="rotation" onclick="setLoggingEnabled();" />
  <asp:DropDownList ID="ddlTimeType" runat="server">
    <asp:ListItem Value="Daily" />
    <asp:ListItem Value="Weekly" />
    <asp:ListItem Value="Monthly" />
  </asp:DropDownList>
</asp:Panel>
<asp:Label ID="SuffixContainer" runat="server" />
