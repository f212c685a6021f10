<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Whitelist" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="WhitelistGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc1" Src="WhitelistAuto.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc2" Src="WhitelistKeywordBody.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc3" Src="WhitelistPersonal.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc4" Src="WhitelistIP.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc5" Src="WhitelistKeywordActions.ascx" %>
<%-- Whitelist (109 Whitelist, ?tab=n): whitelist, auto whitelist, keyword whitelist, personal whitelist (hidden without Active Directory), IP whitelist and actions tabs over WhitelistObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="Whitelist" /><telerik:RadTab Value="Auto Whitelist" /><telerik:RadTab Value="Keyword Whitelist" /><telerik:RadTab Value="Personal Whitelist" /><telerik:RadTab Value="IP Whitelist" /><telerik:RadTab Value="Actions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:uc0 ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:uc1 ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:uc2 ID="pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:uc3 ID="pv4" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview5" runat="server"><uc:uc4 ID="pv5" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview6" runat="server"><uc:uc5 ID="pv6" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <telerik:RadWindowManager ID="radWinMan" runat="server" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
</asp:Content>
