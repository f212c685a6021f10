<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.EmailSecurityCategory" %>
<%-- E-mail security category (109 EmailSecurityCategory): links to the e-mail security pages. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="page_container_label" />
    <me:StringsProviderSetting ControlID="LbVirusScanningEngines" />
    <me:StringsProviderSetting ControlID="lbVirusScanningEnginesDesc" />
    <me:StringsProviderSetting ControlID="LtIsOption" />
    <me:StringsProviderSetting ControlID="LtIsOptionDesc" />
    <me:StringsProviderSetting ControlID="LbTrojanengine" />
    <me:StringsProviderSetting ControlID="LbTrojanengineDesc" />
    <me:StringsProviderSetting ControlID="LbEmailexploit" />
    <me:StringsProviderSetting ControlID="LbEmailexploitDesc" />
    <me:StringsProviderSetting ControlID="LbHTMLSanitizer" />
    <me:StringsProviderSetting ControlID="LbHTMLSanitizerDesc" />
    <me:StringsProviderSetting ControlID="LbOutgoingEmails" />
    <me:StringsProviderSetting ControlID="lbOutgoingEmailsDesc" />
  </me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Literal ID="PrefixContainer" runat="server" />
      <asp:Label ID="page_container_label" runat="server" />
      <table>
        <tr><td><a href="virusscanlist.aspx"><asp:Label ID="LbVirusScanningEngines" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbVirusScanningEnginesDesc" runat="server" /></td></tr>
        <% if (IsKeepISOption()) { %>
        <tr><td><a href="isoptions.aspx"><asp:Literal ID="LtIsOption" runat="server" /></a></td></tr>
        <tr><td><asp:Literal ID="LtIsOptionDesc" runat="server" /></td></tr>
        <% } %>
        <tr><td><a href="trojanengine.aspx"><asp:Label ID="LbTrojanengine" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbTrojanengineDesc" runat="server" /></td></tr>
        <tr><td><a href="emailexploitproperties.aspx"><asp:Label ID="LbEmailexploit" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbEmailexploitDesc" runat="server" /></td></tr>
        <tr><td><asp:Label ID="LbHTMLSanitizer" runat="server" /></td></tr>
        <tr><td><asp:Label ID="LbHTMLSanitizerDesc" runat="server" /></td></tr>
        <tr><td><a href="OutgoingEmailSecurityList.aspx"><asp:Label ID="LbOutgoingEmails" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbOutgoingEmailsDesc" runat="server" /></td></tr>
      </table>
      <asp:Literal ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
