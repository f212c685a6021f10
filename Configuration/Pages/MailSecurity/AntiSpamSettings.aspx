<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.AntiSpamSettings" %>
<%@ Register TagPrefix="uc" TagName="General" Src="AntiSpamSettingsGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Actions" Src="AntiSpamSettingsActions.ascx" %>
<%@ Register TagPrefix="uc" TagName="DNSServer" Src="AntiSpamSettingsDNSServer.ascx" %>
<%@ Register TagPrefix="uc" TagName="Logging" Src="AntiSpamSettingsLogging.ascx" %>
<%@ Register TagPrefix="uc" TagName="PublicFolder" Src="AntiSpamSettingsPublicFolder.ascx" %>
<%@ Register TagPrefix="uc" TagName="RemoteCommands" Src="AntiSpamSettingsRemoteCommands.ascx" %>
<%-- Anti-spam settings (109 AntiSpamSettings): general, global actions (hidden without Exchange), DNS server, logging,
     public folder scanning and remote commands tabs; each TabPage fills and reads the shared AntiSpamSettingsObj.
     The seventh page view has no tab control in the code and stays empty. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="General" />
      <telerik:RadTab Value="Global Actions" />
      <telerik:RadTab Value="DNS Server" />
      <telerik:RadTab Value="Anti-spam logging" />
      <telerik:RadTab Value="Public Folder Scanning" />
      <telerik:RadTab Value="Remote Commands" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Actions ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:DNSServer ID="pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Logging ID="pv4" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview5" runat="server"><uc:PublicFolder ID="pv5" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview6" runat="server"><uc:RemoteCommands ID="pv6" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview7" runat="server" />
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Button ID="btnApply" runat="server" Text="Apply" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
