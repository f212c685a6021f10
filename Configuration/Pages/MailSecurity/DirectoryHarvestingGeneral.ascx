<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DirectoryHarvestingGeneral" %>
<%@ Register TagPrefix="sn" Namespace="SelraNix.Configuration" Assembly="SelraNix.Configuration" %>
<%-- General tab of DirectoryHarvesting.aspx: native directory or LDAP lookups (base DNs, test address) and the non-existent recipients threshold. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkEnable" />
  <me:StringsProviderSetting ControlID="lblLookupOptionsHeader" />
  <me:StringsProviderSetting ControlID="RB_Native" />
  <me:StringsProviderSetting ControlID="RB_LDAP" />
  <me:StringsProviderSetting ControlID="lblLDAPSettingsHeader" />
  <me:StringsProviderSetting ControlID="BTN_UpdateDns" />
  <me:StringsProviderSetting ControlID="lblEmailTestHeader" />
  <me:StringsProviderSetting ControlID="BTN_Test" />
  <me:StringsProviderSetting ControlID="LBL_SrvrTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_SrvrTitle" />
  <me:StringsProviderSetting ControlID="LBL_PortTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_PortTitle" />
  <me:StringsProviderSetting ControlID="CHK_UseSSL" CustomStringID="/DirectoryHarvestingGeneral_ascx.CHK_UseSSL" />
  <me:StringsProviderSetting ControlID="LBL_VersionTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_VersionTitle" />
  <me:StringsProviderSetting ControlID="LBL_BaseDNTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_BaseDNTitle" />
  <me:StringsProviderSetting ControlID="CHK_AnonymousBind" CustomStringID="/DirectoryHarvestingGeneral_ascx.CHK_AnonymousBind" />
  <me:StringsProviderSetting ControlID="LBL_UserTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_UserTitle" />
  <me:StringsProviderSetting ControlID="LBL_PasswordTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_PasswordTitle" />
  <me:StringsProviderSetting ControlID="lblNonExistentTitle" CustomStringID="/DirectoryHarvestingGeneral_ascx.lblNonExistentTitle" />
  <me:StringsProviderSetting ControlID="LBL_EmailTest" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_EmailTest" />
  <me:StringsProviderSetting ControlID="LBL_PwNote" CustomStringID="/DirectoryHarvestingGeneral_ascx.LBL_PwNote" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkEnable" runat="server" /><br />
<asp:Label ID="lblLookupOptionsHeader" runat="server" /><br />
<asp:RadioButton ID="RB_Native" runat="server" GroupName="lookup" /><br />
<asp:RadioButton ID="RB_LDAP" runat="server" GroupName="lookup" /><br />
<asp:Label ID="lblLDAPSettingsHeader" runat="server" /><br />
<asp:Label ID="LBL_SrvrTitle" runat="server" /> <asp:TextBox ID="TXB_Server" runat="server" /><br />
<asp:Label ID="LBL_PortTitle" runat="server" /> <asp:TextBox ID="TXB_Port" runat="server" /> <asp:CheckBox ID="CHK_UseSSL" runat="server" /><br />
<asp:Label ID="LBL_VersionTitle" runat="server" /> <asp:DropDownList ID="DDL_Version" runat="server"><asp:ListItem Value="2" /><asp:ListItem Value="3" /></asp:DropDownList><br />
<asp:Label ID="LBL_BaseDNTitle" runat="server" /> <telerik:RadComboBox ID="DDL_BaseDns" runat="server" />
<asp:Button ID="BTN_UpdateDns" runat="server" Text="Update DNs" OnClick="BTN_UpdateDns_Click" /> <asp:Label ID="LBL_UpdateDNResult" runat="server" /><br />
<asp:CheckBox ID="CHK_AnonymousBind" runat="server" /><br />
<asp:Label ID="LBL_UserTitle" runat="server" /> <asp:TextBox ID="TXB_Username" runat="server" /><br />
<asp:Label ID="LBL_PasswordTitle" runat="server" /> <sn:WritablePasswordTextBox ID="TXB_Password" runat="server" /> <asp:Label ID="LBL_PwNote" runat="server" /><br />
<asp:Label ID="lblNonExistentTitle" runat="server" /> <asp:TextBox ID="txtNonExistentRecipients" runat="server" /><br />
<asp:Label ID="lblEmailTestHeader" runat="server" /><br />
<asp:Label ID="LBL_EmailTest" runat="server" /> <asp:TextBox ID="TXB_EmailTest" runat="server" />
<asp:Button ID="BTN_Test" runat="server" Text="Test" OnClick="BTN_Test_Click" /> <asp:Label ID="LBL_TestResult" runat="server" /><br />
<asp:Literal ID="SuffixContainer" runat="server" />
