<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutgoingEmailSecurity" %>
<%@ Register TagPrefix="uc" TagName="Dkim" Src="OutgoingEmailSecurityDKIMSetting.ascx" %>
<%-- DKIM signing of one local domain (109 OutgoingEmailSecurity, ?Id=<domain id>). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="DKIMSetting" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Dkim ID="Pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="BtnApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="BtnCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
