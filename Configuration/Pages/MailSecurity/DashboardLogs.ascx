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
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblFiltersTitle" runat="server" /><br />
<asp:Label ID="lblFilterSender" runat="server" /><br />
<asp:Label ID="lblFilterSubject" runat="server" /><br />
<asp:Label ID="lblFilterResult" runat="server" /><br />
<asp:DropDownList ID="cmbFilterResult" runat="server"><asp:ListItem Value="-1" /><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /></asp:DropDownList><br />
<asp:Label ID="lblFilterRecipient" runat="server" /><br />
<asp:Label ID="lblFilterDateFrom" runat="server" /><br />
<telerik:RadDateTimePicker ID="dteFrom" runat="server" /><br />
<asp:Label ID="lblFilterDateTo" runat="server" /><br />
<telerik:RadDateTimePicker ID="dteTo" runat="server" /><br />
<asp:Label ID="lblModules" runat="server" /><br />
<input type="button" id="btnClearFilters1" runat="server" /><br />
<asp:Label ID="lblFilterError" runat="server" /><br />
<asp:Label ID="lblFiltering" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
