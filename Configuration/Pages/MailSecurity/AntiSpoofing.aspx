<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpoofing" %>
<%@ Register TagPrefix="uc" TagName="General" Src="AntiSpoofingGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Actions" Src="AntiSpoofingActions.ascx" %>
<%-- Anti-spoofing (109 AntiSpoofing): general (authorised SMTP servers) and actions tabs over AntiSpoofingObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="General" />
      <telerik:RadTab Value="Actions" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="AntiSpoofingGeneral1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Actions ID="AntiSpoofingActions1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="btnApply_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
