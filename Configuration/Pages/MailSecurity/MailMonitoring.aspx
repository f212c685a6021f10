<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoring" %>
<%@ Register TagPrefix="uc" TagName="General" Src="MailMonitoringGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Exceptions" Src="MailMonitoringExceptions.ascx" %>
<%-- Mail monitoring rule (109 MailMonitoring, ?Id=<n>|new): general and exceptions tabs; read and saved through the page methods Load and Save. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Exceptions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Exceptions ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
