<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DashboardPOP2Exchange" %>
<%-- POP2Exchange tab of dashboard.aspx: the download log of the page method LoadP2ELogs. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblPOPTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblPOPTitle" runat="server" /><br />
<pre id="p2eLogs"></pre>
<asp:Label ID="SuffixContainer" runat="server" />
