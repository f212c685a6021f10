<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutgoingEmailSecurityList" %>
<%-- Outgoing e-mail security (109 OutgoingEmailSecurityList): the local domains with their DKIM signing on or off; a domain opens OutgoingEmailSecurity.aspx?Id=. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="OutgoingEmailSecurity" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <telerik:RadGrid ID="grdDomains" runat="server" AutoGenerateColumns="true" OnDataBound="grdDomains_DataBound" OnItemDataBound="grdDomains_ItemDataBound">
        <MasterTableView>
          <Columns>
            <telerik:GridTemplateColumn UniqueName="Select">
              <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" /></HeaderTemplate>
              <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" /></ItemTemplate>
            </telerik:GridTemplateColumn>
          </Columns>
        </MasterTableView>
      </telerik:RadGrid>
      <asp:Button ID="BTN_Enable" runat="server" Text="Enable" OnClick="BTN_Enable_Click" />
      <asp:Button ID="BTN_Disable" runat="server" Text="Disable" OnClick="BTN_Disable_Click" /><br />
      <asp:Label ID="lbl_Note" runat="server" />
      <asp:Label ID="SuffixContainer" runat="server" />
      <asp:Label ID="SessionContainer" runat="server" style="display:none" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
