<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.POP2Exchange" %>
<%@ Register TagPrefix="uc" TagName="POP3" Src="POP2ExchangePOP3.ascx" %>
<%@ Register TagPrefix="uc" TagName="Dialup" Src="POP2ExchangeDialup.ascx" %>
<%-- POP2Exchange (109 POP2Exchange): POP3 mailboxes and dial-up tabs; read and saved through the page methods Load, Save and DownloadPOP. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="POP3" /><telerik:RadTab Value="Dialup" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:POP3 ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Dialup ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
