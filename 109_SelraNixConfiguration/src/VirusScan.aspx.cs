/*
 * Serves the settings page for one antivirus engine. It loads the engine's scan, action, update
 * and license state from configuration rules into a VirusScanInfo, which the tab pages display,
 * and writes the tabs' edited values back on Apply. Page_Load gets the configuration service,
 * takes the engine from the first query-string value and applies the license and plugin checks; on
 * the first request it runs propSheetView_LoadingSettings, which calls GetCurrentState and hands
 * the filled object to each TabPage. Apply gathers the object back through each TabPage's
 * SavePage, SaveSettings writes the engine and autoupdate rules plus a remoting copy, and the page
 * then redirects to the list page. m_cs, engineID and remotingHelper are shared fields, so
 * Page_Load must run before the load and save paths, and GetCurrentState sets remotingHelper
 * before GetVSEStatus and isEnabled use it.
 */
using System; 
using System.Collections; 
using System.Diagnostics; 
using System.Xml; 
using System.Web.UI;
using MEC.ConfigurationServices; 
using System.Security.Principal;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
	/// <summary>
	/// Each request builds a new instance, so m_cs, engineID and the environment flags are refilled
	/// in Page_Load before any handler uses them.
	/// </summary>
	public class VirusScan3 : System.Web.UI.Page
	{
        /// <summary>
        /// Engine key taken from the first query-string value and lowercased, except that "mcafee"
        /// becomes "MCAFEE"; "." selects the generic rule, which GetCurrentState and SaveSettings
        /// handle separately, and no query string leaves it empty.
        /// </summary>
        private string engineID;
        /// <summary>
        /// Configuration service set at the start of every Page_Load; all rule reads and writes on
        /// this page go through it, except the ews/default rule, which is reached through a fresh
        /// MasterClass instance.
        /// </summary>
        public ConfigurationService m_cs;
        /// <summary>
        /// Assigned at the start of GetCurrentState and SaveSettings; GetVSEStatus and isEnabled
        /// read it, so they are only reached after one of those has set it.
        /// </summary>
        public IRemotingHelper remotingHelper;
        /// <summary>
        /// Environment rule read in Page_Load and again at the end of GetCurrentState; its MODEXCH,
        /// ISMAILBOXSERVER and ISEDGESERVER values are the ones used.
        /// </summary>
        private IRule exchangerule;
        /// <summary>
        /// MODEXCH from the environment rule; GetCurrentState queries the VSAPI options only when
        /// this is 1 or 2, or when it is 3 or more on a mailbox server.
        /// </summary>
        private int mExchangePresent = 0;
        /// <summary>
        /// Refilled with ISMAILBOXSERVER by both the load and save paths; it only matters when
        /// mExchangePresent is 3 or more.
        /// </summary>
        private bool mIsMailboxServer = false;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// Hidden field posted back by the form; a trimmed value of "1" makes SaveSettings run its
        /// protection-disabling branch.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden disableisprotection;
        /// <summary>
        /// Set by GetCurrentState to "True" or "False", depending on whether either of the two
        /// protection sources reports enabled.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden isprotection;
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Label sync_label;
        protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;
        /// <summary>
        /// Carries the MODEXCH number to the client as text, and is refreshed on every request.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden exchpresent;
        protected System.Web.UI.WebControls.Button BTNApply;
        protected System.Web.UI.WebControls.Button BTNCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;

        /// <summary>
        /// Tab strip bound to RadMultiPage1; on the first request Page_Load selects the first tab
        /// and page and sets the three tab captions from the strings provider.
        /// </summary>
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadPageView Pageview2;
        protected RadPageView Pageview3;
        protected RadMultiPage RadMultiPage1;
  
		/// <summary>
		/// Runs on every request after OnInit has attached it to Load. It sets m_cs and engineID,
		/// which every later step needs; ASP.NET raises the button click handlers after Load, so
		/// those values are ready when the handlers run.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            // The click follows the result of the client script validateInput: when it returns
            // false the postback is cancelled, and BTNApply_Click never runs.
            this.BTNApply.Attributes.Add("onclick", "return(validateInput());");
            //Read & Write configuration
            m_cs = MasterClass.GetConfigurationServiceInstance();
            System.Diagnostics.Trace.WriteLine("Created Configuration Services Object", "ConfigurationUI");
            // Read on every request, so the hidden exchpresent field is filled on postbacks as
            // well.
            exchangerule = m_cs.Read("Rule://exchenv/exchenv");
            mExchangePresent = Convert.ToInt32(exchangerule.GetValue("MODEXCH"));
            exchpresent.Value = mExchangePresent.ToString();

            if (this.Request.QueryString.Count != 0)
            {
                // Takes the first query-string value whatever its key, while the loading path
                // reads the "engine" key by name; both must name the same engine for the shown and
                // saved rules to match.
                this.engineID = this.Request.QueryString[0].ToLowerInvariant();
                if (this.engineID == "mcafee")
                {
                    this.engineID = "MCAFEE";
                }

                // A "list" value sends the user to the list page; Redirect with true ends the
                // response, so the license and loading steps below never run in that case.
                if (this.engineID == "list")
                {
                    string path = Request.FilePath;
                    // Replace is case-sensitive; for example, /cfg/virusscan.aspx becomes
                    // /cfg/virusscanlist.aspx.
                    path = path.Replace("virusscan", "virusscanlist");
                    Page.Response.Redirect(path, true);
                } // .engineID == list
            }
            else
            {
                engineID = String.Empty;
            }

            string expiry;
            expiry = "";
            // expiry starts empty and is shown whenever the call leaves text in it, whatever flag
            // it returns; a false result disables the whole tab area.
            if (MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.EmailSecurityOnly, StringsProvider1) == false)
            {
                this.RadMultiPage1.Enabled = false;
            }
            if (expiry.Length > 0)
            {
                this.expiry_label.Text = expiry;
                this.expiry_label.Visible = true;
            }

            // Settings are loaded into the tab pages only on the first request; on postbacks the
            // pages are not re-initialised before Apply gathers their values.
            if (!Page.IsPostBack)
            {
                // Called with null arguments because the handler does not use them; it relies on
                // m_cs and engineID having been set above.
                this.propSheetView_LoadingSettings(null, null);

                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;

                RadTabStrip1.Tabs.FindTabByValue("tbGeneral").Text = StringsProvider1.GetString("/VirusScan_aspx.tbGeneral");
                RadTabStrip1.Tabs.FindTabByValue("tbActions").Text = StringsProvider1.GetString("/VirusScan_aspx.tbActions");
                RadTabStrip1.Tabs.FindTabByValue("tbUpdates").Text = StringsProvider1.GetString("/VirusScan_aspx.tbUpdates");
            }
            // Checked after the license test: even when the license passes, a disabled antivirus
            // plugin group disables the tabs, and its message replaces any expiry text.
            if (this.RadMultiPage1.Enabled == true && MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntiVirus) == false)
            {
                this.RadMultiPage1.Enabled = false;
                this.expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                this.expiry_label.Visible = true;
            }
            if (!this.Page.IsPostBack)
            {
                // Centralization settings are fetched only on the first request, so the sync
                // notice is built only then.
                CentralizationObj obj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // The notice appears only when multi-node mode is not off and antivirus
                // configuration is included in the sync.
                if (obj.MultiNodeSetup.Status != MultiNodeStatus.Off && obj.ConfigurationSync.IsAvConfigurationEnabled)
                {
                    // The localized message receives an icon image as its {0} argument and is
                    // wrapped in the info-bubble start and end markup, followed by a line break.
                    this.sync_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("centralizedConfigurationMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                    this.sync_label.Visible = true;
                }
            }

        }

        /// <summary>
        /// Builds a new VirusScanInfo, fills it through GetCurrentState and hands the same instance
        /// to every TabPage; sender and e are not used.
        /// </summary>
        private void propSheetView_LoadingSettings(object sender, System.EventArgs e)
        {
            //Info to Display
            VirusScanInfo bdinfo = new VirusScanInfo();

            // Refreshes both environment flags before GetCurrentState runs, because its VSAPI
            // check depends on them.
            IRule envRule = m_cs.Read("Rule://exchenv/exchenv");
            mExchangePresent = Convert.ToInt32(envRule.GetValue("MODEXCH"));
            mIsMailboxServer = Convert.ToBoolean(envRule.GetValue("ISMAILBOXSERVER"));

            // The display name comes from the named "engine" parameter. Any value not listed keeps
            // the empty default name, which the fallback engine-info entry then shows.
            string engine = Request.QueryString["engine"].ToLowerInvariant();
            switch (engine)
            {
                case "avx":
                    bdinfo.engineName = "BitDefender AntiVirus";
                    break;
                case "avira":
                    bdinfo.engineName = "Avira AntiVirus";
                    break;
                case "sophos":
                    bdinfo.engineName = "Sophos AntiVirus";
                    // This is the only engine that turns off the macro options flag, which
                    // otherwise defaults to true.
                    bdinfo.macrooptions = false;
                    break;
                default:
                    break;
            }
            GetCurrentState(ref bdinfo);
            // thisengine keeps the parameter in its original case, unlike engineID.
            bdinfo.thisengine = Request.QueryString["engine"];

            // InitPage is called only on direct children of each page view that are TabPage
            // controls, with an empty first argument and the current postback flag.
            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    Control control = pageView.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage page = (TabPage)control;
                        page.InitPage("", bdinfo, Page.IsPostBack);
                    }
                }
            }



        }
        /// <summary>
        /// Passes one VirusScanInfo through every TabPage in page-view order: each SavePage
        /// receives the object returned by the previous one, so a later page wins when two pages
        /// set the same field.
        /// </summary>
        private void propSheetView_SavingSettings(object sender, System.EventArgs e)
        {
            // Declarations
            VirusScanInfo bdinfo = new VirusScanInfo();
            
            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    Control control = pageView.Controls[i];
                    if (control is TabPage)
                    {
                        TabPage page = (TabPage)control;
                        bdinfo = (VirusScanInfo)page.SavePage(bdinfo);
                    }
                }
            }

            // Redirect ends the response, so any step placed after RedirectToList would not run.
            this.SaveSettings(bdinfo);
            RedirectToList();

        }
        /// <summary>
        /// Writes in a fixed order: the engine's virusscan rule, then its autoupdate rule, then the
        /// remoting copy. The "." ID writes only ACTIONTYPE to the generic rule. The
        /// protection-disabling block at the end runs in both cases.
        /// </summary>
        private void SaveSettings(VirusScanInfo bdInfo)
        {
            remotingHelper = MasterClass.GetRemotingHelperInstance();

            if (this.engineID != ".")
            {
                //Read & Write configuration

                IRule exchRule = m_cs.Read("Rule://virusscan/" + this.engineID);
                // Booleans are stored as given, while WORDMACRO below is stored as 2 or 0;
                // GetCurrentState treats only "2" as macro checking on.
                exchRule.SetValue("ENABLERULE", bdInfo.enabled);
                //CHECK FOR MACROS HERE

                if (bdInfo.checkmacros)
                    exchRule.SetValue("WORDMACRO", 2);
                else
                    exchRule.SetValue("WORDMACRO", 0);
                exchRule.SetValue("SCANINTERNAL", bdInfo.scaninternal);
                exchRule.SetValue("SCANIN", bdInfo.scaninbound);
                exchRule.SetValue("SCANOUT", bdInfo.scanoutbound);
                exchRule.SetValue("ENABLESANDBOX", bdInfo.isSandboxEnabled);
                exchRule.SetValue("ENABLECRAWLING", bdInfo.isCrawlingEnabled);
                exchRule.SetValue("AUTOSANITIZE", bdInfo.isAutoSanitize);
                exchRule.SetValue("ENABLECLOUD", bdInfo.cloudscan);
                exchRule.SetValue("CLOUDSENDFILES", bdInfo.cloudsendfiles);
                exchRule.SetValue("NOTIFYMANAGER", bdInfo.notifyadmin);
                exchRule.SetValue("NOTIFYUSER", bdInfo.notifyuser);
                    exchRule.SetValue("LOG", bdInfo.logoccurrence);
                    exchRule.SetValue("LOGFILE", bdInfo.logfile);
                exchRule.SetValue("ACTIONTYPE", bdInfo.actiontype);
                // A failed write is only traced, so the autoupdate rule and the remoting copy
                // below are still written with the new values.
                try
                {
                    // Synchronous call for save-changes
                    m_cs.Write(exchRule, false);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Exception: " + ex.Message, "ConfigurationUI");
                }
                // Closed whether or not the write succeeded.
                exchRule.Close();
                IRule updateRule;
                string tmpEngineID = string.Empty;
                // Autoupdate rule IDs: "avx" maps to AVX, "sophos" to sophos, and every other ID,
                // including MCAFEE and avira, maps to Avira. GetCurrentState uses the same mapping
                // when reading.
                switch (this.engineID.ToLowerInvariant())
                {
                    case "avx":
                        tmpEngineID = "AVX";
                        break;
                    case "sophos":
                        tmpEngineID = "sophos";
                        break;
                    default:
                        tmpEngineID = "Avira";
                        break;
                }
                updateRule = m_cs.Read("Rule://autoupdate/" + tmpEngineID);
                updateRule.SetValue("ENABLERULE", bdInfo.enablechecks);
                updateRule.SetValue("INTERVAL", bdInfo.dlfrequency);
                updateRule.SetValue("ENABLENOTIFYONSUCCESS", bdInfo.enablenotifyonsuccess);
                // CHECKUPDATES is written only when checks are enabled and nodownload is 0 or 1;
                // otherwise the stored value is left as it was.
                if (bdInfo.enablechecks == true)
                {
                    if (bdInfo.nodownload == 0)
                    {
                        updateRule.SetValue("CHECKUPDATES", false);
                    }
                    if (bdInfo.nodownload == 1)
                    {
                        updateRule.SetValue("CHECKUPDATES", true);
                    }
                }
                // Unlike the first write, a failure here is not caught.
                m_cs.Write(updateRule, false);
                updateRule.Close();

                // The remoting object repeats the engine settings, with CheckMacros as 2 or 0 and
                // the update ID taken from the mapping above.
                MEC.Configuration.Base.AntiVirusRules.VirusScan virusScanObj = new MEC.Configuration.Base.AntiVirusRules.VirusScan();
                virusScanObj.ID = this.engineID;
                virusScanObj.EnableRule = bdInfo.enabled;
                virusScanObj.ScanInternal = bdInfo.scaninternal;
                virusScanObj.ScanInbound = bdInfo.scaninbound;
                virusScanObj.ScanOutbound = bdInfo.scanoutbound;
                virusScanObj.EnableCloud = bdInfo.cloudscan;
                virusScanObj.CheckMacros = bdInfo.checkmacros ? 2 : 0;
                virusScanObj.ActionType = bdInfo.actiontype;
                virusScanObj.AutoSanitize = bdInfo.isAutoSanitize;
                virusScanObj.NotifyManager = bdInfo.notifyadmin;
                virusScanObj.NotifyUser = bdInfo.notifyuser;
                virusScanObj.Log = bdInfo.logoccurrence;
                virusScanObj.LogFile = bdInfo.logfile;
                virusScanObj.AutoUpdate = new AutoUpdate();
                virusScanObj.AutoUpdate.ID = tmpEngineID;
                virusScanObj.AutoUpdate.EnableRule = bdInfo.enablechecks;
                virusScanObj.AutoUpdate.Interval = bdInfo.dlfrequency;
                virusScanObj.AutoUpdate.EnableNotifyOnSuccess = bdInfo.enablenotifyonsuccess;
                // Convert.ToBoolean of an int is true for any non-zero value, so nodownload 1
                // sends true and 0 sends false.
                virusScanObj.AutoUpdate.CheckUpdates = System.Convert.ToBoolean(bdInfo.nodownload);
                MasterClass.GetRemotingHelperInstance().SetVirusScan(virusScanObj);
            }
            else
            {
                // The generic rule's ID contains the literal text <Virus Scan>; GetCurrentState
                // reads the same ID.
                IRule exchRule = m_cs.Read("Rule://virusscan/<Virus Scan>");
                exchRule.SetValue("ACTIONTYPE", bdInfo.actiontype);
                m_cs.Write(exchRule, false);
                exchRule.Close();
            }

            // The flags are re-read here only for the trace line below; the branch itself depends
            // on the install type.
            IRule envRule = m_cs.Read("Rule://exchenv/exchenv");
            mExchangePresent = Convert.ToInt32(envRule.GetValue("MODEXCH"));
            mIsMailboxServer = Convert.ToBoolean(envRule.GetValue("ISMAILBOXSERVER"));

            System.Diagnostics.Trace.WriteLine("SaveSettings - DisableISProtection: " + disableisprotection.Value.Trim(), "ConfigurationUI");

            // The hidden field comes from the client form; any value other than "1" after trimming
            // skips the whole block.
            if (disableisprotection.Value.Trim() == "1")
            {
                System.Diagnostics.Trace.WriteLine("SaveSettings - mExchangePresent: " + mExchangePresent.ToString() + ", mIsMailboxServer: " + mIsMailboxServer.ToString(), "ConfigurationUI");
                // Compares the install type to a fixed string; only on a match are the protection
                // sources turned off.
                bool isGFIADC = MasterClass.GetRemotingHelperInstance().GetInstallType() == "GFIADCACHE";

                if (isGFIADC)
                {

                    System.Diagnostics.Trace.WriteLine("SaveSettings - MsExchange is present.", "ConfigurationUI");

                    // Turns off VSAPI scanning by reading the options object from the remoting
                    // helper, clearing IsEnabled and sending it back.
                    VSAPIObj vsapiObj = remotingHelper.GetVsapiOptions();
                    vsapiObj.IsEnabled = false;
                    remotingHelper.SetVsapiOptions(vsapiObj);

                    // The ews/default rule is closed in the finally block even if the write
                    // throws.
                    IRule rule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
                    try
                    {
                        rule.SetValue("ENABLED", false);
                        MasterClass.GetConfigurationServiceInstance().Write(rule, false);
                    }
                    finally
                    {
                        rule.Close();
                    }

                    // Plugin bindings are collected as "index;ruleId" strings and sorted as text,
                    // the same way GetVSEStatus does it, and SCANINTERNAL is then cleared on every
                    // bound rule.
                    IRule vsVirusScanOption = m_cs.Read("Rule://vse_plugins/plugins");

                    IRuleValueList pluginBindings = vsVirusScanOption.GetValueEx("VSE_PLUGIN");
                    int totalCount = pluginBindings.Count;
                    string tmpRuleId;
                    int index;
                    ArrayList sortedRuleIds = new ArrayList();
                    for (int i = 0; i < pluginBindings.Count; i++)
                    {
                        tmpRuleId = (pluginBindings.GetValue("PLUGINRULEID", i)).ToString();
                        index = Convert.ToInt32(pluginBindings.GetValue("PLUGININDEX", i));
                        sortedRuleIds.Add(index.ToString() + ";" + tmpRuleId);
                    }
                    // ArrayList.Sort compares the strings, so the order follows the text: with
                    // indexes 2 and 10, "10;..." comes before "2;...".
                    sortedRuleIds.Sort();
                    for (int i = 0; i < sortedRuleIds.Count; i++)
                    {
                        IRule dualRule = m_cs.Read(sortedRuleIds[i].ToString().Split(';')[1]);
                        dualRule.SetValue("SCANINTERNAL", false); ;
                        m_cs.Write(dualRule, false);
                        dualRule.Close();
                    }
                    pluginBindings.Close();
                    vsVirusScanOption.Close();
                }
            }
        }
        /// <summary>
        /// Fills bdInfo from the rules and the remoting helper and always returns true. The "." ID
        /// fills only actiontype before the shared environment and plugin-state steps at the end.
        /// </summary>
        private bool GetCurrentState(ref VirusScanInfo bdInfo)
        {
            // Must come first, because isEnabled and GetVSEStatus, both reached from here, use
            // this field.
            remotingHelper = MasterClass.GetRemotingHelperInstance();

            if (this.engineID == ".")
            {
                IRule temp = m_cs.Read("Rule://virusscan/<Virus Scan>");
                bdInfo.actiontype = Convert.ToInt32(temp.GetValue("ACTIONTYPE"));
                temp.Close();


            }
            else
            {
                
                string tempruleid = "Rule://virusscan/" + this.engineID;
                //Get Rule information
                IRule temp = m_cs.Read("Rule://virusscan/" + this.engineID);
                bdInfo.actiontype = Convert.ToInt32(temp.GetValue("ACTIONTYPE"));
                bdInfo.notifyadmin = Convert.ToBoolean(temp.GetValue("NOTIFYMANAGER"));
                bdInfo.notifyuser = Convert.ToBoolean(temp.GetValue("NOTIFYUSER"));
                bdInfo.logfile = temp.GetValue("LOGFILE").ToString();
                bdInfo.logoccurrence = Convert.ToBoolean(temp.GetValue("LOG"));

                // These values are compared as text because they may be stored as "True" or "-1";
                // anything else, including "False" or "0", reads as false.
                string temp2 = temp.GetValue("ENABLERULE").ToString();
                string temp2a = temp.GetValue("WORDMACRO").ToString();
                string temp2b = temp.GetValue("SCANINTERNAL").ToString();

                if (temp2 == "True" || temp2 == "-1")
                    bdInfo.enabled = true;
                else
                    bdInfo.enabled = false;
                // Only "2" means macro checking, matching the 2 or 0 that SaveSettings writes.
                if (temp2a == "2" )
                    bdInfo.checkmacros = true;
                else
                    bdInfo.checkmacros = false;
                if (temp2b == "True" || temp2b == "-1")
                    bdInfo.scaninternal = true;
                else
                    bdInfo.scaninternal = false;
                bdInfo.scaninbound  = Convert.ToBoolean(temp.GetValue("SCANIN"));
                bdInfo.scanoutbound = Convert.ToBoolean(temp.GetValue("SCANOUT"));
                    bdInfo.isSandboxEnabled = Convert.ToBoolean(temp.GetValue("ENABLESANDBOX"));
                    bdInfo.isCrawlingEnabled = Convert.ToBoolean(temp.GetValue("ENABLECRAWLING"));
                    bdInfo.isAutoSanitize = Convert.ToBoolean(temp.GetValue("AUTOSANITIZE"));
                bdInfo.cloudscan   = Convert.ToBoolean(temp.GetValue("ENABLECLOUD"));
                bdInfo.cloudsendfiles = Convert.ToBoolean(temp.GetValue("CLOUDSENDFILES"));
                
                //Get Autoupdate information
                IRule updates;

                switch (this.engineID.ToLowerInvariant())
                {
                    case "avx":
                        updates = m_cs.Read("Rule://autoupdate/AVX");
                        break;
                    case "avira":
                        updates = m_cs.Read("Rule://autoupdate/Avira");
                        break;
                    case "sophos":
                        updates = m_cs.Read("Rule://autoupdate/sophos");
                        break;
                    default:
                        updates = m_cs.Read("Rule://autoupdate/Avira");
                        break;
                }

                /* START - ALERT DISPLAY FOR EX2K7 & ADD-ON */
                bool exSBXEn = false;
                // Example: MODEXCH 3 on a server that is not a mailbox server leaves exSBXEn false
                // without calling the remoting helper.
                if (this.mExchangePresent == 1 || this.mExchangePresent == 2 
                    || (this.mExchangePresent >= 3 && this.mIsMailboxServer == true))
                {
                    VSAPIObj vsapiObj = remotingHelper.GetVsapiOptions();
                    exSBXEn = vsapiObj.IsEnabled;
                }
                bool ewSBXEn = false;
                // The value is cast straight to bool, so the rule must hold a boxed boolean; the
                // rule is closed even if the cast throws.
                IRule ewrule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
                try
                {
                    ewSBXEn = (bool)ewrule.GetValue("ENABLED");
                }
                finally
                {
                    ewrule.Close();
                }
                this.isprotection.Value = (exSBXEn || ewSBXEn).ToString();
                /* END - ALERT DISPLAY FOR EX2K7 & ADD-ON */

                string xml = remotingHelper.GetEngineInfo(this.engineID, m_cs);

                // The helper reports failure with this exact text instead of an exception; any
                // other string is parsed as engine XML.
                if (xml != "Could not retrieve engine information")
                {
                    PopulateEngineInfo(xml, ref bdInfo);
                }
                else
                {
                    // The fallback shows the display name chosen from the query string plus a
                    // single localized "not loaded yet" entry.
                    bdInfo.displayinfo.displayname = bdInfo.engineName;
                    bdInfo.displayinfo.entries.Add(new String[] { StringsProvider1.GetString("/VirusScan_ascx.EngineInformation"),StringsProvider1.GetString("/VirusScan_ascx.EngineNotLoadedYet") });
                }

                //Licensing Available
                LicensingPageObj pageobj = remotingHelper.GetLicensePageInfo();
                // licenseexpirydefault holds the short status and licenseexpiry the detailed text;
                // each branch below sets both.
                String licenseexpirydefault = StringsProvider1.GetString("licensed");
                String licenseexpiry = "";
                bool isnonevalengine = false;
                // isnonevalengine is the helper's report of whether this engine is enabled; any ID
                // not listed uses the avira check.
                switch (this.engineID.ToLowerInvariant())
                {
                    case "sophos":
                        isnonevalengine = remotingHelper.SophosEnabled();
                        break;
                    case "avx":
                        isnonevalengine = remotingHelper.BitDefenderEnabled();
                        break;
                    default:
                        isnonevalengine = remotingHelper.AviraEnabled();
                        break;
                }
                // The branches are tested in order. A disabled engine outside an active evaluation
                // stops here, so every branch after the evaluation one is reached only for an
                // enabled engine.
                if (isnonevalengine == false && pageobj.EmailSecurityStatus != EngineLicenseStatus.EvaluationActive)
                {
                    licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                    licenseexpiry = licenseexpirydefault;
                }
                else if (pageobj.EmailSecurityStatus == EngineLicenseStatus.EvaluationActive)
                {
                    // During an active evaluation, a disabled engine is shown as expired and an
                    // enabled one is shown with the evaluation end date.
                    if (isnonevalengine == false)
                    { 
                        licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.EvaluationExpired");
                        licenseexpiry = licenseexpirydefault;
                    }
                    else
                    {
                        licenseexpirydefault = String.Format(StringsProvider1.GetString("/VirusScan_ascx.EvaluationExpiresIn"), pageobj.EmailSecurityEvalDate.ToLongDateString());
                        licenseexpiry = licenseexpirydefault;
                    }
                }
                else if (pageobj.EmailSecurityStatus == EngineLicenseStatus.EvaluationExpired)
                {
                    licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.EvaluationExpired");
                    licenseexpiry = licenseexpirydefault;
                }
                else if (pageobj.IsSubscribed)
                {
                    //Subscription is valid

                    if (isnonevalengine == true)
                    {
                        licenseexpirydefault = StringsProvider1.GetString("licensed");
                        DateTime enginesubscriptionexpirydate = DateTime.Now;
                        enginesubscriptionexpirydate = pageobj.SubscriptionExpiry;
                        licenseexpiry = String.Format(StringsProvider1.GetString("/VirusScan_ascx.LicenseExpiresIn"), enginesubscriptionexpirydate.ToShortDateString());
                    }
                    else
                    {
                        licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                        licenseexpiry = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                    }
                    // Example: a valid subscription with too many users gives detail text made of
                    // the expiry message, ";<br>" and the users-exceeded message, and the short
                    // status becomes that message alone.
                    if (pageobj.IsNumberOfUsersExceeded)
                    {
                        //Number of users exceeded
                        licenseexpiry = licenseexpiry + ";<br>" + StringsProvider1.GetString("/VirusScan_ascx.NoLicUserExcedded");
                        licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.NoLicUserExcedded");
                    }
                }
                else if (pageobj.IsSubscriptionPardoned)
                {
                    if (isnonevalengine == true)
                    {
                        licenseexpirydefault = StringsProvider1.GetString("licensed");
                        DateTime enginesubscriptionexpirydate = DateTime.Now;
                        enginesubscriptionexpirydate = pageobj.SubscriptionExpiry;
                        licenseexpiry = String.Format(StringsProvider1.GetString("/VirusScan_ascx.ExpiredOn"), enginesubscriptionexpirydate.ToShortDateString());
                    }
                    else
                    {
                        licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                        licenseexpiry = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                    }

                }
                else
                {
                    licenseexpirydefault = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                    licenseexpiry = StringsProvider1.GetString("/VirusScan_ascx.NotLicensed");
                }
                bdInfo.licenseupdates = licenseexpirydefault;
                bdInfo.licenseupdatesexpirydate = licenseexpiry;
                // Updates are allowed under a valid or pardoned subscription, whatever the
                // evaluation state.
                bdInfo.isavupdateable = (pageobj.IsSubscribed || pageobj.IsSubscriptionPardoned);
                bdInfo.isavgraceperiodexpired = pageobj.IsGracePeriodExpired;
                // iseval follows whole-product evaluation, so isevalexpired can only be true when
                // iseval is true.
                if (pageobj.IsWholeProductEvaluation)
                {
                    //evaluation active
                    bdInfo.iseval = true;
                    if (pageobj.EmailSecurityStatus == EngineLicenseStatus.EvaluationExpired)
                        bdInfo.isevalexpired = true;
                    else
                        bdInfo.isevalexpired = false;
                }
                else
                {
                    bdInfo.iseval = false;
                    bdInfo.isevalexpired = false;
                }

                // When the formatter returns null, the localized "never" text is shown; otherwise
                // the date is turned into text in DateTime's default format.
                DateTime? bdlastdownloaddate = MasterClass.GetFormattedUpdateDate(updates.GetValue("LASTUPDATE").ToString());   //Last update date
                if (!bdlastdownloaddate.HasValue)
                {
                    bdInfo.lastdownload = StringsProvider1.GetString("/VirusScan_ascx.LastdownloadNever");
                }
                else
                {
                    bdInfo.lastdownload = bdlastdownloaddate.ToString();
                }
                string bdnodownload = updates.GetValue("CHECKUPDATES").ToString();
                bdInfo.enablenotifyonsuccess = Convert.ToBoolean(updates.GetValue("ENABLENOTIFYONSUCCESS"));
                int bddlfrequency = Convert.ToInt32(updates.GetValue("INTERVAL"));
                string bdenabled2 = updates.GetValue("ENABLERULE").ToString();
                if (bdenabled2 == "True" || bdenabled2 == "-1")
                    bdInfo.enablechecks = true;
                else bdInfo.enablechecks = false;
                // A CHECKUPDATES of "True" or "-1" becomes nodownload 1 and anything else 0, the
                // two values SaveSettings writes back.
                if (bdnodownload=="True" || bdnodownload == "-1")
                {
                    bdInfo.nodownload = 1;
                }
                else
                    bdInfo.nodownload = 0;
                bdInfo.dlfrequency = bddlfrequency;
                bdInfo.componentid = updates.GetValue("COMPONENTID").ToString();
                bdInfo.basename = updates.GetValue("BASENAME").ToString();
                // Both rules are closed only here, after every value has been read from them.
                temp.Close();
                updates.Close();

            }


            // Runs for both the generic and the engine IDs, and also replaces the exchangerule
            // field.
            exchangerule = m_cs.Read("Rule://exchenv/exchenv");
            bdInfo.exchangepresent = Convert.ToInt32(exchangerule.GetValue("MODEXCH"));
            bdInfo.IsMailboxServer = Convert.ToBoolean(exchangerule.GetValue("ISMAILBOXSERVER"));
            bdInfo.IsEdgeServer = Convert.ToBoolean(exchangerule.GetValue("ISEDGESERVER"));

            // Plugin state is computed for every ID, including ".".
            bdInfo.vsestate = GetVSEStatus(); 

            return true;
        }

        /// <summary>
        /// Builds a table from each VSE plugin binding's rule name to whether internal scanning is
        /// effectively on. The rule's SCANINTERNAL must be true and the helper must report the
        /// engine enabled; an expired whole-product evaluation turns every entry off.
        /// </summary>
        private Hashtable GetVSEStatus()
        {
            // 5 is only the initial capacity; the table grows with the number of bindings.
            Hashtable _vsestate = new Hashtable(5);

            IRule vsVirusScanOption = m_cs.Read("Rule://vse_plugins/plugins");
         
            IRuleValueList pluginBindings = vsVirusScanOption.GetValueEx("VSE_PLUGIN");
            int totalCount = pluginBindings.Count;
            string tmpRuleId;
            int index;
            ArrayList sortedRuleIds = new ArrayList();
            LicensingPageObj pageobj = remotingHelper.GetLicensePageInfo();
            bool EvaluationActive, IsEvaluationExpired, enginesetenabled,scaninternal;
            EvaluationActive = pageobj.IsWholeProductEvaluation;
            IsEvaluationExpired = pageobj.EmailSecurityStatus == EngineLicenseStatus.EvaluationExpired;
            bool visible = true;
            for (int i = 0; i < pluginBindings.Count; i++)
            {
                tmpRuleId = (pluginBindings.GetValue("PLUGINRULEID", i)).ToString();
                index = Convert.ToInt32(pluginBindings.GetValue("PLUGININDEX", i));
                sortedRuleIds.Add(index.ToString() + ";" + tmpRuleId);
            }
            sortedRuleIds.Sort();
            for (int j = 0; j < sortedRuleIds.Count; j++)
            {
                bool enableFlag = false;
                IRule enginerule = m_cs.Read(sortedRuleIds[j].ToString().Split(';')[1]);
                // The record ID has < and > escaped first, so both the key and the generic-rule
                // check below use the escaped form.
                string temp2 = enginerule.GetValue("RECORDID").ToString().Replace("<", "&lt;").Replace(">", "&gt;");
                if (EvaluationActive)
                {
                    //Evaluation is Active
                    int elapevaldays = pageobj.EmailSecurityEvaluationDays;
                    if (elapevaldays > 30)
                    {
                        elapevaldays = 30;
                    }
                    if (!IsEvaluationExpired)
                    {
                        // Evaluation is Still Valid
                        enableFlag = true;

                    }

                }
                else
                {
                    // Evaluation Not Active
                    enableFlag = true;
                }
                enginesetenabled = Convert.ToBoolean(enginerule.GetValue("ENABLERULE"));
                scaninternal = Convert.ToBoolean(enginerule.GetValue("SCANINTERNAL"));
                // isEnabled looks at the text after the last slash; the escaped generic name
                // matches none of its cases, so the "virusscan" entry is always false.
                visible = isEnabled(temp2);
                if (!visible)
                    enableFlag = false;
                string hashstring;
                if (temp2.Substring(temp2.LastIndexOf("/") + 1) == "&lt;Virus Scan&gt;")
                    hashstring = "virusscan";
                else
                    hashstring = temp2.Substring(temp2.LastIndexOf("/") + 1);
                // Hashtable.Add throws if two bindings end in the same name, so the keys must be
                // unique.
                if (scaninternal && enableFlag)
                    _vsestate.Add(hashstring,true);
                else
                    _vsestate.Add(hashstring,false);
                enginerule.Close();
            }

            return _vsestate;
        }
        /// <summary>
        /// Maps the last path segment, ignoring case, to the helper's enabled check for that
        /// engine; any other name, including mcafee, returns false.
        /// </summary>
        private bool isEnabled(string recordid)
        { switch (recordid.Substring(recordid.LastIndexOf("/") + 1).ToLowerInvariant())
            {
                case "avx":
                    return remotingHelper.BitDefenderEnabled();
                case "avira":
                    return remotingHelper.AviraEnabled();
                case "sophos":
                    return remotingHelper.SophosEnabled();
                default:
                    return false;

            }
        }

        /// <summary>
        /// Expects a VIRENGINE root with a DISPLAYINFO element. Its name attribute becomes the
        /// display name, and each ENTRY child becomes a two-item array of its name attribute and
        /// its text, kept in document order.
        /// </summary>
        private void PopulateEngineInfo(string xml, ref VirusScanInfo bdInfo)
        {
            XmlDocument engineInfo = new XmlDocument();
            // LoadXml throws on malformed text, and a missing DISPLAYINFO element or name
            // attribute throws when dereferenced, so the helper's output must have this shape.
            engineInfo.LoadXml(xml);
            XmlNode nodes = engineInfo.SelectSingleNode("VIRENGINE/DISPLAYINFO");
            bdInfo.displayinfo.displayname = nodes.Attributes["name"].InnerText;
            XmlNodeList infonodes = engineInfo.SelectNodes("VIRENGINE/DISPLAYINFO/ENTRY");
            foreach (XmlNode infonode in infonodes)
            {
                String[] infoentry = new String[2];
                infoentry[0] = infonode.Attributes["name"].InnerText;
                infoentry[1] = infonode.InnerText;
                bdInfo.displayinfo.entries.Add(infoentry);
            }
        }

        private void SaveSettings()
        {
        }

        private void Initialize()
        {
        }
        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load and click handlers are attached
        /// before ASP.NET raises those events.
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

            this.BTNApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.BTNCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
        #endregion
        private void BTN_Apply_Click(object sender, System.EventArgs e)
        {
            SaveSettings();
        }
        /// <summary>
        /// Cancel writes nothing; it only redirects to the list page.
        /// </summary>
        private void propSheetView_Canceling(object sender, System.EventArgs e)
        {
            RedirectToList();
        }

        /// <summary>
        /// Uses the same path rewrite as the "list" case in Page_Load; Redirect with true ends the
        /// response.
        /// </summary>
        private void RedirectToList()
        {
            string path = Request.FilePath;
            path = path.Replace("virusscan", "virusscanlist");
            Page.Response.Redirect(path, true);
        }

        /// <summary>
        /// Raised after Page_Load, so m_cs and engineID are already set; when licensing or the
        /// plugin group has disabled the tab area, Apply does nothing.
        /// </summary>
        private void BTNApply_Click(object sender, EventArgs e)
        {
            if (!this.RadMultiPage1.Enabled)
            {
                return;
            }
            propSheetView_SavingSettings(null, null);
            
        }

        private void BTNCancel_Click(object sender, EventArgs e)
        {
            propSheetView_Canceling(null, null);
        }


    }

    /// <summary>
    /// Class to handle the virus scanner information to be displayed
    /// </summary>
    public class VirusScanInfo
    {
        /// <summary>
        /// Display name chosen from the engine parameter; it stays empty for engines not listed.
        /// </summary>
        public string engineName = "";
        public bool enabled = false;
        public bool scaninternal = false;
        public bool isSandboxEnabled = false;
        public bool isCrawlingEnabled = false;
        public bool isAutoSanitize = false;
        public bool checkmacros = false;
        /// <summary>
        /// Inbound and outbound scanning default to true, so if no TabPage sets them they are saved
        /// as on.
        /// </summary>
        public bool scaninbound = true;
        public bool scanoutbound = true;
        public bool notifyadmin = false;
        public bool notifyuser = false;
        /// <summary>
        /// ACTIONTYPE as stored in the rule; this is the only value the generic "." rule reads or
        /// writes.
        /// </summary>
        public int actiontype = 0;
        /// <summary>
        /// 1 when the autoupdate rule's CHECKUPDATES reads as true, otherwise 0.
        /// </summary>
        public int nodownload = 0;
        /// <summary>
        /// The autoupdate rule's INTERVAL, passed through unchanged.
        /// </summary>
        public int dlfrequency = 0;
        /// <summary>
        /// True by default; only the sophos name selection clears it.
        /// </summary>
        public bool macrooptions = true;
        /// <summary>
        /// ENABLERULE of the autoupdate rule; CHECKUPDATES is written only while this is true.
        /// </summary>
        public bool enablechecks = true;
        public string componentid = "";
        public string logfile;
        public string basename;
        public bool logoccurrence = false;
        public VirusDisplayInfo displayinfo = new VirusDisplayInfo();
        public string lastdownload = "";
        /// <summary>
        /// Short license status text; licenseupdatesexpirydate holds the detailed text, which may
        /// contain &lt;br&gt;.
        /// </summary>
        public string licenseupdates;
        public bool enablenotifyonsuccess = false;
        public string licenseupdatesexpirydate;
        /// <summary>
        /// True under a valid or pardoned subscription.
        /// </summary>
        public bool isavupdateable = false;
        public bool isavgraceperiodexpired = false;
        public bool iseval = false;
        public bool isevalexpired = false;

        /// <summary>
        /// MODEXCH, ISMAILBOXSERVER and ISEDGESERVER are copied from the environment rule at the
        /// end of GetCurrentState.
        /// </summary>
        public int exchangepresent = 0;
        public bool IsMailboxServer = false;
        public bool IsEdgeServer { get; set; }
        /// <summary>
        /// Internal-scan state for each plugin, from GetVSEStatus, keyed by the last record ID
        /// segment, with the generic rule under virusscan.
        /// </summary>
        public System.Collections.Hashtable vsestate;
        /// <summary>
        /// The engine parameter in its original case.
        /// </summary>
        public string thisengine;
        public bool cloudscan;
        public bool cloudsendfiles;

        /// <summary>
        /// Engine heading and its rows; each item in entries is a two-element string array of label
        /// and value.
        /// </summary>
        public class VirusDisplayInfo
        {
            public string displayname = "";
            public ArrayList entries = new ArrayList();
        }
    }
}
