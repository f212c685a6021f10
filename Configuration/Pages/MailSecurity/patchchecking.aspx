<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.PatchChecking" %>
<%@ Register TagPrefix="uc" TagName="Patches" Src="PatchCheckingPatches.ascx" %>
<%@ Register TagPrefix="uc" TagName="Settings" Src="PatchCheckingSettings.ascx" %>
<%-- Patch checking (109 PatchChecking): the patch list and the patch settings; both read and save through the
     page methods Load, Save, GetPatches and InstallPatch. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="Patches" />
      <telerik:RadTab Value="Patch Settings" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Patches ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="PageView2" runat="server"><uc:Settings ID="pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
