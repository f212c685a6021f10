<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SenderPolicyFrameworkGeneral" %>
<%-- General tab of SenderPolicyFramework.aspx: block level. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblBlockDesc" />
  <me:StringsProviderSetting ControlID="rdbDisabled" />
  <me:StringsProviderSetting ControlID="rdbEnabledSPF" />
  <me:StringsProviderSetting ControlID="lblEnabledSPFDesc" />
  <me:StringsProviderSetting ControlID="lblAdvancedDesc" />
  <me:StringsProviderSetting ControlID="chkEnableAdvance" />
  <me:StringsProviderSetting ControlID="rdbSoftFail" />
  <me:StringsProviderSetting ControlID="rdbAll" />
  <me:StringsProviderSetting ControlID="lblBlockLevel" />
  <me:StringsProviderSetting ControlID="lblDisabled" />
  <me:StringsProviderSetting ControlID="lblEnabledSPF" />
  <me:StringsProviderSetting ControlID="lblAdvanced" />
  <me:StringsProviderSetting ControlID="lblEnabledAvanced" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblBlockLevel" runat="server" /><br />
<asp:Label ID="lblBlockDesc" runat="server" /><br />
<asp:RadioButton ID="rdbDisabled" runat="server" GroupName="g0" /><br />
<asp:Label ID="lblDisabled" runat="server" /><br />
<asp:RadioButton ID="rdbEnabledSPF" runat="server" GroupName="g0" /><br />
<asp:Label ID="lblEnabledSPF" runat="server" /><br />
<asp:Label ID="lblEnabledSPFDesc" runat="server" /><br />
<asp:Label ID="lblAdvanced" runat="server" /><br />
<asp:Label ID="lblAdvancedDesc" runat="server" /><br />
<asp:CheckBox ID="chkEnableAdvance" runat="server" /><br />
<asp:Label ID="lblEnabledAvanced" runat="server" /><br />
<asp:RadioButton ID="rdbSoftFail" runat="server" GroupName="g1" /><br />
<asp:RadioButton ID="rdbAll" runat="server" GroupName="g1" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
