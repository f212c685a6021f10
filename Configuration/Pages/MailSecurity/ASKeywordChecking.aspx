<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ASKeywordChecking" %>
<%@ Register TagPrefix="uc" TagName="uc0" Src="ASKeywordCheckingGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc1" Src="ASKeywordCheckingSubject.ascx" %>
<%@ Register TagPrefix="uc" TagName="uc2" Src="ASKeywordCheckingActions.ascx" %>
<%-- Spam keyword checking (109 ASKeywordChecking, ?tab=n): body, subject and actions tabs over SpamContentCheckingObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Subject" /><telerik:RadTab Value="Actions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:uc0 ID="pvGeneral" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:uc1 ID="pvSubject" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:uc2 ID="pvActions" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
