/*
 * Imports SMTP relay settings from an INI file on the server. It checks that the path exists, asks
 * the remoting helper for a per-key preview under the chosen merge strategy, and runs the import
 * only when the last preview showed no invalid entries. On the first GET it fills in the default
 * INI path, validates it and loads the preview; changing the strategy or pressing Validate loads
 * the preview again. LoadPreview caches the preview table and the invalid-entry count in
 * ViewState, and btnImport_Click reads that count before it calls ImportSmtpConfigFromIni. After a
 * successful import a script reloads the opener window and closes this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public partial class SmtpImportDialog : System.Web.UI.Page
    {
        /// <summary>
        /// Fetched again in Page_Load on every request, before the button and grid handlers of that
        /// request use it.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        protected void Page_Load(object sender, EventArgs e)
        {
            try {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();

                // Check if using LANDETRO MEC SMTP
                if (!_remotingHelper.IsUsingGFIMESMTP())
                {
                    // Passing true ends the response by throwing ThreadAbortException, which the
                    // empty catch below lets through without logging or an error message.
                    Response.Redirect("general.aspx", true);
                    return;
                }

                if (!IsPostBack)
                {
                    LoadIniPath();
                    LoadPreview();
                }
            }
            catch (System.Threading.ThreadAbortException) {
            }
            catch (Exception ex) {
                // The full exception text, stack trace included, goes to the log, while the user
                // sees only the condensed message from FormatBaseExceptionMessage.
                MasterClass.LogError("SmtpImportDialog.Page_Load failed: " + ex, "SmtpConfig");
                ShowError("Failed to initialize: " + FormatBaseExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Gets the preview DataTable from ViewState
        /// </summary>
        private DataTable GetPreviewDataTable()
        {
            if (ViewState["PreviewData"] != null)
            {
                return (DataTable)ViewState["PreviewData"];
            }
            return new DataTable();
        }

        /// <summary>
        /// Rebinds preview grid data
        /// </summary>
        protected void grdPreview_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            grdPreview.DataSource = GetPreviewDataTable();
        }

        /// <summary>
        /// Loads default INI path
        /// </summary>
        private void LoadIniPath()
        {
            try {
                string defaultPath = _remotingHelper.GetDefaultSmtpIniPath();
                txtIniPath.Text = defaultPath;
                // Validation follows right away, so the import button's enabled state matches the
                // path just filled in.
                ValidateIniPath();
            }
            catch (Exception ex) {
                MasterClass.LogError("SmtpImportDialog.LoadIniPath failed: " + ex, "SmtpConfig");
                ShowError("Failed to load INI path: " + FormatBaseExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Validates that the INI file exists
        /// </summary>
        private void ValidateIniPath()
        {
            try
            {
                string path = txtIniPath.Text.Trim();
                // An empty path clears the status and disables import without touching the file
                // system.
                if (string.IsNullOrEmpty(path))
                {
                    lblIniStatus.Text = "";
                    btnImport.Enabled = false;
                    return;
                }

                // File.Exists runs on the web server, so the path must be reachable by the server
                // process; for invalid or inaccessible paths it returns false instead of throwing.
                bool exists = File.Exists(path);
                if (exists)
                {
                    // The status is an HTML check-mark entity, which the label renders as markup.
                    lblIniStatus.Text = "&#10003; File found";
                    lblIniStatus.ForeColor = System.Drawing.Color.Green;
                    btnImport.Enabled = true;
                }
                else
                {
                    lblIniStatus.Text = "&#10007; File not found";
                    lblIniStatus.ForeColor = System.Drawing.Color.Red;
                    btnImport.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                lblIniStatus.Text = "&#10007; Error: " + ex.Message;
                lblIniStatus.ForeColor = System.Drawing.Color.Red;
                btnImport.Enabled = false;
            }
        }

        protected void btnValidate_Click(object sender, EventArgs e)
        {
            ValidateIniPath();
            // The preview is refreshed only when validation enabled the import button, that is,
            // when the file exists.
            if (btnImport.Enabled)
            {
                LoadPreview();
            }
        }

        /// <summary>
        /// Loads preview of what will change
        /// </summary>
        private void LoadPreview()
        {
            try
            {
                string iniPath = txtIniPath.Text;
                string strategy = rblStrategy.SelectedValue;

                // Call server to get preview
                List<Hashtable> preview = _remotingHelper.PreviewSmtpImport(iniPath, strategy);

                // Convert to DataTable
                if (preview != null && preview.Count > 0)
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Key", typeof(string));
                    dt.Columns.Add("CurrentValue", typeof(string));
                    dt.Columns.Add("NewValue", typeof(string));
                    dt.Columns.Add("Action", typeof(string));
                    dt.Columns.Add("ValidationStatus", typeof(string));
                    dt.Columns.Add("ValidationMessage", typeof(string));

                    int validCount = 0;
                    int invalidCount = 0;

                    foreach (Hashtable item in preview)
                    {
                        DataRow row = dt.NewRow();
                        row["Key"] = item["Key"] ?? "";
                        row["CurrentValue"] = item["CurrentValue"] ?? "(none)";
                        row["NewValue"] = item["FinalValue"] ?? "(none)";
                        row["Action"] = item["Action"] ?? "";
                        // A missing validation status counts as valid; a status holding neither
                        // the check nor the cross entity adds to neither count.
                        string status = item["ValidationStatus"] != null ? item["ValidationStatus"].ToString() : "&#10003; Valid";
                        string msg = item["ValidationMessage"] != null ? item["ValidationMessage"].ToString() : "";
                        row["ValidationStatus"] = status;
                        row["ValidationMessage"] = msg;

                        if (status.Contains("&#10003;")) validCount++;
                        else if (status.Contains("&#10007;")) invalidCount++;

                        dt.Rows.Add(row);
                    }

                    // The cached table serves grdPreview_NeedDataSource on later rebinds.
                    ViewState["PreviewData"] = dt;
                    grdPreview.DataSource = dt;
                    grdPreview.DataBind();

                    // Calculate summary
                    int addCount = 0, replaceCount = 0, deleteCount = 0, unchangedCount = 0, skippedCount = 0, otherCount = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        // Several action labels map to one bucket, and any unlisted label counts
                        // as other; for example actions Add, Add New, Replace and Rename give 2 to
                        // add, 1 to replace and 1 other.
                        switch ((row["Action"] ?? "").ToString())
                        {
                            case "Add":
                            case "Add New": addCount++; break;
                            case "Update":
                            case "Replace": replaceCount++; break;
                            case "Delete": deleteCount++; break;
                            case "No Change":
                            case "Keep Current": unchangedCount++; break;
                            case "Skip (Exists)": skippedCount++; break;
                            default: otherCount++; break;
                        }
                    }

                    // Placeholder 6 puts the other count right after skipped, and only when it is
                    // above zero; placeholders 5 and 7 hold the valid and invalid counts. With 2
                    // adds, 1 replace, 1 other, 4 valid and 0 invalid, the text reads Summary: 2
                    // to add, 1 to replace, 0 to delete, 0 unchanged, 0 skipped, 1 other |
                    // Validation: 4 valid, 0 invalid.
                    lblPreviewSummary.Text = string.Format(
                        "Summary: {0} to add, {1} to replace, {2} to delete, {3} unchanged, {4} skipped{6} | Validation: {5} valid, {7} invalid",
                        addCount, replaceCount, deleteCount, unchangedCount, skippedCount, validCount,
                        otherCount > 0 ? string.Format(", {0} other", otherCount) : "",
                        invalidCount);

                    // Store invalid count for validation
                    ViewState["InvalidCount"] = invalidCount;

                    // Show warning if there are invalid entries
                    if (invalidCount > 0)
                    {
                        // This only warns; btnImport_Click is what blocks the import, through the
                        // count stored above.
                        ShowError(string.Format("Cannot import: {0} setting(s) have validation errors. Please fix the INI file before importing.", invalidCount));
                    }
                    else
                    {
                        lblMessage.Visible = false;
                    }
                }
                else
                {
                    // An empty preview resets the invalid count to 0, so a later import is not
                    // blocked by errors from an earlier preview.
                    ViewState["PreviewData"] = null;
                    ViewState["InvalidCount"] = 0;
                    grdPreview.DataSource = GetPreviewDataTable();
                    grdPreview.DataBind();
                    lblMessage.Visible = false;
                    lblPreviewSummary.Text = "No changes to preview.";
                }

                // Called after both preview branches so the help text follows the selected
                // strategy.
                UpdateStrategyHelp();
            }
            catch (Exception ex)
            {
                MasterClass.LogError("SmtpImportDialog.LoadPreview failed: " + ex, "SmtpConfig");
                ShowError("Failed to load preview: " + FormatBaseExceptionMessage(ex));
            }
        }
        /// <summary>
        /// Reduces an exception to the message of its innermost cause. For file-not-found,
        /// file-load and bad-image-format errors it adds the file name when one is set.
        /// </summary>
        private static string FormatBaseExceptionMessage(Exception ex) {
            if (ex == null) return string.Empty;
            Exception baseEx = ex.GetBaseException() ?? ex;

            FileNotFoundException fnf = baseEx as FileNotFoundException;
            if (fnf != null)
                return string.IsNullOrWhiteSpace(fnf.FileName) ? fnf.Message : (fnf.Message + " (FileName: " + fnf.FileName + ")");

            FileLoadException fle = baseEx as FileLoadException;
            if (fle != null)
                return string.IsNullOrWhiteSpace(fle.FileName) ? fle.Message : (fle.Message + " (FileName: " + fle.FileName + ")");

            BadImageFormatException bmf = baseEx as BadImageFormatException;
            if (bmf != null)
                return string.IsNullOrWhiteSpace(bmf.FileName) ? bmf.Message : (bmf.Message + " (FileName: " + bmf.FileName + ")");

            System.Reflection.TargetInvocationException tie = baseEx as System.Reflection.TargetInvocationException;
            if (tie != null && tie.InnerException != null)
                return tie.InnerException.Message;

            return baseEx.Message;
        }

        private void UpdateStrategyHelp()
        {
            string help = "";
            // An unrecognized or empty selection leaves the help text blank.
            switch (rblStrategy.SelectedValue)
            {
                case "ReplaceAll":
                    help = "<strong>Replace All:</strong> All current settings will be replaced with values from the INI file. Settings not in the INI will be deleted.";
                    break;
                case "MergeIniPriority":
                    help = "<strong>Merge (INI Priority):</strong> Settings from the INI file will override current values. Settings only in the database will be kept.";
                    break;
                case "MergeDatabasePriority":
                    help = "<strong>Merge (Database Priority):</strong> Current database values will be kept. Only missing settings will be added from the INI file.";
                    break;
                case "ImportMissingOnly":
                    help = "<strong>Import Missing Only:</strong> Only settings that don't exist in the database will be imported from the INI file.";
                    break;
            }
            // InnerHtml is used so that the strong tags in the help text render.
            divStrategyHelp.InnerHtml = help;
        }

        protected void rblStrategy_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadPreview();
        }

        protected void btnImport_Click(object sender, EventArgs e)
        {
            try
            {
                // Check for validation errors before importing
                int invalidCount = ViewState["InvalidCount"] != null ? Convert.ToInt32(ViewState["InvalidCount"]) : 0;
                if (invalidCount > 0)
                {
                    // Show error and prevent import
                    string message = string.Format(
                        "alert('Cannot import configuration.\\n\\n' + " +
                        "'The INI file contains {0} invalid entry(ies).\\n\\n' + " +
                        "'Please correct the validation errors shown in the preview and try again.');",
                        invalidCount
                    );
                    // The alert runs as a startup script when the page comes back, and the return
                    // skips the import call.
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "ValidationError", message, true);
                    return;
                }

                string iniPath = txtIniPath.Text.Trim();
                string strategy = rblStrategy.SelectedValue;

                // Call server to import
                Hashtable result = _remotingHelper.ImportSmtpConfigFromIni(iniPath, strategy);

                if (result != null && result.ContainsKey("Success") && (bool)result["Success"])
                {
                    // Show success and close dialog
                    int imported = result.ContainsKey("KeysImported") ? Convert.ToInt32(result["KeysImported"]) : 0;
                    int updated = result.ContainsKey("KeysUpdated") ? Convert.ToInt32(result["KeysUpdated"]) : 0;
                    // The reported total adds new and updated keys; a missing counter counts as 0.
                    int total = imported + updated;

                    // The script uses window.opener: it reloads the opening window so that window
                    // shows the imported values, then closes this one.
                    string message = string.Format(
                        "alert('Successfully imported {0} settings!'); " +
                        "window.opener.location.reload(); " +
                        "window.close();",
                        total
                    );
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "CloseDialog", message, true);
                }
                else
                {
                    // The failure text comes from the result's Error entry, while the rollback
                    // call in the history dialog reads Message instead.
                    string error = result != null && result.ContainsKey("Error") ? result["Error"].ToString() : "Unknown error";
                    ShowError("Import failed: " + error);
                }
            }
            catch (Exception ex)
            {
                ShowError("Import failed: " + ex.Message);
            }
        }

        private void ShowError(string message)
        {
            lblMessage.Text = message;
            lblMessage.Visible = true;
        }

        /// <summary>
        /// Same relative-only URL check as the other dialogs, applied to the returnUrl query value.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || char.IsWhiteSpace(url[0]) || url.StartsWith("//"))
                return false;
            foreach (char c in url)
            {
                if (c == '\\' || char.IsControl(c))
                    return false;
            }
            Uri uri;
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // The return URL is used only when IsLocalUrl accepts it; otherwise the dialog goes to
            // SmtpServerConfiguration.aspx.
            string returnUrl = Request.QueryString["returnUrl"];
            if (!string.IsNullOrEmpty(returnUrl) && IsLocalUrl(returnUrl))
            {
                Response.Redirect(returnUrl, false);
            }
            else
            {
                Response.Redirect("SmtpServerConfiguration.aspx", false);
            }
        }
    }
}
