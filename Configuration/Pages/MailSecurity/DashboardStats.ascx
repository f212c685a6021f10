<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DashboardStats" %>
<%-- Dashboard tab of dashboard.aspx: services, quarantine and e-mail statistics; filled by the page methods LoadServiceStatuses, LoadQuarantineStatistics, LoadGraph and LoadCentralizationStatus. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblServicesTitle" />
  <me:StringsProviderSetting ControlID="lblQuarantineTitle" />
  <me:StringsProviderSetting ControlID="lblMalwareEmailQuarantineInStoreTitle" />
  <me:StringsProviderSetting ControlID="lblMalwareQuarantineStoreSizeTitle" />
  <me:StringsProviderSetting ControlID="lblSpamEmailQuarantineInStoreTitle" />
  <me:StringsProviderSetting ControlID="lblSpamQuarantineStoreSizeTitle" />
  <me:StringsProviderSetting ControlID="lblFreeDiskSpaceTitle" />
  <me:StringsProviderSetting ControlID="lblEmailStats" />
  <me:StringsProviderSetting ControlID="lblTimeFiltersTitle" />
  <me:StringsProviderSetting ControlID="lblEmailScanningTimelineTitle" />
  <me:StringsProviderSetting ControlID="lblTotalScanStatisticsTitle" />
  <me:StringsProviderSetting ControlID="lblProcessedEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblLegitimateEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblMalwareEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblContentEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblSpamEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblCentralizedStats" />
</me:MEStringsProvider>
<asp:Label ID="lblExpiry" runat="server" /><br />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblServicesTitle" runat="server" /><br />
<table id="tblServices"></table>
<asp:Label ID="lblQuarantineTitle" runat="server" /><br />
<asp:Label ID="lblMalwareEmailQuarantineInStoreTitle" runat="server" /> <span id="valMalwareInStore"></span><br />
<asp:Label ID="lblMalwareQuarantineStoreSizeTitle" runat="server" /> <span id="valMalwareSize"></span><br />
<asp:Label ID="lblSpamEmailQuarantineInStoreTitle" runat="server" /> <span id="valSpamInStore"></span><br />
<asp:Label ID="lblSpamQuarantineStoreSizeTitle" runat="server" /> <span id="valSpamSize"></span><br />
<asp:Label ID="lblFreeDiskSpaceTitle" runat="server" /> <span id="valDiskSpace"></span><br />
<asp:Label ID="lblEmailStats" runat="server" /><br />
<asp:Label ID="lblTimeFiltersTitle" runat="server" /><br />
<asp:DropDownList ID="cmbTimeFilters" runat="server" onchange="loadGraph()"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /></asp:DropDownList><br />
<asp:Label ID="lblEmailScanningTimelineTitle" runat="server" /><br />
<asp:Label ID="lblTotalScanStatisticsTitle" runat="server" /><br />
<asp:Label ID="lblProcessedEmailsTitle" runat="server" /> <span id="valProcessed"></span><br />
<asp:Label ID="lblLegitimateEmailsTitle" runat="server" /> <span id="valLegitimate"></span><br />
<asp:Label ID="lblMalwareEmailsTitle" runat="server" /> <span id="valMalware"></span><br />
<asp:Label ID="lblContentEmailsTitle" runat="server" /> <span id="valContent"></span><br />
<asp:Label ID="lblSpamEmailsTitle" runat="server" /> <span id="valSpam"></span><br />
<asp:Label ID="lblFailedEmailsCont" runat="server" /><br />
<asp:Label ID="lblCentralizedStats" runat="server" /><br />
<asp:Label ID="lblMaster" runat="server" /><br />
<asp:Label ID="lblQuarAndReportHost" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
