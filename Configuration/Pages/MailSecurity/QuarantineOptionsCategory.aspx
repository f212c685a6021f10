<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.QuarantineOptionsCategory" %>
<%-- Quarantine options category (109 QuarantineOptionsCategory): links to the quarantine settings pages. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="page_container_label" />
    <me:StringsProviderSetting ControlID="LbSpamOptions" />
    <me:StringsProviderSetting ControlID="LbSpamOptionsDesc" />
    <me:StringsProviderSetting ControlID="LbMalwareOptions" />
    <me:StringsProviderSetting ControlID="LbMalwareOptionsDesc" />
  </me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Literal ID="PrefixContainer" runat="server" />
      <asp:Label ID="page_container_label" runat="server" />
      <table>
        <tr><td><a href="QuarantineSettings.aspx"><asp:Label ID="LbSpamOptions" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbSpamOptionsDesc" runat="server" /></td></tr>
        <tr><td><asp:Label ID="LbMalwareOptions" runat="server" /></td></tr>
        <tr><td><asp:Label ID="LbMalwareOptionsDesc" runat="server" /></td></tr>
      </table>
      <asp:Literal ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
