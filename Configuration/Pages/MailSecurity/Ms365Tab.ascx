<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.Ms365Tab" %>
<%-- Microsoft 365 tab of general.aspx: Graph application settings, quarantine mode, gateway addresses, the generated
     PowerShell scripts (downloaded through Ms365PowerShellDownload.ashx in IfrMs365PsDownload) and "Sync now". --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LblTenantIdTitle" />
  <me:StringsProviderSetting ControlID="LblClientIdTitle" />
  <me:StringsProviderSetting ControlID="LblClientSecretTitle" />
  <me:StringsProviderSetting ControlID="LblClientSecretEndDateTitle" />
  <me:StringsProviderSetting ControlID="LblRelayStatusTitle" />
  <me:StringsProviderSetting ControlID="LblGraphDomainsTitle" />
  <me:StringsProviderSetting ControlID="LblScopeDomainsTitle" />
  <me:StringsProviderSetting ControlID="LblEffectiveDomainsTitle" />
  <me:StringsProviderSetting ControlID="LblLastSyncTitle" />
  <me:StringsProviderSetting ControlID="LblLastErrorTitle" />
  <me:StringsProviderSetting ControlID="LblQuarantineModeTitle" />
  <me:StringsProviderSetting ControlID="LblGatewayIpsTitle" />
  <me:StringsProviderSetting ControlID="BtnGenerateGraphSetupPowerShell" />
  <me:StringsProviderSetting ControlID="BtnGeneratePowerShell" />
  <me:StringsProviderSetting ControlID="BtnSyncNow" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<h4><asp:Literal ID="LtMs365Header" runat="server" /></h4>
<asp:Literal ID="LtGraphSyncNote" runat="server" /><br />
<asp:Literal ID="LtGraphSetupNote" runat="server" /><br />
<table>
  <tr><td><asp:Label ID="LblTenantIdTitle" runat="server" /></td><td><asp:TextBox ID="TxbTenantId" runat="server" Columns="40" /></td></tr>
  <tr><td><asp:Label ID="LblClientIdTitle" runat="server" /></td><td><asp:TextBox ID="TxbClientId" runat="server" Columns="40" /></td></tr>
  <tr><td><asp:Label ID="LblClientSecretTitle" runat="server" /></td><td><asp:TextBox ID="TxbClientSecret" runat="server" TextMode="Password" Columns="40" /></td></tr>
  <tr><td><asp:Label ID="LblClientSecretEndDateTitle" runat="server" /></td><td><asp:TextBox ID="TxbClientSecretEndDate" runat="server" /> <asp:Label ID="LblClientSecretEndDateStatus" runat="server" /><br /><asp:Literal ID="LtClientSecretEndDateHelp" runat="server" /></td></tr>
  <tr><td></td><td><asp:Button ID="BtnGenerateGraphSetupPowerShell" runat="server" OnClick="BtnGenerateGraphSetupPowerShell_Click" /> <asp:Label ID="LblGraphSetupPowerShellPlaceholder" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblQuarantineModeTitle" runat="server" /></td><td><asp:DropDownList ID="DdlQuarantineMode" runat="server" /><br /><asp:Literal ID="LtQuarantineModeHelp" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblGatewayIpsTitle" runat="server" /></td><td><asp:TextBox ID="TxbGatewayIps" runat="server" Columns="40" /> <asp:Label ID="LblGatewayIpsStatus" runat="server" /><br /><asp:Literal ID="LtGatewayIpsHelp" runat="server" /></td></tr>
  <tr><td></td><td><asp:Button ID="BtnGeneratePowerShell" runat="server" OnClick="BtnGeneratePowerShell_Click" /> <asp:Label ID="LblPowerShellPlaceholder" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblRelayStatusTitle" runat="server" /></td><td><asp:Label ID="LblRelayStatus" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblGraphDomainsTitle" runat="server" /></td><td><asp:Label ID="LblGraphDomains" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblScopeDomainsTitle" runat="server" /></td><td><asp:Label ID="LblScopeDomains" runat="server" /><br /><asp:Literal ID="LtScopeNote" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblEffectiveDomainsTitle" runat="server" /></td><td><asp:Label ID="LblEffectiveDomains" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LblLastSyncTitle" runat="server" /></td><td><asp:Label ID="LblLastSync" runat="server" /> <asp:Button ID="BtnSyncNow" runat="server" OnClick="BtnSyncNow_Click" /></td></tr>
  <tr><td><asp:Label ID="LblLastErrorTitle" runat="server" /></td><td><asp:Label ID="LblLastError" runat="server" /></td></tr>
</table>
<iframe id="IfrMs365PsDownload" runat="server" style="display:none"></iframe>
<asp:Label ID="SuffixContainer" runat="server" />
