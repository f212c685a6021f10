namespace SelraNix.Configuration
{
  public partial class OutgoingEmailSecurityDKIMSetting
  {
    protected global::System.Web.UI.WebControls.Label PrefixContainer;
    protected global::System.Web.UI.WebControls.Label lblHeaderToSignTitle;
    protected global::System.Web.UI.WebControls.Label lblHeaderToSign;
    protected global::System.Web.UI.WebControls.CheckBox chkSignFrom;
    protected global::System.Web.UI.WebControls.CheckBox chkSignTo;
    protected global::System.Web.UI.WebControls.CheckBox chkSignMessageId;
    protected global::System.Web.UI.WebControls.CheckBox chkSignSubject;
    protected global::System.Web.UI.WebControls.CheckBox chkSignDate;
    protected global::System.Web.UI.WebControls.Label lblSource;
    protected global::System.Web.UI.WebControls.DropDownList ddlKeySource;
    protected global::System.Web.UI.WebControls.Label lblCertificateName;
    protected global::System.Web.UI.WebControls.TextBox txbCertificateName;
    protected global::System.Web.UI.WebControls.HiddenField hfCertificateThumbprint;
    protected global::System.Web.UI.WebControls.HiddenField hfKeySize;
    protected global::System.Web.UI.WebControls.HiddenField hfIssuer;
    protected global::System.Web.UI.WebControls.HiddenField hfExpires;
    protected global::System.Web.UI.WebControls.Button btnSelectCertificate;
    protected global::System.Web.UI.WebControls.Label lblLocalFolder;
    protected global::System.Web.UI.WebControls.TextBox txbLocalPrivateKeyPath;
    protected global::System.Web.UI.WebControls.HiddenField hfFilePath;
    protected global::System.Web.UI.WebControls.Button btnBrowse;
    protected global::System.Web.UI.WebControls.Label lbDescImportKey;
    protected global::System.Web.UI.WebControls.Label lblImportPrivateKey;
    protected global::System.Web.UI.WebControls.FileUpload fuPrivateKey;
    protected global::System.Web.UI.WebControls.Button btnImport;
    protected global::System.Web.UI.WebControls.Literal ltKeyStatus;
    protected global::System.Web.UI.WebControls.Label lblKeyStatus;
    protected global::System.Web.UI.WebControls.Literal ltKeyType;
    protected global::System.Web.UI.WebControls.Label lblKeyType;
    protected global::System.Web.UI.WebControls.Literal ltKeyBitLength;
    protected global::System.Web.UI.WebControls.Label lblKeyBitLength;
    protected global::System.Web.UI.WebControls.Literal ltKeyBitExpiration;
    protected global::System.Web.UI.WebControls.Label lblKeyExpiration;
    protected global::System.Web.UI.WebControls.Button btnVerify;
    protected global::System.Web.UI.WebControls.Label SuffixContainer;
    protected global::Telerik.Web.UI.RadWindow CertificateSelectionDialog;
    protected global::Telerik.Web.UI.RadGrid CertificateGrid;
    protected global::System.Web.UI.WebControls.Button btnSelectCert;
    protected global::System.Web.UI.WebControls.Button btnCancelCertSelect;
    protected global::Telerik.Web.UI.RadWindow KeyFilesSelectionDialog;
    protected global::Telerik.Web.UI.RadGrid KeyFilesGrid;
    protected global::System.Web.UI.WebControls.Button btnSelectKeyFile;
    protected global::System.Web.UI.WebControls.Button btnCancelKeyFileSelect;
    protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
  }
}
