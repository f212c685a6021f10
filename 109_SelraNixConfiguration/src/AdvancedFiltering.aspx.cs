/*
 * Edits one advanced content-filtering rule, picked by the "rule" query-string value; the value
 * "new" means a rule that is not stored yet. On the first request, the stored values (or defaults
 * for a new rule) are read into an AdvancedRuleInfo and passed to every TabPage control in the
 * multipage. On Apply, each TabPage's SavePage fills one AdvancedRuleInfo in turn. The result is
 * validated and then written back through the configuration service, which also rewrites the
 * rule's user list. When multi-node setup is not disabled, the rule and per-user changes are also
 * queued with the multi-node handler; both Cancel and a successful save return to the list page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using MEC.Configuration.Base;
using MEC.Configuration.Base.ContentFilteringRules;
using MEC.ConfigurationServices;

using Telerik.Web.UI;

namespace SelraNix.Configuration
{
	public class AdvancedFiltering : System.Web.UI.Page
	{
		/// <summary>
		/// Assigned on every Page_Load. Every read, write and enumeration below goes through it, so
		/// those methods only work after Page_Load has run, which is true for the button click
		/// handlers.
		/// </summary>
		public ConfigurationService m_cs;
		public IRemotingHelper serverClass;
        protected System.Web.UI.WebControls.Label expiry_label;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected Telerik.Web.UI.RadPageView Pageview3;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The client-side validateInput result is returned from the click handler, so a false
			// result stops the postback before btnApply_Click runs.
			btnApply.Attributes.Add("onclick", "return(validateInput());");

			// FindTabByValue is checked for null first, so a tab missing from the markup is
			// skipped instead of throwing.
			if (RadTabStrip1.Tabs.FindTabByValue("tbGen", true) != null) RadTabStrip1.Tabs.FindTabByValue("tbGen", true).Text = StringsProvider1.GetString("/AdvancedFiltering_aspx.tbGen");
			if (RadTabStrip1.Tabs.FindTabByValue("tbAct", true) != null) RadTabStrip1.Tabs.FindTabByValue("tbAct", true).Text = StringsProvider1.GetString("/AdvancedFiltering_aspx.tbAct");
			if (RadTabStrip1.Tabs.FindTabByValue("tbUserFold", true) != null) RadTabStrip1.Tabs.FindTabByValue("tbUserFold", true).Text = StringsProvider1.GetString("/AdvancedFiltering_aspx.tbUserFold");

			m_cs = MasterClass.GetConfigurationServiceInstance();
			expiry_label.Visible = false;

			serverClass = MasterClass.GetRemotingHelperInstance();

			string tmp = "";
			// A failed license check disables the whole multipage but still lets the page render.
			// Any message written into tmp is shown whether or not the check passed.
			if (MasterClass.GetPageLicenseInfo(ref tmp, FeatureType.Any,StringsProvider1) == false)
			{
				RadMultiPage1.Enabled = false;
			}
			if (tmp.Length > 0)
			{
				expiry_label.Text = tmp;
				expiry_label.Visible = true;
			}

			folderhidden.Value = serverClass.GetProductFolder();

            // Controls are filled only on the first request; on postbacks the tab pages keep the
            // values the user posted, which SavePage then reads.
            if (!Page.IsPostBack)
			{
				LoadSettingsInControls();
				RadTabStrip1.SelectedIndex = 0;
				RadTabStrip1.MultiPage.SelectedIndex = 0;
			}
		}

		protected override void OnInit(EventArgs e)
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
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

        }

        /// <summary>
        /// Builds one AdvancedRuleInfo from storage and gives the same instance to every TabPage
        /// found directly inside each page view. Controls nested deeper than one level are not
        /// visited.
        /// </summary>
        private void LoadSettingsInControls()
        {
            AdvancedRuleInfo cc_Info = new AdvancedRuleInfo();
            LoadSettingsFromDB(ref cc_Info);

            foreach (RadPageView page in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < page.Controls.Count; i++)
                {
                    if (page.Controls[i] is TabPage)
                    {
                        TabPage tp = (TabPage)(page.Controls[i]);
                        tp.InitPage("", cc_Info, Page.IsPostBack);
                    }
                }
            }
        }

        /// <summary>
        /// Fills ccInfo either with defaults for a new rule or from the stored rule's named values.
        /// With isResolveNames true, user ids are turned into display names where possible. It
        /// returns true on both paths.
        /// </summary>
        private bool LoadSettingsFromDB(ref AdvancedRuleInfo ccInfo, bool isResolveNames = true)
        {
            if (Request.QueryString["rule"] == "new")
            {
                ccInfo.displayName = StringsProvider1.GetString("/AdvancedFiltering_aspx.NewDisplayName");
                ccInfo.isCheckInbound = true;
                ccInfo.isCheckOutbound = true;
                ccInfo.isCheckInternal = true;
                // Fields not set here keep the C# defaults (false, null or zero), so a new rule
                // starts with the check and match options off and a null search string.
                ccInfo.isAutoSantize = false;
                ccInfo.isBlock = true;
                ccInfo.isExclude = true;

                ccInfo.logFile = "";
                ccInfo.isLogOccurrence = false;
                ccInfo.isMoveToFolder = false;
                ccInfo.isNotifyManager = true;
                ccInfo.isNotifyUser = true;
                ccInfo.isQuarantine = true;
            }
            else
            {
                IRule landetroRule = null;
                try
                {
                    landetroRule = m_cs.Read(Request.QueryString["rule"]);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("error: " + Request.FilePath + "- Could not access Configuration Services, " + ex.ToString(), "ConfigurationUI");
                    // The redirect passes true to end the response, so on a read failure the code
                    // after the catch is not reached on this request.
                    Page.Response.Redirect("error.aspx?id=1", true);
                }

                ccInfo.displayName = landetroRule.GetValue("DISPLAYNAME").ToString();

                ccInfo.isCheckInbound = Convert.ToBoolean(landetroRule.GetValue("INBOUND"));
                ccInfo.isCheckOutbound = Convert.ToBoolean(landetroRule.GetValue("OUTBOUND"));
                ccInfo.isCheckInternal = Convert.ToBoolean(landetroRule.GetValue("SCANINTERNAL"));

                ccInfo.isAutoSantize = Convert.ToBoolean(landetroRule.GetValue("AUTOSANITIZE"));
                ccInfo.isCheckHeaders = Convert.ToBoolean(landetroRule.GetValue("CHKHEADERS"));
                ccInfo.isCheckSubject = Convert.ToBoolean(landetroRule.GetValue("CHKSUBJECT"));
                ccInfo.isCheckBody = Convert.ToBoolean(landetroRule.GetValue("CHKBODY"));
                ccInfo.isCheckAttachmentName = Convert.ToBoolean(landetroRule.GetValue("CHKATTACHNAME"));
                ccInfo.isCheckAttachmentContent = Convert.ToBoolean(landetroRule.GetValue("CHKATTACHCONTENT"));

                ccInfo.isStartsWith = Convert.ToBoolean(landetroRule.GetValue("STARTSWITH"));
                ccInfo.isEndsWith = Convert.ToBoolean(landetroRule.GetValue("ENDSWITH"));
                ccInfo.isContains = Convert.ToBoolean(landetroRule.GetValue("CONTAINS"));
                ccInfo.isMatchExactly = Convert.ToBoolean(landetroRule.GetValue("MATCHESEXACTLY"));
                ccInfo.isMatchRegex = Convert.ToBoolean(landetroRule.GetValue("MATCHESREGEX"));
                ccInfo.searchString = Convert.ToString(landetroRule.GetValue("SEARCHSTRING"));

                ccInfo.isBlock = Convert.ToBoolean(landetroRule.GetValue("BLOCK"));
                ccInfo.isNotifyUser = Convert.ToBoolean(landetroRule.GetValue("NOTIFYUSER"));
                ccInfo.isNotifyManager = Convert.ToBoolean(landetroRule.GetValue("NOTIFYMANAGER"));
                ccInfo.isLogOccurrence = Convert.ToBoolean(landetroRule.GetValue("LOG"));
                ccInfo.logFile = landetroRule.GetValue("LOGFILE").ToString();

                ccInfo.foldername = landetroRule.GetValue("MOVETOFOLDER").ToString();

                // ACTIONTYPE maps 0 to quarantine, 1 to isDeleteEmail, 2 to isDelete and 3 to
                // move-to-folder; any other stored number falls back to quarantine, e.g. 7 sets
                // isQuarantine.
                int action = Convert.ToInt32(landetroRule.GetValue("ACTIONTYPE"));
                switch (action)
                {
                    case 0:
                        ccInfo.isQuarantine = true;
                        break;

                    case 2:
                        ccInfo.isDelete = true;
                        break;

                    case 1:
                        ccInfo.isDeleteEmail = true;
                        break;

                    case 3:
                        ccInfo.isMoveToFolder = true;
                        break;

                    default:
                        ccInfo.isQuarantine = true;
                        break;
                }

                serverClass = MasterClass.GetRemotingHelperInstance();
                IEnumUsers eU = landetroRule.EnumUsers();
                // Each stored user entry is added once. It gets the resolved name when resolution
                // is on and returns a non-empty name; otherwise it keeps the raw stored value.
                while (eU.MoveNext())
                {
                    string user = eU.CurrentUser;
                    string username = string.Empty;
                    if (isResolveNames)
                    {
                        try
                        {
                            username = serverClass.ResolveUser(user);
                        }
                        catch (UserNotFoundException ex) {
                            MasterClass.LogWarning(string.Format("User with guid {0} was not found. Probably deleted. Exception: {1}", user, ex));
                        }
                    }

                    if (isResolveNames && username.Length > 0)
                    {
                        ccInfo.userList.Add(username);
                    }
                    else
                    {
                        ccInfo.userList.Add(user);
                    }
                }
                eU.Close();
                // The sort uses the default string comparison, so the tab pages see users in a
                // stable order rather than storage order.
                ccInfo.userList.Sort();

                ccInfo.isExclude = Convert.ToBoolean(landetroRule.GetValue("EXCLUDE"));

                landetroRule.Close();

            }
            return true;
        }



        /// <summary>
        /// Writes ccInfo into the stored rule, or into a new one, and then syncs the rule's user
        /// list. The old state is loaded first with unresolved ids because the multi-node diff
        /// below needs the users as stored before this save changes them.
        /// </summary>
        private void SaveSettings(AdvancedRuleInfo ccInfo)
        {
            // Sets the AppDomain flag that lets SQL Server Compact run under ASP.NET hosting,
            // which is needed before the storage calls below.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            AdvancedRuleInfo oldRuleInfo = new AdvancedRuleInfo();
            LoadSettingsFromDB(ref oldRuleInfo, false);
            IRule landetroRule;
            if (Request.QueryString["rule"] == "new")
            {
                landetroRule = m_cs.GetNewRule("Rule://advancedfiltering");

            }
            else
            {
                landetroRule = m_cs.Read(Request.QueryString["rule"]);
            }

            landetroRule.SetValue("DISPLAYNAME", ccInfo.displayName.Trim());
            landetroRule.SetValue("BLOCK", ccInfo.isBlock);
            landetroRule.SetValue("INBOUND", ccInfo.isCheckInbound);
            landetroRule.SetValue("OUTBOUND", ccInfo.isCheckOutbound);
            landetroRule.SetValue("SCANINTERNAL", ccInfo.isCheckInternal);

            // Later checks win when several action flags are set, so the order of precedence is
            // move-to-folder, then delete-email, then delete, then quarantine. For example,
            // isQuarantine and isMoveToFolder both true gives 3.
            int actionType = 0;
            if (ccInfo.isQuarantine) actionType = 0;
            if (ccInfo.isDelete) actionType = 2;
            if (ccInfo.isDeleteEmail) actionType = 1;
            if (ccInfo.isMoveToFolder) actionType = 3;

            landetroRule.SetValue("AUTOSANITIZE", ccInfo.isAutoSantize);
            landetroRule.SetValue("CHKHEADERS", ccInfo.isCheckHeaders);
            landetroRule.SetValue("CHKSUBJECT", ccInfo.isCheckSubject);
            landetroRule.SetValue("CHKBODY", ccInfo.isCheckBody);
            landetroRule.SetValue("CHKATTACHNAME", ccInfo.isCheckAttachmentName);
            landetroRule.SetValue("CHKATTACHCONTENT", ccInfo.isCheckAttachmentContent);

            landetroRule.SetValue("STARTSWITH", ccInfo.isStartsWith);
            landetroRule.SetValue("ENDSWITH", ccInfo.isEndsWith);
            landetroRule.SetValue("CONTAINS", ccInfo.isContains);
            landetroRule.SetValue("MATCHESEXACTLY", ccInfo.isMatchExactly);
            landetroRule.SetValue("MATCHESREGEX", ccInfo.isMatchRegex);
            landetroRule.SetValue("SEARCHSTRING", ccInfo.searchString);

            landetroRule.SetValue("ACTIONTYPE", actionType);

            landetroRule.SetValue("MOVETOFOLDER", ccInfo.foldername);

            landetroRule.SetValue("NOTIFYUSER", ccInfo.isNotifyUser);
            landetroRule.SetValue("NOTIFYMANAGER", ccInfo.isNotifyManager);

            landetroRule.SetValue("LOG", ccInfo.isLogOccurrence);
            // A log file value of exactly a single backslash is not written, so the stored LOGFILE
            // keeps its previous value in that case.
            if (ccInfo.logFile != @"\") landetroRule.SetValue("LOGFILE", ccInfo.logFile);

            landetroRule.SetValue("EXCLUDE", ccInfo.isExclude);

            if (Request.QueryString["rule"] != "new")
            {
                // An existing rule keeps its current priority. A new rule goes one past the
                // largest existing value, e.g. existing 0, 3 and 2 give 4, and no rules give -1 +
                // 1 = 0.
                landetroRule.SetValue("PRIORITY", landetroRule.GetValue("PRIORITY"));
            }
            else
            {
                landetroRule.SetValue("PRIORITY", GetLowestPriority() + 1);
            }

            //The reason for this pointless write is that if we dont write out the settings to the database below
            //all the users will be deleted. Writing the settings out makes sure at least one user is written out
            //so no users are deleted.
            m_cs.Write(landetroRule, false);
            // Stored users that are not in the submitted list are removed first. Submitted users
            // not yet stored are then added, so after this loop the stored set equals
            // ccInfo.userList by exact string match.
            DeletedUsers(ccInfo.userList, landetroRule);

            for (int i = 0; i < ccInfo.userList.Count; i++)
            {
                if (!UserExists(ccInfo.userList[i].ToString(), landetroRule))
                    landetroRule.AddUser(ccInfo.userList[i].ToString());
            }

            landetroRule.Close();

            // A new rule is reported to the multi-node handler as disabled. An existing rule's
            // ENABLERULE is read from a fresh copy after the save; the cast requires that value to
            // be stored as a boolean.
            bool isEnabled = false;
            if (Request.QueryString["rule"] == "new")
            {
                isEnabled = false;
            }
            else
            {
                IRule landetroRuleTemp = m_cs.Read(Request.QueryString["rule"]);
                isEnabled = (bool)landetroRuleTemp.GetValue("ENABLERULE");
                landetroRuleTemp.Close();
            }

            IRemotingHelper proxy = MasterClass.GetRemotingHelperInstance();
            CentralizationObj csoConfigObject = proxy.GetCentralizationSettings();
            // Only write in multi node mode
            if (csoConfigObject.MultiNodeSetup.Status != MultiNodeStatus.Disabled)
            {

                MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering ruleInfo = new MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering
                {
                    ActionType = actionType,
                    AutoSanitize = ccInfo.isAutoSantize,
                    Block = ccInfo.isBlock,
                    CheckAttachmentContent = ccInfo.isCheckAttachmentContent,
                    CheckAttachmentName = ccInfo.isCheckAttachmentName,
                    CheckBody = ccInfo.isCheckBody,
                    CheckHeaders = ccInfo.isCheckHeaders,
                    CheckSubject = ccInfo.isCheckSubject,
                    Contains = ccInfo.isContains,
                    DisplayName = ccInfo.displayName.Trim(),
                    Enabled = isEnabled,
                    EndsWith = ccInfo.isEndsWith,
                    ExcludeUsers = ccInfo.isExclude,
                    Inbound = ccInfo.isCheckInbound,
                    Log = ccInfo.isLogOccurrence,
                    LogFile = ccInfo.logFile,
                    MatchesExactly = ccInfo.isMatchExactly,
                    MatchesRegex = ccInfo.isMatchRegex,
                    MoveToFolder = ccInfo.foldername,
                    NotifyManager = ccInfo.isNotifyManager,
                    NotifyUser = ccInfo.isNotifyUser,
                    Outbound = ccInfo.isCheckOutbound,
                    Priority = ccInfo.priority,
                    ScanInternal = ccInfo.isCheckInternal,
                    SearchString = ccInfo.searchString,
                    StartsWith = ccInfo.isStartsWith
                };


                for (int i = 0; i < ccInfo.userList.Count; i++)
                {
                    var user = ccInfo.userList[i];

                    ruleInfo.Users.Add(new RuleUsers()
                    {
                        RuleDisplayName = ruleInfo.DisplayName,
                        RuleType = "advancedfiltering",
                        UserID = user.ToString()
                    });
                }

                // A new rule is queued only as a rule Add with its full user list. An edit is
                // queued as a rule Edit carrying the pre-save display name, followed by separate
                // user entries for the differences.
                if (Request.QueryString["rule"] == "new")
                {
                    MailEssentials.ControlLists.CMultiNodeHandler.AddEntry(ruleInfo, Module.AdvancedFiltering, MultiNodeAction.Add);
                }
                else
                {
                    ruleInfo.OldDisplayName = oldRuleInfo.displayName;
                    MailEssentials.ControlLists.CMultiNodeHandler.AddEntry(ruleInfo, Module.AdvancedFiltering, MultiNodeAction.Edit);

                    IEnumerable<string> oldUsers = oldRuleInfo.userList.OfType<string>();
                    IEnumerable<string> newUsers = ccInfo.userList.OfType<string>();

                    // Set difference between the submitted list and the stored list. For example,
                    // old {a, b} and new {b, c} queue an Add for c, and the following loop queues
                    // a Remove for a.
                    List<string> newUsersList = newUsers.Where(newUser => !oldUsers.Contains(newUser)).ToList();
                    foreach (var user in newUsersList)
                    {

                        RuleUsers ruleUserInfo = new RuleUsers()
                        {
                            RuleDisplayName = ruleInfo.DisplayName,
                            RuleType = "advancedfiltering",
                            UserID = user.ToString()
                        };

                        MailEssentials.ControlLists.CMultiNodeHandler.AddEntry(ruleUserInfo, Module.AdvancedFilteringUser, MultiNodeAction.Add);
                    }

                    List<string> removedUsersList = oldUsers.Where(oldUser => !newUsers.Contains(oldUser)).ToList();
                    foreach (var user in removedUsersList)
                    {
                        RuleUsers ruleUserInfo = new RuleUsers()
                        {
                            RuleDisplayName = ruleInfo.DisplayName,
                            RuleType = "advancedfiltering",
                            UserID = user.ToString()
                        };

                        MailEssentials.ControlLists.CMultiNodeHandler.AddEntry(ruleUserInfo, Module.AdvancedFilteringUser, MultiNodeAction.Remove);

                    }
                }
            }

        }

        /// <summary>
        /// Removes from gfirule every enumerated user that is not in the given list. The comparison
        /// is the ArrayList's Equals-based Contains, so it is exact and case-sensitive for strings.
        /// </summary>
        private void DeletedUsers(ArrayList users, IRule gfirule)
        {
            IEnumUsers eU = gfirule.EnumUsers();

            while (eU.MoveNext())
            {
                string user = eU.CurrentUser;
                if (!users.Contains(user))
                {
                    gfirule.DeleteUser(user);
                }
            }
            eU.Close();
        }

        /// <summary>
        /// Linear scan that stops at the first exact match. It enumerates the rule's users once per
        /// call, so adding n submitted users costs n full scans.
        /// </summary>
        private bool UserExists(string user, IRule gfirule)
        {
            bool found = false;
            IEnumUsers eU = gfirule.EnumUsers();

            while (eU.MoveNext() && !found)
            {
                string currUser = eU.CurrentUser;
                if (currUser == user)
                    found = true;
            }
            eU.Close();
            return found;
        }

        /// <summary>
        /// Returns the largest PRIORITY among all advancedfiltering rules, or -1 when there are
        /// none. Each rule and the enumerator are closed after use.
        /// </summary>
        private int GetLowestPriority()
        {
            IEnumRules eR = m_cs.EnumRules("", "advancedfiltering");
            int priority = -1;
            int currpriority = -2;

            while (eR.MoveNext())
            {
                IRule rule;
                rule = eR.CurrentRule;

                currpriority = Convert.ToInt32(rule.GetValue("PRIORITY"));
                if (currpriority > priority)
                    priority = currpriority;
                rule.Close();
            }
            eR.Close();
            return priority;
        }

        private void RedirectToList()
        {
            // Case-insensitive replace within the current path, e.g. "/cfg/AdvancedFiltering.aspx"
            // becomes "/cfg/advancedfilteringlist.aspx". Every occurrence in the path is replaced.
            string newUrl = Regex.Replace(Request.FilePath, "advancedfiltering", "advancedfilteringlist", RegexOptions.IgnoreCase);
            Page.Response.Redirect(newUrl, true);
        }

        /// <summary>
        /// Returns true when another advancedfiltering rule has exactly the same display name
        /// (case-sensitive). A rule whose RECORDID equals the "rule" query value is skipped, so an
        /// existing rule does not clash with itself.
        /// </summary>
        private bool CheckForRuleName(string rulename)
        {
            IEnumRules eR = m_cs.EnumRules("", "advancedfiltering");
            string strName = "";
            string tempRuleName = rulename;
            bool found = false;

            while (eR.MoveNext())
            {
                IRule rule;
                rule = eR.CurrentRule;

                strName = rule.GetValue("DISPLAYNAME").ToString();
                string ruleId = rule.GetValue("RECORDID").ToString();
                rule.Close();
                if (strName == tempRuleName && ruleId != Request.QueryString["rule"])
                {
                    found = true;
                    break;
                }
            }
            eR.Close();
            return found;
        }



        /// <summary>
        /// Gathers the form into one AdvancedRuleInfo. Each TabPage receives the object returned by
        /// the previous one, so a later page can overwrite fields set by an earlier one. Validation
        /// then runs in this order: name, regex, duplicate name; only when all pass is the rule
        /// saved and the list shown.
        /// </summary>
        private void btnApply_Click(object sender, System.EventArgs e)
        {
            AdvancedRuleInfo ccInfo = new AdvancedRuleInfo();

            foreach (RadPageView page in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < page.Controls.Count; i++)
                {
                    if (page.Controls[i] is TabPage)
                    {
                        TabPage tp = (TabPage)(page.Controls[i]);
                        ccInfo = (AdvancedRuleInfo)tp.SavePage(ccInfo);
                    }
                }
            }

            // A null name from the tab pages becomes empty, and the trim lets the duplicate check
            // compare the same text that SaveSettings stores.
            ccInfo.displayName = (ccInfo.displayName ?? string.Empty).Trim();
            if (!IsValidRuleDisplayName(ccInfo.displayName))
            {
                expiry_label.Visible = true;
                expiry_label.Text = string.Format(@"<img src='../../Img/warning.gif' /> <b>{0}</b>", "Rule name contains invalid characters.");
                return;
            }

            if (ccInfo.isMatchRegex)
            {
                string regexError;
                // The search string is only compiled-checked when regex matching is chosen. The
                // validator's message is HTML-encoded because the label text is emitted as raw
                // markup.
                if (!AdvancedFilteringRegexValidator.TryValidate(ccInfo.searchString, out regexError))
                {
                    expiry_label.Visible = true;
                    expiry_label.Text = string.Format(@"<img src='../../Img/warning.gif' /> <b>{0}</b> {1}",
                        StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.RegexError"),
                        HttpUtility.HtmlEncode(regexError));
                    return;
                }
            }

            // The new and edit branches run the same steps; CheckForRuleName's RECORDID comparison
            // is what separates the two cases.
            if (Request.QueryString["rule"] == "new")
            {
                if (!(CheckForRuleName(ccInfo.displayName)))
                {
                    SaveSettings(ccInfo);
                    RedirectToList();
                }
                else
                {
                    expiry_label.Visible = true;
                    expiry_label.Text = string.Format(@"<img src='../../Img/warning.gif' /> <b>{0}</b>", StringsProvider1.GetString("/AdvancedFiltering_aspx.ErrorAlreadyExists"));
                }
            }
            else
            {
                if (!(CheckForRuleName(ccInfo.displayName)))
                {
                    SaveSettings(ccInfo);
                    RedirectToList();
                }
                else
                {
                    expiry_label.Visible = true;
                    expiry_label.Text = string.Format(@"<img src='../../Img/warning.gif' /> <b>{0}</b>", StringsProvider1.GetString("/AdvancedFiltering_aspx.ErrorAlreadyExists"));
                }
            }
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only names and any name containing '&lt;' or '&gt;';
        /// every other character is allowed.
        /// </summary>
        private static bool IsValidRuleDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return false;
            }

            return displayName.IndexOf('<') < 0
                && displayName.IndexOf('>') < 0;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            RedirectToList();
        }



	}

	/// <summary>
	/// Plain data carrier passed between storage, the tab pages and SaveSettings. The four action
	/// flags (isQuarantine, isDelete, isDeleteEmail, isMoveToFolder) are resolved to one ACTIONTYPE
	/// number when saved.
	/// </summary>
	public class AdvancedRuleInfo
	{
		//GENERAL
		public string displayName;
		public int priority;
		public bool isExclude;
		public bool isEnabled;
		
		//SCANNING INCLUDE
		public bool isCheckInbound;
		public bool isCheckOutbound;
		public bool isCheckInternal;

		//SCANNING OPTIONS
		public bool isCheckHeaders;
		public bool isCheckSubject;
		public bool isCheckBody;
		public bool isCheckAttachmentName;
		public bool isCheckAttachmentContent;

		//SEARCH CONDITIONS
		public bool isStartsWith;
		public bool isEndsWith;
		public bool isContains;
		public bool isMatchExactly;
		public bool isMatchRegex;
		public string searchString;

		//ACTIONS
		public bool isNotifyUser;
		public bool isNotifyManager;
		public bool isLogOccurrence;
		public string logFile;
		/// <summary>
		/// Created non-null so loaders and tab pages can add to it without a check. It holds either
		/// resolved names or raw ids, depending on how it was filled.
		/// </summary>
		public ArrayList userList = new ArrayList();
		public string foldername {get;set;}
		public bool isMoveToFolder;
		public bool isBlock;
		public bool isAutoSantize;
		public bool isQuarantine;
		public bool isDelete;
		public bool isDeleteEmail;
	}
}
