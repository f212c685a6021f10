<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ACLManager" %>
<%@ Register TagPrefix="uc" TagName="acl" Src="Acl.ascx" %>
<%-- Access control (109 ACLManager): full configuration administrators only; others get ~/AccessDenied.aspx. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:Label ID="sync_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="rtb1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="tbAccessControl" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="RadPageView1" runat="server"><uc:acl ID="acl1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="BtnApply" runat="server" Text="Apply" OnClick="BtnApplyClick" />
  <asp:Button ID="BtnCancel" runat="server" Text="Cancel" OnClick="BtnCancelClick" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
