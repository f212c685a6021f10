<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsRemoteCommands" %>
<%-- Remote commands tab of AntiSpamSettings.aspx: the command mailbox, shared password and allowed senders (the list's
     values go back in hiddenInput1, filled by the page's script). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblRemoteCommandHeader" />
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="chkEnable" />
  <me:StringsProviderSetting ControlID="lblRec" />
  <me:StringsProviderSetting ControlID="chkIsSharedPassword" />
  <me:StringsProviderSetting ControlID="chkIsSecurityBased" />
  <me:StringsProviderSetting ControlID="lblSendersTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Panel ID="PN_Languages" runat="server">
  <asp:Label ID="lblRemoteCommandHeader" runat="server" /><br />
  <asp:Label ID="lblDesc" runat="server" /><br />
  <asp:CheckBox ID="chkEnable" runat="server" /><br />
  <asp:Label ID="lblRec" runat="server" /> <asp:TextBox ID="txtEmail" runat="server" /><br />
  <asp:CheckBox ID="chkIsSharedPassword" runat="server" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /><br />
  <asp:CheckBox ID="chkIsSecurityBased" runat="server" /><br />
  <asp:Label ID="lblSendersTitle" runat="server" /><br />
  <asp:ListBox ID="lbxUserList" runat="server" SelectionMode="Multiple" />
  <input type="button" id="btnAddUser" runat="server" value="Add" />
  <input type="button" id="btnRemoveUser" runat="server" value="Remove" />
  <input type="hidden" id="hiddenInput1" runat="server" />
</asp:Panel>
<asp:Label ID="SuffixContainer" runat="server" />
