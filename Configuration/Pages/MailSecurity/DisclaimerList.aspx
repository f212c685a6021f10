<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerList" %>
<%@ Register TagPrefix="uc" TagName="General" Src="DisclaimerListGeneral.ascx" %>
<%-- Disclaimers list (109 DisclaimerList): read, ordered, switched on or off, added and deleted through the page
     methods LoadList, MoveUp, MoveDown, EnableDisclaimer, DisableDisclaimer, AddDisclaimer, DeleteDisclaimer;
     Disclaimer.aspx?Id=new|n edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="DisclaimerList" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
