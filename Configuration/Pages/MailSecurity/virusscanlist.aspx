<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.VirusscanList" %>
<%-- Virus scanning engines (109 VirusscanList): the engines in priority order (move up/down through the ajax manager),
     scanning options and the engines' update state. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="strProvider" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/VirusscanList_aspx.lblDesc" />
  <me:StringsProviderSetting ControlID="lblVirusScanOpt" CustomStringID="/VirusscanList_aspx.lblVirusScanOpt" />
  <me:StringsProviderSetting ControlID="chkStopScanning" CustomStringID="/VirusscanList_aspx.chkStopScanning" />
  <me:StringsProviderSetting ControlID="chkStopScanEngine" CustomStringID="/VirusscanList_aspx.chkStopScanEngine" />
</me:MEStringsProvider>
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
  <input type="hidden" id="__EVENTTARGET" runat="server" />
  <input type="hidden" id="__EVENTARGUMENT" runat="server" />
  <input type="hidden" id="vsedatahidden" runat="server" />
  <input type="hidden" id="vseengineshidden" runat="server" />
  <input type="hidden" id="disableisprotection" runat="server" />
  <input type="hidden" id="txtComponentID" runat="server" />
  <asp:Label ID="lblExpiry" runat="server" Visible="false" />
  <asp:Label ID="lblSync" runat="server" Visible="false" />
  <asp:Label ID="lblSaved" runat="server" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvEngineScanning" runat="server">
      <asp:Label ID="lblPrefix" runat="server" />
      <asp:Label ID="lblDesc" runat="server" /><br />
      <asp:Panel ID="Panel1" runat="server">
        <telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="false" OnItemDataBound="grdRules_ItemDataBound" OnDataBound="grdRules_DataBound">
          <MasterTableView>
            <Columns>
              <telerik:GridBoundColumn UniqueName="Image" DataField="Image" />
              <telerik:GridBoundColumn UniqueName="VirusScanningEngine" DataField="Virus Scanning Engine" />
              <telerik:GridBoundColumn UniqueName="Status" DataField="Status" />
              <telerik:GridBoundColumn UniqueName="License" DataField="License" />
              <telerik:GridBoundColumn UniqueName="Priority" DataField="Priority" />
              <telerik:GridBoundColumn UniqueName="UpImg" DataField="UpImg" />
              <telerik:GridBoundColumn UniqueName="DownImg" DataField="DownImg" />
            </Columns>
          </MasterTableView>
        </telerik:RadGrid>
      </asp:Panel>
      <%-- btnEnable and btnDisable: no handler in the code (an engine is turned on or off on its own page) --%>
      <asp:Button ID="btnEnable" runat="server" Visible="false" />
      <asp:Button ID="btnDisable" runat="server" Visible="false" /><br />
      <asp:Label ID="lblVirusScanOpt" runat="server" /><br />
      <asp:CheckBox ID="chkStopScanning" runat="server" />
      <asp:TextBox ID="txtScanThreshold" runat="server" /><br />
      <asp:CheckBox ID="chkStopScanEngine" runat="server" /><br />
      <asp:PlaceHolder ID="phVseData" runat="server" />
      <asp:Label ID="lblSuffix" runat="server" />
      <asp:Label ID="lblSessionContainer" runat="server" style="display:none" />
    </telerik:RadPageView>
    <%-- pvEngineUpdate: no tab opens it (the code names one tab), and the code neither fills its labels nor handles btnUpdate
         (the engine updates are VirusscanListUpdates.ascx's and the dashboard's) --%>
    <telerik:RadPageView ID="pvEngineUpdate" runat="server" Visible="false">
      <asp:Label ID="lblPrefix2" runat="server" />
      <asp:Label ID="lblVirusStatus" runat="server" /><br />
      <asp:Label ID="lblVirusScanners" runat="server" /><br />
      <asp:Panel ID="Panel2" runat="server">
        <asp:Label ID="lblEngineInfo" runat="server" /><br />
        <asp:PlaceHolder ID="phEngineInfo" runat="server" />
        <asp:Label ID="lblUpdateAllEngines" runat="server" />
        <asp:Button ID="btnUpdate" runat="server" /><br />
        <asp:Label ID="lblForceDownload" runat="server" /><br />
        <asp:Label ID="lblUpdateStatus" runat="server" />
      </asp:Panel>
      <asp:Label ID="lblSuffix2" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
  <telerik:RadMultiPage ID="Radmultipage2" runat="server" />
  <asp:Button ID="btnApply" runat="server" Text="Apply" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" />
</asp:Content>
