<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.General3" %>
<%@ Register TagPrefix="uc" TagName="General" Src="General31.ascx" %>
<%@ Register TagPrefix="uc" TagName="Updates" Src="Updates31.ascx" %>
<%@ Register TagPrefix="uc" TagName="LocalDomains" Src="LocalDomains31.ascx" %>
<%@ Register TagPrefix="uc" TagName="Bindings" Src="Bindings31.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserManager" Src="UserManager.ascx" %>
<%@ Register TagPrefix="uc" TagName="Ms365" Src="Ms365Tab.ascx" %>
<%-- General settings (109 General3): tabs general (tbGen), updates, local
     domains, SMTP binding, local users and Microsoft 365; each TabPage gets and fills the shared settings object. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:Label ID="sync_label" runat="server" Visible="false" />
  <input type="hidden" id="bindingchanged" runat="server" />
  <input type="hidden" id="activenode" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="tbGen" />
      <telerik:RadTab Value="tbUp" />
      <telerik:RadTab Value="tbLd" />
      <telerik:RadTab Value="tbBind" />
      <telerik:RadTab Value="tbUm" />
      <telerik:RadTab Value="tbMs365" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Updates ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:LocalDomains ID="pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Bindings ID="pv4" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview5" runat="server"><uc:UserManager ID="pv5" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview6" runat="server"><uc:Ms365 ID="pv6" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Button ID="BTNApply" runat="server" Text="Apply" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
