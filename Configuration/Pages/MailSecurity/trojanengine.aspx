<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.TrojanEngine" %>
<%@ Register TagPrefix="uc" TagName="Options" Src="TrojanOptions.ascx" %>
<%@ Register TagPrefix="uc" TagName="Actions" Src="TrojanActions.ascx" %>
<%@ Register TagPrefix="uc" TagName="Updates" Src="TrojanUpdates.ascx" %>
<%-- Trojan and executable scanner (109 TrojanEngine): options, actions and updates tabs over the rules sed/sed and autoupdate/SED. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="SessionContainer" runat="server" style="display:none" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:Label ID="sync_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbGeneral" /><telerik:RadTab Value="tbActions" /><telerik:RadTab Value="tbUpdates" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Options ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Actions ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Updates ID="pv3" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="BTNApply" runat="server" Text="Apply" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
