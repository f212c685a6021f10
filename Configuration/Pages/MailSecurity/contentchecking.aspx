<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentChecking" %>
<%@ Register TagPrefix="uc" TagName="General" Src="ContentCheckingAdd1.ascx" %>
<%@ Register TagPrefix="uc" TagName="Body" Src="ContentCheckingAdd5.ascx" %>
<%@ Register TagPrefix="uc" TagName="Subject" Src="ContentCheckingAdd2.ascx" %>
<%@ Register TagPrefix="uc" TagName="Actions" Src="ContentCheckingAdd3.ascx" %>
<%@ Register TagPrefix="uc" TagName="Users" Src="ContentCheckingAdd4.ascx" %>
<%-- Keyword filtering rule (109 ContentChecking, ?rule=id|new&amp;tab=n): general, body, subject, actions and users tabs; each TabPage reads and fills the rule of the rules database (contentchecking). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="tbGen" />
      <telerik:RadTab Value="tbBody" />
      <telerik:RadTab Value="tbSubject" />
      <telerik:RadTab Value="tbActions" />
      <telerik:RadTab Value="tbUserFolder" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview5" runat="server"><uc:Body ID="Pv5" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Subject ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Actions ID="Pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Users ID="Pv4" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Button ID="BTNApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
