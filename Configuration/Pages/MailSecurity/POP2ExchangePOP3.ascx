<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.POP2ExchangePOP3" %>
<%-- POP3 tab of POP2Exchange.aspx: the mailboxes to download and the download options. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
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
