<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoringExceptions" %>
<%-- Exceptions tab of MailMonitoring.aspx: senders and recipients the rule leaves alone. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblSenderExceptionHeader" CustomStringID="/MailMonitoringExceptions_ascx.lblSenderExceptionHeader" />
  <me:StringsProviderSetting ControlID="lblSenderExceptionTitle" CustomStringID="/MailMonitoringExceptions_ascx.lblSenderExceptionTitle" />
  <me:StringsProviderSetting ControlID="lblRecipientExceptionHeader" CustomStringID="/MailMonitoringExceptions_ascx.lblRecipientExceptionHeader" />
  <me:StringsProviderSetting ControlID="lblRecipientExceptionTitle" CustomStringID="/MailMonitoringExceptions_ascx.lblRecipientExceptionTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblSenderExceptionHeader" runat="server" /><br />
<asp:Label ID="lblSenderExceptionTitle" runat="server" />
<asp:TextBox ID="txtSenderExceptionUserResolved" runat="server" Visible="false" /> <asp:TextBox ID="txtSenderExceptionUserOrGroup" runat="server" /> <asp:DropDownList ID="ddlSenderExceptionUserType" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:DropDownList> <input type="button" value="Add" onclick="addException('Sender');" /><br />
<asp:ListBox ID="lstSenderExceptions" runat="server" /> <input type="button" value="Remove" onclick="removeItem('lstSenderExceptions');" /><br />
<asp:Label ID="lblRecipientExceptionHeader" runat="server" /><br />
<asp:Label ID="lblRecipientExceptionTitle" runat="server" />
<asp:TextBox ID="txtRecipientExceptionUserResolved" runat="server" Visible="false" /> <asp:TextBox ID="txtRecipientExceptionUserOrGroup" runat="server" /> <asp:DropDownList ID="ddlRecipientExceptionUserType" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:DropDownList> <input type="button" value="Add" onclick="addException('Recipient');" /><br />
<asp:ListBox ID="lstRecipientExceptions" runat="server" /> <input type="button" value="Remove" onclick="removeItem('lstRecipientExceptions');" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
