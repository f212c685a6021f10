<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpServerConfigurationAdvanced" %>
<%-- Advanced settings of SmtpServerConfiguration.aspx: limits, time-outs, remotes, log level. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Panel ID="PN_AdvancedSettings" runat="server" /><br />
Max Connections: <asp:TextBox ID="txtMaxConnections" runat="server" /><br />
Max Message Size: <asp:TextBox ID="txtMaxMessageSize" runat="server" /><br />
Max Recipients: <asp:TextBox ID="txtMaxRecipients" runat="server" /><br />
Read Timeout: <asp:TextBox ID="txtReadTimeout" runat="server" /><br />
Write Timeout: <asp:TextBox ID="txtWriteTimeout" runat="server" /><br />
Data Timeout: <asp:TextBox ID="txtDataTimeout" runat="server" /><br />
Log Level: <asp:DropDownList ID="ddlLogLevel" runat="server"><asp:ListItem>panic</asp:ListItem><asp:ListItem>fatal</asp:ListItem><asp:ListItem>error</asp:ListItem><asp:ListItem>warn</asp:ListItem><asp:ListItem Selected="True">info</asp:ListItem><asp:ListItem>debug</asp:ListItem><asp:ListItem>trace</asp:ListItem></asp:DropDownList><br />
Remotes (servers the mail is relayed to): <asp:TextBox ID="txtRemotes" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
