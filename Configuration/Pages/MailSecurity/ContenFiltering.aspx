<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContenFiltering" %>
<%-- Content filtering category (109 ContenFiltering): links to the keyword, attachment, decompression and advanced
     content filtering rule lists. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="page_container_label" />
  <me:StringsProviderSetting ControlID="Keyword_Filtering_link" />
  <me:StringsProviderSetting ControlID="lbKeywordFilteringDesc" />
  <me:StringsProviderSetting ControlID="lbAttachment_Filtering_link" />
  <me:StringsProviderSetting ControlID="lbAttachmentFilteringDesc" />
  <me:StringsProviderSetting ControlID="lbDecompressionEngine" />
  <me:StringsProviderSetting ControlID="lbDecompressionEngineDesc" />
  <me:StringsProviderSetting ControlID="lbAdvanceContentFiltering" />
  <me:StringsProviderSetting ControlID="lbAdvanceContentFilteringDesc" />
</me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Literal ID="PrefixContainer" runat="server" />
      <asp:Label ID="page_container_label" runat="server" />
      <table>
        <tr><td><a href="contentcheckinglist.aspx"><asp:Label ID="Keyword_Filtering_link" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbKeywordFilteringDesc" runat="server" /></td></tr>
        <tr><td><a href="attachmentcheckinglist.aspx"><asp:Label ID="lbAttachment_Filtering_link" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbAttachmentFilteringDesc" runat="server" /></td></tr>
        <tr><td><a href="decompression.aspx"><asp:Label ID="lbDecompressionEngine" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbDecompressionEngineDesc" runat="server" /></td></tr>
        <tr><td><a href="advancedfilteringlist.aspx"><asp:Label ID="lbAdvanceContentFiltering" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbAdvanceContentFilteringDesc" runat="server" /></td></tr>
      </table>
      <asp:Literal ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
