/*
 * Lists the stored "attachauth" rules in a Telerik grid and lets the user delete, enable, disable
 * and reorder them, or open the editor for a new rule. On the first, non-postback request,
 * Page_Load checks licensing and plugin state, then LoadRulesFromDB reads the rules, sorts them,
 * builds a seven-column DataTable, keeps it in ViewState and binds it to the grid. Button and AJAX
 * handlers act on that stored table and on the grid rows, write changes back through the
 * configuration service, and reload the table. When a multi-node setup is active, each change also
 * queues an AttachmentFiltering entry holding the rule's values. Page_Load sets the localized
 * column names on every request, and they must exist before the table is built or read.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.ConfigurationServices;
using MEC;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ContentFilteringRules;
using SelraNix.Configuration.Common;
using SelraNix.Configuration.Utilities;
using Telerik.Web.UI;
using MailEssentials.ControlLists;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    /// <summary>
    /// The overrides hand this page's grid, table storage and per-rule save operations to
    /// ListPageBase. ProcessItemStatus, HandleAjaxRequest, ToggleSelectAll, CheckArgumentForNull
    /// and the two-argument FindControl all come from that base class.
    /// </summary>
    public class AttachmentCheckingList2 : ListPageBase
    {
        /// <summary>
        /// Used by every load and save method. It is reassigned in each Page_Load, postbacks
        /// included, because ASP.NET raises button and AJAX events after Load and the page instance
        /// does not survive between requests.
        /// </summary>
        public MEC.ConfigurationServices.ConfigurationService m_cs;

        /// <summary>
        /// Page_Load fills this label in order: the sync notice is assigned, licence expiry text is
        /// appended, and the plugin-disabled message replaces whatever was there.
        /// </summary>
        protected Label expiry_label;
        protected HtmlInputHidden __EVENTTARGET;
        protected HtmlInputHidden __EVENTARGUMENT;
        protected RadTabStrip tsTabStrip;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView pvAttach;
        protected Label PrefixContainer;
        protected Label lbl_Note;
        protected Button BTN_Delete;
        protected Button BTN_Enable;
        protected Button BTN_Disable;
        protected Button BTN_AddAttRule;
        protected RadAjaxManager radAjaxManager;
        protected RadGrid grdRules;
        protected Label SuffixContainer;
        protected Label SessionContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Gives the base class the concrete grid, so the shared list logic can work on this page's
        /// rules.
        /// </summary>
        protected override RadGrid RulesGrid
        {
            get
            {
                return grdRules;
            }
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            this.radAjaxManager.AjaxRequest += new Telerik.Web.UI.RadAjaxControl.AjaxRequestDelegate(this.radAjaxManager_AjaxRequest);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs on every request. Localized labels, the schema and the centralisation notice are
        /// rebuilt each time, while the licence check, the plugin check and the initial rule load
        /// happen only on the first, non-postback request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Sets the AppDomain flag that SQL Server Compact checks before it will run inside a
            // web-hosted process.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Title")), "~/Img/attachment_checking.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainer();

            // These localized strings act as column names in the rules table and as the status
            // text compared in grdRules_ItemDataBound. They must be set before LoadRulesFromDB or
            // any handler touches the table.
            _enabled = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Enabled"));
            _disabled = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Disabled"));
            _rule = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Rule"));
            _status = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Status"));
            _priority = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Priority"));

            // Passes the same rule, status and priority column names to the base class that
            // LoadRulesFromDB uses to build the table.
            Schema = new RulesTableSchema(_rule, _status, _priority);

            // FindTabByValue returns null when no tab has this value, and the next line would then
            // throw.
            RadTab tab = this.tsTabStrip.Tabs.FindTabByValue("tbAttFilt");
            tab.Text = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.tbAttFilt"));

            /* Centralization */
            CentralizationObj centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            // The notice appears only when multi-node mode is not Off and attachment-filtering
            // sync is switched on. Both settings are read again on every request.
            if(centralizationObj.MultiNodeSetup.Status != MultiNodeStatus.Off
                && centralizationObj.ConfigurationSync.IsAttachmentFilteringEnabled)
            {
                // Assigned with =, so this notice is the starting text. A licence expiry message
                // is appended to it below, but the plugin-disabled message overwrites it.
                expiry_label.Text = MasterClass.GetInfoBubbleStart() +
                    string.Format(this.StringsProvider1.GetString("centralizedConfigurationMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") +
                    MasterClass.GetBubbleEnd() + "<br/>";
                expiry_label.Visible = true;
               
                // Appends the same sync icon to the tab caption, so the tab also shows that the
                // feature is synchronised.
                tab.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", tab.Text);
            }
            /* End of Centralization */

            if (!Page.IsPostBack)
            {
                // GetPageLicenseInfo fills this by reference; an empty string means there is
                // nothing to show.
                string ExpiryMessage = "";
                // A failed licence check disables the whole multi-page. The change is made after
                // view state tracking starts, so later postbacks and HandleAjaxRequest still see
                // the disabled state.
                if (!MasterClass.GetPageLicenseInfo(ref ExpiryMessage, FeatureType.Any, StringsProvider1))
                {
                    this.RadMultiPage1.Enabled = false;
                }
                if (ExpiryMessage.Length > 0)
                {
                    expiry_label.Text += ExpiryMessage;
                    expiry_label.Visible = true;
                }

                // The plugin check runs only when the licence left the page enabled. A disabled
                // content-filtering plugin group also disables the page, and its message replaces
                // any earlier label text.
                if (this.RadMultiPage1.Enabled)
                {
                    bool isPluginEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.ContentFiltering);
                    if (isPluginEnabled == false)
                    {
                        this.RadMultiPage1.Enabled = isPluginEnabled;
                        expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                        expiry_label.Visible = true;
                    }
                }
            }

            // Fetched on every request because the handlers that run after Load need it.
            m_cs = MasterClass.GetConfigurationServiceInstance();

            if (!Page.IsPostBack)
            {
                //dummy data for couple of sessions which makes essentials designer work .
                Session["dummy"] = "dummy";

                SessionContainer.Text = Session.SessionID; //use by JS to associate div with session .

                // Only the first request reads from the store. Postbacks work from the copy saved
                // by StoreDataTable until a handler calls this again.
                LoadRulesFromDB();
            }

            //JS function for asking confirmation on delete button press
            BTN_Delete.Attributes.Add("onclick", "return(RemoveConfirm());");

            // The note text is set on every request, postbacks included, so the label never
            // depends on view state.
            this.lbl_Note.Text = Convert.ToString(this.StringsProvider1.GetString("AttachmentCheckingList_aspx.Note"));
        }

        /// <summary>
        /// Passes the AJAX argument to the base handler, together with whether the licence and
        /// plugin checks left the multi-page enabled.
        /// </summary>
        private void radAjaxManager_AjaxRequest(object sender, Telerik.Web.UI.AjaxRequestEventArgs e)
        {
            HandleAjaxRequest(RadMultiPage1.Enabled, e.Argument);
        }

        /// <summary>
        /// The indexes follow LoadRulesFromDB's column order: 0 is IsEnabled, 4 and 5 are UpImg and
        /// DownImg, and 6 is Guid. Hiding 0 and 6 leaves the rule, status and priority columns next
        /// to the arrow cells. Adding, removing or reordering table columns shifts these indexes.
        /// </summary>
        protected void grdRules_DataBound(object sender, EventArgs e)
        {
            grdRules.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRules.MasterTableView.AutoGeneratedColumns[6].Visible = false;

            grdRules.MasterTableView.AutoGeneratedColumns[4].HeaderStyle.Width = 50;
            grdRules.MasterTableView.AutoGeneratedColumns[5].HeaderStyle.Width = 50;
        }

        /// <summary>
        /// Fires once per grid item during Rebind. Header items get blank arrow cells and their
        /// select-all state restored; data items get row shading, checkbox state and arrow images.
        /// Other item kinds fail the GridDataItem cast and are skipped.
        /// </summary>
        protected void grdRules_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int row = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    // Compares the rendered status text with the localized disabled string. Both
                    // come from the same StringsProvider key, so disabled rows are shaded gray.
                    if (item[_status].Text == _disabled)
                        e.Item.Style.Add("background", "lightgray");

                    // chkIsEnabled is the row's selection box, bound to the IsEnabled column,
                    // which LoadRulesFromDB always fills with false. The rule's real enabled state
                    // is in the status column.
                    var chk = (CheckBox)FindControl(item, "chkIsEnabled");
                    // Maps the grid row index to a table row index: RowIndex 2 gives 0, 4 gives 1
                    // and 6 gives 2. The formula therefore expects data items to report even row
                    // indexes starting at 2.
                    int i = row / 2 - 1;
                    // On the first load StoreDataTable runs before Rebind, so the table is already
                    // in ViewState when this handler fires.
                    DataTable dt = GetDataTable();
                    chk.Checked = Convert.ToBoolean(dt.Rows[i]["IsEnabled"]);

                    // The image id and the MoveUp argument both carry the grid row index, so
                    // client script can tell which row's arrow was clicked.
                    Image upImg = new Image();
                    upImg.ID = "imgUp" + row;
                    upImg.ImageUrl = "~/img/arrow_up.gif";
                    upImg.Attributes.Add("onClick", "MoveUp('" + row + "')");
                    upImg.Style.Add("cursor", "pointer");
                    item["UpImg"].Controls.Add(upImg);

                    // Built the same way as the up arrow, but it calls MoveDown with the same row
                    // index.
                    Image downImg = new Image();
                    downImg.ID = "imgDown" + row;
                    downImg.ImageUrl = "~/img/arrow_down.gif";
                    downImg.Attributes.Add("onClick", "MoveDown('" + row + "')");
                    downImg.Style.Add("cursor", "pointer");
                    item["DownImg"].Controls.Add(downImg);
                }
            }
            else
            {
                // The arrow columns get a blank header cell shrunk to 1 pixel, so no column title
                // appears above the arrows.
                var headerItem = (GridHeaderItem)e.Item;
                headerItem["UpImg"].Text = "&nbsp;";
                headerItem["UpImg"].Width = new Unit(1);
                headerItem["DownImg"].Text = "&nbsp;";
                headerItem["DownImg"].Width = new Unit(1);

                // TopCheckBox holds the select-all state across postbacks. Until it has been set,
                // the header checkbox keeps its default state.
                if (ViewState["TopCheckBox"] != null)
                {
                    CheckBox chk = (CheckBox)FindControl(e.Item, "chkHeader");
                    chk.Checked = (bool)ViewState["TopCheckBox"];
                }
            }
        }

        /// <summary>
        /// Opens the rule editor in "new rule" mode by deriving its path from this page's own path.
        /// </summary>
        protected void BTN_AddAttRule_Click(object sender, EventArgs e)
        {
            string path = Request.FilePath;
            // Replace is case-sensitive, so only a lower-case path is rewritten. For example,
            // "/x/attachmentcheckinglist2.aspx" becomes "/x/attachmentchecking2.aspx", and the
            // redirect adds "?rule=new".
            path = path.Replace("attachmentcheckinglist", "attachmentchecking");
            // Passing true ends the response, so no code after the redirect runs.
            Page.Response.Redirect(path + "?rule=new", true);
        }

        protected void BTN_Delete_Click(object sender, EventArgs e)
        {
            //We need to enumerate the checkboxes, for those that are checked we need to find their row in the table and send its guid for delete
            int rowIndex = 0;
            DataTable dt = GetDataTable();
            // rowIndex counts every grid item, ticked or not. It stays matched to dt.Rows only
            // while the grid items and the stored table rows have the same order and count.
            foreach (GridDataItem item in grdRules.Items)
            {
                CheckBox chk = (CheckBox)FindControl(item, "chkIsEnabled");
                // A missing or unticked checkbox skips the row, but rowIndex still advances.
                if (chk == null || !chk.Checked)
                {
                    rowIndex++;
                    continue;
                }
                int i = rowIndex;

                DataRow dr = dt.Rows[i];
                String strSelectedRuleName = dr[_rule].ToString();

                // Each delete also lowers the priority of every remaining rule above it. The
                // stored table is not updated inside the loop; the reload below brings it up to
                // date.
                SaveRemoveRuleToDB(strSelectedRuleName);
                rowIndex++;

            }

            // Rebuilds the table from the store, so the grid and ViewState show the deletions and
            // the renumbered priorities.
            LoadRulesFromDB();
        }

        protected void BTN_Enable_Click(object sender, EventArgs e)
        {
            // Supplies the base helper with the localized "enabled" text and the save call that
            // enables one rule.
            ProcessItemStatus(_enabled, SaveEnableRuleToDB);
        }

        protected void BTN_Disable_Click(object sender, EventArgs e)
        {
            // Same as the enable handler, but it passes the localized "disabled" text and
            // SaveDisableRuleToDB.
            ProcessItemStatus(_disabled, SaveDisableRuleToDB);
        }

        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            // The sender should be the header checkbox. Any other control type becomes null
            // through the as cast.
            ToggleSelectAll(sender as CheckBox);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Stores the rules data table in view state.
        /// </summary>
        /// <param name="dt">Rules table</param>
        protected override void StoreDataTable(DataTable dt)
        {
            // The whole table goes into ViewState, so it travels with every postback and grows
            // with the number of rules.
            ViewState["dt"] = dt;
        }

        /// <summary>
        /// Gets the rules data table from the view state.
        /// </summary>
        /// <returns></returns>
        protected override DataTable GetDataTable()
        {
            // Returns null if nothing was stored, for example on a postback whose first load never
            // reached LoadRulesFromDB.
            DataTable dt = (DataTable)ViewState["dt"];
            return dt;
        }

        /// <summary>
        /// DataBind raises grdRules_ItemDataBound for each item and grdRules_DataBound at the end,
        /// and the item handler reads the table through GetDataTable. StoreDataTable must therefore
        /// run before this.
        /// </summary>
        protected override void Rebind(DataTable dt)
        {
            grdRules.DataSource = dt;
            grdRules.DataBind();
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Builds the grid's table from the store. It enumerates the rules, sorts a list of
        /// "priority;id" strings, then reads each rule by id in that order and turns it into one
        /// row. It finishes by storing the table in ViewState and rebinding the grid.
        /// </summary>
        private void LoadRulesFromDB()
        {
            // Column order matters: the rows below are filled by index, and grdRules_DataBound
            // hides and sizes columns by the same indexes.
            DataTable dt = new DataTable("Rules");
            DataColumn dc1 = new DataColumn("IsEnabled", typeof(System.Boolean));
            DataColumn dc2 = new DataColumn(_rule, typeof(System.String));
            DataColumn dc3 = new DataColumn(_status, typeof(System.String));
            DataColumn dc4 = new DataColumn(_priority, typeof(System.String));
            DataColumn dc5 = new DataColumn("UpImg", typeof(System.String));
            DataColumn dc6 = new DataColumn("DownImg", typeof(System.String));
            DataColumn dc7 = new DataColumn("Guid", typeof(System.String));

            dt.Columns.Add(dc1);
            dt.Columns.Add(dc2);
            dt.Columns.Add(dc3);
            dt.Columns.Add(dc4);
            dt.Columns.Add(dc5);
            dt.Columns.Add(dc6);
            dt.Columns.Add(dc7);

            IEnumRules enumRule = null;
            try
            {
                // The move methods and SaveUpdatePrioritiesToDB use this same call, with an empty
                // first argument and the "attachauth" kind.
                enumRule = m_cs.EnumRules("", "attachauth");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("error:" + Request.FilePath + "- Could not access Configuration Services, " + ex, "ConfigurationUI");
                // Redirect with true aborts the request, so the null enumRule is never reached
                // below.
                Page.Response.Redirect("error.aspx?id=1", true);
            }

            // Each entry is the priority, a ';', then the record id, and AttachmentSorter orders
            // the entries. Split(';')[1] later takes only the text between the first and second
            // ';', so an id containing ';' would come back cut short.
            ArrayList alRuleList = new ArrayList();

            while (enumRule.MoveNext())
            {
                var rule = enumRule.CurrentRule;
                alRuleList.Add(rule.GetValue("PRIORITY") + ";" + rule.GetValue("RECORDID"));
            }
            // The enumerator is closed before each rule is read again by id in the loop below.
            enumRule.Close();
            alRuleList.Sort(new AttachmentSorter());

            for (int i = 0; i < alRuleList.Count; i++)
            {
                DataRow dr = dt.NewRow();
                // Each rule is read a second time, by id, to get all its values in the sorted
                // order.
                var rule = m_cs.Read(alRuleList[i].ToString().Split(';')[1]);
                bool isEnableRule = Convert.ToBoolean(rule.GetValue("ENABLERULE"));
                string ruleName = rule.GetValue("DISPLAYNAME").ToString();
                // The display name is HTML-encoded because it is placed inside the anchor markup
                // that the grid renders. The guid goes into the href as it is.
                string ruleNameFormatted = HttpUtility.HtmlEncode(ruleName);
                int rulePriority = int.Parse(rule.GetValue("PRIORITY").ToString());
                string ruleGuid = rule.GetValue("RECORDID").ToString();
                ruleName = string.Format("<a href='attachmentchecking.aspx?rule={0}'>{1}</a>", ruleGuid, ruleNameFormatted);

                // Selection boxes start unticked on every reload.
                dr[0] = false;
                dr[1] = ruleName;
                if (isEnableRule)
                    dr[2] = _enabled;
                else
                    dr[2] = _disabled;

                // The numeric priority is stored in a column declared as string.
                dr[3] = rulePriority;
                dr[4] = "";
                dr[5] = "";
                dr[6] = ruleGuid;
                dt.Rows.Add(dr);
                rule.Close();
            }

            // Stored before binding because grdRules_ItemDataBound reads the checkbox state from
            // the stored table.
            StoreDataTable(dt);
            Rebind(dt);
        }

        /// <summary>
        /// Swaps the selected rule's priority with the nearest lower priority value. For example,
        /// with priorities 1, 2 and 3 and the selected rule at 3, the scan finds 2; the rule at 2
        /// is rewritten to 3 and the selected rule to 2. A rule already at the lowest value leaves
        /// iNewPriority at -1, and nothing is written. Errors are traced, not rethrown.
        /// </summary>
        protected override void SaveMoveUpToDB(string id)
        {
            IEnumRules enumRules = null;
            try
            {
                var ruleId = id.Substring(id.IndexOf("Rule://"), 56);
                var rule = m_cs.Read(ruleId);
                int iSelectedRulePriority = Convert.ToInt32(rule.GetValue("PRIORITY"));

                int iNewPriority = -1;
                enumRules = m_cs.EnumRules("", "attachauth");

                bool foundAbove = false;
                while (enumRules.MoveNext())
                {
                    var curRule = enumRules.CurrentRule;
                    int iPriority = Convert.ToInt32(curRule.GetValue("PRIORITY"));
                    // Rules at or above the selected priority, including the selected rule itself,
                    // only set foundAbove. All other rules compete to supply the largest value
                    // below the selected priority.
                    if (iPriority >= iSelectedRulePriority)
                    {
                        foundAbove = true;
                        continue;
                    }
                    else if (iPriority > iNewPriority)
                    {
                        iNewPriority = iPriority;
                    }
                }
                if (foundAbove && iNewPriority > -1)
                {
                    bool multiNodeEnabled = (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MultiNodeStatus.Off);
                    // Reset lets the same enumerator be walked again for the write pass, so it
                    // needs closing only once, in finally.
                    enumRules.Reset();

                    while (enumRules.MoveNext())
                    {
                        var curRule = enumRules.CurrentRule;
                        // Every rule holding the target priority is moved, so duplicates of that
                        // value would all take the selected rule's old priority.
                        if (Convert.ToInt32(curRule.GetValue("PRIORITY")) == iNewPriority)
                        {
                            curRule.SetValue("PRIORITY", iSelectedRulePriority);
                            m_cs.Write(curRule, false);
                            // In multi-node mode, an entry with all the rewritten rule's values
                            // and its new priority is queued as a Save.
                            if (multiNodeEnabled)
                            {
                                int curActionType = Convert.ToInt32(curRule.GetValue("ACTIONTYPE"));
                                AttachmentFiltering objCurAttachRule = new AttachmentFiltering
                                {
                                    ActionType = Convert.ToInt32(curRule.GetValue("ACTIONTYPE"))
                                    ,
                                    AttachmentCheckingMode = Convert.ToInt32(curRule.GetValue("ATTACHFILTER"))
                                    ,
                                    AutoSanitize = Convert.ToBoolean(curRule.GetValue("AUTOSANITIZE"))
                                    ,
                                    Block = Convert.ToBoolean(curRule.GetValue("BLOCK"))
                                    ,
                                    CheckAttachEx = Convert.ToBoolean(curRule.GetValue("CHKATTACHEX"))
                                    ,
                                    CheckFileTypeSize = Convert.ToBoolean(curRule.GetValue("CHKFILETYPESIZE"))
                                    ,
                                    CheckInbound = Convert.ToBoolean(curRule.GetValue("CHKINBOUND"))
                                    ,
                                    CheckOutbound = Convert.ToBoolean(curRule.GetValue("CHKOUTBOUND"))
                                    ,
                                    CheckSize = Convert.ToBoolean(curRule.GetValue("CHKATTACHSIZE"))
                                    ,
                                    CheckType = Convert.ToInt32(curRule.GetValue("CHECKTYPE"))
                                    ,
                                    DisplayName = curRule.GetValue("DISPLAYNAME").ToString()
                                    ,
                                    Enabled = Convert.ToBoolean(curRule.GetValue("ENABLERULE"))
                                    ,
                                    ExcludeUsers = Convert.ToBoolean(curRule.GetValue("EXCLUDE"))
                                    ,
                                    Log = Convert.ToBoolean(curRule.GetValue("LOG"))
                                    ,
                                    LogFile = curRule.GetValue("LOGFILE").ToString()
                                    ,
                                    MaxAttachmentSize = Convert.ToInt32(curRule.GetValue("BLOCKATTSIZE"))
                                    ,
                                    MaxFileTypeSize = Convert.ToInt32(curRule.GetValue("MAXFILETYPESIZE"))
                                    ,
                                    MoveToFolder = curRule.GetValue("MOVETOFOLDER").ToString()
                                    ,
                                    NotifyManager = Convert.ToBoolean(curRule.GetValue("NOTIFYMANAGER"))
                                    ,
                                    NotifyUser = Convert.ToBoolean(curRule.GetValue("NOTIFYUSER"))
                                    ,
                                    Priority = iSelectedRulePriority
                                    ,
                                    ScanFtpHttp = Convert.ToBoolean(curRule.GetValue("SCANFTPHTTP"))
                                    ,
                                    ScanInternal = Convert.ToBoolean(curRule.GetValue("SCANINTERNAL"))
                                };

                                CMultiNodeHandler.AddEntry(objCurAttachRule
                                    , Module.ContentFiltering
                                    , MultiNodeAction.Save);
                            }
                        }
                    }
                    // The selected rule is written after its swap partners and takes the priority
                    // they gave up.
                    rule.SetValue("PRIORITY", iNewPriority);
                    m_cs.Write(rule, false);

                    // Queues the selected rule's values with its new priority, so other nodes
                    // receive both halves of the swap.
                    if (multiNodeEnabled)
                    {
                        int selActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"));
                        AttachmentFiltering objSelAttachRule = new AttachmentFiltering
                        {
                            ActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"))
                            ,
                            AttachmentCheckingMode = Convert.ToInt32(rule.GetValue("ATTACHFILTER"))
                            ,
                            AutoSanitize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE"))
                            ,
                            Block = Convert.ToBoolean(rule.GetValue("BLOCK"))
                            ,
                            CheckAttachEx = Convert.ToBoolean(rule.GetValue("CHKATTACHEX"))
                            ,
                            CheckFileTypeSize = Convert.ToBoolean(rule.GetValue("CHKFILETYPESIZE"))
                            ,
                            CheckInbound = Convert.ToBoolean(rule.GetValue("CHKINBOUND"))
                            ,
                            CheckOutbound = Convert.ToBoolean(rule.GetValue("CHKOUTBOUND"))
                            ,
                            CheckSize = Convert.ToBoolean(rule.GetValue("CHKATTACHSIZE"))
                            ,
                            CheckType = Convert.ToInt32(rule.GetValue("CHECKTYPE"))
                            ,
                            DisplayName = rule.GetValue("DISPLAYNAME").ToString()
                            ,
                            Enabled = Convert.ToBoolean(rule.GetValue("ENABLERULE"))
                            ,
                            ExcludeUsers = Convert.ToBoolean(rule.GetValue("EXCLUDE"))
                            ,
                            Log = Convert.ToBoolean(rule.GetValue("LOG"))
                            ,
                            LogFile = rule.GetValue("LOGFILE").ToString()
                            ,
                            MaxAttachmentSize = Convert.ToInt32(rule.GetValue("BLOCKATTSIZE"))
                            ,
                            MaxFileTypeSize = Convert.ToInt32(rule.GetValue("MAXFILETYPESIZE"))
                            ,
                            MoveToFolder = rule.GetValue("MOVETOFOLDER").ToString()
                            ,
                            NotifyManager = Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"))
                            ,
                            NotifyUser = Convert.ToBoolean(rule.GetValue("NOTIFYUSER"))
                            ,
                            Priority = iNewPriority
                            ,
                            ScanFtpHttp = Convert.ToBoolean(rule.GetValue("SCANFTPHTTP"))
                            ,
                            ScanInternal = Convert.ToBoolean(rule.GetValue("SCANINTERNAL"))
                        };

                        CMultiNodeHandler.AddEntry(objSelAttachRule
                            , Module.ContentFiltering
                            , MultiNodeAction.Save);
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are only traced. The caller gets no exception, and the grid is not told
                // that the swap did not happen.
                System.Diagnostics.Trace.WriteLine("Error: SaveMoveUpToDB - " + ex.ToString(), "ConfigurationUI");
            }
            finally
            {
                // The enumerator is closed even when the read, the scan or a write throws.
                if (enumRules != null)
                    enumRules.Close();
            }
        }

        /// <summary>
        /// Works like SaveMoveUpToDB in the other direction, finding the smallest priority value
        /// above the selected one. For example, with priorities 1, 2 and 3 and the selected rule at
        /// 1, the scan finds 2; that rule becomes 1 and the selected rule becomes 2. If the
        /// selected rule already has the highest value, iNewPriority stays Int32.MaxValue and
        /// nothing changes.
        /// </summary>
        protected override void SaveMoveDownToDB(string id)
        {
            IEnumRules enumRules = null;
            try
            {
                var ruleId = id.Substring(id.IndexOf("Rule://"), 56);
                var rule = m_cs.Read(ruleId);
                int iSelectedRulePriority = Convert.ToInt32(rule.GetValue("PRIORITY"));

                int iNewPriority = Int32.MaxValue;
                enumRules = m_cs.EnumRules("", "attachauth");
                while (enumRules.MoveNext())
                {
                    var curRule = enumRules.CurrentRule;
                    int iPriority = Convert.ToInt32(curRule.GetValue("PRIORITY"));
                    // Keeps the smallest value strictly greater than the selected priority. Rules
                    // with an equal priority are ignored.
                    if ((iPriority > iSelectedRulePriority) && (iPriority < iNewPriority))
                    {
                        iNewPriority = iPriority;
                    }
                }
                if (iNewPriority < Int32.MaxValue)
                {
                    bool multiNodeEnabled = (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MultiNodeStatus.Off);
                    enumRules.Reset();
                    while (enumRules.MoveNext())
                    {
                        var curRule = enumRules.CurrentRule;
                        // As in SaveMoveUpToDB, every rule holding the target value takes the
                        // selected rule's old priority.
                        if (Convert.ToInt32(curRule.GetValue("PRIORITY")) == iNewPriority)
                        {
                            curRule.SetValue("PRIORITY", iSelectedRulePriority);
                            m_cs.Write(curRule, false);
                            if (multiNodeEnabled)
                            {
                                int curActionType = Convert.ToInt32(curRule.GetValue("ACTIONTYPE"));
                                AttachmentFiltering objCurAttachRule = new AttachmentFiltering
                                {
                                    ActionType = Convert.ToInt32(curRule.GetValue("ACTIONTYPE"))
                                    ,
                                    AttachmentCheckingMode = Convert.ToInt32(curRule.GetValue("ATTACHFILTER"))
                                    ,
                                    AutoSanitize = Convert.ToBoolean(curRule.GetValue("AUTOSANITIZE"))
                                    ,
                                    Block = Convert.ToBoolean(curRule.GetValue("BLOCK"))
                                    ,
                                    CheckAttachEx = Convert.ToBoolean(curRule.GetValue("CHKATTACHEX"))
                                    ,
                                    CheckFileTypeSize = Convert.ToBoolean(curRule.GetValue("CHKFILETYPESIZE"))
                                    ,
                                    CheckInbound = Convert.ToBoolean(curRule.GetValue("CHKINBOUND"))
                                    ,
                                    CheckOutbound = Convert.ToBoolean(curRule.GetValue("CHKOUTBOUND"))
                                    ,
                                    CheckSize = Convert.ToBoolean(curRule.GetValue("CHKATTACHSIZE"))
                                    ,
                                    CheckType = Convert.ToInt32(curRule.GetValue("CHECKTYPE"))
                                    ,
                                    DisplayName = curRule.GetValue("DISPLAYNAME").ToString()
                                    ,
                                    Enabled = Convert.ToBoolean(curRule.GetValue("ENABLERULE"))
                                    ,
                                    ExcludeUsers = Convert.ToBoolean(curRule.GetValue("EXCLUDE"))
                                    ,
                                    Log = Convert.ToBoolean(curRule.GetValue("LOG"))
                                    ,
                                    LogFile = curRule.GetValue("LOGFILE").ToString()
                                    ,
                                    MaxAttachmentSize = Convert.ToInt32(curRule.GetValue("BLOCKATTSIZE"))
                                    ,
                                    MaxFileTypeSize = Convert.ToInt32(curRule.GetValue("MAXFILETYPESIZE"))
                                    ,
                                    MoveToFolder = curRule.GetValue("MOVETOFOLDER").ToString()
                                    ,
                                    NotifyManager = Convert.ToBoolean(curRule.GetValue("NOTIFYMANAGER"))
                                    ,
                                    NotifyUser = Convert.ToBoolean(curRule.GetValue("NOTIFYUSER"))
                                    ,
                                    Priority = iSelectedRulePriority
                                    ,
                                    ScanFtpHttp = Convert.ToBoolean(curRule.GetValue("SCANFTPHTTP"))
                                    ,
                                    ScanInternal = Convert.ToBoolean(curRule.GetValue("SCANINTERNAL"))
                                };

                                CMultiNodeHandler.AddEntry(objCurAttachRule
                                    , Module.ContentFiltering
                                    , MultiNodeAction.Save);
                            }
                        }
                    }
                    // The selected rule is written last and takes the higher priority value found
                    // by the scan.
                    rule.SetValue("PRIORITY", iNewPriority);
                    m_cs.Write(rule, false);

                    if (multiNodeEnabled)
                    {
                        int selActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"));
                        var objSelAttachRule = new AttachmentFiltering
                        {
                            ActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"))
                            ,
                            AttachmentCheckingMode = Convert.ToInt32(rule.GetValue("ATTACHFILTER"))
                            ,
                            AutoSanitize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE"))
                            ,
                            Block = Convert.ToBoolean(rule.GetValue("BLOCK"))
                            ,
                            CheckAttachEx = Convert.ToBoolean(rule.GetValue("CHKATTACHEX"))
                            ,
                            CheckFileTypeSize = Convert.ToBoolean(rule.GetValue("CHKFILETYPESIZE"))
                            ,
                            CheckInbound = Convert.ToBoolean(rule.GetValue("CHKINBOUND"))
                            ,
                            CheckOutbound = Convert.ToBoolean(rule.GetValue("CHKOUTBOUND"))
                            ,
                            CheckSize = Convert.ToBoolean(rule.GetValue("CHKATTACHSIZE"))
                            ,
                            CheckType = Convert.ToInt32(rule.GetValue("CHECKTYPE"))
                            ,
                            DisplayName = rule.GetValue("DISPLAYNAME").ToString()
                            ,
                            Enabled = Convert.ToBoolean(rule.GetValue("ENABLERULE"))
                            ,
                            ExcludeUsers = Convert.ToBoolean(rule.GetValue("EXCLUDE"))
                            ,
                            Log = Convert.ToBoolean(rule.GetValue("LOG"))
                            ,
                            LogFile = rule.GetValue("LOGFILE").ToString()
                            ,
                            MaxAttachmentSize = Convert.ToInt32(rule.GetValue("BLOCKATTSIZE"))
                            ,
                            MaxFileTypeSize = Convert.ToInt32(rule.GetValue("MAXFILETYPESIZE"))
                            ,
                            MoveToFolder = rule.GetValue("MOVETOFOLDER").ToString()
                            ,
                            NotifyManager = Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"))
                            ,
                            NotifyUser = Convert.ToBoolean(rule.GetValue("NOTIFYUSER"))
                            ,
                            Priority = iNewPriority
                            ,
                            ScanFtpHttp = Convert.ToBoolean(rule.GetValue("SCANFTPHTTP"))
                            ,
                            ScanInternal = Convert.ToBoolean(rule.GetValue("SCANINTERNAL"))
                        };

                        CMultiNodeHandler.AddEntry(objSelAttachRule
                            , Module.ContentFiltering
                            , MultiNodeAction.Save);
                    }
                }

            }
            catch (Exception ex)
            {
                // Traced only. The caller gets no exception, just as in SaveMoveUpToDB.
                System.Diagnostics.Trace.WriteLine("Error: SaveMoveDownToDB - " + ex.ToString(), "ConfigurationUI");
            }
            finally
            {
                if (enumRules != null)
                    enumRules.Close();
            }
        }

        protected override void SaveEnableRuleToDB(string id)
        {
            CheckArgumentForNull(id, "id");

            var ruleId = id.Substring(id.IndexOf("Rule://"), 56);
            // Turns encoded angle brackets back into "<" and ">" before the read, because the id
            // may arrive HTML-encoded from the grid.
            var rule = m_cs.Read(ruleId.Replace("&lt;", "<").Replace("&gt;", ">"));
            rule.SetValue("ENABLERULE", true);

            m_cs.Write(rule, false);

            CentralizationObj _objCentralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            // Centralisation settings are fetched again for each rule, so a change in multi-node
            // status takes effect right away.
            if (_objCentralizationObj.MultiNodeSetup.Status != MultiNodeStatus.Off)
            {

                CMultiNodeHandler.AddEntry(new AttachmentFiltering
                {
                    ActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"))
                    ,
                    AttachmentCheckingMode = Convert.ToInt32(rule.GetValue("ATTACHFILTER"))
                    ,
                    AutoSanitize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE"))
                    ,
                    Block = Convert.ToBoolean(rule.GetValue("BLOCK"))
                    ,
                    CheckAttachEx = Convert.ToBoolean(rule.GetValue("CHKATTACHEX"))
                    ,
                    CheckFileTypeSize = Convert.ToBoolean(rule.GetValue("CHKFILETYPESIZE"))
                    ,
                    CheckInbound = Convert.ToBoolean(rule.GetValue("CHKINBOUND"))
                    ,
                    CheckOutbound = Convert.ToBoolean(rule.GetValue("CHKOUTBOUND"))
                    ,
                    CheckSize = Convert.ToBoolean(rule.GetValue("CHKATTACHSIZE"))
                    ,
                    CheckType = Convert.ToInt32(rule.GetValue("CHECKTYPE"))
                    ,
                    DisplayName = rule.GetValue("DISPLAYNAME").ToString()
                    ,
                    Enabled = true
                    ,
                    ExcludeUsers = Convert.ToBoolean(rule.GetValue("EXCLUDE"))
                    ,
                    Log = Convert.ToBoolean(rule.GetValue("LOG"))
                    ,
                    LogFile = rule.GetValue("LOGFILE").ToString()
                    ,
                    MaxAttachmentSize = Convert.ToInt32(rule.GetValue("BLOCKATTSIZE"))
                    ,
                    MaxFileTypeSize = Convert.ToInt32(rule.GetValue("MAXFILETYPESIZE"))
                    ,
                    MoveToFolder = rule.GetValue("MOVETOFOLDER").ToString()
                    ,
                    NotifyManager = Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"))
                    ,
                    NotifyUser = Convert.ToBoolean(rule.GetValue("NOTIFYUSER"))
                    ,
                    Priority = Convert.ToInt32(rule.GetValue("PRIORITY"))
                    ,
                    ScanFtpHttp = Convert.ToBoolean(rule.GetValue("SCANFTPHTTP"))
                    ,
                    ScanInternal = Convert.ToBoolean(rule.GetValue("SCANINTERNAL"))
                }
                , Module.ContentFiltering
                , MultiNodeAction.Save);
            }

            rule.Close();
        }

        /// <summary>
        /// Works like SaveEnableRuleToDB but writes false, and the queued multi-node entry has
        /// Enabled set to false.
        /// </summary>
        protected override void SaveDisableRuleToDB(string id)
        {
            CheckArgumentForNull(id, "id");

            var ruleId = id.Substring(id.IndexOf("Rule://"), 56);
            // Decodes angle brackets the same way as the enable path before reading the rule.
            var rule = m_cs.Read(ruleId.Replace("&lt;", "<").Replace("&gt;", ">"));
            rule.SetValue("ENABLERULE", false);

            m_cs.Write(rule, false);

            CentralizationObj _objCentralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            if (_objCentralizationObj.MultiNodeSetup.Status != MultiNodeStatus.Off)
            {
                CMultiNodeHandler.AddEntry(new AttachmentFiltering
                {
                    ActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"))
                    ,
                    AttachmentCheckingMode = Convert.ToInt32(rule.GetValue("ATTACHFILTER"))
                    ,
                    AutoSanitize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE"))
                    ,
                    Block = Convert.ToBoolean(rule.GetValue("BLOCK"))
                    ,
                    CheckAttachEx = Convert.ToBoolean(rule.GetValue("CHKATTACHEX"))
                    ,
                    CheckFileTypeSize = Convert.ToBoolean(rule.GetValue("CHKFILETYPESIZE"))
                    ,
                    CheckInbound = Convert.ToBoolean(rule.GetValue("CHKINBOUND"))
                    ,
                    CheckOutbound = Convert.ToBoolean(rule.GetValue("CHKOUTBOUND"))
                    ,
                    CheckSize = Convert.ToBoolean(rule.GetValue("CHKATTACHSIZE"))
                    ,
                    CheckType = Convert.ToInt32(rule.GetValue("CHECKTYPE"))
                    ,
                    DisplayName = rule.GetValue("DISPLAYNAME").ToString()
                    ,
                    Enabled = false
                    ,
                    ExcludeUsers = Convert.ToBoolean(rule.GetValue("EXCLUDE"))
                    ,
                    Log = Convert.ToBoolean(rule.GetValue("LOG"))
                    ,
                    LogFile = rule.GetValue("LOGFILE").ToString()
                    ,
                    MaxAttachmentSize = Convert.ToInt32(rule.GetValue("BLOCKATTSIZE"))
                    ,
                    MaxFileTypeSize = Convert.ToInt32(rule.GetValue("MAXFILETYPESIZE"))
                    ,
                    MoveToFolder = rule.GetValue("MOVETOFOLDER").ToString()
                    ,
                    NotifyManager = Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"))
                    ,
                    NotifyUser = Convert.ToBoolean(rule.GetValue("NOTIFYUSER"))
                    ,
                    Priority = Convert.ToInt32(rule.GetValue("PRIORITY"))
                    ,
                    ScanFtpHttp = Convert.ToBoolean(rule.GetValue("SCANFTPHTTP"))
                    ,
                    ScanInternal = Convert.ToBoolean(rule.GetValue("SCANINTERNAL"))
                }
                , Module.ContentFiltering
                , MultiNodeAction.Save);
            }

            rule.Close();
        }

        /// <summary>
        /// Reads the rule before deleting it, so its priority and display name have already been
        /// taken from it. The delete entry queued for other nodes carries only the display name.
        /// Priorities above the removed one are then shifted down.
        /// </summary>
        private void SaveRemoveRuleToDB(string id)
        {
            var ruleId = id.Substring(id.IndexOf("Rule://"), 56);
            var rule = m_cs.Read(ruleId);

            int iRulePriority = Convert.ToInt32(rule.GetValue("PRIORITY"));

            // Deletes by the same 56-character id that was read above.
            m_cs.Delete(ruleId);

            CentralizationObj _objCentralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            if (_objCentralizationObj.MultiNodeSetup.Status != MultiNodeStatus.Off)
            {
                CMultiNodeHandler.AddEntry(new AttachmentFiltering
                {
                    DisplayName = rule.GetValue("DISPLAYNAME").ToString()
                }
                    , Module.ContentFiltering
                    , MultiNodeAction.Delete);
            }
            // Runs after the delete, so the removed rule is no longer enumerated and is not
            // renumbered.
            SaveUpdatePrioritiesToDB(iRulePriority);

            rule.Close();
        }

        /// <summary>
        /// Fills the gap left by a removed priority: every rule with a priority greater than
        /// deletedpriority drops by one. For example, priorities 1, 2, 3 and 4 with 2 deleted
        /// become 1, 2 and 3. Unlike the move methods, it catches no exceptions, and the enumerator
        /// is closed only when the loop finishes normally.
        /// </summary>
        void SaveUpdatePrioritiesToDB(int deletedpriority)
        {
            bool multiNodeEnabled = (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MultiNodeStatus.Off);
            var enumRules = m_cs.EnumRules("", "attachauth");
            while (enumRules.MoveNext())
            {
                var curRule = enumRules.CurrentRule;
                int iPriority = Convert.ToInt32(curRule.GetValue("PRIORITY"));
                // Rules at or below the deleted priority keep their values.
                if (iPriority > deletedpriority)
                {
                    curRule.SetValue("PRIORITY", iPriority - 1);
                    m_cs.Write(curRule, false);

                    // Each renumbered rule is queued for other nodes with its new, decremented
                    // priority.
                    if (multiNodeEnabled)
                    {
                        AttachmentFiltering objCurAttachRule = new AttachmentFiltering
                        {
                            ActionType = Convert.ToInt32(curRule.GetValue("ACTIONTYPE"))
                            ,
                            AttachmentCheckingMode = Convert.ToInt32(curRule.GetValue("ATTACHFILTER"))
                            ,
                            AutoSanitize = Convert.ToBoolean(curRule.GetValue("AUTOSANITIZE"))
                            ,
                            Block = Convert.ToBoolean(curRule.GetValue("BLOCK"))
                            ,
                            CheckAttachEx = Convert.ToBoolean(curRule.GetValue("CHKATTACHEX"))
                            ,
                            CheckFileTypeSize = Convert.ToBoolean(curRule.GetValue("CHKFILETYPESIZE"))
                            ,
                            CheckInbound = Convert.ToBoolean(curRule.GetValue("CHKINBOUND"))
                            ,
                            CheckOutbound = Convert.ToBoolean(curRule.GetValue("CHKOUTBOUND"))
                            ,
                            CheckSize = Convert.ToBoolean(curRule.GetValue("CHKATTACHSIZE"))
                            ,
                            CheckType = Convert.ToInt32(curRule.GetValue("CHECKTYPE"))
                            ,
                            DisplayName = curRule.GetValue("DISPLAYNAME").ToString()
                            ,
                            Enabled = Convert.ToBoolean(curRule.GetValue("ENABLERULE"))
                            ,
                            ExcludeUsers = Convert.ToBoolean(curRule.GetValue("EXCLUDE"))
                            ,
                            Log = Convert.ToBoolean(curRule.GetValue("LOG"))
                            ,
                            LogFile = curRule.GetValue("LOGFILE").ToString()
                            ,
                            MaxAttachmentSize = Convert.ToInt32(curRule.GetValue("BLOCKATTSIZE"))
                            ,
                            MaxFileTypeSize = Convert.ToInt32(curRule.GetValue("MAXFILETYPESIZE"))
                            ,
                            MoveToFolder = curRule.GetValue("MOVETOFOLDER").ToString()
                            ,
                            NotifyManager = Convert.ToBoolean(curRule.GetValue("NOTIFYMANAGER"))
                            ,
                            NotifyUser = Convert.ToBoolean(curRule.GetValue("NOTIFYUSER"))
                            ,
                            Priority = iPriority - 1
                            ,
                            ScanFtpHttp = Convert.ToBoolean(curRule.GetValue("SCANFTPHTTP"))
                            ,
                            ScanInternal = Convert.ToBoolean(curRule.GetValue("SCANINTERNAL"))
                        };

                        CMultiNodeHandler.AddEntry(objCurAttachRule
                            , Module.ContentFiltering
                            , MultiNodeAction.Save);
                    }
                }
            }
            // Closed once after the single pass; nothing here resets or reuses the enumerator.
            enumRules.Close();
        }
        #endregion

    }
}
