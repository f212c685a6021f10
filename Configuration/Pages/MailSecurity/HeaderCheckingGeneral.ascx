<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.HeaderCheckingGeneral" %>
<%-- General tab of HeaderChecking.aspx: the header checks. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblGeneralHeader" />
  <me:StringsProviderSetting ControlID="chkEmptyMIMEFROM" />
  <me:StringsProviderSetting ControlID="chkMalformedMIMEFROM" />
  <me:StringsProviderSetting ControlID="chkMaxNumberOfRecipients" />
  <me:StringsProviderSetting ControlID="chkMarkEmailDifToFieldsAsSpam" />
  <me:StringsProviderSetting ControlID="chkMarkEmailDifFromFieldsAsSpam" />
  <me:StringsProviderSetting ControlID="chkVerifySenderDomainValid" />
  <me:StringsProviderSetting ControlID="chkMaxNumInMimeFrom" />
  <me:StringsProviderSetting ControlID="chkEmailContainsEncodedIPs" />
  <me:StringsProviderSetting ControlID="lblHeaderCheckingDesc" />
  <me:StringsProviderSetting ControlID="lblContentHeader" />
  <me:StringsProviderSetting ControlID="chkRemoteImagesOnly" />
  <me:StringsProviderSetting ControlID="lblBytesTitle" />
  <me:StringsProviderSetting ControlID="chkEmailContainsEmbeddedGIFs" />
  <me:StringsProviderSetting ControlID="chkEmailContainsAttachmentSpam" />
  <me:StringsProviderSetting ControlID="lblSubjectHeader" />
  <me:StringsProviderSetting ControlID="chkEmailSubjectContainsFirstPartOrRecipient" />
  <me:StringsProviderSetting ControlID="btnAddExcludedEmailAddress" />
  <me:StringsProviderSetting ControlID="btnDeleteExcludedEmailAddress" />
  <me:StringsProviderSetting ControlID="lblEmptyMIMEFROM" />
  <me:StringsProviderSetting ControlID="lblMalformedMIMEFROM" />
  <me:StringsProviderSetting ControlID="lblMaxNumberOfRecipients" />
  <me:StringsProviderSetting ControlID="lblMarkEmailDifToFieldsAsSpam" />
  <me:StringsProviderSetting ControlID="lblMarkEmailDifFromFieldsAsSpam" />
  <me:StringsProviderSetting ControlID="lblVerifySenderDomainValid" />
  <me:StringsProviderSetting ControlID="lblMaxNumInMimeFrom" />
  <me:StringsProviderSetting ControlID="lblEmailContainsEncodedIPs" />
  <me:StringsProviderSetting ControlID="lblRemoteImagesOnly" />
  <me:StringsProviderSetting ControlID="lblEmailContainsEmbeddedGIFs" />
  <me:StringsProviderSetting ControlID="lblEmailContainsAttachmentSpam" />
  <me:StringsProviderSetting ControlID="lblEmailSubjectContainsFirstPartOrRecipient" />
  <me:StringsProviderSetting ControlID="lblExcludedEmailAddress" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblGeneralHeader" runat="server" /><br />
<asp:CheckBox ID="chkEmptyMIMEFROM" runat="server" /><br />
<asp:Label ID="lblEmptyMIMEFROM" runat="server" /><br />
<asp:CheckBox ID="chkMalformedMIMEFROM" runat="server" /><br />
<asp:Label ID="lblMalformedMIMEFROM" runat="server" /><br />
<asp:CheckBox ID="chkMaxNumberOfRecipients" runat="server" /><br />
<asp:Label ID="lblMaxNumberOfRecipients" runat="server" /><br />
<asp:TextBox ID="txtMaxNumberOfRecipients" runat="server" /><br />
<asp:CheckBox ID="chkMarkEmailDifToFieldsAsSpam" runat="server" /><br />
<asp:Label ID="lblMarkEmailDifToFieldsAsSpam" runat="server" /><br />
<asp:CheckBox ID="chkMarkEmailDifFromFieldsAsSpam" runat="server" /><br />
<asp:Label ID="lblMarkEmailDifFromFieldsAsSpam" runat="server" /><br />
<asp:CheckBox ID="chkVerifySenderDomainValid" runat="server" /><br />
<asp:Label ID="lblVerifySenderDomainValid" runat="server" /><br />
<asp:CheckBox ID="chkMaxNumInMimeFrom" runat="server" /><br />
<asp:Label ID="lblMaxNumInMimeFrom" runat="server" /><br />
<asp:TextBox ID="txtMaxNumInMimeFrom" runat="server" /><br />
<asp:CheckBox ID="chkEmailContainsEncodedIPs" runat="server" /><br />
<asp:Label ID="lblEmailContainsEncodedIPs" runat="server" /><br />
<asp:Label ID="lblHeaderCheckingDesc" runat="server" /><br />
<asp:Label ID="lblContentHeader" runat="server" /><br />
<asp:CheckBox ID="chkRemoteImagesOnly" runat="server" /><br />
<asp:Label ID="lblRemoteImagesOnly" runat="server" /><br />
<asp:TextBox ID="txtMinHTMLBodySize" runat="server" /><br />
<asp:Label ID="lblBytesTitle" runat="server" /><br />
<asp:CheckBox ID="chkEmailContainsEmbeddedGIFs" runat="server" /><br />
<asp:Label ID="lblEmailContainsEmbeddedGIFs" runat="server" /><br />
<asp:CheckBox ID="chkEmailContainsAttachmentSpam" runat="server" /><br />
<asp:Label ID="lblEmailContainsAttachmentSpam" runat="server" /><br />
<asp:Label ID="lblSubjectHeader" runat="server" /><br />
<asp:CheckBox ID="chkEmailSubjectContainsFirstPartOrRecipient" runat="server" /><br />
<asp:Label ID="lblEmailSubjectContainsFirstPartOrRecipient" runat="server" /><br />
<asp:Label ID="lblExcludedEmailAddress" runat="server" /><br />
<asp:TextBox ID="txtExcludedEmailAddress" runat="server" /><br />
<asp:Button ID="btnAddExcludedEmailAddress" runat="server" Text="btnAddExcludedEmailAddress" OnClick="btnAddExcludedEmailAddress_Click" /><br />
<asp:Label ID="lblEmailError" runat="server" /><br />
<asp:ListBox ID="lstExcludedEmailAddresses" runat="server"></asp:ListBox><br />
<asp:Button ID="btnDeleteExcludedEmailAddress" runat="server" Text="btnDeleteExcludedEmailAddress" OnClick="btnDeleteExcludedEmailAddress_Click" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<telerik:RadAjaxManagerProxy ID="radAjaxManagerProxyLogs" runat="server" /><br />
