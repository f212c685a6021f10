<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.Reporting.UI.UserCommunicationReport" %>
<%@ Register TagPrefix="mec" Namespace="MEC.Reporting.UI" Assembly="MEC.Reporting.UI" %>
<%-- User communication report (054): a date range lists the users with their e-mail counts (report manager, polled by
     tmrUserSearch); selecting a user searches that user's e-mails (tmrDetailsSearch) into RgDetails, which filters by
     direction, sender, recipient and subject and exports (pdf, xlsx, rtf, mht, html, csv) through GetFile.aspx. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>User communication report</title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadStyleSheetManager ID="RadStyleSheetManager1" runat="server" />
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <me:MEStringsProvider ID="stringsProvider" runat="server">
      <me:StringsProviderSetting ControlID="lbSpecifySearchDateRange" CustomStringID="/UserCommunicationReport_aspx.lbSpecifySearchDateRange" />
      <me:StringsProviderSetting ControlID="LbFilterDesc" CustomStringID="/UserCommunicationReport_aspx.LbFilterDesc" />
      <me:StringsProviderSetting ControlID="LbStartDate" CustomStringID="/UserCommunicationReport_aspx.LbStartDate" />
      <me:StringsProviderSetting ControlID="LbToDate" CustomStringID="/UserCommunicationReport_aspx.LbToDate" />
      <me:StringsProviderSetting ControlID="LbExportUcrDesc" CustomStringID="/UserCommunicationReport_aspx.LbExportUcrDesc" />
    </me:MEStringsProvider>
    <telerik:RadCodeBlock ID="RadCodeBlock2" runat="server" />
    <asp:Label ID="expiry_label" runat="server" Visible="false" />
    <telerik:RadTabStrip ID="rtb1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
      <Tabs>
        <telerik:RadTab Value="tbSearchEmail" Text="User communication" />
      </Tabs>
    </telerik:RadTabStrip>
    <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
      <telerik:RadPageView ID="RadPageView1" runat="server">
        <asp:Literal ID="PrefixContainer" runat="server" />
        <asp:Label ID="lbSpecifySearchDateRange" runat="server" />
        <asp:Label ID="LbFilterDesc" runat="server" /><br />
        <asp:Label ID="LbStartDate" runat="server" /> <telerik:RadDatePicker ID="TxtStartDate" runat="server" />
        <asp:Label ID="LbToDate" runat="server" /> <telerik:RadDatePicker ID="TxtEndDate" runat="server" />
        <asp:Button ID="btnUpdateFilter" runat="server" Text="Search" OnClick="BtnUpdateFilterClick" />
        <img id="ImgReportLoader" runat="server" alt="" />
        <telerik:RadGrid ID="RgUserCommunication" runat="server" AutoGenerateColumns="false"
          OnSelectedIndexChanged="RgUserCommunicationSelectedIndexChanged" OnItemCommand="RgUserCommunication_ItemCommand">
          <ClientSettings EnablePostBackOnRowClick="true"><Selecting AllowRowSelect="true" /></ClientSettings>
          <MasterTableView DataKeyNames="from,Emails">
            <Columns>
              <telerik:GridButtonColumn UniqueName="Select" CommandName="Select" Text="Select" />
              <telerik:GridBoundColumn UniqueName="from" DataField="from" />
              <telerik:GridBoundColumn UniqueName="Emails" DataField="Emails" />
            </Columns>
          </MasterTableView>
        </telerik:RadGrid>
        <asp:Label ID="LbUsageDesc" runat="server" Visible="false" />
        <asp:Panel ID="Panel1" runat="server">
          <asp:Literal ID="lbSelectedEmailAddress" runat="server" />
          <div id="popInsideLoader" runat="server"></div>
          <telerik:RadGrid ID="RgDetails" runat="server" AutoGenerateColumns="false" AllowFilteringByColumn="true" AllowSorting="true"
            OnItemCommand="RgDetails_ItemCommand">
            <MasterTableView>
              <Columns>
                <mec:MyCustomFilteringColumns UniqueName="direction" DataField="direction">
                  <ItemTemplate><%# Eval("direction") %></ItemTemplate>
                </mec:MyCustomFilteringColumns>
                <telerik:GridBoundColumn UniqueName="dateTime" DataField="dateTime" />
                <telerik:GridBoundColumn UniqueName="SenderEmail" DataField="SenderEmail" />
                <telerik:GridBoundColumn UniqueName="ReceiverEmail" DataField="ReceiverEmail" />
                <telerik:GridBoundColumn UniqueName="subject" DataField="subject" />
                <telerik:GridBoundColumn UniqueName="size" DataField="size" />
              </Columns>
            </MasterTableView>
          </telerik:RadGrid>
          <asp:Label ID="LbExportUcrDesc" runat="server" />
          <asp:DropDownList ID="DdlExportFileType" runat="server">
            <asp:ListItem Value="pdf">PDF</asp:ListItem><asp:ListItem Value="xlsx">XLSX</asp:ListItem><asp:ListItem Value="rtf">RTF</asp:ListItem>
            <asp:ListItem Value="mht">MHT</asp:ListItem><asp:ListItem Value="html">HTML</asp:ListItem><asp:ListItem Value="csv">CSV</asp:ListItem>
          </asp:DropDownList>
          <asp:Button ID="BtnExport" runat="server" Text="Export" OnClick="BtnExportClick" />
          <asp:Button ID="BtnClosePopUp" runat="server" Text="Close" OnClick="BtnClosePopUpClick" />
          <asp:Literal ID="LtExportJs" runat="server" />
        </asp:Panel>
        <asp:Label ID="lbError" runat="server" />
        <asp:Literal ID="SuffixContainer" runat="server" />
      </telerik:RadPageView>
    </telerik:RadMultiPage>
    <asp:Timer ID="tmrUserSearch" runat="server" Interval="2000" Enabled="false" OnTick="tmrUserSearch_Tick" />
    <asp:Timer ID="tmrDetailsSearch" runat="server" Interval="2000" Enabled="false" OnTick="tmrDetailsSearch_Tick" />
    <asp:HiddenField ID="HfIndex" runat="server" />
    <asp:HiddenField ID="HfFirstSearchDone" runat="server" />
  </form>
</body>
</html>
