<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Multiserver_RoleConfig" %>
<%@ Register TagPrefix="uc" TagName="MultiNodeSetup" Src="Multiserver_RoleConfigMultiNodeSetup.ascx" %>
<%@ Register TagPrefix="uc" TagName="Sync" Src="Multiserver_RoleConfigSync.ascx" %>
<%-- Multi-server (109 Multiserver_RoleConfig): the node's role and what it syncs; read and saved through the page
     methods Load, Save, TestMasterConnection, TestSlaveConnection and UnEnroll. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="MultiNodeSetup" />
      <telerik:RadTab Value="ConfigurationSync" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:MultiNodeSetup ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="PageView2" runat="server"><uc:Sync ID="pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
