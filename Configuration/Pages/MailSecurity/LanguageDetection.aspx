<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.LanguageDetection" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="LanguageDetectionGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc1" Src="LanguageDetectionAction.ascx" %>
<%-- Language detection (109 LanguageDetection): general and actions tabs over LanguageDetectionObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Actions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvGeneral" runat="server"><uc:uc0 ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvActions" runat="server"><uc:uc1 ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="btnApply_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
</asp:Content>
