<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentCheckingList" %>
<%-- Keyword filtering rules (109 ContentCheckingList, a ListPageBase): the rules of the rules database (contentchecking), enabled, disabled, deleted and moved up or down (Ajax MoveUp/MoveDown/CheckItem); contentchecking.aspx?rule= edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="Content Filtering" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvContent" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="lbl_Note" runat="server" />
      <asp:Button ID="BTN_AddAttRule" runat="server" Text="Add" OnClick="BTN_AddAttRule_Click" />
      <asp:Button ID="BTN_Delete" runat="server" Text="Delete" OnClick="BTN_Delete_Click" />
      <asp:Button ID="BTN_Enable" runat="server" Text="Enable" OnClick="BTN_Enable_Click" />
      <asp:Button ID="BTN_Disable" runat="server" Text="Disable" OnClick="BTN_Disable_Click" />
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
