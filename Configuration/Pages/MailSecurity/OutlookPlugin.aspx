<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutlookPlugin" %>
<%@ Register TagPrefix="uc" TagName="Settings" Src="OutlookPluginSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="Sync" Src="OutlookPluginSync.ascx" %>
<%-- Mail client add-in settings (109 OutlookPlugin): buttons and synchronization tabs; read and saved through the page methods Load and Save. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="Buttons" /><telerik:RadTab Value="Synchronize" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Settings ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Sync ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
