<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Dashboard" %>
<%@ Register TagPrefix="uc" TagName="Stats" Src="DashboardStats.ascx" %>
<%@ Register TagPrefix="uc" TagName="Logs" Src="DashboardLogs.ascx" %>
<%@ Register TagPrefix="uc" TagName="Updates" Src="DashboardUpdates.ascx" %>
<%@ Register TagPrefix="uc" TagName="Events" Src="DashboardEvents.ascx" %>
<%@ Register TagPrefix="uc" TagName="POP" Src="DashboardPOP2Exchange.ascx" %>
<%-- Dashboard (109 Dashboard): statistics, e-mail log, updates, events and POP2Exchange tabs; their lists come from
     the page's page methods. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:Label ID="lblRefresh" runat="server" /> <input type="button" id="btnRefresh" runat="server" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="Dashboard" />
      <telerik:RadTab Value="Logs" />
      <telerik:RadTab Value="Updates" />
      <telerik:RadTab Value="Events" />
      <telerik:RadTab Value="POP2Exchange" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvDashboard" runat="server"><uc:Stats ID="crlDashboardStats" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvLogs" runat="server"><uc:Logs ID="crlDashboardLogs" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvUpdates" runat="server"><uc:Updates ID="crlDashboardUpdates" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvEvents" runat="server"><uc:Events ID="crlDashboardEvents" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvPOP2Exchange" runat="server"><uc:POP ID="crlDashboardPOP" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="hidden" id="hdnScrollTop" runat="server" />
  <input type="hidden" id="hdnScrollLeft" runat="server" />
</asp:Content>
