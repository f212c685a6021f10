<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpServerConfigurationSecurity" %>
<%-- Security settings of SmtpServerConfiguration.aspx: allowed networks, senders, recipients, users file. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Panel ID="PN_SecuritySettings" runat="server" /><br />
Allowed Networks: <asp:TextBox ID="txtAllowedNetworks" runat="server" TextMode="MultiLine" /><br />
Allowed Sender: <asp:TextBox ID="txtAllowedSender" runat="server" /><br />
Allowed Recipients: <asp:TextBox ID="txtAllowedRecipients" runat="server" /><br />
Authentication File: <asp:TextBox ID="txtAllowedUsersFile" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
