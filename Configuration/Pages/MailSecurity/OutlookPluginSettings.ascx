<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutlookPluginSettings" %>
<%-- Buttons tab of OutlookPlugin.aspx: what the add-in's spam and not-spam buttons do. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/OutlookPluginSettings_ascx.lblDesc" />
  <me:StringsProviderSetting ControlID="lblSpamButtonTitle" CustomStringID="/OutlookPluginSettings_ascx.lblSpamButtonTitle" />
  <me:StringsProviderSetting ControlID="chkIsAddToSpamEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddToSpamEnabled" />
  <me:StringsProviderSetting ControlID="chkIsMoveToJunkEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsMoveToJunkEnabled" />
  <me:StringsProviderSetting ControlID="lblBlocklistDesc" CustomStringID="/OutlookPluginSettings_ascx.lblBlocklistDesc" />
  <me:StringsProviderSetting ControlID="chkIsAddSenderToPBLEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddSenderToPBLEnabled" />
  <me:StringsProviderSetting ControlID="chkIsAddDomainToPBLEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddDomainToPBLEnabled" />
  <me:StringsProviderSetting ControlID="lblNotSpamButtonTitle" CustomStringID="/OutlookPluginSettings_ascx.lblNotSpamButtonTitle" />
  <me:StringsProviderSetting ControlID="chkIsAddToLegitEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddToLegitEnabled" />
  <me:StringsProviderSetting ControlID="chkIsMoveToInboxEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsMoveToInboxEnabled" />
  <me:StringsProviderSetting ControlID="lblWhitelistDesc" CustomStringID="/OutlookPluginSettings_ascx.lblWhitelistDesc" />
  <me:StringsProviderSetting ControlID="chkIsAddSenderToPWLEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddSenderToPWLEnabled" />
  <me:StringsProviderSetting ControlID="chkIsAddDomainToPWLEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddDomainToPWLEnabled" />
  <me:StringsProviderSetting ControlID="chkIsAddEmailToDiscussionEnabled" CustomStringID="/OutlookPluginSettings_ascx.chkIsAddEmailToDiscussionEnabled" />
  <me:StringsProviderSetting ControlID="lblSpamButtonDesc" CustomStringID="/OutlookPluginSettings_ascx.lblSpamButtonDesc" />
  <me:StringsProviderSetting ControlID="lblNotSpamButtonDesc" CustomStringID="/OutlookPluginSettings_ascx.lblNotSpamButtonDesc" />
  <me:StringsProviderSetting ControlID="lblNoteTitle" CustomStringID="/OutlookPluginSettings_ascx.lblNoteTitle" />
  <me:StringsProviderSetting ControlID="lblNote" CustomStringID="/OutlookPluginSettings_ascx.lblNote" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:Label ID="lblSpamButtonTitle" runat="server" /><br />
<asp:CheckBox ID="chkIsAddToSpamEnabled" runat="server" /> <asp:Label ID="lblSpamButtonDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsMoveToJunkEnabled" runat="server" /><br />
<asp:Label ID="lblBlocklistDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsAddSenderToPBLEnabled" runat="server" /> <asp:CheckBox ID="chkIsAddDomainToPBLEnabled" runat="server" /><br />
<asp:Label ID="lblNotSpamButtonTitle" runat="server" /><br />
<asp:CheckBox ID="chkIsAddToLegitEnabled" runat="server" /> <asp:Label ID="lblNotSpamButtonDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsMoveToInboxEnabled" runat="server" /><br />
<asp:Label ID="lblWhitelistDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsAddSenderToPWLEnabled" runat="server" /> <asp:CheckBox ID="chkIsAddDomainToPWLEnabled" runat="server" /><br />
<asp:CheckBox ID="chkIsAddEmailToDiscussionEnabled" runat="server" /><br />
<asp:Label ID="lblNoteTitle" runat="server" /> <asp:Label ID="lblNote" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
