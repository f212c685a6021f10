/*
 * Implements the personal whitelist tab: a checkbox that sets the personalized flag in the shared
 * WhitelistObj, plus a paged grid for viewing and deleting per-user whitelisted addresses stored
 * in a database under the product's Data folder. Page_Load does its setup only when user
 * management reports Active Directory. That setup emits a client script tying the user list,
 * remove button, grid and table to the checkbox, wires Ajax, and on first load fills the user
 * dropdown from the SIDs in the database. Choosing a user or paging reloads the grid. Remove
 * deletes each checked row, reloading after each delete, and a ViewState flag carries the header
 * checkbox state between postbacks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using System.Collections.Generic;
using Telerik.Web.UI;
using System.IO;
using MEC.Sid;
using System.Linq;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    /// <summary>
    /// The host page calls InitPage and SavePage on this control together with its other tabs.
    /// </summary>
    public class WhitelistPersonal : TabPage
    {
        protected Label PrefixContainer;
        protected CheckBox chkPersonalizedWhitelistEnabled;
        protected Label lblPwlHeader;
        protected Label lblUser;
        protected DropDownList ddlPersonalUsers;
        protected Button btnRemovePersonal;
        protected RadGrid grdRulesPersonal;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Falls back from session to application state to the remoting helper. A fetched
            // object is cached in both states for later requests.
            UserManagement userManagementObject = Session["ACL"] as UserManagement
                ?? Application["ACL"] as UserManagement;
            if (userManagementObject == null)
            {
                userManagementObject = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                if (userManagementObject != null)
                {
                    Session["ACL"] = Application["ACL"] = userManagementObject;
                }
            }
            if (userManagementObject != null && userManagementObject.UsingActiveDirectory == true)
            {
                // SQL Server Compact refuses to run inside ASP.NET unless this AppDomain flag is
                // true, so it is set before any database access on this page.
                AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
                PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/WhitelistPersonal_ascx.Header"), "~/Img/personal_whitelist.gif");
                SuffixContainer.Text = MasterClass.getLowContainerHeader();

                // Client IDs are embedded when the page renders, so the script finds the controls
                // whatever naming-container prefixes they get. When the checkbox itself is
                // disabled, the function leaves everything unchanged.
                string script =
                    "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                    "function setPersonalWhitelistEnabled()\r\n" +
                    "{\r\n" +
                    "\tvar chkPersonalizedWhitelistEnabled = document.getElementById(\"" + chkPersonalizedWhitelistEnabled.ClientID + "\");" +
                    "   if (!chkPersonalizedWhitelistEnabled.disabled){    \r\n" +
                    "\t    var ddlPersonalUsers = document.getElementById(\"" + ddlPersonalUsers.ClientID + "\");\t" +
                    "    var btnRemovePersonal = document.getElementById(\"" + btnRemovePersonal.ClientID + "\");\t" +
                    "    var grdRulesPersonal = document.getElementById(\"" + grdRulesPersonal.ClientID + "\");\t" +
                    "    var keywordtbl = document.getElementById(\"tblPersonal\");" +
                    "       EnableDisableControl(ddlPersonalUsers, chkPersonalizedWhitelistEnabled.checked); \r\n" +
                    "       EnableDisableControl(btnRemovePersonal, chkPersonalizedWhitelistEnabled.checked); \r\n" +
                    "       EnableDisableChildren(grdRulesPersonal, chkPersonalizedWhitelistEnabled.checked); \r\n" +
                    "       EnableDisableControl(keywordtbl, chkPersonalizedWhitelistEnabled.checked); \r\n" +
                    "   }\r\n" +
                    "}\r\n" +
                    "</script>";
                // Registration uses this type and a fixed key, so the script block is emitted only
                // once per page.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "WhitelistPersonal", script);
                ListPersonalHelper.InitializeAjax(this.Page, grdRulesPersonal, btnRemovePersonal, ddlPersonalUsers);
                if (!IsPostBack)
                {
                    // Users are loaded only on first load. On postbacks the dropdown keeps its
                    // items and selection.
                    LoadUsers();
                }
            }
        }

        /// <summary>
        /// Only the enabled flag comes from the settings object. Grid rows load separately when a
        /// user is chosen.
        /// </summary>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            WhitelistObj wo = (WhitelistObj)obj;
            chkPersonalizedWhitelistEnabled.Checked = wo.IsPersonalizedWhitelistEnabled;
        }

        /// <summary>
        /// Writes the flag into the object passed in and returns that same instance, so the host
        /// can chain it to the next tab.
        /// </summary>
        public override object SavePage(object obj)
        {
            WhitelistObj wo = (WhitelistObj)obj;
            wo.IsPersonalizedWhitelistEnabled = chkPersonalizedWhitelistEnabled.Checked;
            return obj;
        }


        /// <summary>
        /// Columns are addressed by position, so reordering the grid's columns changes which ones
        /// receive these headers and widths.
        /// </summary>
        protected void grdRulesPersonal_DataBound(object sender, EventArgs e)
        {
            grdRulesPersonal.MasterTableView.Columns[2].HeaderText = StringsProvider1.GetString("/WhitelistPersonal_ascx.grdRulesPersonalUser");
            grdRulesPersonal.MasterTableView.Columns[3].HeaderText = StringsProvider1.GetString("/WhitelistPersonal_ascx.grdRulesPersonalWhitelistedEmail");
            grdRulesPersonal.MasterTableView.Columns[2].HeaderStyle.Width = new Unit("45%");
            grdRulesPersonal.MasterTableView.Columns[3].HeaderStyle.Width = new Unit("55%");
        }
        /// <summary>
        /// For the header row, restores the select-all checkbox from the ViewState flag and
        /// localizes the headers by column unique name.
        /// </summary>
        protected void grdRulesPersonal_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.GetType() == typeof(GridHeaderItem))
            {
                if (ViewState["personal_TopCheckBox"] != null)
                {
                    CheckBox chkPersonalHeader = (CheckBox)FindControl(e.Item, "chkPersonalHeader");
                    chkPersonalHeader.Checked = (bool)ViewState["personal_TopCheckBox"];
                }

                var gridHeaderItem = (GridHeaderItem)e.Item;
                gridHeaderItem["User"].Text = StringsProvider1.GetString("/WhitelistPersonal_ascx.grdRulesPersonalUser");
                gridHeaderItem["WhitelistedEmail"].Text = StringsProvider1.GetString("/WhitelistPersonal_ascx.grdRulesPersonalWhitelistedEmail");
                gridHeaderItem["User"].Width = new Unit("45%");
                gridHeaderItem["WhitelistedEmail"].Width = new Unit("55%");
            }
        }

        protected void btnRemovePersonal_Click(object sender, EventArgs e)
        {
            try
            {
                // The items are snapshotted with ToList because each removal rebinds the grid.
                // With three checked rows there are three deletes and three grid reloads.
                foreach (GridDataItem item in grdRulesPersonal.Items.Cast<GridDataItem>().ToList())
                {
                    CheckBox chkIsEnabledPersonal = (CheckBox)FindControl(item, "chkIsPersonalEnabled");
                    if (chkIsEnabledPersonal != null)
                    {
                        if (chkIsEnabledPersonal.Checked)
                        {
                            string sid = item["SID"].Text;
                            string email = item["WhitelistedEmail"].Text;
                            MasterClass.LogDebug(string.Format("Personal Whitelist Remove: SID='{0}', Email='{1}'", sid, email));
                            RemoveItemPersonal(sid, email);
                        }
                    }
                }
                // Clears the remembered select-all state so the rebuilt header checkbox starts
                // unchecked.
                ViewState["personal_TopCheckBox"] = false;
            }
            catch (Exception ex)
            {
                // Failures are logged only at debug level, and the user sees no message.
                MasterClass.LogDebug("Error: " + ex);
            }
        }
        protected void ddlPersonalUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadWhitelist();
        }

        protected void grdRulesPersonal_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            // The new index must be set before reloading, because LoadWhitelist requests page
            // CurrentPageIndex + 1 from the database.
            grdRulesPersonal.CurrentPageIndex = e.NewPageIndex;
            LoadWhitelist();
        }
        /// <summary>
        /// Rebuilds the dropdown from the SIDs that have whitelist entries. Each SID is shown as
        /// its resolved domain and user name, sorted by that name and preceded by a blank entry and
        /// an "All" entry.
        /// </summary>
        private void LoadUsers()
        {
            MailEssentials.ControlLists.CDBFactory factory = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.AntiSpam);
            MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler db = factory.GetPersonalWhitelistDB();
            string DataFolderPath = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");
            db.Init(DataFolderPath);
            try
            {
                ddlPersonalUsers.Items.Clear();

                List<string> PwlUsers = db.GetWhitelistSIDs();
                Dictionary<string, string> nameSids = new Dictionary<string, string>();
                foreach (string sid in PwlUsers)
                {
                    string s = GetSId.GetDomainAndUserNameFromSid(sid);
                    // SIDs that no longer resolve are logged and left out of the dropdown.
                    if (string.IsNullOrEmpty(s))
                    {
                        MasterClass.LogWarning(string.Format("User with sid {0} does not exist anymore. Deleting the users items.", sid));
                        continue;
                    }
                    // A repeated SID would make Add throw. The catch below logs it, and the
                    // dropdown stays empty because items are added only after every SID has been
                    // resolved.
                    nameSids.Add(sid, s);
                }
                List<KeyValuePair<string, string>> sortedNameSID = nameSids.ToList();
                // Sorts by display name with a culture-aware comparison, so "CORP\alice" comes
                // before "CORP\bob".
                sortedNameSID.Sort((firstPair, nextPair) =>
                {
                    return firstPair.Value.CompareTo(nextPair.Value);
                }
                );
                foreach (KeyValuePair<string, string> kvp in sortedNameSID)
                {
                    ddlPersonalUsers.Items.Add(new ListItem(kvp.Value, kvp.Key));
                }
                // The blank first entry has an empty value, which makes LoadWhitelist do nothing.
                // The "All" entry at index 1 switches it to all-users mode; its caption uses a
                // blocklist resource key.
                ddlPersonalUsers.Items.Insert(0, new ListItem("", ""));

                ddlPersonalUsers.Items.Insert(1, new ListItem(StringsProvider1.GetString("/BlocklistPersonal_ascx.ddlPersonalUsersAll"), "All"));

            }
            catch (Exception ex)
            {
                MasterClass.LogError(ex.ToString());
            }

        }


        protected void ToggleSelectedStatePersonal(object sender, EventArgs e)
        {

            // Copies the header checkbox state to every row's checkbox and remembers it in
            // ViewState so the header is restored on rebinding.
            CheckBox headerCheckBox = (sender as CheckBox);
            foreach (GridDataItem dataItem in grdRulesPersonal.Items)
            {
                CheckBox chkIsEnabledPersonal = (CheckBox)FindControl(dataItem, "chkIsPersonalEnabled");
                // This assumes every data row contains the checkbox; a row without one would throw
                // here.
                chkIsEnabledPersonal.Checked = headerCheckBox.Checked;
            }
            ViewState["personal_TopCheckBox"] = (headerCheckBox.Checked);
        }

        /// <summary>
        /// Searches only within the given control's naming container, for example a single grid
        /// row.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control c;
            c = control.FindControl(controlName);
            return c;
        }

        /// <summary>
        /// Depth-first search by ID. It checks all direct children first, then recurses into each
        /// child in order, and returns null when nothing matches.
        /// </summary>
        private Control FindControlManually(Control parentControl, string controlID)
        {
            Control c = null;
            foreach (Control ctl in parentControl.Controls)
            {
                if (ctl.ID == controlID)
                {
                    c = ctl;
                    break;
                }
            }
            if (c == null)
            {
                foreach (Control ctl in parentControl.Controls)
                {
                    c = FindControlManually(ctl, controlID);
                    if (c != null)
                        break;
                }
            }
            return c;
        }

        /// <summary>
        /// Opens the personal whitelist database, deletes one SID and address pair, and reloads the
        /// current grid view. Errors are logged only.
        /// </summary>
        private void RemoveItemPersonal(string sid, string whitelistedEmail)
        {
            MailEssentials.ControlLists.CDBFactory factory = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.AntiSpam);
            MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler db = factory.GetPersonalWhitelistDB();
            string DataFolderPath = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");
            db.Init(DataFolderPath);
            try
            {
                db.Delete(sid, whitelistedEmail);
                LoadWhitelist();
            }
            catch (Exception ex)
            {
                MasterClass.LogError(ex.ToString());
            }
        }

        /// <summary>
        /// Fills the grid with one page of entries, either for the selected SID or for every SID.
        /// The database receives 1-based page numbers, so grid page index 0 is requested as page 1.
        /// VirtualItemCount gets the full total so the pager can show every page.
        /// </summary>
        private void LoadWhitelist()
        {
            MailEssentials.ControlLists.CDBFactory factory = new MailEssentials.ControlLists.CDBFactory(MailEssentials.ControlLists.SetupType.AntiSpam);
            MailEssentials.ControlLists.Personal.Whitelist.CPWL_DBHandler db = factory.GetPersonalWhitelistDB();
            string DataFolderPath = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");
            db.Init(DataFolderPath);
            try
            {
                // In single-user mode, the dropdown text supplies the User column for every row.
                string user = ddlPersonalUsers.SelectedItem.Text;
                string sid = ddlPersonalUsers.SelectedValue;
                if (!String.IsNullOrEmpty(sid))
                {

                    int numberOfWhitelistedEmails = 0;
                    List<WhitelistPersonalObj> wlpersonalItems = new List<WhitelistPersonalObj>();
                    // The "All" value is matched case-insensitively and triggers the all-users
                    // query.
                    if (sid.ToLowerInvariant() != "all")
                    {
                        //Data from specific sid:
                        List<string> whitelistedEmails = db.GetWhitelistedEmails(sid, grdRulesPersonal.CurrentPageIndex + 1, grdRulesPersonal.PageSize);
                        numberOfWhitelistedEmails = db.GetNumberOfWhitelistedEmails(sid);
                        foreach (string whitelistedEmail in whitelistedEmails)
                        {
                            var wlPersonalObj = new WhitelistPersonalObj();
                            wlPersonalObj.User = user;
                            wlPersonalObj.WhitelistedEmail = whitelistedEmail;
                            wlPersonalObj.SID = sid;
                            wlpersonalItems.Add(wlPersonalObj);
                        }
                    }
                    else
                    {
                        //Data from all sids:
                        Dictionary<string, List<string>> sidAndWhitelistedEmails = db.GetWhitelistedEmails(grdRulesPersonal.CurrentPageIndex + 1, grdRulesPersonal.PageSize);
                        numberOfWhitelistedEmails = db.GetNumberOfWhitelistedEmails();
                        foreach (KeyValuePair<string, List<string>> kvp in sidAndWhitelistedEmails)
                        {
                            sid = kvp.Key;
                            // In all-users mode, each SID is resolved separately. SIDs that no
                            // longer resolve are shown with the localized deleted-user text.
                            user = GetSId.GetDomainAndUserNameFromSid(sid);
                            if (string.IsNullOrEmpty(user))
                            {
                                user = StringsProvider1.GetString("deletedUser");
                            }
                            List<string> whitelistedEmails = kvp.Value;
                            foreach (string whitelistedEmail in whitelistedEmails)
                            {
                                var wlPersonalObj = new WhitelistPersonalObj();
                                wlPersonalObj.User = user;
                                wlPersonalObj.WhitelistedEmail = whitelistedEmail;
                                wlPersonalObj.SID = sid;
                                wlpersonalItems.Add(wlPersonalObj);
                            }
                        }
                    }

                    // With page size 10 and 11 entries on page index 1, deleting the 11th leaves a
                    // total of 10 and an empty page 2. The index then drops to 0 and the method
                    // recurses until a page has rows.
                    if (numberOfWhitelistedEmails > 0 && wlpersonalItems.Count == 0)
                    {
                        // the current page is empty, so walk back to the previous page
                        grdRulesPersonal.CurrentPageIndex -= 1;
                        LoadWhitelist();
                        return;
                    }
                    grdRulesPersonal.VirtualItemCount = numberOfWhitelistedEmails;
                    grdRulesPersonal.DataSource = wlpersonalItems;
                    grdRulesPersonal.DataBind();
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Load - " + ex);
            }
        }

        override protected void OnInit(EventArgs e)
        {
            // The strings provider is initialized after the base Init here, whereas the host page
            // initializes it before.
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
    }

    /// <summary>
    /// Serializable, so instances can be stored in out-of-process session state or view state.
    /// </summary>
    [Serializable]
    public class PersonalizedUsersAndWhitelist
    {
        /// <summary>
        /// Starts as an empty list, so a default-constructed instance reports no addresses rather
        /// than null. The other constructor stores the given list reference as passed.
        /// </summary>
        private List<string> whitelistedEmails = new List<string>();
        public PersonalizedUsersAndWhitelist()
        {

        }
        public PersonalizedUsersAndWhitelist(string displayName, string SID, List<string> whitelistedEmails)
        {
            this.DisplayName = displayName;
            this.SID = SID;
            this.whitelistedEmails = whitelistedEmails;
        }
        public string DisplayName { get; set; }
        public string SID { get; set; }
        public List<string> WhitelistedEmails
        {
            get { return whitelistedEmails; }
            set { whitelistedEmails = value; }
        }
    }
}
