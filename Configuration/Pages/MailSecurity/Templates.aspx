<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Templates" %>
<%@ Register TagPrefix="uc" TagName="TemplatesControl" Src="TemplatesControl.ascx" %>
<%-- Notification templates (109 Templates): the list of templates; each opens in TemplateEdit.aspx. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="templateHeading" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:TemplatesControl ID="pv3" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
