<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.GreyList" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="GreyListGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc1" Src="GreyListEmailExclusions.ascx" %>
<%-- Greylist (109 GreyList): general and e-mail exclusions tabs over GreylistObj; the IP exclusions and actions tabs have no tab control in the code, so their page views stay empty. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Email Exclusions" /><telerik:RadTab Value="IP Exclusions" /><telerik:RadTab Value="Actions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:uc0 ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:uc1 ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server" />
    <telerik:RadPageView ID="Pageview4" runat="server" />
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
