<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutlookPluginSync" %>
<%-- Synchronize tab of OutlookPlugin.aspx: what the add-in hands to the server and how it treats the client's junk folder. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblSyncTitle" CustomStringID="/OutlookPluginSync_ascx.lblSyncTitle" />
  <me:StringsProviderSetting ControlID="chkIsOutlookJunkSettingToME" CustomStringID="/OutlookPluginSync_ascx.chkIsOutlookJunkSettingToME" />
  <me:StringsProviderSetting ControlID="chkIsOutlookContactsToMEPWL" CustomStringID="/OutlookPluginSync_ascx.chkIsOutlookContactsToMEPWL" />
  <me:StringsProviderSetting ControlID="lblOtherSettingsTitle" CustomStringID="/OutlookPluginSync_ascx.lblOtherSettingsTitle" />
  <me:StringsProviderSetting ControlID="chkOverrideOutlookJunk" CustomStringID="/OutlookPluginSync_ascx.chkOverrideOutlookJunk" />
  <me:StringsProviderSetting ControlID="chkHideUserConsole" CustomStringID="/OutlookPluginSync_ascx.chkHideUserConsole" />
  <me:StringsProviderSetting ControlID="lblJunkOverrideDesc" CustomStringID="/OutlookPluginSync_ascx.lblJunkOverrideDesc" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblSyncTitle" runat="server" /><br />
<asp:CheckBox ID="chkIsOutlookJunkSettingToME" runat="server" /><br />
<asp:CheckBox ID="chkIsOutlookContactsToMEPWL" runat="server" /><br />
<asp:Label ID="lblOtherSettingsTitle" runat="server" /><br />
<asp:CheckBox ID="chkOverrideOutlookJunk" runat="server" /> <asp:Label ID="lblJunkOverrideDesc" runat="server" /><br />
<asp:CheckBox ID="chkHideUserConsole" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
