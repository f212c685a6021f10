<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.SpamDigest" %>
<%@ Register TagPrefix="uc" TagName="Admin" Src="SpamDigestAdmin.ascx" %>
<%@ Register TagPrefix="uc" TagName="Recip" Src="SpamDigestRecip.ascx" %>
<%@ Register TagPrefix="uc" TagName="RecipList" Src="SpamDigestRecipList.ascx" %>
<%-- Spam digest (109 SpamDigest): administrator digest, recipient digest and recipient list tabs over SpamDigestObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" OnAjaxRequest="radAjaxManager_AjaxRequest" />
  <script type="text/javascript">function validateInput() { return checkAdminContents() && checkRecipContents(); }</script>
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="Administrator Digest" /><telerik:RadTab Value="Recipient Digest" /><telerik:RadTab Value="Recipient List" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Admin ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Recip ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:RecipList ID="Pv3" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
