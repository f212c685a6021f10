<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.VersionInfo3" %>
<%@ Register TagPrefix="uc" TagName="VersionInfo" Src="VersionInfo.ascx" %>
<%@ Register TagPrefix="uc" TagName="ThirdPartyLicenses" Src="ThirdPartyLicense.ascx" %>
<%-- Version information (109 VersionInfo3): version and build, the check for a newer build, third-party licences. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="Version" />
      <telerik:RadTab Value="3rdParty" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:VersionInfo ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="PageView2" runat="server"><uc:ThirdPartyLicenses ID="pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
