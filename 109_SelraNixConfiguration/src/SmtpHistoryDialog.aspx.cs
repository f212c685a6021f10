/*
 * Lists SMTP configuration change history in a Telerik grid with field, user and change-type
 * filters, previews or rolls back single history entries, and creates configuration snapshots. The
 * grid loads lazily: on the first request NeedDataSource finds no cached table and calls
 * LoadHistory, which queries the remoting helper and caches the result in ViewState. Later rebinds
 * reuse that cache until a filter button clears it. A Rollback grid command stores the entry ID in
 * ViewState and shows a confirmation panel, whose confirm button reads the ID back in a later
 * postback and calls RollbackSmtpConfigField. Preview only compares the entry's old value with the
 * live config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public partial class SmtpHistoryDialog : System.Web.UI.Page
    {
        /// <summary>
        /// Set at the start of Page_Load on every request, before any grid or button handler in
        /// that request uses it.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
                
                if (!_remotingHelper.IsUsingGFIMESMTP())
                {
                    Response.Redirect("general.aspx", true);
                    return;
                }

                if (!IsPostBack)
                {
                    // The filter list is built once per visit; ViewState keeps its items and
                    // selection across postbacks.
                    PopulateFieldFilter();
                }
            }
            catch (Exception ex)
            {
                ShowError("Failed to initialize: " + ex.Message);
            }
        }

        /// <summary>
        /// Populates the field filter dropdown with all available SMTP settings
        /// </summary>
        private void PopulateFieldFilter()
        {
            // Fixed set of keys offered as filters; the dropdown shows them sorted, after an All
            // Settings entry.
            List<string> smtpFields = new List<string>
            {
                "logfile", "log_format", "log_level", "hostname", "welcome_msg",
                "listen", "allowed_nets", "AllowedNetworks", "local_cert", "local_key", "local_forcetls",
                "read_timeout", "write_timeout", "data_timeout", "max_connections", "max_message_size",
                "max_recipients", "allowed_users", "allowed_sender", "strict_sender", "allowed_recipients",
                "remotes", "mail_path", "command", "webhook_url", "webhook_secret", "webhook_timeout"
            };

            ddlFilterField.Items.Clear();
            // The empty value of this first entry is what LoadHistory treats as no key filter, and
            // btnClearFilter_Click selects it through index 0.
            ddlFilterField.Items.Add(new System.Web.UI.WebControls.ListItem("All Settings", ""));
            
            foreach (string field in System.Linq.Enumerable.OrderBy(smtpFields, f => f))
            {
                ddlFilterField.Items.Add(new System.Web.UI.WebControls.ListItem(field, field));
            }
        }

        /// <summary>
        /// Loads configuration history from database
        /// </summary>
        private void LoadHistory()
        {
            try
            {
                // Both query paths ask for at most 100 entries, and the in-memory filters below
                // can only narrow that further.
                int limit = 100;
                string uid = null;
                string iid = null;
                string key = ddlFilterField.SelectedValue;
                // Empty selections and blank text become null, so the checks and the server call
                // below treat them as unset filters.
                if (string.IsNullOrEmpty(key)) key = null;
                
                string user = txtFilterUser.Text.Trim();
                if (string.IsNullOrEmpty(user)) user = null;
                
                string changeType = ddlChangeType.SelectedValue;
                if (string.IsNullOrEmpty(changeType)) changeType = null;

                // Get filtered history
                List<Hashtable> historyList;
                
                // If filtering by key, use the specific method
                if (!string.IsNullOrEmpty(key))
                {
                    // The per-key call takes no user or change-type filter, so those two are
                    // applied in memory to the returned entries.
                    historyList = _remotingHelper.GetSmtpConfigHistoryForKey(key, limit);
                    
                    // Apply additional filters if specified
                    if (!string.IsNullOrEmpty(user) || !string.IsNullOrEmpty(changeType))
                    {
                        // User matching is an ordinal, case-sensitive substring test on
                        // ModifiedBy, while change type must match exactly; for example the filter
                        // adm matches an entry by admin but not one by Admin.
                        historyList = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(historyList, h =>
                            (string.IsNullOrEmpty(user) || ((h["ModifiedBy"] != null ? h["ModifiedBy"].ToString() : "")).Contains(user)) &&
                            (string.IsNullOrEmpty(changeType) || ((h["ChangeType"] != null ? h["ChangeType"].ToString() : "")) == changeType)));
                    }
                }
                else
                {
                    // Get all history with filter
                    historyList = _remotingHelper.GetSmtpConfigHistory(limit, uid, iid, user, changeType);
                }

                // Convert to DataTable for Telerik Grid
                DataTable dt = new DataTable();
                dt.Columns.Add("HistoryId", typeof(int));
                dt.Columns.Add("ConfigKey", typeof(string));
                dt.Columns.Add("OldValue", typeof(string));
                dt.Columns.Add("NewValue", typeof(string));
                dt.Columns.Add("ChangeType", typeof(string));
                dt.Columns.Add("ModifiedDate", typeof(DateTime));
                dt.Columns.Add("ModifiedBy", typeof(string));

                if (historyList != null && historyList.Count > 0)
                {
                    foreach (Hashtable entry in historyList)
                    {
                        DataRow row = dt.NewRow();
                        // Missing values get defaults so every column is filled: ID 0, an empty
                        // key and change type, and (none) for absent old or new values.
                        row["HistoryId"] = entry["HistoryId"] ?? 0;
                        row["ConfigKey"] = entry["ConfigKey"] ?? "";
                        row["OldValue"] = entry["OldValue"] ?? "(none)";
                        row["NewValue"] = entry["NewValue"] ?? "(none)";
                        row["ChangeType"] = entry["ChangeType"] ?? "";
                        
                        // Handle date conversion - ModifiedDate might be DateTime or string
                        if (entry.ContainsKey("ModifiedDate") && entry["ModifiedDate"] != null)
                        {
                            // Convert.ToDateTime accepts both a DateTime and a parseable date
                            // string; an unparseable string throws, which sends the whole load to
                            // the catch block.
                            row["ModifiedDate"] = Convert.ToDateTime(entry["ModifiedDate"]);
                        }
                        else
                        {
                            // An absent date is stored as DateTime.MinValue, not DBNull.
                            row["ModifiedDate"] = DateTime.MinValue;
                        }
                        
                        row["ModifiedBy"] = entry["ModifiedBy"] ?? "";
                        dt.Rows.Add(row);
                    }
                }

                // Caching the table here lets the Rebind that callers issue next, and later paging
                // postbacks, be served by NeedDataSource without another server call.
                ViewState["HistoryData"] = dt;
                grdHistory.DataSource = dt;
                lblHistorySummary.Text = string.Format("Showing {0} history entries", dt.Rows.Count);
            }
            catch (Exception ex)
            {
                ShowError("Failed to load history: " + ex.Message);
                // On failure an empty table is cached, so NeedDataSource does not repeat the
                // failing query on each rebind until a filter button clears the cache.
                DataTable dt = new DataTable();
                ViewState["HistoryData"] = dt;
                grdHistory.DataSource = dt;
            }
        }

        protected void grdHistory_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            // Any cached table, even an empty one, skips the query; only a null cache triggers
            // LoadHistory.
            if (ViewState["HistoryData"] != null)
            {
                grdHistory.DataSource = (DataTable)ViewState["HistoryData"];
                return;
            }
            LoadHistory();
        }

        protected void grdHistory_ItemCommand(object sender, Telerik.Web.UI.GridCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "Rollback" || e.CommandName == "Preview")
                {
                    Telerik.Web.UI.GridDataItem item = (Telerik.Web.UI.GridDataItem)e.Item;
                    // The ID is read from the rendered HistoryId cell text; non-numeric text makes
                    // Convert.ToInt32 throw, which is shown as a command error.
                    string historyIdStr = item["HistoryId"].Text;
                    int historyId = Convert.ToInt32(historyIdStr);

                    if (e.CommandName == "Rollback")
                    {
                        // Rollback only opens the confirmation panel here; the ID is kept in
                        // ViewState so btnConfirmRollback_Click, in a later postback, knows which
                        // entry to roll back.
                        ShowRollbackConfirmation(historyId);
                    }
                    else if (e.CommandName == "Preview")
                    {
                        ShowRollbackPreview(historyId);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError("Error processing command: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows rollback confirmation panel
        /// </summary>
        private void ShowRollbackConfirmation(int historyId)
        {
            lblRollbackId.Text = historyId.ToString();
            ViewState["RollbackHistoryId"] = historyId;
            pnlRollbackConfirm.Visible = true;
        }

        /// <summary>
        /// Shows rollback preview
        /// </summary>
        private void ShowRollbackPreview(int historyId)
        {
            try
            {
                // The entry is looked up among up to 1000 records fetched without filters; an ID
                // not among them ends in History entry not found.
                List<Hashtable> historyList = _remotingHelper.GetSmtpConfigHistory(1000, null, null, null, null);
                if (historyList == null || historyList.Count == 0)
                {
                    ShowError("Failed to load history for preview");
                    return;
                }

                // Find the history entry
                Hashtable historyEntry = null;
                foreach (Hashtable entry in historyList)
                {
                    if (Convert.ToInt32(entry["HistoryId"]) == historyId)
                    {
                        historyEntry = entry;
                        break;
                    }
                }

                if (historyEntry == null)
                {
                    ShowError("History entry not found");
                    return;
                }

                Hashtable currentConfig = _remotingHelper.GetSmtpRelayConfig();
                
                string key = historyEntry["ConfigKey"].ToString();
                string currentValue = currentConfig.ContainsKey(key) ? currentConfig[key].ToString() : "";
                string oldValue = "";
                
                // A literal (none) old value is handled like a missing one, so the rollback target
                // counts as empty.
                if (historyEntry.ContainsKey("OldValue") && historyEntry["OldValue"] != null && 
                    historyEntry["OldValue"].ToString() != "(none)")
                {
                    oldValue = historyEntry["OldValue"].ToString();
                }

                // Create preview DataTable
                DataTable dt = new DataTable();
                dt.Columns.Add("Key", typeof(string));
                dt.Columns.Add("CurrentValue", typeof(string));
                dt.Columns.Add("NewValue", typeof(string));
                dt.Columns.Add("Action", typeof(string));

                DataRow row = dt.NewRow();
                row["Key"] = key;
                row["CurrentValue"] = string.IsNullOrEmpty(currentValue) ? "(not set)" : currentValue;
                row["NewValue"] = string.IsNullOrEmpty(oldValue) ? "(will remove)" : oldValue;
                
                // Equality is checked first, so when both values are empty the action reads
                // Already at target value, not Will clear value. For example current 25 with an
                // empty old value gives Will clear value, and current 25 with old 50 gives Will
                // restore to: 50.
                if (currentValue == oldValue)
                {
                    row["Action"] = "Already at target value";
                }
                else if (string.IsNullOrEmpty(oldValue))
                {
                    row["Action"] = "Will clear value";
                }
                else
                {
                    row["Action"] = string.Format("Will restore to: {0}", oldValue);
                }

                dt.Rows.Add(row);

                lblPreviewId.Text = string.Format("Per-field Rollback Preview (History ID: {0})", historyId);
                grdPreview.DataSource = dt;
                grdPreview.DataBind();
                pnlPreview.Visible = true;
            }
            catch (Exception ex)
            {
                ShowError("Failed to preview rollback: " + ex.Message);
                // Besides the on-page message, the failure is written to the log under the
                // SmtpConfig category.
                MasterClass.LogError(string.Format("ShowRollbackPreview error: {0}", ex.Message), "SmtpConfig");
            }
        }

        protected void btnClosePreview_Click(object sender, EventArgs e)
        {
            pnlPreview.Visible = false;
        }

        /// <summary>
        /// Confirms and executes rollback
        /// </summary>
        protected void btnConfirmRollback_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads the ID that ShowRollbackConfirmation stored when Rollback was clicked in
                // an earlier postback.
                int historyId = Convert.ToInt32(ViewState["RollbackHistoryId"]);
                string reason = txtRollbackReason.Text.Trim();
                
                if (string.IsNullOrEmpty(reason))
                {
                    reason = "Per-field rollback from web UI";
                }

                // Uses the signed-in user's name and falls back to the server process account only
                // when the user or identity is null; an empty name is passed on unchanged.
                string modifiedBy = Context.User?.Identity?.Name ?? System.Environment.UserName;
                
                // Execute per-field rollback
                Hashtable result = _remotingHelper.RollbackSmtpConfigField(historyId, reason, modifiedBy);
                
                // Success needs a Success entry holding boolean true; a null result or a missing
                // key counts as failure and shows the returned Message or Unknown error.
                if (result != null && result.ContainsKey("Success") && (bool)result["Success"])
                {
                    string successMessage = result.ContainsKey("Message") ? result["Message"].ToString() : "Rollback successful";
                    
                    // Add a per-field rollback reminder message
                    string fieldRollbackNote = "Next steps:\n" +
                                               "1) Click 'Back to Configuration'\n" +
                                               "2) Click 'Save' to apply and regenerate smtprelay.ini\n" +
                                               "3) Restart the LANDETRO MailEssentials Attendant service(s)";
                    
                    string completeMessage = successMessage + "\n\n" + fieldRollbackNote;
                    
                    // Hide the rollback confirmation panel first
                    pnlRollbackConfirm.Visible = false;
                    
                    // Show success message and then reload the page
                    string script = string.Format("alert('{0}'); " +
                                                "window.location.href = window.location.href.split('?')[0];",
                                                EscapeJsString(completeMessage));
                    
                    // The script shows the message and then navigates to the current URL without
                    // its query string, which reloads the page as a fresh GET with no cached
                    // history and no open panels.
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "RollbackSuccess", script, true);
                }
                else
                {
                    string errorMessage = result != null && result.ContainsKey("Message") ? 
                        result["Message"].ToString() : "Unknown error";
                    ShowError("Rollback failed: " + errorMessage);
                }
            }
            catch (Exception ex)
            {
                ShowError("Rollback failed: " + ex.Message);
            }
        }

        private static string EscapeJsString(string s)
        {
            if (s == null) return string.Empty;
            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again; carriage returns are dropped and line feeds become the \n escape.
            // For example It's done\r\nok becomes It\'s done\nok.
            return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n");
        }

        protected void btnCancelRollback_Click(object sender, EventArgs e)
        {
            pnlRollbackConfirm.Visible = false;
        }

        protected void btnFilter_Click(object sender, EventArgs e)
        {
            // Clearing the cache first makes LoadHistory query with the new filters; LoadHistory
            // then refills the cache, so the Rebind that follows takes that table through
            // NeedDataSource without querying again.
            ViewState["HistoryData"] = null;
            LoadHistory();
            grdHistory.Rebind();
        }

        protected void btnClearFilter_Click(object sender, EventArgs e)
        {
            // Index 0 is the All Settings entry that PopulateFieldFilter adds first.
            ddlFilterField.SelectedIndex = 0;
            txtFilterUser.Text = "";
            ddlChangeType.SelectedIndex = 0;
            ViewState["HistoryData"] = null;
            LoadHistory();
            grdHistory.Rebind();
        }

        /// <summary>
        /// Creates a snapshot of current configuration
        /// </summary>
        protected void btnCreateSnapshot_Click(object sender, EventArgs e)
        {
            try
            {
                string modifiedBy = Context.User?.Identity?.Name ?? System.Environment.UserName;
                // A result starting with ERROR counts as failure; any other string is shown to the
                // user inside the success message.
                string result = _remotingHelper.CreateSmtpConfigSnapshot(modifiedBy);
                
                if (result.StartsWith("ERROR"))
                {
                    ShowError("Failed to create snapshot: " + result);
                }
                else
                {
                    ShowMessage(string.Format("Snapshot created successfully at {0}", result), false);
                    // Reloading refills the cache before Rebind, so the grid shows the history as
                    // it is after the snapshot call.
                    LoadHistory();
                    grdHistory.Rebind();
                }
            }
            catch (Exception ex)
            {
                ShowError("Failed to create snapshot: " + ex.Message);
            }
        }

        private void ShowError(string message)
        {
            lblMessage.Text = message;
            // The error style is set on every call, because ShowMessage may have left the label in
            // the success style.
            lblMessage.CssClass = "message_error";
            lblMessage.Visible = true;
        }

        private void ShowMessage(string message, bool isError)
        {
            lblMessage.Text = message;
            lblMessage.CssClass = isError ? "message_error" : "message_success";
            lblMessage.Visible = true;
        }

        protected void btnClose_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Same relative-only check as in the other dialogs: empty input, a leading space, a
        /// leading double slash, backslashes and control characters are rejected before the
        /// relative URI parse.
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

        protected void btnViewSnapshots_Click(object sender, EventArgs e)
        {
            // The current path and query are URL-encoded into returnUrl so that the snapshots page
            // can send the user back here.
            Response.Redirect("SmtpSnapshotsDialog.aspx?returnUrl=" + Server.UrlEncode(Request.Url.PathAndQuery), false);
        }
    }
}
