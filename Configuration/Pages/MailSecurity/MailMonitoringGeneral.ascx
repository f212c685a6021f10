<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoringGeneral" %>
<%-- General tab of MailMonitoring.aspx: rule name, direction, the monitored user and the sender/recipient of the rules. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblMailMonitorName" CustomStringID="/MailMonitoringGeneral_ascx.lblMailMonitorName" />
  <me:StringsProviderSetting ControlID="lblName" CustomStringID="/MailMonitoringGeneral_ascx.lblName" />
  <me:StringsProviderSetting ControlID="lblMailMonitoringGeneralHeader" CustomStringID="/MailMonitoringGeneral_ascx.lblMailMonitoringGeneralHeader" />
  <me:StringsProviderSetting ControlID="lblMonitoredEmailTitle" CustomStringID="/MailMonitoringGeneral_ascx.lblMonitoredEmailTitle" />
  <me:StringsProviderSetting ControlID="lblSenderTitle" CustomStringID="/MailMonitoringGeneral_ascx.lblSenderTitle" />
  <me:StringsProviderSetting ControlID="lblRecipientTitle" CustomStringID="/MailMonitoringGeneral_ascx.lblRecipientTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblMailMonitorName" runat="server" /><br />
<asp:Label ID="lblName" runat="server" /> <asp:TextBox ID="txtName" runat="server" /><br />
<asp:Label ID="lblMailMonitoringGeneralHeader" runat="server" /><br />
<input type="radio" name="direction" id="radInbound" /><asp:Label ID="rdbInbound" runat="server" />Inbound
<input type="radio" name="direction" id="radOutbound" /><asp:Label ID="rdbOutbound" runat="server" />Outbound<br />
<asp:Label ID="lblMonitoredEmailTitle" runat="server" />
<asp:TextBox ID="txtUserResolved" runat="server" Visible="false" /> <asp:TextBox ID="txtUserOrGroup" runat="server" /> <asp:DropDownList ID="ddlUserType" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" Text="Group" /></asp:DropDownList><br />
<asp:Label ID="lblSenderTitle" runat="server" />
<asp:TextBox ID="txtSenderUserResolved" runat="server" Visible="false" /> <asp:TextBox ID="txtSenderUserOrGroup" runat="server" /> <asp:DropDownList ID="ddlSenderUserType" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /></asp:DropDownList><br />
<asp:Label ID="lblRecipientTitle" runat="server" />
<asp:TextBox ID="txtRecipientUserResolved" runat="server" Visible="false" /> <asp:TextBox ID="txtRecipientUserOrGroup" runat="server" /> <asp:DropDownList ID="ddlRecipientUserType" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /></asp:DropDownList> <input type="button" value="Add" onclick="addRule();" /><br />
<select id="lstRules" size="4"></select> <input type="button" value="Remove" onclick="removeItem('lstRules');" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
