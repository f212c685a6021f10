<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.UserFunctionalityCategory" %>
<%-- User functions category (109 UserFunctionalityCategory, in Updates31.aspx.cs): basic users' links; the personal
     allow and block lists only when they are on, licensed and anti-spam is on (ShowPwbl). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="lbPwBl" />
    <me:StringsProviderSetting ControlID="lbPwBlDesc" />
    <me:StringsProviderSetting ControlID="lbQuarSearch" />
    <me:StringsProviderSetting ControlID="lbQuarSearchDesc" />
    <me:StringsProviderSetting ControlID="lbMI" />
    <me:StringsProviderSetting ControlID="lbMIDesc" />
    <me:StringsProviderSetting ControlID="lbHelp" />
    <me:StringsProviderSetting ControlID="lbHelpDesc" />
  </me:MEStringsProvider>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="User Console" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Literal ID="PrefixContainer" runat="server" />
      <table>
        <tr style="<%= ShowPwbl ? "" : "display:none" %>"><td><a href="whitelistpersonal.aspx"><asp:Label ID="lbPwBl" runat="server" /></a><br /><asp:Label ID="lbPwBlDesc" runat="server" /></td></tr>
        <tr><td><a href="../Quarantine/newsearch.aspx?quicksearch=true&amp;personal=true"><asp:Label ID="lbQuarSearch" runat="server" /></a><br /><asp:Label ID="lbQuarSearchDesc" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lbMI" runat="server" /><br /><asp:Label ID="lbMIDesc" runat="server" /></td></tr>
        <tr><td><a href="../../redirect.aspx?to=help"><asp:Label ID="lbHelp" runat="server" /></a><br /><asp:Label ID="lbHelpDesc" runat="server" /></td></tr>
      </table>
      <asp:Literal ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
