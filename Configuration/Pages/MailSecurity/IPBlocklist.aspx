<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.IPBlocklist" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="IPBlocklistGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc1" Src="IPBlocklistActions.ascx" %>
<%-- IP blocklist (109 IPBlocklist): general and actions tabs over IPBlocklistObj (neither tab has a control in the code). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Actions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:uc0 ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:uc1 ID="pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <telerik:RadWindowManager ID="radWinMan" runat="server" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
</asp:Content>
