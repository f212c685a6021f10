<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServer" %>
<%@ Register TagPrefix="uc" TagName="General" Src="ListServerGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Database" Src="ListServerDatabase.ascx" %>
<%@ Register TagPrefix="uc" TagName="Footer" Src="ListServerFooter.ascx" %>
<%@ Register TagPrefix="uc" TagName="Permissions" Src="ListServerPermissions.ascx" %>
<%@ Register TagPrefix="uc" TagName="Subscribers" Src="ListServerSubscribers.ascx" %>
<%-- List server (109 ListServer, ?Id=<id>|new): general, database, footer, permissions and subscribers tabs; read and saved through the page methods Load and Save. The code declares the tabs as fields (tbGen, tbDB, tbFoot, tbPerm, tbSub) but never uses them; tabs of the stand-in are no controls. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Database" /><telerik:RadTab Value="Footer" /><telerik:RadTab Value="Permissions" /><telerik:RadTab Value="Subscribers" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Database ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Footer ID="Pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Permissions ID="Pv4" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview5" runat="server"><uc:Subscribers ID="Pv5" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
