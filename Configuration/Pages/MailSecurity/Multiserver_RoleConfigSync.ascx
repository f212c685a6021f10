<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.MultiServer_RoleConfigSync" %>
<%-- Configuration sync tab: what a slave takes over from the master (the flags of the page method Save). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblQuarAndReportingHeader" />
  <me:StringsProviderSetting ControlID="lblTransferDataFromThisMachineTitle" />
  <me:StringsProviderSetting ControlID="lblTransferDataFromThisMachine" />
  <me:StringsProviderSetting ControlID="lblTransferWarning" />
  <me:StringsProviderSetting ControlID="lblSettingsHeader" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblQuarAndReportingHeader" runat="server" /><br />
<asp:Label ID="lblTransferDataFromThisMachineTitle" runat="server" /><br />
<asp:CheckBox ID="chkTransferDataFromThisMachine" runat="server" /> <asp:Label ID="lblTransferDataFromThisMachine" runat="server" /><br />
<asp:Label ID="lblTransferWarning" runat="server" /><br />
<asp:Label ID="lblSettingsHeader" runat="server" />
<div id="syncFlags"></div>
<asp:Label ID="SuffixContainer" runat="server" />
