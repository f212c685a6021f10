<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamCategory" %>
<%-- Anti-spam category (109 AntiSpamCategory): links to the anti-spam pages. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="page_container_label" />
    <me:StringsProviderSetting ControlID="lbAntiSpamFilter" />
    <me:StringsProviderSetting ControlID="lbAntiSpamFilterDesc" />
    <me:StringsProviderSetting ControlID="lbWhitelist" />
    <me:StringsProviderSetting ControlID="lbWhitelistDesc" />
    <me:StringsProviderSetting ControlID="lbNewSender" />
    <me:StringsProviderSetting ControlID="lbNewSenderDesc" />
    <me:StringsProviderSetting ControlID="lbFilterPriority" />
    <me:StringsProviderSetting ControlID="lbFilterPriorityDesc" />
    <me:StringsProviderSetting ControlID="lbSpamDigest" />
    <me:StringsProviderSetting ControlID="lbSpamDigestDesc" />
    <me:StringsProviderSetting ControlID="lbOutlookPlugin" />
    <me:StringsProviderSetting ControlID="lbOutlookPluginDesc" />
    <me:StringsProviderSetting ControlID="lbAntiSpamSettigns" />
    <me:StringsProviderSetting ControlID="lbAntiSpamSettignsDesc" />
  </me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Literal ID="PrefixContainer" runat="server" />
      <asp:Label ID="page_container_label" runat="server" />
      <table>
        <tr><td><a href="AntiSpamFilterCategory.aspx"><asp:Label ID="lbAntiSpamFilter" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbAntiSpamFilterDesc" runat="server" /></td></tr>
        <tr><td><a href="Whitelist.aspx"><asp:Label ID="lbWhitelist" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbWhitelistDesc" runat="server" /></td></tr>
        <tr><td><a href="NewSender.aspx"><asp:Label ID="lbNewSender" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbNewSenderDesc" runat="server" /></td></tr>
        <tr><td><a href="FilterPriority.aspx"><asp:Label ID="lbFilterPriority" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbFilterPriorityDesc" runat="server" /></td></tr>
        <tr><td><a href="SpamDigest.aspx"><asp:Label ID="lbSpamDigest" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbSpamDigestDesc" runat="server" /></td></tr>
        <tr><td><a href="OutlookPlugin.aspx"><asp:Label ID="lbOutlookPlugin" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbOutlookPluginDesc" runat="server" /></td></tr>
        <tr><td><a href="AntiSpamSettings.aspx"><asp:Label ID="lbAntiSpamSettigns" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbAntiSpamSettignsDesc" runat="server" /></td></tr>
      </table>
      <asp:Literal ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
