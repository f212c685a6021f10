<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Decompression4" %>
<%-- Decompression engine checks (109 Decompression4): the six checks of the rules database (deq/1..6), enabled or disabled; deqoptions.aspx?deqrule=n edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
    <me:StringsProviderSetting ControlID="lbDecompressionEngineDesc" CustomStringID="/Decompression_aspx.lbDecompressionEngineDesc" />
  </me:MEStringsProvider>
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbDecompression" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvDeq" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="lbDecompressionEngineDesc" runat="server" />
      <asp:Button ID="BTN_Enable" runat="server" Text="Enable" OnClick="BTN_Enable_Click" />
      <asp:Button ID="BTN_Disable" runat="server" Text="Disable" OnClick="BTN_Disable_Click" />
      <telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="true" OnDataBound="grdRules_DataBound" OnItemDataBound="grdRules_ItemDataBound">
        <MasterTableView>
          <Columns>
            <telerik:GridTemplateColumn UniqueName="CheckBoxTemplateColumn">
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
