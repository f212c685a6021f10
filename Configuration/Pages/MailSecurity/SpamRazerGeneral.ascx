<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SpamRazerGeneral" %>
<%-- General tab of SpamRazer.aspx: the spam engine on or off. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="lblOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkSpamRazer" />
  <me:StringsProviderSetting ControlID="lblSpamRazerDesc" />
  <me:StringsProviderSetting ControlID="chkSPF" />
  <me:StringsProviderSetting ControlID="lblSPFDesc" />
  <me:StringsProviderSetting ControlID="lblLicensingHeader" />
  <me:StringsProviderSetting ControlID="lblSpamRazer" />
  <me:StringsProviderSetting ControlID="lblSPF" />
  <me:StringsProviderSetting ControlID="lblLicensingStatus" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:Panel ID="PN_Options" runat="server" /><br />
<asp:Label ID="lblOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkSpamRazer" runat="server" /><br />
<asp:Label ID="lblSpamRazer" runat="server" /><br />
<asp:Label ID="lblSpamRazerDesc" runat="server" /><br />
<asp:CheckBox ID="chkSPF" runat="server" /><br />
<asp:Label ID="lblSPF" runat="server" /><br />
<asp:Label ID="lblSPFDesc" runat="server" /><br />
<asp:Panel ID="PN_EngineLicensing" runat="server" /><br />
<asp:Label ID="lblLicensingHeader" runat="server" /><br />
<asp:Label ID="lblLicensingStatus" runat="server" /><br />
<asp:Label ID="LBL_LicenseStatus" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
