<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamFilterCategory" %>
<%-- Anti-spam filters category (109 AntiSpamFilterCategory): links to each filter's page. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="page_container_label" />
    <me:StringsProviderSetting ControlID="lbSpamRazer" />
    <me:StringsProviderSetting ControlID="lbSpamRazerDesc" />
    <me:StringsProviderSetting ControlID="lbPhishing" />
    <me:StringsProviderSetting ControlID="lbPhishingDesc" />
    <me:StringsProviderSetting ControlID="LbDirectoryHarvesting" />
    <me:StringsProviderSetting ControlID="LbDirectoryHarvestingDesc" />
    <me:StringsProviderSetting ControlID="lbEmailBlocklist" />
    <me:StringsProviderSetting ControlID="lbEmailBlocklistDesc" />
    <me:StringsProviderSetting ControlID="lbIPBlocklist" />
    <me:StringsProviderSetting ControlID="lbIPBlocklistDesc" />
    <me:StringsProviderSetting ControlID="lbIpdnsblocklist" />
    <me:StringsProviderSetting ControlID="lbIpdnsblocklistDesc" />
    <me:StringsProviderSetting ControlID="LbUridnsblocklist" />
    <me:StringsProviderSetting ControlID="LbUridnsblocklistDesc" />
    <me:StringsProviderSetting ControlID="LbSPF" />
    <me:StringsProviderSetting ControlID="LbSPFDesc" />
    <me:StringsProviderSetting ControlID="LbAntiSpoofing" />
    <me:StringsProviderSetting ControlID="LbAntiSpoofingDesc" />
    <me:StringsProviderSetting ControlID="lbGreylist" />
    <me:StringsProviderSetting ControlID="lbGreylistDesc" />
    <me:StringsProviderSetting ControlID="lbLanguage" />
    <me:StringsProviderSetting ControlID="lbLanguageDesc" />
    <me:StringsProviderSetting ControlID="LbHeaderChecking" />
    <me:StringsProviderSetting ControlID="LbHeaderCheckingDesc" />
    <me:StringsProviderSetting ControlID="LbSpamContent" />
    <me:StringsProviderSetting ControlID="LbSpamContentDesc" />
    <me:StringsProviderSetting ControlID="LbBayesiananalysis" />
    <me:StringsProviderSetting ControlID="LbBayesiananalysisDesc" />
  </me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Literal ID="PrefixContainer" runat="server" />
      <asp:Label ID="page_container_label" runat="server" />
      <table>
        <tr><td><a href="SpamRazer.aspx"><asp:Label ID="lbSpamRazer" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbSpamRazerDesc" runat="server" /></td></tr>
        <tr><td><a href="Phishing.aspx"><asp:Label ID="lbPhishing" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbPhishingDesc" runat="server" /></td></tr>
        <tr><td><a href="DirectoryHarvesting.aspx"><asp:Label ID="LbDirectoryHarvesting" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbDirectoryHarvestingDesc" runat="server" /></td></tr>
        <tr><td><a href="Blocklist.aspx"><asp:Label ID="lbEmailBlocklist" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbEmailBlocklistDesc" runat="server" /></td></tr>
        <tr><td><a href="IPBlocklist.aspx"><asp:Label ID="lbIPBlocklist" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbIPBlocklistDesc" runat="server" /></td></tr>
        <tr><td><a href="ipdnsblocklist.aspx"><asp:Label ID="lbIpdnsblocklist" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbIpdnsblocklistDesc" runat="server" /></td></tr>
        <tr><td><a href="uridnsblocklist.aspx"><asp:Label ID="LbUridnsblocklist" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbUridnsblocklistDesc" runat="server" /></td></tr>
        <tr><td><a href="SenderPolicyFramework.aspx"><asp:Label ID="LbSPF" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbSPFDesc" runat="server" /></td></tr>
        <tr><td><a href="AntiSpoofing.aspx"><asp:Label ID="LbAntiSpoofing" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbAntiSpoofingDesc" runat="server" /></td></tr>
        <tr><td><a href="GreyList.aspx"><asp:Label ID="lbGreylist" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbGreylistDesc" runat="server" /></td></tr>
        <tr><td><a href="LanguageDetection.aspx"><asp:Label ID="lbLanguage" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="lbLanguageDesc" runat="server" /></td></tr>
        <tr><td><a href="HeaderChecking.aspx"><asp:Label ID="LbHeaderChecking" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbHeaderCheckingDesc" runat="server" /></td></tr>
        <tr><td><a href="ASKeywordChecking.aspx"><asp:Label ID="LbSpamContent" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbSpamContentDesc" runat="server" /></td></tr>
        <tr><td><a href="BayesianAnalysis.aspx"><asp:Label ID="LbBayesiananalysis" runat="server" /></a></td></tr>
        <tr><td><asp:Label ID="LbBayesiananalysisDesc" runat="server" /></td></tr>
      </table>
      <asp:Literal ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
