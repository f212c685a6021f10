<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SpamDigestRecipList" %>
<%-- Recipient list tab of SpamDigest.aspx: the recipients who get (or do not get) the digest, with import and export. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/SpamDigestRecipList_ascx.lblDesc" />
  <me:StringsProviderSetting ControlID="rdbOnlyList" CustomStringID="/SpamDigestRecipList_ascx.rdbOnlyList" />
  <me:StringsProviderSetting ControlID="rdbExceptList" CustomStringID="/SpamDigestRecipList_ascx.rdbExceptList" />
  <me:StringsProviderSetting ControlID="ltList" CustomStringID="/SpamDigestRecipList_ascx.ltList" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:RadioButton ID="rdbOnlyList" runat="server" GroupName="DigestList" /><br />
<asp:RadioButton ID="rdbExceptList" runat="server" GroupName="DigestList" /><br />
<asp:Label ID="ltList" runat="server" /><br />
<asp:TextBox ID="txtEmailAddress" runat="server" />
<asp:Button ID="btnAddEmailAddress" runat="server" Text="Add" OnClick="btnAddEmailAddress_Click" />
<asp:Label ID="lblEmailError" runat="server" ForeColor="Red" /><br />
<asp:ListBox ID="lstEmailAddresses" runat="server" />
<asp:Button ID="btnDeleteEmailAddress" runat="server" Text="Remove" OnClick="btnDeleteEmailAddress_Click" /><br />
<asp:FileUpload ID="fuUpload" runat="server" />
<asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" />
<asp:Label ID="lblImportMessage" runat="server" />
<asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
