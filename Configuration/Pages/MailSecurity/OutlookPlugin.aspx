<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutlookPlugin" %>
<%@ Register TagPrefix="uc" TagName="Settings" Src="OutlookPluginSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="Sync" Src="OutlookPluginSync.ascx" %>
<%-- Mail client add-in settings (109 OutlookPlugin): buttons and synchronization tabs; read on open and saved by Apply through the page methods Load and Save. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="Buttons" /><telerik:RadTab Value="Synchronize" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Settings ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Sync ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Apply" onclick="saveSettings();" disabled="disabled" />
  <span id="lblSaved"></span>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    // the page methods Load (on open; Apply waits for it) and Save (Apply) carry the check boxes of both tabs
    function box(id) { return document.querySelector('input[id$="' + id + '"]'); }
    window.onload = function () {
      PageMethods.Load(function (s) {
        box('chkIsMoveToJunkEnabled').checked = s.IsMoveToJunkEnabled;
        box('chkIsAddToSpamEnabled').checked = s.IsAddToSpamEnabled;
        box('chkIsAddSenderToPBLEnabled').checked = s.IsAddSenderToPBLEnabled;
        box('chkIsAddDomainToPBLEnabled').checked = s.IsAddDomainToPBLEnabled;
        box('chkIsMoveToInboxEnabled').checked = s.IsMoveToInboxEnabled;
        box('chkIsAddToLegitEnabled').checked = s.IsAddToLegitEnabled;
        box('chkIsAddSenderToPWLEnabled').checked = s.IsAddSenderToPWLEnabled;
        box('chkIsAddDomainToPWLEnabled').checked = s.IsAddDomainToPWLEnabled;
        box('chkIsAddEmailToDiscussionEnabled').checked = s.IsAddEmailToDiscussionEnabled;
        box('chkHideUserConsole').checked = !s.IsShowConsoleButton;
        box('chkOverrideOutlookJunk').checked = s.IsOverrideOutlookJunkEnabled;
        box('chkIsOutlookJunkSettingToME').checked = s.IsOutlookJunkSettingToME;
        box('chkIsOutlookContactsToMEPWL').checked = s.IsOutlookContactsToMEPWL;
        document.getElementById('btnSave').disabled = false;
      });
    };
    function saveSettings() {
      PageMethods.Save(box('chkIsMoveToJunkEnabled').checked, box('chkIsAddToSpamEnabled').checked,
        box('chkIsAddSenderToPBLEnabled').checked, box('chkIsAddDomainToPBLEnabled').checked,
        box('chkIsMoveToInboxEnabled').checked, box('chkIsAddToLegitEnabled').checked,
        box('chkIsAddSenderToPWLEnabled').checked, box('chkIsAddDomainToPWLEnabled').checked,
        box('chkIsAddEmailToDiscussionEnabled').checked, !box('chkHideUserConsole').checked,
        box('chkOverrideOutlookJunk').checked, box('chkIsOutlookJunkSettingToME').checked,
        box('chkIsOutlookContactsToMEPWL').checked,
        function () { document.getElementById('lblSaved').innerHTML = 'Saved.'; },
        function (e) { document.getElementById('lblSaved').innerHTML = e.get_message(); });
    }
  </script>
  <asp:Panel ID="PN_Space" runat="server" />
</asp:Content>
