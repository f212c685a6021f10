<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsActions" %>
<%-- Global actions tab of AntiSpamSettings.aspx: delete, forward or move spam, and log it. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblActions" />
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="rdbDelete" />
  <me:StringsProviderSetting ControlID="rdbForwardEmail" />
  <me:StringsProviderSetting ControlID="rdbMoveToFolder" />
  <me:StringsProviderSetting ControlID="chkLog" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblActions" runat="server" /><br />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:RadioButton ID="rdbDelete" runat="server" GroupName="action" onclick="setActionsEnabled();" /><br />
<asp:RadioButton ID="rdbForwardEmail" runat="server" GroupName="action" onclick="setActionsEnabled();" /> <asp:TextBox ID="txtForwardEmail" runat="server" /><br />
<asp:RadioButton ID="rdbMoveToFolder" runat="server" GroupName="action" onclick="setActionsEnabled();" /> <asp:TextBox ID="txtFolder" runat="server" /><br />
<asp:CheckBox ID="chkLog" runat="server" onclick="setActionsEnabled();" /> <asp:TextBox ID="txtLog" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
