/*
 * Shows the current SMTP relay configuration as a sorted, read-only Telerik grid. On the first
 * GET, Page_Load calls LoadCurrentConfig, which turns each Hashtable from the remoting helper into
 * a DataTable row, sorts the rows by key and caches the table in ViewState. Later grid rebinds
 * through NeedDataSource read that cache instead of the server, and Refresh replaces it with fresh
 * data. Every request first checks IsUsingGFIMESMTP and redirects to general.aspx when it returns
 * false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public partial class SmtpCurrentConfigDialog : System.Web.UI.Page
    {
        /// <summary>
        /// Fetched again in Page_Load on each request, because a page instance lives for one
        /// request only, and the handlers that run later in that request use it.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        protected void Page_Load(object sender, EventArgs e)
        {
            try {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();

                // Check if using LANDETRO MEC SMTP
                if (!_remotingHelper.IsUsingGFIMESMTP())
                {
                    // Passing false lets the response keep running instead of aborting the thread,
                    // so the explicit return is what stops the load below.
                    Response.Redirect("general.aspx", false);
                    return;
                }

                if (!IsPostBack)
                {
                    LoadCurrentConfig();
                }
            }
            catch (Exception ex) {
                ShowError("Failed to initialize: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the config DataTable from ViewState
        /// </summary>
        private DataTable GetConfigDataTable()
        {
            // Returns an empty table instead of null when nothing is cached, for example after a
            // load that found no settings, so the grid binds to zero rows.
            if (ViewState["ConfigData"] != null)
            {
                return (DataTable)ViewState["ConfigData"];
            }
            return new DataTable();
        }

        /// <summary>
        /// Rebinds config grid data
        /// </summary>
        protected void grdCurrentConfig_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            grdCurrentConfig.DataSource = GetConfigDataTable();
        }

        /// <summary>
        /// Loads current configuration from database
        /// </summary>
        private void LoadCurrentConfig()
        {
            try
            {
                // Get detailed configuration (includes value_type and metadata)
                List<Hashtable> detailedConfig = _remotingHelper.GetSmtpRelayConfigDetailed();

                if (detailedConfig != null && detailedConfig.Count > 0)
                {
                    DataTable dt = new DataTable();
                    dt.Columns.Add("Key", typeof(string));
                    dt.Columns.Add("Value", typeof(string));
                    dt.Columns.Add("Type", typeof(string));
                    dt.Columns.Add("LastModified", typeof(DateTime));
                    dt.Columns.Add("ModifiedBy", typeof(string));

                    foreach (Hashtable item in detailedConfig)
                    {
                        DataRow row = dt.NewRow();

                        // A null entry in the list still adds a row, and every column of that row
                        // gets the placeholders below.
                        string key = item != null ? Convert.ToString(item["config_key"]) : "";
                        string val = item != null ? Convert.ToString(item["config_value"]) : "";
                        string typ = item != null ? Convert.ToString(item["value_type"]) : "";
                        string mod = item != null ? Convert.ToString(item["modified_by"]) : "";
                        // Only a value boxed as DateTime is kept; any other type, such as a date
                        // string, becomes null and is stored as DBNull.
                        DateTime? lastChange = item != null ? item["modified_date"] as DateTime? : null;

                        // Empty fields get display placeholders: a missing key shows as (unknown),
                        // a missing value as (empty), and a missing type becomes string.
                        row["Key"] = string.IsNullOrEmpty(key) ? "(unknown)" : key;
                        row["Value"] = string.IsNullOrEmpty(val) ? "(empty)" : val;
                        row["Type"] = string.IsNullOrEmpty(typ) ? "string" : typ;
                        row["LastModified"] = lastChange.HasValue ? (object)lastChange.Value : DBNull.Value;
                        row["ModifiedBy"] = string.IsNullOrEmpty(mod) ? "" : mod;

                        dt.Rows.Add(row);
                    }

                    // Sort by key in DataTable so changes persist
                    dt.DefaultView.Sort = "Key ASC";
                    // ToTable copies the rows in view order into a new table, so the cached copy
                    // is itself sorted and later rebinds keep the order without reapplying the
                    // view.
                    DataTable dtSorted = dt.DefaultView.ToTable();

                    ViewState["ConfigData"] = dtSorted;
                    grdCurrentConfig.DataSource = dtSorted;
                    grdCurrentConfig.DataBind();

                    // The count comes from the source list, which equals the row count because
                    // every entry, null or not, adds exactly one row.
                    lblSummary.Text = string.Format("Total: {0} configuration settings", detailedConfig.Count);
                }
                else
                {
                    ViewState["ConfigData"] = null;
                    grdCurrentConfig.DataSource = new DataTable();
                    grdCurrentConfig.DataBind();
                    lblSummary.Text = "No configuration found.";
                }
            }
            catch (Exception ex)
            {
                ShowError("Failed to load configuration: " + ex.Message);
            }
        }

        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            LoadCurrentConfig();
        }

        private void ShowError(string message)
        {
            lblMessage.Text = message;
            lblMessage.Visible = true;
        }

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
    }
}
