/*
 * Dialog that lists SMTP configuration snapshots from the remoting helper and lets the user
 * preview, restore or delete one, each identified by its date string. On every request the
 * snapshot list is reloaded into the grid and stored in view state. Grid commands then use a row
 * index from the link button to pick a Hashtable from that stored list. Restore takes two steps:
 * the chosen date is kept in view state while a confirmation panel shows, and the confirm button
 * reads it back. All messages go through one label as HTML-encoded text inside a styled div.
 */
using System;
using System.Web;
using System.Web.UI;
using Telerik.Web.UI;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class SmtpSnapshotsDialog : System.Web.UI.Page
    {
        /// <summary>
        /// Assigned at the start of Page_Load on every request.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        protected RadScriptManager RadScriptManager1;
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.Label lblSnapshotCount;
        protected RadGrid grdSnapshots;
        protected System.Web.UI.WebControls.Literal litSnapshots;
        protected System.Web.UI.WebControls.Repeater rptSnapshots;
        protected System.Web.UI.WebControls.Panel pnlRestoreConfirm;
        protected System.Web.UI.WebControls.Label lblRestoreSnapshotDate;
        protected System.Web.UI.WebControls.Button btnConfirmRestore;
        protected System.Web.UI.WebControls.Button btnCancelRestore;
        protected System.Web.UI.WebControls.Panel pnlPreview;
        protected System.Web.UI.WebControls.Label lblPreviewDate;
        protected RadGrid grdPreview;
        protected System.Web.UI.WebControls.Button btnClosePreview;
        protected System.Web.UI.WebControls.Button btnClose;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Any exception from getting the helper is shown in the message label instead of
                // propagating.
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
                
                // Both branches load the snapshots, so the grid and the view-state list are
                // refreshed on every request, postbacks included.
                if (!IsPostBack)
                {
                    LoadSnapshots();
                }
                else
                {
                    LoadSnapshots();
                }
            }
            catch (Exception ex)
            {
                ShowError("Failed to initialize: " + ex.Message);
            }
        }

        private void LoadSnapshots()
        {
            try
            {
                // The returned list serves both as the grid's data source and, through view state,
                // as the lookup for row commands, so the two share the same order.
                var snapshots = _remotingHelper.GetSmtpConfigSnapshots(50);
                
                if (snapshots != null && snapshots.Count > 0)
                {
                    // grdSnapshots_ItemCommand reads this back with an as-cast to List<Hashtable>,
                    // so a list of any other type comes back as null there and is reported as
                    // empty.
                    ViewState["Snapshots"] = snapshots;  // Save to ViewState
                    grdSnapshots.DataSource = snapshots;
                    grdSnapshots.DataBind();
                    lblSnapshotCount.Text = string.Format("Found {0} snapshot(s)", snapshots.Count);
                }
                else
                {
                    // Clearing makes later row commands report an empty list instead of acting on
                    // stale rows.
                    ViewState["Snapshots"] = null;  // Clear from ViewState
                    grdSnapshots.DataSource = null;
                    grdSnapshots.DataBind();
                    lblSnapshotCount.Text = "No snapshots available yet.";
                }
            }
            catch (Exception ex)
            {
                // FormatMessage encodes this text and turns each newline into a line break, so the
                // stack trace shows on separate lines.
                ShowError("Failed to load snapshots: " + ex.Message + "\n" + ex.StackTrace);
                lblSnapshotCount.Text = "Error loading snapshots.";
            }
        }

        protected void grdSnapshots_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = e.Item as GridDataItem;
            }
        }

        protected void grdSnapshots_ItemCommand(object sender, GridCommandEventArgs e)
        {
            try
            {
                // Only commands raised by a LinkButton with a non-empty CommandArgument are
                // handled, and all others are ignored without a message.
                var linkButton = e.CommandSource as System.Web.UI.WebControls.LinkButton;
                
                if (linkButton != null && !string.IsNullOrEmpty(linkButton.CommandArgument))
                {
                    // int.Parse throws on a non-numeric argument, and the catch below reports it.
                    int rowIndex = int.Parse(linkButton.CommandArgument);
                    
                    // Get snapshots from ViewState
                    var snapshots = ViewState["Snapshots"] as System.Collections.Generic.List<System.Collections.Hashtable>;
                    
                    // A missing or empty view-state list means no row can be resolved.
                    if (snapshots == null || snapshots.Count == 0)
                    {
                        ShowError("Snapshots list is empty. Please reload the page.");
                        return;
                    }
                    
                    // The index must fall in 0 to Count minus 1, so with 3 snapshots an index of 3
                    // is rejected.
                    if (rowIndex < 0 || rowIndex >= snapshots.Count)
                    {
                        ShowError(string.Format("Invalid index {0}. Snapshots count: {1}", rowIndex, snapshots.Count));
                        return;
                    }
                    
                    var snapshotObj = snapshots[rowIndex];
                    
                    // Collect all keys for the error message
                    var allKeys = new System.Text.StringBuilder();
                    // All key and value pairs are collected first so the error below can show what
                    // the row actually held.
                    foreach (var key in snapshotObj.Keys)
                    {
                        allKeys.AppendFormat("{0}={1}; ", key, snapshotObj[key]);
                    }
                    
                    // Try to find SnapshotDate
                    string snapshotDate = null;
                    // The date is looked up under three key spellings in this order, and the first
                    // match wins. A key that is present but holds null throws at ToString and ends
                    // in the catch.
                    if (snapshotObj.ContainsKey("SnapshotDate"))
                    {
                        snapshotDate = snapshotObj["SnapshotDate"].ToString();
                    }
                    else if (snapshotObj.ContainsKey("snapshotdate"))
                    {
                        snapshotDate = snapshotObj["snapshotdate"].ToString();
                    }
                    else if (snapshotObj.ContainsKey("changed_date"))
                    {
                        snapshotDate = snapshotObj["changed_date"].ToString();
                    }
                    
                    if (string.IsNullOrEmpty(snapshotDate))
                    {
                        ShowError("SnapshotDate not found. Available keys: " + allKeys.ToString());
                        return;
                    }
                    
                    // Unrecognised command names fall through with no effect.
                    if (e.CommandName == "Preview")
                    {
                        ShowPreview(snapshotDate);
                    }
                    else if (e.CommandName == "Restore")
                    {
                        ShowRestoreConfirmation(snapshotDate);
                    }
                    else if (e.CommandName == "Delete")
                    {
                        DeleteSnapshot(snapshotDate);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error: " + ex.Message + "\nStack: " + ex.StackTrace);
            }
        }

        protected void rptSnapshots_ItemCommand(object source, System.Web.UI.WebControls.RepeaterCommandEventArgs e)
        {
            try
            {
                // The repeater passes the date itself as the command argument, so no index lookup
                // is needed; a null argument throws and is reported.
                string snapshotDate = e.CommandArgument.ToString();
                
                if (e.CommandName == "Preview")
                {
                    ShowPreview(snapshotDate);
                }
                else if (e.CommandName == "Restore")
                {
                    ShowRestoreConfirmation(snapshotDate);
                }
                else if (e.CommandName == "Delete")
                {
                    DeleteSnapshot(snapshotDate);
                }
            }
            catch (Exception ex)
            {
                ShowError("Command failed: " + ex.Message);
            }
        }

        private void ShowPreview(string snapshotDate)
        {
            try
            {
                // A null or empty preview counts as no differences and shows a success message
                // instead of the panel.
                var preview = _remotingHelper.PreviewSnapshotRestore(snapshotDate);
                
                if (preview != null && preview.Count > 0)
                {
                    // Each change Hashtable is copied into a four-column table; a missing key
                    // reads as null from the Hashtable and becomes an empty string through ??.
                    var dataTable = new System.Data.DataTable();
                    dataTable.Columns.Add("Key", typeof(string));
                    dataTable.Columns.Add("CurrentValue", typeof(string));
                    dataTable.Columns.Add("SnapshotValue", typeof(string));
                    dataTable.Columns.Add("Action", typeof(string));
                    
                    foreach (var change in preview)
                    {
                        var row = dataTable.NewRow();
                        row["Key"] = change["Key"] ?? "";
                        row["CurrentValue"] = change["CurrentValue"] ?? "";
                        row["SnapshotValue"] = change["SnapshotValue"] ?? "";
                        row["Action"] = change["Action"] ?? "";
                        dataTable.Rows.Add(row);
                    }
                    
                    grdPreview.DataSource = dataTable;
                    grdPreview.Rebind();
                    // The date is HTML-encoded because the label renders its text as markup.
                    lblPreviewDate.Text = HttpUtility.HtmlEncode(snapshotDate);
                    pnlPreview.Visible = true;
                }
                else
                {
                    ShowSuccess("No changes - current configuration matches this snapshot");
                }
            }
            catch (Exception ex)
            {
                ShowError("Failed to preview: " + ex.Message);
            }
        }

        private void ShowRestoreConfirmation(string snapshotDate)
        {
            lblRestoreSnapshotDate.Text = HttpUtility.HtmlEncode(snapshotDate);
            // Kept in view state so the confirm click, which is a separate postback, knows which
            // snapshot to restore.
            ViewState["RestoreSnapshotDate"] = snapshotDate;
            pnlRestoreConfirm.Visible = true;
            // Showing the confirmation hides the preview, so only one panel is visible at a time.
            pnlPreview.Visible = false;
        }

        protected void btnConfirmRestore_Click(object sender, EventArgs e)
        {
            try
            {
                // If no confirmation was shown first, the view-state entry is null and this
                // throws; the catch reports it as a failed restore.
                string snapshotDate = ViewState["RestoreSnapshotDate"].ToString();
                // Falls back to the process account name when no user name is available from the
                // request.
                string currentUser = Context.User?.Identity?.Name ?? Environment.UserName;
                
                var result = _remotingHelper.RestoreFromSnapshot(snapshotDate, currentUser);
                
                // Success requires a Success key whose value is a bool true, and a value of any
                // other type throws at the cast.
                if (result != null && result.ContainsKey("Success") && (bool)result["Success"])
                {
                    string message = result["Message"].ToString();
                    // A missing BackupDate leaves the message ending in the words created at with
                    // nothing after them.
                    string backupDate = result.ContainsKey("BackupDate") ? result["BackupDate"].ToString() : "";
                    
                    ShowSuccess(string.Format("{0}. Automatic backup created at {1}", message, backupDate));
                    pnlRestoreConfirm.Visible = false;
                    // Reloads so the list reflects the state after the restore.
                    LoadSnapshots();

                    // Tell the user the next steps and reload the opener window, if any.
                    string notice = "Snapshot restored successfully.\n\nNext steps:\n" +
                                    "1) Go back to the SMTP Server Configuration page\n" +
                                    "2) Click 'Save' to apply and regenerate smtprelay.ini\n" +
                                    "3) Restart the LANDETRO MailEssentials Attendant service(s)";
                    // The notice is escaped for a single-quoted JavaScript string before going
                    // into alert(), and the script then reloads the window that opened this
                    // dialog, if there is one.
                    string script = "alert('" + EscapeJsString(notice) + "'); " +
                                    "if(window.opener){ window.opener.location.reload(); }";
                    // Registered under the key RestoreSuccess with script tags added, so it runs
                    // once the page loads in the browser.
                    ScriptManager.RegisterStartupScript(this, GetType(), "RestoreSuccess", script, true);
                }
                else
                {
                    // The helper's Message is used when present, and a generic text otherwise.
                    string errorMsg = result != null && result.ContainsKey("Message") ? result["Message"].ToString() : "Unknown error";
                    ShowError("Restore failed: " + errorMsg);
                }
            }
            catch (Exception ex)
            {
                ShowError("Restore failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Backslashes are doubled first so the ones added before quotes are not doubled again.
        /// Carriage returns are dropped and each newline becomes a backslash followed by n. For
        /// example, a'b followed by a newline becomes a\'b\n with literal backslashes.
        /// </summary>
        private static string EscapeJsString(string s)
        {
            if (s == null) return string.Empty;
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n");
        }

        protected void btnCancelRestore_Click(object sender, EventArgs e)
        {
            pnlRestoreConfirm.Visible = false;
        }

        protected void btnClosePreview_Click(object sender, EventArgs e)
        {
            pnlPreview.Visible = false;
        }

        private void DeleteSnapshot(string snapshotDate)
        {
            try
            {
                // The list is reloaded only after a successful delete, and on failure the old grid
                // stays.
                _remotingHelper.DeleteSmtpConfigSnapshot(snapshotDate);
                ShowSuccess("Snapshot deleted successfully");
                LoadSnapshots();
            }
            catch (Exception ex)
            {
                ShowError("Failed to delete snapshot: " + ex.Message);
            }
        }

        private void ShowError(string message)
        {
            // Both message helpers write the same label, so a later message in the same request
            // replaces an earlier one.
            lblMessage.Text = string.Format("<div class='error-box'>{0}</div>", FormatMessage(message));
            lblMessage.Visible = true;
        }

        private void ShowSuccess(string message)
        {
            lblMessage.Text = string.Format("<div class='success-box'>{0}</div>", FormatMessage(message));
            lblMessage.Visible = true;
        }

        private static string FormatMessage(string message)
        {
            // Encoding happens before the newline replacement so the inserted br tags stay markup,
            // and a null message gives an empty string.
            return (HttpUtility.HtmlEncode(message) ?? string.Empty).Replace("\n", "<br/>");
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return false;
            foreach (char c in url)
            {
                if (char.IsControl(c)) return false;
            }
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\")) return false;
            Uri uri;
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }

        protected void btnClose_Click(object sender, EventArgs e)
        {
            // Redirect back to provided local returnUrl, else fallback to known page
            string returnUrl = Request.QueryString["returnUrl"];
            if (IsLocalUrl(returnUrl))
            {
                // Passing false avoids ending the response, and with it the thread abort that
                // ending would raise, so the return is what stops the method.
                Response.Redirect(returnUrl, false);
                return;
            }
            // Without an acceptable returnUrl, the dialog goes to SmtpHistoryDialog.aspx.
            Response.Redirect("SmtpHistoryDialog.aspx", false);
        }
    }
}
