<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AutoReply" %>
<%@ Register TagPrefix="uc" TagName="General" Src="AutoReplyGeneral.ascx" %>
<%-- Auto-reply editor (109 AutoReply, ?Id=new|n): read and saved through the page methods Load and Save. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:HiddenField ID="hdnLoaded" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
