<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.Phishing" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="PhishingGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc1" Src="PhishingKeywords.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc2" Src="PhishingUpdates.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc3" Src="PhishingActions.ascx" %>
<%-- Phishing (109 Phishing): general, keywords, updates and actions tabs over PhishingObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Keywords" /><telerik:RadTab Value="Updates" /><telerik:RadTab Value="Actions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:uc0 ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:uc1 ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:uc2 ID="pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:uc3 ID="pv4" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
