<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.Reporting.UI.MIChart" %>
<%-- Mail insights (054 MIChart; ?personal for the user's own): the contacts chart of a user (ConnectivityChart.ashx) and
     the contacts table, from the report manager's mail insights report (polled by tmrGeneration); administrators pick
     the user. Further tabs describe user traffic, large e-mails, data leakage and more. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Mail insights</title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <me:MEStringsProvider ID="StringsProvider1" runat="server">
      <me:StringsProviderSetting ControlID="lblSelectUserTitle" CustomStringID="/MIChart_aspx.lblSelectUserTitle" />
      <me:StringsProviderSetting ControlID="lblMIChartTitle" CustomStringID="/MIChart_aspx.lblMIChartTitle" />
      <me:StringsProviderSetting ControlID="lblTotalContactsTitle" CustomStringID="/MIChart_aspx.lblTotalContactsTitle" />
      <me:StringsProviderSetting ControlID="lblTotalInternalTitle" CustomStringID="/MIChart_aspx.lblTotalInternalTitle" />
      <me:StringsProviderSetting ControlID="lblTopInternalTitle" CustomStringID="/MIChart_aspx.lblTopInternalTitle" />
      <me:StringsProviderSetting ControlID="lblTotalExternalTitle" CustomStringID="/MIChart_aspx.lblTotalExternalTitle" />
      <me:StringsProviderSetting ControlID="lblTopExternalTitle" CustomStringID="/MIChart_aspx.lblTopExternalTitle" />
      <me:StringsProviderSetting ControlID="lblUserTrafficTitle" CustomStringID="/MIChart_aspx.lblUserTrafficTitle" />
      <me:StringsProviderSetting ControlID="lblUserTrafficSubTitle" CustomStringID="/MIChart_aspx.lblUserTrafficSubTitle" />
      <me:StringsProviderSetting ControlID="lblUserTrafficDesc" CustomStringID="/MIChart_aspx.lblUserTrafficDesc" />
      <me:StringsProviderSetting ControlID="lblLargeEmailsTitle" CustomStringID="/MIChart_aspx.lblLargeEmailsTitle" />
      <me:StringsProviderSetting ControlID="lblLargeEmailsSubTitle" CustomStringID="/MIChart_aspx.lblLargeEmailsSubTitle" />
      <me:StringsProviderSetting ControlID="lblLargeEmailsDesc" CustomStringID="/MIChart_aspx.lblLargeEmailsDesc" />
      <me:StringsProviderSetting ControlID="lblDataLeakageTitle" CustomStringID="/MIChart_aspx.lblDataLeakageTitle" />
      <me:StringsProviderSetting ControlID="lblDataLeakageSubTitle" CustomStringID="/MIChart_aspx.lblDataLeakageSubTitle" />
      <me:StringsProviderSetting ControlID="lblDataLeakageDesc" CustomStringID="/MIChart_aspx.lblDataLeakageDesc" />
      <me:StringsProviderSetting ControlID="lblMoreTitle" CustomStringID="/MIChart_aspx.lblMoreTitle" />
      <me:StringsProviderSetting ControlID="lblMoreSubTitle" CustomStringID="/MIChart_aspx.lblMoreSubTitle" />
      <me:StringsProviderSetting ControlID="lblMoreDesc" CustomStringID="/MIChart_aspx.lblMoreDesc" />
      <me:StringsProviderSetting ControlID="lblWebUsage" CustomStringID="/MIChart_aspx.lblWebUsage" />
      <me:StringsProviderSetting ControlID="lblWebUsageDesc" CustomStringID="/MIChart_aspx.lblWebUsageDesc" />
      <me:StringsProviderSetting ControlID="lblEmailResponsiveness" CustomStringID="/MIChart_aspx.lblEmailResponsiveness" />
      <me:StringsProviderSetting ControlID="lblEmailResponsivenessDesc" CustomStringID="/MIChart_aspx.lblEmailResponsivenessDesc" />
      <me:StringsProviderSetting ControlID="lblOutsideOffice" CustomStringID="/MIChart_aspx.lblOutsideOffice" />
      <me:StringsProviderSetting ControlID="lblOutsideOfficeDesc" CustomStringID="/MIChart_aspx.lblOutsideOfficeDesc" />
    </me:MEStringsProvider>
    <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
    <asp:Label ID="expiry_label" runat="server" Visible="false" />
    <telerik:RadTabStrip ID="TabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
      <Tabs>
        <telerik:RadTab Value="MIChart" Text="Communication flow" />
        <telerik:RadTab Value="UserTraffic" Text="User traffic" />
        <telerik:RadTab Value="LargeEmails" Text="Large e-mails" />
        <telerik:RadTab Value="DataLeakage" Text="Data leakage" />
        <telerik:RadTab Value="More" Text="More" />
      </Tabs>
    </telerik:RadTabStrip>
    <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
      <telerik:RadPageView ID="RadPageView1" runat="server">
        <asp:Literal ID="PrefixContainerCommunication" runat="server" />
        <div id="divAdmin" runat="server">
          <asp:Label ID="lblSelectUserTitle" runat="server" />
          <asp:TextBox ID="txtUserDisplay" runat="server" />
          <input type="hidden" id="txtUserID" runat="server" />
          <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
          <asp:Button ID="btnGenerate" runat="server" Text="Generate" OnClick="btnGenerate_Click" />
        </div>
        <asp:Label ID="lblMIChartTitle" runat="server" />
        <asp:Label ID="lblGenerateError" runat="server" />
        <asp:Image ID="imgChartLoader" runat="server" Visible="false" />
        <table id="tblMIStats" runat="server">
          <tr><td><asp:Label ID="lblTotalContactsTitle" runat="server" /></td><td><asp:Label ID="lblTotalContacts" runat="server" /></td><td><asp:Label ID="lblTotalContactsPercentage" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lblTotalInternalTitle" runat="server" /></td><td><asp:Label ID="lblTotalInternal" runat="server" /></td><td><asp:Label ID="lblTotalInternalPercentage" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lblTopInternalTitle" runat="server" /></td><td><asp:Label ID="lblTopInternal" runat="server" /></td><td><asp:Label ID="lblTopInternalCount" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lblTotalExternalTitle" runat="server" /></td><td><asp:Label ID="lblTotalExternal" runat="server" /></td><td><asp:Label ID="lblTotalExternalPercentage" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lblTopExternalTitle" runat="server" /></td><td><asp:Label ID="lblTopExternal" runat="server" /></td><td><asp:Label ID="lblTopExternalCount" runat="server" /></td></tr>
        </table>
        <img id="imgChart" runat="server" alt="" visible="false" />
        <telerik:RadGrid ID="grdChartTable" runat="server" AutoGenerateColumns="false" Visible="false"
          OnDataBound="grdChartTable_DataBound" OnItemDataBound="grdChartTable_ItemDataBound">
          <MasterTableView>
            <Columns>
              <telerik:GridBoundColumn UniqueName="Email" DataField="Email" HtmlEncode="true" />
              <telerik:GridBoundColumn UniqueName="SentEmailsCount" DataField="SentEmailsCount" />
              <telerik:GridBoundColumn UniqueName="ReceivedEmailsCount" DataField="ReceivedEmailsCount" />
              <telerik:GridBoundColumn UniqueName="TotalEmailsCount" DataField="TotalEmailsCount" />
              <telerik:GridBoundColumn UniqueName="LastCommunicated" DataField="LastCommunicated" />
            </Columns>
          </MasterTableView>
        </telerik:RadGrid>
        <asp:Literal ID="SuffixContainerCommunication" runat="server" />
      </telerik:RadPageView>
      <telerik:RadPageView ID="RadPageView2" runat="server">
        <asp:Label ID="lblUserTrafficTitle" runat="server" /><br />
        <asp:Label ID="lblUserTrafficSubTitle" runat="server" /><br />
        <asp:Label ID="lblUserTrafficDesc" runat="server" />
      </telerik:RadPageView>
      <telerik:RadPageView ID="RadPageView3" runat="server">
        <asp:Label ID="lblLargeEmailsTitle" runat="server" /><br />
        <asp:Label ID="lblLargeEmailsSubTitle" runat="server" /><br />
        <asp:Label ID="lblLargeEmailsDesc" runat="server" />
      </telerik:RadPageView>
      <telerik:RadPageView ID="RadPageView4" runat="server">
        <asp:Label ID="lblDataLeakageTitle" runat="server" /><br />
        <asp:Label ID="lblDataLeakageSubTitle" runat="server" /><br />
        <asp:Label ID="lblDataLeakageDesc" runat="server" />
      </telerik:RadPageView>
      <telerik:RadPageView ID="RadPageView5" runat="server">
        <asp:Label ID="lblMoreTitle" runat="server" /><br />
        <asp:Label ID="lblMoreSubTitle" runat="server" /><br />
        <asp:Label ID="lblMoreDesc" runat="server" />
        <br /><asp:Label ID="lblWebUsage" runat="server" /> <asp:Label ID="lblWebUsageDesc" runat="server" />
        <br /><asp:Label ID="lblEmailResponsiveness" runat="server" /> <asp:Label ID="lblEmailResponsivenessDesc" runat="server" />
        <br /><asp:Label ID="lblOutsideOffice" runat="server" /> <asp:Label ID="lblOutsideOfficeDesc" runat="server" />
      </telerik:RadPageView>
    </telerik:RadMultiPage>
    <asp:Timer ID="tmrGeneration" runat="server" Interval="2000" Enabled="false" OnTick="tmrGeneration_Tick" />
    <asp:Timer ID="tmrContactsTable" runat="server" Interval="2000" Enabled="false" OnTick="tmrContactsTable_Tick" />
  </form>
</body>
</html>
