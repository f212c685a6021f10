<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.QuarantineSettings" %>
<%@ Register TagPrefix="uc" TagName="General" Src="QuarantineSettingsGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserSettings" Src="QuarantineSettingsUserSettings.ascx" %>
<%-- Quarantine settings (109 QuarantineSettings): retention and user quarantine report tabs over QuarantineSettingsObj. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbGenOp" /><telerik:RadTab Value="tbUsSet" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="QuarantineSettingsGeneral1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:UserSettings ID="QuarantineSettingsUserSettings1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="BTNApply" runat="server" Text="Apply" OnClick="BtnApplyClick" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" OnClick="BtnCancelClick" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
