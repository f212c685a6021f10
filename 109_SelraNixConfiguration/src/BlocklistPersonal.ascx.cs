/*
 * Runs the personal blocklist tab of the configuration pages. Page_Load finds the user-management
 * object and only builds the tab when Active Directory is in use, filling the user drop-down once
 * from the SIDs that have blocklist entries. Choosing a user, or "All", calls LoadBlocklist, which
 * pages entries out of the personal blacklist database into the grid. Removing rows deletes each
 * checked SID/email pair and reloads the grid. The header checkbox state is kept in view state so
 * it survives rebinds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.Personal.Blacklist;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using System.Web.UI;
using MEC.Sid;

namespace SelraNix.Configuration
{
    public partial class BlocklistPersonal : TabPage
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            // Looks in Session first, then Application, then asks the remoting helper; a freshly
            // fetched object is cached in both stores so later requests skip the remote call.
            UserManagement acl = Session["ACL"] as UserManagement; 
            if (null == acl)
            {
                acl = Application["ACL"] as UserManagement; 
                if (null == acl) 
                { 
                    acl = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                    if (null != acl)
                    {
                        Session["ACL"] = acl; Application["ACL"] = acl; 
                    }
                } 
            }             
            // Without a user-management object, or when Active Directory is not used, nothing
            // below runs: no header, no script and no user list.
            if ((null != acl) && acl.UsingActiveDirectory)
            {
                // Sets the AppDomain flag that SQL Server Compact checks before it will run inside
                // a web-hosted process.
                AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
                PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/BlocklistPersonal_ascx.Header"), "~/Img/personal_blocklist.gif");
                SuffixContainer.Text = MasterClass.getLowContainerHeader();
                // The script looks up the controls by their generated client IDs, so it has to be
                // built at run time after the controls exist.
                string sep = "<script language=\"javascript\" type=\"text/javascript\">" +
                             "\r\nfunction setPersonalBlacklistEnabled()" +
                             "\r\n{" +
                             "\r\n\tvar chkPersonalizedBlocklistEnabled = document.getElementById(\"" + this.chkPersonalizedBlocklistEnabled.ClientID + "\");" +
                             "\tvar ddlPersonalUsers = document.getElementById(\"" + this.ddlPersonalUsers.ClientID + "\");" +
                             "\tvar btnRemovePersonal = document.getElementById(\"" + this.btnRemovePersonal.ClientID + "\");" +
                             "\tvar grdRulesPersonal = document.getElementById(\"" + this.grdRulesPersonal.ClientID + "\");" +
                             "\tvar keywordtbl = document.getElementById(\"tblPersonal\");   EnableDisableControl(ddlPersonalUsers, chkPersonalizedBlocklistEnabled.checked); " +
                             "\r\n   EnableDisableControl(btnRemovePersonal, chkPersonalizedBlocklistEnabled.checked); " +
                             "\r\n   EnableDisableChildren(grdRulesPersonal, chkPersonalizedBlocklistEnabled.checked); " +
                             "\r\n}" +
                             "\r\n</script>";
                // Registration is keyed by type and name, so the block is emitted once per page
                // even if Page_Load registers it again.
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "BlacklistPersonal", sep);
                ListPersonalHelper.InitializeAjax(this.Page, this.grdRulesPersonal, this.btnRemovePersonal, this.ddlPersonalUsers); 
                // On postbacks the drop-down keeps its items through view state, so the user list
                // is only read from the database on the first request.
                if (!IsPostBack)
                {
                    LoadUsers();
                }
            }
        }

        /// <summary>
        /// Copies the stored enabled flag from the BlocklistObj into the checkbox; obj must be a
        /// BlocklistObj or the cast throws.
        /// </summary>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            BlocklistObj o = (BlocklistObj)obj;
            chkPersonalizedBlocklistEnabled.Checked = o.IsPersonalizedBlocklistEnabled;
        }

        /// <summary>
        /// Writes the checkbox back into the same BlocklistObj and returns that instance.
        /// </summary>
        public override object SavePage(object obj)
        {
            BlocklistObj o = (BlocklistObj)obj;
            o.IsPersonalizedBlocklistEnabled = chkPersonalizedBlocklistEnabled.Checked;
            return obj;
        }

        protected void grdRulesPersonal_DataBound(object sender, EventArgs e)
        {
            grdRulesPersonal.MasterTableView.Columns[2].HeaderText = StringsProvider1.GetString("/BlocklistPersonal_ascx.grdRulesPersonalUser");
            grdRulesPersonal.MasterTableView.Columns[3].HeaderText = StringsProvider1.GetString("/BlocklistPersonal_ascx.grdRulesPersonalEmail");

            grdRulesPersonal.MasterTableView.Columns[2].HeaderStyle.Width = new Unit("45%");
            grdRulesPersonal.MasterTableView.Columns[3].HeaderStyle.Width = new Unit("55%");
        }

        protected void grdRulesPersonal_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Exact type comparison, so only the header row gets its texts, widths and restored
            // checkbox state.
            if (e.Item.GetType() == typeof(GridHeaderItem))
            {
                // Restores the select-all checkbox that ToggleSelectedStatePersonal or a removal
                // stored, since rebinding recreates the header.
                if (this.ViewState["personal_TopCheckBox"] != null)
                {
                    CheckBox chkHeader = (CheckBox)FindControl(e.Item, "chkPersonalHeader");
                    chkHeader.Checked = (bool)this.ViewState["personal_TopCheckBox"];
                }

                GridHeaderItem item = (GridHeaderItem)e.Item;
                item["User"].Text = StringsProvider1.GetString("/BlocklistPersonal_ascx.grdRulesPersonalUser");
                item["BlocklistedEmail"].Text = StringsProvider1.GetString("/BlocklistPersonal_ascx.grdRulesPersonalEmail");

                item["User"].Width = new Unit("45%");
                item["BlocklistedEmail"].Width = new Unit("55%");
            } 
        }

        /// <summary>
        /// Removes every row whose checkbox is ticked, using the SID and email read from the row's
        /// cells.
        /// </summary>
        protected void btnRemovePersonal_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridDataItem dataItem in grdRulesPersonal.Items)
                {
                    CheckBox chkIsActive = (CheckBox)FindControl(dataItem, "chkIsPersonalEnabled");
                    if (null != chkIsActive)
                    { 
                        if (chkIsActive.Checked)
                        {
                            GridEditableItem gEditItem = (GridEditableItem)dataItem;
                            String sid = gEditItem["SID"].Text;
                            String blocklistedEmail = gEditItem["BlocklistedEmail"].Text;

                            MasterClass.LogDebug(String.Format("Personal Blocklist Remove: SID='{0}', Email='{1}'", sid, blocklistedEmail));

                            // Each removal reloads the grid; an exception at any row ends the
                            // loop, so later checked rows are not removed.
                            RemoveItemPersonal(sid, blocklistedEmail);
                        }
                    }
                }
                // Clears the stored select-all state once removal finishes, so the next header
                // render is unchecked.
                this.ViewState["personal_TopCheckBox"] = false; 
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: " + ex); 
            }
        }


        protected void ddlPersonalUsers_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadBlocklist();
        }

        /// <summary>
        /// The page index must be set before loading, because LoadBlocklist asks the database only
        /// for that page.
        /// </summary>
        protected void grdRulesPersonal_PageIndexChanged(Object sender, GridPageChangedEventArgs e)
        {
            grdRulesPersonal.CurrentPageIndex = e.NewPageIndex;
            LoadBlocklist();
        }

        private void LoadUsers()
        {
            CPBL_DBHandler handler = new CDBFactory(SetupType.MASTER).GetPersonalBlacklistDB();
            string topLevelFolder = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, "Data\\");
            handler.Init(topLevelFolder);
            try
            { 
                ddlPersonalUsers.Items.Clear();

                List<string> allBlacklistedSIDs = handler.GetBlacklistSIDs();

                Dictionary<string, string> allSIDandUserName = new Dictionary<string, string>();

                foreach (var blacklistedSID in allBlacklistedSIDs)
                {
                    var userName = GetSId.GetDomainAndUserNameFromSid(blacklistedSID);

                    // SIDs that no longer resolve to an account are logged and left out of the
                    // list.
                    if (string.IsNullOrEmpty(userName))
                    {
                        // user does not exist (anymore)
                        MasterClass.LogWarning($"User with sid {blacklistedSID} does not exist anymore. Deleting the users items.");
                        continue;
                    }

                    // Add throws on a repeated SID; the catch below then logs it and leaves the
                    // list without the two leading entries.
                    allSIDandUserName.Add(blacklistedSID, userName);
                }

                var userNameListSortedByUserName = allSIDandUserName.ToList();

                userNameListSortedByUserName.Sort((firstPair, nextPair) =>
                {
                    return firstPair.Value.CompareTo(nextPair.Value);
                });

                foreach (KeyValuePair<string, string> d in userNameListSortedByUserName)
                { 
                    ddlPersonalUsers.Items.Add(new ListItem(d.Value, d.Key));
                }
               
                // The blank first entry has an empty value, which LoadBlocklist treats as "show
                // nothing"; the second entry's value "All" selects every user.
                ddlPersonalUsers.Items.Insert(0, new ListItem(""));
                ddlPersonalUsers.Items.Insert(1, new ListItem(StringsProvider1.GetString("/BlocklistPersonal_ascx.ddlPersonalUsersAll"), "All"));
            }
            catch (Exception exc)
            {
                MasterClass.LogError(exc.ToString());
            }
        }

        /// <summary>
        /// Handler for the header checkbox: copies its state to every row checkbox on the current
        /// page and remembers it in view state.
        /// </summary>
        protected void ToggleSelectedStatePersonal(Object sender, EventArgs e)
        {
            CheckBox chkHeader = (sender as CheckBox);
            foreach (GridDataItem dataItem in grdRulesPersonal.Items)
            {
                CheckBox chkIsActive = (CheckBox)FindControl(dataItem, "chkIsPersonalEnabled");
                chkIsActive.Checked = chkHeader.Checked;
            }
            this.ViewState["personal_TopCheckBox"] = chkHeader.Checked; 
        }

        private Control FindControl(Control control, string controlName)
        {
            Control con = control.FindControl(controlName);
            return con;
        }

        /// <summary>
        /// Depth-first search: checks all direct children first, then recurses into each child in
        /// order and returns the first match, or null if none is found.
        /// </summary>
        private Control FindControlManually(Control parentControl, string controlID)
        {
            Control resControl = null;

            // Check every direct child control 
            foreach (Control aChildControl in parentControl.Controls)
            {
                // If we find the Child which has the current control's ID
                if (aChildControl.ID == controlID)
                {
                    resControl = aChildControl;
                    break;
                }
            }

            // If we couldn't find the control. Loop through every control again 
            if (resControl == null)
            {
                foreach (Control aChildControl in parentControl.Controls)
                {
                    resControl = FindControlManually(aChildControl, controlID);
                    if (resControl != null)
                    {
                        break;
                    }
                }
            }
            return resControl;
        }

        private void RemoveItemPersonal(string sid, string blocklistedEmail)
        {
            CPBL_DBHandler handler = new CDBFactory(SetupType.MASTER).GetPersonalBlacklistDB();
            string topLevelFolder = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, "Data\\");
            handler.Init(topLevelFolder);
            try
            {
                handler.Delete(sid, blocklistedEmail); // deletes the dedicated row in database
                LoadBlocklist();
            }
            catch (Exception exc)
            {
                MasterClass.LogError(exc.ToString());
            }
        }

        /// <summary>
        /// Binds one page of entries for the selected drop-down value: a single SID, or all SIDs
        /// when the value is "all" in any case.
        /// </summary>
        private void LoadBlocklist()
        {
            CPBL_DBHandler handler = new CDBFactory(SetupType.MASTER).GetPersonalBlacklistDB();
            string topLevelFolder = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, "Data\\");
            handler.Init(topLevelFolder);

            try
            {
                // SelectedItem is the display name, SelectedValue the SID; an empty value (the
                // blank entry) skips binding, leaving the grid as it was.
                string user = ddlPersonalUsers.SelectedItem.Text;

                string sid = ddlPersonalUsers.SelectedValue;

                if (!string.IsNullOrEmpty(sid))
                {
                    int allItems = 0;
                    List<BlocklistPersonalObj> blocklistPersonal = new List<BlocklistPersonalObj>();

                    if (sid.ToLowerInvariant() != "all")
                    {
                        // The grid's page index starts at 0 while the handler is passed
                        // CurrentPageIndex + 1; the separate total count feeds VirtualItemCount
                        // for custom paging.
                        var blocklistedemails = handler.GetBlacklistedEmails(sid, grdRulesPersonal.CurrentPageIndex + 1, grdRulesPersonal.PageSize);
                        allItems = handler.GetNumberOfBlacklistedEmails(sid);
                            
                        foreach (string email in blocklistedemails)
                        {
                            BlocklistPersonalObj row = new BlocklistPersonalObj();
                            row.User = user;
                            row.BlocklistedEmail = email;
                            row.SID = sid;
                            blocklistPersonal.Add(row);
                        }
                    }
                    else
                    {
                        var blocklistPerSid = handler.GetBlacklistedEmails(grdRulesPersonal.CurrentPageIndex + 1, grdRulesPersonal.PageSize);

                        allItems = handler.GetNumberOfBlacklistedEmails();

                        foreach (KeyValuePair<string, List<string>> kvp in blocklistPerSid)
                        {
                            sid = kvp.Key;
                            // In "All" mode each SID is resolved again; an unresolved one is shown
                            // with the localized deleted-user text instead of being dropped.
                            user = GetSId.GetDomainAndUserNameFromSid(sid);
                            if (string.IsNullOrEmpty(user))
                            {
                                // user was deleted
                                user = StringsProvider1.GetString("deletedUser");
                            }
                            var blocklistedEmails = kvp.Value;
                            foreach (string email in blocklistedEmails)
                            {
                                BlocklistPersonalObj row = new BlocklistPersonalObj();
                                row.User = user;
                                row.BlocklistedEmail = email;
                                row.SID = sid;
                                blocklistPersonal.Add(row);
                            }
                        }

                    }

                    // A page can be empty while entries remain, e.g. page size 10, 11 entries,
                    // page index 1; deleting the eleventh leaves 10, page 2 returns nothing, so
                    // the index drops to 0 and the method reloads.
                    if (allItems > 0 && blocklistPersonal.Count == 0)
                    {
                        grdRulesPersonal.CurrentPageIndex--;
                        LoadBlocklist();
                        return;
                    }

                    // VirtualItemCount lets the grid draw the pager for all entries although only
                    // one page is bound.
                    grdRulesPersonal.VirtualItemCount = allItems;
                    grdRulesPersonal.DataSource = blocklistPersonal;
                    grdRulesPersonal.DataBind();
                }
            }
            catch (Exception exc)
            {
                MasterClass.LogError("Load - " + exc);
            } 
        }

        protected override void OnInit(EventArgs e)
        {
            // Runs the provider's ISupportInitialize pair after base initialization, before
            // Page_Load reads any strings from it.
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
    }
}
