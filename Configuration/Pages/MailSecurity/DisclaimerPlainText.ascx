<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerPlainText" %>
<%-- Plain text tab of Disclaimer.aspx: the text (import from and export to a .txt file) and its encoding. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDisclaimerGeneralHeader" />
  <me:StringsProviderSetting ControlID="btnExport" />
  <me:StringsProviderSetting ControlID="btnImport" />
  <me:StringsProviderSetting ControlID="lblEncodingTitle" />
  <me:StringsProviderSetting ControlID="rdbUTF8" />
  <me:StringsProviderSetting ControlID="rdbEmail" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDisclaimerGeneralHeader" runat="server" /><br />
<textarea id="txtPlainText" runat="server"></textarea><br />
<asp:Button ID="btnExport" runat="server" OnClick="btnExport_Click" />
<asp:FileUpload ID="FuText" runat="server" /> <asp:Button ID="btnImport" runat="server" OnClick="btnImport_Click" /><br />
<asp:Label ID="lblEncodingTitle" runat="server" />
<asp:RadioButton ID="rdbUTF8" runat="server" GroupName="encoding" />
<asp:RadioButton ID="rdbEmail" runat="server" GroupName="encoding" />
<asp:Label ID="SuffixContainer" runat="server" />
