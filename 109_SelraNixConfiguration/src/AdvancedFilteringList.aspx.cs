/*
 * Shows the advanced content filtering rules from the configuration service in a Telerik grid,
 * ordered by numeric priority, and lets the user add, reorder, enable, disable or delete them.
 * LoadRulesFromDB builds a DataTable and keeps it in ViewState through StoreDataTable and
 * GetDataTable. Every handler reads that table, changes it and rebinds it. Handlers map grid
 * items, checked boxes and AJAX indexes back to table rows by position, so row order must match
 * grid order. Changes are written through m_cs, and are also queued to CMultiNodeHandler while a
 * multi-node setup is not idle. Moves swap a rule's priority with its nearest neighbour, and
 * deletes shift every higher priority down by one, so priorities stay contiguous.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Security.Principal;
using SelraNix.Configuration.Common;
using MEC.ConfigurationServices;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using MailEssentials.ControlLists;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ContentFilteringRules;


namespace SelraNix.Configuration
{
    #region DataTable Helpers

    /// <summary>
    /// This class implements the IComparer interface. It is passed to the ArrayList
    /// and is used to sort the "priority;id" values within the ArrayList by their numeric priority.
    /// </summary>
    public class AdvancedFilteringSorter : IComparer
    {
        #region Implementation of IComparer

        /// <summary>
        /// Implements the IComparer interface.
        /// </summary>
        /// <param name="x">Unknown object</param>
        /// <param name="y">Unknown object</param>
        /// <returns>The int result of the comparison, 0 if equal,-1 if x is smaller than y, 1 otherwise.</returns>
        public int Compare(Object x, Object y)
        {
            //The values are strings of the form "priority;id", so the
            //priority part before the ';' is converted to an int and compared
            if (Convert.ToInt32(x.ToString().Split(';')[0]) < Convert.ToInt32(y.ToString().Split(';')[0]))
            {
                // Both sides are compared as integers, so "9;x" sorts before "10;y". A plain
                // string comparison would put "10" first because '1' is less than '9'.
                return (-1);
            }

            // Only the part before the ';' takes part in the comparison. Two rules with the same
            // priority compare as 0, and ArrayList.Sort is not stable, so their relative order
            // afterwards is not fixed.
            if (Convert.ToInt32(x.ToString().Split(';')[0]) == Convert.ToInt32(y.ToString().Split(';')[0]))
            {
                return (0);
            }

            if (Convert.ToInt32(x.ToString().Split(';')[0]) > Convert.ToInt32(y.ToString().Split(';')[0]))
            {
                return (1);
            }

            return (int.MaxValue);
        }

        #endregion
    }
    #endregion
    /// <summary>
    /// Class for handling Advanced Content Filtering.
    /// </summary>
    public class AdvancedFilteringList : ListPageBase
    {
        /// <summary>
        /// Length of rule name
        /// </summary>
        private const int RuleNameLength = 63;

        #region Fields

        /// <summary>
        /// configuration service instance
        /// </summary>
        public ConfigurationService m_cs;
        
        /// <summary>
        /// configuration remoting helper instance
        /// </summary>
        public IRemotingHelper serverClass;

        /// <summary>
        /// Shared message area. Page_Load writes the multi-node sync notice, the licence expiry
        /// text and the feature-not-enabled message here.
        /// </summary>
        protected Label expiry_label;
        protected RadTabStrip tsTabStrip;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView pvContent;
        protected Label PrefixContainer;
        protected Label lbl_Note;
        protected Button btnDelete;
        protected Button btnEnable;
        protected Button btnDisable;
        protected Button btnAdd;
        protected RadAjaxManager radAjaxManager;
        /// <summary>
        /// Bound to the ViewState DataTable by Rebind. Its item order must match the table's row
        /// order for the index mapping in the handlers below.
        /// </summary>
        protected RadGrid grdRules;
        protected Label SuffixContainer;
        /// <summary>
        /// Shows the current session ID. It is filled only on the first load.
        /// </summary>
        protected Label SessionContainer;
        protected MEStringsProvider StringsProvider1;

        #endregion

        /// <summary>
        /// Gets the rules grid.
        /// </summary>
        /// <value>The rules grid.</value>
        protected override RadGrid RulesGrid => grdRules;

        /// <summary>
        /// Page's Load event handler.
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Agruments passed by the event</param>
        private void Page_Load(object sender, EventArgs e)
        {
            // Sets the AppDomain flag that SQL Server Compact checks before it agrees to run
            // inside an ASP.NET host. It is set on every request, postbacks included.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/AdvancedFilteringList_aspx.Title"), "~/Img/advanced_content.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();
            // m_cs is fetched again on every request, because each request gets a new page
            // instance. LoadRulesFromDB and every Save method call through this field.
            m_cs = MasterClass.GetConfigurationServiceInstance();
            // localize tab
            tsTabStrip.Tabs[0].Text = StringsProvider1.GetString("/AdvancedFilteringList_aspx.Tab");

            // Runs only on the first load. Postbacks reuse the table already stored in ViewState
            // instead of reading the rules again.
            if (!Page.IsPostBack)
            {
                // ASP.NET keeps issuing a new SessionID on each request until something is stored
                // in Session. Storing this value keeps the ID shown next stable.
                Session["dummy"] = "dummy";
                SessionContainer.Text = Session.SessionID;
                LoadRulesFromDB();
            }

            // The Delete button posts back only when the client-side RemoveConfirm() returns true.
            this.btnDelete.Attributes.Add("onclick", "return(RemoveConfirm());");
            CentralizationObj ce = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            // The sync notice appears only when a multi-node setup is active and advanced
            // filtering is one of the synchronised features.
            if (ce.MultiNodeSetup.Status != MultiNodeStatus.Idle &&
                ce.ConfigurationSync.IsAdvancedFilteringEnabled)
            {
                expiry_label.Text = MasterClass.GetInfoBubbleStart() +
                                      string.Format(StringsProvider1.GetString("centralizedConfigurationMessage"),
                                          "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") +
                                      MasterClass.GetBubbleEnd() + "<br/>";
                expiry_label.Visible = true;
                // The tab is found by its value, not by the localized text assigned above, so the
                // lookup works in any language.
                RadTab tab = tsTabStrip.Tabs.FindTabByValue("Advanced Content Filtering");
                tab.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", tab.Text);

            }

            // The licence and feature checks run only on the first load. RadMultiPage1.Enabled
            // then travels with the page state, and the AJAX move handlers test it on later
            // requests.
            if (!Page.IsPostBack)
            {
                string expiryTextVar = string.Empty;
                // expiryTextVar is filled by reference. A false return disables the whole
                // multi-page, and the later plugin check is then skipped.
                if (!MasterClass.GetPageLicenseInfo(ref expiryTextVar, FeatureType.Any, StringsProvider1))
                {
                    RadMultiPage1.Enabled = false;
                }
                if (expiryTextVar.Length > 0)
                {
                    // Appended with += so a sync notice already set above is kept.
                    this.expiry_label.Text += expiryTextVar;
                    this.expiry_label.Visible = true;
                }
                if (RadMultiPage1.Enabled == true)
                {
                    bool isEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.Content_Filtering);

                    if (!isEnabled)
                    {
                        RadMultiPage1.Enabled = isEnabled;
                        // This assignment replaces, rather than appends to, any sync or expiry
                        // text set earlier in this method.
                        this.expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                        this.expiry_label.Visible = true;
                    }
                }
            }
        }
        /// <summary>
        /// handles the AjaxRequest event of the radAjaxManager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.AjaxRequestEventArgs"/> instance containing the event data.</param>
        private void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The argument has one of three forms: "MoveUp<n>", "MoveDown<n>" or
            // "CheckItem_true_<n>"/"CheckItem_false_<n>", where n is the grid item's RowIndex. The
            // prefixes are tested with fixed-length substrings, in this order.
            if (e.Argument.Substring(0, 6) == "MoveUp")
            {
                // Move requests are ignored when licensing or the feature check disabled the page.
                // CheckItem has no such guard.
                if (!RadMultiPage1.Enabled)
                {
                    return;
                }

                try
                {
                    int rowIndex = int.Parse(e.Argument.Replace("MoveUp", ""));
                    // A grid RowIndex maps to a table row as n / 2 - 1, the same formula
                    // grdRules_ItemDataBound uses. For example, "MoveUp4" gives row 1.
                    int index = (rowIndex / 2) - 1;
                    DataTable dt = GetDataTable();
                    // Row 0 is already at the top, so nothing is saved and the unchanged table is
                    // just rebound.
                    if (index > 0)
                    {
                        DataRow rowToDelete = dt.Rows[index];
                        int priorityToDelete = System.Convert.ToInt32(rowToDelete["Priority"]);
                        DataRow rowAfter = dt.Rows[index - 1];
                        int priorityDelete = System.Convert.ToInt32(rowAfter["Priority"]);

                        // The two rows trade places by rebuilding each one as a new row. The
                        // moving rule gets priority - 1 and goes one slot up; the neighbour gets
                        // priority + 1.
                        DataRow row = dt.NewRow();
                        row["IsEnabled"] = rowToDelete["IsEnabled"];
                        row["Rule"] = rowToDelete["Rule"];
                        row["Status"] = rowToDelete["Status"];
                        row["Priority"] = priorityToDelete - 1;
                        row["UpImg"] = rowToDelete["UpImg"];
                        row["DownImg"] = rowToDelete["DownImg"];

                        // Trace with [A p1, B p2] and B at index 1 moving up. Removing index 1
                        // leaves [A]. Inserting B' (p1) at 0 gives [B', A].
                        dt.Rows.RemoveAt(index);
                        dt.Rows.InsertAt(row, (index - 1));

                        DataRow row2 = dt.NewRow();
                        row2["IsEnabled"] = rowAfter["IsEnabled"];
                        row2["Rule"] = rowAfter["Rule"];
                        row2["Status"] = rowAfter["Status"];
                        row2["Priority"] = priorityDelete + 1;
                        row2["UpImg"] = rowAfter["UpImg"];
                        row2["DownImg"] = rowAfter["DownImg"];

                        // After the first insert, the old neighbour sits at index. This removal
                        // takes out the neighbour, not the new row, and A' (p2) replaces it,
                        // giving [B' p1, A' p2].
                        dt.Rows.RemoveAt(index);
                        dt.Rows.InsertAt(row2, (index));

                        // The Rule column holds the link markup built in LoadRulesFromDB.
                        // SaveMoveUpToDB cuts the record id out of that markup.
                        string id = row["Rule"].ToString();
                        // The save runs before the table is stored. If it throws, the catch below
                        // reloads from the configuration service, and the in-memory swap is
                        // discarded.
                        SaveMoveUpToDB(id);
                        StoreDataTable(dt);
                    }

                    // Rebinds even when nothing moved, so the grid is redrawn after every move
                    // request.
                    Rebind(dt);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move up - " + ex.ToString(), "ConfigurationUI");
                    LoadRulesFromDB();
                }
            }

            else if (e.Argument.Substring(0, 8) == "MoveDown")
            {
                if (!RadMultiPage1.Enabled)
                {
                    return;
                }
                try
                {
                    int rowIndex = int.Parse(e.Argument.Replace("MoveDown", ""));
                    int index = (rowIndex / 2) - 1;
                    DataTable dt = GetDataTable();
                    // The last row cannot move down, so nothing is saved and the table is only
                    // rebound.
                    if (index < dt.Rows.Count - 1)
                    {
                        DataRow rowToDelete = dt.Rows[index];
                        int priorityToDelete = System.Convert.ToInt32(rowToDelete["Priority"]);
                        DataRow rowAfter = dt.Rows[(index + 1)];
                        int priorityDelete = System.Convert.ToInt32(rowAfter["Priority"]);

                        DataRow row = dt.NewRow();
                        row["IsEnabled"] = rowToDelete["IsEnabled"];
                        row["Rule"] = rowToDelete["Rule"];
                        row["Status"] = rowToDelete["Status"];
                        // Mirrors the move-up case. Trace with [A p1, B p2] and A at index 0
                        // moving down. Removing A leaves [B], and inserting A' (p2) at 1 gives [B,
                        // A']. Then B is replaced at 0 by B' (p1).
                        row["Priority"] = priorityToDelete + 1;
                        row["UpImg"] = rowToDelete["UpImg"];
                        row["DownImg"] = rowToDelete["DownImg"];

                        dt.Rows.RemoveAt(index);
                        dt.Rows.InsertAt(row, (index + 1));

                        DataRow row2 = dt.NewRow();
                        row2["IsEnabled"] = rowAfter["IsEnabled"];
                        row2["Rule"] = rowAfter["Rule"];
                        row2["Status"] = rowAfter["Status"];
                        row2["Priority"] = priorityDelete - 1;
                        row2["UpImg"] = rowAfter["UpImg"];
                        row2["DownImg"] = rowAfter["DownImg"];

                        dt.Rows.RemoveAt(index);
                        dt.Rows.InsertAt(row2, (index));

                        string id = row["Rule"].ToString();
                        SaveMoveDownToDB(id);
                        StoreDataTable(dt);
                    }

                    Rebind(dt);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move down - " + ex.ToString(), "ConfigurationUI");
                    LoadRulesFromDB();
                }
            }
            else if (e.Argument.Substring(0, 9) == "CheckItem")
            {
                bool check = false;
                // Characters 10 to 13 follow "CheckItem_". "CheckItem_true_6" yields "true", while
                // "CheckItem_false_6" yields "fals", which leaves check false.
                if (e.Argument.Substring(10, 4) == "true")
                {
                    check = true;
                }

                int val;
                if (check)
                {
                    val = int.Parse(e.Argument.Replace("CheckItem_true_", ""));
                }
                else
                {
                    val = int.Parse(e.Argument.Replace("CheckItem_false_", ""));
                }

                // Same mapping as the move handlers. For example, "CheckItem_false_6" gives val 6
                // and table row 2.
                int index = (val / 2) - 1;

                DataTable dt = GetDataTable();
                DataRow rowToDelete = dt.Rows[index];

                // Only the ViewState copy changes. IsEnabled here is the row's selection flag,
                // which grdRules_ItemDataBound reads to restore the checkbox. Nothing is written
                // to the configuration service.
                DataRow row2 = dt.NewRow();
                row2["IsEnabled"] = check;
                row2["Rule"] = rowToDelete["Rule"];
                row2["Status"] = rowToDelete["Status"];
                row2["Priority"] = rowToDelete["Priority"];
                row2["UpImg"] = rowToDelete["UpImg"];
                row2["DownImg"] = rowToDelete["DownImg"];

                dt.Rows.RemoveAt(index);
                dt.Rows.InsertAt(row2, (index));
                StoreDataTable(dt);
            }
        }

        /// <summary>
        /// handles the DataBound event of the grdRules control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void grdRules_DataBound(object sender, EventArgs e)
        {
            grdRules.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRules.MasterTableView.AutoGeneratedColumns[6].Visible = false;
            grdRules.MasterTableView.AutoGeneratedColumns[4].HeaderStyle.Width = 50;
            grdRules.MasterTableView.AutoGeneratedColumns[5].HeaderStyle.Width = 50;
        }
        /// <summary>
        /// handles the ItemDataBound event of the grdRules control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridItemEventArgs"/> instance containing the event data.</param>
        protected void grdRules_ItemDataBound(object sender, GridItemEventArgs e)
        {

            // Every item that is not a header comes here. The GridDataItem cast below skips
            // footers and any other non-data items.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int itemIndex = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    // Status is compared with the same localized text that LoadRulesFromDB and
                    // btnDisable_Click write, so disabled rules are shaded grey.
                    if (item["Status"].Text == StringsProvider1.GetString("Disabled"))
                    {
                        item.Style.Add("background", "lightgray");
                    }

                    CheckBox chk = (CheckBox)FindControl(item, "chkIsEnabled");

                    // Uses the same n / 2 - 1 mapping as the AJAX handler. The checkbox is
                    // restored from the IsEnabled flag of the stored table, so selections survive
                    // a rebind.
                    int val = (itemIndex / 2) - 1;
                    DataTable dt = GetDataTable();
                    chk.Checked = System.Convert.ToBoolean(dt.Rows[val]["IsEnabled"]);

                    // Arrow images are created anew on each bind. Their IDs and onClick calls both
                    // carry the item's RowIndex, which radAjaxManager_AjaxRequest turns back into
                    // a table row with the same formula.
                    Image upimage = new Image();
                    upimage.ID = "imgUp" + itemIndex;
                    upimage.ImageUrl = "~/img/arrow_up.gif";
                    upimage.Attributes.Add("onClick", "MoveUp('" + itemIndex + "')");
                    upimage.Style.Add("cursor", "pointer");
                    item["UpImg"].Controls.Add(upimage);


                    Image downimage = new Image();
                    downimage.ID = "imgDown" + itemIndex;
                    downimage.ImageUrl = "~/img/arrow_down.gif";
                    downimage.Attributes.Add("onClick", "MoveDown('" + itemIndex + "')");
                    downimage.Style.Add("cursor", "pointer");
                    item["DownImg"].Controls.Add(downimage);
                }
            }
            else
            {
                // the headeritem is being bound:
                GridHeaderItem headerItem = (GridHeaderItem)e.Item;
                // Header cells for the arrow columns get blank text and a width of 1, so they show
                // no title.
                headerItem["UpImg"].Text = "&nbsp;";
                headerItem["UpImg"].Width = new Unit(1);
                headerItem["DownImg"].Text = "&nbsp;";
                headerItem["DownImg"].Width = new Unit(1);
                // The header checkbox is restored only when a state was saved under "TopCheckBox"
                // in ViewState. Otherwise it keeps its default.
                if (ViewState["TopCheckBox"] != null)
                {
                    CheckBox chkall = (CheckBox)FindControl(e.Item, "chkHeader");
                    chkall.Checked = (bool)ViewState["TopCheckBox"];
                }
            }
        }
        /// <summary>
        /// handles the Click event of the btnAdd control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The edit page's URL is built by replacing the page name in the request path,
            // ignoring case. For example, "/Config/AdvancedFilteringList.aspx" becomes
            // "/Config/advancedfiltering.aspx".
            string url = Regex.Replace(Request.FilePath, "advancedfilteringlist", "advancedfiltering", RegexOptions.IgnoreCase);

            // Passing true ends the response here, so no later page processing runs for this
            // request.
            this.Page.Response.Redirect(url + "?rule=new", true);

        }
        /// <summary>
        /// handles the Click event of the btnDelete control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            // index counts grid items in order. It relies on grid items and table rows being in
            // the same order to pick the row behind each checked box.
            int index = 0;
            DataTable dt = GetDataTable();
            foreach (GridDataItem item in grdRules.Items)
            {
                CheckBox chk = (CheckBox)FindControl(item, "chkIsEnabled");
                if (chk != null && chk.Checked)
                {
                    DataRow row2 = dt.Rows[index];
                    //Get ID for Delete
                    string id = row2["Rule"].ToString();
                    // Each delete shifts the higher priorities down in the configuration service.
                    // Ids are still read from the unchanged table, which is fine because they do
                    // not depend on priority.
                    SaveRemoveRuleToDB(id);
                }

                index++;
            }
            // Reloads from the configuration service, so deleted rows disappear and the renumbered
            // priorities are shown.
            LoadRulesFromDB();

        }

        /// <summary>
        /// handles the Click event of the btnEnable control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnEnable_Click(object sender, EventArgs e)
        {
            int index = 0;
            DataTable dt = GetDataTable();
            foreach (GridDataItem item in grdRules.Items)
            {
                CheckBox chk = (CheckBox)FindControl(item, "chkIsEnabled");
                if (chk != null && chk.Checked)
                {
                    DataRow row2 = dt.Rows[index];
                    // Only the Status text changes, to the localized "Enabled". IsEnabled is
                    // copied, so the row stays selected after the rebind.
                    DataRow row = dt.NewRow();
                    row["IsEnabled"] = row2["IsEnabled"];
                    row["Rule"] = row2["Rule"];
                    row["Status"] = StringsProvider1.GetString("Enabled");
                    row["Priority"] = row2["Priority"];
                    row["UpImg"] = row2["UpImg"];
                    row["DownImg"] = row2["DownImg"];
                    dt.Rows.RemoveAt(index);
                    dt.Rows.InsertAt(row, index);
                    //Get ID for Enable
                    string id = row["Rule"].ToString();
                    // Sets ENABLERULE to true through SaveRuleToDB. A bad id there throws out of
                    // this handler.
                    SaveEnableRuleToDB(id);
                }

                index++;
            }

            // The table is stored and then rebound, so grdRules_ItemDataBound sees the new Status
            // text when shading rows.
            StoreDataTable(dt);
            Rebind(dt);
        }
        /// <summary>
        /// handles the Click event of the btnDisable control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnDisable_Click(object sender, EventArgs e)
        {
            int index = 0;
            DataTable dt = GetDataTable();
            foreach (GridDataItem item in grdRules.Items)
            {
                CheckBox chk = (CheckBox)FindControl(item, "chkIsEnabled");
                if (chk != null && chk.Checked)
                {
                    DataRow row2 = dt.Rows[index];
                    DataRow row = dt.NewRow();
                    row["IsEnabled"] = row2["IsEnabled"];
                    row["Rule"] = row2["Rule"];
                    // Writes the localized "Disabled" text, which grdRules_ItemDataBound matches
                    // to shade the row grey.
                    row["Status"] = StringsProvider1.GetString("Disabled");
                    row["Priority"] = row2["Priority"];
                    row["UpImg"] = row2["UpImg"];
                    row["DownImg"] = row2["DownImg"];
                    dt.Rows.RemoveAt(index);
                    dt.Rows.InsertAt(row, index);
                    //Get ID for Disable
                    string id = row["Rule"].ToString();
                    SaveDisableRuleToDB(id);
                }

                index++;
            }

            StoreDataTable(dt);
            Rebind(dt);
        }


        /// <summary>
        /// toggles the select state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            // Passes sender as a CheckBox. If sender is not a CheckBox, the as cast yields null.
            ToggleSelectAll(sender as CheckBox);
        }

        /// <summary>
        /// Stores the data table.
        /// </summary>
        /// <param name="dt">The dt.</param>
        protected override void StoreDataTable(DataTable dt)
        {
            // ViewState carries the table between postbacks. Because it is serialized into the
            // page, its size grows with the number of rules.
            ViewState["dt"] = dt;
        }


        /// <summary>
        /// gets the data table.
        /// </summary>
        /// <returns>DataTable.</returns>
        protected override DataTable GetDataTable()
        {
            // Returns null if nothing has been stored yet. On the first load, LoadRulesFromDB
            // stores the table before any handler can call this.
            DataTable dt = (DataTable)ViewState["dt"];
            return dt;
        }


        /// <summary>
        /// rebinds the specified dt.
        /// </summary>
        /// <param name="dt">The dt.</param>
        protected override void Rebind(DataTable dt)
        {
            grdRules.DataSource = dt;
            grdRules.DataBind();

            foreach (GridColumn column in grdRules.MasterTableView.AutoGeneratedColumns)
            {
                switch (column.HeaderText)
                {
                    case "Rule":
                        column.HeaderText = StringsProvider1.GetString("/AdvancedFilteringList_aspx.Rule");
                        break;
                    case "Status":
                        column.HeaderText = StringsProvider1.GetString("/AdvancedFilteringList_aspx.Status");
                        break;
                    case "Priority":
                        column.HeaderText = StringsProvider1.GetString("/AdvancedFilteringList_aspx.Priority");
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the rules FROM_DB.
        /// </summary>
        private void LoadRulesFromDB()
        {
            // An empty user string is passed to EnumRules.
            var struser = string.Empty;
            var dt = new DataTable("Rules");
            // Order matters here because grdRules_DataBound hides and sizes columns by position.
            // IsEnabled is the selection flag, not the rule state; the rule state goes into
            // Status. Priority is typed as string even though it receives an int.
            var column = new DataColumn("IsEnabled", typeof (bool));
            var column1 = new DataColumn("Rule", typeof (string));
            var column2 = new DataColumn("Status", typeof (string));
            var column3 = new DataColumn("Priority", typeof (string));
            var upImg = new DataColumn("UpImg", typeof (string));
            var downImg = new DataColumn("DownImg", typeof (string));
            var idColumn = new DataColumn("Guid", typeof (string));

            dt.Columns.Add(column);
            dt.Columns.Add(column1);
            dt.Columns.Add(column2);
            dt.Columns.Add(column3);
            dt.Columns.Add(upImg);
            dt.Columns.Add(downImg);
            dt.Columns.Add(idColumn);
            // Stays null if EnumRules throws. The redirect in the catch ends the request before
            // the loop below would use it.
            IEnumRules landetroBEnum = null;
            try
            {
                // grab all the rules in the system specifying the messaging user
                landetroBEnum = m_cs.EnumRules(struser, "advancedfiltering");
            }
            catch (Exception ex)
            {
                // The error is written to the trace and the user is sent to the error page.
                // endResponse true stops the rest of this method.
                System.Diagnostics.Trace.WriteLine("error:" + Request.FilePath + "- Could not access Configuration Services, " + ex.Message, "ConfigurationUI");
                this.Page.Response.Redirect("error.aspx?id=1", true);
            }
            // First pass: collect "priority;recordid" keys and sort them with
            // AdvancedFilteringSorter. Second pass: read each rule by record id in that order. For
            // example, priorities 10, 2 and 1 produce rows in the order 1, 2, 10.
            var orderedRules = new ArrayList();

            // go through the list twice, once to read all the priorities to order the list
            while (landetroBEnum.MoveNext())
            {
                IRule landetroRule = landetroBEnum.CurrentRule;
                orderedRules.Add(landetroRule.GetValue("PRIORITY").ToString() + ";" + landetroRule.GetValue("RECORDID"));
            }

            // The enumerator is closed before the second pass opens each rule with m_cs.Read.
            landetroBEnum.Close();

            var c = new AdvancedFilteringSorter();
            orderedRules.Sort(c);

            for (int i = 0; i < orderedRules.Count; i++)
            {
                DataRow dtrow = dt.NewRow();
                // The part after ';' is the RECORDID used to read the full rule.
                IRule landetroRule = m_cs.Read(orderedRules[i].ToString().Split(';')[1]);
                bool enabled = Convert.ToBoolean(landetroRule.GetValue("ENABLERULE"));
                string displayname = landetroRule.GetValue("DISPLAYNAME").ToString();
                // The display name is HTML-encoded before it goes into the link markup. The link's
                // rule parameter carries the raw record id for the edit page.
                string displayname2 = HttpUtility.HtmlEncode(displayname);
                int priority = int.Parse(landetroRule.GetValue("PRIORITY").ToString());
                string guid = landetroRule.GetValue("RECORDID").ToString();
                // The rule is closed only after every value it needs has been read.
                landetroRule.Close();
                displayname = String.Format("<a href='advancedfiltering.aspx?rule={0}'>{1}</a>", guid, displayname2);
                // Every row starts unselected after a load.
                dtrow[column] = false;
                dtrow[column1] = displayname;

                if (enabled)
                {
                    dtrow[column2] = StringsProvider1.GetString("Enabled");
                }
                else
                {
                    dtrow[column2] = StringsProvider1.GetString("Disabled");
                }
                dtrow[column3] = priority;
                dtrow[upImg] = "";
                dtrow[downImg] = "";
                dtrow[idColumn] = guid;

                dt.Rows.Add(dtrow);
            }

            StoreDataTable(dt);
            Rebind(dt);
        }

        /// <summary>
        /// Saves the move up to DB.
        /// </summary>
        /// <param name="id">The id.</param>
        protected override void SaveMoveUpToDB(string id)
        {

            try
            {
                string ruleName = id.Substring(id.IndexOf("Rule://"), RuleNameLength);
                IRule landetroRule = m_cs.Read(ruleName);
                int rulePriority = Convert.ToInt32(landetroRule.GetValue("PRIORITY"));
                // The target is the largest priority below the rule's own, with -1 meaning none.
                // For example, with priorities 1, 3 and 4, moving 4 up targets 3.
                int newPriority = -1;
                IEnumRules landetroBEnum = m_cs.EnumRules(String.Empty, "advancedfiltering");

                bool foundMatch = false;

                while (landetroBEnum.MoveNext())
                {
                    IRule currentRule = landetroBEnum.CurrentRule;
                    int currentPriority = Convert.ToInt32(currentRule.GetValue("PRIORITY"));
                    // The moving rule's own priority passes the >= test, so foundMatch is set
                    // whenever the enumeration includes that rule.
                    if (currentPriority >= rulePriority)
                    {
                        foundMatch = true;
                    }
                    else if (currentPriority > newPriority)
                    {
                        newPriority = currentPriority;
                    }
                }

                // When the rule already has the lowest priority, newPriority stays -1 and nothing
                // is written.
                if (foundMatch && newPriority > -1)
                {
                    // The enumerator is passed along so SaveMoveToDb can Reset it and scan again.
                    // It is closed only after that call.
                    SaveMoveToDb(newPriority, rulePriority, landetroRule, landetroBEnum);
                }

                landetroBEnum.Close();
                landetroRule.Close();
            }
            catch (Exception exUp)
            {
                System.Diagnostics.Trace.WriteLine("Error: SaveMoveUpToDB - " + exUp.ToString(), "ConfigurationUI");
                // Rethrows so the AJAX handler's catch reloads the rules from the configuration
                // service.
                throw;
            }
        }

        /// <summary>
        /// Saves the move down to DB.
        /// </summary>
        /// <param name="id">The id.</param>
        protected override void SaveMoveDownToDB(string id)
        {
            try
            {
                string ruleName = id.Substring(id.IndexOf("Rule://"), RuleNameLength);
                IRule landetroRule = m_cs.Read(ruleName);
                int rulePriority = Convert.ToInt32(landetroRule.GetValue("PRIORITY"));
                // The target is the smallest priority above the rule's own, with int.MaxValue
                // meaning none. For example, with 1, 3 and 4, moving 1 down targets 3.
                int newPriority = int.MaxValue;

                IEnumRules landetroBEnum = m_cs.EnumRules(String.Empty, "advancedfiltering");

                while (landetroBEnum.MoveNext())
                {
                    IRule currentRule = landetroBEnum.CurrentRule;
                    int currentPriority = Convert.ToInt32(currentRule.GetValue("PRIORITY"));
                    if (currentPriority > rulePriority && currentPriority < newPriority)
                    {
                        newPriority = currentPriority;
                    }
                }

                if (newPriority < int.MaxValue)
                {
                    SaveMoveToDb(newPriority, rulePriority, landetroRule, landetroBEnum);
                }

                landetroBEnum.Close();
                landetroRule.Close();
            }
            catch (Exception exDown)
            {
                System.Diagnostics.Trace.WriteLine("Error: SaveMoveDownToDB - " + exDown.ToString(), "ConfigurationUI");
                throw;
            }
        }

        /// <summary>
        /// Saves the enable rule to DB.
        /// </summary>
        /// <param name="id">The id.</param>
        protected override void SaveEnableRuleToDB(string id)
        {
            SaveRuleToDB(id, true);
        }

        /// <summary>
        /// Saves the disable rule to DB.
        /// </summary>
        /// <param name="id">The id.</param>
        protected override void SaveDisableRuleToDB(string id)
        {
            SaveRuleToDB(id, false);
        }

        /// <summary>
        /// Saves the move to database.
        /// </summary>
        /// <param name="newPriority">The new priority.</param>
        /// <param name="movingRulePriority">The moving rule priority.</param>
        /// <param name="movingRule">The moving rule.</param>
        /// <param name="enumRules">The enum rules.</param>
        private void SaveMoveToDb(int newPriority, int movingRulePriority, IRule movingRule, IEnumRules enumRules)
        {
            // The multi-node flag is read once and used for both priority updates.
            CentralizationObj cs = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            var configurationSyncronizationEnabled = cs.MultiNodeSetup.Status != MultiNodeStatus.Idle;

            // The caller's scan has already consumed the enumerator, so Reset restarts it from the
            // first rule.
            enumRules.Reset();
            while (enumRules.MoveNext())
            {
                IRule rule = enumRules.CurrentRule;
                var priorityOfPassedRule = Convert.ToInt32(rule.GetValue("PRIORITY"));
                // Every rule at the target priority takes the moving rule's old priority. Then the
                // moving rule takes the target. For example, moving 3 up to 2: the rule at 2
                // becomes 3, and the moving rule becomes 2.
                if (priorityOfPassedRule == newPriority)
                {
                    UpdateRule(rule, movingRulePriority, configurationSyncronizationEnabled);
                }
            }

            UpdateRule(movingRule, newPriority, configurationSyncronizationEnabled);
        }

        private void UpdateRule(IRule landetroRule, int priority, bool isMultiNode)
        {
            // The new priority is written through m_cs first. The queued multi-node entry is given
            // the priority explicitly, so it carries the value just set.
            landetroRule.SetValue("PRIORITY", priority);
            m_cs.Write(landetroRule, false);

            if (isMultiNode)
            {
                CMultiNodeHandler.AddEntry(GetAdvancedFilteringFromLandetroRule(landetroRule, priority: priority),
                    Module.MailIntelligence, MultiNodeAction.UpdateSettings);
            }
        }

        /// <summary>
        /// Saves the rule to db.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        private void SaveRuleToDB(string id, bool enabled)
        {
            CheckArgumentForNull(id, "id");
            var startIndex = id.IndexOf("Rule://");

            if (startIndex < 0 || startIndex + RuleNameLength > id.Length)
            {
                throw new InvalidOperationException(string.Format("{0} should contain Rule:// and should be contain at least {1} characters after.", "id", RuleNameLength));
            }

            // Converts the &lt; and &gt; entity text in the cut-out name back to < and > before
            // the lookup.
            string ruleName = id.Substring(startIndex, RuleNameLength).Replace("&lt;", "<").Replace("&gt;", ">");
            IRule landetroRule = m_cs.Read(ruleName);
            landetroRule.SetValue("ENABLERULE", enabled);
            m_cs.Write(landetroRule, false);

            var cs = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            var configurationSyncronizationEnabled = cs.MultiNodeSetup.Status != MultiNodeStatus.Idle;
            // The queued entry uses the enabled value passed in, rather than re-reading ENABLERULE
            // from the rule.
            if (configurationSyncronizationEnabled)
            {
                CMultiNodeHandler.AddEntry(GetAdvancedFilteringFromLandetroRule(landetroRule, enabled: enabled),
                    Module.MailIntelligence, MultiNodeAction.UpdateSettings);
            }

            landetroRule.Close();
        }

        private static MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering GetAdvancedFilteringFromLandetroRule(IRule landetroRule, bool? enabled = null,
            int? priority = null)
        {
            // Copies each stored value into a new AdvancedFiltering object. The optional enabled
            // and priority arguments, when given, replace the stored ENABLERULE and PRIORITY
            // values through ??.
            MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering advancedFiltering = new MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering
            {
                ActionType = Convert.ToInt32(landetroRule.GetValue("ACTIONTYPE")),
                AutoSanitize = Convert.ToBoolean(landetroRule.GetValue("AUTOSANITIZE")),
                Block = Convert.ToBoolean(landetroRule.GetValue("BLOCK")),
                CheckAttachmentContent = Convert.ToBoolean(landetroRule.GetValue("CHKATTACHCONTENT")),
                CheckAttachmentName = Convert.ToBoolean(landetroRule.GetValue("CHKATTACHNAME")),
                CheckBody = Convert.ToBoolean(landetroRule.GetValue("CHKBODY")),
                CheckHeaders = Convert.ToBoolean(landetroRule.GetValue("CHKHEADERS")),
                CheckSubject = Convert.ToBoolean(landetroRule.GetValue("CHKSUBJECT")),
                Contains = Convert.ToBoolean(landetroRule.GetValue("CONTAINS")),
                DisplayName = landetroRule.GetValue("DISPLAYNAME").ToString(),
                Enabled = enabled ?? Convert.ToBoolean(landetroRule.GetValue("ENABLERULE")),
                EndsWith = Convert.ToBoolean(landetroRule.GetValue("ENDSWITH")),
                ExcludeUsers = Convert.ToBoolean(landetroRule.GetValue("EXCLUDE")),
                Inbound = Convert.ToBoolean(landetroRule.GetValue("INBOUND")),
                Log = Convert.ToBoolean(landetroRule.GetValue("LOG")),
                LogFile = landetroRule.GetValue("LOGFILE").ToString(),
                MatchesExactly = Convert.ToBoolean(landetroRule.GetValue("MATCHESEXACTLY")),
                MatchesRegex = Convert.ToBoolean(landetroRule.GetValue("MATCHESREGEX")),
                MoveToFolder = landetroRule.GetValue("MOVETOFOLDER").ToString(),
                NotifyManager = Convert.ToBoolean(landetroRule.GetValue("NOTIFYMANAGER")),
                NotifyUser = Convert.ToBoolean(landetroRule.GetValue("NOTIFYUSER")),
                Outbound = Convert.ToBoolean(landetroRule.GetValue("OUTBOUND")),
                Priority = priority ?? Convert.ToInt32(landetroRule.GetValue("PRIORITY")),
                ScanInternal = Convert.ToBoolean(landetroRule.GetValue("SCANINTERNAL")),
                SearchString = Convert.ToString(landetroRule.GetValue("SEARCHSTRING")),
                StartsWith = Convert.ToBoolean(landetroRule.GetValue("STARTSWITH"))
            };
            return advancedFiltering;
        }

        /// <summary>
        /// Saves the remove rule to db.
        /// </summary>
        /// <param name="id">The id.</param>
        private void SaveRemoveRuleToDB(string id)
        {
            // Cuts out the record id the same way the move methods do, without the entity decoding
            // that SaveRuleToDB applies.
            string ruleName = id.Substring(id.IndexOf("Rule://"), RuleNameLength);
            IRule landetroRule = m_cs.Read(ruleName);
            // The priority is read before the delete, so the gap it leaves can be closed
            // afterwards.
            int rulePriority = Convert.ToInt32(landetroRule.GetValue("PRIORITY"));
            m_cs.Delete(ruleName);

            CentralizationObj cs = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            if (cs.MultiNodeSetup.Status != MultiNodeStatus.Idle)
            {
                // The multi-node delete entry carries only the display name, read from the rule
                // object after the delete.
                CMultiNodeHandler.AddEntry(new MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering { DisplayName = landetroRule.GetValue("DISPLAYNAME").ToString() },
                    Module.MailIntelligence, MultiNodeAction.DeleteRule);
            }
            // Runs after Delete, so the deleted rule is no longer in the enumeration that gets
            // renumbered.
            SaveUpdatePrioritiesToDB(rulePriority);
            landetroRule.Close();
        }

        /// <summary>
        /// Saves the update priorities to db.
        /// </summary>
        /// <param name="deletedpriority">The deletedpriority.</param>
        private void SaveUpdatePrioritiesToDB(int deletedpriority)
        {
            CentralizationObj cs = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            var configurationSyncronizationEnabled = cs.MultiNodeSetup.Status != MultiNodeStatus.Idle;

            IEnumRules landetroBEnum = m_cs.EnumRules(String.Empty, "advancedfiltering");
            while (landetroBEnum.MoveNext())
            {
                IRule rule = landetroBEnum.CurrentRule;
                int priority = Convert.ToInt32(rule.GetValue("PRIORITY"));
                // Every rule above the deleted priority moves down one. For example, deleting 2
                // from 1, 2, 3 and 4 turns 3 into 2 and 4 into 3.
                if (priority > deletedpriority)
                {
                    UpdateRule(rule, priority - 1, configurationSyncronizationEnabled);
                }
            }
            landetroBEnum.Close();
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Raises the Init event of the page.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit, so the button and AJAX handlers are
            // attached before the rest of the page lifecycle.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnEnable.Click += new System.EventHandler(this.btnEnable_Click);
            this.btnDisable.Click += new System.EventHandler(this.btnDisable_Click);
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.radAjaxManager.AjaxRequest += new Telerik.Web.UI.RadAjaxControl.AjaxRequestDelegate(this.radAjaxManager_AjaxRequest);

        }
        #endregion
    }
}
