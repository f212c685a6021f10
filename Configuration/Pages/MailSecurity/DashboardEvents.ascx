<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DashboardEvents" %>
<%-- Events tab of dashboard.aspx: the event log list of the page method LoadEventLogs. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblEventsTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblEventsTitle" runat="server" /><br />
<table id="tblEvents"></table>
<asp:Label ID="SuffixContainer" runat="server" />
