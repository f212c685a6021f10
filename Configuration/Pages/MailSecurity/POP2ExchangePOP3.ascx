<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.POP2ExchangePOP3" %>
<%-- POP3 tab of POP2Exchange.aspx: the mailboxes to download and the download options. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkIsPOPEnabled" CustomStringID="/POP2ExchangePOP3_ascx.chkIsPOPEnabled" />
  <me:StringsProviderSetting ControlID="lblMailboxes" CustomStringID="/POP2ExchangePOP3_ascx.lblMailboxes" />
  <me:StringsProviderSetting ControlID="lblServer" CustomStringID="/POP2ExchangePOP3_ascx.lblServer" />
  <me:StringsProviderSetting ControlID="lblPort" CustomStringID="/POP2ExchangePOP3_ascx.lblPort" />
  <me:StringsProviderSetting ControlID="chkSSL" CustomStringID="/POP2ExchangePOP3_ascx.chkSSL" />
  <me:StringsProviderSetting ControlID="chkAcceptInvalidCertificate" CustomStringID="/POP2ExchangePOP3_ascx.chkAcceptInvalidCertificate" />
  <me:StringsProviderSetting ControlID="lblLogin" CustomStringID="/POP2ExchangePOP3_ascx.lblLogin" />
  <me:StringsProviderSetting ControlID="lblPassword" CustomStringID="/POP2ExchangePOP3_ascx.lblPassword" />
  <me:StringsProviderSetting ControlID="lblDeliveryDesc" CustomStringID="/POP2ExchangePOP3_ascx.lblDeliveryDesc" />
  <me:StringsProviderSetting ControlID="lblAlternateAddress" CustomStringID="/POP2ExchangePOP3_ascx.lblAlternateAddress" />
  <me:StringsProviderSetting ControlID="lblSendMailTo" CustomStringID="/POP2ExchangePOP3_ascx.lblSendMailTo" />
  <me:StringsProviderSetting ControlID="lblPOP3Options" CustomStringID="/POP2ExchangePOP3_ascx.lblPOP3Options" />
  <me:StringsProviderSetting ControlID="lblCheckEvery" CustomStringID="/POP2ExchangePOP3_ascx.lblCheckEvery" />
  <me:StringsProviderSetting ControlID="lblMinutes" CustomStringID="/POP2ExchangePOP3_ascx.lblMinutes" />
  <me:StringsProviderSetting ControlID="lblDoNotDownload" CustomStringID="/POP2ExchangePOP3_ascx.lblDoNotDownload" />
  <me:StringsProviderSetting ControlID="lblKB" CustomStringID="/POP2ExchangePOP3_ascx.lblKB" />
  <me:StringsProviderSetting ControlID="lblIfLarger" CustomStringID="/POP2ExchangePOP3_ascx.lblIfLarger" />
  <me:StringsProviderSetting ControlID="lblDoNotDownload2" CustomStringID="/POP2ExchangePOP3_ascx.lblDoNotDownload2" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkIsPOPEnabled" runat="server" /><br />
<asp:Label ID="lblMailboxes" runat="server" /><br />
<asp:Label ID="lblServer" runat="server" /> <asp:TextBox ID="txtServer" runat="server" />
<asp:Label ID="lblPort" runat="server" /> <asp:TextBox ID="txtPort" runat="server" />
<asp:CheckBox ID="chkSSL" runat="server" /> <asp:CheckBox ID="chkAcceptInvalidCertificate" runat="server" /><br />
<asp:Label ID="lblLogin" runat="server" /> <asp:TextBox ID="txtLogin" runat="server" />
<asp:Label ID="lblPassword" runat="server" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
<asp:HiddenField ID="hdbPassword" runat="server" />
<input type="button" id="btnAddMailbox" value="Add" onclick="addMailbox()" /> <input type="button" id="btnRemoveMailbox" value="Remove" onclick="removeSelected(document.getElementById('lstMailboxes'))" /><br />
<select id="lstMailboxes" size="5"></select><br />
<asp:Label ID="lblDeliveryDesc" runat="server" /><br />
<asp:Label ID="lblAlternateAddress" runat="server" /> <asp:TextBox ID="txtAlternativeAddress" runat="server" /><br />
<asp:Label ID="lblSendMailTo" runat="server" />
<asp:DropDownList ID="ddlSendMailTo" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:DropDownList><br />
<asp:Label ID="lblPOP3Options" runat="server" /><br />
<asp:Label ID="lblCheckEvery" runat="server" /> <asp:TextBox ID="txtCheckPeriod" runat="server" /> <asp:Label ID="lblMinutes" runat="server" /><br />
<asp:Label ID="lblDoNotDownload" runat="server" /> <asp:TextBox ID="txtMaxSize" runat="server" /> <asp:Label ID="lblKB" runat="server" /><br />
<asp:Label ID="lblDoNotDownload2" runat="server" /> <asp:Label ID="lblIfLarger" runat="server" />
<asp:DropDownList ID="ddlIfLarger" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:DropDownList><br />
<asp:Label ID="SuffixContainer" runat="server" />
