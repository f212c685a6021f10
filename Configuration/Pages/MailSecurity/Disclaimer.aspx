<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Disclaimer" %>
<%@ Register TagPrefix="uc" TagName="General" Src="DisclaimerGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Html" Src="DisclaimerHTML.ascx" %>
<%@ Register TagPrefix="uc" TagName="PlainText" Src="DisclaimerPlainText.ascx" %>
<%@ Register TagPrefix="uc" TagName="Exclusions" Src="DisclaimerExclusions.ascx" %>
<%-- Disclaimer editor (109 Disclaimer, ?Id=new|n): general, HTML, plain text and exclusions tabs; read and saved
     through the page methods Load and Save (the id is kept in the session). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="General" />
      <telerik:RadTab Value="HTML" />
      <telerik:RadTab Value="PlainText" />
      <telerik:RadTab Value="Exclusions" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Html ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:PlainText ID="Pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Exclusions ID="Pv4" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
