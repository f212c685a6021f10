/*
 * Edits the DKIM signing settings of one local domain: which headers to sign, and where the RSA
 * private key lives. The key is either a Windows store certificate, kept by thumbprint, or a PEM
 * file in the DKIM keys folder, kept by full path. BindFromDomain keeps the domain in ViewState
 * and fills the controls; getDomainToSave writes the controls back into that same object, so a
 * bind must happen on an earlier request. In between, Telerik dialog windows list candidate
 * certificates or .pem files, an upload handler validates and stores a new key, and
 * UpdateKeyInformation shows the chosen key's state in four labels. Hidden fields carry the path,
 * thumbprint and certificate details across postbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

using MEC.Configuration;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.ConfigurationServices.Base;

using MailEssentials.ControlLists;
using MailEssentials.Logger;
using MailEssentials.StringsProvider;

using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using MEC.Sid;
using System.Security.Principal;
using System.IO.Compression;

namespace SelraNix.Configuration
{
  /// <summary>
  /// Control that is displayed when viewing a domain
  /// </summary>
  public partial class OutgoingEmailSecurityDKIMSetting : UserControl
  {
    /// <summary>
    /// One named logger shared by every instance of the control; most handlers log the exception
    /// here and then show a localized message box or label text instead of letting it propagate.
    /// </summary>
    private static ILoggerEx _log = LogManager.GetLogger("OutgoingEmailSecurityDKIMSetting");

    /// <summary>
    /// The header and footer markup are rebuilt on every request, while the dropdown texts and the
    /// upload filter are set only on the first load because ViewState keeps them across postbacks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
      PrefixContainer.Text = MasterClass.getTopContainerHeader(Page,
        StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.Header"),
                      "~/Img/list_server_general.gif");
      SuffixContainer.Text = MasterClass.getLowContainerHeader();

      if(!IsPostBack)
      {
        // FindByValue returns null for a value that is not in the list, so both option values must
        // exist in the markup or this line throws.
        ddlKeySource.Items.FindByValue("windowsCertificateStore").Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.windowsCertificateStore");
        ddlKeySource.Items.FindByValue("localFolder").Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.localFolder");
        // The accept attribute only narrows the browser's file picker; the server still checks the
        // content in btnImportKey_Click.
        fuPrivateKey.Attributes["accept"] = ".pem";
      }
    }

    /// <summary>
    /// The domain being edited lives in ViewState so it survives the postbacks between
    /// BindFromDomain and getDomainToSave, which requires MELocalDomain to be serializable. It is
    /// null until BindFromDomain runs with a non-null domain.
    /// </summary>
    private MELocalDomain _selectedDomain
    {
      get { return (MELocalDomain)ViewState["Domain"]; }
      set { ViewState["Domain"] = value; }
    }

    /// <summary>
    /// Fill control with the selected domain data
    /// </summary>
    /// <param name="domain">Domain to fill control UI with</param>
    public void BindFromDomain(MELocalDomain domain)
    {
      // A null domain leaves both the controls and the stored domain unchanged.
      if(domain == null)
        return;

      _selectedDomain = domain;
      // Clearing the cached certificate details makes UpdateKeyInformation read issuer, expiry and
      // key size again from the store for the thumbprint loaded below, instead of showing values
      // left over from an earlier selection.
      hfKeySize.Value = string.Empty;
      hfIssuer.Value = string.Empty;
      hfExpires.Value = string.Empty;

      // Load data from the domain object
      chkSignFrom.Checked = domain.DkimHeadersFrom;
      chkSignTo.Checked = domain.DkimHeadersTo;
      chkSignMessageId.Checked = domain.DkimHeadersMessageId;
      chkSignSubject.Checked = domain.DkimHeadersSubject;
      chkSignDate.Checked = domain.DkimHeadersDate;
      // The store value also decides how DkimPrivateKeyInfo is read: as a full file path for
      // "localFolder", otherwise as a certificate thumbprint. Setting SelectedValue to a value
      // that matches no list item throws.
      ddlKeySource.SelectedValue = domain.DkimPrivateKeyStore;
      if(domain.DkimPrivateKeyStore == "localFolder")
      {
        // The text box shows only the file name; the full path travels in hfFilePath, and that is
        // what gets saved.
        txbLocalPrivateKeyPath.Text = Path.GetFileName(domain.DkimPrivateKeyInfo);
        hfFilePath.Value = domain.DkimPrivateKeyInfo;
        hfCertificateThumbprint.Value = string.Empty;
        txbCertificateName.Text = string.Empty;
      }
      else
      {
        txbCertificateName.Text = domain.DkimCertificateName;
        hfCertificateThumbprint.Value = domain.DkimPrivateKeyInfo;
        txbLocalPrivateKeyPath.Text = string.Empty;
        hfFilePath.Value = string.Empty;
      }
    }

    /// <summary>
    /// Get the current domain, updated with control changes
    /// </summary>
    /// <returns>MELocalDomain object</returns>
    public MELocalDomain getDomainToSave()
    {
      // Works on the ViewState copy set by BindFromDomain; without an earlier bind there is
      // nothing to update and null is returned.
      MELocalDomain currentDomain = _selectedDomain;
      if(currentDomain == null)
        return null;

      // The path check runs before the domain is changed, so a path equal to the
      // DkimPrivateKeyInfo stored earlier is still accepted, even though that field is overwritten
      // below.
      string keyFilePath = hfFilePath.Value.Trim();
      bool keyFilePathAllowed = IsKeyFilePathAllowed(keyFilePath);

      // Update the domain object with all UI control changes
      currentDomain.DkimHeadersFrom = chkSignFrom.Checked;
      currentDomain.DkimHeadersTo = chkSignTo.Checked;
      currentDomain.DkimHeadersMessageId = chkSignMessageId.Checked;
      currentDomain.DkimHeadersSubject = chkSignSubject.Checked;
      currentDomain.DkimHeadersDate = chkSignDate.Checked;

      currentDomain.DkimPrivateKeyStore = ddlKeySource.SelectedValue;
      if(currentDomain.DkimPrivateKeyStore == "localFolder")
      {
        // A path that is neither inside the DKIM keys folder nor the domain's already stored path
        // is saved as an empty string, with no message to the user.
        currentDomain.DkimPrivateKeyInfo = keyFilePathAllowed ? keyFilePath : string.Empty;
        currentDomain.DkimCertificateName = "";
      }
      else
      {
        // For the certificate store source, the thumbprint is the key reference and the display
        // name is kept alongside it.
        currentDomain.DkimPrivateKeyInfo = hfCertificateThumbprint.Value.Trim();
        currentDomain.DkimCertificateName = txbCertificateName.Text.Trim();
      }

      return currentDomain;
    }

    #region UI Event Handlers - Simplified

    /// <summary>
    /// Localizes the key file grid's column headers; the exact type check skips data rows, footers
    /// and every other item kind.
    /// </summary>
    protected void KeyFilesGrid_DataBound(object sender, GridItemEventArgs e)
    {
      if(e.Item.GetType() == typeof(GridHeaderItem))
      {
        GridHeaderItem header = (GridHeaderItem)e.Item;
        header["FileName"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbFileName");
        header["DateModified"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbDateModified");
        header["FileSize"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbFileSize");
      }
    }

    /// <summary>
    /// Localizes the certificate grid's headers by column unique name; the same names are used when
    /// the select handlers read cells from a row.
    /// </summary>
    protected void CertificateGrid_DataBound(object sender, GridItemEventArgs e)
    {
      if(e.Item.GetType() == typeof(GridHeaderItem))
      {
        GridHeaderItem header = (GridHeaderItem)e.Item;
        header["Name"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbName");
        header["Expires"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbExpires");
        header["Issuer"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbIssuer");
        header["KeySize"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbKeySize");
        header["Thumbprint"].Text = StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.GrdTbThumbprint");
      }
    }

    /// <summary>
    /// Fills the certificate grid from the personal ("MY") store before the dialog opens;
    /// VisibleOnPageLoad makes the RadWindow open when the postback response loads.
    /// LoadCertificatesForStore logs its own errors, so the dialog can open with an empty list.
    /// </summary>
    protected void btnSelectCertificate_Click(object sender, EventArgs e)
    {
      try
      {
        LoadCertificatesForStore("MY");
        CertificateSelectionDialog.VisibleOnPageLoad = true;
        CertificateSelectionDialog.ShowContentDuringLoad = true;
        CertificateSelectionDialog.Visible = true;
      }
      catch(Exception ex)
      {
  _log.Error(string.Format("Error opening certificate selection dialog: {0}", ex.Message), ex);
        ShowMessageBox(
                    StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
                    StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.failedToLoadCertificates"));
      }
    }

    /// <summary>
    /// Builds a table of certificates usable as DKIM keys, checking LocalMachine before
    /// CurrentUser. A certificate is listed only if it has a private key, an RSA public key, a
    /// validity window containing the current local time, and an accessible, exportable RSA private
    /// key of 2048 to 4096 bits inclusive. Its thumbprint must also not be listed yet. The table is
    /// cached in ViewState so CertificateGrid_NeedDataSource can rebind it on later postbacks.
    /// </summary>
    private void LoadCertificatesForStore(string storeName)
    {
      try
      {
        DataTable certificatesTable = new DataTable();
        certificatesTable.Columns.Add("Thumbprint");
        certificatesTable.Columns.Add("Name");
        certificatesTable.Columns.Add("ExpirationDate");
        certificatesTable.Columns.Add("Issuer");
        certificatesTable.Columns.Add("KeySize");

        // Try both LocalMachine and CurrentUser stores
        StoreLocation[] storeLocations = new[]
        {
                StoreLocation.LocalMachine,
                StoreLocation.CurrentUser
            };

        // Because LocalMachine is checked first, a certificate present in both locations is listed
        // once, from its LocalMachine copy.
        foreach(StoreLocation location in storeLocations)
        {
    _log.Info(string.Format("Checking certificates in {0} store", location.ToString()));
          using(X509Store store = new X509Store(storeName, location))
          {
            try
            {
              // A store that cannot be opened is logged by the catch below and the loop moves on
              // to the next location, so one failing location does not hide the other.
              store.Open(OpenFlags.ReadOnly);
    _log.Info(string.Format("Found {0} certificates in {1} store", store.Certificates.Count, location.ToString()));
              foreach(var cert in store.Certificates)
              {
    _log.Info(string.Format("Processing certificate : {0}", cert.Subject));

                // Declared outside the inner try so the finally block can dispose it; a continue
                // inside the try still runs that finally.
                RSA rsa = null;
                try
                {
                  // Check if certificate has a private key
                  if(!cert.HasPrivateKey)
                  {
    _log.Warn(string.Format("Skipping certificate {0}: Doesn't have a private key", cert.Subject));
                    continue;
                  }

                  // Check if the public key is RSA
                  if(!(cert.PublicKey.Key is RSA))
                  {
     _log.Warn(string.Format("Skipping certificate {0}: {1}", cert.Subject, "public key is not RSA"));
                    continue;
                  }


                  // Check certificate validity
                  if(DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter)
                  {
    _log.Warn(string.Format("Skipping certificate {0}: Certificate validity period does not include the current time.", cert.Subject));
                    continue;
                  }

                  // Reaching here means the certificate has a private key and an RSA public key,
                  // and the current local time lies between NotBefore and NotAfter, which are also
                  // local times.
                  try
                  {
                    // GetRSAPrivateKey returns a new RSA object that this code owns, which is why
                    // the finally block disposes it; it returns null when the key is not RSA.
                    rsa = cert.GetRSAPrivateKey();
                    if(rsa == null)
                    {
     _log.Warn(string.Format("Skipping certificate {0}: {1}", cert.Subject, "RSA private key is null or inaccessible"));
                      continue;
                    }
                  }
                  catch(Exception ex)
                  {
     _log.Warn(string.Format("Skipping certificate {0}: {1}", cert.Subject, "failed to access private key - " + ex.Message));
                    continue;
                  }

                  // Get key size and validate key strength
                  try
                  {
                    // Exporting the private parameters serves as an exportability test: a key
                    // marked non-exportable throws CryptographicException here, which skips the
                    // certificate.
                    RSAParameters pr = rsa.ExportParameters(true);
                    // The accepted range is 2048 to 4096 bits inclusive, the same bounds
                    // ValidateRsaPrivateKey applies to PEM files; for example, a 1024-bit key is
                    // skipped and a 3072-bit key is listed.
                    int keySize = rsa.KeySize;

                    // Check minimum key size (2048 bits)
                    if(keySize < 2048)
                    {
      _log.Warn(string.Format("Skipping certificate {0}: {1}", cert.Subject, $"RSA key size {keySize} bits is less than the minimum of 2048 bits"));
                      continue;
                    }

                    // Check maximum key size (4096 bits)
                    if(keySize > 4096)
                    {
      _log.Warn(string.Format("Skipping certificate {0}: {1}", cert.Subject, $"RSA key size {keySize} bits exceeds the maximum of 4096 bits"));
                      continue;
                    }
                  }
                  catch(CryptographicException)
                  {
  _log.Warn(string.Format("Certificate {0} is not exportable", cert.Subject));
                    continue;
                  }

                  // Check if this certificate is already added
                  bool duplicateFound = false;
                  // Linear scan over the rows already added; both sides come from
                  // X509Certificate2.Thumbprint, so the same certificate seen in both locations
                  // compares equal.
                  foreach(DataRow row in certificatesTable.Rows)
                  {
                    if(row["Thumbprint"].ToString() == cert.Thumbprint)
                    {
                      duplicateFound = true;
    _log.Info(string.Format("Certificate {0} already exists in the list (duplicate thumbprint)", cert.Subject));
                      break;
                    }
                  }

                  if(duplicateFound) continue;

                  // Add certificate to the table if it passes all criteria
                  DataRow dr = certificatesTable.NewRow();
                  dr["Thumbprint"] = cert.Thumbprint;
                  // Name is the subject's simple name and Issuer, with the true flag, is the
                  // issuer's simple name; the expiry is stored as text in yyyy-MM-dd form.
                  dr["Name"] = cert.GetNameInfo(X509NameType.SimpleName, false);
                  dr["ExpirationDate"] = cert.NotAfter.ToString("yyyy-MM-dd");
                  dr["Issuer"] = cert.GetNameInfo(X509NameType.SimpleName, true);
                  dr["KeySize"] = rsa.KeySize.ToString();

                  certificatesTable.Rows.Add(dr);
    _log.Info(string.Format("Added certificate {0} from {1} store", cert.Subject, location.ToString()));
                }
                catch(Exception certEx)
                {
    // Any other per-certificate failure, such as one while reading PublicKey.Key, skips only that
    // certificate and the loop continues.
    _log.Warn(string.Format("Skipping certificate {0} due to error: {1}", cert.Subject, certEx.Message));
                  continue;
                }
                finally
                {
                  if(rsa != null)
                    rsa.Dispose();
                }
              }
            }
            catch(Exception storeEx)
            {
    _log.Error(string.Format("Error accessing {0} store: {1}", location.ToString(), storeEx.Message), storeEx);
            }
            finally
            {
              store.Close();
            }
          }
        }

    _log.Info(string.Format("Total certificates found after filtering: {0}", certificatesTable.Rows.Count));

        // Cached so that later grid postbacks can rebind without opening the stores again; a
        // DataTable can be serialized into ViewState.
        ViewState["CertificatesDataTable"] = certificatesTable;

        CertificateGrid.DataSource = certificatesTable;
        CertificateGrid.Rebind();
      }
      catch(Exception ex)
      {
  // Failures here are only logged; the grid is not rebound and keeps whatever data it had.
  _log.Error(string.Format("Error loading certificates: {0}", ex.Message), ex);
      }
    }

    /// <summary>
    /// Gets a certificate by thumbprint from the specified store
    /// </summary>
    /// <param name="thumbprint">Certificate thumbprint</param>
    /// <param name="storeName">Certificate store name (ie: MY, CA, etc)</param>
    /// <returns>The certificate if found, null otherwise</returns>
    private X509Certificate2 GetCertificateByThumbprint(string thumbprint, string storeName)
    {
      // Unlike LoadCertificatesForStore, this never looks in CurrentUser. validOnly is false, so
      // expired or untrusted certificates are still found. The first match is returned; null comes
      // back for an empty thumbprint, for no match, or after any store error.
      if(string.IsNullOrEmpty(thumbprint))
        return null;

      // We only use LocalMachine store
      using(X509Store store = new X509Store(storeName, StoreLocation.LocalMachine))
      {
        try
        {
          store.Open(OpenFlags.ReadOnly);

          X509Certificate2Collection certificates = store.Certificates.Find(
              X509FindType.FindByThumbprint,
              thumbprint,
              false);

          if(certificates != null && certificates.Count > 0)
          {
            return certificates[0];
          }
        }
        catch(Exception ex)
        {
  _log.Error(string.Format("Error finding certificate in {0}: {1}", storeName, ex.Message), ex);
        }
        finally
        {
          store.Close();
        }
      }

      return null;
    }


    /// <summary>
    /// Telerik calls this whenever the grid needs data without an explicit bind; with no cached
    /// table the grid is left without a data source.
    /// </summary>
    protected void CertificateGrid_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
      // Bind from ViewState
      if(ViewState["CertificatesDataTable"] != null)
      {
        CertificateGrid.DataSource = (DataTable)ViewState["CertificatesDataTable"];
      }
    }

    /// <summary>
    /// Reads the row's values from its displayed cell text by column unique name and passes them to
    /// SelectCertificate, the same path btnSelectCert_Click uses for the grid's selected row.
    /// </summary>
    protected void CertificateGrid_ItemCommand(object sender, GridCommandEventArgs e)
    {
      if(e.CommandName == "Select")
      {
        GridDataItem item = e.Item as GridDataItem;
        if(item != null)
        {
          string thumbprint = item["Thumbprint"].Text;
          string certificateName = item["Name"].Text;
          string issuer = item["Issuer"].Text;
          string keySize = item["KeySize"].Text;
          string expires = item["Expires"].Text;

          SelectCertificate(certificateName, thumbprint, keySize, issuer, expires);
        }
      }
    }

    protected void btnSelectCert_Click(object sender, EventArgs e)
    {
      // Only the first selected row counts; with nothing selected the click does nothing and the
      // dialog stays open.
      if(CertificateGrid.SelectedItems.Count > 0)
      {
        GridDataItem selectedItem = CertificateGrid.SelectedItems[0] as GridDataItem;
        string thumbprint = selectedItem["Thumbprint"].Text;
        string certificateName = selectedItem["Name"].Text;
        string issuer = selectedItem["Issuer"].Text;
        string keySize = selectedItem["KeySize"].Text;
        string expires = selectedItem["Expires"].Text;


        SelectCertificate(certificateName, thumbprint, keySize, issuer, expires);
      }
    }

    private void SelectCertificate(string displayName, string thumbprint, string keySize, string issuer, string expires)
    {
      try
      {
        // The thumbprint becomes the key reference and the display values fill the hidden cache,
        // so UpdateKeyInformation can show them without another store lookup as long as hfIssuer
        // is non-empty.
        txbCertificateName.Text = displayName;
        hfCertificateThumbprint.Value = thumbprint;
        hfKeySize.Value = keySize;
        hfIssuer.Value = issuer;
        hfExpires.Value = expires;
        // Clearing the file path keeps only one key source filled; SelectKeyFile does the reverse
        // for the certificate fields.
        hfFilePath.Value = string.Empty;

        CertificateSelectionDialog.VisibleOnPageLoad = false;
        CertificateSelectionDialog.Visible = false;

        // Update key verification information
        UpdateKeyInformation();
      }
      catch(Exception ex)
      {
  _log.Error(string.Format("Error selecting certificate: {0}", ex.Message), ex);
        ShowMessageBox(
                    StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
                    StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.failedToSelectCertificate"));
      }
    }

    /// <summary>
    /// Closes the dialog and leaves the current selection as it was.
    /// </summary>
    protected void btnCancelCertSelect_Click(object sender, EventArgs e)
    {
      CertificateSelectionDialog.VisibleOnPageLoad = false;
      CertificateSelectionDialog.Visible = false;
    }

    /// <summary>
    /// Updates key information display based on current selection
    /// </summary>
    private void UpdateKeyInformation()
    {
      try
      {
        // For the certificate source, a non-empty hfIssuer acts as a cache of issuer, expiry and
        // key size; only when it is empty is the certificate looked up by thumbprint in the
        // LocalMachine personal store. For the local folder source, the file is read and fully
        // validated. Any other source value leaves the labels as they were.
        string source = ddlKeySource.SelectedValue;

        if(source == "windowsCertificateStore")
        {
          // Check if certificate is selected
          string thumbprint = hfCertificateThumbprint.Value.Trim();
          if(string.IsNullOrEmpty(thumbprint))
          {
            UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.CertificateNotSelected"), "", "", "");
            return;
          }

          // Get certificate from store by thumbprint
          if(string.IsNullOrEmpty(hfIssuer.Value))
          {

            // A certificate that is not in LocalMachine MY, for example one listed only from
            // CurrentUser, ends in the error-reading text below.
            X509Certificate2 cert = GetCertificateByThumbprint(thumbprint, "MY");
            if(cert != null)
            {
              hfIssuer.Value = cert.GetNameInfo(X509NameType.SimpleName, true);
              hfExpires.Value = cert.NotAfter.ToString("yyyy-MM-dd");

              // Key size is filled only when the private key is exposed as
              // RSACryptoServiceProvider; otherwise hfKeySize keeps its current value, which
              // BindFromDomain sets to empty, and the label shows that value as is.
              RSACryptoServiceProvider rsa = null;
              try
              {
                // Try to get RSA key from certificate
                rsa = cert.PrivateKey as RSACryptoServiceProvider;
                if(rsa != null)
                {
                  // Get key size
                  hfKeySize.Value = rsa.KeySize.ToString();
                }
              }
              catch(Exception ex)
              {
  _log.Warn(string.Format("certificate {0}: failed to access private key - {1}", cert.Thumbprint, ex.Message));
              }
            }
            else
            {
              UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.ErrorReadingKey"), "", "", "");
              return;
            }
          }
          // The valid status is shown whenever a thumbprint was found in the store or its details
          // were cached; dates and key strength are not checked again here.
          UpdateKeyInfoLabels(
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.CertificateValid"), // Status
              "RSA", // Key type
              hfKeySize.Value, // Bit length
              hfExpires.Value); // Expiration date
        }
        else if(source == "localFolder")
        {
          // Check if private key path is specified
          string filePath = hfFilePath.Value.Trim();
          // An empty path shows the not-selected text; a set path goes through
          // VerifyPrivateKeyFile, which writes the labels itself.
          if(!string.IsNullOrEmpty(filePath))
          {
            VerifyPrivateKeyFile(filePath);
          }
          else
          {
            UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.PrivateKeyPathNotSelected"), "", "", "");
          }
        }
      }
      catch(Exception ex)
      {
  // Any exception not handled deeper ends with the generic error-reading text.
  _log.Error(string.Format("Error updating key information: {0}", ex.Message), ex);
        UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.ErrorReadingKey"), "", "", "");
      }
    }


    /// <summary>
    /// Updates the status labels with key information
    /// </summary>
    private void UpdateKeyInfoLabels(string status, string keyType, string bitLength, string expiration)
    {
      lblKeyStatus.Text = status;
      lblKeyType.Text = keyType;
      lblKeyBitLength.Text = bitLength;
      lblKeyExpiration.Text = expiration;
    }

    /// <summary>
    /// Validates an RSA private key in PEM format and tries to import it.
    /// </summary>
    /// <param name="pem">The private key in PEM format.</param>
    /// <returns>True if the key is valid and can be imported; false otherwise.</returns>
    private bool ValidateRsaPrivateKey(string pem)
    {
      // Parses the first PEM object with BouncyCastle and accepts either a key pair or bare RSA
      // CRT private parameters; any other object type leaves rsaPrivateKey null and fails below.
      // Every failure path writes its own label text before returning false, and unexpected
      // exceptions are logged and rethrown for the caller to handle.
      try
      {
        object pemObject;
        using (var reader = new StringReader(pem))
        {
          PemReader pr = new PemReader(reader);
          pemObject = pr.ReadObject();
        }

        // ReadObject gives null when no PEM block is found, for example for text without BEGIN/END
        // lines.
        if (pemObject == null)
        {
          _log.Error("Error parsing the PEM Content");
          UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.PEMContentCouldNotBeParsed"), "", "", "");
          return false;
        }

        RsaPrivateCrtKeyParameters rsaPrivateKey = null;

        if (pemObject is AsymmetricCipherKeyPair)
        {
          // Read the RSA parameters from PEM file
          rsaPrivateKey = ((AsymmetricCipherKeyPair)pemObject).Private as RsaPrivateCrtKeyParameters;
        }
        else if (pemObject is RsaPrivateCrtKeyParameters)
        {
          rsaPrivateKey = (RsaPrivateCrtKeyParameters)pemObject;
        }

        if (rsaPrivateKey == null)
        {
          _log.Error("Private key not found");
          UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.PEMDoesNotContainValidRSAPrivateKey"), "", "", "");
          return false;
        }

        // The size comes from the modulus bit length, so a 2048-bit modulus gives 2048. In the
        // size failures below, the expiration label is reused to show the limit, such as the
        // too-small text followed by "(2048)".
        int keySize = rsaPrivateKey.Modulus.BitLength;

        // Check for minimum key size
        if (keySize < 2048)
        {
          _log.Warn(string.Format("RSA key size {0} bits is less than the minimum of 2048 bits", keySize));
          UpdateKeyInfoLabels(
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.InvalidKeySize"),
              "RSA",
              keySize.ToString(),
              string.Format("{0} ({1})", StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.KeyTooSmall"), "2048")
          );
          return false;
        }

        // Check for maximum key size
        if (keySize > 4096)
        {
          _log.Warn(string.Format("RSA key size {0} bits exceeds the maximum of 4096 bits", keySize));
          UpdateKeyInfoLabels(
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.InvalidKeySize"),
              "RSA",
              keySize.ToString(),
              string.Format("{0} ({1})", StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.KeyTooLarge"), "4096")
          );
          return false;
        }

        // Extract and import the RSA parameters into .NET's RSACryptoServiceProvider
        var rsaParams = DotNetUtilities.ToRSAParameters(rsaPrivateKey);
        // Importing into a .NET provider is a final check that the platform accepts the
        // parameters; the try/catch is the using statement's body, so the provider is disposed as
        // soon as that try/catch finishes.
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
        try
        {
          rsa.ImportParameters(rsaParams);
        }
        catch (CryptographicException ex)
        {
          _log.Error(string.Format("Failed to import RSA parameters: {0}", ex.Message), ex);
          UpdateKeyInfoLabels(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.FailedToReadRSAPrivateKey"), "", "", "");
          return false;
        }

        // Update information labels
        UpdateKeyInfoLabels(
            StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.PrivateKeyValid"),
            "RSA",
            keySize.ToString(),
            StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.NA") // PEM keys don't have expiration info by default
        );
        return true;
      }
      catch (Exception ex)
      {
        // Rethrown so each caller decides: VerifyPrivateKeyFile turns it into an error label, and
        // btnImportKey_Click into a failed-import message.
        _log.Error(string.Format("Error validating the private key: {0}", ex.Message), ex);
        throw;
      }
    }


    private bool VerifyPrivateKeyFile(string keyPath)
    {
      try
      {
        // The path rule is checked before existence, so a disallowed path is never touched on
        // disk; both cases show the same does-not-exist text with the path inserted. An allowed
        // file is read as text and passed to ValidateRsaPrivateKey, which sets the labels on
        // success and on failure.
        if(!IsKeyFilePathAllowed(keyPath) || !File.Exists(keyPath))
        {
          string errorMessage = string.Format(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.PrivateKeyFileDoesNotExist"), keyPath);
    _log.Error(errorMessage);
          UpdateKeyInfoLabels(errorMessage, "", "", "");
          return false;
        }

        string content = File.ReadAllText(keyPath);
        bool isValid = ValidateRsaPrivateKey(content);

        if(!isValid)
        {
    _log.Error(string.Format("File {0} is not a valid PEM format RSA private key. ", keyPath));
          return false;
        }

        return true;
      }
      catch(Exception ex)
      {
  // Exceptions from reading the file or rethrown by ValidateRsaPrivateKey are turned into the
  // error-validating label and a false result instead of propagating.
  _log.Error(string.Format("Error verifying private key file: {0}", ex.Message), ex);
        string errorMessage = string.Format(StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.ErrorValidatingPrivateKey"), keyPath);
        UpdateKeyInfoLabels(errorMessage, "", "", "");
        return false;
      }
    }

    /// <summary>
    /// Handles the Select Key File button click event.
    /// </summary>
    protected void btnSelectKeyFile_Click(object sender, EventArgs e)
    {
      // Takes the full path from the FilePath cell of the first selected row; with no row selected
      // nothing happens.
      if(KeyFilesGrid.SelectedItems.Count > 0)
      {
        GridDataItem selectedItem = KeyFilesGrid.SelectedItems[0] as GridDataItem;
        string filePath = selectedItem["FilePath"].Text;

        SelectKeyFile(filePath);
      }
    }

    /// <summary>
    /// Handles the Cancel Key File button click event.
    /// </summary>
    protected void btnCancelKeyFileSelect_Click(object sender, EventArgs e)
    {
      KeyFilesSelectionDialog.VisibleOnPageLoad = false;
      KeyFilesSelectionDialog.Visible = false;
    }

    /// <summary>
    /// Selects a key file and updates the UI.
    /// </summary>
    private void SelectKeyFile(string filePath)
    {
      try
      {
        // The path is not checked here; IsKeyFilePathAllowed is applied later, in
        // VerifyPrivateKeyFile through UpdateKeyInformation and in getDomainToSave.
        hfFilePath.Value = filePath;
        txbLocalPrivateKeyPath.Text = Path.GetFileName(filePath);


        // Close dialog
        KeyFilesSelectionDialog.VisibleOnPageLoad = false;
        KeyFilesSelectionDialog.Visible = false;

        // Reset certificate fields
        hfCertificateThumbprint.Value = string.Empty;
        // With the thumbprint and its cached details cleared, the certificate source reads as not
        // selected until a certificate is chosen again.
        hfKeySize.Value = string.Empty;
        hfIssuer.Value = string.Empty;
        hfExpires.Value = string.Empty;

        // Update key information
        UpdateKeyInformation();
      }
      catch(Exception ex)
      {
  _log.Error(string.Format("Error selecting key file: {0}", ex.Message), ex);
      }
    }

    /// <summary>
    /// Handles the Browse buttons for private key selection.
    /// </summary>
    protected void btnBrowseKeyFile_Click(object sender, EventArgs e)
    {
      try
      {
        // The keys folder comes from the remoting helper; LoadExistingKeyFiles rethrows its
        // errors, so on failure the dialog stays hidden and a message box appears instead.
        string dkimKeysFolder = MasterClass.GetRemotingHelperInstance().GetDKIMKeysFolder();

        LoadExistingKeyFiles(dkimKeysFolder);

        KeyFilesSelectionDialog.VisibleOnPageLoad = true;
        KeyFilesSelectionDialog.ShowContentDuringLoad = true;
        KeyFilesSelectionDialog.Visible = true;
      }
      catch(Exception ex)
      {
  _log.Error(string.Format("Error opening key file browser: {0}", ex.Message), ex);
        ShowMessageBox(
                    StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
                    StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.failedToOpenKeyFileBrowser"));
      }
    }

    #endregion

    #region Grids Management

    /// <summary>
    /// Loads existing key files into the grid.
    /// </summary>
    private void LoadExistingKeyFiles(string directory)
    {
      // Lists only *.pem files directly in the folder, not in subfolders, with the full path kept
      // for selection and the name for display.
      try
      {
        // Create DataTable to hold file information
        DataTable dt = new DataTable();
        // DateModified holds the local LastWriteTime and FileSize holds the length in bytes, typed
        // so the grid can sort them as dates and numbers.
        dt.Columns.Add("FileName", typeof(string));
        dt.Columns.Add("FilePath", typeof(string));
        dt.Columns.Add("DateModified", typeof(DateTime));
        dt.Columns.Add("FileSize", typeof(long));

        // A missing folder gives an empty table rather than an error, so the dialog still opens
        // with no rows.
        if(Directory.Exists(directory))
        {
          var files = Directory.GetFiles(directory, "*.pem");
          foreach(var file in files)
          {
            FileInfo fileInfo = new FileInfo(file);
            DataRow row = dt.NewRow();
            row["FileName"] = fileInfo.Name;
            row["FilePath"] = file;
            row["DateModified"] = fileInfo.LastWriteTime;
            row["FileSize"] = fileInfo.Length;
            dt.Rows.Add(row);
          }
        }

        // Cache the data table and bind to the grid
        ViewState["KeyFilesDataTable"] = dt;
        // Cached like the certificate table, so KeyFilesGrid_NeedDataSource can rebind on later
        // postbacks.
        KeyFilesGrid.DataSource = dt;
        KeyFilesGrid.Rebind();
      }
      catch(Exception ex)
      {
  _log.Error(string.Format("Error loading key files: {0}", ex.Message), ex);
        throw;
      }
    }

    protected void KeyFilesGrid_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
    {
      // Bind from ViewState
      if(ViewState["KeyFilesDataTable"] != null)
      {
        KeyFilesGrid.DataSource = (DataTable)ViewState["KeyFilesDataTable"];
      }
    }

    protected void KeyFilesGrid_ItemCommand(object sender, GridCommandEventArgs e)
    {
      if(e.CommandName == "Select")
      {
        // Here the path arrives as the command argument rather than a cell value; it then follows
        // the same SelectKeyFile path as btnSelectKeyFile_Click.
        string filePath = e.CommandArgument.ToString();
        SelectKeyFile(filePath);
      }
    }

    #endregion

    /// <summary>
    /// Runs the status check again for whichever source is selected, for example after switching
    /// the dropdown.
    /// </summary>
    protected void btnVerifyKey_Click(object sender, EventArgs e)
    {
      UpdateKeyInformation();
    }

    protected void btnImportKey_Click(object sender, EventArgs e)
    {
      // The bytes are read once and checked for PEM markers. The RSA key and its size are then
      // validated, and only after that is the untouched upload written into the DKIM keys folder
      // under a new name, with hfFilePath pointed at it. Nothing is written unless validation
      // succeeds, and the domain itself changes only later, through getDomainToSave.
      try
      {
        if(fuPrivateKey.HasFile)
        {
          // Save file content bytes before any other operations
          byte[] keyContentBytes;
          string keyContent;

          using(MemoryStream ms = new MemoryStream())
          {
            // Rewinds the upload stream before copying; the same bytes are decoded for validation
            // and written to disk, so the saved file matches the upload exactly.
            fuPrivateKey.FileContent.Position = 0;
            fuPrivateKey.FileContent.CopyTo(ms);
            keyContentBytes = ms.ToArray();
            keyContent = Encoding.UTF8.GetString(keyContentBytes);
          }

          // Check if it's a PEM format
          bool isPem = IsPemFormat(keyContent);

          // The marker check is cheap and gives a format message; content that has markers but is
          // not a usable RSA key falls to the else branch below.
          if(!isPem)
          {
            ShowMessageBox(
            StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
            StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.invalidKeyFormat")
            );
            return;
          }

          // Validate the key
          if(ValidateRsaPrivateKey(keyContent))
          {
            // Save the key file
            string dkimKeysFolder = MasterClass.GetRemotingHelperInstance().GetDKIMKeysFolder();
            _log.Info(string.Format("Saving key to directory: {0}", dkimKeysFolder));

            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            // The name is the domain entry with dots replaced by underscores, plus a local
            // timestamp to the second; for example, entry a.b gives
            // a_b_dkim_key_<yyyyMMddHHmmss>.pem. WriteAllBytes replaces any file that already has
            // the same name.
            string fileName = string.Format("{0}_dkim_key_{1}.pem",_selectedDomain.Entry.Replace(".", "_"), timestamp);
            string filePath = Path.Combine(dkimKeysFolder, fileName);
            // The current Windows identity is logged with the path to show which account performs
            // the write, since that account needs write access to the folder.
            string impersonatedIdentity = WindowsIdentity.GetCurrent().Name;
            _log.Info(string.Format("Key file path: {0} user : {1}", filePath, impersonatedIdentity));

            try
            {
              File.WriteAllBytes(filePath, keyContentBytes);
              _log.Info("Key file saved successfully");

              // The new file becomes the current local key; UpdateKeyInformation validates it
              // again through VerifyPrivateKeyFile when the local folder source is selected.
              hfFilePath.Value = filePath;
              txbLocalPrivateKeyPath.Text = Path.GetFileName(filePath);
              UpdateKeyInformation();

              ShowMessageBox(
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.successTitle"),
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.privateKeyImportedSuccessfully")
              );
            }
            catch(Exception ex)
            {
  _log.Error(string.Format("Error saving key file: {0}", ex.Message), ex);
              ShowMessageBox(
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
              StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.failedToImportPrivateKey")
              );
            }
          }
          else
          {
            // Reached whenever ValidateRsaPrivateKey returns false, for parse failures as well as
            // size failures; the label text it set gives the exact reason.
            ShowMessageBox(
            StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
            StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.invalidKeySizeFormat")
            );
          }
        }
        else
        {
          ShowMessageBox(
          StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
          StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.selectKeyFileToImport")
          );
        }
      }
      catch(Exception ex)
      {
  // Also catches exceptions that ValidateRsaPrivateKey logs and rethrows.
  _log.Error(string.Format("Error importing private key: {0}", ex.Message), ex);
        ShowMessageBox(
        StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.errorTitle"),
        StringsProvider1.GetString("/OutgoingEmailSecurityDKIMSetting_ascx.failedToImportPrivateKey")
        );
      }
    }

    #region Helper Methods

    /// <summary>
    /// Shows a JavaScript alert with the specified message
    /// </summary>
    private void ShowMessageBox(string title, string message)
    {
      // Escapes single quotes and turns CRLF and LF line breaks into a backslash-n sequence, so
      // the title and message stay inside one single-quoted JavaScript string.
      string script = string.Format("alert('{0}\\n\\n{1}');",
          title.Replace("'", "\\'"),
          message.Replace("'", "\\'").Replace("\r\n", "\\n").Replace("\n", "\\n"));

      // A fresh Guid in the key makes each call register its own script, so several messages in
      // one postback all appear instead of only the first one registered under a key.
      ScriptManager.RegisterStartupScript(
          this,
          GetType(),
          "ErrorScript" + Guid.NewGuid().ToString(),
          script,
          true);
    }


    /// <summary>
    /// Checks that a key file path is the one stored for the domain or lies inside the DKIM keys folder
    /// </summary>
    private bool IsKeyFilePathAllowed(string filePath)
    {
      try
      {
        // The path stored on the domain is accepted as is, compared case-insensitively with the
        // trimmed stored value. Any other path, once made full, must start with the keys folder
        // plus a trailing separator. With folder C:\Keys the base is C:\Keys\, so C:\Keys\a.pem
        // passes, while C:\KeysOld\a.pem and C:\Keys\..\x.pem fail, since GetFullPath resolves the
        // dot segments first. An empty folder falls back to the process's current directory, and
        // any path error returns false.
        MELocalDomain domain = _selectedDomain;
        if(domain != null && !string.IsNullOrEmpty(domain.DkimPrivateKeyInfo) &&
           string.Equals(filePath, domain.DkimPrivateKeyInfo.Trim(), StringComparison.OrdinalIgnoreCase))
          return true;

        string folder = MasterClass.GetRemotingHelperInstance().GetDKIMKeysFolder();
        string basePath = string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : Path.GetFullPath(folder);
        basePath = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(filePath);
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
      }
      catch(Exception ex)
      {
        _log.Warn(string.Format("Invalid key file path {0}: {1}", filePath, ex.Message));
        return false;
      }
    }

    private bool IsPemFormat(string content)
    {
      // Only checks that BEGIN and END markers appear somewhere; their order, labels and content
      // are left to ValidateRsaPrivateKey. Null or empty text returns false.
      if(string.IsNullOrEmpty(content))
        return false;

      // Check for PEM format markers
      bool hasPemMarkers = content.Contains("-----BEGIN");
      bool hasPemEndMarkers = content.Contains("-----END");

      return hasPemMarkers && hasPemEndMarkers;
    }

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      // Initializes StringsProvider1 during Init, so it is ready before Page_Load and the grid
      // header handlers call GetString.
      StringsProvider1.BeginInit();
      StringsProvider1.EndInit();

    }

    #endregion

  }
}
