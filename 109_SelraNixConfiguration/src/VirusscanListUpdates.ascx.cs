/*
 * Renders the update-status table for the antivirus engines on a tab page and lets the user start
 * engine updates. On the first load, EnumVSRules walks the plugin list in configuration and calls
 * StoreAVInfoInViewState for each plugin rule. That method upserts one row per BitDefender, Avira
 * or Sophos engine into a DataTable kept in ViewState under AntiVirusTable. On every load
 * BuildUpdateTable turns that stored table into an HTML table, so postbacks redraw from the stored
 * rows rather than rereading the plugin list. The update button's handler reads the same table and
 * asks the remoting helper to update each row marked updatable; configurationService and
 * remotingHelper are assigned in Page_Load and are needed by every other method.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

using MailEssentials.StringsProvider;

using MEC.ConfigurationServices;
using MEC.Configuration.Base;

using Telerik.Web.UI;

using LicensingPageObj = MEC.Configuration.Base.LicensingPageObj;
using System.Collections;
using System.Runtime.Remoting;
using System.Web;
using System.Web.Configuration;
#pragma warning disable CS8622
#pragma warning disable CS9264
#pragma warning disable CS8602
#pragma warning disable CS8601
#pragma warning disable CS8600

namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for VirusscanListUpdates.
    /// </summary>
    public class VirusscanListUpdates : TabPage
    {
        //region AntiVirusTable
        private const string AntiVirusTable = "AvTable";

        /// <summary>
        /// When false, Page_Load returns at once, so the control does no remoting setup, reads no
        /// configuration and builds no table.
        /// </summary>
        private bool isEntireControlEnabled = true;

        public ConfigurationService? configurationService;
        /// <summary>
        /// Fetched in Page_Load from MasterClass; used for engine info, license flags and starting
        /// component updates, so methods that use it must not run before Page_Load has set it.
        /// </summary>
        public IRemotingHelper? remotingHelper;
        public Type? serverType;

        /// <summary>
        /// Per-rule display table filled by EnumVSRules with image, rule string, display name, id,
        /// enabled state, license text, sort position and scan-internal state.
        /// </summary>
        private DataTable dtEngines;
        /// <summary>
        /// Entries of the form zero-padded index, semicolon, rule id; sorted so the second loop in
        /// EnumVSRules visits the plugin rules in index order.
        /// </summary>
        private ArrayList priorityList;
        /// <summary>
        /// The multi-value VSE_PLUGIN list and the rule it came from; both are closed once the
        /// first loop in EnumVSRules has read them.
        /// </summary>
        private IRuleValueList vseRules;
        private MEC.ConfigurationServices.IRule vsePlugins;

        /// <summary>
        /// CSS class names shared by the header cells and the body cells of the generated table.
        /// </summary>
        private const string ItemTableCellHeader = "itemtable_cell_header";
        private const string OptionTableCellItem = "optiontable_cell_item";
        /// <summary>
        /// Each message property looks up its localized text from strProvider on every read, so
        /// strProvider must already be initialized, which InitializeComponent does.
        /// </summary>
        public string DownloadNotifyAlertMessage => strProvider.GetString("/VirusscanListUpdates_ascx.DownloadNotifyAlert");

        public string ThresholdValueMessage => strProvider.GetString("/VirusscanListUpdates_ascx.ThresholdValue");

        public string CheckEnabledMessage => strProvider.GetString("/VirusscanListUpdates_ascx.CheckEnabled");

        public string CheckDisabledInformationMessage => strProvider.GetString("/VirusscanListUpdates_ascx.DisableInformation");

        /// <summary>
        /// Shown in an engine's status column when that engine's autoupdate rule is enabled.
        /// </summary>
        public string NoUpdatesInProgressMessage =>
            strProvider.GetString("/VirusscanListUpdates_ascx.NoUpdatesInProgress");

        public bool IsEntireControlEnabled
        {
            get => isEntireControlEnabled;
            set => isEntireControlEnabled = value;
        }

        #region Page_Load  -----------------------------------------------------------------

        private void Page_Load(object sender, EventArgs e)
        {
            // Skips all work, including the ViewState table, so the update button then has no rows
            // to act on.
            if (!IsEntireControlEnabled) return;

            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                //If RemotingConfiguration.Configure was already called earlier (once is enough),
                //then there's no need to call it anymore. Calling it over and over again will simply raise and exception.
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }
            var prefix = strProvider.GetString("/VirusscanListUpdates_ascx.Prefix2");
            // Wraps the localized prefix in the top container header with the updates icon; the
            // suffix label closes the container.
            lblPrefix.Text = MasterClass.getTopContainerHeader(this.Page, prefix, "~/Img/updates.gif");
            lblSuffix.Text = MasterClass.getLowContainerHeader();

            // The client script downloadNotifyVS runs first; because its result is returned from
            // onclick, a false result stops the postback and btnUpdate_Click never fires.
            btnUpdate.Attributes.Add("onclick", "return(downloadNotifyVS());");

            // Remote Activation
            configurationService = MasterClass.GetConfigurationServiceInstance();
            // Both instances are fetched on every request because page fields do not survive a
            // postback.
            remotingHelper = MasterClass.GetRemotingHelperInstance();

            // Engine rows are collected into ViewState only on the first request; later postbacks
            // reuse the stored rows, so a changed license or plugin list shows only after a fresh
            // load.
            if (!Page.IsPostBack)
                EnumVSRules(true);

            // Runs on every request, postbacks included, because dynamically added controls must
            // be recreated each time to appear again.
            BuildUpdateTable();

            var strDisplayInformation = "test";

            // MODEXCH and ISMAILBOXSERVER decide whether an engine whose rule is switched off may
            // still count as active through its SCANINTERNAL setting.
            MEC.ConfigurationServices.IRule exchenvRule = configurationService.Read("Rule://exchenv/exchenv");
            int EFconfig = Convert.ToInt32(exchenvRule.GetValue("MODEXCH"));
            bool isMailBoxServer = Convert.ToBoolean(exchenvRule.GetValue("ISMAILBOXSERVER"));
            exchenvRule.Close();
            bool isEnabled = false;
            // && binds tighter than ||, so this reads as 1, or 2, or (3 and above on a mailbox
            // server). Example: MODEXCH 3 with ISMAILBOXSERVER false gives false; MODEXCH 2 gives
            // true whatever the server role.
            if (EFconfig == 1 || EFconfig == 2 || EFconfig >= 3 && isMailBoxServer)
                isEnabled = true;

            IRule vsRule = configurationService.Read("Rule://virusscan/McAfee");
            bool blnMCAFEE_ENABLERULE = Convert.ToBoolean(vsRule.GetValue("ENABLERULE"));
            if (isEnabled && !blnMCAFEE_ENABLERULE)
            {
                // SCANINTERNAL may be stored as a boolean string or as -1, so both spellings are
                // accepted; any other value leaves the engine treated as disabled.
                string skipType = vsRule.GetValue("SCANINTERNAL").ToString();
                if (skipType == "True" || skipType == "-1")
                    blnMCAFEE_ENABLERULE = true;
            }

            // Each rule is closed before the variable is reused for the next read.
            vsRule.Close();
            vsRule = configurationService.Read("Rule://virusscan/avx");
            bool blnAVX_ENABLERULE = Convert.ToBoolean(vsRule.GetValue("ENABLERULE"));
            if (isEnabled && !blnAVX_ENABLERULE)
            {
                string skipType = vsRule.GetValue("SCANINTERNAL").ToString();
                if (skipType == "True" || skipType == "-1")
                    blnAVX_ENABLERULE = true;
            }
            vsRule.Close();
            //------
            strDisplayInformation = "";

            // Names of engines whose info call failed; later names get a leading comma so the
            // concatenation below reads as a list.
            ArrayList engineError = new ArrayList();

            // Only McAfee is probed here, and only when its rule is enabled or counts as enabled
            // through SCANINTERNAL.
            if (blnMCAFEE_ENABLERULE)
            {
                var res = remotingHelper.GetEngineInfo("MCAFEE", configurationService);
                // Failure is detected by comparing against this exact returned text; any other
                // reply is treated as success.
                if (res == "Could not retrieve engine information")
                {
                    if (engineError.Count > 0)
                        engineError.Add(", McAfee");
                    else
                        engineError.Add("McAfee");
                }
            }

            // Example: with only McAfee failing the label reads Note that McAfee engine files are
            // not installed yet, followed by the download hint; with no failures the label is
            // emptied.
            if (engineError.Count > 0)
            {
                strDisplayInformation = "Note that ";
                for (int il = 0; il < engineError.Count; il++)
                {
                    strDisplayInformation += engineError[il];
                }
                strDisplayInformation += " engine files are not installed yet.<BR>If updates are licensed and enabled, these engines will be downloaded automatically.<br /><br />";
            }
            else
            {
                strDisplayInformation = "";
            }

            lblDisplayUpdateWarning.Text = strDisplayInformation;
        }

        /// <summary>
        /// Runs after Page_Load on a postback, so it acts on the table stored during the first
        /// request. Rows not marked updatable are skipped.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Nothing happens when no table was stored, as when Page_Load returned early on the
            // first request.
            if (ViewState[AntiVirusTable] != null)
            {
                var dtAVEngine = (DataTable)ViewState[AntiVirusTable];
                foreach (DataRow row in dtAVEngine.Rows)
                {
                    var componentId = row["ComponentId"].ToString();
                    // The column was added without a type, so it holds the strings True or False,
                    // which are parsed back here.
                    var IsAVUpdateable = Convert.ToBoolean(row["IsUpdatable"]);
                    if (IsAVUpdateable)
                        remotingHelper.UpdateComponent(componentId);
                }
            }
        }
        #endregion Page_Load

        #region BuildUpdateTable -----------------------------------------------------------

        /// <summary>
        /// Adds a header row plus one row per stored engine row and puts the table in phEngineInfo;
        /// when the ViewState table is absent nothing is added.
        /// </summary>
        private void BuildUpdateTable()
        {
            if (ViewState[AntiVirusTable] != null)
            {
                Table t = BuildHeaderRow();

                DataTable dtAVEngine = (DataTable)ViewState[AntiVirusTable];
                foreach (DataRow row in dtAVEngine.Rows)
                {
                    // Full engine name from Anti-virus component
                    var fullEngineName = row["EngineName"].ToString();

                    var engineName = fullEngineName;
                    var lastDownload = row["LastDownload"].ToString();
                    string upToDateCellName = string.Empty;
                    string lastDownloadCellName = string.Empty;

                    var r = new TableRow { CssClass = OptionTableCellItem };
                    var c1 = new TableCell { CssClass = OptionTableCellItem };
                    var link = string.Empty;

                    IRule vsUpdateRule = null;
                    // Sets the logo, per-engine cell IDs, link target and, for the antivirus
                    // engines, the autoupdate rule used for the status column.
                    ProcessEngine(c1, fullEngineName, ref upToDateCellName, ref lastDownloadCellName, ref link,
                        ref vsUpdateRule);

                    r.Cells.Add(c1);

                    // The same link is used as the href and as the argument to the client
                    // selectSideNode call.
                    var c2 = new TableCell { CssClass = OptionTableCellItem, Text = string.Format("<a href='{0}' onClick=\"selectSideNode('{1}');\">{2}</a>", link, link, engineName) };

                    r.Cells.Add(c2);

                    // The per-engine IDs from ProcessEngine give each engine's last-download and
                    // status cells a fixed, known ID.
                    var c3 = new TableCell { ID = lastDownloadCellName, CssClass = OptionTableCellItem, Text = lastDownload };
                    r.Cells.Add(c3);

                    var c4 = new TableCell { ID = upToDateCellName, CssClass = OptionTableCellItem, Width = Unit.Pixel(344) };

                    // The status text depends on the autoupdate rule's ENABLERULE, accepted as
                    // True or -1 in the same way SCANINTERNAL is accepted in Page_Load.
                    var enable = vsUpdateRule.GetValue("ENABLERULE").ToString();
                    c4.Text = (enable == Boolean.TrueString || enable == "-1") ? NoUpdatesInProgressMessage : "Automatic updates are disabled";
                    vsUpdateRule.Close();
                    r.Cells.Add(c4);

                    t.Rows.Add(r);
                }

                phEngineInfo.Controls.Add(t);
            }
        }

        /// <summary>
        /// Matches the stored engine name case-insensitively. StoreAVInfoInViewState stores only
        /// BitDefender AntiVirus, Avira AntiVirus or Sophos AntiVirus, which reach the cases that
        /// read an autoupdate rule; the exploit and trojan cases set display values only.
        /// </summary>
        private void ProcessEngine(TableCell logoCell, string engineName, ref string upToDateCellName,
            ref string lastDownloadCellName, ref string link, ref IRule vsUpdateRule)
        {
            switch (engineName.ToLowerInvariant())
            {
                case "bitdefender antivirus":
                    logoCell.Text = GetImage("Rule://virusscan/avx");
                    upToDateCellName = "bitUpToDate";
                    lastDownloadCellName = "bitLastDownload";
                    link = "virusscan.aspx?engine=avx";
                    vsUpdateRule = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://", "autoupdate", "/",
                        "AVX"));
                    break;

                case "avira antivirus":
                    logoCell.Text = GetImage("Rule://virusscan/Avira");
                    upToDateCellName = "normUpToDate";
                    lastDownloadCellName = "normLastDownload";
                    link = "virusscan.aspx?engine=virusscan";
                    vsUpdateRule = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://",
                        "autoupdate", "/", "Avira"));
                    break;

                case "email exploit engine":
                    logoCell.Text = GetImage("Rule://virusscan/Exploit");
                    upToDateCellName = "expUpToDate";
                    lastDownloadCellName = "expLastDownload";
                    link = "emailexploitproperties.aspx";
                    break;

                case "trojan & executable scanner":
                    logoCell.Text = GetImage("Rule://virusscan/Trojan");
                    upToDateCellName = "trjUpToDate";
                    lastDownloadCellName = "trjLastDownload";
                    link = "trojanengine.aspx";
                    break;

                case "sophos antivirus":
                    logoCell.Text = GetImage("Rule://virusscan/Sophos");
                    upToDateCellName = "sophosUpToDate";
                    lastDownloadCellName = "sophosLastDownload";
                    link = "virusscan.aspx?engine=Sophos";
                    vsUpdateRule = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://", "autoupdate",
                        "/", "Sophos"));
                    break;

                default:
                    // An unknown name is only traced, so the ref values keep what the caller
                    // passed in.
                    Trace.Write($"Unexpected value : {engineName}");
                    break;
            }
        }

        /// <summary>
        /// Creates the fixed-width, border-collapsed table with a header row of an empty logo
        /// column and localized engine, last-update and up-to-date titles; body rows are appended
        /// by BuildUpdateTable.
        /// </summary>
        private Table BuildHeaderRow()
        {
            var t = new Table()
            {
                CssClass = "itemtable",
                CellSpacing = 0,
                BorderWidth = 1,
                Width = Unit.Pixel(722)
            };
            t.Style.Add("border-collapse", "collapse");
            var r1 = new TableRow { CssClass = ItemTableCellHeader };

            var c1 = new TableCell { CssClass = ItemTableCellHeader };
            r1.Cells.Add(c1);

            var c2 = new TableCell { CssClass = ItemTableCellHeader, Text = strProvider.GetString("/VirusscanListUpdates_ascx.TblEngineHeader") };
            r1.Cells.Add(c2);

            var c3 = new TableCell { CssClass = ItemTableCellHeader, Text = strProvider.GetString("/VirusscanListUpdates_ascx.LastUpdate") };
            r1.Cells.Add(c3);

            var c4 = new TableCell { CssClass = ItemTableCellHeader, Text = strProvider.GetString("/VirusscanListUpdates_ascx.UpToDate") };
            r1.Cells.Add(c4);

            t.Rows.Add(r1);
            return t;
        }

        private string GetImage(string recordId)
        {
            var item = recordId.Substring(recordId.LastIndexOf("/") + 1).ToLowerInvariant();
            switch (item)
            {
                case "avira":
                    return $"<img src=\"{Page.ResolveUrl("~/Img/tree_av_avira.gif")}\">";
                case "avx":
                    return $"<img src=\"{Page.ResolveUrl("~/Img/tree_av_bitdefender.gif")}\">";
                case "exploit":
                    return $"<img src=\"{Page.ResolveUrl("~/Img/tree_email_exploit.gif")}\">";
                case "trojan":
                    return $"<img src=\"{Page.ResolveUrl("~/Img/tree_email_trojan_scanner.gif")}\">";
                case "sophos":
                    return $"<img src=\"{Page.ResolveUrl("~/Img/tree_av_sophos.gif")}\">";
                default:
                    return $"<img src=\"{Page.ResolveUrl("~/Img/tree_virus_scanning.gif")}\">";
            }
        }

        /// <summary>
        /// Adds or refreshes the ViewState row for one plugin rule: component id, last download,
        /// display name and whether updates may be started. Rules other than the three antivirus
        /// engines return before any configuration read.
        /// </summary>
        private void StoreAVInfoInViewState(string ruleId, LicensingPageObj licensePage, bool evalExpired)
        {
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                //If RemotingConfiguration.Configure was already called earlier (only once is enough),
                //then there's no need to call it anymore. Calling it over and over again will simply raise and exception.
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }

            var item = ruleId.Replace("Rule://virusscan/", "").ToLowerInvariant();

            switch (item)
            {
                case "avx":
                case "avira":
                case "sophos":
                    break;
                default:
                    return;
            }

            var avInfo = new VirusScanInfo();
            avInfo.engineName = item;
            if (item == "McAfee")
                item = "MCAFEE";

            IRule vsUpdateRule = null;
            // Shared by the three engine cases: sets the display name later stored in EngineName
            // and reads that engine's autoupdate rule.
            Action<string, string> avInformation = (engineName, tempRuleId) =>
            {
                avInfo.engineName = engineName;
                vsUpdateRule = configurationService.Read($"{"Rule://"}{"autoupdate"}{"/"}{tempRuleId}");
            };

            // item is already avx, avira or sophos at this point, so one of the three named cases
            // applies.
            switch (item.ToLowerInvariant())
            {
                case "avx":
                    avInformation("BitDefender AntiVirus", "AVX");
                    break;

                case "avira":
                    avInformation("Avira AntiVirus", "Avira");
                    break;

                case "sophos":
                    avInformation("Sophos AntiVirus", "sophos");
                    break;

                default:
                    vsUpdateRule = configurationService.Read($"{"Rule://"}{"autoupdate"}{"/"}{"Avira"}");
                    break;
            }

            // COMPONENTID is the key used both to find the row in the ViewState table and to start
            // the update in btnUpdate_Click.
            avInfo.componentid = vsUpdateRule.GetValue("COMPONENTID").ToString();
            avInfo.lastdownload = vsUpdateRule.GetValue("LASTUPDATE").ToString();
            vsUpdateRule.Close();
            // An empty LASTUPDATE is shown as Never.
            if (avInfo.lastdownload == "")
                avInfo.lastdownload = "Never";

            var remoteObj = MasterClass.GetRemotingHelperInstance();

            // Starts as Licensed; the checks below may replace it.
            var avLicenseStatus = strProvider.GetString("/VirusscanListUpdates_ascx.Licensed");
            var avUpdatesStatus = "";
            var isNotLicensed = false;
            // When the engine's own license flag is false, sets both texts to NotLicensed and
            // marks the engine as not licensed; when true it leaves them untouched.
            Action<bool> checkLicense = isAntivirusEnabled =>
            {
                if (isAntivirusEnabled)
                    return;

                var status = strProvider.GetString("/VirusscanListUpdates_ascx.NotLicensed");
                avLicenseStatus = status; avUpdatesStatus = status;
                isNotLicensed = true;
            };

            // Any engine other than avx or sophos uses the Avira flag.
            switch (item.ToLowerInvariant())
            {
                case "avx":
                    checkLicense(remoteObj.BitDefenderEnabled());
                    break;

                case "sophos":
                    checkLicense(remoteObj.SophosEnabled());
                    break;

                default:
                    checkLicense(remoteObj.AviraEnabled());
                    break;
            }

            // The product-level license branches run only when the engine itself is licensed, so
            // an unlicensed engine keeps the NotLicensed text.
            if (!isNotLicensed)
            {
                if (licensePage.IsWholeProductEvaluation)
                {
                    var isMailSecurityAvailable = licensePage.EmailSecurityStatus == EngineLicenseStatus.Licensed;
                    var evalDaysRemaining = licensePage.EmailSecurityEvaluationDays;
                    // Under whole-product evaluation, a non-Licensed email security status shows
                    // the evaluation date, plus the user-count note when exceeded; a Licensed
                    // status shows the EvaluationExpired text.
                    if (!isMailSecurityAvailable)
                    {
                        avLicenseStatus = $"Evaluation expires {licensePage.EmailSecurityEvalDate.ToLongDateString()}";
                        if (licensePage.IsNumberOfUsersExceeded)
                        {
                            avLicenseStatus += ";<BR>" + strProvider.GetString("/VirusscanListUpdates_ascx.NumberOfLicenseExceeded");
                        }

                        avUpdatesStatus = avLicenseStatus;
                    }
                    else
                    {
                        avLicenseStatus = strProvider.GetString("/VirusscanListUpdates_ascx.EvaluationExpired");
                        avUpdatesStatus = strProvider.GetString("/VirusscanListUpdates_ascx.EvaluationExpired");
                    }
                }
                else if (licensePage.IsSubscribed || licensePage.IsSubscriptionPardoned)
                {
                    avLicenseStatus = strProvider.GetString("/VirusscanListUpdates_ascx.Licensed");
                    avUpdatesStatus = strProvider.GetString("/VirusscanListUpdates_ascx.Licensed");
                    // With too many users, the updates text gets the note appended while the
                    // license text is replaced by it.
                    if (licensePage.IsNumberOfUsersExceeded)
                    {
                        avUpdatesStatus += ";<BR>" + strProvider.GetString("/VirusscanListUpdates_ascx.NumberOfLicenseExceeded");
                        avLicenseStatus = strProvider.GetString("/VirusscanListUpdates_ascx.NumberOfLicenseExceeded");
                    }
                }
                else
                {
                    avLicenseStatus = strProvider.GetString("/VirusscanListUpdates_ascx.NotLicensed");
                    avUpdatesStatus = strProvider.GetString("/VirusscanListUpdates_ascx.AutoUpdatesNotLicensed");
                }
            }

            // Updatable from the licensing side only with an active or pardoned subscription.
            avInfo.isavupdateable = licensePage.IsSubscribed || licensePage.IsSubscriptionPardoned;
            avInfo.isevalexpired = evalExpired;
            avInfo.licenseupdates = avLicenseStatus;
            avInfo.licenseupdatesexpirydate = avUpdatesStatus;

            var isAvupdateable = true;
            // Example: subscribed, engine licensed, users not exceeded and evalExpired false give
            // Licensed texts and true. An engine whose flag is false has NotLicensed as its
            // updates text and gets false; a license text starting with EvaluationExpired also
            // gives false.
            if (avInfo.isevalexpired || !avInfo.isavupdateable ||
                avInfo.licenseupdatesexpirydate == strProvider.GetString("/VirusscanListUpdates_ascx.NotLicensed") ||
                avInfo.licenseupdates.StartsWith(strProvider.GetString("/VirusscanListUpdates_ascx.EvaluationExpired")))
            {
                isAvupdateable = false;
            }

            // Created on first use with four columns added by name only, so each holds strings;
            // the bool written later is stored as its string form.
            if (ViewState[AntiVirusTable] == null)
            {
                var table = new DataTable();
                table.Columns.Add("ComponentId");
                table.Columns.Add("IsUpdatable");
                table.Columns.Add("EngineName");
                table.Columns.Add("LastDownload");
                ViewState[AntiVirusTable] = table;
            }
            var dtAVEngine = (DataTable)ViewState[AntiVirusTable];

            // Get existing row
            var rowIdx = -1;
            var count = 0;
            // Looks for a row with the same ComponentId; if several match, the last one wins, and
            // -1 means none.
            foreach (DataRow fromAvRow in dtAVEngine.Rows)
            {
                if (fromAvRow["ComponentId"].ToString() == avInfo.componentid)
                {
                    rowIdx = count;
                }
                count++;
            }

            DataRow toAvRow;
            // No match appends a new row; a match is overwritten, so calling this twice for one
            // component keeps a single row.
            if (rowIdx == -1)
            {
                toAvRow = dtAVEngine.NewRow();
                dtAVEngine.Rows.Add(toAvRow);
            }
            else
            {
                toAvRow = dtAVEngine.Rows[rowIdx];
            }

            toAvRow["ComponentId"] = avInfo.componentid;
            toAvRow["IsUpdatable"] = isAvupdateable;
            toAvRow["EngineName"] = avInfo.engineName;
            toAvRow["LastDownload"] = avInfo.lastdownload;
            // Reassigning ViewState keeps the updated table for the next request.
            ViewState[AntiVirusTable] = dtAVEngine;
        }

        /// <summary>
        /// Builds the engine list from the vse_plugins rule. The first loop records each plugin's
        /// index and stores its update info in ViewState; the second visits the plugins in index
        /// order and loads a dtEngines row for each of the three antivirus engines.
        /// </summary>
        private void EnumVSRules(bool updateRowStyle)
        {
            // Eight columns, all string; their order matches the object array passed to
            // LoadDataRow below.
            dtEngines = new DataTable("Rules");
            dtEngines.Columns.Add("Image");
            dtEngines.Columns.Add("RuleString");
            dtEngines.Columns.Add("Rule");
            dtEngines.Columns.Add("ID");
            dtEngines.Columns.Add("Status");
            dtEngines.Columns.Add("License");
            dtEngines.Columns.Add("Priority");
            dtEngines.Columns.Add("VSAPI");

            // License info is fetched once and reused for every plugin in both loops.
            var licenseObj = remotingHelper.GetLicensePageInfo();

            vsePlugins = configurationService.Read($"{"Rule://"}{"vse_plugins"}{"/"}{"plugins"}");
            // VSE_PLUGIN is a multi-value entry; each position i holds one plugin's rule id and
            // index.
            vseRules = vsePlugins.GetValueEx("VSE_PLUGIN");
            priorityList = new ArrayList();
            for (var i = 0; i < vseRules.Count; i++)
            {
                var vseRuleId = vseRules.GetValue("PLUGINRULEID", i).ToString();
                var priority = Convert.ToInt32(vseRules.GetValue("PLUGININDEX", i));
                // D10 pads to ten digits so string order matches numeric order for non-negative
                // indexes: 7 becomes 0000000007 and sorts before 0000000012, whereas unpadded 7
                // would sort after 12.
                priorityList.Add(
                    $"{priority:D10};{vseRuleId}");
                var evalExpired = false;
                // evalExpired is false here, so only the license checks inside
                // StoreAVInfoInViewState can mark a row not updatable.
                StoreAVInfoInViewState(vseRuleId, licenseObj, evalExpired);
            }
            priorityList.Sort();
            vsePlugins.Close();
            vseRules.Close();
            var dtAVEngine = (DataTable)ViewState[AntiVirusTable];

            var generalRule = configurationService.Read($"{"Rule://"}{"general"}{"/"}{"<General>"}");
            generalRule.Close();

            var strEnabled = "";
            var strIsSkipped = "";
            var isMailSecurityAvailable = true;

            for (var i = 0; i < priorityList.Count; i++)
            {
                // The rule id is the text after the first semicolon of the sorted entry.
                IRule vsRule = configurationService.Read(priorityList[i].ToString().Split(';')[1]);

                // Angle brackets are HTML-escaped because the id is written into table cells.
                var recordId = vsRule.GetValue("RECORDID").ToString().Replace("<", "&lt;").Replace(">", "&gt;");

                // Check the record id to see if this is a virus scanning engine and not a login type
                var item = recordId.Substring(recordId.LastIndexOf("/") + 1).ToLowerInvariant();
                // Non-engine rules are closed before skipping, so each read is matched by a Close.
                if (item != "avx" && item != "avira" && item != "sophos")
                {
                    vsRule.Close();
                    continue;
                }

                // Same license branching as in StoreAVInfoInViewState, producing display text
                // only; the engine's own flag is applied afterwards.
                var licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.Licensed");
                if (licenseObj.IsWholeProductEvaluation)
                {
                    if (licenseObj.EmailSecurityStatus == EngineLicenseStatus.Licensed)
                    {
                        licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.EvaluationLicense");
                        if (licenseObj.IsNumberOfUsersExceeded)
                        {
                            licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.NumberOfLicenseExceeded");
                        }
                    }
                    else
                    {
                        licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.EvaluationExpired");
                    }
                }
                else if (licenseObj.IsSubscribed || licenseObj.IsSubscriptionPardoned)
                {
                    licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.Licensed");
                    if (licenseObj.IsNumberOfUsersExceeded)
                    {
                        licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.NumberOfLicenseExceeded");
                    }
                }
                else
                {
                    licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.AutoUpdatesNotLicensed");
                }

                // ENABLERULE fills the Status column and SCANINTERNAL the VSAPI column, each as
                // localized Enabled or Disabled.
                var isEnabled = Convert.ToBoolean(vsRule.GetValue("ENABLERULE"));
                var isSkipped = Convert.ToBoolean(vsRule.GetValue("SCANINTERNAL"));

                // A false engine flag overrides any product-level text with NotLicensed.
                isMailSecurityAvailable = IsEnabled(recordId);
                if (!isMailSecurityAvailable)
                {
                    licenseMsg = strProvider.GetString("/VirusscanListUpdates_ascx.NotLicensed");
                }

                if (isEnabled) { strEnabled = strProvider.GetString("Enabled"); } else { strEnabled = strProvider.GetString("Disabled"); }
                if (isSkipped) { strIsSkipped = strProvider.GetString("Enabled"); } else { strIsSkipped = strProvider.GetString("Disabled"); }

                // LoadDataRow with true adds the row and accepts changes at once. The priority
                // column holds i, the position after sorting, not the stored PLUGININDEX.
                dtEngines.LoadDataRow(
                    new object[]
                    {
                        GetImage(recordId), //image
                        recordId, //RuleString
                        vsRule.GetValue("DISPLAYNAME").ToString(), //DISPLAYNAME
                        recordId.Substring(recordId.LastIndexOf("/") + 1), //RuleId
						strEnabled, //IsEnabled
                        licenseMsg, //license
                        i, //priority
                        strIsSkipped
                    },
                    true);

                vsRule.Close();
            }
        }

        /// <summary>
        /// Maps a record id's last segment to the matching engine license flag from the remoting
        /// helper; any other segment counts as enabled.
        /// </summary>
        private bool IsEnabled(string recordId)
        {
            var item = recordId.Substring(recordId.LastIndexOf("/") + 1).ToLowerInvariant();
            switch (item)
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

        private EmailExploitInfo GetEmailExploit()
        {
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                //If RemotingConfiguration.Configure was already called earlier (once is enough),
                //then there's no need to call it anymore. Calling it over and over again will simply raise and exception. 
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }
            var expl = new EmailExploitInfo();
            IRule exploitRule = null;
            try
            {
                exploitRule = configurationService.Read("Rule://emailexploit/default");
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("error: - Could not access Configuration Services, " + e.Message, "ConfigurationUI");
                // Redirecting with true ends the request, so the reads below do not run after a
                // failed read.
                Response.Redirect("error.aspx?id=1", true);
            }
            expl.checkinbound = Convert.ToBoolean(exploitRule.GetValue("SCANINBOUND"));
            expl.checkoutbound = Convert.ToBoolean(exploitRule.GetValue("SCANOUTBOUND"));
            expl.actiontype = Convert.ToInt32(exploitRule.GetValue("ACTIONTYPE"));
            expl.notifyuser = Convert.ToBoolean(exploitRule.GetValue("NOTIFYUSER"));
            expl.notifyadmin = Convert.ToBoolean(exploitRule.GetValue("NOTIFYMANAGER"));
            expl.log = Convert.ToBoolean(exploitRule.GetValue("LOG"));
            expl.logfile = exploitRule.GetValue("LOGFILE").ToString();

            exploitRule.Close();

            var updateRule = configurationService.Read("Rule://autoupdate/EED");
            expl.enablechecks = Convert.ToBoolean(updateRule.GetValue("ENABLERULE"));
            expl.dlfrequency = Convert.ToInt32(updateRule.GetValue("INTERVAL"));
            expl.lastdownload = updateRule.GetValue("LASTUPDATE").ToString();

            if (expl.lastdownload == "")
                expl.lastdownload = "Never";

            expl.enablenotifyonsuccess = Convert.ToBoolean(updateRule.GetValue("ENABLENOTIFYONSUCCESS"));
            // CHECKUPDATES is kept as the integer flag nodownload: 1 when set, 0 otherwise.
            var enablecheckidle = Convert.ToBoolean(updateRule.GetValue("CHECKUPDATES"));
            if (enablecheckidle)
                expl.nodownload = 1;
            else
                expl.nodownload = 0;

            updateRule.Close();

            var remoteObj = MasterClass.GetRemotingHelperInstance();
            var licensePage = remoteObj.GetLicensePageInfo();

            expl.isavupdateable = licensePage.IsSubscribed || licensePage.IsSubscriptionPardoned;

            expl.isavgraceperiodexpired = licensePage.IsGracePeriodExpired;

            // isevalexpired is true only for a whole-product evaluation whose email security
            // status is Licensed; every other case sets false.
            if (licensePage.IsWholeProductEvaluation)
            {
                if (licensePage.EmailSecurityStatus == EngineLicenseStatus.Licensed)
                {
                    expl.isevalexpired = true;
                }
                else
                {
                    expl.isevalexpired = false;
                }
            }
            else
            {
                expl.isevalexpired = false;
            }

            return expl;
        }

        private TrojanInfo GetTrojanInfo()
        {
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                //If RemotingConfiguration.Configure was already called earlier (once is enough),
                //then there's no need to call it anymore. Calling it over and over again will simply raise and exception. 

                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }

            TrojanInfo trojan = new TrojanInfo();
            TrojanHelper.ProcessTrojanRule(configurationService, ref trojan);

            var updateRule = configurationService.Read("Rule://autoupdate/SED");
            trojan.enablechecks = Convert.ToBoolean(updateRule.GetValue("ENABLERULE"));
            trojan.dlfrequency = Convert.ToInt32(updateRule.GetValue("INTERVAL"));
            trojan.lastdownload = updateRule.GetValue("LASTUPDATE").ToString();

            if (trojan.lastdownload == "")
                trojan.lastdownload = "Never";

            trojan.enablenotifyonsuccess = Convert.ToBoolean(updateRule.GetValue("ENABLENOTIFYONSUCCESS"));
            var enablecheckidle = Convert.ToBoolean(updateRule.GetValue("CHECKUPDATES"));
            if (enablecheckidle)
                trojan.nodownload = 1;
            else
                trojan.nodownload = 0;

            updateRule.Close();
            var licensePage = remotingHelper.GetLicensePageInfo();
            trojan.isavupdateable = licensePage.IsSubscribed || licensePage.IsSubscriptionPardoned;

            trojan.isavgraceperiodexpired = licensePage.IsGracePeriodExpired;

            if (licensePage.IsWholeProductEvaluation)
            {
                if (licensePage.EmailSecurityStatus == EngineLicenseStatus.Licensed)
                {
                    trojan.isevalexpired = true;
                }
                else
                {
                    trojan.isevalexpired = false;
                }
            }
            else
            {
                trojan.isevalexpired = false;
            }

            return trojan;
        }
        #endregion getVSRules
        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so the control lookups and the Load handler
        /// are in place before the rest of initialization.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// The button, placeholder and labels sit inside the first item of the pnlUpdates panel
        /// bar, so they are found there by ID; if the markup moves them, the lookup gives null and
        /// hooking Click throws. strProvider is initialized before the GetString calls that set the
        /// texts.
        /// </summary>
        private void InitializeComponent()
        {
            btnUpdate =
                (Button)pnlUpdates.Controls[0].Controls[0].FindControl("btnUpdate");
            btnUpdate.Click += new System.EventHandler(btnUpdate_Click);
            phEngineInfo =
                (PlaceHolder)pnlUpdates.Controls[0].Controls[0].FindControl("phEngineInfo");
            lblOneAfterTheOther =
                (Label)pnlUpdates.Controls[0].Controls[0].FindControl("lblOneAfterTheOther");
            lblDisplayUpdateWarning =
                (Label)pnlUpdates.Controls[0].Controls[0].FindControl("lblDisplayUpdateWarning");
            ((ISupportInitialize)(this.strProvider)).BeginInit();
            ((ISupportInitialize)(this.strProvider)).EndInit();
            Load += new EventHandler(Page_Load);
            btnUpdate.Text = strProvider.GetString("/VirusscanListUpdates_ascx.btnUpdate");
            pnlUpdates.Items[0].Text = strProvider.GetString("/VirusscanListUpdates_ascx.lblEngineInfo");
            lblOneAfterTheOther.Text = strProvider.GetString("/VirusscanListUpdates_ascx.lblOneAfterTheOther");

        }

        private Label lblOneAfterTheOther;
        protected Label lblPrefix;
        protected Label lblEngineInfo;
        /// <summary>
        /// btnUpdate, phEngineInfo, lblOneAfterTheOther and lblDisplayUpdateWarning are assigned by
        /// the lookups in InitializeComponent.
        /// </summary>
        protected PlaceHolder phEngineInfo;
        protected Label lblUpdateAllEngines;
        protected Label lblForceDownload;
        protected Panel Panel2;
        protected MEStringsProvider strProvider;
        protected Button btnUpdate;
        protected Label lblSuffix;
        public Label lblDisplayUpdateWarning;
        protected RadPanelBar pnlUpdates;
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        #endregion       
    }
}
