/*
 * Drives the ASP.NET page that creates or edits one content-checking rule, chosen by the "rule"
 * query-string value ("new" or a stored rule id). On the first request, GetCurrentState fills a
 * ContentRuleInfo with defaults or with the stored rule's values and hands it to each TabPage
 * control inside the Telerik multipage. On Apply, the tab pages fill a fresh ContentRuleInfo in
 * turn, the name is validated and checked for duplicates, and SaveSettings writes it back through
 * the configuration service. Saving diffs the stored attachment extensions against the new list,
 * and it encodes " AND "/" OR " phrases into word/operand pairs that replace the stored subject
 * (new rules only) and body lists when they differ. When multi-node setup is not disabled, the
 * rule and its changes are also queued through CMultiNodeHandler; Page_Load must run first on each
 * request because it sets m_cs and serverClass for every handler.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.Data;
using System.Diagnostics;
using MEC;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ContentFilteringRules;
using MailEssentials.ControlLists;
using Telerik.Web.UI;
using System.Linq;

namespace SelraNix.Configuration
{
    public partial class ContentChecking : System.Web.UI.Page
    {
        #region -> Fields
        /// <summary>
        /// Configuration-service handle, reassigned on every request in Page_Load. GetCurrentState,
        /// SaveSettings, GetLowestPriority and CheckForRuleName all read rules through it, so it
        /// must be set before any click handler runs. The ASP.NET lifecycle ensures this because
        /// Load precedes postback events.
        /// </summary>
        public ConfigurationService m_cs;
        /// <summary>
        /// Remoting helper taken in Page_Load, and again in GetCurrentState, used to get the
        /// product folder and to turn stored user ids into display names.
        /// </summary>
        public IRemotingHelper serverClass;
        #endregion

        #region -> UI Control Fields
        /// <summary>
        /// Shared message label: hidden on every load, then shown for a license warning on the
        /// first request or for the validation and duplicate-name errors raised during Apply.
        /// </summary>
        protected System.Web.UI.WebControls.Label expiry_label;
        /// <summary>
        /// Receives the product folder path on every request, so client-side script can read it
        /// from the page.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;

        /// <summary>
        /// Page_Load attaches a client onclick that returns validateInput(), so a false result
        /// stops the postback in the browser.
        /// </summary>
        protected System.Web.UI.WebControls.Button BTNApply;
        protected System.Web.UI.WebControls.Button BTNCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;

        /// <summary>
        /// Its MultiPage is what the load and save loops walk, and its tabs with values "tbGen",
        /// "tbBody", "tbSubject", "tbActions" and "tbUserFolder" get localized captions.
        /// </summary>
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        /// <summary>
        /// The loading and saving loops reach tab controls by walking page-view children and
        /// testing for TabPage, not through these fields; a control only takes part if it is a
        /// direct child of a page view and is a TabPage.
        /// </summary>
        protected ContentCheckingAdd1 pv1;

        protected Telerik.Web.UI.RadPageView Pageview5;
        protected ContentCheckingAdd5 Pv5;

        protected Telerik.Web.UI.RadPageView Pageview2;
        protected ContentCheckingAdd2 Pv2;

        protected Telerik.Web.UI.RadPageView Pageview3;
        protected ContentCheckingAdd3 Pv3;

        protected Telerik.Web.UI.RadPageView Pageview4;
        protected ContentCheckingAdd4 Pv4;

        /// <summary>
        /// Supplies localized text for tab captions, the default rule name, the license check and
        /// the duplicate-name error.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        #endregion

        #region -> Control-specific Code Methods
        /// <summary>
        /// Runs on every request, postback or not, before the Apply/Cancel click handlers. It
        /// prepares services and captions each time but loads rule data into the tabs only on the
        /// first request.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Sets the AppDomain flag that allows SQL Server Compact to be used under ASP.NET
            // hosting; SaveSettings sets it again before touching the store.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            BTNApply.Attributes.Add("onclick", "return(validateInput());");

            m_cs = MasterClass.GetConfigurationServiceInstance();

            // Each caption is replaced by a localized string only when a tab with that value
            // exists; FindTabByValue is called twice, once to test and once to set.
            if (RadTabStrip1.Tabs.FindTabByValue("tbGen", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbGen", true).Text = StringsProvider1.GetString("/ContentChecking_aspx.tbGen");

            if (RadTabStrip1.Tabs.FindTabByValue("tbBody", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbBody", true).Text = StringsProvider1.GetString("/ContentChecking_aspx.tbBody");

            if (RadTabStrip1.Tabs.FindTabByValue("tbSubject", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbSubject", true).Text = StringsProvider1.GetString("/ContentChecking_aspx.tbSubject");

            if (RadTabStrip1.Tabs.FindTabByValue("tbActions", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbActions", true).Text = StringsProvider1.GetString("/ContentChecking_aspx.tbActions");

            if (RadTabStrip1.Tabs.FindTabByValue("tbUserFolder", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbUserFolder", true).Text = StringsProvider1.GetString("/ContentChecking_aspx.tbUserFolder");

            // Hidden by default, so a message from an earlier request does not stay visible unless
            // it is raised again below.
            expiry_label.Visible = false;

            serverClass = MasterClass.GetRemotingHelperInstance();
            if (!IsPostBack)
            {
                string warning = "";
                // The license check runs only on the first request. A failed check disables the
                // whole multipage so no tab can be edited, while any warning text is shown
                // whatever the result.
                if (!MasterClass.GetPageLicenseInfo(ref warning, FeatureType.Any, StringsProvider1))
                {
                    RadMultiPage1.Enabled = false;
                }
                if (warning.Length > 0)
                {
                    expiry_label.Text = warning;
                    expiry_label.Visible = true;
                }
            }

            // Refreshed on every request, including postbacks.
            folderhidden.Value = serverClass.GetProductFolder();

          

            if (!this.Page.IsPostBack)
            {
                // Tabs are initialized only on the first request; on postbacks the controls keep
                // their posted state, and Apply reads them back from there.
                propSheetView_LoadingSettings(null, null);
                // The optional "tab" value selects both the tab and its page view by zero-based
                // index, e.g. "?tab=2" opens the third tab; with no value the first tab is shown.
                // Any value present must parse as an integer for Convert.ToInt32.
                switch (Request.QueryString["tab"])
                {
                    case null:
                        RadTabStrip1.SelectedIndex = 0;
                        RadTabStrip1.MultiPage.SelectedIndex = 0;
                        break;
                    default:
                        RadTabStrip1.SelectedIndex = Convert.ToInt32(Request.QueryString["tab"]);
                        RadTabStrip1.MultiPage.SelectedIndex = Convert.ToInt32(Request.QueryString["tab"]);
                        break;
                }
            }
        }
        #endregion

        #region -> Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the strings provider is initialized
        /// before the page's Init and Load handlers use it.
        /// </summary>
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
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
        #endregion
			
        #region -> Custom event methods
        /// <summary>
        /// Cancel discards the tab contents without saving and returns to the rule list.
        /// </summary>
        private void propSheetView_Canceling(object sender, System.EventArgs e)
        {
            RedirectToList();
        }

        // This gets called when the pagesheet is loaded,
        // regardless if we're coming from basic or advanced
        // this should display the regular stats.
        private void propSheetView_LoadingSettings(object sender, System.EventArgs e)
        {
            // The rule state is built once, and the same ContentRuleInfo goes to every TabPage
            // found as a direct child of a page view; controls nested deeper are not visited.
            // InitPage receives an empty string and IsPostBack, which is false here because only
            // the first request calls this method.
            ContentRuleInfo ccInfo = new ContentRuleInfo();
            this.GetCurrentState(ref ccInfo);

            foreach (Telerik.Web.UI.RadPageView radPageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < radPageView.Controls.Count; i++)
                {
                    System.Web.UI.Control control = radPageView.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage tabPage = (TabPage)control;
                        tabPage.InitPage("", ccInfo, Page.IsPostBack);
                    }
                }
            }           
        }

        /// <summary>
        /// Collects the rule from the tabs, validates the name and saves. Any failure returns
        /// without saving and leaves the user on the page, with expiry_label showing the reason.
        /// </summary>
        private void propSheetView_SavingSettings(object sender, System.EventArgs e)
        {
            ContentRuleInfo ccInfo = new ContentRuleInfo();

            // A fresh ContentRuleInfo is threaded through each TabPage's SavePage in page-view
            // order. Each tab returns the object, cast back here, for the next tab, so a later tab
            // can overwrite a field set by an earlier one.
            foreach (Telerik.Web.UI.RadPageView radPageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < radPageView.Controls.Count; i++)
                {
                    System.Web.UI.Control control = radPageView.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage tabPage = (TabPage)control;
                        ccInfo = (ContentRuleInfo)tabPage.SavePage(ccInfo);
                    }
                }
            }

            // A null name becomes empty and the name is trimmed, so "  Block exe  " is checked and
            // saved as "Block exe".
            ccInfo.displayname = (ccInfo.displayname ?? string.Empty).Trim();
            
            // Rejects blank names and any name containing '<' or '>', using a fixed English
            // message rather than a localized string.
            if (!IsValidRuleDisplayName(ccInfo.displayname))
            {
                expiry_label.Visible = true;
                expiry_label.Text = string.Format("<img src='../../Img/warning.gif' /> <b>{0}</b>", "Rule name contains invalid characters.");
                return;
            }

            // CheckForRuleName returns true when another rule already has this exact name. For
            // "new" every same-named rule counts; for an edit the rule being edited is skipped by
            // record id. The rule is saved and the browser redirected only when no duplicate is
            // found.
            if (Request.QueryString["rule"] == "new")
            {
                if (this.CheckForRuleName(ccInfo.displayname) == false)
                {
                    SaveSettings(ccInfo);
                    this.RedirectToList();
                }
                else
                {
                    expiry_label.Visible = true;
                    expiry_label.Text = "<img src='../../Img/warning.gif' /> <b>" + StringsProvider1.GetString("/AdvancedFiltering_aspx.ErrorAlreadyExists") + "</b>";
                    return;
                }
            }
            else
            {
                if (this.CheckForRuleName(ccInfo.displayname) == false)
                {
                    SaveSettings(ccInfo);
                    this.RedirectToList();
                }
                else
                {
                    expiry_label.Visible = true;
                    expiry_label.Text = "<img src='../../Img/warning.gif' /> <b>" + StringsProvider1.GetString("/AdvancedFiltering_aspx.ErrorAlreadyExists") + "</b>";
                    return;
                }
            }
        }
        #endregion

        #region -> Helper functions
        /// <summary>
        /// Fills ccInfo for the rule named by the "rule" query value: defaults for "new", otherwise
        /// the stored values. isResolveNames controls whether user ids are turned into display
        /// names; SaveSettings passes false to get raw ids for comparison. The only return
        /// statement returns true.
        /// </summary>
        private bool GetCurrentState(ref ContentRuleInfo ccInfo, bool isResolveNames = true)
        {
            if (Request.QueryString["rule"] == "new")
            {
                // Default Values
                ccInfo.displayname = StringsProvider1.GetString("/ContentChecking_aspx.NewContentCheckingRule");
                // Defaults: both directions and internal mail are checked, body checking is on and
                // subject checking off, the action is block with quarantine, user and manager are
                // notified, exclude mode is on, and the attachment flags match mode 0 (checking
                // off, "this list" selected).
                ccInfo.checkinbound = true;
                ccInfo.checkoutbound = true;
                ccInfo.isCheckInternal = true;
                ccInfo.isAustoSantize = false;
                ccInfo.blockpgp = false;
                ccInfo.exclude = true;
                ccInfo.logfile = "";
                ccInfo.logoccurrence = false;
                ccInfo.movetofolder = false;
                ccInfo.notifymanager = true;
                ccInfo.notifyuser = true;
                ccInfo.quarantine = true;
                ccInfo.blockattachment = true;
                ccInfo.checkbody = true;
                ccInfo.attchkthislist = true;
                ccInfo.attchk = false;
                ccInfo.attchkallexceptthislist = false;
                ccInfo.checksubject = false;
            }
            else
            {
                // Rule exists, return info;
                IRule rule = null;
                // If the read fails, the error is traced and the user is sent to error.aspx.
                // Redirect with true ends the request, so execution does not continue to the reads
                // below.
                try
                {
                     rule = m_cs.Read(Request.QueryString["rule"]);

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("error: " + Request.FilePath + "- Could not access Configuration Services, " + ex.ToString(), "ConfigurationUI");
                    Page.Response.Redirect("error.aspx?id=1", true);
                }

                // Each stored field is read by key. Booleans go through Convert.ToBoolean and
                // strings through ToString. MOVETOFOLDER fills foldername, while the movetofolder
                // flag comes from ACTIONTYPE below.
                ccInfo.displayname = rule.GetValue("DISPLAYNAME").ToString();
                ccInfo.checkinbound = Convert.ToBoolean(rule.GetValue("INBOUND"));
                ccInfo.checkoutbound = Convert.ToBoolean(rule.GetValue("OUTBOUND"));
                ccInfo.blockpgp = Convert.ToBoolean(rule.GetValue("CHKPGP"));
                ccInfo.isCheckInternal = Convert.ToBoolean(rule.GetValue("SCANINTERNAL"));

                ccInfo.isAustoSantize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE"));
                ccInfo.isDiplayNameChecked = Convert.ToBoolean(rule.GetValue("CHKDISPLAYNAME"));
                ccInfo.blockattachment = Convert.ToBoolean(rule.GetValue("BLOCK"));
                ccInfo.notifyuser = Convert.ToBoolean(rule.GetValue("NOTIFYUSER"));
                ccInfo.notifymanager = Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"));

                ccInfo.logoccurrence = Convert.ToBoolean(rule.GetValue("LOG"));
                ccInfo.logfile = rule.GetValue("LOGFILE").ToString();
                ccInfo.foldername = rule.GetValue("MOVETOFOLDER").ToString();

                int actionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE"));
                // ACTIONTYPE maps 0 to quarantine, 1 to deleteemail, 2 to delete and 3 to
                // movetofolder; any other value falls back to quarantine. SaveSettings writes the
                // same mapping back.
                switch (actionType)
                {
                    case 0: ccInfo.quarantine = true;
                        break;
                    case 2: ccInfo.delete = true;
                        break;
                    case 1: ccInfo.deleteemail = true;
                        break;
                    case 3: ccInfo.movetofolder = true;
                        break;
                    default: ccInfo.quarantine = true;
                        break;
                }

                serverClass = MasterClass.GetRemotingHelperInstance();
  
                // Enumerate Users
                IEnumUsers en = rule.EnumUsers();
                // Each stored user id adds one entry. The entry is the resolved display name when
                // resolution is on and returns a non-empty name, otherwise the raw id, so a user
                // that raises UserNotFoundException is logged as a warning and still listed by id.
                // The enumerator is closed and the list sorted afterwards.
                while (en.MoveNext())
                {
                    string userid = en.CurrentUser;
                    string username = string.Empty;
                    if (isResolveNames)
                    {
                        try
                        {
                            username = serverClass.ResolveUser(userid);
                        }
                        catch (UserNotFoundException ex)
                        {
                            MasterClass.LogWarning(string.Concat("User with guid ", userid, " was not found. Probably deleted. Exception: ", ex));
                        }
                    }

                    if (isResolveNames && username.Length > 0)
                    {
                        ccInfo.userlist.Add(username);
                    }
                    else
                    {
                        ccInfo.userlist.Add(userid);
                    }
                }
                en.Close();
                ccInfo.userlist.Sort();

                ccInfo.exclude = Convert.ToBoolean(rule.GetValue("EXCLUDE"));
                ccInfo.bodywholewords = Convert.ToBoolean(rule.GetValue("WHOLEWORD"));
                ccInfo.subjectwholewords = Convert.ToBoolean(rule.GetValue("WHOLEWORDSUBJ"));

                ccInfo.checkbody = Convert.ToBoolean(rule.GetValue("CHKBODY"));
                ccInfo.checksubject = Convert.ToBoolean(rule.GetValue("CHKSUBJECT"));

                //atta checking mode
                int attchecking = Convert.ToInt32(rule.GetValue("ATTCHECKINGMODE"));
                // ATTCHECKINGMODE 0 turns attachment checking off with "this list" selected, 1
                // checks the listed extensions and 2 checks all except them. Other values leave
                // the three flags as ContentRuleInfo was constructed.
                switch (attchecking)
                {
                    case 0: ccInfo.attchk = false;
                        ccInfo.attchkthislist = true;
                        ccInfo.attchkallexceptthislist = false; 
                        break;
                    case 1: ccInfo.attchk = true;
                        ccInfo.attchkthislist = true;
                        ccInfo.attchkallexceptthislist = false; 
                        break;
                    case 2: ccInfo.attchk = true;
                        ccInfo.attchkthislist = false;
                        ccInfo.attchkallexceptthislist = true;
                        break;
                }


                //Enumerate Extensions.
                IRuleValueList extensions = rule.GetValueEx("ATTACHEX");
                // Reads every ATTACHEX entry by index, then sorts the collected extensions and
                // closes the list.
                for (int i = 0; i < extensions.Count; i++)
                {
                    ccInfo.extensions.Add(extensions.GetValue("ATTACHEX", i).ToString());                    
                }
                ccInfo.extensions.Sort();
                extensions.Close();

                //Body conditions (the body tab shows them), from the rule's body list as the subject tab reads its own.
                List<KeywordFilteringBody> bodyconditions = new List<KeywordFilteringBody>();
                ContentCheckingHelper.PopulateBodyConditions(bodyconditions, MasterClass.GetRemotingHelperInstance().GetContentCheckBodyList(Request.QueryString["rule"].Substring(Request.QueryString["rule"].LastIndexOf('{'))));
                foreach (KeywordFilteringBody condition in bodyconditions)
                {
                    ccInfo.bodyconditions.Add(condition.Word);
                }

                // Closing the rule ends the read; nothing is written back from here.
                rule.Close();

            }
            return true;
        }

        /// <summary>
        /// Compares the lists with ArrayList.Contains. deletedItems holds the ascending indices in
        /// oldArray of items missing from newArray, and addedItems holds the ToString of newArray
        /// items missing from oldArray. Example: old [exe, bat, com] and new [bat, vbs] give
        /// deleted [0, 2] and added ["vbs"]. An item present in both lists is neither added nor
        /// deleted, however often it appears.
        /// </summary>
        private Hashtable MergeArrayLists(ArrayList oldArray, ArrayList newArray)
        {
            Hashtable hashtable = new Hashtable();
            ArrayList addedItems = new ArrayList();
            ArrayList deletedItems = new ArrayList();

            // Find Old Items To Delete
            for (int i = 0; i < oldArray.Count; i++)
            {
                if (!newArray.Contains(oldArray[i]))
                {
                    deletedItems.Add(i);
                }
            }

            // Find New Items To Add
            for (int j = 0; j < newArray.Count; j++)
            {
                if (!oldArray.Contains(newArray[j]))
                {
                    addedItems.Add(newArray[j].ToString());
                }
            }

            hashtable.Add("addedItems", addedItems);
            hashtable.Add("deletedItems", deletedItems);
            return hashtable;
        }

        /// <summary>
        /// Like MergeArrayLists, but items are string[2] (word, operand) pairs that match only when
        /// both strings are equal, and deletedItems holds the old pairs themselves, not indices.
        /// SaveSettings only checks whether either result is non-empty, so a reordering that yields
        /// the same pairs counts as no change. Every element must be a string[] with at least two
        /// entries, or the cast or index fails.
        /// </summary>
        private Hashtable MergeConditionArrayLists(ArrayList oldArray, ArrayList newArray)
        {
            Hashtable hashtable = new Hashtable();
            ArrayList addedItems = new ArrayList();
            ArrayList deletedItems = new ArrayList();

            bool found = false;

            // Find Old Items To Delete
            for (int i = 0; i < oldArray.Count; i++)
            {
                found = false;

                for (int j = 0; j < newArray.Count; j++)
                {
                    string[] oldStrs = (string[])oldArray[i];
                    string[] newStrs = (string[])newArray[j];
                    if (oldStrs[0] == newStrs[0] && oldStrs[1] == newStrs[1])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    deletedItems.Add(oldArray[i]);
                }
            }

            // Find New Items To Add
            for (int m = 0; m < newArray.Count; m++)
            {
                found = false;

                for (int n = 0; n < oldArray.Count; n++)
                {
                    string[] oldStrs = (string[])oldArray[n];
                    string[] newStrs = (string[])newArray[m];
                    if (oldStrs[0] == newStrs[0] && oldStrs[1] == newStrs[1])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    addedItems.Add(newArray[m]);
                }
            }

            hashtable.Add("addedItems", addedItems);
            hashtable.Add("deletedItems", deletedItems);
            return hashtable;
        }

        /// <summary>
        /// Writes ccInfo into a new or existing rule and then, in multi-node setups, queues the
        /// change for other nodes. The previous state is read first with name resolution off, so
        /// raw user ids and the old display name are available for the multi-node diff.
        /// </summary>
        private void SaveSettings(ContentRuleInfo ccInfo)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            ContentRuleInfo oldCCInfo = new ContentRuleInfo();

            // Must run before any value is set on the rule below, because it reads the stored
            // state that the multi-node diff compares against; for "new" it yields the defaults.
            GetCurrentState(ref oldCCInfo, false);

            IRule rule;

            if (Request.QueryString["rule"] == "new")
            {
                // this is a new rule and we are writing it now.
                rule = m_cs.GetNewRule("Rule://contentchecking");
                
            }
            else
            {
                // The rule already existed and we are saving changes.
                rule = m_cs.Read(Request.QueryString["rule"]);
            }

            // Naming and other globally required information.
            int actionType;
            // Written to ATTCHECKINGMODE and sent to other nodes. It stays -1 when attachment
            // checking is on but neither list option is set, and in that case ATTCHECKINGMODE is
            // not written at all.
            int attacheckingmode;

            rule.SetValue("DISPLAYNAME", ccInfo.displayname.Trim());          
            rule.SetValue("BLOCK", ccInfo.blockattachment);
            rule.SetValue("INBOUND", ccInfo.checkinbound);
            rule.SetValue("OUTBOUND", ccInfo.checkoutbound);
            rule.SetValue("CHKPGP", ccInfo.blockpgp); 

            rule.SetValue("CHKBODY", ccInfo.checkbody);
            rule.SetValue("CHKSUBJECT", ccInfo.checksubject);

            rule.SetValue("WHOLEWORD", ccInfo.bodywholewords);
            rule.SetValue("WHOLEWORDSUBJ", ccInfo.subjectwholewords);
            rule.SetValue("CHKDISPLAYNAME", ccInfo.isDiplayNameChecked);
            rule.SetValue("SCANINTERNAL", ccInfo.isCheckInternal);
            // When several action flags are set, the last matching check wins: movetofolder (3)
            // over deleteemail (1) over delete (2) over quarantine (0). With none set the action
            // is 0; e.g. delete and movetofolder both true give 3.
            actionType = 0;
            if (ccInfo.quarantine)
                actionType = 0;

            if (ccInfo.delete)
                actionType = 2;

            if (ccInfo.deleteemail)
                actionType = 1;

            if (ccInfo.movetofolder)
                actionType = 3;

            rule.SetValue("AUTOSANITIZE", ccInfo.isAustoSantize);
            rule.SetValue("ACTIONTYPE", actionType);
            rule.SetValue("MOVETOFOLDER", ccInfo.foldername);
            rule.SetValue("NOTIFYUSER", ccInfo.notifyuser);
            rule.SetValue("NOTIFYMANAGER", ccInfo.notifymanager);
            rule.SetValue("LOG", ccInfo.logoccurrence);
            attacheckingmode = -1;

            // LOGFILE is left unchanged when the value is exactly a single backslash; any other
            // value, including empty, is written.
            if (ccInfo.logfile != "\\")
                rule.SetValue("LOGFILE", ccInfo.logfile);


            // The checks below give mode 0 when checking is off, 1 for the "this list" option and
            // 2 for "all except". If both options are set, mode 2 is written last and wins.
            if (!ccInfo.attchk)
            {
                rule.SetValue("ATTCHECKINGMODE", 0); // all
                attacheckingmode = 0;
            }

            if (ccInfo.attchk && ccInfo.attchkthislist)
            {
                rule.SetValue("ATTCHECKINGMODE", 1); // these
                attacheckingmode = 1;
            }
            if (ccInfo.attchk && ccInfo.attchkallexceptthislist)
            {
                rule.SetValue("ATTCHECKINGMODE", 2); // all except
                attacheckingmode = 2;
            }
        
            //atta extensions;
            IRuleValueList extensions = rule.GetValueEx("ATTACHEX");

            // Snapshot of the stored extensions in stored order, so deletedExtensions indices can
            // also be mapped back to names for the multi-node delete entries.
            ArrayList oldExtensionArr = new ArrayList();

            for (int j = 0; j < extensions.Count; j++)
            {
                oldExtensionArr.Add(extensions.GetValue("ATTACHEX", j));
            }

            Hashtable extensionHashtable = MergeArrayLists(oldExtensionArr, ccInfo.extensions);

            ArrayList deletedExtensions = (ArrayList)extensionHashtable["deletedItems"];
            ArrayList addedExtensions = (ArrayList)extensionHashtable["addedItems"];

            // Update Extensions
            for (int i = deletedExtensions.Count - 1; i > -1; i--)
            {
                // Deleting from the highest index down keeps the remaining indices valid. With
                // deletions [0, 2], index 2 goes first and then 0; deleting 0 first would shift
                // old item 2 to index 1.
                extensions.DeleteValue(Convert.ToInt32(deletedExtensions[i]));
            }

            // New extensions are appended after the deletions, then the list is stored back with
            // SetValueEx.
            foreach (object extension in addedExtensions)
            {
                extensions.AddValue("ATTACHEX", extension);
            }

            rule.SetValueEx("ATTACHEX", extensions);
            extensions.Close();

            // Check subject words;
            IRuleValueList subjectwords = rule.GetValueEx("SUBJECT");

            // Stored subject entries become (word, operand) pairs, both read as strings, so they
            // compare with the pairs built below.
            ArrayList oldSubjectWordArr = new ArrayList();

            for (int j = 0; j < subjectwords.Count; j++)
            {
                string[] strwords = new string[2];
                strwords[0] = subjectwords.GetValue("SUBJECT", j).ToString();
                strwords[1] = subjectwords.GetValue("OPERAND", j).ToString();
                oldSubjectWordArr.Add(strwords);
            }
            //Enumerate phrases.

            ArrayList newSubjectWordArr = new ArrayList();

            // A keyword with no " AND ", " OR ", " AND NOT " or " OR NOT " becomes one pair whose
            // operand is just the running phrase index; e.g. "invoice" as the first entry gives
            // ("invoice", "0"). A keyword with operators is split into parts, each taking its own
            // index.
            int subjectphraseIndex = 0;
            for (int i = 0; i < ccInfo.subjectkeywords.Count; i++)
            {
                string[] strwords = new string[2];

                if ((ccInfo.subjectkeywords[i].ToString().IndexOf(" AND ") == -1)
                    && (ccInfo.subjectkeywords[i].ToString().IndexOf(" OR ") == -1)
                    && (ccInfo.subjectkeywords[i].ToString().IndexOf(" AND NOT ") == -1)
                    && (ccInfo.subjectkeywords[i].ToString().IndexOf(" OR NOT ") == -1))
                {
                    strwords[0] = ccInfo.subjectkeywords[i].ToString();
                    strwords[1] = subjectphraseIndex.ToString();
                    newSubjectWordArr.Add(strwords);
                    subjectphraseIndex++;
                }
                else
                {
                    // " AND NOT " and " OR NOT " are replaced before " AND " and " OR "; otherwise
                    // "a AND NOT b" would be cut at " AND ", leaving "NOT b". Each operator
                    // becomes a single control character, so Split yields the words and temp still
                    // records which operator separates them.
                    string temp = ccInfo.subjectkeywords[i].ToString().Replace(" AND NOT ", "\x04");
                    temp = temp.Replace(" OR NOT ", "\x05");
                    temp = temp.Replace(" OR ", "\x03");
                    temp = temp.Replace(" AND ", "\x02");
                    string[] strArray = temp.Split(new char[] { '\x0002', '\x0003', '\x0004', '\x0005' });
                    for (int j = 0; j < strArray.Length; j++)
                    {
                        int operandvalue = 0;
                        if (j == 0)
                            operandvalue = 0x20000000;
                        else
                        {
                            // its not the first, lets get what precedes it.
                            string precedeSymbol = temp.Substring(0, 1);
                            // For every part after the first, temp has already been cut so it
                            // starts with the operator before that part, and its first character
                            // picks the operand; the first part always gets 0x20000000.
                            switch (precedeSymbol)
                            {
                                case "\x0002": //AND
                                    operandvalue = 0x1000000;
                                    break;

                                case "\x0003": //OR
                                    operandvalue = 0;
                                    break;

                                case "\x0004": //ANDNOT
                                    operandvalue = 0x41000000;
                                    break;

                                case "\x0005": //OR NOT
                                    operandvalue = 0x40000000;
                                    break;
                            }
                        }

                        // if its the last, try to close it.
                        if (j == (strArray.Length - 1))
                            operandvalue += 0x10000000;

                        // The last part adds 0x10000000, every operand adds the running index, and
                        // the result is stored as a decimal string. Example, "a OR b" as the first
                        // keyword: "a" gets 0x20000000 + 0 = 536870912, "b" gets 0 + 0x10000000 +
                        // 1 = 268435457, and the next keyword starts at index 2.
                        newSubjectWordArr.Add(new string[] { strArray[j].ToString(), Convert.ToString(operandvalue + subjectphraseIndex) });
                        subjectphraseIndex++;

                        // Removes everything up to and including the current part from temp, so
                        // its first character is the operator before the next part; after "a" is
                        // removed from "a OR b", temp starts with the OR marker.
                        temp = temp.Remove(0, (temp.IndexOf(strArray[j]) + strArray[j].Length));
                    }
                }
            }

            // The stored subject list is compared and replaced only for a new rule; for an edit
            // the stored subject entries are not touched here.
            if (Request.QueryString["rule"] == "new")
            {
                // before deleting the eisting keys - we make sure there is really a difference first
                Hashtable hashTable = MergeConditionArrayLists(oldSubjectWordArr, newSubjectWordArr);
                ArrayList deletedSubjectWordIndices = (ArrayList)hashTable["deletedItems"];
                ArrayList addedSubjectWords = (ArrayList)hashTable["addedItems"];

                // if we found changes in the subject conditions - delete all the existing one and save them all
                if (addedSubjectWords.Count != 0 || deletedSubjectWordIndices.Count != 0)
                {
                    // delete all the existing one.
                    for (int i = subjectwords.Count - 1; i > -1; i--)
                    {
                        // When any pair differs, the whole list is cleared from the end and
                        // rebuilt in order, rather than patched.
                        subjectwords.DeleteValue(i);
                    }

                    // save the new ones
                    foreach (var item in newSubjectWordArr)
                    {
                        // AddValue appends the word, and the operand is then set on that same new
                        // entry, found as the last index (Count - 1).
                        subjectwords.AddValue("SUBJECT", ((string[])item)[0]);
                        subjectwords.SetValue("OPERAND", subjectwords.Count - 1, ((string[])item)[1]);
                    }
                    rule.SetValueEx("SUBJECT", subjectwords);
                }
            
                subjectwords.Close();
            }

            // Check words;
            IRuleValueList bodywords = rule.GetValueEx("BODY");

            // Body conditions go through the same pair reading, splitting and operand encoding as
            // the subject keywords above, with their own running index.
            ArrayList oldBodyWordArr = new ArrayList();

            for (int j = 0; j < bodywords.Count; j++)
            {
                string[] strwords = new string[2];
                strwords[0] = bodywords.GetValue("BODY", j).ToString();
                strwords[1] = bodywords.GetValue("OPERAND", j).ToString();
                oldBodyWordArr.Add(strwords);      
            }

            //Enumerate phrases.

            ArrayList newBodyWordArr = new ArrayList();

            int bodyphraseIndex = 0;
            for (int i = 0; i < ccInfo.bodyconditions.Count; i++)
            {
                string[] strwords = new string[2];

                if ((ccInfo.bodyconditions[i].ToString().IndexOf(" AND ") == -1)
                    && (ccInfo.bodyconditions[i].ToString().IndexOf(" OR ") == -1)
                    && (ccInfo.bodyconditions[i].ToString().IndexOf(" AND NOT ") == -1)
                    && (ccInfo.bodyconditions[i].ToString().IndexOf(" OR NOT ") == -1))
                {
                    strwords[0] = ccInfo.bodyconditions[i].ToString();
                    strwords[1] = bodyphraseIndex.ToString();
                    newBodyWordArr.Add(strwords);
                    bodyphraseIndex++;
                }
                else
                {
                    string temp = ccInfo.bodyconditions[i].ToString().Replace(" AND NOT ", "\x04");
                    temp = temp.Replace(" OR NOT ", "\x05");
                    temp = temp.Replace(" OR ", "\x03");
                    temp = temp.Replace(" AND ", "\x02");
                    string[] strArray = temp.Split(new char[] { '\x0002', '\x0003', '\x0004', '\x0005' });
                    for (int j = 0; j < strArray.Length; j++)
                    {
                        int operandvalue = 0;
                        if (j == 0)
                            operandvalue = 0x20000000;
                        else
                        {
                            // its not the first, lets get what precedes it.
                            string precedeSymbol = temp.Substring(0, 1);
                            switch (precedeSymbol)
                            {
                                case "\x0002": //AND
                                    operandvalue = 0x1000000;
                                    break;

                                case "\x0003": //OR
                                    operandvalue = 0;
                                    break;

                                case "\x0004": //ANDNOT
                                    operandvalue = 0x41000000;
                                    break;

                                case "\x0005": //OR NOT
                                    operandvalue = 0x40000000;
                                    break;
                            }
                        }

                        // if its the last, try to close it.
                        if (j == (strArray.Length - 1))
                            operandvalue += 0x10000000;

                        newBodyWordArr.Add(new string[] { strArray[j].ToString(), Convert.ToString(operandvalue + bodyphraseIndex) });
                        bodyphraseIndex++;

                        temp = temp.Remove(0, (temp.IndexOf(strArray[j]) + strArray[j].Length));
                    }
                }
            }

            // new or not: the body tab has no list of its own that it writes at once (as the subject tab's grid), Apply saves it
            {
                // before deleting the existing keys - we make sure there is really a difference first
                Hashtable hashTable = MergeConditionArrayLists(oldBodyWordArr, newBodyWordArr);
                // Unlike the subject list, the body list is compared and, if changed, rebuilt for
                // both new and existing rules.
                ArrayList deletedBodyWordIndices = (ArrayList)hashTable["deletedItems"];
                ArrayList addedBodyWords = (ArrayList)hashTable["addedItems"];

                // if we found changes in the body conditions - delete all the existing one and save them all
                if (addedBodyWords.Count != 0 || deletedBodyWordIndices.Count != 0)
                {
                    // delete all the existing one.
                    for (int i = bodywords.Count - 1; i > -1; i--)
                    {
                        bodywords.DeleteValue(i);
                    }

                    // save the new ones
                    foreach (var item in newBodyWordArr)
                    {
                        bodywords.AddValue("BODY", ((string[])item)[0]);
                        bodywords.SetValue("OPERAND", bodywords.Count - 1, ((string[])item)[1]);
                    }
                    rule.SetValueEx("BODY", bodywords);
                }
            
                bodywords.Close();
            }

            rule.SetValue("EXCLUDE", ccInfo.exclude);
            // A new rule gets one above the highest PRIORITY among existing content-checking
            // rules, which is 0 when there are none because GetLowestPriority then returns -1. An
            // edited rule keeps its stored priority.
            int priorityValue = -1;

            if (Request.QueryString["rule"] != "new")
                priorityValue = Convert.ToInt32(rule.GetValue("PRIORITY"));
            else
                priorityValue = GetLowestPriority() + 1;
        
            rule.SetValue("PRIORITY", priorityValue);
          
            // PRIORITY is set a second time: an edited rule re-sets its own current value, and a
            // new rule again gets GetLowestPriority() + 1.
            if( Request.QueryString["rule"] != "new")
                rule.SetValue("PRIORITY", rule.GetValue("PRIORITY")); // This forced rule reload so we have latest values we set above!
            else
                rule.SetValue("PRIORITY", GetLowestPriority() + 1);
           
            m_cs.Write(rule, false);

            // Users are applied after Write: AuthHelper.DeletedUsers receives the new list and the
            // rule, then each listed user not already on the rule is added by its listed string.
            AuthHelper.DeletedUsers(ccInfo.userlist, rule);
            for (int i = 0; i < ccInfo.userlist.Count; i++)
            {
                if (!AuthHelper.UserExists(ccInfo.userlist[i]?.ToString(), rule))
                {
                    rule.AddUser(ccInfo.userlist[i].ToString());
                }
            }

            rule.Close();

            // Store enable state
            bool enableRule = false;
            // The enabled flag sent to other nodes is false for a new rule; for an edit it is
            // ENABLERULE, taken from a fresh read of the stored rule.
            if (Request.QueryString["rule"] == "new")
            {
                enableRule = false;
            }
            else
            {
                IRule tempRule = m_cs.Read(Request.QueryString["rule"]);
                enableRule = (bool)tempRule.GetValue("ENABLERULE");
                tempRule.Close();
            }

            // Everything below runs only when multi-node setup is not disabled; otherwise the save
            // ends here.
            if (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MultiNodeStatus.Disabled)
            {
                // Queue the rule for the other nodes
                MEC.Configuration.Base.ContentFilteringRules.ContentChecking cc = new MEC.Configuration.Base.ContentFilteringRules.ContentChecking
                {
                    ActionType = actionType,
                    AttachmentCheckingMode = attacheckingmode,
                    AutoSanitize = ccInfo.isAustoSantize,
                    Block = ccInfo.blockattachment,
                    CheckBody = ccInfo.checkbody,
                    CheckDisplayName = ccInfo.isDiplayNameChecked,
                    CheckPGP = ccInfo.blockpgp,
                    CheckSubject = ccInfo.checksubject,
                    DisplayName = ccInfo.displayname.Trim(),
                    Enabled = enableRule,
                    ExcludeUsers = ccInfo.exclude,
                    Inbound = ccInfo.checkinbound,
                    Log = ccInfo.logoccurrence,
                    LogFile = ccInfo.logfile,
                    MoveToFolder = ccInfo.foldername,
                    NotifyManager = ccInfo.notifymanager,
                    NotifyUser = ccInfo.notifyuser,
                    Outbound = ccInfo.checkoutbound,
                    Priority = priorityValue,
                    ScanFtpHttp = false,
                    ScanInternal = ccInfo.isCheckInternal,
                    WholeWord = ccInfo.bodywholewords,
                    WholeWordSubject = ccInfo.subjectwholewords
                };

                // Full copies of users, extensions and subject and body pairs go into the queued
                // rule object, each entry tagged with the rule's display name.
                foreach (object userid in ccInfo.userlist)
                {
                    cc.Users.Add(new RuleUsers { RuleDisplayName = cc.DisplayName, RuleType = "contentchecking", UserID = userid.ToString() });
                }

                for (int i = 0; i < ccInfo.extensions.Count; i++)
                {
                    cc.AttachmentList.Add(new CCAttachment { Extension = ccInfo.extensions[i].ToString(), RuleDisplayName = ccInfo.displayname });
                }

                string parentID = string.Empty;
                // ParentID is the part of the rule id from its last '{' onward, or empty when the
                // id has none, as for "new".
                int left_Curly_brac = Request.QueryString["rule"].LastIndexOf('{');
                if (left_Curly_brac != -1)
                {
                    parentID = Request.QueryString["rule"].Substring(left_Curly_brac);
                }

                foreach (string[] item in newSubjectWordArr)
                {
                    // Index is the count before adding, so the entries are numbered 0, 1, 2 in
                    // list order.
                    cc.SubjectList.Add(new CCSubject { Operand = Convert.ToInt32(item[1]), Words = item[0].ToString(), Index = cc.SubjectList.Count, RuleDisplayName = ccInfo.displayname, ParentID = parentID });
                }

                foreach (string[] item in newBodyWordArr)
                {
                    cc.BodyList.Add(new CCBody { Operand = Convert.ToInt32(item[1]), Words = item[0].ToString(), Index = cc.BodyList.Count, RuleDisplayName = ccInfo.displayname, ParentID = parentID });
                }

                #region Set MultiNodeSetup multiNodeAction
                // A new rule is queued as a single AddNew entry and the method returns, so no
                // separate user or attachment entries are queued for it.
                if (Request.QueryString["rule"] == "new")
                {
                    CMultiNodeHandler.AddEntry(cc, Module.ContentChecking, MultiNodeAction.AddNew);
                    return;
                }
                else
                {
                    // The edit entry carries the display name from oldCCInfo, which was read
                    // before this save changed anything. Separate add and delete entries for users
                    // and attachments follow.
                    cc.OldDisplayName = oldCCInfo.displayname;
                    CMultiNodeHandler.AddEntry(cc, Module.ContentChecking, MultiNodeAction.Edit);

                    // The old list holds raw user ids because it was read with name resolution
                    // off. The new list holds whatever the tabs returned; only string entries are
                    // compared, by exact equality.
                    IEnumerable<string> oldUsers = oldCCInfo.userlist.OfType<string>();
                    IEnumerable<string> newUsers = ccInfo.userlist.OfType<string>();

                    // Retrieve the new objects
                    List<string> addedUsers = newUsers.Where(newUser => !oldUsers.Contains(newUser)).ToList();

                    // Iterate through the result
                    foreach (string user in addedUsers)
                    {
                        // Each user in the new list but not in the old one is queued as an AddNew
                        // under the rule's current display name.
                        RuleUsers ru = new RuleUsers { RuleDisplayName = cc.DisplayName, RuleType = "contentchecking", UserID = user.ToString() };
                        CMultiNodeHandler.AddEntry(ru, Module.ContentCheckingRuleUser, MultiNodeAction.AddNew);
                    }
                    
                    // Retrieve the removed objects
                    List<string> removedUsers = oldUsers.Where(oldUser => !newUsers.Contains(oldUser)).ToList();
                    
                    // Iterate through the result
                    foreach (string user in removedUsers)
                    {
                        // Each user in the old list but not in the new one is queued as a Delete.
                        RuleUsers ru = new RuleUsers { RuleDisplayName = cc.DisplayName, RuleType = "contentchecking", UserID = user.ToString() };
                        CMultiNodeHandler.AddEntry(ru, Module.ContentCheckingRuleUser, MultiNodeAction.Delete);
                    }                    
                }

                // Deleted attachments are named through their indices in oldExtensionArr; added
                // ones are sent as their strings.
                foreach (int deletedIndex in deletedExtensions)
                {
                    CMultiNodeHandler.AddEntry(new CCAttachment { Extension = oldExtensionArr[deletedIndex].ToString(), RuleDisplayName = cc.DisplayName }, Module.ContentCheckingAttachment, MultiNodeAction.Delete);
                }

                foreach (object attach in addedExtensions)
                {
                    CMultiNodeHandler.AddEntry(new CCAttachment { Extension =attach.ToString(), RuleDisplayName = cc.DisplayName }, Module.ContentCheckingAttachment, MultiNodeAction.AddNew);
                }
                #endregion                
            }
        }

        /// <summary>
        /// Returns the largest PRIORITY among all content-checking rules, or -1 when there are
        /// none. Each rule is closed in turn, and the enumerator after the loop.
        /// </summary>
        private int GetLowestPriority()
        {
            IEnumRules en = m_cs.EnumRules("", "contentchecking");
            int priorityValue = -1;
            int currentPriority = -2;
            while (en.MoveNext())
            {
                IRule rule = en.CurrentRule;
                currentPriority = Convert.ToInt32(rule.GetValue("PRIORITY"));
                if (currentPriority > priorityValue)
                {
                    priorityValue = currentPriority;
                }
                rule.Close();
            }
            en.Close();
            return priorityValue;
        }

        /// <summary>
        /// Replaces every case-insensitive "contentchecking" in the current path with
        /// "contentcheckinglist"; e.g. "/cfg/ContentChecking.aspx" becomes
        /// "/cfg/contentcheckinglist.aspx". Redirect with true ends the current request.
        /// </summary>
        private void RedirectToList()
        {
            string newString = Regex.Replace(Request.FilePath, "contentchecking", "contentcheckinglist", RegexOptions.IgnoreCase);
            Page.Response.Redirect(newString, true);
        }

        /// <summary>
        /// Returns true when some content-checking rule other than the one being edited has exactly
        /// this display name, compared case-sensitively. The edited rule is skipped by comparing
        /// RECORDID with the "rule" query value, so for "new" no rule is skipped. The enumerator is
        /// closed after the loop, including after an early break.
        /// </summary>
        private bool CheckForRuleName(string rulename)
        {
            IEnumRules en = m_cs.EnumRules("", "contentchecking");
            string currentrulename = "";
            string myrulename = rulename;
            bool foundduplicate = false;
            while (en.MoveNext())
            {
                IRule rule = en.CurrentRule;
                currentrulename = rule.GetValue("DISPLAYNAME").ToString();
                string currentrecordid = rule.GetValue("RECORDID").ToString();
                rule.Close();
                if ((currentrulename == myrulename) && (currentrecordid != Request.QueryString["rule"]))
                {
                    foundduplicate = true;
                    break;
                }
            }
            en.Close();
            return foundduplicate;
        }

        /// <summary>
        /// Returns false for null, empty or whitespace-only names and for any name containing
        /// '&lt;' or '&gt;'; e.g. "Block &lt;exe&gt;" fails while "Block exe" passes.
        /// </summary>
        private static bool IsValidRuleDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return false;
            }

            return (displayName.IndexOf('<') < 0 && displayName.IndexOf('>') < 0);
        }
        #endregion

        /// <summary>
        /// Apply postback, handled after Page_Load has set up the services; all the work happens in
        /// propSheetView_SavingSettings.
        /// </summary>
        protected void BTNApply_Click(object sender, EventArgs e)
        {
            propSheetView_SavingSettings(null, null);
        }

        /// <summary>
        /// Cancel postback: returns to the rule list without saving anything.
        /// </summary>
        protected void BTNCancel_Click(object sender, EventArgs e)
        {
            propSheetView_Canceling(null, null);
        }
    }
}
