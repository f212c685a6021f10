/*
 * Serves a settings page for an SMTP relay. On a first request it reads a key/value Hashtable of
 * relay settings through a remoting helper and hands it to three nested user controls. On Save it
 * collects their edits back into that same Hashtable, validates it, stores it with the requesting
 * user's name and rewrites an smtprelay.ini file. Validation lives in static WebMethods that
 * return a ValidationResult, and ValidateConfiguration calls them server-side field by field,
 * stopping at the first failure. Page_Load must run before the handlers, since it fills the
 * service fields and _smtpConfig they rely on, and requests go on to general.aspx unless the
 * remoting helper's IsUsingGFIMESMTP check returns true.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using System.ServiceModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net;
using Telerik.Web.UI;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public partial class SmtpServerConfiguration : System.Web.UI.Page
    {
        #region Private Fields

        /// <summary>
        /// Set from MasterClass at the start of every Page_Load.
        /// </summary>
        private MEC.ConfigurationServices.ConfigurationService _configService;
        /// <summary>
        /// Set at the start of every Page_Load. Reads, saves, history lookups and INI generation
        /// all go through it, so handlers depend on Page_Load having run first.
        /// </summary>
        private MEC.Configuration.Base.IRemotingHelper _remotingHelper;
        /// <summary>
        /// Rebuilt from the remoting helper on every request, postbacks included. btnSave_Click
        /// therefore writes the controls' values onto a freshly read copy, and any key the controls
        /// leave untouched keeps the value read in this request. It stays null if that read throws.
        /// </summary>
        private Hashtable _smtpConfig;

        #endregion

        #region Page Events

        /// <summary>
        /// The order is fixed: services first, then the mode check that may leave the page, then
        /// the settings read. Only on a first request are the controls and status label filled; on
        /// postbacks the controls keep the values the browser posted.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Initialize services
            _configService = MasterClass.GetConfigurationServiceInstance();
            _remotingHelper = MasterClass.GetRemotingHelperInstance();

            // CRITICAL: Check if using native LANDETRO SMTP first
            // This page is only for native SMTP configuration
            // Otherwise redirect to General configuration page
            try
            {
                // Any result other than true sends the browser to general.aspx, so this page only
                // edits settings while this check reports its mode as active.
                if (!_remotingHelper.IsUsingGFIMESMTP())
                {
                    // With endResponse true the runtime ends the request by throwing
                    // ThreadAbortException. The first catch below takes it, so the generic catch
                    // does not log it as a failure and redirect a second time.
                    Response.Redirect("general.aspx", true);
                    return;
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure of the check, such as the remoting call throwing, is logged
                // with the full exception and the user is still sent to general.aspx. Passing
                // endResponse false here avoids raising another ThreadAbortException inside a
                // catch.
                MasterClass.LogError("SmtpServerConfiguration.Page_Load mode check failed: " + ex, "SmtpConfig");
                // On error, redirect to general config to be safe
                Response.Redirect("general.aspx", false);
                // Redirect with false lets the request continue through the page lifecycle, so
                // this return is what stops the settings read and control load in this method.
                return;
            }

            // The settings read is kept apart from the mode check so that its failure shows an
            // alert on this page instead of redirecting.
            try
            {
                // Get current SMTP configuration
                _smtpConfig = _remotingHelper.GetSmtpRelayConfig();
            }
            catch (Exception ex)
            {
                ShowErrorDialog("Initialization Failed", "Failed to initialize SMTP configuration: " + ex.Message);
                MasterClass.LogError(string.Format("SmtpServerConfiguration.Page_Load failed: {0}", ex.Message), "SmtpConfig");
                // Returning skips LoadConfiguration, so the controls are not filled and
                // _smtpConfig stays null for the rest of this request.
                return;
            }
            
            // Controls are filled only on the first GET; doing it on a postback would overwrite
            // the user's posted edits before btnSave_Click reads them. The onclick attribute
            // returns the client function validateInput's result, so a false return cancels the
            // submit and the server click never fires. WebControl attributes are kept in view
            // state, so setting the attribute once carries over to postbacks.
            if (!Page.IsPostBack)
            {
                // Add JavaScript validation to Save button
                btnSave.Attributes.Add("onclick", "return(validateInput());");

                LoadConfiguration();

                // Refreshed here on the first load and again in btnSave_Click after a save; other
                // postbacks do not rebuild it.
                UpdateConfigStatusLabel();
            }
        }

        #endregion

        #region Configuration Methods

        /// <summary>
        /// Update the configuration status label to reflect last change info.
        /// </summary>
        private void UpdateConfigStatusLabel()
        {
            // Every later branch, the catch included, writes to this label, so nothing is done
            // when the markup does not provide it.
            if (lblConfigStatus == null)
            {
                return;
            }

            try
            {
                // Only entry 0 of the result is read and reported as the latest change. A null or
                // empty list gives the 'No recorded configuration changes yet' text.
                var history = _remotingHelper.GetSmtpConfigHistory(1, null, null, null, null);
                if (history != null && history.Count > 0)
                {
                    var latest = history[0];
                    DateTime modifiedDate;
                    // ModifiedDate may arrive as a DateTime or as some other value. Non-DateTime
                    // values go through Convert.ToString and an invariant-culture parse that
                    // treats a string without a zone as local time.
                    object modifiedRaw = latest["ModifiedDate"];
                    if (modifiedRaw is DateTime)
                    {
                        modifiedDate = (DateTime)modifiedRaw;
                    }
                    else if (!DateTime.TryParse(Convert.ToString(modifiedRaw), System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeLocal, out modifiedDate))
                    {
                        // A null value becomes an empty string, which fails to parse and also
                        // lands here. MinValue is the marker that prints 'unknown time' below.
                        modifiedDate = DateTime.MinValue;
                    }

                    string modifiedBy = Convert.ToString(latest["ModifiedBy"]);
                    // Dates print in 24-hour yyyy-MM-dd HH:mm:ss form with no zone, in whatever
                    // kind the DateTime carried.
                    string dateText = modifiedDate != DateTime.MinValue
                        ? modifiedDate.ToString("yyyy-MM-dd HH:mm:ss")
                        : "unknown time";

                    // A blank or whitespace-only ModifiedBy drops the '(last changed by ...)'
                    // suffix.
                    if (!string.IsNullOrWhiteSpace(modifiedBy))
                    {
                        lblConfigStatus.Text = string.Format("Active since {0} (last changed by {1})", dateText, modifiedBy);
                    }
                    else
                    {
                        lblConfigStatus.Text = string.Format("Active since {0}", dateText);
                    }
                }
                else
                {
                    lblConfigStatus.Text = "No recorded configuration changes yet";
                }
            }
            catch (Exception ex)
            {
                // Never let status label failure break page load
                MasterClass.LogError("SmtpServerConfiguration.UpdateConfigStatusLabel failed: " + ex.Message, "SmtpConfig");
                // Catching here keeps a history lookup failure from breaking page load or the
                // refresh after a save; the label then reads 'Status unavailable'.
                lblConfigStatus.Text = "Status unavailable";
            }
        }

        /// <summary>
        /// Hands the same Hashtable instance to each control in a fixed order: basic, security,
        /// advanced. A control that is absent is skipped. The first exception from any control
        /// stops the remaining ones and shows a single error alert.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // Pass configuration to each user control for loading
                // Each control will extract its own fields from the hashtable
                if (BasicSettingsControl != null)
                {
                    BasicSettingsControl.LoadSettings(_smtpConfig);
                }

                if (SecuritySettingsControl != null)
                {
                    SecuritySettingsControl.LoadSettings(_smtpConfig);
                }

                if (AdvancedSettingsControl != null)
                {
                    AdvancedSettingsControl.LoadSettings(_smtpConfig);
                }

            }
            catch (Exception ex)
            {
                ShowErrorDialog("Configuration Load Failed", "Failed to load configuration: " + ex.Message);
                MasterClass.LogError(string.Format("SmtpServerConfiguration.LoadConfiguration failed: {0}", ex.Message), "SmtpConfig");
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs after Page_Load has re-read _smtpConfig. Each control writes its fields into the
        /// Hashtable, ValidateConfiguration checks the merged result, and SetSmtpRelayConfig stores
        /// it with an audit name. The INI file is then regenerated, and the controls and status
        /// label are reloaded from the Hashtable. The audit name is the request user's identity
        /// name, or the process account from Environment.UserName when there is no user, identity
        /// or name.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Extract values from nested user controls
                if (BasicSettingsControl != null)
                {
                    BasicSettingsControl.SaveSettings(_smtpConfig);
                }

                if (SecuritySettingsControl != null)
                {
                    SecuritySettingsControl.SaveSettings(_smtpConfig);
                }

                if (AdvancedSettingsControl != null)
                {
                    AdvancedSettingsControl.SaveSettings(_smtpConfig);
                }

                // Validation runs on the merged Hashtable after all three controls have written,
                // so cross-field rules such as TLS listeners requiring certificate paths see every
                // value, and nothing is stored unless all checks pass.
                string validationError = ValidateConfiguration(_smtpConfig);
                if (!string.IsNullOrEmpty(validationError))
                {
                    MasterClass.LogError(string.Format("SmtpServerConfiguration: save blocked by validation: {0}", validationError), "SmtpConfig");
                    ShowErrorDialog("Configuration Validation Failed", validationError);
                    // Returning before SetSmtpRelayConfig leaves the stored settings and the INI
                    // file unchanged, while the controls still show the user's edits.
                    return;
                }

                // Determine the modified-by user for the audit trail.
                string modifiedBy = this.Context.User?.Identity?.Name ?? System.Environment.UserName;

                // Save to database
                _remotingHelper.SetSmtpRelayConfig(_smtpConfig, modifiedBy);

                // Auto-regenerate the smtprelay.ini file so the Attendant service
                // can consume the new configuration on restart.
                string iniPath = System.IO.Path.Combine(
                    System.Configuration.ConfigurationManager.AppSettings["MEInstallPath"] ?? @"C:\Program Files (x86)\LANDETRO\MailEssentials",
                    @"smtprelay\smtprelay.ini");
                // The INI path is the MEInstallPath app setting, or a fixed install folder when
                // that setting is missing, joined with smtprelay\smtprelay.ini.
                // lnkGenerateINI_Click asks the remoting helper for its path instead, so the two
                // paths can differ.
                string genResult = _remotingHelper.GenerateSmtpIniFile(iniPath);
                // Only a result starting with 'ERROR', compared ignoring case, counts as failure;
                // null, empty or any other text is taken as success.
                if (!string.IsNullOrEmpty(genResult) && genResult.StartsWith("ERROR", StringComparison.OrdinalIgnoreCase))
                {
                    // INI generation failed, but config was saved successfully.
                    System.Diagnostics.Trace.WriteLine("Warning: INI generation failed after save: " + genResult, "SmtpServerConfiguration");
                    // The settings are already stored at this point, so the alert says so. Every
                    // 'ERROR: ' occurrence is removed from the shown text.
                    ShowErrorDialog("INI Generation Failed", "Configuration was saved, but the INI file could not be regenerated: " + genResult.Replace("ERROR: ", ""));
                }
                else
                {
                    ShowSuccessWithServiceRestart();
                }

                // Reload configuration to show saved values
                LoadConfiguration();

                // Refresh "Active since" status to reflect the just-saved change
                UpdateConfigStatusLabel();
            }
            catch (Exception ex)
            {
                // An exception thrown after SetSmtpRelayConfig, for instance by
                // GenerateSmtpIniFile, also ends up here even though the new settings were already
                // stored. The log gets the full exception, while the alert gets
                // FormatBaseExceptionMessage's shorter text.
                MasterClass.LogError("SmtpServerConfiguration.btnSave_Click failed: " + ex, "SmtpConfig");
                ShowErrorDialog("Save Failed", "Failed to save configuration: " + FormatBaseExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Find the innermost, most descriptive exception message across common wrapper errors.
        /// </summary>
        private static string FormatBaseExceptionMessage(Exception ex)
        {
            // Turns an exception into one line for the save-failure alert. GetBaseException walks
            // InnerException to the innermost exception, and for the three file-related types the
            // FileName is appended when present. For example, an innermost FileNotFoundException
            // with FileName a.dll gives its message followed by ' (FileName: a.dll)'. Null input
            // gives an empty string.
            if (ex == null)
            {
                return string.Empty;
            }

            Exception baseEx = ex.GetBaseException() ?? ex;

            // FileLoadException/FileNotFoundException/BadImageFormatException usually carry a FileName
            var fileNotFound = baseEx as FileNotFoundException;
            if (fileNotFound != null)
            {
                if (!string.IsNullOrWhiteSpace(fileNotFound.FileName))
                {
                    return string.Format("{0} (FileName: {1})", fileNotFound.Message, fileNotFound.FileName);
                }
                return fileNotFound.Message;
            }

            // FileLoadException and BadImageFormatException do not derive from
            // FileNotFoundException, so each needs its own type test.
            var fileLoad = baseEx as FileLoadException;
            if (fileLoad != null)
            {
                if (!string.IsNullOrWhiteSpace(fileLoad.FileName))
                {
                    return string.Format("{0} (FileName: {1})", fileLoad.Message, fileLoad.FileName);
                }
                return fileLoad.Message;
            }

            var badImage = baseEx as BadImageFormatException;
            if (badImage != null)
            {
                if (!string.IsNullOrWhiteSpace(badImage.FileName))
                {
                    return string.Format("{0} (FileName: {1})", badImage.Message, badImage.FileName);
                }
                return badImage.Message;
            }

            var targetInvocation = baseEx as System.Reflection.TargetInvocationException;
            if (targetInvocation != null && targetInvocation.InnerException != null)
            {
                return targetInvocation.InnerException.Message;
            }

            return baseEx.Message;
        }

        /// <summary>
        /// Validate configuration before saving.
        /// Performs validation of all critical configuration fields to prevent
        /// invalid configurations from being saved to the database.
        /// </summary>
        /// <param name="config">Configuration hashtable to validate</param>
        /// <returns>Validation error message, or null if valid</returns>
        private string ValidateConfiguration(Hashtable config)
        {
            // Returns the first failing field's message, prefixed with that field's label, or null
            // when every check passes. Checks run in a fixed order, so with several bad fields
            // only the earliest one is reported.
            if (config == null)
            {
                return "Configuration is null";
            }

            // Validate allowed_nets if present
            if (config.ContainsKey("allowed_nets"))
            {
                // Values are read with 'as string', so a missing key, a null or a non-string value
                // all count as blank and skip the check. Every field below follows this pattern.
                string allowedNets = config["allowed_nets"] as string;
                if (!string.IsNullOrWhiteSpace(allowedNets))
                {
                    // allowed_nets is handed whole to ValidateCidrNotation, which splits it into
                    // lines itself.
                    var cidrResult = ValidateCidrNotation(allowedNets);
                    if (!cidrResult.IsValid)
                    {
                        return "Allowed Networks: " + cidrResult.Message;
                    }
                }
            }

            // Validate remotes (relay targets) field
            if (config.ContainsKey("remotes"))
            {
                string remotes = config["remotes"] as string;
                if (!string.IsNullOrWhiteSpace(remotes))
                {
                    // remotes is handed whole to ValidateRemotes, which splits it on whitespace.
                    var remoteResult = ValidateRemotes(remotes);
                    if (!remoteResult.IsValid)
                    {
                        return "Relay Targets (Remotes): " + remoteResult.Message;
                    }
                }
            }

            // Validate allowed_sender if present
            if (config.ContainsKey("allowed_sender"))
            {
                string allowedSender = config["allowed_sender"] as string;
                if (!string.IsNullOrWhiteSpace(allowedSender))
                {
                    // Sender and recipient patterns both get the same RE2 compatibility and syntax
                    // checks from ValidateRegexPattern.
                    var sResult = ValidateRegexPattern(allowedSender);
                    if (!sResult.IsValid)
                    {
                        return "Allowed Sender Pattern: " + sResult.Message;
                    }
                }
            }

            // Validate allowed_recipients if present
            if (config.ContainsKey("allowed_recipients"))
            {
                string allowedRecipients = config["allowed_recipients"] as string;
                if (!string.IsNullOrWhiteSpace(allowedRecipients))
                {
                    var recResult = ValidateRegexPattern(allowedRecipients);
                    if (!recResult.IsValid)
                    {
                        return "Allowed Recipients Pattern: " + recResult.Message;
                    }
                }
            }

            // Validate max_connections if present
            if (config.ContainsKey("max_connections"))
            {
                string maxConnections = config["max_connections"] as string;
                if (!string.IsNullOrWhiteSpace(maxConnections))
                {
                    // Bounds are inclusive: '10000' passes, and '10001' fails with 'Max
                    // Connections: Value must be between 1 and 10000'.
                    var metric = ValidateNumericRange(maxConnections, 1, 10000);
                    if (!metric.IsValid)
                    {
                        return "Max Connections: " + metric.Message;
                    }
                }
            }

            // Validate max_message_size if present
            if (config.ContainsKey("max_message_size"))
            {
                string maxMessageSize = config["max_message_size"] as string;
                if (!string.IsNullOrWhiteSpace(maxMessageSize))
                {
                    // The lower bound is 1024 and the upper is int.MaxValue, so '512' fails the
                    // range. A value int.Parse cannot hold, such as '3000000000', fails as 'Must
                    // be a valid number'.
                    var sizeResult = ValidateNumericRange(maxMessageSize, 1024, int.MaxValue);
                    if (!sizeResult.IsValid)
                    {
                        return "Max Message Size: " + sizeResult.Message;
                    }
                }
            }

            // Validate max_recipients if present
            if (config.ContainsKey("max_recipients"))
            {
                string maxRecipients = config["max_recipients"] as string;
                if (!string.IsNullOrWhiteSpace(maxRecipients))
                {
                    // Inclusive range from 1 to 1000.
                    var maxRec = ValidateNumericRange(maxRecipients, 1, 1000);
                    if (!maxRec.IsValid)
                    {
                        return "Max Recipients: " + maxRec.Message;
                    }
                }
            }

            // Validate timeout fields if present
            string[] timeoutFields = { "read_timeout", "write_timeout", "data_timeout" };
            // The two arrays are parallel: timeoutLabels[t] names timeoutFields[t] in the message,
            // so both must keep the same length and order.
            string[] timeoutLabels = { "Read Timeout", "Write Timeout", "Data Timeout" };
            for (int t = 0; t < timeoutFields.Length; t++)
            {
                string fieldName = timeoutFields[t];
                if (config.ContainsKey(fieldName))
                {
                    string timeoutValue = config[fieldName] as string;
                    if (!string.IsNullOrWhiteSpace(timeoutValue))
                    {
                        // Each timeout must be a single-unit duration of at least one second.
                        // '500ms' fails, and '1.5m', which is 90 seconds, passes.
                        var timeoutResult = ValidateDuration(timeoutValue);
                        if (!timeoutResult.IsValid)
                        {
                            return timeoutLabels[t] + ": " + timeoutResult.Message;
                        }
                    }
                }
            }

            // Validate listen addresses if present
            if (config.ContainsKey("listen"))
            {
                string listenAddresses = config["listen"] as string;
                if (!string.IsNullOrWhiteSpace(listenAddresses))
                {
                    // The 'listen' field may hold several listeners, and each entry may
                    // optionally carry a protocol scheme. Validate every entry individually.
                    // Protocol recognition is case-insensitive.
                    bool hasTlsListener = false;
                    // Entries may be separated by spaces, tabs, line breaks or commas; the split
                    // drops empty pieces.
                    string[] listenLines = listenAddresses.Split(
                        new[] { ' ', '\t', '\r', '\n', ',' },
                        StringSplitOptions.RemoveEmptyEntries
                    );

                    foreach (string entry in listenLines)
                    {
                        string trimmed = entry.Trim();
                        if (string.IsNullOrEmpty(trimmed))
                        {
                            continue;
                        }

                        string hostPort = trimmed;
                        // A scheme is recognised only when '://' appears after at least one
                        // character. Entries without a scheme are plain SMTP listeners.
                        int schemeIdx = trimmed.IndexOf("://", StringComparison.Ordinal);
                        if (schemeIdx > 0)
                        {
                            string scheme = trimmed.Substring(0, schemeIdx).Trim().ToLowerInvariant();
                            if (scheme != "starttls" && scheme != "tls")
                            {
                                return "Listen Address: Unsupported protocol '" + scheme + "' in '" + trimmed + "'. Supported listener schemes are: starttls:// and tls:// (or omit the scheme for plain SMTP).";
                            }
                            // One TLS or STARTTLS listener is enough to turn on the certificate
                            // checks after the loop.
                            hasTlsListener = true;
                            hostPort = trimmed.Substring(schemeIdx + 3).Trim();
                        }

                        int colonIndex = hostPort.LastIndexOf(':');
                        string addressPart;
                        string portPart;
                        if (colonIndex > 0 && colonIndex < hostPort.Length - 1)
                        {
                            addressPart = hostPort.Substring(0, colonIndex).Trim().Trim(new char[] { '[', ']' });
                            portPart = hostPort.Substring(colonIndex + 1).Trim();
                        }
                        else
                        {
                            return "Listen Address: Invalid format '" + trimmed + "'. Expected format: address:port (e.g., 0.0.0.0:587) or starttls://address:port or tls://address:port";
                        }

                        // Validate IP address
                        IPAddress ip;
                        // Only literal IP addresses are accepted here; a host name such as
                        // 'localhost' fails this parse.
                        if (!IPAddress.TryParse(addressPart, out ip))
                        {
                            return "Listen Address: Invalid IP address '" + addressPart + "' in '" + trimmed + "'";
                        }

                        // Validate port
                        int port;
                        // The port must parse as an int from 1 to 65535 inclusive, so 0 is
                        // rejected.
                        if (!int.TryParse(portPart, out port) || port < 1 || port > 65535)
                        {
                            return "Listen Address: Invalid port '" + portPart + "' in '" + trimmed + "'. Port must be between 1 and 65535";
                        }
                    }

                    // A single listener declaring the starttls:// or tls:// scheme is enough
                    // to require both certificate and key paths and a valid certificate pair.
                    if (hasTlsListener)
                    {
                        // Missing keys count as empty, and the error below asks for both paths.
                        string certPath = config.ContainsKey("local_cert") ? config["local_cert"] as string : null;
                        string keyPath = config.ContainsKey("local_key") ? config["local_key"] as string : null;

                        if (string.IsNullOrWhiteSpace(certPath) || string.IsNullOrWhiteSpace(keyPath))
                        {
                            return "TLS/STARTTLS: You configured at least one TLS/STARTTLS listener (starttls:// or tls://) "
                                 + "but the TLS Certificate and/or TLS Private Key path is empty. "
                                 + "Configure both certificate and key paths, or switch the listener protocol back to smtp.";
                        }

                        // The certificate and key are checked with
                        // SmtpConnectivityTester.TestCertificate, the same test
                        // ValidateCertificateKeyPair uses when both paths are set. A failing
                        // result's Message is returned with a 'TLS Certificate: ' prefix.
                        var tester = new MailEssentials.Configuration.Sections.SmtpConnectivityTester();
                        var certResult = tester.TestCertificate(certPath, keyPath);
                        if (!certResult.Success)
                        {
                            return "TLS Certificate: " + certResult.Message;
                        }
                    }
                }
            }

            return null; // All validations passed
        }

        /// <summary>
        /// Redirecting to this page issues a fresh GET, so Page_Load sees no postback and refills
        /// the controls from the stored settings, dropping unsaved edits.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Reload page without saving
            Response.Redirect("SmtpServerConfiguration.aspx", false);
        }

        protected void lnkViewHistory_Click(object sender, EventArgs e)
        {
            // The current path and query are URL-encoded into returnUrl so their own '?' and '&'
            // do not merge with the outer query string. The import, test and current-config links
            // below use the same pattern.
            Response.Redirect("SmtpHistoryDialog.aspx?returnUrl=" + Server.UrlEncode(Request.Url.PathAndQuery), false
            );
        }

        /// <summary>
        /// Only the path is passed to the generator, so edits not yet saved through btnSave_Click
        /// are not handed to it.
        /// </summary>
        protected void lnkGenerateINI_Click(object sender, EventArgs e)
        {
            try
            {
                // Generate INI file on server
                string iniPath = _remotingHelper.GetDefaultSmtpIniPath();
                string result = _remotingHelper.GenerateSmtpIniFile(iniPath);

                // This 'ERROR' test uses the default StartsWith, which is case-sensitive and
                // culture-sensitive, unlike the ignore-case test in btnSave_Click.
                if (result.StartsWith("ERROR"))
                {
                    ShowErrorDialog("INI Generation Failed", result.Replace("ERROR: ", ""));
                }
                else
                {
                    ShowSuccessDialog("INI File Generated", 
                        string.Format("INI file generated successfully at:\n\n{0}\n\nPlease restart the LANDETRO MailEssentials Attendant service(s) for changes to take effect.", iniPath));
                }
            }
            catch (Exception ex)
            {
                ShowErrorDialog("INI Generation Failed", string.Format("Failed to generate INI file: {0}", ex.Message));
                MasterClass.LogError(string.Format("SmtpServerConfiguration.lnkGenerateINI_Click failed: {0}", ex.Message), "SmtpConfig");
            }
        }

        protected void lnkImportINI_Click(object sender, EventArgs e)
        {
            // Redirect to the dedicated import page
            Response.Redirect("SmtpImportDialog.aspx?returnUrl=" + Server.UrlEncode(Request.Url.PathAndQuery), false);
        }

        protected void lnkTestConfig_Click(object sender, EventArgs e)
        {
            Response.Redirect("SmtpTestDialog.aspx?returnUrl=" + Server.UrlEncode(Request.Url.PathAndQuery), false);
        }

        protected void lnkViewCurrentConfig_Click(object sender, EventArgs e)
        {
            Response.Redirect("SmtpCurrentConfigDialog.aspx?returnUrl=" + Server.UrlEncode(Request.Url.PathAndQuery), false);
        }

        #endregion

        #region UI Feedback Methods

        /// <summary>
        /// Label-based feedback: shows lblError and hides the success and status labels, so only
        /// one message is visible.
        /// </summary>
        private void ShowError(string message)
        {
            lblError.Text = message;
            lblError.Visible = true;
            lblSuccess.Visible = false;
            lblStatus.Visible = false;
        }

        /// <summary>
        /// Mirror of ShowError: shows lblSuccess and hides the error and status labels.
        /// </summary>
        private void ShowSuccess(string message)
        {
            lblSuccess.Text = message;
            lblSuccess.Visible = true;
            lblError.Visible = false;
            lblStatus.Visible = false;
        }

        /// <summary>
        /// Show success message using JavaScript alert dialog for reliable user feedback
        /// </summary>
        private void ShowSuccessDialog(string title, string message)
        {
            // Escape message for JavaScript
            string escapedMessage = title + "\n\n" + message;
            
            // Replace all problem characters (escape backslashes and quotes, remove carriage returns)
            escapedMessage = escapedMessage.Replace("\\", "\\\\");
            // Backslashes are doubled in the step before this replace, so the backslash added here
            // in front of a quote is not doubled again. For example, C:\x's becomes C:\\x\'s,
            // which JavaScript reads back as C:\x's.
            escapedMessage = escapedMessage.Replace("'", "\\'");
            // Line feeds become the two characters backslash and n, which JavaScript turns back
            // into a line break in the alert; a raw line feed would end the string literal.
            escapedMessage = escapedMessage.Replace("\n", "\\n");
            // Carriage returns are dropped rather than escaped, so Windows line endings show as a
            // single break.
            escapedMessage = escapedMessage.Replace("\r", "");
            
            // The message sits inside single quotes, which is why only single quotes are escaped
            // and double quotes are left as they are.
            string script = string.Format("alert('{0}');", escapedMessage);
            
            // ScriptManager keeps only the first script per type and key within a request, and
            // this key is fixed, so a second success alert in the same request is not added. The
            // final true makes ScriptManager add the script tags.
            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "ShowSuccessDialog",
                script,
                true);
        }

        /// <summary>
        /// Show error message using JavaScript alert dialog for reliable user feedback
        /// </summary>
        private void ShowErrorDialog(string title, string message)
        {
            // Escape message for JavaScript
            string escapedMessage = title + "\n\n" + message;
            
            // Replace all problem characters (escape backslashes and quotes, remove carriage returns)
            escapedMessage = escapedMessage.Replace("\\", "\\\\");
            // Same escaping as ShowSuccessDialog, with backslashes first; it must stay in step
            // with the single-quoted literal below.
            escapedMessage = escapedMessage.Replace("'", "\\'");
            escapedMessage = escapedMessage.Replace("\n", "\\n");
            escapedMessage = escapedMessage.Replace("\r", "");
            
            // Show alert, then restore the active panels after dismissing
            string script = string.Format(@"
                alert('{0}');
                setTimeout(function() {{ restoreActivePanels(); }}, 200);
            ", escapedMessage);
            
            // alert blocks until it is dismissed, so the 200 ms timer for the client function
            // restoreActivePanels starts only after the user closes it. The doubled braces in the
            // format string produce literal braces. Because this key is fixed, a second error
            // alert in the same request is dropped.
            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "ShowErrorDialog",
                script,
                true);
        }

        private void ShowSuccessWithServiceRestart()
        {
            // Simple success message
            string message = "Configuration saved successfully.\n\nPlease restart the LANDETRO MailEssentials Attendant service for changes to take effect.";
            // Shown after a successful save when INI regeneration did not report an error.
            ShowSuccessDialog("Configuration Saved", message);
        }

        /// <summary>
        /// Label alternative to the restart alert: writes the fixed restart text into
        /// lblServiceRestart and makes the label visible.
        /// </summary>
        private void ShowServiceRestartNotification()
        {
            // Show subtle notification that service restart is needed
            lblServiceRestart.Text = "Please restart the LANDETRO MailEssentials Attendant service(s) for changes to take effect.";
            lblServiceRestart.Visible = true;
        }

        #endregion

        #region WebMethod Validation Endpoints

        /// <summary>
        /// Validates CIDR notation for allowed networks setting
        /// </summary>
        /// <param name="cidr">CIDR notation string (e.g., "192.168.1.0/24" or "::1/128")</param>
        /// <returns>Validation result with error message if invalid</returns>
        [WebMethod]
        public static ValidationResult ValidateCidrNotation(string cidr)
        {
            // Static page methods like this one can be called from client script, and
            // ValidateConfiguration also calls them directly. Blank input is valid with an empty
            // message. Each non-empty line must pass a shape check, and then its prefix length and
            // host bits are checked; the first bad line ends the loop.
            if (string.IsNullOrWhiteSpace(cidr))
            {
                return new ValidationResult { IsValid = true, Message = "" };
            }

            try
            {
                // One network per line; empty entries are skipped.
                string[] networks = cidr.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string network in networks)
                {
                    string trimmedNetwork = network.Trim();
                    // Lines holding only spaces trim to empty and are skipped.
                    if (string.IsNullOrEmpty(trimmedNetwork))
                    {
                        continue;
                    }

                    // Basic CIDR pattern validation
                    if (!System.Text.RegularExpressions.Regex.IsMatch(trimmedNetwork, @"^(\d{1,3}\.){3}\d{1,3}/\d{1,2}$") &&
                        !System.Text.RegularExpressions.Regex.IsMatch(trimmedNetwork, @"^([0-9a-fA-F:]+)/\d{1,3}$"))
                    {
                        // The first pattern is dotted IPv4 with a one- or two-digit prefix, and
                        // the second is a run of hex digits and colons with up to three prefix
                        // digits. Anything else fails here, including spaces inside a line or a
                        // dotted tail inside an IPv6 address.
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Invalid CIDR notation: " + trimmedNetwork + ". Expected format: 192.168.1.0/24 or ::1/128"
                        };
                    }

                    // Parse and validate IP address components
                    string[] parts = trimmedNetwork.Split('/');
                    // Both patterns guarantee a single '/' followed only by digits, so this
                    // int.Parse cannot fail.
                    int prefixLength = int.Parse(parts[1]);

                    // Basic prefix-length validation + canonical network check
                    if (parts[0].Contains(":"))
                    {
                        // A colon decides the family. The patterns allow prefixes up to 999, so
                        // each family checks its own range.
                        if (prefixLength < 0 || prefixLength > 128)
                        {
                            return new ValidationResult { IsValid = false, Message = "IPv6 prefix must be 0-128" };
                        }

                        IPAddress ip;
                        // The hex-and-colon pattern does not ensure a well-formed address, so
                        // TryParse is the real check; '1:::2', for example, fails here.
                        if (!IPAddress.TryParse(parts[0], out ip))
                        {
                            return new ValidationResult { IsValid = false, Message = "Invalid IPv6 address: " + trimmedNetwork };
                        }

                        // Host bits must be zero: the address is ANDed with the prefix mask and
                        // compared with itself. For example, 2001:db8::1/32 masks to 2001:db8::
                        // and is rejected with 'should be 2001:db8::/32'.
                        byte[] bytes = ip.GetAddressBytes();
                        byte[] mask = CreateIPv6Mask(prefixLength);
                        byte[] networkBytes = new byte[16];
                        for (int i = 0; i < 16; i++)
                        {
                            networkBytes[i] = (byte)(bytes[i] & mask[i]);
                        }

                        IPAddress networkAddr = new IPAddress(networkBytes);
                        if (!ip.Equals(networkAddr))
                        {
                            return new ValidationResult
                            {
                                IsValid = false,
                                Message = string.Format("Invalid network (host bits set): {0} - should be {1}/{2}", trimmedNetwork, networkAddr, prefixLength)
                            };
                        }
                    }
                    else
                    {
                        // Checked before the octets because the pattern allows two-digit prefixes
                        // up to 99.
                        if (prefixLength < 0 || prefixLength > 32)
                        {
                            return new ValidationResult { IsValid = false, Message = "IPv4 prefix must be 0-32" };
                        }

                        // The pattern guarantees four octets, but each may be up to 999, so every
                        // octet is range-checked; '256' fails with 'Invalid IP octet: 256'.
                        string[] octets = parts[0].Split('.');
                        byte[] bytes = new byte[4];
                        for (int i = 0; i < octets.Length; i++)
                        {
                            int value = int.Parse(octets[i]);
                            if (value < 0 || value > 255)
                            {
                                return new ValidationResult { IsValid = false, Message = "Invalid IP octet: " + octets[i] };
                            }

                            bytes[i] = (byte)value;
                        }

                        byte[] mask = CreateIPv4Mask(prefixLength);
                        byte[] networkBytes = new byte[4];
                        for (int i = 0; i < 4; i++)
                        {
                            networkBytes[i] = (byte)(bytes[i] & mask[i]);
                        }

                        IPAddress ip = new IPAddress(bytes);
                        IPAddress networkAddr = new IPAddress(networkBytes);
                        if (!ip.Equals(networkAddr))
                        {
                            return new ValidationResult
                            {
                                IsValid = false,
                                Message = string.Format("Invalid network (host bits set): {0} - should be {1}/{2}", trimmedNetwork, networkAddr, prefixLength)
                            };
                        }
                    }
                }

                // The success text ends in an HTML numeric character reference, which shows as a
                // symbol only where the message is written as HTML.
                return new ValidationResult { IsValid = true, Message = "Valid CIDR notation &#10003;" };
            }
            catch (ArgumentException argEx)
            {
                // ArgumentException and every other exception both become an invalid result
                // instead of reaching the caller.
                System.Diagnostics.Trace.WriteLine("CIDR validation error: " + argEx.Message, "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Invalid format: " + argEx.Message };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Unexpected CIDR validation error: " + ex.ToString(), "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Invalid format: " + ex.Message };
            }
        }

        /// <summary>
        /// Validates the remotes (relay targets) field.
        /// Accepts a space/tab/newline/CR-separated list of upstream SMTP endpoints in the form
        ///   smtp://host:port, smtps://host:port, starttls://host:port
        /// The authority may carry user info before '@', and the host may be a bracketed IPv6 address ([::1]:2525).
        /// </summary>
        [WebMethod]
        public static ValidationResult ValidateRemotes(string remotes)
        {
            if (string.IsNullOrWhiteSpace(remotes))
            {
                return new ValidationResult { IsValid = true, Message = "" };
            }

            try
            {
                // Tokenize on all whitespace (space, tab, CR, LF).
                string[] tokens = remotes.Split(
                    new char[] { ' ', '\t', '\r', '\n' },
                    StringSplitOptions.RemoveEmptyEntries);

                // Unlike the listen field, commas do not separate entries here.
                foreach (string token in tokens)
                {
                    string raw = token.Trim();
                    if (raw.Length == 0)
                    {
                        continue;
                    }

                    // Scheme is required (we do not auto-default).
                    int schemeIdx = raw.IndexOf("://", StringComparison.Ordinal);
                    // An index of 0 means '://' with nothing before it; both that and -1 count as
                    // a missing scheme.
                    if (schemeIdx <= 0)
                    {
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Invalid remote URL (missing scheme): " + raw
                        };
                    }

                    string scheme = raw.Substring(0, schemeIdx).ToLowerInvariant();
                    if (scheme != "smtp" && scheme != "smtps" && scheme != "starttls")
                    {
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Unsupported relay scheme '" + scheme + "' in: " + raw
                        };
                    }

                    string remainder = raw.Substring(schemeIdx + 3);
                    if (string.IsNullOrWhiteSpace(remainder))
                    {
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Invalid remote URL (missing host): " + raw
                        };
                    }

                    // Terminate authority at the first /?# so host/port parsing ignores path/query.
                    int end = remainder.Length;
                    // The authority ends at the earliest of '/', '?' and '#'. Each is compared
                    // with the current end, so the smallest index wins.
                    int slashIdx = remainder.IndexOf('/');
                    if (slashIdx >= 0 && slashIdx < end) { end = slashIdx; }
                    int qIdx = remainder.IndexOf('?');
                    if (qIdx >= 0 && qIdx < end) { end = qIdx; }
                    int hashIdx = remainder.IndexOf('#');
                    if (hashIdx >= 0 && hashIdx < end) { end = hashIdx; }

                    string authority = remainder.Substring(0, end);
                    if (string.IsNullOrWhiteSpace(authority))
                    {
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Invalid remote URL (missing host): " + raw
                        };
                    }

                    // LastIndexOf keeps an '@' inside the user part from being taken as the host
                    // separator. The user info itself is not checked.
                    int atIdx = authority.LastIndexOf('@');
                    string hostPortPart = atIdx >= 0 ? authority.Substring(atIdx + 1) : authority;
                    hostPortPart = hostPortPart.Trim();
                    if (hostPortPart.Length == 0)
                    {
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Invalid remote URL (missing host): " + raw
                        };
                    }

                    // Bracketed IPv6: [::1] or [::1]:2525
                    string hostOnly = hostPortPart;
                    // A bracketed host keeps its brackets in hostOnly. Anything after ']' must be
                    // empty or ':' plus a port, so '[::1]:2525' passes and '[::1]x' fails.
                    if (hostPortPart.StartsWith("[") && hostPortPart.Contains("]"))
                    {
                        int rb = hostPortPart.IndexOf(']');
                        hostOnly = hostPortPart.Substring(0, rb + 1);
                        string afterBracket = hostPortPart.Substring(rb + 1);
                        int bracketPort;
                        if (afterBracket.Length > 0 &&
                            (!afterBracket.StartsWith(":") || !int.TryParse(afterBracket.Substring(1), out bracketPort) || bracketPort <= 0 || bracketPort > 65535))
                        {
                            return new ValidationResult
                            {
                                IsValid = false,
                                Message = "Invalid port in: " + raw
                            };
                        }
                    }
                    else
                    {
                        // Without brackets the last colon marks a port. No colon means no port,
                        // which is accepted.
                        int lastColon = hostPortPart.LastIndexOf(':');
                        if (lastColon > 0)
                        {
                            string portStr = hostPortPart.Substring(lastColon + 1);
                            int portVal;
                            // Text after the colon that is not an int, including the empty text
                            // left by a trailing colon, is reported as an invalid port.
                            if (int.TryParse(portStr, out portVal))
                            {
                                hostOnly = hostPortPart.Substring(0, lastColon);
                                if (portVal <= 0 || portVal > 65535)
                                {
                                    return new ValidationResult
                                    {
                                        IsValid = false,
                                        Message = "Invalid port in: " + raw
                                    };
                                }
                            }
                            else
                            {
                                return new ValidationResult
                                {
                                    IsValid = false,
                                    Message = "Invalid port in: " + raw
                                };
                            }
                        }
                    }

                    // The host is only required to be non-empty; it is not parsed as a name or
                    // address.
                    hostOnly = hostOnly.Trim();
                    if (hostOnly.Length == 0)
                    {
                        return new ValidationResult
                        {
                            IsValid = false,
                            Message = "Invalid host in: " + raw
                        };
                    }
                }

                return new ValidationResult { IsValid = true, Message = "Valid remotes &#10003;" };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Remotes validation error: " + ex.ToString(), "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Invalid remotes: " + ex.Message };
            }
        }

        /// <summary>
        /// Creates IPv4 subnet mask from prefix length
        /// </summary>
        private static byte[] CreateIPv4Mask(int prefix)
        {
            // Builds a 4-byte mask from prefix/8 whole bytes of 255 followed by one byte with the
            // remaining high bits set. For prefix 20 that is 2 full bytes and 4 bits; 255 shifted
            // left 4 is 4080, whose low byte 240 gives 255.255.240.0.
            byte[] mask = new byte[4];
            int octets = prefix / 8;
            int bits = prefix % 8;

            for (int i = 0; i < octets && i < 4; i++)
            {
                mask[i] = 255;
            }

            // For prefix 32, octets is 4, so this guard keeps the partial byte from writing past
            // the array. Prefix 0 leaves all zeros.
            if (octets < 4 && bits > 0)
            {
                mask[octets] = (byte)(255 << (8 - bits));
            }

            return mask;
        }

        /// <summary>
        /// Creates IPv6 subnet mask from prefix length
        /// </summary>
        private static byte[] CreateIPv6Mask(int prefix)
        {
            // Same scheme over 16 bytes: /64 gives eight 255 bytes followed by zeros. For prefix
            // 128 every byte is filled and the guard below skips the partial byte.
            byte[] mask = new byte[16];
            int octets = prefix / 8;
            int bits = prefix % 8;

            for (int i = 0; i < octets && i < 16; i++)
            {
                mask[i] = 255;
            }

            if (octets < 16 && bits > 0)
            {
                mask[octets] = (byte)(255 << (8 - bits));
            }

            return mask;
        }

        /// <summary>
        /// Validates regex pattern syntax
        /// </summary>
        /// <param name="pattern">Regex pattern string</param>
        /// <returns>Validation result with error message if invalid</returns>
        [WebMethod]
        public static ValidationResult ValidateRegexPattern(string pattern)
        {
            // Checks a pattern against the Go/RE2 limits named in its messages. It rejects
            // surrounding quotes and a set of .NET-only constructs found by substring tests, then
            // compiles the pattern with .NET Regex to catch other syntax errors. Blank input is
            // valid, and the first failing test decides the message.
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return new ValidationResult { IsValid = true, Message = "" };
            }

            try
            {
                string trimmedPattern = pattern.Trim();

                // Quotes are stripped in the generated INI. Keep clear user guidance
                // so operators understand the saved INI pattern may differ from this input.
                string strippedPattern = trimmedPattern.Trim('"');
                // Trimming quotes from both ends and comparing detects a quote at either end, so
                // "abc is rejected as well as "abc".
                if (!string.Equals(trimmedPattern, strippedPattern, StringComparison.Ordinal))
                {
                    return new ValidationResult
                    {
                        IsValid = false,
                        Message = "Do not wrap the pattern in double quotes. Quotes are stripped in the generated INI, which changes the regex. Enter the regex without quotes."
                    };
                }

                // Reject standard-regex constructs that Go/RE2 does not support, so
                // the UI warns at save time.
                if (strippedPattern.Contains("(?=") || strippedPattern.Contains("(?!") ||
                    strippedPattern.Contains("(?<=") || strippedPattern.Contains("(?<!"))
                {
                    return new ValidationResult
                    {
                        IsValid = false,
                        Message = "Go/RE2 regex does not support lookahead/lookbehind constructs (e.g. (?=...), (?!...), (?<=...), (?<!...))."
                    };
                }

                // The lookaround test above must stay before the named-group test below. '(?<='
                // and '(?<!' also contain '(?<', and testing them first is what lets any remaining
                // '(?<' be read as a named group.
                if (strippedPattern.Contains("(?>") || strippedPattern.Contains("(?(") || strippedPattern.Contains("(?#"))
                {
                    return new ValidationResult
                    {
                        IsValid = false,
                        Message = "Go/RE2 regex does not support atomic groups, conditional expressions, or inline comments."
                    };
                }

                // Named groups: C#-style (?<name>) and (?'name'). Lookbehind was already
                // handled above, so any remaining (?< is a named group.
                if (strippedPattern.Contains("(?<") || strippedPattern.Contains("(?'"))
                {
                    return new ValidationResult
                    {
                        IsValid = false,
                        Message = "Go/RE2 regex does not support named capture groups. Use plain parentheses for capturing groups."
                    };
                }

                // The first search finds a backslash followed by a nonzero digit, such as \1; the
                // second finds \k< or \k'. These are plain text searches, not a parse of the
                // pattern.
                if (System.Text.RegularExpressions.Regex.IsMatch(strippedPattern, @"\\[1-9]") ||
                    System.Text.RegularExpressions.Regex.IsMatch(strippedPattern, @"\\k[<']"))
                {
                    return new ValidationResult
                    {
                        IsValid = false,
                        Message = "Go/RE2 regex does not support backreferences (e.g. \\1, \\k<name>)."
                    };
                }

                // Matches a backslash before A, Z or z anywhere in the text.
                if (System.Text.RegularExpressions.Regex.IsMatch(strippedPattern, @"\\[AZz]"))
                {
                    return new ValidationResult
                    {
                        IsValid = false,
                        Message = "Go/RE2 regex does not support \\A/\\Z/\\z anchors. Use ^ and $ instead."
                    };
                }

                // Construction throws ArgumentException for .NET syntax errors, which the catch
                // below reports as 'Invalid regex'. The RE2-specific rejections come only from the
                // substring tests above.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(strippedPattern);
                return new ValidationResult { IsValid = true, Message = "Valid Go/RE2 regex pattern &#10003;" };
            }
            catch (ArgumentException argEx)
            {
                System.Diagnostics.Trace.WriteLine("Regex validation error: " + argEx.Message, "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Invalid regex: " + argEx.Message };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Unexpected regex validation error: " + ex.ToString(), "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Invalid regex: " + ex.Message };
            }
        }

        /// <summary>
        /// Validates file path exists
        /// </summary>
        /// <param name="path">File path to validate</param>
        /// <returns>Validation result with error message if file not found</returns>
        [WebMethod]
        public static ValidationResult ValidateFilePath(string path)
        {
            // Checks existence on the web server's file system under the application's account.
            // File.Exists returns false instead of throwing for invalid or inaccessible paths, so
            // most problems surface as 'File not found'.
            if (string.IsNullOrWhiteSpace(path))
            {
                return new ValidationResult { IsValid = true, Message = "" };  // Empty is fine (optional field)
            }

            try
            {
                if (!System.IO.File.Exists(path))
                {
                    return new ValidationResult 
                    { 
                        IsValid = false, 
                        Message = "File not found: " + path
                    };
                }

                return new ValidationResult { IsValid = true, Message = "File exists &#10003;" };
            }
            catch (System.IO.IOException ioEx)
            {
                System.Diagnostics.Trace.WriteLine("File path validation I/O error: " + ioEx.Message, "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Error checking file: " + ioEx.Message };
            }
            catch (UnauthorizedAccessException authEx)
            {
                System.Diagnostics.Trace.WriteLine("File path validation access denied: " + authEx.Message, "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Access denied: " + authEx.Message };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Unexpected file path validation error: " + ex.ToString(), "SmtpServerConfiguration");
                return new ValidationResult { IsValid = false, Message = "Error checking file: " + ex.Message };
            }
        }

        /// <summary>
        /// Validates TLS certificate and key pair
        /// </summary>
        /// <param name="certPath">Certificate file path</param>
        /// <param name="keyPath">Private key file path</param>
        /// <returns>Validation result with error message if validation fails</returns>
        [WebMethod]
        public static ValidationResult ValidateCertificateKeyPair(string certPath, string keyPath)
        {
            // There are four cases. Both paths blank is valid, and a key without a certificate is
            // invalid. A certificate alone is loaded and its validity window checked. Both
            // together go to SmtpConnectivityTester.TestCertificate.
            if (string.IsNullOrWhiteSpace(certPath) && string.IsNullOrWhiteSpace(keyPath))
            {
                return new ValidationResult { IsValid = true, Message = "" };  // Both empty is fine (optional)
            }

            try
            {
                // If only the key is provided, that's an error
                if (string.IsNullOrWhiteSpace(certPath))
                {
                    return new ValidationResult { IsValid = false, Message = "Certificate path required for validation" };
                }

                // If key is empty, just validate certificate
                if (string.IsNullOrWhiteSpace(keyPath))
                {
                    if (!System.IO.File.Exists(certPath))
                    {
                        return new ValidationResult { IsValid = false, Message = "Certificate file not found" };
                    }

                    // Try to load the certificate
                    try
                    {
                        // The file is loaded by path with no password, and any load failure is
                        // reported by the inner catch as 'Cannot load certificate'.
                        System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(certPath);
                        
                        // Check if cert is valid
                        DateTime now = DateTime.Now;
                        // NotBefore and NotAfter are compared with local DateTime.Now.
                        if (now < cert.NotBefore)
                        {
                            return new ValidationResult { IsValid = false, Message = "Certificate not yet valid (valid from " + cert.NotBefore.ToString("yyyy-MM-dd") + ")" };
                        }
                        if (now > cert.NotAfter)
                        {
                            return new ValidationResult { IsValid = false, Message = "Certificate expired on " + cert.NotAfter.ToString("yyyy-MM-dd") };
                        }

                        // Fewer than 30 days left adds a warning but keeps the result valid. The
                        // days are truncated, so 12.9 days shows as 'expires in 12 days'.
                        double daysUntilExpiry = (cert.NotAfter - now).TotalDays;
                        string expiryWarning = "";
                        if (daysUntilExpiry < 30)
                        {
                            expiryWarning = " (expires in " + ((int)daysUntilExpiry).ToString() + " days)";
                        }

                        return new ValidationResult 
                        { 
                            IsValid = true, 
                            Message = "Valid certificate &#10003; " + cert.Subject + expiryWarning
                        };
                    }
                    catch (Exception certEx)
                    {
                        return new ValidationResult { IsValid = false, Message = "Cannot load certificate: " + certEx.Message };
                    }
                }

                // Both certificate and key provided - test pair match
                MailEssentials.Configuration.Sections.SmtpConnectivityTester tester = 
                    new MailEssentials.Configuration.Sections.SmtpConnectivityTester();

                MailEssentials.Configuration.Sections.SmtpConnectivityTester.TestResult result = 
                    tester.TestCertificate(certPath, keyPath);

                if (result.Success)
                {
                    // Extract details from the result.Details
                    string subject = "";
                    string expiryDate = "";
                    
                    // Subject and expiry are cut out of the tester's Details text; the offsets 8
                    // and 12 are the lengths of 'Subject:' and 'Valid until:'. A label with no
                    // line feed after its value leaves that value empty, because IndexOf returns
                    // -1.
                    if (result.Details.Contains("Subject:"))
                    {
                        int start = result.Details.IndexOf("Subject:") + 8;
                        int end = result.Details.IndexOf("\n", start);
                        if (end > start)
                        {
                            subject = result.Details.Substring(start, end - start).Trim();
                        }
                    }

                    if (result.Details.Contains("Valid until:"))
                    {
                        int start = result.Details.IndexOf("Valid until:") + 12;
                        int end = result.Details.IndexOf("\n", start);
                        if (end > start)
                        {
                            expiryDate = result.Details.Substring(start, end - start).Trim();
                        }
                    }

                    return new ValidationResult 
                    { 
                        IsValid = true, 
                        Message = "Valid certificate-key pair &#10003; " + subject + " (expires: " + expiryDate + ")"
                    };
                }
                else
                {
                    // On failure, Details is appended when present, with its line feeds flattened
                    // to spaces so the message stays on one line.
                    return new ValidationResult 
                    { 
                        IsValid = false, 
                        Message = result.Message + 
                                 (string.IsNullOrEmpty(result.Details) 
                                     ? "" 
                                     : ": " + result.Details.Replace("\n", " "))
                    };
                }
            }
            catch (Exception ex)
            {
                return new ValidationResult { IsValid = false, Message = "Validation error: " + ex.Message };
            }
        }

        /// <summary>
        /// Validates duration format (e.g., "60s", "5m", "1h")
        /// </summary>
        /// <param name="duration">Duration string to validate</param>
        /// <returns>Validation result with error message if invalid</returns>
        [WebMethod]
        public static ValidationResult ValidateDuration(string duration)
        {
            // Accepts one number, optionally with a decimal part, followed by one unit from ns,
            // us, µs, ms, s, m or h. Combined forms like '1h30m' and signs are rejected. The value
            // is converted to seconds and must be at least 1.
            if (string.IsNullOrWhiteSpace(duration))
            {
                return new ValidationResult { IsValid = true, Message = "" };  // Empty is fine (optional)
            }

            try
            {
                string trimmed = duration.Trim();
                
                // Match patterns like "60s", "5m", "1h", "500ms", etc.
                System.Text.RegularExpressions.Match match = 
                    System.Text.RegularExpressions.Regex.Match(trimmed, @"^(\d+(?:\.\d+)?)(ns|us|µs|ms|s|m|h)$");

                if (!match.Success)
                {
                    return new ValidationResult 
                    { 
                        IsValid = false, 
                        Message = "Invalid duration format. Use: 60s, 5m, 1h, 500ms" 
                    };
                }

                // The number is parsed with the invariant culture, so '1.5' means one and a half
                // whatever the server locale. The regex already limits it to digits and at most
                // one dot.
                double value = Double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                string unit = match.Groups[2].Value;

                // Convert to seconds for validation
                double totalSeconds = 0;
                // The regex limits the unit to these cases, so totalSeconds is always set; 'us'
                // and 'µs' are the same unit.
                switch (unit)
                {
                    case "ns":
                        totalSeconds = value / 1000000000;
                        break;
                    case "us":
                    case "µs":
                        totalSeconds = value / 1000000;
                        break;
                    case "ms":
                        totalSeconds = value / 1000;
                        break;
                    case "s":
                        totalSeconds = value;
                        break;
                    case "m":
                        totalSeconds = value * 60;
                        break;
                    case "h":
                        totalSeconds = value * 3600;
                        break;
                }

                // Check if duration is reasonable (1 second minimum)
                if (totalSeconds < 1)
                {
                    // For example, '500ms' gives 0.5 seconds and fails. The message shows the
                    // computed seconds to three decimals.
                    return new ValidationResult 
                    { 
                        IsValid = false, 
                        Message = "Duration must be at least 1 second. '" + trimmed + "' = " + totalSeconds.ToString("F3") + "s"
                    };
                }

                return new ValidationResult { IsValid = true, Message = "Valid duration &#10003;" };
            }
            catch (Exception ex)
            {
                return new ValidationResult { IsValid = false, Message = "Invalid format: " + ex.Message };
            }
        }

        /// <summary>
        /// Validates listen address and port combination
        /// </summary>
        /// <param name="address">IP address string</param>
        /// <param name="port">Port number as string</param>
        /// <returns>Validation result with error message if invalid</returns>
        [WebMethod]
        public static ValidationResult ValidateListenAddress(string address, string port)
        {
            // Checks one address and one port supplied separately, unlike ValidateConfiguration,
            // which splits combined address:port entries itself. The result starts valid, and each
            // failure path flips it and returns.
            ValidationResult result = new ValidationResult { IsValid = true, Message = "" };

            // Validate IP address
            if (string.IsNullOrWhiteSpace(address))
            {
                result.IsValid = false;
                result.Message = "Address is required";
                return result;
            }

            IPAddress ipAddress;
            // Brackets are trimmed so '[::1]' is accepted as IPv6; host names fail.
            if (!IPAddress.TryParse(address.Trim('[', ']'), out ipAddress))
            {
                result.IsValid = false;
                result.Message = "Invalid IP address format";
                return result;
            }

            // Validate port
            if (string.IsNullOrWhiteSpace(port))
            {
                result.IsValid = false;
                result.Message = "Port is required";
                return result;
            }

            int portNum;
            if (!int.TryParse(port, out portNum) || portNum < 1 || portNum > 65535)
            {
                result.IsValid = false;
                result.Message = "Port must be between 1 and 65535";
                return result;
            }

            result.Message = "Valid address &#10003;";
            return result;
        }

        /// <summary>
        /// Validates numeric field within min/max range
        /// </summary>
        /// <param name="value">Value string to validate</param>
        /// <param name="min">Minimum allowed value</param>
        /// <param name="max">Maximum allowed value</param>
        /// <returns>Validation result with error message if out of range</returns>
        [WebMethod]
        public static ValidationResult ValidateNumericRange(string value, int min, int max)
        {
            // Blank input counts as valid, and bounds are inclusive. int.Parse accepts a sign and
            // surrounding spaces, so '-5' parses and then fails the range. Decimals, letters and
            // values beyond int all throw and give 'Must be a valid number'.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new ValidationResult { IsValid = true, Message = "" }; // Empty is valid
            }

            try
            {
                int numValue = int.Parse(value);
                if (numValue < min || numValue > max)
                {
                    return new ValidationResult 
                    { 
                        IsValid = false, 
                        Message = "Value must be between " + min + " and " + max 
                    };
                }

                return new ValidationResult { IsValid = true, Message = "Valid &#10003;" };
            }
            catch (Exception)
            {
                return new ValidationResult 
                { 
                    IsValid = false, 
                    Message = "Must be a valid number" 
                };
            }
        }

        /// <summary>
        /// Result of validation operation
        /// </summary>
        public class ValidationResult
        {
            /// <summary>
            /// Gets or sets whether the validation passed
            /// </summary>
            public bool IsValid { get; set; }

            /// <summary>
            /// Gets or sets the message to display to the user
            /// </summary>
            public string Message { get; set; }
        }

        #endregion
    }
}
