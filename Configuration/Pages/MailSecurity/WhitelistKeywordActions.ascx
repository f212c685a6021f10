<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistKeywordActions" %>
<%-- Actions tab of Whitelist.aspx: logging of whitelisted e-mails. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblLoggingOptionsHeader" CustomStringID="actions.lblLoggingOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkLog" CustomStringID="actions.CHK_Log" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblLoggingOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkLog" runat="server" /> <asp:TextBox ID="txtLogFile" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
