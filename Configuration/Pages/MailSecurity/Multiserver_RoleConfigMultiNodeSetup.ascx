<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.MultiServer_RoleConfigMultiNodeSetup" %>
<%-- Multi-node setup tab: this server's role (master or slave), the master's credentials and ports, and the node's status. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblEnableMultiInstall" />
  <me:StringsProviderSetting ControlID="lblMaster" />
  <me:StringsProviderSetting ControlID="lblSlave" />
  <me:StringsProviderSetting ControlID="lblMasterServer" />
  <me:StringsProviderSetting ControlID="lblMasterCredentials" />
  <me:StringsProviderSetting ControlID="lblMasterUsername" />
  <me:StringsProviderSetting ControlID="lblMasterPassword" />
  <me:StringsProviderSetting ControlID="lblSyncConfig" />
  <me:StringsProviderSetting ControlID="lblConfigPort" />
  <me:StringsProviderSetting ControlID="lblMasterSyncQuarAndReporting" />
  <me:StringsProviderSetting ControlID="lblHost" />
  <me:StringsProviderSetting ControlID="lblPort" />
  <me:StringsProviderSetting ControlID="lblSlaveServer" />
  <me:StringsProviderSetting ControlID="lblURL" />
  <me:StringsProviderSetting ControlID="lblURLEx" />
  <me:StringsProviderSetting ControlID="lblSlaveCredentials" />
  <me:StringsProviderSetting ControlID="lblSlaveUsername" />
  <me:StringsProviderSetting ControlID="lblSlavePassword" />
  <me:StringsProviderSetting ControlID="lblAdvancedTitle" />
  <me:StringsProviderSetting ControlID="lblSlaveConfigPort" />
  <me:StringsProviderSetting ControlID="lblSlaveQuarPort" />
  <me:StringsProviderSetting ControlID="lblNetwork" />
  <me:StringsProviderSetting ControlID="lblStatusTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkMultiInstall" runat="server" /> <asp:Label ID="lblEnableMultiInstall" runat="server" /><br />
<asp:RadioButton ID="rdbMaster" runat="server" GroupName="role" /> <asp:Label ID="lblMaster" runat="server" />
<asp:RadioButton ID="rdbSlave" runat="server" GroupName="role" /> <asp:Label ID="lblSlave" runat="server" />
<fieldset>
  <legend><asp:Label ID="lblMasterServer" runat="server" /></legend>
  <asp:Label ID="lblMasterCredentials" runat="server" /><br />
  <asp:Label ID="lblMasterUsername" runat="server" /> <asp:TextBox ID="txtMasterUsername" runat="server" /><br />
  <asp:Label ID="lblMasterPassword" runat="server" /> <asp:TextBox ID="txtMasterPassword" runat="server" TextMode="Password" /><br />
  <asp:Label ID="lblSyncConfig" runat="server" /><br />
  <asp:Label ID="lblConfigPort" runat="server" /> <asp:TextBox ID="txtMasterConfigPort" runat="server" /><br />
  <asp:CheckBox ID="chkMasterSyncQuarAndReporting" runat="server" /> <asp:Label ID="lblMasterSyncQuarAndReporting" runat="server" /><br />
  <asp:Label ID="lblHost" runat="server" /> <asp:DropDownList ID="ddlQuarHost" runat="server" />
  <asp:Label ID="lblPort" runat="server" /> <asp:TextBox ID="txtMasterQuarPort" runat="server" />
</fieldset>
<fieldset>
  <legend><asp:Label ID="lblSlaveServer" runat="server" /></legend>
  <asp:Label ID="lblURL" runat="server" /> <asp:TextBox ID="txtURL" runat="server" /> <asp:Label ID="lblURLEx" runat="server" /><br />
  <asp:Label ID="lblSlaveCredentials" runat="server" /><br />
  <asp:Label ID="lblSlaveUsername" runat="server" /> <asp:TextBox ID="txtSlaveUsername" runat="server" /><br />
  <asp:Label ID="lblSlavePassword" runat="server" /> <asp:TextBox ID="txtSlavePassword" runat="server" TextMode="Password" /><br />
  <asp:Label ID="lblAdvancedTitle" runat="server" /><br />
  <asp:Label ID="lblSlaveConfigPort" runat="server" /> <asp:TextBox ID="txtSlaveConfigPort" runat="server" /><br />
  <asp:Label ID="lblSlaveQuarPort" runat="server" /> <asp:TextBox ID="txtSlaveQuarPort" runat="server" />
</fieldset>
<input type="button" id="btnTestMaster" value="Test master" onclick="testMaster()" /> <input type="button" id="btnTestSlave" value="Test connection to master" onclick="testSlave()" /><br />
<asp:Label ID="lblNetwork" runat="server" /><br />
<table id="tblNodes"></table>
<asp:Label ID="lblStatusTitle" runat="server" /> <img id="imgStatus" runat="server" alt="" /> <asp:Label ID="lblStatus" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
