<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpServerConfiguration" %>
<%@ Register TagPrefix="uc" TagName="Basic" Src="SmtpServerConfigurationBasic.ascx" %>
<%@ Register TagPrefix="uc" TagName="Security" Src="SmtpServerConfigurationSecurity.ascx" %>
<%@ Register TagPrefix="uc" TagName="Advanced" Src="SmtpServerConfigurationAdvanced.ascx" %>
<%-- SMTP relay (109 SmtpServerConfiguration; only with the product's own SMTP relay, else general.aspx): basic, security and
     advanced settings, saved to the relay tables and written out as smtprelay.ini; links to the history, import, test and
     current configuration dialogs. Its own page (not the master): it holds its own script manager. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
  <script type="text/javascript">
    // Save: the code checks the configuration (ValidateConfiguration) and alerts what is wrong (ShowErrorDialog), whose
    // script then calls restoreActivePanels: the panels are rendered expanded on every answer, so none is to restore
    function validateInput() { return true; }
    function restoreActivePanels() { }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
    <asp:Label ID="lblStatus" runat="server" />
    <asp:Label ID="lblError" runat="server" Visible="false" />
    <asp:Label ID="lblSuccess" runat="server" Visible="false" />
    <asp:Label ID="lblServiceRestart" runat="server" Visible="false" />
    <asp:Label ID="lblConfigStatus" runat="server" /><br />
    <asp:LinkButton ID="lnkViewHistory" runat="server" Text="History" OnClick="lnkViewHistory_Click" />
    <asp:LinkButton ID="lnkImportINI" runat="server" Text="Import" OnClick="lnkImportINI_Click" />
    <asp:LinkButton ID="lnkGenerateINI" runat="server" Text="Write smtprelay.ini" OnClick="lnkGenerateINI_Click" />
    <asp:LinkButton ID="lnkTestConfig" runat="server" Text="Test" OnClick="lnkTestConfig_Click" />
    <asp:LinkButton ID="lnkViewCurrentConfig" runat="server" Text="Current configuration" OnClick="lnkViewCurrentConfig_Click" />
    <asp:Panel ID="pnlTestResults" runat="server" Visible="false"><asp:Literal ID="litTestResults" runat="server" /></asp:Panel>
    <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
      <Tabs><telerik:RadTab Text="SMTP Relay" /></Tabs>
    </telerik:RadTabStrip>
    <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
      <telerik:RadPageView ID="PageView1" runat="server">
        <asp:UpdatePanel ID="UpdatePanelBasic" runat="server"><ContentTemplate>
          <telerik:RadPanelBar ID="RadPanelBarBasic" runat="server"><Items><telerik:RadPanelItem Text="Basic" Expanded="true"><ContentTemplate>
            <uc:Basic ID="BasicSettingsControl" runat="server" />
          </ContentTemplate></telerik:RadPanelItem></Items></telerik:RadPanelBar>
        </ContentTemplate></asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanelSecurity" runat="server"><ContentTemplate>
          <telerik:RadPanelBar ID="RadPanelBarSecurity" runat="server"><Items><telerik:RadPanelItem Text="Security" Expanded="true"><ContentTemplate>
            <uc:Security ID="SecuritySettingsControl" runat="server" />
          </ContentTemplate></telerik:RadPanelItem></Items></telerik:RadPanelBar>
        </ContentTemplate></asp:UpdatePanel>
        <asp:UpdatePanel ID="UpdatePanelAdvanced" runat="server"><ContentTemplate>
          <telerik:RadPanelBar ID="RadPanelBarAdvanced" runat="server"><Items><telerik:RadPanelItem Text="Advanced" Expanded="true"><ContentTemplate>
            <uc:Advanced ID="AdvancedSettingsControl" runat="server" />
          </ContentTemplate></telerik:RadPanelItem></Items></telerik:RadPanelBar>
        </ContentTemplate></asp:UpdatePanel>
      </telerik:RadPageView>
    </telerik:RadMultiPage>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
    <asp:Button ID="btnImport" runat="server" Text="Import" Visible="false" />
  </form>
</body>
</html>
