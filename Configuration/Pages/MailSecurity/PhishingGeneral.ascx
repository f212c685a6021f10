<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.PhishingGeneral" %>
<%-- General tab of Phishing.aspx: check links against the phishing list and the engine's licence status. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="lblOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkCheckURI" />
  <me:StringsProviderSetting ControlID="lblEngineLicenseHeader" />
  <me:StringsProviderSetting ControlID="lblEngineLicenseStatus" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:Panel ID="PN_Options" runat="server">
  <asp:Label ID="lblOptionsHeader" runat="server" /><br />
  <asp:CheckBox ID="chkCheckURI" runat="server" /><br />
</asp:Panel>
<asp:Panel ID="PN_EngineLicensing" runat="server">
  <asp:Label ID="lblEngineLicenseHeader" runat="server" /><br />
  <asp:Label ID="lblEngineLicenseStatus" runat="server" /> <asp:Label ID="lblLicenseStatus" runat="server" /><br />
</asp:Panel>
<asp:Label ID="SuffixContainer" runat="server" />
