<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutgoingEmailSecurityDKIMSetting" %>
<%-- DKIM tab of OutgoingEmailSecurity.aspx: headers to sign and the private key (certificate store or key file). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblHeaderToSignTitle" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lblHeaderToSignTitle" />
  <me:StringsProviderSetting ControlID="lblHeaderToSign" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lblHeaderToSign" />
  <me:StringsProviderSetting ControlID="chkSignFrom" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.chkSignFrom" />
  <me:StringsProviderSetting ControlID="chkSignTo" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.chkSignTo" />
  <me:StringsProviderSetting ControlID="chkSignMessageId" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.chkSignMessageId" />
  <me:StringsProviderSetting ControlID="chkSignSubject" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.chkSignSubject" />
  <me:StringsProviderSetting ControlID="chkSignDate" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.chkSignDate" />
  <me:StringsProviderSetting ControlID="lblSource" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lblSource" />
  <me:StringsProviderSetting ControlID="lblCertificateName" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lblCertificateName" />
  <me:StringsProviderSetting ControlID="btnSelectCertificate" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnSelectCertificate" />
  <me:StringsProviderSetting ControlID="lblLocalFolder" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lblLocalFolder" />
  <me:StringsProviderSetting ControlID="btnBrowse" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnBrowse" />
  <me:StringsProviderSetting ControlID="lbDescImportKey" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lbDescImportKey" />
  <me:StringsProviderSetting ControlID="lblImportPrivateKey" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.lblImportPrivateKey" />
  <me:StringsProviderSetting ControlID="btnImport" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnImport" />
  <me:StringsProviderSetting ControlID="ltKeyStatus" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.ltKeyStatus" />
  <me:StringsProviderSetting ControlID="ltKeyType" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.ltKeyType" />
  <me:StringsProviderSetting ControlID="ltKeyBitLength" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.ltKeyBitLength" />
  <me:StringsProviderSetting ControlID="ltKeyBitExpiration" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.ltKeyBitExpiration" />
  <me:StringsProviderSetting ControlID="btnVerify" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnVerify" />
  <me:StringsProviderSetting ControlID="btnSelectCert" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnSelectCert" />
  <me:StringsProviderSetting ControlID="btnCancelCertSelect" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnCancelCertSelect" />
  <me:StringsProviderSetting ControlID="btnSelectKeyFile" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnSelectKeyFile" />
  <me:StringsProviderSetting ControlID="btnCancelKeyFileSelect" CustomStringID="/OutgoingEmailSecurityDKIMSetting_ascx.btnCancelKeyFileSelect" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblHeaderToSignTitle" runat="server" /><br />
<asp:Label ID="lblHeaderToSign" runat="server" /><br />
<asp:CheckBox ID="chkSignFrom" runat="server" /><br />
<asp:CheckBox ID="chkSignTo" runat="server" /><br />
<asp:CheckBox ID="chkSignMessageId" runat="server" /><br />
<asp:CheckBox ID="chkSignSubject" runat="server" /><br />
<asp:CheckBox ID="chkSignDate" runat="server" /><br />
<asp:Label ID="lblSource" runat="server" /><br />
<asp:DropDownList ID="ddlKeySource" runat="server"><asp:ListItem Value="windowsCertificateStore" /><asp:ListItem Value="localFolder" /></asp:DropDownList><br />
<asp:Label ID="lblCertificateName" runat="server" /><br />
<asp:TextBox ID="txbCertificateName" runat="server" /><br />
<asp:HiddenField ID="hfCertificateThumbprint" runat="server" /><br />
<asp:HiddenField ID="hfKeySize" runat="server" /><br />
<asp:HiddenField ID="hfIssuer" runat="server" /><br />
<asp:HiddenField ID="hfExpires" runat="server" /><br />
<asp:Button ID="btnSelectCertificate" runat="server" OnClick="btnSelectCertificate_Click" /><br />
<asp:Label ID="lblLocalFolder" runat="server" /><br />
<asp:TextBox ID="txbLocalPrivateKeyPath" runat="server" /><br />
<asp:HiddenField ID="hfFilePath" runat="server" /><br />
<asp:Button ID="btnBrowse" runat="server" OnClick="btnBrowseKeyFile_Click" /><br />
<asp:Label ID="lbDescImportKey" runat="server" /><br />
<asp:Label ID="lblImportPrivateKey" runat="server" /><br />
<asp:FileUpload ID="fuPrivateKey" runat="server" /><br />
<asp:Button ID="btnImport" runat="server" OnClick="btnImportKey_Click" /><br />
<asp:Literal ID="ltKeyStatus" runat="server" /><br />
<asp:Label ID="lblKeyStatus" runat="server" /><br />
<asp:Literal ID="ltKeyType" runat="server" /><br />
<asp:Label ID="lblKeyType" runat="server" /><br />
<asp:Literal ID="ltKeyBitLength" runat="server" /><br />
<asp:Label ID="lblKeyBitLength" runat="server" /><br />
<asp:Literal ID="ltKeyBitExpiration" runat="server" /><br />
<asp:Label ID="lblKeyExpiration" runat="server" /><br />
<asp:Button ID="btnVerify" runat="server" OnClick="btnVerifyKey_Click" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<telerik:RadWindow ID="CertificateSelectionDialog" runat="server" />
<telerik:RadGrid ID="CertificateGrid" runat="server" AutoGenerateColumns="false" OnNeedDataSource="CertificateGrid_NeedDataSource" OnItemCommand="CertificateGrid_ItemCommand" OnItemDataBound="CertificateGrid_DataBound">
  <MasterTableView><Columns><telerik:GridBoundColumn UniqueName="Name" DataField="Name" /><telerik:GridBoundColumn UniqueName="Expires" DataField="ExpirationDate" /><telerik:GridBoundColumn UniqueName="Issuer" DataField="Issuer" /><telerik:GridBoundColumn UniqueName="KeySize" DataField="KeySize" /><telerik:GridBoundColumn UniqueName="Thumbprint" DataField="Thumbprint" /></Columns></MasterTableView>
</telerik:RadGrid>
<asp:Button ID="btnSelectCert" runat="server" OnClick="btnSelectCert_Click" /><br />
<asp:Button ID="btnCancelCertSelect" runat="server" OnClick="btnCancelCertSelect_Click" /><br />
<telerik:RadWindow ID="KeyFilesSelectionDialog" runat="server" />
<telerik:RadGrid ID="KeyFilesGrid" runat="server" AutoGenerateColumns="false" OnNeedDataSource="KeyFilesGrid_NeedDataSource" OnItemCommand="KeyFilesGrid_ItemCommand" OnItemDataBound="KeyFilesGrid_DataBound">
  <MasterTableView><Columns><telerik:GridBoundColumn UniqueName="FileName" DataField="FileName" /><telerik:GridBoundColumn UniqueName="DateModified" DataField="DateModified" /><telerik:GridBoundColumn UniqueName="FileSize" DataField="FileSize" /></Columns></MasterTableView>
</telerik:RadGrid>
<asp:Button ID="btnSelectKeyFile" runat="server" OnClick="btnSelectKeyFile_Click" /><br />
<asp:Button ID="btnCancelKeyFileSelect" runat="server" OnClick="btnCancelKeyFileSelect_Click" /><br />
