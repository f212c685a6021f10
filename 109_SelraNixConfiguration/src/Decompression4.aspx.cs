/*
 * Shows the six numbered deq rules in a grid and lets the user enable or disable the selected
 * ones. On a fresh request Page_Load runs LoadRulesFromDB, which reads each rule from the
 * configuration service into a DataTable, keeps it in ViewState under "dt" and binds it to
 * grdRules. After that every handler works on the stored table: the IsEnabled column holds the
 * checkbox selection, and the Status column holds the shown rule state. The enable and disable
 * buttons write ENABLERULE back for each ticked rule and queue a multi-node edit when a multi-node
 * setup is active. They then store and rebind the table.
 */
using System;
using System.Data;

using System.Web.UI.WebControls;
using System.Web.UI;
using Telerik.Web.UI;
using System.Diagnostics;
using System.Web.UI.HtmlControls;


namespace SelraNix.Configuration
{
    public class Decompression4 : Page
    {
        /// <summary>
        /// One slot per rule. LoadRulesFromDB sets slot i - 1 to 1 when rule i reads as disabled,
        /// and slots of enabled rules stay 0.
        /// </summary>
        int[] disabledarray = new int[6];
        protected Label expiry_label;
        protected HtmlInputHidden __EVENTTARGET;
        protected HtmlInputHidden __EVENTARGUMENT;
        protected RadTabStrip tsTabStrip;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView pvDeq;
        protected Label PrefixContainer;
        protected Label lbDecompressionEngineDesc;
        protected Button BTN_Disable;
        protected Button BTN_Enable;
        protected RadAjaxManager radAjaxManager;
        protected RadGrid grdRules;
        protected Label SuffixContainer;
        protected Label SessionContainer;

        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Column names of the rule DataTable. OnInit replaces these defaults with localized
        /// strings before Page_Load builds the table, and grid cells are later looked up by these
        /// same names.
        /// </summary>
        string _descriptionText = "Description";
        string _status = "Status";
        /// <summary>
        /// Configuration service used for every rule read and write. It is assigned in Page_Load on
        /// each request, so the button handlers, which run after Page_Load, find it set.
        /// </summary>
        public MEC.ConfigurationServices.ConfigurationService m_cs;

        protected void Page_Load(object sender, EventArgs e)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/Decompression_aspx.Title"), "~/Img/decompression.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();
            m_cs = MasterClass.GetConfigurationServiceInstance();
            // Gives the tab its localized text; the synced branch below appends an icon to this
            // same text.
            tsTabStrip.Tabs.FindTabByValue("tbDecompression").Text =
                StringsProvider1.GetString("/Decompression_aspx.tbDecompression");

            //see if we're in CS and show the synchronization message, puts icon by tab title
            MEC.Configuration.Base.CentralizationObj csc = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            // The sync message and tab icon appear only when a multi-node setup is active (status
            // not 0) and decompression settings take part in configuration sync. This check runs
            // on postbacks too.
            if ((csc.MultiNodeSetup.Status != 0) && (csc.ConfigurationSync.IsDecompressionEnabled == true))
            {
                this.expiry_label.Text = MasterClass.GetInfoBubbleStart() +
                                            string.Format(StringsProvider1.GetString("centralizedConfigurationMessage"),
                                                            "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;")
                                            + MasterClass.GetBubbleEnd() + "<br/>";
                this.expiry_label.Visible = true;
                tsTabStrip.Tabs.FindTabByValue("tbDecompression").Text =
                    string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>",
                        this.tsTabStrip.Tabs.FindTabByValue("tbDecompression").Text);
            }

            if (!Page.IsPostBack)
            {

                //fixes problem while opening sessions for 2 different instances from same browser session
                Session["dummy"] = "dummy";

                this.SessionContainer.Text = Session.SessionID;

                // The rule table is built only on the first load; postbacks reuse the copy kept in
                // ViewState.
                LoadRulesFromDB();
                string strExpiry = "";
                // GetPageLicenseInfo fills strExpiry through ref and returns false when the page
                // is not licensed, which disables all tab content.
                if (!MasterClass.GetPageLicenseInfo(ref strExpiry, FeatureType.Any, StringsProvider1))
                {
                    RadMultiPage1.Enabled = false;
                }
                if (strExpiry.Length > 0)
                {
                    // The += keeps any sync message set above in front of the expiry text.
                    expiry_label.Text += strExpiry;
                    expiry_label.Visible = true;
                }
                // The plugin check runs only when licensing left the page enabled. If the
                // content-filtering plugin group is off, its message replaces (=) any sync or
                // expiry text set earlier.
                if (RadMultiPage1.Enabled == true)
                {
                    bool pluginEnabled = MasterClass.IsPluginGroupEnabled(MEC.Configuration.Base.GroupedPlugin.ContentFiltering);
                    if (!pluginEnabled)
                    {
                        RadMultiPage1.Enabled = pluginEnabled;
                        expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                        expiry_label.Visible = true;
                    }
                }
            }


        }

        /// <summary>
        /// Ajax Request of RadAjax Manager. This method is used to check 
        /// whether the rule got checked/unchecked by the check/uncheck event
        /// and then stores the checked state in the page's data table.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The argument has the form CheckItem_true_<n> or CheckItem_false_<n>. Characters 10
            // to 13 read "true" only in the first form; in the second they read "fals".
            if (e.Argument.Substring(0, 9) == "CheckItem")
            {
                bool IsEnabled = false;
                if (e.Argument.Substring(10, 4) == "true")
                {
                    IsEnabled = true;
                }

                int row = 0;
                if (IsEnabled == true)
                {
                    // Removing the whole prefix leaves only the number, e.g. "CheckItem_true_4"
                    // gives 4.
                    row = int.Parse(e.Argument.Replace("CheckItem_true_", ""));
                }
                else
                {
                    row = int.Parse(e.Argument.Replace("CheckItem_false_", ""));
                }
                // Maps the grid number to a table row the same way grdRules_ItemDataBound does: 4
                // / 2 - 1 = 1, the second rule, and 2 gives row 0.
                int pos = row / 2 - 1;
                DataTable dt = GetDataTable();
                DataRow row1 = dt.Rows[pos];

                // Only the IsEnabled selection changes. Description and Status are copied, and the
                // new row goes back at the same position, so row order still matches rule numbers.
                DataRow newrow = dt.NewRow();
                newrow["IsEnabled"] = IsEnabled;
                newrow[_descriptionText] = row1[_descriptionText];
                newrow[_status] = row1[_status];
                dt.Rows.RemoveAt(pos);
                dt.Rows.InsertAt(newrow, pos);
                // The stored selection is what grdRules_ItemDataBound puts back into the
                // checkboxes on the next rebind.
                StoreDataTable(dt);
            }
        }

        /// <summary>
        /// Data Bound refers to the binding of the data to the data grid.
        /// This code hides the first auto generated column
        /// and alters the width of the header column.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void grdRules_DataBound(object sender, EventArgs e)
        {

            grdRules.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRules.MasterTableView.Columns[0].HeaderStyle.Width = Unit.Pixel(50);

        }

        /// <summary>
        /// After the datagrid is constructed with the database data,
        /// this code is used to style the datagrid with required checkboxes and gray colours
        /// to indicate a disabled rule.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void grdRules_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Header items get their column width and header checkbox state. Every other item is
            // used only if it is a GridDataItem, so any other item type is skipped.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int index = e.Item.RowIndex;
                GridDataItem dataItem = e.Item as GridDataItem;
                if (dataItem != null)
                {
                    // A row is shaded when its Status cell equals the localized Disabled text that
                    // LoadRulesFromDB or BTN_Disable_Click put there.
                    if (dataItem[_status].Text == StringsProvider1.GetString("/Decompression_aspx.Disabled"))
                    {
                        e.Item.Style.Add("background", "lightgray");
                    }
                    // Uses the recursive FindControl below, which also searches the item's child
                    // controls.
                    CheckBox chkIsEnabled = (CheckBox)FindControl(dataItem, "chkIsEnabled");
                    // Same index mapping as the Ajax handler, so each checkbox shows the IsEnabled
                    // value of its own table row.
                    int pos = index / 2 - 1;
                    DataTable dt = GetDataTable();
                    chkIsEnabled.Checked = Convert.ToBoolean(dt.Rows[pos]["IsEnabled"]);
                }
            }
            else
            {
                GridHeaderItem headerItem = (GridHeaderItem)e.Item;
                headerItem["CheckBoxTemplateColumn"].Width = new Unit(1);
                // ToggleSelectedState sets ViewState "TopCheckBox"; until then the header checkbox
                // keeps its default state.
                if (ViewState["TopCheckBox"] != null)
                {
                    CheckBox chkHeader = (CheckBox)FindControl(e.Item, "chkHeader");
                    chkHeader.Checked = (bool)ViewState["TopCheckBox"];
                }
            }
        }

        /// <summary>
        /// In this event the rules are enabled by the check of checkboxes and
        /// button click of BTN_Enable from frontend .aspx grid.
        /// It iterates the grid checking the chkIsEnabled - true value,
        /// refreshing the grid to show the enabled rules
        /// and calls the SaveEnableRuleToDB to store the settings in database.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BTN_Enable_Click(object sender, EventArgs e)
        {
            // j counts every grid item, ticked or not, so it stays equal to the item's table row
            // and to the rule number minus one.
            int j = 0;
            DataTable dt = GetDataTable();

            foreach (GridDataItem dataItem in grdRules.Items)
            {

                CheckBox chkIsEnabled1 = (CheckBox)FindControl(dataItem, "chkIsEnabled");
                // Only ticked items change; an item whose checkbox is not found counts as
                // unticked.
                if (chkIsEnabled1 != null && chkIsEnabled1.Checked == true)
                {
                    int pos = j;
                    DataRow row1 = dt.Rows[pos];
                    DataRow newrow = dt.NewRow();
                    newrow["IsEnabled"] = row1["IsEnabled"];
                    newrow[_descriptionText] = row1[_descriptionText];
                    // Status becomes the localized Enabled text. IsEnabled keeps the current
                    // selection, so the boxes stay ticked after the rebind.
                    newrow[_status] = StringsProvider1.GetString("/Decompression_aspx.Enabled");
                    dt.Rows.RemoveAt(pos);
                    dt.Rows.InsertAt(newrow, pos);
                    SaveEnableRuleToDB(j + 1);
                    j = j + 1;

                }
                else
                {

                    j = j + 1;
                }

            }
            // Stored before Rebind because binding fires grdRules_ItemDataBound, which reads the
            // table back from ViewState.
            StoreDataTable(dt);
            Rebind(dt);
        }

        /// <summary>
        /// In this event the rules are disabled by the check of checkboxes and
        /// button click of BTN_Disable from frontend .aspx grid.
        /// It iterates the grid checking the chkIsEnabled - true value,
        /// refreshing the grid to show the disabled rules in gray back ground
        /// and calls the SaveDisableRuleToDB to store the settings in database.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BTN_Disable_Click(object sender, EventArgs e)
        {
            // Same steps as BTN_Enable_Click, with the same counter and row replacement, but it
            // sets the Disabled text and calls SaveDisableRuleToDB.
            int j = 0;

            DataTable dt = GetDataTable();
            foreach (GridDataItem dataItem in grdRules.Items)
            {
                CheckBox chkIsEnabled1 = (CheckBox)FindControl(dataItem, "chkIsEnabled");
                if (chkIsEnabled1 != null && chkIsEnabled1.Checked == true)
                {

                    int pos = j;
                    DataRow row1 = dt.Rows[pos];
                    DataRow newrow = dt.NewRow();
                    newrow["IsEnabled"] = row1["IsEnabled"];
                    newrow[_descriptionText] = row1[_descriptionText];
                    newrow[_status] = StringsProvider1.GetString("/Decompression_aspx.Disabled");
                    dt.Rows.RemoveAt(pos);
                    dt.Rows.InsertAt(newrow, pos);
                    SaveDisableRuleToDB(j + 1);
                    j = j + 1;

                }
                else
                {

                    j = j + 1;
                }
            }
            StoreDataTable(dt);
            Rebind(dt);
        }

        /// <summary>
        /// This event toggles the header checkbox to select and deselect all the checkBoxes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox headerCheckBox = (sender as CheckBox);
            // The header state is kept in ViewState so grdRules_ItemDataBound can restore the
            // header checkbox after the rebind below.
            this.ViewState["TopCheckBox"] = headerCheckBox.Checked;


            DataTable dt = GetDataTable();
            // Changes only the selection of each row; Status and the stored ENABLERULE values stay
            // as they are until a button is clicked.
            foreach (DataRow row in dt.Rows)
            {
                row["IsEnabled"] = headerCheckBox.Checked;
            }
            // The rows are changed in the table object read from ViewState, then rebound so every
            // row checkbox follows the header.
            Rebind(dt);
        }

        private void StoreDataTable(DataTable dt)
        {
            // The whole DataTable goes into ViewState under "dt" and travels with the page between
            // postbacks.
            this.ViewState["dt"] = dt;
        }

        private DataTable GetDataTable()
        {
            // Returns null if StoreDataTable has not yet run for this page; LoadRulesFromDB runs
            // it on the first load.
            DataTable dt = (DataTable)this.ViewState["dt"];
            return dt;
        }

        private void Rebind(DataTable dt)
        {
            MasterClass.LogDebug("Rebinding");
            grdRules.DataSource = dt;
            grdRules.DataBind();
        }

        /// <summary>
        /// This method is a recursive function which finds a control of a
        /// specified type like ASP:Control in a larger composite server control
        /// </summary>
        /// <param name="control"></param>
        /// <param name="controlName"></param>
        /// <returns></returns>
        private Control FindControl(Control control, string controlName)
        {
            // Tries the control's own FindControl first, then searches each child depth-first and
            // stops at the first match. It returns null if nothing below has that ID.
            Control c = control.FindControl(controlName);
            if (c == null)
            {
                foreach (Control c1 in control.Controls)
                {
                    c = FindControl(c1, controlName);
                    if (c != null)
                    {
                        break;
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// This method is not in use.
        /// </summary>
        /// <param name="parentControl"></param>
        /// <returns></returns>
        private Control FindCheckBox(Control parentControl)
        {
            Control c = new Control();
            // Returns the first CheckBox found depth-first whose ID is not chkIsEnabled, or null
            // if there is none.
            if (parentControl.GetType() == typeof(CheckBox) && parentControl.ID != "chkIsEnabled")
            {
                return parentControl;
            }
            else
            {
                foreach (Control ctrl in parentControl.Controls)
                {
                    parentControl = FindCheckBox(ctrl);
                    if (parentControl != null)
                    {
                        return parentControl;
                    }
                }
                return null;
            }

        }

        /// <summary>
        /// This method loads the deq rule setting from the backend database
        /// and initializes the grid with corresponding rule names and their
        /// enable/disable status and links to the rule options.
        /// </summary>
        private void LoadRulesFromDB()
        {
            DataTable dt = new DataTable("Rules");
            DataColumn cRuleEnabled = new DataColumn("IsEnabled", typeof(System.Boolean));
            DataColumn cDR_Description = new DataColumn(_descriptionText, typeof(System.String));
            DataColumn cDR_Status = new DataColumn(_status, typeof(System.String));

            dt.Columns.Add(cRuleEnabled);
            dt.Columns.Add(cDR_Description);
            dt.Columns.Add(cDR_Status);

            // Rules 1 to 6 are read in order, so table row i - 1 holds rule i; the index
            // arithmetic in the handlers depends on this.
            for (int i = 1; i < 7; i++)
            {
                MEC.ConfigurationServices.IRule Rule = null;
                try
                {
                    // A read failure is traced and sends the user to error.aspx?id=1, and the
                    // response ends there.
                    Rule = m_cs.Read("Rule://deq/<" + i + ">");
                }
                catch
                {
                    System.Diagnostics.Trace.WriteLine("error:" + Request.FilePath + "- Could not access Configuration Services", "ConfigurationUI");
                    Page.Response.Redirect("error.aspx?id=1", true);
                }

                string bRuleEnabled = Rule.GetValue("ENABLERULE").ToString();
                Rule.Close();
                string rulestatus = StringsProvider1.GetString("/Decompression_aspx.Enabled");
                // ENABLERULE counts as enabled when its text is "True" or "-1"; any other value,
                // e.g. "False" or "0", marks the rule disabled.
                if (bRuleEnabled != "True" && bRuleEnabled != "-1")
                {
                    rulestatus = StringsProvider1.GetString("/Decompression_aspx.Disabled");
                    disabledarray[i - 1] = 1;
                }
                DataRow row = dt.NewRow();
                row[_status] = rulestatus;
                // IsEnabled is the row's checkbox selection, not the rule state, and starts
                // unticked for every rule.
                row["IsEnabled"] = false;


                // Each rule gets a link to deqoptions.aspx carrying its number, e.g.
                // deqoptions.aspx?deqrule=2, with a localized name chosen by rule number.
                switch (i)
                {

                    case 1:
                        row[_descriptionText] = string.Format("<a href='deqoptions.aspx?deqrule={0}'>{1}</a>", i,
                                                       StringsProvider1.GetString(
                                                           "/Decompression_aspx.grdDataPassWordProtected"));
                        break;
                    case 2:
                        row[_descriptionText] = string.Format("<a href='deqoptions.aspx?deqrule={0}'>{1}</a>", i,
                                                       StringsProvider1.GetString(
                                                           "/Decompression_aspx.grdDataCorruptedArchives"));
                        break;
                    case 3:
                        row[_descriptionText] = string.Format("<a href='deqoptions.aspx?deqrule={0}'>{1}</a>", i,
                                                       StringsProvider1.GetString(
                                                           "/Decompression_aspx.grdDataRecursive"));
                        break;
                    case 4:
                        row[_descriptionText] = string.Format("<a href='deqoptions.aspx?deqrule={0}'>{1}</a>", i,
                                                       StringsProvider1.GetString(
                                                           "/Decompression_aspx.grdDataUncompressed"));
                        break;
                    case 5:
                        row[_descriptionText] = string.Format("<a href='deqoptions.aspx?deqrule={0}'>{1}</a>", i,
                                                       StringsProvider1.GetString(
                                                           "/Decompression_aspx.grdDataAmountOfFiles"));
                        break;
                    case 6:
                        row[_descriptionText] = string.Format("<a href='deqoptions.aspx?deqrule={0}'>{1}</a>", i,
                                                       StringsProvider1.GetString(
                                                           "/Decompression_aspx.grdDataScanWithin"));
                        break;
                }
                dt.Rows.Add(row);
            }

            // Stored before binding so grdRules_ItemDataBound, which reads the table from
            // ViewState, finds it.
            StoreDataTable(dt);
            Rebind(dt);
        }

        private void SaveEnableRuleToDB(int rule)
        {
            MEC.ConfigurationServices.IRule Rule = null;
            Rule = m_cs.Read("Rule://deq/<" + rule + ">");
            Rule.SetValue("ENABLERULE", true);
            // The write happens before the multi-node check, so the local rule is saved whether or
            // not a multi-node setup is active.
            m_cs.Write(Rule, false);
            // For any multi-node status other than Disabled, a full copy of the rule's settings is
            // queued as an Edit entry, with Enabled set to true rather than read from the rule.
            if (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Disabled)
            {
                MEC.Configuration.Base.ContentFilteringRules.DecompressionEngine deq = new MEC.Configuration.Base.ContentFilteringRules.DecompressionEngine()
                {
                    ActionType = Convert.ToInt32(Rule.GetValue("ACTIONTYPE")),
                    AutoSanitize = Convert.ToBoolean(Rule.GetValue("AUTOSANITIZE")),
                    Block = Convert.ToBoolean(Rule.GetValue("BLOCK")),
                    DisplayName = Rule.GetValue("DISPLAYNAME").ToString(),
                    Enabled = true,
                    EnableExclusions = Convert.ToBoolean(Rule.GetValue("ENABLEEXCLUSIONS")),
                    Log = Convert.ToBoolean(Rule.GetValue("LOG")),
                    LogFile = Rule.GetValue("LOGFILE").ToString(),
                    MaxArchiveSize = Convert.ToInt32(Rule.GetValue("MAXARCHIVESIZE")),
                    MaxCompressFiles = Convert.ToInt32(Rule.GetValue("MAXCOMPRFILES")),
                    MaxRecursion = Convert.ToInt32(Rule.GetValue("MAXRECURSION")),
                    MoveToFolder = Rule.GetValue("MOVETOFOLDER").ToString(),
                    NotifyManager = Convert.ToBoolean(Rule.GetValue("NOTIFYMANAGER")),
                    NotifyUser = Convert.ToBoolean(Rule.GetValue("NOTIFYUSER"))
                };
                MailEssentials.ControlLists.CMultiNodeHandler.AddEntry(deq,
                    MEC.Configuration.Base.Module.ContentFiltering_DecompressionEngine,
                    MEC.Configuration.Base.MultiNodeAction.Edit);
            }
            // Closed only after the multi-node entry has read its values from the rule.
            Rule.Close();
        }

        private void SaveDisableRuleToDB(int rule)
        {
            MEC.ConfigurationServices.IRule Rule = null;
            Rule = m_cs.Read("Rule://deq/<" + rule + ">");
            // Mirrors SaveEnableRuleToDB, with both ENABLERULE and the queued Enabled value set to
            // false.
            Rule.SetValue("ENABLERULE", false);
            m_cs.Write(Rule, false);
            if (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.Disabled)
            {
                MEC.Configuration.Base.ContentFilteringRules.DecompressionEngine deq = new MEC.Configuration.Base.ContentFilteringRules.DecompressionEngine()
                {
                    ActionType = Convert.ToInt32(Rule.GetValue("ACTIONTYPE")),
                    AutoSanitize = Convert.ToBoolean(Rule.GetValue("AUTOSANITIZE")),
                    Block = Convert.ToBoolean(Rule.GetValue("BLOCK")),
                    DisplayName = Rule.GetValue("DISPLAYNAME").ToString(),
                    Enabled = false,
                    EnableExclusions = Convert.ToBoolean(Rule.GetValue("ENABLEEXCLUSIONS")),
                    Log = Convert.ToBoolean(Rule.GetValue("LOG")),
                    LogFile = Rule.GetValue("LOGFILE").ToString(),
                    MaxArchiveSize = Convert.ToInt32(Rule.GetValue("MAXARCHIVESIZE")),
                    MaxCompressFiles = Convert.ToInt32(Rule.GetValue("MAXCOMPRFILES")),
                    MaxRecursion = Convert.ToInt32(Rule.GetValue("MAXRECURSION")),
                    MoveToFolder = Rule.GetValue("MOVETOFOLDER").ToString(),
                    NotifyManager = Convert.ToBoolean(Rule.GetValue("NOTIFYMANAGER")),
                    NotifyUser = Convert.ToBoolean(Rule.GetValue("NOTIFYUSER"))
                };
                MailEssentials.ControlLists.CMultiNodeHandler.AddEntry(deq,
                    MEC.Configuration.Base.Module.ContentFiltering_DecompressionEngine,
                    MEC.Configuration.Base.MultiNodeAction.Edit);
            }
            Rule.Close();
        }

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent has already hooked the Ajax handler. The localized column names
            // are set next, before Page_Load builds or reads the rule table, so table columns and
            // cell lookups use the same names.
            base.OnInit(e);
            _descriptionText = StringsProvider1.GetString("/Decompression_aspx.grdDescription");
            _status = StringsProvider1.GetString("/Decompression_aspx.grdStatus");
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
            this.radAjaxManager.AjaxRequest += new RadAjaxControl.AjaxRequestDelegate(this.radAjaxManager_AjaxRequest);
        }
    }
}
