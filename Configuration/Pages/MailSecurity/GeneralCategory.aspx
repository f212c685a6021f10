<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.GeneralCategory" %>
<%-- General settings category (109 GeneralCategory): links to the pages of the area; the access control rows are hidden
     when the site runs under Cassini. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lbpage_container_label" />
  <me:StringsProviderSetting ControlID="lbGeneral_link" />
  <me:StringsProviderSetting ControlID="lbGneral_description" />
  <me:StringsProviderSetting ControlID="lbLicensing_link" />
  <me:StringsProviderSetting ControlID="lbLicensing_description" />
  <me:StringsProviderSetting ControlID="lbPatch_link" />
  <me:StringsProviderSetting ControlID="lbPatch_description" />
  <me:StringsProviderSetting ControlID="LbAclManager" />
  <me:StringsProviderSetting ControlID="LbAclManagerDesc" />
  <me:StringsProviderSetting ControlID="LbPerim" />
  <me:StringsProviderSetting ControlID="LbPerimDesc" />
</me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="lbpage_container_label" runat="server" />
      <table>
        <tr><td><asp:Image ID="imgGeneral" runat="server" /></td><td><a href="general.aspx"><asp:Label ID="lbGeneral_link" runat="server" /></a></td></tr>
        <tr><td></td><td><asp:Label ID="lbGneral_description" runat="server" /></td></tr>
        <tr><td><asp:Image ID="imgLicensing" runat="server" /></td><td><a href="licensing.aspx"><asp:Label ID="lbLicensing_link" runat="server" /></a></td></tr>
        <tr><td></td><td><asp:Label ID="lbLicensing_description" runat="server" /></td></tr>
        <tr><td><asp:Image ID="imgPatchChecking" runat="server" /></td><td><a href="patchchecking.aspx"><asp:Label ID="lbPatch_link" runat="server" /></a></td></tr>
        <tr><td></td><td><asp:Label ID="lbPatch_description" runat="server" /></td></tr>
        <tr id="trACLTitle" runat="server"><td><asp:Image ID="Image1" runat="server" ImageUrl="~/Img/acl.gif" /></td><td><a href="ACLManager.aspx"><asp:Label ID="LbAclManager" runat="server" /></a></td></tr>
        <tr id="trACLDesc" runat="server"><td></td><td><asp:Label ID="LbAclManagerDesc" runat="server" /></td></tr>
        <tr><td><asp:Image ID="imgPerim" runat="server" ImageUrl="~/Img/perimeter_smtp.gif" /></td><td><a href="PerimeterSMTPServers.aspx"><asp:Label ID="LbPerim" runat="server" /></a></td></tr>
        <tr id="tr2" runat="server"><td></td><td><asp:Label ID="LbPerimDesc" runat="server" /></td></tr>
      </table>
      <asp:Label ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
