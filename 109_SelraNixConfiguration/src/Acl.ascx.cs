/*
 * Edits the user list of the UserManagement object: each account appears as one grid row with
 * checkboxes for four roles, a lock flag and a group or user icon. The working copy lives in
 * Session["ACL"] across postbacks and is loaded into the per-request _tmp field on first use.
 * GetCurrentSettings copies checkbox states back into it, ReBind rebuilds the grid from it, and
 * SavePage validates it, stores it through the remoting helper, refreshes Application["ACL"] and
 * clears other cached application entries. The remove and lookup-window handlers read the grid
 * before rebinding, so pending checkbox edits are not lost.
 */
namespace SelraNix.Configuration
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Web.UI.WebControls;
    using MEC.Configuration.Base;
    using MEC.Sid;
    using MailEssentials.StringsProvider;
    using Telerik.Web.UI;

    public class acl : TabPage
    {
        protected Literal PrefixContainer;
        protected System.Web.UI.HtmlControls.HtmlTableRow rowDirectory;
        protected RadioButton rdbUseActiveDirectory;
        protected RadioButton rdbUseLocalMachine;
        protected Label lblRoleError;
        protected GridView GvSidRoles;
        protected Label lbError;
        protected Button BtnOpenACLWindow;
        protected RadAjaxManager radAjaxManager;
        protected Literal SuffixContainer;
        protected Button BtnOpenWin;
        protected Literal LtScript;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Per-request reference to the session's UserManagement; it is null at the start of each
        /// request, so ReBind, SavePage and the click handlers load it from Session first, and
        /// GetCurrentSettings relies on its caller having done so.
        /// </summary>
        private UserManagement _tmp;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/acl_ascx.Title"), "~/Img/access_control.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();
            if (!IsPostBack)
            {
                // On the first, non-postback request the stored ACL is read for the application
                // cache and for the session working copy; later postbacks keep working on the
                // session copy.
                Application["ACL"] = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                Session["ACL"] = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                // Columns 1 to 6 get localized headers; column 0 is not relabelled here.
                GvSidRoles.Columns[1].HeaderText = StringsProvider1.GetString("/acl_ascx._ctl0:grdCol1");
                GvSidRoles.Columns[2].HeaderText = StringsProvider1.GetString("/acl_ascx._ctl0:grdCol2");
                GvSidRoles.Columns[3].HeaderText = StringsProvider1.GetString("/acl_ascx._ctl0:grdCol3");
                GvSidRoles.Columns[4].HeaderText = StringsProvider1.GetString("/acl_ascx._ctl0:grdCol4");
                GvSidRoles.Columns[5].HeaderText = StringsProvider1.GetString("/acl_ascx._ctl0:grdCol5");
                GvSidRoles.Columns[6].HeaderText = StringsProvider1.GetString("/acl_ascx._ctl0:grdCol6");
                lbError.Text = "";
                // ReBind sets the directory radio from UsingActiveDirectory; the install-type
                // checks that follow may then override it.
                ReBind();
                // The install type decides whether the directory choice is offered: the first
                // value forces Active Directory and hides the row, "ado" shows the row only when
                // Active Directory is reachable and otherwise forces the local machine, and any
                // other type leaves the row's visibility alone.
                string installType = MasterClass.GetRemotingHelperInstance().GetInstallType();
                if (installType.ToLowerInvariant() == "gfiadcache")
                {
                    rdbUseActiveDirectory.Checked = true;
                    rowDirectory.Visible = false;
                }
                else if(installType.ToLowerInvariant() == "ado")
                {
                    bool isLinked = MasterClass.GetRemotingHelperInstance().IsActiveDirectoryAvailable();
                    if (!isLinked)
                    {
                        rdbUseLocalMachine.Checked = true;
                        rowDirectory.Visible = false;
                    }
                    else
                    {
                        rowDirectory.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called by the host page's Cancel with postback false, which rebuilds the grid from the
        /// session copy; with postback true it does nothing.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            if (!postback)
            {
                ReBind();
            }
        }

        /// <summary>
        /// Rebuilds the grid's DataTable from _tmp and stores _tmp back in Session. The column
        /// order must match the object arrays added per row: sid, display name, four role flags,
        /// icon path and the lock column. Any exception is logged and its message shown in lbError,
        /// and the grid is not rebound.
        /// </summary>
        private void ReBind()
        {
            lbError.Text = "";
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("sid", typeof(string));
                dt.Columns.Add("RoleName", typeof(string));
                dt.Columns.Add("gcbFullAdmin", typeof(bool));
                dt.Columns.Add("gcbQuarantine", typeof(bool));
                dt.Columns.Add("gcbReporting", typeof(bool));
                dt.Columns.Add("gcbRSS", typeof(bool));
                dt.Columns.Add("isGroup", typeof(string));
                dt.Columns.Add("locked", typeof(bool));

                if (_tmp == null)
                { 
                	_tmp = (UserManagement)Session["ACL"];
                }
				List<string> invalidUsers = new List<string>();
			
                foreach (User u in _tmp.UserList)
                {
                    string iGr = "~/img/unsgroup.gif";
                    if (!u.IsGroup)
                    {
                        iGr = "~/img/unsuser.gif";
                    }
                    // A user with no roles gets the Disabled role name, which changes the user
                    // object in the session list itself, not only the grid row.
                    if (u.RoleName.Count == 0) { u.RoleName.Add(Roles.Disabled.ToString()); }
                    // A missing SID is resolved from the username and kept on the user; an entry
                    // with neither SID nor username is skipped and never shown.
                    if(String.IsNullOrEmpty(u.Sid) && !String.IsNullOrEmpty(u.Username))
                    {
                        u.Sid = GetSId.GetSID(u.Username);
                    }
                    if (string.IsNullOrEmpty(u.Sid) && string.IsNullOrEmpty(u.Username))
                    {
                        continue;
                    }
                    // When the name lookup returns empty or the literal "error", the row uses the
                    // raw SID as its display name, so the account still appears and can be
                    // removed.
                    string sidName = GetSId.GetNameFromSid(u.Sid, _tmp.UsingActiveDirectory);
                    if (!string.IsNullOrEmpty(sidName) && sidName != "error")
                    {
                        // The locked column holds !u.Locked, so it is true for an account that is
                        // not locked; for example Locked true gives false in the grid.
                        dt.Rows.Add(new object[] { u.Sid, sidName, u.Contains("FullConfigAdmin"), u.Contains("QuarAdmin"), u.Contains("ReportingAdmin"), u.Contains("RssAccess"), iGr, !u.Locked});
                    }
                    else
                    {
                        MasterClass.LogDebug(string.Format("Display name cannot be resolved with SID {0}. The SID will be shown instead.", u.Sid));
                        dt.Rows.Add(new object[] { u.Sid, u.Sid, u.Contains("FullConfigAdmin"), u.Contains("QuarAdmin"), u.Contains("ReportingAdmin"), u.Contains("RssAccess"), iGr, !u.Locked});
                    }
                }
			
                foreach (string sid in invalidUsers) {
                    _tmp.DeleteUser(sid);
                    MasterClass.GetRemotingHelperInstance().SaveUserManagementObject(_tmp, true);
                }
				
                // The radio follows the object's directory setting on every rebind.
                if (_tmp.UsingActiveDirectory)
                {
                    rdbUseActiveDirectory.Checked = true;
                }
                else
                {
                    rdbUseLocalMachine.Checked = true;
                }
                // Writing back keeps the added Disabled roles and resolved SIDs in the session
                // copy.
                Session["ACL"] = _tmp;
                GvSidRoles.DataSource = dt;
                GvSidRoles.DataBind();
            }
            catch (Exception e)
            {
                MasterClass.LogDebug("Error while loading acl.ascx: " + e);
                lbError.Text = e.Message;
            }
        }

        /// <summary>
        /// Reads the grid, refuses to save while any user has none of the four roles, and otherwise
        /// stores the object, refreshes Application and rebinds. Example: a row with all four boxes
        /// cleared loses every role in GetCurrentSettings, so the loop finds it, sets lblRoleError
        /// and returns with nothing stored, while the session copy keeps the edits.
        /// </summary>
        public override void SavePage()
        {
            lbError.Text = "";
            if (_tmp == null)
            { 
                _tmp = (UserManagement)Session["ACL"];
            }
            GetCurrentSettings();
            bool valid = true;
            lblRoleError.Text = string.Empty;
            foreach (User u in _tmp.UserList)
            {
                if (!u.Contains("FullConfigAdmin") && !u.Contains("QuarAdmin") && !u.Contains("ReportingAdmin") && !u.Contains("RssAccess"))
                {
                    lblRoleError.Text = StringsProvider1.GetString("/acl_ascx.RoleError") + "<br/>";
                    valid = false;
                    break;
                }
            }
            if (!valid)
            {
                return;
            }
            // The session copy is dropped before the store and restored only if the store throws;
            // on success the final ReBind puts _tmp back into Session.
            Session.Remove("ACL");
            try
            {
                MasterClass.LogDebug("Updating XML File");
                IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
                rh.SaveUserManagementObject(_tmp, true);
                // Application gets a fresh read from the remoting helper rather than _tmp, so it
                // reflects what was actually stored.
                Application["ACL"] = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                
            }
            catch (Exception e)
            {
                MasterClass.LogDebug("Error during saving of UserManagment: " + e);
                Session["ACL"] = _tmp;
                lbError.Text = e.Message;
                return;
            }
            try
            {
                // Every application entry except ACL, removeIsOption and reportingDbChanged is
                // removed, including the per-account role arrays that Global caches under account
                // names, so each account's roles are rebuilt from the new ACL on its next request.
                string[] keys = Application.AllKeys;
                foreach (string cnt in keys)
                {
                    if (cnt != "ACL" && cnt != "removeIsOption" && cnt != "reportingDbChanged")
                    {
                        Application.Remove(cnt);
                    }
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error Cleaning Up Application: " + ex);
            }
            ReBind();
        }

        /// <summary>
        /// The link's CommandArgument carries the row's SID. Grid edits are read first so pending
        /// checkbox changes on other rows survive the rebind; the removal exists only in the
        /// session copy until SavePage stores it.
        /// </summary>
        protected void LbRemoveClick(Object sender, EventArgs e)
        {
            lbError.Text = "";
            try
            {
                if (_tmp == null)
                { 
                	_tmp = (UserManagement)Session["ACL"];
                }
				GetCurrentSettings();
                LinkButton lb = (LinkButton)sender;
                string sid = lb.CommandArgument;
                if(!string.IsNullOrEmpty(sid))
                {
                    _tmp.DeleteUser(sid);
                    Session["ACL"] = _tmp;
                }
                ReBind();
            }
            catch (Exception ex)
            {
                lbError.Text = StringsProvider1.GetString("/acl_ascx.RemoveFailed");
                MasterClass.LogDebug("Error Removing account inside acl.ascx: " + ex);
            }
        }

        /// <summary>
        /// Copies each grid row's checkboxes into _tmp by SID, setting SelectedIndex to reach each
        /// row's data key, which leaves the last row selected. FullConfigAdmin overrides the
        /// others: when it is ticked the three other roles are cleared, so Full plus Reporting
        /// stores only FullConfigAdmin. BasicUser is removed from every SID handled. An error, such
        /// as a missing checkbox, is logged and rows already handled keep their changes.
        /// </summary>
        private void GetCurrentSettings()
        {
            try
            {
                for (int row = 0; row < GvSidRoles.Rows.Count; row++)
                {
                    GvSidRoles.SelectedIndex = row;
                    if (GvSidRoles.SelectedDataKey != null)
                    {
                        string sid = GvSidRoles.SelectedDataKey.Value.ToString();
                        bool cbFullAdmin = ((CheckBox)GvSidRoles.Rows[row].FindControl("cbFullAdmin")).Checked;
                        bool cbQ = ((CheckBox)GvSidRoles.Rows[row].FindControl("cbQuarantineAccess")).Checked;
                        bool cbRep = ((CheckBox)GvSidRoles.Rows[row].FindControl("cbReporting")).Checked;
                        bool cbRss = ((CheckBox)GvSidRoles.Rows[row].FindControl("cbRss")).Checked;                       
                        if(cbFullAdmin)
                        {
                            _tmp.AddRole(sid, "FullConfigAdmin");
                            cbQ = false;
                            cbRep = false;
                            cbRss = false;
                        }
                        else
                        {
                            _tmp.DeleteRole(sid, "FullConfigAdmin");
                        }
                        if(cbQ)
                        {
                            _tmp.AddRole(sid, "QuarAdmin");
                        }
                        else
                        {
                            _tmp.DeleteRole(sid, "QuarAdmin");
                        }
                        if (cbRep)
                        {
                            _tmp.AddRole(sid, "ReportingAdmin");
                        }
                        else
                        {
                            _tmp.DeleteRole(sid, "ReportingAdmin");
                        }
                        if(cbRss)
                        {
                            _tmp.AddRole(sid, "RssAccess");
                        }
                        else
                        {
                            _tmp.DeleteRole(sid, "RssAccess");
                        }
                        _tmp.DeleteRole(sid, "BasicUser");
                    }
                }
                // The directory choice is copied back only while the radio is visible; when
                // Page_Load hid its row, the radio counts as invisible and the stored
                // UsingActiveDirectory is kept.
                if (rdbUseActiveDirectory.Visible)
                {
                    _tmp.UsingActiveDirectory = rdbUseActiveDirectory.Checked;
                }
            }
            catch (Exception e)
            {
                MasterClass.LogError("GetCurrentSettings: " + e);
            }
            // When _tmp is still null, nothing is written back to Session.
            if (_tmp != null)
            {
                Session["ACL"] = _tmp;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            base.OnInit(e);
        }

        /// <summary>
        /// Always reloads _tmp from Session rather than keeping an existing reference, then merges
        /// grid edits and rebinds; a message left in Session["messageTMP"] is shown once and
        /// removed.
        /// </summary>
        protected void BtnOpenWin_Click(object sender, System.EventArgs e)
        {
            _tmp = (UserManagement)Session["ACL"];
            GetCurrentSettings();
            ReBind();
            try
            {
                if(Session["messageTMP"] != null)
                {
                    lbError.Text = Session["messageTMP"].ToString();
                    Session.Remove("messageTMP");
                }
            }
            catch (Exception exc)
            {
                MasterClass.LogDebug("Error when processing message from acluserlookup.aspx" + exc);
            }
        }

        /// <summary>
        /// ChangeAccessControl switches the user list source to the radio's current choice, clears
        /// the changed flag, replaces the session copy with a fresh read and rebinds, which
        /// discards unsaved grid edits; ReBind only redraws from the session copy, and other
        /// arguments are ignored.
        /// </summary>
        protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument == "ChangeAccessControl")
            {
                MasterClass.GetRemotingHelperInstance().ChangeUserListSource(rdbUseActiveDirectory.Checked);
                MasterClass.GetRemotingHelperInstance().IsUserListSourceChanged = false;
                Session["ACL"] = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
                ReBind();
            }
            else if (e.Argument == "ReBind")
            {
                ReBind();
            }
        }
    }
}
