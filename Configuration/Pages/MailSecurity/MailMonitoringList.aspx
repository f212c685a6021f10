<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoringList" %>
<%@ Register TagPrefix="uc" TagName="General" Src="MailMonitoringListGeneral.ascx" %>
<%-- Mail monitoring rules (109 MailMonitoringList): listed, enabled, disabled and deleted through the page methods LoadList,
     EnableItem, DisableItem and DeleteItem; MailMonitoring.aspx?Id=<n>|new edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="MailMonitoringList" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
