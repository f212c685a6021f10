<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="DirectoryHarvestingGeneral.ascx" %>
<%-- Directory harvesting: the tree has no code for this page (the anti-spam filters category links it), so it only holds its general tab; nothing hands it DirectoryHarvestingObj (RemotingHelper Get/SetDirectoryHarvestingInfo). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" Text="General" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:uc0 ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
