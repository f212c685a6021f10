<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsGeneral" %>
<%-- General tab of AntiSpamSettings.aspx: block reason in the e-mail. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblGeneralHeader" />
  <me:StringsProviderSetting ControlID="chkEnabled" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Panel ID="PN_Languages" runat="server">
  <asp:Label ID="lblGeneralHeader" runat="server" /><br />
  <asp:CheckBox ID="chkEnabled" runat="server" />
</asp:Panel>
<asp:Label ID="SuffixContainer" runat="server" />
