<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AIAssistant" %>
<%-- AI assistant (109 AIAssistant): exports the keyword and advanced content filtering rules as XML
     (exported_content_rules.xml) and imports such a file, checked against ~/xmlSchema/content_filtering_rules.xsd. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="lbl_GfimeAIAssistantLink" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc1" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc2" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc3" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc4" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc5" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc6" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc7" />
    <me:StringsProviderSetting ControlID="lblGfimeAIAssistantDesc8" />
    <me:StringsProviderSetting ControlID="lblcontentfiltering" />
    <me:StringsProviderSetting ControlID="lbladvcontentfiltering" />
    <me:StringsProviderSetting ControlID="btnExportFile" />
    <me:StringsProviderSetting ControlID="btnImportFile" />
  </me:MEStringsProvider>
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvContent" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="lbl_GfimeAIAssistantLink" runat="server" />
      <p><asp:Literal ID="lblGfimeAIAssistantDesc1" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc2" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc3" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc4" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc5" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc6" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc7" runat="server" /></p>
      <p><asp:Literal ID="lblGfimeAIAssistantDesc8" runat="server" /></p>
      <asp:Label ID="lblcontentfiltering" runat="server" /> <asp:Label ID="lbladvcontentfiltering" runat="server" /><br />
      <asp:Button ID="btnExportFile" runat="server" /><br />
      <asp:FileUpload ID="fileUpload" runat="server" /> <asp:Button ID="btnImportFile" runat="server" /><br />
      <asp:Label ID="statusText" runat="server" />
      <asp:Label ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="SessionContainer" runat="server" Visible="false" />
</asp:Content>
