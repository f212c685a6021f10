<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.HeaderCheckingLanguage" %>
<%-- Languages tab of HeaderChecking.aspx: the character sets blocked or allowed. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblLanguagesHeader" />
  <me:StringsProviderSetting ControlID="chkBlockLanguages" />
  <me:StringsProviderSetting ControlID="rdbBlockList" />
  <me:StringsProviderSetting ControlID="rdbBlockAllExceptList" />
  <me:StringsProviderSetting ControlID="lblLanguagesTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblLanguagesHeader" runat="server" /><br />
<asp:CheckBox ID="chkBlockLanguages" runat="server" /><br />
<asp:RadioButton ID="rdbBlockList" runat="server" GroupName="rb" /><br />
<asp:RadioButton ID="rdbBlockAllExceptList" runat="server" GroupName="rb" /><br />
<asp:Label ID="lblLanguagesTitle" runat="server" /><br />
<asp:CheckBoxList ID="cblLanguages" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
