<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DashboardLogs" %>
<%-- E-mail log tab of dashboard.aspx: filters of the log list that the page method LoadEmailsLogs pages through. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblFiltersTitle" />
  <me:StringsProviderSetting ControlID="lblFilterSender" />
  <me:StringsProviderSetting ControlID="lblFilterSubject" />
  <me:StringsProviderSetting ControlID="lblFilterResult" />
  <me:StringsProviderSetting ControlID="lblFilterRecipient" />
  <me:StringsProviderSetting ControlID="lblFilterDateFrom" />
  <me:StringsProviderSetting ControlID="lblFilterDateTo" />
  <me:StringsProviderSetting ControlID="lblModules" />
  <me:StringsProviderSetting ControlID="lblFilterError" />
  <me:StringsProviderSetting ControlID="lblFiltering" />
  <me:StringsProviderSetting ControlID="btnClearFilters1" CustomStringID="/DashboardLogs_ascx.btnClearFilters1" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblFiltersTitle" runat="server" /><br />
<asp:Label ID="lblFilterSender" runat="server" /> <input type="text" id="txtFilterSender" /><br />
<asp:Label ID="lblFilterSubject" runat="server" /> <input type="text" id="txtFilterSubject" /><br />
<asp:Label ID="lblFilterResult" runat="server" /><br />
<asp:DropDownList ID="cmbFilterResult" runat="server"><asp:ListItem Value="-1" /><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /></asp:DropDownList><br />
<asp:Label ID="lblFilterRecipient" runat="server" /> <input type="text" id="txtFilterRecipient" /><br />
<asp:Label ID="lblFilterDateFrom" runat="server" /><br />
<telerik:RadDateTimePicker ID="dteFrom" runat="server" /><br />
<asp:Label ID="lblFilterDateTo" runat="server" /><br />
<telerik:RadDateTimePicker ID="dteTo" runat="server" /><br />
<asp:Label ID="lblModules" runat="server" /><br />
<input type="button" id="btnFilter" value="Filter" onclick="loadLogs()" /> <input type="button" id="btnClearFilters1" runat="server" onclick="clearFilters()" /><br />
<asp:Label ID="lblFilterError" runat="server" /><br />
<asp:Label ID="lblFiltering" runat="server" /><br />
<table id="tblLogs"></table>
E-mail address or domain: <input type="text" id="txtListEmail" /> <input type="button" id="btnAddWhitelist" value="Add to whitelist" onclick="addToList(true)" />
<input type="button" id="btnAddBlocklist" value="Add to blocklist" onclick="addToList(false)" /> <span id="listMsg"></span><br />
<asp:Label ID="SuffixContainer" runat="server" />
