/*
 * Configuration page that shows and saves information store scanning settings through a tab strip
 * whose page views hold TabPage controls. OnInit records in Session whether VSAPI scanning is
 * available and removes the VSAPI tab when it is not. On the first request, Page_Load applies
 * licensing, builds an IsInfo from the remoting helper and configuration rules, and hands it to
 * every TabPage through InitPage. Apply collects an IsInfo back through SavePage, pushes the VSAPI
 * options to the remoting helper and, depending on the protection switch, rewrites the engines'
 * SCANINTERNAL flags before redirecting with message=saved. Two static web methods answer
 * client-side calls for EWS scan status and connection tests.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MailEssentials.ControlLists;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.ConfigurationServices.Base;
using Telerik.Web.UI;

#endregion

namespace SelraNix.Configuration
{
    /// <summary>
    ///     Contains server configuration options
    /// </summary>
    public class IsOptions : Page
    {
        /// <summary>
        /// Configuration service used to read and write rules; it is reassigned on every Page_Load,
        /// so it is only valid after Load has run.
        /// </summary>
        public ConfigurationService m_cs;
        protected HtmlInputHidden vsedatahidden;
        protected HtmlInputHidden vselicenses;
        protected Label expiry_label;
        protected Button BTNApply;
        protected Button BTNCancel;
        protected Label lblError;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadPageView PageView1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView Pageview2;
        public Type serverType;
        public Type serverTypeRh;
        /// <summary>
        /// Backing field for RemotingHelper; Page_Load also assigns it directly on each request,
        /// and the private methods use this field rather than the property.
        /// </summary>
        public IRemotingHelper remotingHelper;

        public IRemotingHelper RemotingHelper
        {
            get
            {
                // Fetched lazily on first access if Page_Load has not already set it.
                if (remotingHelper == null)
                {
                    remotingHelper = MasterClass.GetRemotingHelperInstance();
                }

                return (remotingHelper);
            }
        }

        #region Page Load Handler

        /// <summary>
        ///     Page Load Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, EventArgs e)
        {
            // The client-side isValid() result decides whether the Apply postback is submitted; a
            // false return cancels the click.
            BTNApply.Attributes.Add("onclick", "return(isValid());");

            // Both services are fetched on every request, including postbacks, because the save
            // path uses them too.
            m_cs = MasterClass.GetConfigurationServiceInstance();
            remotingHelper = MasterClass.GetRemotingHelperInstance();

            // Tab captions are set only on the first request; tbisvs and tbews are assumed to
            // exist, while tbvs may already have been removed by OnInit.
            if (!IsPostBack)
            {
                RadTabStrip1.Tabs.FindTabByValue("tbisvs").Text = StringsProvider1.GetString("/IsOptions_aspx.tbisvs");

                // OnInit removes this tab when VSAPI scanning is unavailable, so it is looked up
                // before use.
                if (RadTabStrip1.Tabs.FindTabByValue("tbvs") != null)
                {
                    RadTabStrip1.Tabs.FindTabByValue("tbvs").Text = StringsProvider1.GetString("/IsOptions_aspx.tbvs");
                }

                RadTabStrip1.Tabs.FindTabByValue("tbews").Text = StringsProvider1.GetString("/IsOptions_aspx.tbews");
            }

            // GetPageLicenseInfo fills displayText by reference with any licensing notice; a false
            // return disables the whole multipage.
            string displayText = "";
            if (!MasterClass.GetPageLicenseInfo(ref displayText, FeatureType.EmailSecurityOnly, StringsProvider1))
            {
                RadMultiPage1.Enabled = false;
            }

            if (displayText.Length > 0)
            {
                expiry_label.Text = displayText;
                expiry_label.Visible = true;
            }

            // Set by the redirect at the end of a save, so the confirmation shows on the reloaded
            // page.
            if (Request.QueryString["message"] != null && Request.QueryString["message"] == "saved")
            {
                lblError.Visible = true;
                lblError.Text = StringsProvider1.GetString("SettingsSaved");
            }

            // Settings are loaded only on the first request; on postback the tab controls keep
            // their posted values and the hidden fields keep the values written by
            // GetCurrentState.
            if (!Page.IsPostBack)
            {
                propSheetView_LoadingSettings(null, null);

                // Opens the first tab together with its matching page view.
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;


            }

            // The plugin-group check runs only while the page is still enabled, so its message
            // replaces any licensing text set above.
            if (RadMultiPage1.Enabled)
            {
                //Disable if not licensed
                bool isEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.ISPlugins);
                if (!isEnabled)
                {
                    RadMultiPage1.Enabled = isEnabled;
                    expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
                    expiry_label.Visible = true;
                }
            }
        }

        #endregion Page Load Handler

        #region Overridden Methods

        /// <summary>
        ///     Initializes the event handlers.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // InitializeComponent wires Load and the button handlers before base.OnInit so they
            // are in place for this request.
            InitializeComponent();
            base.OnInit(e);

            // The Session flag IsVSAPIAvailable starts true. It is cleared for the 2007 and 2010
            // server versions unless the server has the mailbox role, and for any version not
            // listed; the 2003 case keeps it true. Page_Load, GetCurrentState and the isprotection
            // tab all read this flag later in the request.
            ExchangeInfoObj exchangeInfo = MasterClass.GetRemotingHelperInstance().GetExchangeInfo();
            Session["IsVSAPIAvailable"] = true;
            switch (exchangeInfo.ExchangeVersion)
            {
                case ExchangeVersion.Exchange2007:
                case ExchangeVersion.Exchange2010:
                    if (!exchangeInfo.IsMailboxServer)
                    {
                        Session["IsVSAPIAvailable"] = false;
                    }

                    break;
                case ExchangeVersion.Exchange2003:
                    break;
                default:
                    Session["IsVSAPIAvailable"] = false;
                    break;
            }

            // Convert.ToInt32 of the stored bool gives 0 for false. In that case both the tab and
            // Pageview2 are removed, which keeps the strip and the multipage the same length.
            if (Convert.ToInt32(Session["IsVSAPIAvailable"]) == 0 && RadTabStrip1.Tabs.FindTabByValue("tbvs") != null)
            {
                RadTabStrip1.Tabs.Remove(RadTabStrip1.Tabs.FindTabByValue("tbvs"));
                RadMultiPage1.PageViews.Remove(Pageview2);
            }
        }

        /// <summary>
        ///     Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize) StringsProvider1).BeginInit();
            this.BTNApply.Click += this.BTNApply_Click;
            this.BTNCancel.Click += this.BTNCancel_Click;
            this.Load += this.Page_Load;
            ((System.ComponentModel.ISupportInitialize) StringsProvider1).EndInit();
        }

        #endregion Overridden Methods

        #region Load And Display

        /// <summary>
        ///     Loads the current settings and initializes the tab pages with them.
        /// </summary>
        private void propSheetView_LoadingSettings(object sender, EventArgs e)
        {
            // One IsInfo is filled once, and the same instance goes to every TabPage, so all tabs
            // see the same engine list and VSAPI options.
            IsInfo isInfo = new IsInfo();
            GetCurrentState(ref isInfo);

            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    Control con = pageView.Controls[i];
                    // Only direct children of a page view are checked; a TabPage nested deeper
                    // would not be initialized.
                    if (con is TabPage)
                    {
                        TabPage tabPage = (TabPage) con;
                        tabPage.InitPage("", isInfo, Page.IsPostBack);
                    }
                }
            }
        }

        /// <summary>
        /// Picks an engine icon from the last path segment of the record id, compared in lowercase.
        /// For example, an id ending in /AVX selects the second image, and any unknown key falls
        /// back to the generic scanning icon.
        /// </summary>
        private string GetImage(string recordid)
        {
            switch (recordid.Substring((recordid.LastIndexOf("/") + 1)).ToLowerInvariant())
            {
                case "avira":
                    return "<img src=\"" + Page.ResolveUrl("~/Img/tree_av_avira.gif") + "\">";
                case "avx":
                    return "<img src=\"" + Page.ResolveUrl("~/Img/tree_av_bitdefender.gif") + "\">";
                case "sophos":
                    return "<img src=\"" + Page.ResolveUrl("~/Img/tree_av_sophos.gif") + "\">";
                default:
                    return "<img src=\"" + Page.ResolveUrl("~/Img/tree_virus_scanning.gif") + "\">";
            }
        }

        /// <summary>
        /// Asks the remoting helper whether the engine named by the last path segment is enabled;
        /// keys other than the three known ones count as enabled.
        /// </summary>
        private bool isEnabled(string recordid, LicensingPageObj licensePageInfo)
        {
            switch (recordid.Substring((recordid.LastIndexOf("/") + 1)).ToLowerInvariant())
            {
                case "avx":
                    return remotingHelper.BitDefenderEnabled();
                case "avira":
                    return remotingHelper.AviraEnabled();
                case "sophos":
                    return remotingHelper.SophosEnabled();
                default:
                    return true;
            }
        }

        /// <summary>
        ///     Reads the current settings from the data provider
        /// </summary>
        /// <param name="isInfo">Populated with current data.</param>
        private void GetCurrentState(ref IsInfo isInfo)
        {
            // VSAPI options are read first, so they are set even when the plugin list is missing
            // and the method returns early.
            isInfo.vsapioptions = remotingHelper.GetVsapiOptions();

            // The plugin list rule holds one VSE_PLUGIN row per engine, with its rule id, name and
            // index.
            IRule ruleVSAPI = m_cs.Read("Rule://vse_plugins/plugins");
            IRuleValueList valueListVSAPI = null;

            if (ruleVSAPI != null)
            {
                valueListVSAPI = ruleVSAPI.GetValueEx("VSE_PLUGIN");
            }

            // Without the rule or its value list there are no engines to show: whatever was opened
            // is closed, errors on close are ignored, and vseData stays empty.
            if ((ruleVSAPI == null) || (valueListVSAPI == null))
            {
                try
                {
                    if (valueListVSAPI != null)
                    {
                        valueListVSAPI.Close();
                    }
                }
                catch
                {
                }

                try
                {
                    if (ruleVSAPI != null)
                    {
                        ruleVSAPI.Close();
                    }
                }
                catch
                {
                }

                return;
            }

            int count = valueListVSAPI.Count;
            string recordID;
            int index;

            System.Collections.ArrayList items = new ArrayList();

            IRule ruleGeneral = m_cs.Read("Rule://general/<General>");
            string serial = ruleGeneral.GetValue("SERIAL").ToString();
            ruleGeneral.Close();

            // License state is fetched once and reused for every engine below.
            LicensingPageObj licensePageInfo = remotingHelper.GetLicensePageInfo();

            // Each row becomes an "index;ruleId" string so that sorting orders the engines by
            // PLUGININDEX; for example, index 2 of rule R gives "2;R". Engines matched by
            // IsDeprecatedEngine are left out.
            for (int i = 0; i < valueListVSAPI.Count; i++)
            {
                recordID = valueListVSAPI.GetValue("PLUGINRULEID", i).ToString();
                string pluginName = Convert.ToString(valueListVSAPI.GetValue("PLUGINNAME", i));
                if (IsDeprecatedEngine(recordID, pluginName))
                    continue;
                index = Convert.ToInt32(valueListVSAPI.GetValue("PLUGININDEX", i));
                items.Add(index + ";" + recordID);
            }

            // ArrayList.Sort compares these strings with the default comparer, so the order
            // follows the text of the index prefix.
            items.Sort();

            bool dataEnabled;
            bool engineEnabled;
            bool engineLicensed;
            string status = "";
            string license;

            // i is the position in the sorted list, and the displayed priority is i + 1.
            for (int i = 0; i < (items.Count); i++)
            {
                dataEnabled = false;
                // Recovers the rule id as the text after the first ';'.
                recordID = items[i].ToString().Split(';')[1];
                // Only the id is rechecked here, because the plugin name is not kept in the sorted
                // list.
                if (IsDeprecatedEngine(recordID, null))
                    continue;

                // An engine whose rule cannot be read is skipped and adds no table row and no
                // hidden-field token; later rows keep their own i + 1.
                IRule ruleVSE = m_cs.Read(recordID);
                if (ruleVSE != null)
                {
                    // The record id is HTML-escaped before it is used for the icon lookup and the
                    // enable check.
                    string vendorRecordId =
                        ruleVSE.GetValue("RECORDID").ToString().Replace("<", "&lt;").Replace(">", "&gt;");
                    // license starts as the licensed text and is overwritten by the first matching
                    // branch below.
                    license = StringsProvider1.GetString("licensed");
                    bool isEngineEnabled = false;
                    // The engine key is the last path segment with the escapes removed; an unknown
                    // key leaves isEngineEnabled false.
                    switch (
                        vendorRecordId.Substring((vendorRecordId.LastIndexOf("/") + 1))
                            .ToLowerInvariant()
                            .Replace("&lt;", "")
                            .Replace("&gt;", ""))
                    {
                        case "sophos":
                            isEngineEnabled = remotingHelper.SophosEnabled();
                            break;
                        case "avx":
                            isEngineEnabled = remotingHelper.BitDefenderEnabled();
                            //If Whole Product Evaluation, let the AV evaluation time do the thing
                            if (licensePageInfo.IsWholeProductEvaluation &&
                                licensePageInfo.IsWholeProductEvaluationExtended)
                            {
                                // Under an extended whole-product evaluation, this engine counts
                                // as not enabled for the license text below, whatever the helper
                                // reported.
                                isEngineEnabled = false;
                            }

                            break;
                        case "avira":
                            isEngineEnabled = remotingHelper.AviraEnabled();
                            break;
                    }

                    // The license text is chosen in order. An engine that is not enabled outside a
                    // limited evaluation gets NotLicensed. A limited evaluation shows the expiry
                    // date and enables the data. An expired evaluation shows its message.
                    // Otherwise the data is enabled and the text depends on subscription and user
                    // count; for example, an enabled engine under a subscription with too many
                    // users shows NoOfLcUsersExceeded with dataEnabled true.
                    if ((isEngineEnabled == false) &&
                        licensePageInfo.EmailSecurityStatus != EngineLicenseStatus.LimitedEvaluation)
                    {
                        license = StringsProvider1.GetString("/Licensing_ascx.NotLicensed");
                    }
                    else if (licensePageInfo.EmailSecurityStatus == EngineLicenseStatus.LimitedEvaluation)
                    {
                        license = string.Format(StringsProvider1.GetString("/IsOptions_aspx.EvalutationExpires"),
                            licensePageInfo.EmailSecurityEvalDate.ToLongDateString());
                        dataEnabled = true;
                    }
                    else if (licensePageInfo.EmailSecurityStatus == EngineLicenseStatus.EvaluationExpired)
                    {
                        license = StringsProvider1.GetString("/VirusScan_ascx.EvaluationExpired");
                    }
                    else
                    {
                        dataEnabled = true;
                        if (licensePageInfo.IsSubscribed || licensePageInfo.IsSubscriptionPardoned)
                        {
                            license = StringsProvider1.GetString("licensed");
                            if (licensePageInfo.IsNumberOfUsersExceeded)
                            {
                                license = StringsProvider1.GetString("/Licensing_ascx.NoOfLcUsersExceeded");
                            }
                        }
                        else
                        {
                            license = StringsProvider1.GetString("/VirusscanList_aspx.AutoUpdatesNotLicensed");
                        }
                    }

                    // SCANINTERNAL on the engine's rule is the per-engine scan switch that the
                    // save path rewrites.
                    engineLicensed = Convert.ToBoolean(ruleVSE.GetValue("SCANINTERNAL"));

                    // isEnabled repeats the helper check on the escaped id. A false result
                    // overrides every branch above, including the evaluation case, so the row
                    // reads NotLicensed with its data disabled.
                    engineEnabled = isEnabled(vendorRecordId, licensePageInfo);

                    if (engineEnabled == false)
                    {
                        dataEnabled = false;
                        license = StringsProvider1.GetString("/Licensing_ascx.NotLicensed");
                    }

                    // The EWS rule is read again for each engine; try/finally closes it even if
                    // the conversion throws.
                    IRule ruleEws = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
                    bool ewsEnabled = false;
                    try
                    {
                        ewsEnabled = Convert.ToBoolean(ruleEws.GetValue("ENABLED"));
                    }
                    finally
                    {
                        ruleEws.Close();
                    }

                    bool isVSAPIAvailable = Convert.ToBoolean(Session["IsVSAPIAvailable"]);
                    // Protection counts as on when VSAPI is available and enabled, or when EWS is
                    // enabled; the engine's status is Enabled only if that holds and its
                    // SCANINTERNAL is true.
                    bool enabled = (isVSAPIAvailable && isInfo.vsapioptions.IsEnabled) || ewsEnabled;
                    if (engineLicensed && enabled)
                    {
                        status = StringsProvider1.GetString("/IsOptions_aspx.Enabled");
                    }
                    else
                    {
                        status = StringsProvider1.GetString("/IsOptions_aspx.Disabled");
                    }

                    // A NotLicensed row shows that text in the status column too, replacing
                    // Enabled or Disabled.
                    if (license == StringsProvider1.GetString("/Licensing_ascx.NotLicensed"))
                    {
                        status = license;
                    }

                    // Row layout read by isprotection.InitPage: icon HTML, display name, status,
                    // license, priority.
                    isInfo.vseData.Add(new string[]
                    {
                        GetImage(vendorRecordId), ruleVSE.GetValue("DISPLAYNAME").ToString(), status, license,
                        (i + 1).ToString()
                    });
                    // One token per shown engine is appended in list order, and vselicenses tracks
                    // dataEnabled alone; for example, two engines where only the first is licensed
                    // give "enabled;disabled;".
                    if (dataEnabled)
                    {
                        vselicenses.Value += "enabled;";
                    }
                    else
                    {
                        vselicenses.Value += "disabled;";
                    }


                    // vsedatahidden also requires SCANINTERNAL; the save path searches it for any
                    // "enabled;" token.
                    if (engineLicensed && dataEnabled)
                    {
                        vsedatahidden.Value += "enabled;";
                    }
                    else
                    {
                        vsedatahidden.Value += "disabled;";
                    }

                    // The engine rule is closed only here, after all its values have been read.
                    ruleVSE.Close();
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match of either the rule id or the plugin name against two
        /// fixed engine names; a null is treated as empty, so it never matches.
        /// </summary>
        private bool IsDeprecatedEngine(string ruleId, string pluginName)
        {
            string id = (ruleId ?? string.Empty).ToUpperInvariant();
            string name = (pluginName ?? string.Empty).ToUpperInvariant();
            return id.Contains("CYREN") || id.Contains("COMMTOUCH") || name.Contains("CYREN") || name.Contains("COMMTOUCH");
        }

        #endregion Load And Display

        #region Save Settings

        /// <summary>
        ///     Collects the settings from the tab pages and saves them to the configuration rules.
        /// </summary>
        private void propSheetView_SavingSettings(object sender, EventArgs e)
        {
            // isInfo ends up as whatever the last TabPage returns non-null. isInfoSaved starts
            // from the stored VSAPI options, so fields a tab does not set keep their current
            // values.
            IsInfo isInfo = new IsInfo();

            IsInfo isInfoSaved = new IsInfo();
            isInfoSaved.vsapioptions = remotingHelper.GetVsapiOptions();

            foreach (RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
            {
                for (int i = 0; i < pageView.Controls.Count; i++)
                {
                    Control con = pageView.Controls[i];
                    if (con is TabPage)
                    {
                        TabPage tabPage = (TabPage) con;
                        // Every TabPage gets the same isInfoSaved instance, so a change made by
                        // one tab is visible to the tabs after it.
                        IsInfo isinf = (IsInfo) tabPage.SavePage(isInfoSaved);
                        if (isinf != null)
                        {
                            isInfo = isinf;
                        }
                    }
                }
            }

            // VSAPI options are pushed before the engine flags are updated and before the redirect
            // ends this response.
            SaveSettings(isInfo);

            lblError.Visible = true;
            lblError.Text = StringsProvider1.GetString("SettingsSaved");

            // With protection switched on, engines get SCANINTERNAL = true only when the hidden
            // field posted back from the first load has no "enabled;" token, meaning no engine was
            // both licensed and scanning; otherwise the flags stay as they are. With protection
            // off, every listed engine gets SCANINTERNAL = false.
            if (isInfo.IsISEnabled)
            {
                if (vsedatahidden.Value.IndexOf("enabled;") < 0)
                {
                    IRule ruleVsapi = m_cs.Read("Rule://vse_plugins/plugins");
                    IRuleValueList valueListVsapi = ruleVsapi != null ? ruleVsapi.GetValueEx("VSE_PLUGIN") : null;
                    // Without the plugin list there is nothing to update, so the page just reloads
                    // with the saved message.
                    if ((ruleVsapi == null) || (valueListVsapi == null))
                    {
                        Page.Response.Redirect(Request.FilePath + "?message=saved");
                        return;
                    }

                    int count = valueListVsapi.Count;
                    string recordId;
                    int index;
                    System.Collections.ArrayList records = new ArrayList();
                    // Uses the same filtering and "index;ruleId" ordering as GetCurrentState, with
                    // the deprecated-engine test written inline.
                    for (int i = 0; i < valueListVsapi.Count; i++)
                    {
                        recordId = valueListVsapi.GetValue("PLUGINRULEID", i).ToString();
                        string idUpper = recordId.ToUpperInvariant();
                        string pluginName = Convert.ToString(valueListVsapi.GetValue("PLUGINNAME", i));
                        string nameUpper = (pluginName ?? string.Empty).ToUpperInvariant();
                        if (idUpper.Contains("CYREN") || idUpper.Contains("COMMTOUCH") ||
                            nameUpper.Contains("CYREN") || nameUpper.Contains("COMMTOUCH"))
                        {
                            continue;
                        }
                        index = Convert.ToInt32(valueListVsapi.GetValue("PLUGININDEX", i));
                        records.Add(index + ";" + recordId);
                    }

                    records.Sort();
                    for (int i = 0; i < records.Count; i++)
                    {
                        // A rule id that cannot be read is skipped.
                        IRule ruleVse = m_cs.Read(records[i].ToString().Split(';')[1]);
                        if (ruleVse != null)
                        {
                            ruleVse.SetValue("SCANINTERNAL", true);
                            m_cs.Write(ruleVse, false);
                            ruleVse.Close();
                        }
                    }

                    valueListVsapi.Close();
                    ruleVsapi.Close();
                }

                // Redirecting turns the post into a fresh GET, so the reload runs the
                // first-request path and shows the saved message.
                Page.Response.Redirect(Request.FilePath + "?message=saved");
            }
            else
            {
                // Protection off: every non-deprecated engine is switched off, whatever its
                // license state.
                IRule ruleVsapi = m_cs.Read("Rule://vse_plugins/plugins");
                IRuleValueList valueListVsapi = ruleVsapi != null ? ruleVsapi.GetValueEx("VSE_PLUGIN") : null;
                if ((ruleVsapi == null) || (valueListVsapi == null))
                {
                    Page.Response.Redirect(Request.FilePath + "?message=saved");
                    return;
                }

                int count = valueListVsapi.Count;
                string recordId;
                int index;
                System.Collections.ArrayList records = new ArrayList();
                for (int i = 0; i < valueListVsapi.Count; i++)
                {
                    recordId = valueListVsapi.GetValue("PLUGINRULEID", i).ToString();
                    string idUpper = recordId.ToUpperInvariant();
                    string pluginName = Convert.ToString(valueListVsapi.GetValue("PLUGINNAME", i));
                    string nameUpper = (pluginName ?? string.Empty).ToUpperInvariant();
                    if (idUpper.Contains("CYREN") || idUpper.Contains("COMMTOUCH") ||
                        nameUpper.Contains("CYREN") || nameUpper.Contains("COMMTOUCH"))
                    {
                        continue;
                    }
                    index = Convert.ToInt32(valueListVsapi.GetValue("PLUGININDEX", i));
                    records.Add(index + ";" + recordId);
                }

                records.Sort();
                for (int i = 0; i < records.Count; i++)
                {
                    IRule ruleVse = m_cs.Read(records[i].ToString().Split(';')[1]);
                    if (ruleVse != null)
                    {
                        ruleVse.SetValue("SCANINTERNAL", false);
                        m_cs.Write(ruleVse, false);
                        ruleVse.Close();
                    }
                }

                valueListVsapi.Close();
                ruleVsapi.Close();
                Page.Response.Redirect(Request.FilePath + "?message=saved");
            }
        }

        /// <summary>
        /// Only the VSAPI options go to the remoting helper; the EWS setting is written by
        /// isprotection.SavePage itself.
        /// </summary>
        private void SaveSettings(IsInfo isInfo)
        {
            if (isInfo != null)
            {
                remotingHelper.SetVsapiOptions(isInfo.vsapioptions);
            }
        }

        #endregion Save Settings

        #region Event Handlers

        #region propSheetView

        /// <summary>
        ///     Reloads the page, discarding unsaved changes.
        /// </summary>
        private void propSheetView_Canceling(object sender, EventArgs e)
        {
            // endResponse true stops the rest of the request, so unsaved edits are dropped and the
            // page reloads from the stored settings.
            Page.Response.Redirect(Request.FilePath, true);
        }

        #endregion propSheetView

        #region Buttons

        /// <summary>
        ///     The handler for the Apply button. Saves the settings
        ///     if the page is enabled.
        /// </summary>
        private void BTNApply_Click(object sender, EventArgs e)
        {
            // Nothing is saved while licensing or the plugin-group check has disabled the
            // multipage; Page_Load sets that state before this click handler runs.
            if (!RadMultiPage1.Enabled)
                return;
            propSheetView_SavingSettings(null, null);
        }

        private void BTNCancel_Click(object sender, EventArgs e)
        {
            propSheetView_Canceling(null, null);
        }

        #endregion Buttons

        #region aspx page methods

        /// <summary>
        /// Static page method called from client script; it has no page instance, so it creates and
        /// initializes its own strings provider.
        /// </summary>
        [WebMethod]
        public static string LoadScanStatus()
        {
            MEC.Configuration.Base.ExInfoStore.PROCESS_SCAN_STATUS scanStatus =
                MasterClass.GetRemotingHelperInstance().EWSScanStatus;
            MailEssentials.StringsProvider.MEStringsProvider stringsProvider =
                new MailEssentials.StringsProvider.MEStringsProvider();
            stringsProvider.BeginInit();
            stringsProvider.EndInit();
            string msg = "";
            switch (scanStatus)
            {
                // Builds an HTML list of the mailboxes being scanned and puts it into the {0} slot
                // of the scanning message.
                case MEC.Configuration.Base.ExInfoStore.PROCESS_SCAN_STATUS.PROCESS_SCANNING:
                {
                    List<string> EWSScanningMailboxes = MasterClass.GetRemotingHelperInstance().EWSScanningMailboxes;
                    msg = stringsProvider.GetString("/IsEWS_ascx.ScanScanning");
                    StringBuilder sb = new StringBuilder(string.Empty);
                    MasterClass.LogDebug(string.Format("EWS Scanning Mailbox Count: {0}  >>>>>>>>>>>>>>>>>>>>>>>>",
                        EWSScanningMailboxes.Count));
                    foreach (string mailbox in EWSScanningMailboxes)
                    {
                        // Blank names are skipped. The separator depends on whether sb already has
                        // text, so the first entry gets a line break and later ones a comma plus a
                        // line break; for ["a", "", "b"] the result is a break, a, a comma and a
                        // break, then b.
                        if (string.IsNullOrWhiteSpace(mailbox))
                            continue;
                        MasterClass.LogDebug(string.Format("EWS Scanning Mailbox: {0}", mailbox));
                        if (!string.IsNullOrWhiteSpace(sb.ToString()))
                        {
                            sb.Append(",<br/>&nbsp;&nbsp;&nbsp;&nbsp;");
                        }
                        else
                        {
                            sb.Append("<br/>&nbsp;&nbsp;&nbsp;&nbsp;");
                        }

                        // The full name goes into the title tooltip, and the shown text is
                        // MasterClass.Clamp(mailbox, 40).
                        string htmlMailbox = string.Format("<span title='{0}'>{1}</span>", mailbox,
                            MasterClass.Clamp(mailbox, 40));
                        sb.Append(htmlMailbox);
                    }

                    msg = string.Format(msg, sb.ToString());
                    break;
                }
                // The error status and any other status return their fixed message directly,
                // without a mailbox list.
                case MEC.Configuration.Base.ExInfoStore.PROCESS_SCAN_STATUS.PROCESS_ERROR:
                    return stringsProvider.GetString("/IsEWS_ascx.ScanError");
                default:
                    return stringsProvider.GetString("/IsEWS_ascx.ScanIdle");
            }

            return (msg);
        }

        /// <summary>
        /// Static page method that runs an EWS connection test and returns the result as a green or
        /// red HTML span.
        /// </summary>
        [WebMethod]
        public static string TestUser(bool isAutoDiscovery, string url)
        {
            // The argument is URL-decoded first, so both the blank check and the test see the
            // decoded URL.
            url = HttpUtility.UrlDecode(url);
            MailEssentials.StringsProvider.MEStringsProvider stringsProvider =
                new MailEssentials.StringsProvider.MEStringsProvider();
            stringsProvider.BeginInit();
            stringsProvider.EndInit();
            string msg = string.Empty;
            string msgTmp = "<span style='color:green;font-weight: bold;'>{0}</span>";
            string msgFailedTmp = "<span style='color:red;font-weight: bold;'>{0}</span>";

            // A manual test with no URL fails here without calling the remoting helper; with
            // auto-discovery the URL may be blank.
            if (!isAutoDiscovery && (string.IsNullOrWhiteSpace(url)))
            {
                return string.Format(msgFailedTmp, stringsProvider.GetString("/IsEWS_ascx.TestFailed"));
            }

            // Each known status maps to a green success or red failure message; a status not
            // listed here leaves msg empty.
            switch (MasterClass.GetRemotingHelperInstance().EWSTestUser(isAutoDiscovery, url))
            {
                case MEC.Configuration.Base.ExInfoStore.EWS_TEST_STATUS.AUTO_DISCOVERY_FAILED:
                    msg = string.Format(msgFailedTmp,
                        stringsProvider.GetString("/IsEWS_ascx.TestAutoDiscoveryFailed"));
                    break;
                case MEC.Configuration.Base.ExInfoStore.EWS_TEST_STATUS.GENERAL_FAILED:
                    msg = string.Format(msgFailedTmp, stringsProvider.GetString("/IsEWS_ascx.TestFailed"));
                    break;
                case MEC.Configuration.Base.ExInfoStore.EWS_TEST_STATUS.IMPERSONATION_FAILED:
                    msg = string.Format(msgFailedTmp,
                        stringsProvider.GetString("/IsEWS_ascx.TestImpersonationFailed"));
                    break;
                case MEC.Configuration.Base.ExInfoStore.EWS_TEST_STATUS.SUCCESS:
                    msg = string.Format(msgTmp, stringsProvider.GetString("/IsEWS_ascx.TestSucceeded"));
                    break;
                case MEC.Configuration.Base.ExInfoStore.EWS_TEST_STATUS.MAILBOX_FAILED:
                    msg = string.Format(msgFailedTmp, stringsProvider.GetString("/IsEWS_ascx.TestMailboxError"));
                    break;
            }

            return msg;
        }

        #endregion aspx page methods

        #endregion Event Handlers
    }

    /// <summary>
    ///     Simple data structure that holds the data to be
    ///     passed between all tabpages in the control
    /// </summary>
    public class IsInfo
    {
        public DataTable vsData;

        /// <summary>
        /// Set from the protection checkbox by isprotection.SavePage; it decides whether the save
        /// path sets or clears the engine scan flags.
        /// </summary>
        public bool IsISEnabled { get; set; }

        /// <summary>
        /// Starts as a new object; both the load and the save paths replace it with the result of
        /// GetVsapiOptions.
        /// </summary>
        public VSAPIObj vsapioptions = new VSAPIObj();

        /// <summary>
        /// Rows of five strings built by GetCurrentState and rendered by isprotection.InitPage.
        /// </summary>
        public System.Collections.ArrayList vseData = new System.Collections.ArrayList();
    }
}
