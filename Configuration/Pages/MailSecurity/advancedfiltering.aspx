<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.AdvancedFiltering" %>
<%@ Register TagPrefix="uc" TagName="General" Src="AdvancedFilteringGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Actions" Src="AdvancedFilteringActions.ascx" %>
<%@ Register TagPrefix="uc" TagName="Users" Src="AdvancedFilteringUsers.ascx" %>
<%-- Advanced content filtering rule (109 AdvancedFiltering, ?rule=id|new): general, actions and users tabs, found by the page as the TabPages of its page views; the rule lives in the rules database (advancedfiltering). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="tbGen" />
      <telerik:RadTab Value="tbAct" />
      <telerik:RadTab Value="tbUserFold" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Actions ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Users ID="Pv3" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Button ID="btnApply" runat="server" Text="Apply" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
