<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AdvancedFilteringList" %>
<%-- Advanced content filtering rules (109 AdvancedFilteringList, a ListPageBase; its buttons are wired by the code): the rules of the rules database (advancedfiltering); advancedfiltering.aspx?rule= edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="Advanced Content Filtering" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvContent" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="lbl_Note" runat="server" />
      <asp:Button ID="btnAdd" runat="server" Text="Add" />
      <asp:Button ID="btnDelete" runat="server" Text="Delete" />
      <asp:Button ID="btnEnable" runat="server" Text="Enable" />
      <asp:Button ID="btnDisable" runat="server" Text="Disable" />
      <telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="true" OnDataBound="grdRules_DataBound" OnItemDataBound="grdRules_ItemDataBound">
        <MasterTableView>
          <Columns>
            <telerik:GridTemplateColumn UniqueName="Select">
              <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
              <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" /></ItemTemplate>
            </telerik:GridTemplateColumn>
          </Columns>
        </MasterTableView>
      </telerik:RadGrid>
      <asp:Label ID="SuffixContainer" runat="server" />
      <asp:Label ID="SessionContainer" runat="server" style="display:none" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
