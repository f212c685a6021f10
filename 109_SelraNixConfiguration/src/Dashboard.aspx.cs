/*
 * Serves the dashboard page. On first load it restores the tab and scroll position saved in
 * session, builds a banner of license, patch and new-version notices, and sets the localized tab
 * captions. The other members are static page methods called from client script. Each one calls
 * the remoting helper and returns plain objects: service states, quarantine counts, chart series,
 * centralization roles, paged email and event logs, and engine update states. Email log pages are
 * cached in static fields under one lock, so every request in the application domain shares them.
 * Centralization settings are also held statically and reused when quarantine links are built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Runtime.Remoting;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Linq;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using MailEssentials.ControlLists;
using System.Runtime.InteropServices;
using MailEssentials.StringsProvider;
using System.Text.RegularExpressions;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for Dashboard.
    /// </summary>
    public partial class Dashboard : Page
    {
        #region Member Variables

        /// <summary>
        /// Log category passed with every debug, warning and error message written by this class.
        /// </summary>
        private const string _cat = "DashboardUI";

        /// <summary>
        /// Shared by all requests. LoadCentralizationStatus replaces it on every call.
        /// GetScanResult loads it only when it is still null, then reads its quarantine role to
        /// decide whether quarantine links point to a remote host or to a local page.
        /// </summary>
        private static CentralizationObj _centralizationSettings;

        /// <summary>
        /// Baseline passed to the remoting helper's IsNewLogRecord on the next log request. While
        /// it is null, -2 is sent instead. It is overwritten with the id that call returns, but
        /// only when the log page is rebuilt.
        /// </summary>
        private static int? LastLoadedId;

        /// <summary>
        /// Last email log page built by LoadEmailsLogs. It is returned unchanged when neither the
        /// filter key nor the log store has changed. Because it is static, every caller in the
        /// application domain shares this one cached page.
        /// </summary>
        private static DashboardEmails EmailLogs;

        /// <summary>
        /// Key produced by GetFilterString for the most recent log request. Comparing it with the
        /// new key detects any change in filters, paging or sorting, and such a change forces a
        /// reload.
        /// </summary>
        private static string PreviousFilter;

        /// <summary>
        /// Guards LastLoadedId, PreviousFilter and EmailLogs together. This makes the
        /// compare-then-reload sequence in LoadEmailsLogs run for one request at a time, so one
        /// request cannot see a key from one request and a page from another.
        /// </summary>
        private static readonly object EmailLogsLock = new object();

        /// <summary>
        /// Strings provider for static methods that read localized text without building their own
        /// provider. LoadEventLogs creates it when it is null. LoadCentralizationStatus only reads
        /// it and never creates it.
        /// </summary>
        public static MEStringsProvider staticStringsProvider { get; set; }

        #endregion

        /// <summary>
        /// All setup runs only on the initial GET; a postback skips the whole body. Order matters
        /// here. Session state is applied first. Then the banner is built in sequence: license
        /// text, trial warning, patch notice, new-version notice. Each later part checks whether
        /// expiry_label is already visible to decide between appending to the text and replacing
        /// it.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // Enable ASP .NET Ajax to access SQL Server Compact databases - this sets a flag for the App Domain.
                AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

                // A DashboardPageObj left in session carries the tab index and scroll offsets to
                // restore. It is cleared once applied, so the restore happens a single time and a
                // later plain load starts from the defaults.
                if (Session["DashboardPageObj"] != null)
                {
                    //#### SET THE MENU HIERARCHY TO THE LAST OPENED PAGE
                    //#### UPDATE HIDDEN FIELDS WITH SCROLL POSITION VALUES

                    DashboardPageObj dashPageObj = (DashboardPageObj)Session["DashboardPageObj"];

                    //#### 
                    //#### CHECK EACH PAGE VIEW
                    foreach (RadPageView rpv in tsTabStrip.MultiPage.PageViews)
                    {
                        // Only direct children of each page view are checked, and only those that
                        // are TabPage controls receive the saved object. Controls nested deeper
                        // are not visited. IsPostBack is always false on this path because of the
                        // outer check.
                        for (int i = 0; i < rpv.Controls.Count; i++)
                        {
                            Control ctrl = rpv.Controls[i];

                            if (ctrl is TabPage)
                            {
                                TabPage crl = (TabPage)ctrl;
                                // InitPage gets an empty first argument, the restored page object
                                // and the postback flag.
                                crl.InitPage("", dashPageObj, Page.IsPostBack);
                            }
                        }
                    }

                    //#### 
                    //#### SET CURRENT HIEARACHY TO DASHBOARD
                    //#### RESET SCROLL POSITION
                    tsTabStrip.SelectedIndex = tsTabStrip.MultiPage.SelectedIndex = dashPageObj.SelectedTabIndex;

                    // Scroll offsets are written into hidden inputs, so they reach the browser
                    // inside the rendered page.
                    hdnScrollTop.Value = dashPageObj.ScrollTopPosition.ToString();
                    hdnScrollLeft.Value = dashPageObj.ScrollLeftPosition.ToString();

                    Session["DashboardPageObj"] = null;
                }

                // One helper instance is reused for the license, trial-type and new-version checks
                // below.
                IRemotingHelper remotingObject = MasterClass.GetRemotingHelperInstance();

                //#### 
                //#### CHECK IF SERVICE IS LICENSED
                this.StringsProvider1.BeginInit();
                // The BeginInit/EndInit pair must complete before GetPageLicenseInfo or any
                // GetString call uses this provider.
                this.StringsProvider1.EndInit();

                string expReleaseNote = "";

                // Any text GetPageLicenseInfo places in expReleaseNote through the ref parameter
                // is shown further down, whatever the result. A false result disables
                // RadMultiPage1, the container of the tab views.
                if (!MasterClass.GetPageLicenseInfo(ref expReleaseNote, FeatureType.Any, this.StringsProvider1))
                {
                    RadMultiPage1.Enabled = false;
                }

                //#### MARK PAGE AS TRIAL EXPIRED IF OUTDATED
                LicensingPageObj licPageObj = remotingObject.GetLicensePageInfo();

                // The third-party warning is added only for the two trial license types, and only
                // when the helper reports that DLL as registered. A <br/> separates it from any
                // license text already in the note.
                if (licPageObj.LicenseType == LicenseType.TRIAL_MONTH ||
                    licPageObj.LicenseType == LicenseType.TRIAL_YEAR)
                {
                    if (remotingObject.IsThirdPartyVSAPIDLLRegistered())
                    {
                        if (expReleaseNote.Length > 0)
                            expReleaseNote += "<br/>";

                        expReleaseNote = expReleaseNote + "<img src='../../Img/warning.gif' /> " + StringsProvider1.GetString("DashboardThirdPartyVESPA") + "<br/>";
                    }
                }

                // An empty note leaves the label hidden. The patch and version blocks below rely
                // on that to choose between setting the text and appending to it.
                if (expReleaseNote.Length > 0)
                {
                    expiry_label.Text = expReleaseNote;
                    expiry_label.Visible = true;
                }


                //#### 
                //#### CHECK IF PATCH CHECKING IS PENDING/DOWNLOADING PATCHES
                List<PatchRelease> patchReleases = new MEC.RemotingActivator().GetObject<IPatchChecker>().GetPatches();

                // Only the last entry of the returned list is checked, and an empty list adds
                // nothing. A PENDING or DOWNLOADING status adds a warning bubble that links to
                // patchchecking.aspx.
                if (patchReleases.Count > 0)
                {
                    PatchStatus status = patchReleases[patchReleases.Count - 1].PatchStatus;

                    if (status == PatchStatus.PENDING || status == PatchStatus.DOWNLOADING)
                    {
                        if (expiry_label.Visible)
                        {
                            expiry_label.Text += string.Format("{0}<a href='patchchecking.aspx' class='black'>{1}</a>{2}<br/>",
                                                                MasterClass.GetWarningBubbleStart(),
                                                                this.StringsProvider1.GetString("/PatchChecking_aspx.PendingPatches"),
                                                                MasterClass.GetBubbleEnd());
                        }
                        else
                        {
                            expiry_label.Visible = true;
                            expiry_label.Text = string.Format("{0}<a href='patchchecking.aspx' class='black'>{1}</a>{2}<br/>",
                                                                MasterClass.GetWarningBubbleStart(),
                                                                this.StringsProvider1.GetString("/PatchChecking_aspx.PendingPatches"),
                                                                MasterClass.GetBubbleEnd());
                        }
                    }
                }


                //#### 
                //#### CHECK IF A NEW VERSION OF MEE IS AVAILABLE (MARK TEXT WITH TOOLTIP TO INDICATE NEW VERSION)
                if (remotingObject.GlobalIsNewVersion)
                {
                    // The localized newReleaseMessage string is used as a format string with seven
                    // arguments: bubble start, release name, build, KB, URL, bubble end and a line
                    // break. Its placeholders must therefore stay within {0} to {6}, or
                    // string.Format throws.
                    Release release = remotingObject.GlobalLatestVersion;
                    if (expiry_label.Visible)
                    {

                        expiry_label.Text += string.Format(this.StringsProvider1.GetString("newReleaseMessage"),
                           MasterClass.GetInfoBubbleStart(), release.Name, release.Build, release.KB, release.URL,
                           MasterClass.GetBubbleEnd(), "<br/>");
                    }
                    else
                    {
                        expiry_label.Visible = true;
                        expiry_label.Text = string.Format(this.StringsProvider1.GetString("newReleaseMessage"),
                            MasterClass.GetInfoBubbleStart(), release.Name, release.Build, release.KB, release.URL,
                            MasterClass.GetBubbleEnd(), "<br/>"); ;
                    }
                }

                //#### 
                //#### POPULATE STATIC STRINGS
                lblRefresh.Text = StringsProvider1.GetString("/dashboard_aspx.chkRefresh");
                // Tabs are found by their Value, so the five values used here must match the tab
                // definitions in the markup. Only the visible captions come from the strings
                // provider.
                btnRefresh.Value = StringsProvider1.GetString("/dashboard_aspx.btnRefresh");

                ((ControlItem)tsTabStrip.Tabs.FindTabByValue("Dashboard")).Text =
                    StringsProvider1.GetString("/dashboard_aspx.DashboardTab");
                ((ControlItem)tsTabStrip.Tabs.FindTabByValue("Logs")).Text =
                    StringsProvider1.GetString("/dashboard_aspx.LogsTab");
                ((ControlItem)tsTabStrip.Tabs.FindTabByValue("Updates")).Text =
                    StringsProvider1.GetString("/dashboard_aspx.UpdatesTab");
                ((ControlItem)tsTabStrip.Tabs.FindTabByValue("POP2Exchange")).Text =
                    StringsProvider1.GetString("/dashboard_aspx.POPTab");
                ((ControlItem)tsTabStrip.Tabs.FindTabByValue("Events")).Text =
                    StringsProvider1.GetString("/dashboard_aspx.EventsTab");
            }
        }

        #region Services

        /// <summary>
        /// Gets Engines Update Status and Services Status
        /// </summary>
        [WebMethod]
        public static List<DashboardService> LoadServiceStatuses()
        {
            // Builds one row per service returned by the remoting helper, in the order received.
            // If any step throws, the loop stops, the error is logged, and the rows built so far
            // are still returned, so the client can receive a partial list.
            MasterClass.LogDebug("DashboardServices::LoadServiceStatuses...", _cat);

            MasterClass.SetCultureForCurrentThreads();
            List<DashboardService> dashboardServiceList = new List<DashboardService>();

            try
            {


                //#### 
                //#### INIT STRINGS ACCESSOR
                MEStringsProvider stringProvider = new MEStringsProvider();
                stringProvider.BeginInit();
                stringProvider.EndInit();
                JavaScriptSerializer ser = new JavaScriptSerializer();
                //#### 
                //#### GET REMOTING HELPER
                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                // A fresh status list is requested on every call; nothing is cached between calls.
                List<ServiceStatus> serviceStatuses = remotingHelper.LoadServiceStatuses();

                foreach (ServiceStatus status in serviceStatuses)
                {
                    DashboardService dashboardService = new DashboardService();
                    // InternalServiceName keeps the raw service name for matching below.
                    // ServiceName starts from the display name and is shortened for the dashboard.
                    dashboardService.InternalServiceName = status.Name;
                    dashboardService.ServiceName = status.DisplayName;
                    // Three case-insensitive regex removals strip fixed words from the display
                    // name, and Trim removes the spaces left at the ends. For example, "Backend
                    // Services" becomes "Backend". A match inside a longer word is removed too.
                    dashboardService.ServiceName = Regex.Replace(dashboardService.ServiceName, "landetro", string.Empty, RegexOptions.IgnoreCase);
                    dashboardService.ServiceName = Regex.Replace(dashboardService.ServiceName, "mailessentials", string.Empty, RegexOptions.IgnoreCase);
                    dashboardService.ServiceName = Regex.Replace(dashboardService.ServiceName, "services", string.Empty, RegexOptions.IgnoreCase).Trim();

                    // The lowercased internal name selects the Id of the client element. Every
                    // case applies the same rule. A status other than "running" gets the
                    // deactivated icon, red text, the start tooltip and a pointer cursor. A
                    // running service gets the active icon, black text, no tooltip and the default
                    // cursor.
                    switch (status.Name.ToLowerInvariant())
                    {
                        case "listserv":
                            dashboardService.Id = "ListServer";

                            // The comparison ignores case, so "Running" counts as running. Any
                            // other value, such as "Stopped" or "StartPending", is treated as not
                            // running.
                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        // Same rule as the first case; only the Id assigned differs.
                        case "gfimesbackend":
                            dashboardService.Id = "ASAttendant";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        case "gfiscans":
                            dashboardService.Id = "ASScanEngine";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        case "gfimesavupdate":
                            dashboardService.Id = "AutoUpdater";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        case "gfimesqashost":
                            dashboardService.Id = "AVAttendant";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        case "gfiscanm":
                            dashboardService.Id = "AVScanEngine";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        // Same rule again, with its own Id. A service name with no case keeps the
                        // object's default Id and styling.
                        case "gfiasmsecatt":
                            dashboardService.Id = "LegacyAttendant";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        case "gfimesattendant":
                            dashboardService.Id = "LocalModeService";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                        case "gfipop2exch":
                            dashboardService.Id = "POP2Exchange";

                            if (status.Status.ToLowerInvariant() != "running")
                            {
                                dashboardService.ImageUrl = "../../img/servicedeactivated.gif";
                                dashboardService.ForeColor = Color.Red;
                                dashboardService.ToolTip = stringProvider.GetString("/DashboardStats_ascx.StartService");
                                dashboardService.Styles.Add("cursor", "pointer");
                            }
                            else
                            {
                                dashboardService.ImageUrl = "../../img/serviceactive.gif";
                                dashboardService.ForeColor = Color.Black;
                                dashboardService.ToolTip = "";
                                dashboardService.Styles.Add("cursor", "default");
                            }
                            break;
                    }

                    // The row is added after the switch, so services that match no case still
                    // appear in the list.
                    dashboardServiceList.Add(dashboardService);
                }
            }
            catch (Exception e)
            {
                MasterClass.LogError("Start Service - " + e.ToString(), _cat);
            }

            MasterClass.LogDebug("DashboardServices::LoadServiceStatuses...ok", _cat);
            return dashboardServiceList;
        }

        /// <summary>
        /// Starts the specified service
        /// </summary>
        [WebMethod]
        public static void StartService(string serviceName)
        {
            // Passes the client's name straight to the remoting helper. Failures are logged and
            // swallowed, so the client learns whether the start worked only through a later
            // LoadServiceStatuses result.
            MasterClass.LogDebug("DashoardServices::StartService...", _cat);

            MasterClass.SetCultureForCurrentThreads();
            try
            {
                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                remotingHelper.StartService(serviceName);
            }
            catch (Exception e)
            {
                MasterClass.LogError("StartService - " + e, _cat);
            }

            MasterClass.LogDebug("DashoardServices::StartService...ok", _cat);
        }

        #endregion


        #region Quarantine statistics

        /// <summary>
        /// Fills a DashboardQuarantine with store sizes, free disk space and the two item counts,
        /// all as strings. An exception part way through leaves the later fields at their defaults,
        /// and the object is still returned.
        /// </summary>
        [WebMethod]
        public static DashboardQuarantine LoadQuarantineStatistics()
        {
            MasterClass.SetCultureForCurrentThreads();
            DashboardQuarantine dashboardStatsObj = new DashboardQuarantine();

            MasterClass.LogDebug("DashboardQuar::LoadQuarantineStatistics...", _cat);
            try
            {
                MEStringsProvider stringProvider = new MEStringsProvider();
                stringProvider.BeginInit();
                stringProvider.EndInit();

                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                List<ServiceStatus> serviceStatuses = remotingHelper.LoadServiceStatuses();

                // The literal value "counting" is replaced by its localized text. Any other size
                // string is shown exactly as the helper returns it.
                dashboardStatsObj.MalwareQuarantineStoreSize = remotingHelper.GetMalwareQuarantineStoreSize(true);
                if (dashboardStatsObj.MalwareQuarantineStoreSize == "counting")
                {
                    dashboardStatsObj.MalwareQuarantineStoreSize = stringProvider.GetString("/DashboardStats_ascx.Counting");
                }
                dashboardStatsObj.SpamQuarantineStoreSize = remotingHelper.GetSpamQuarantineStoreSize();
                dashboardStatsObj.DiskSpace = remotingHelper.GetFreeDiskSpace();

                int currentMalwareQuarantined = 0;
                int currentSpamQuarantined = 0;

                // Both counts come back as 0 when GetTotalQuarCounts fails. A negative spam count
                // is raised to 0 here; the malware count is passed through as returned.
                GetTotalQuarCounts(out currentMalwareQuarantined, out currentSpamQuarantined);

                if (currentSpamQuarantined < 0)
                    currentSpamQuarantined = 0;

                dashboardStatsObj.MalwareEmailQuarantineInStore = currentMalwareQuarantined.ToString();
                dashboardStatsObj.SpamEmailQuarantineInStore = currentSpamQuarantined.ToString();
            }
            catch (Exception e)
            {
                MasterClass.LogError("LoadQuarStats - " + e.ToString(), _cat);
            }

            MasterClass.LogDebug("DashboardQuar::LoadQuarantineStatistics...ok", _cat);
            return dashboardStatsObj;
        }

        /// <summary>
        /// Gets total quarantined malware and spam
        /// </summary>
        /// <param name="currentMalwareQuarantined">The number of quarantined malware</param>
        /// <param name="currentSpamQarantined">The number of quarantined spam</param>
        private static void GetTotalQuarCounts(out int currentMalwareQuarantined, out int currentSpamQarantined)
        {
            // The malware total comes from the quarantine store, and the spam total from the
            // "quarinfo" command. The two are independent. A failure in the malware query is
            // caught by the inner try, so the spam count is still read. A failure in the outer
            // part leaves each count as it stood at that moment.
            MasterClass.SetCultureForCurrentThreads();

            // Out parameters are set to zero first, so a caller sees zero for any count the code
            // never reaches.
            currentMalwareQuarantined = 0;
            currentSpamQarantined = 0;

            try
            {
                SelraNix.ML.QSS.IQuarantineStore oQSS = MasterClass.GetQuarantineStoreInstance();

                SelraNix.ML.QSS.IQuarFilterManager oFilterManager = oQSS.getQuarFilterManager();

                SelraNix.ML.QSS.IQuarFilterDef pFilterDef;
                oFilterManager.createFilterDef(out pFilterDef);

                // An AND filter is created, no conditions are added to it, and it is saved into
                // the new definition, so no criterion restricts the snapshot.
                SelraNix.ML.QSS.QuarComplexFilter filterAll = new SelraNix.ML.QSS.QuarComplexFilter(ML.QSS.EXPRESSIONOPERATORS.AND);
                filterAll.SaveToFilterDef(pFilterDef);
                try
                {
                    if (pFilterDef != null)
                    {
                        // The snapshot is requested with null and 1 as its last two arguments. The
                        // page count it reports is written straight into the malware total;
                        // qssResult is not examined.
                        SelraNix.ML.QSS.IQuarSnapShotFromFilter oFS = oFilterManager.getQuarSnapShotFromFilter(pFilterDef, null, 1);

                        SelraNix.ML.QSS.QSSRESULT qssResult = oFS.getNumPages(out currentMalwareQuarantined);
                    }
                    else
                    {
                        currentMalwareQuarantined = 0;
                        MasterClass.LogDebug("DashboardQuar::Filter definition does not exist. QuarFilterManager.loadFilterDef returned null.", _cat);
                    }

                }
                catch (Exception exc)
                {
                    currentMalwareQuarantined = 0;
                    MasterClass.LogError(exc.ToString(), _cat);
                }

                SelraNix.ML.Quar.IQuar oQuar = MasterClass.GetQuarInstance();

                object infQ;
                // The command returns its result as an object, which is cast to IQuarInfo. A value
                // of another type throws InvalidCastException, which the outer handler catches,
                // leaving the spam count at 0.
                oQuar.ExecCommand("quarinfo", null, null, out infQ);

                SelraNix.ML.Quar.IQuarInfo info = (SelraNix.ML.Quar.IQuarInfo)infQ;
                currentSpamQarantined = info.GetNumberItems();
            }
            catch (Exception e)
            {
                MasterClass.LogError("GetTotalQuarCounts - " + e.ToString(), _cat);
            }
        }

        #endregion


        #region Charts
        /// <summary>
        /// Returns all statistic points within the specified timeline
        /// </summary>
        /// <param name="timelineValue">Value signifong timeframe</param>
        /// <param name="isGetCached">Indicates if values are to be taken from DB only</param>
        /// <returns></returns>
        [WebMethod]
        public static DashboardGraph LoadGraph(int timelineValue, bool isGetCached)
        {
            // Turns the timeline code into a time window and x-axis labels, fetches the five
            // series and the failed count, and copies `points` values from each series. For a code
            // outside the four cases, points stays 0 and the statistics stay null, so reading
            // FailedCount throws. The catch logs it and returns a graph with empty lists.
            MasterClass.SetCultureForCurrentThreads();
            DashboardGraph dashboardGraph = new DashboardGraph();
            try
            {
                // Casting an int to the enum never fails. A value outside the enum simply matches
                // no case in either switch.
                GraphTimeLine timeline = (GraphTimeLine)timelineValue;

                MasterClass.LogDebug("DashboardCharts::LoadGraph...", _cat);
                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                MasterClass.LogDebug("DashboardCharts::RemotingHelper retrieved", _cat);
                DashboardEmailStatsObj statisticsForTimeline = null;
                DateTime localTime, cachedDateFrom;
                localTime = DateTime.Now;
                cachedDateFrom = new DateTime();
                int points = 0;
                switch (timeline)
                {
                    case GraphTimeLine.Past6Hours:
                        {
                            // Past6Hours rounds up to the next whole hour. At 14:37, localTime
                            // becomes 15:00, cachedDateFrom becomes 10:00, and the six labels run
                            // 10:00, 11:00 … 15:00.
                            localTime = localTime.AddMinutes(-localTime.Minute)
                                .AddSeconds(-localTime.Second)
                                .AddMilliseconds(-localTime.Millisecond).AddHours(1);
                            cachedDateFrom = localTime.AddHours(-5);
                            points = 6;
                            for (int i = 0; i < points; i++)
                                dashboardGraph.Stamps.Add(cachedDateFrom.AddHours(i).ToString("HH:mm"));
                        }
                        break;
                    case GraphTimeLine.PastDay:
                        {
                            // PastDay uses the same rounding with 24 hourly labels. At 14:37 the
                            // window starts at 16:00 the previous day, and the last label is 15:00
                            // today.
                            localTime = localTime.AddMinutes(-localTime.Minute)
                                .AddSeconds(-localTime.Second)
                                .AddMilliseconds(-localTime.Millisecond).AddHours(1);
                            cachedDateFrom = localTime.AddHours(-23);
                            points = 24;
                            for (int i = 0; i < points; i++)
                                dashboardGraph.Stamps.Add(cachedDateFrom.AddHours(i).ToString("HH:mm"));
                        }
                        break;
                    case GraphTimeLine.Past2Days:
                        {
                            // Past2Days uses two-hour steps aligned to even hours. At 15:20,
                            // oddHours is 14; midnight plus 14 plus 2 gives 16:00 today, and
                            // cachedDateFrom is 18:00 two days earlier. At 16:20 the hour is
                            // already even, so the window ends at 18:00 instead.
                            int oddHours;
                            if (localTime.Hour % 2 != 0)
                            {
                                oddHours = localTime.Hour - 1;
                            }
                            else
                            {
                                oddHours = localTime.Hour;
                            }

                            localTime = localTime.AddHours(-localTime.Hour).AddMinutes(-localTime.Minute)
                                .AddSeconds(-localTime.Second)
                                .AddMilliseconds(-localTime.Millisecond);
                            localTime = localTime.AddHours(oddHours);
                            localTime = localTime.AddHours(2);
                            cachedDateFrom = localTime.AddHours(-46);
                            points = 24;
                            // i takes the values 0, 2, … 46, which gives 24 labels two hours
                            // apart, matching points = 24 for the copy loop below.
                            for (int i = 0; i < points * 2; i += 2)
                                dashboardGraph.Stamps.Add(cachedDateFrom.AddHours(i).ToString("HH:mm"));
                        }
                        break;
                    case GraphTimeLine.PastWeek:
                        {
                            // PastWeek starts from midnight today and adds a day, giving midnight
                            // tomorrow. Going back six days gives a start five days before today,
                            // so the seven "MMM dd" labels run from that day through tomorrow.
                            localTime = localTime.AddHours(-localTime.Hour)
                                .AddMinutes(-localTime.Minute)
                                .AddSeconds(-localTime.Second)
                                .AddMilliseconds(-localTime.Millisecond);
                            localTime = localTime.AddDays(1);
                            cachedDateFrom = localTime.AddDays(-6);
                            points = 7;
                            // localTime ends at 23:59 today. The stats calls below receive only
                            // cachedDateFrom and the REFRESH value, not localTime.
                            localTime = localTime.AddMinutes(-1);                            
                            for (int i = 0; i < points; i++)
                                dashboardGraph.Stamps.Add(cachedDateFrom.AddDays(i).ToString("MMM dd"));
                        }
                        break;
                }

                // In cached mode the helper overwrites cachedDateFrom and localTime with its
                // stored times before the stats call. The labels were already built from the
                // computed window and are not rebuilt from the cached times.
                switch (timeline)
                {
                    case GraphTimeLine.Past6Hours:
                        {
                            if (isGetCached)
                                remotingHelper.GetDashboardEmailStatsCachedTimes(out cachedDateFrom, out localTime, REFRESH.Last6hours);

                            statisticsForTimeline = remotingHelper.GetDashboardEmailStats(
                                cachedDateFrom,
                                REFRESH.Last6hours, isGetCached);
                        }
                        break;
                    case GraphTimeLine.PastDay:
                        {
                            if (isGetCached)
                                remotingHelper.GetDashboardEmailStatsCachedTimes(out cachedDateFrom, out localTime, REFRESH.LastDay);

                            statisticsForTimeline = remotingHelper.GetDashboardEmailStats(
                                cachedDateFrom,
                                REFRESH.LastDay, isGetCached);
                        }
                        break;
                    case GraphTimeLine.Past2Days:
                        {
                            if (isGetCached)
                                remotingHelper.GetDashboardEmailStatsCachedTimes(out cachedDateFrom, out localTime, REFRESH.Last2Days);

                            statisticsForTimeline = remotingHelper.GetDashboardEmailStats(
                                cachedDateFrom,
                                REFRESH.Last2Days, isGetCached);
                        }
                        break;
                    case GraphTimeLine.PastWeek:
                        {
                            if (isGetCached)
                                remotingHelper.GetDashboardEmailStatsCachedTimes(out cachedDateFrom, out localTime, REFRESH.LastWeek);

                            statisticsForTimeline = remotingHelper.GetDashboardEmailStats(
                                cachedDateFrom,
                                REFRESH.LastWeek, isGetCached);
                        }
                        break;

                }

                // A non-cached load starts GenerateCountCaches on a new foreground thread and does
                // not wait for it. That work continues after this method has returned its
                // response.
                if (!isGetCached)
                {
                    Thread GenerateAndReadThread = new Thread(remotingHelper.GenerateCountCaches);
                    GenerateAndReadThread.Start();
                }

                MasterClass.LogDebug("DashboardCharts::Loaded from db", _cat);
                // Each series must hold at least `points` entries. A shorter series throws an
                // index error, and the catch returns the graph with the rows already copied, so
                // the lists can be shorter than the labels.
                for (int i = 0; i < points; i++)
                {
                    dashboardGraph.ContentFilteringEmails.Add(statisticsForTimeline.ContentFilteringPoints[i].Count);
                    dashboardGraph.LegitimateEmails.Add(statisticsForTimeline.LegitimatePoints[i].Count);
                    dashboardGraph.MalwareEmails.Add(statisticsForTimeline.MalwarePoints[i].Count);
                    dashboardGraph.ProcessedEmails.Add(statisticsForTimeline.ProcessedPoints[i].Count);
                    dashboardGraph.SpamEmails.Add(statisticsForTimeline.SpamPoints[i].Count);
                }
                dashboardGraph.FailedEmailsCount = statisticsForTimeline.FailedCount;

                MasterClass.LogDebug("DashboardCharts::Values set", _cat);


                MasterClass.LogDebug("DashboardCharts::LoadGraph...ok", _cat);
            }
            catch (Exception e)
            {
                MasterClass.LogError("LoadGraph - " + e, _cat);
            }

            return dashboardGraph;
        }
        #endregion


        /// <summary>
        /// Gets current MEE role (Multi Node, Host, Client or Standalone)
        /// </summary>
        [WebMethod]
        public static DashboardCentralizationObj LoadCentralizationStatus()
        {
            // Reports two roles: multi-node configuration, and quarantine and reporting. Each one
            // maps SLAVE, MASTER or NONE to a localized role, an upper-cased host name and a
            // live-connection flag. A missing sub-setting counts as NONE. When there are no
            // settings at all, the default object is returned.
            DashboardCentralizationObj ret = new DashboardCentralizationObj();

            try
            {
                // Replaces the shared static settings on every call. GetScanResult later reuses
                // this object when it builds quarantine links.
                _centralizationSettings = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                if (null == _centralizationSettings)
                {
                    return ret;
                }

                //Handle MultiNode
                MultiNodeStatus mnStatus =
                    null == _centralizationSettings.MultiNodeSetup ? MultiNodeStatus.NONE : _centralizationSettings.MultiNodeSetup.Status;
                switch (mnStatus)
                {
                    case MultiNodeStatus.SLAVE:
                        // staticStringsProvider is not created in this method. If it is still
                        // null, GetString throws, and the catch returns ret filled only up to that
                        // point.
                        ret.ConfigurationRole = staticStringsProvider.GetString("/DashboardStats_ascx.ConfigurationSlave");
                        // SLAVE and MASTER both show MasterServer as the host. A null name becomes
                        // empty before upper-casing, so "mailhost" is shown as "MAILHOST" and null
                        // is shown as "".
                        ret.ConfigurationHost = (_centralizationSettings.MultiNodeSetup.MasterServer ?? string.Empty).ToUpperInvariant();
                        ret.IsConfigurationAccessible = MasterClass.GetRemotingHelperInstance().IsConfigurationConnectionAlive;
                        break;
                    case MultiNodeStatus.MASTER:
                        ret.ConfigurationRole = staticStringsProvider.GetString("/DashboardStats_ascx.ConfigurationMaster");
                        ret.ConfigurationHost = (_centralizationSettings.MultiNodeSetup.MasterServer ?? string.Empty).ToUpperInvariant();
                        ret.IsConfigurationAccessible = MasterClass.GetRemotingHelperInstance().IsConfigurationConnectionAlive;
                        break;
                    case MultiNodeStatus.NONE:
                        ret.ConfigurationRole = string.Empty;
                        ret.ConfigurationHost = string.Empty;
                        ret.IsConfigurationAccessible = false;
                        break;
                }

                //Handle Q&R Centralization
                CentralizationStatus quarStatus =
                    null == _centralizationSettings.QuarantineSettings ? CentralizationStatus.NONE : _centralizationSettings.QuarantineSettings.Status;

                switch (quarStatus)
                {
                    case CentralizationStatus.SLAVE:
                        ret.QuarAndReportRole = staticStringsProvider.GetString("/DashboardStats_ascx.Client");
                        // For quarantine and reporting, both roles show RemoteServer as the host
                        // and ask the helper whether that connection is alive.
                        ret.QuarAndReportHost = (_centralizationSettings.QuarantineSettings.RemoteServer ?? string.Empty).ToUpperInvariant();
                        ret.IsQuarAndReportAccessible = MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive;
                        break;
                    case CentralizationStatus.MASTER:
                        ret.QuarAndReportRole = staticStringsProvider.GetString("/DashboardStats_ascx.Host");
                        ret.QuarAndReportHost = (_centralizationSettings.QuarantineSettings.RemoteServer ?? string.Empty).ToUpperInvariant();
                        ret.IsQuarAndReportAccessible = MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive;
                        break;
                    case CentralizationStatus.NONE:
                        ret.QuarAndReportRole = string.Empty;
                        ret.QuarAndReportHost = string.Empty;
                        ret.IsQuarAndReportAccessible = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("LoadCentralizationStatus - " + ex, _cat);
            }

            return ret;
        }


        #region Logs
        /// <summary>
        /// Gets all email logs depending on the filter set by user
        /// </summary>
        /// <param name="sEcho">DataTable request counter</param>
        /// <param name="iColumns">Number of columns</param>
        /// <param name="sColumns">Columns name</param>
        /// <param name="iDisplayStart">Paging first record</param>
        /// <param name="iDisplayLength">Paging last record</param>
        /// <param name="mDataProp_0">Datatable's data field name</param>
        /// <param name="mDataProp_1">Datatable's data field name</param>
        /// <param name="mDataProp_2">Datatable's data field name</param>
        /// <param name="mDataProp_3">Datatable's data field name</param>
        /// <param name="mDataProp_4">Datatable's data field name</param>
        /// <param name="mDataProp_5">Datatable's data field name</param>
        /// <param name="mDataProp_6">Datatable's data field name</param>
        /// <param name="iSortCol_0">SortColumn Index</param>
        /// <param name="sSortDir_0">SortOrder</param>
        /// <param name="iSortingCols">NumberOfSortColumns</param>
        /// <param name="bSortable_0">Column to sort or not </param>
        /// <param name="bSortable_1">Column to sort or not </param>
        /// <param name="bSortable_2">Column to sort or not </param>
        /// <param name="bSortable_3">Column to sort or not </param>
        /// <param name="bSortable_4">Column to sort or not </param>
        /// <param name="bSortable_5">Column to sort or not </param>
        /// <param name="bSortable_6">Column to sort or not </param>
        /// <param name="sender">Filter by sender</param>
        /// <param name="recipient">Filter by recepients</param>
        /// <param name="subject">Filter by subject</param>
        /// <param name="scanResult">Filter by scan results</param>
        /// <param name="fromFilterScanDateMils">Filter from </param>
        /// <param name="toFilterScanDateMils">Filter to </param>
        /// <param name="checkedModulesString">Filter by modules</param>
        /// <returns></returns>
        [WebMethod]
        public static FormatedList LoadEmailsLogs(
                           string sEcho,
                           string iColumns,
                           string sColumns,
                           string iDisplayStart,
                           string iDisplayLength,
                           string mDataProp_0,
                           string mDataProp_1,
                           string mDataProp_2,
                           string mDataProp_3,
                           string mDataProp_4,
                           string mDataProp_5,
                           string mDataProp_6,
                           string iSortCol_0,
                           string sSortDir_0,
                           string iSortingCols,
                           string bSortable_0,
                           string bSortable_1,
                           string bSortable_2,
                           string bSortable_3,
                           string bSortable_4,
                           string bSortable_5,
                           string bSortable_6,
                           string sender,
                           string recipient,
                           string subject,
                           string scanResult,
                           string fromFilterScanDateMils,
                           string toFilterScanDateMils,
                           string checkedModulesString)
        {
            // Answers a paged DataTables request. It parses paging, dates and modules, then under
            // EmailLogsLock either rebuilds the page from the remoting helper or returns the
            // cached one, and finally wraps the result with the echoed request counter. A parse
            // failure skips the lock entirely and ends with an empty page.
            MasterClass.LogDebug("DashboardLogs::LoadLogs...", _cat);
            MasterClass.SetCultureForCurrentThreads();

            FormatedList formatedList = new FormatedList();
            DashboardEmails dashedEmailLog = new DashboardEmails();

            MEStringsProvider stringProvider = new MEStringsProvider();
            stringProvider.BeginInit();
            stringProvider.EndInit();
            try
            {
                // The page index is derived from the row offset: iDisplayStart 20 with
                // iDisplayLength 10 gives index 2, which is sent as page 3 below. A length of 0
                // throws DivideByZeroException and lands in the catch.
                int pageSize = Convert.ToInt32(iDisplayLength);
                int currentPageIndex = Convert.ToInt32(iDisplayStart) / pageSize;

                //Get dates from miliseconds
                DateTime stdTime = new DateTime(1970, 1, 1);
                // The client sends milliseconds since 1970-01-01. The base DateTime has
                // Unspecified kind, which ToLocalTime treats as UTC. So 0 becomes midnight UTC of
                // that date, expressed in the server's local time.
                stdTime = stdTime.AddMilliseconds(long.Parse(fromFilterScanDateMils));
                DateTime fromFilterDateTime = stdTime.ToLocalTime();

                stdTime = new DateTime(1970, 1, 1);
                stdTime = stdTime.AddMilliseconds(long.Parse(toFilterScanDateMils));
                DateTime toFilterDateTime = stdTime.ToLocalTime();

                // "1;3;5" becomes {1, 3, 5}. An empty string or any non-numeric part throws
                // FormatException before any query is made.
                int[] sMEm = Array.ConvertAll(checkedModulesString.Split(';'),
                                                new Converter<string, int>(Int32.Parse));

                MasterClass.LogDebug("DashboardLogs::Data parsed", _cat);
                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                MasterClass.LogDebug("DashboardLogs::RemotingHelper retrieved", _cat);

                EmailFilters filter = new EmailFilters();
                filter.ScanDateFrom = fromFilterDateTime;
                filter.ScanDateTo = toFilterDateTime;
                filter.Sender = sender;
                filter.Recipient = recipient;
                filter.Subject = subject;
                // scanResult must be an integer string. It is parsed here, while its raw text also
                // goes into the cache key below.
                filter.ActionCat = Int32.Parse(scanResult);
                filter.Modules = sMEm;

                MasterClass.LogDebug("DashboardLogs::Set email filter", _cat);

                lock (EmailLogsLock)
                {
                // -2 is sent while nothing has been loaded yet. bottom10Id is filled by
                // IsNewLogRecord and becomes the next baseline only when the page is rebuilt.
                int top5Id = -2, bottom10Id = -1;
                if (LastLoadedId != null)
                    top5Id = LastLoadedId.Value;

                MasterClass.LogDebug("DashboardLogs::New log record", _cat);
                bool isNewLogRecord = remotingHelper.IsNewLogRecord(top5Id, out bottom10Id);
                bool isDifferentFilter = false;

                // The key includes paging and sort as well as the filters, so changing the page or
                // sort column counts as a different filter and forces a reload. Dates and modules
                // enter the key as the raw client strings.
                string filterStr = GetFilterString(sender, recipient, subject, scanResult, fromFilterScanDateMils, toFilterScanDateMils, checkedModulesString,
                                            pageSize, currentPageIndex, iSortCol_0, sSortDir_0);

                if (PreviousFilter != filterStr)
                {
                    isDifferentFilter = true;
                    PreviousFilter = filterStr;
                }

                // The page is reloaded when the key changed, when the store reports a new record,
                // or when nothing is cached yet. Otherwise the shared cached page is returned as
                // is.
                if (isDifferentFilter || isNewLogRecord || EmailLogs == null)
                {
                    LastLoadedId = bottom10Id;
                    string sortColumn = "LOGS.SCANDATETIME";
                    string sortOrder = "DESC";
                    bool proceed = true;
                    // Columns 1 to 4 map to scan date, sender, recipient and subject. Any other
                    // index, such as 0 or 5, keeps scan date DESC and ignores the requested
                    // direction.
                    switch (iSortCol_0)
                    {
                        case "1":
                            sortColumn = "LOGS.SCANDATETIME";
                            break;
                        case "2":
                            sortColumn = "LOGS.SENDER";
                            break;
                        case "3":
                            sortColumn = "LOGS.RECIPIENT";
                            break;
                        case "4":
                            sortColumn = "LOGS.SUBJECT";
                            break;
                        default:
                            proceed = false;
                            break;
                    }
                    if (proceed)
                    {
                        // Only the exact lowercase values "asc" and "desc" change the order;
                        // anything else keeps DESC.
                        switch (sSortDir_0)
                        {
                            case "asc":
                                sortOrder = "ASC";
                                break;
                            case "desc":
                                sortOrder = "DESC";
                                break;
                        }
                    }

                    MasterClass.SetCultureForCurrentThreads();
                    // currentPageIndex is zero-based, while GetFilteredLogs takes a one-based page
                    // number. A null result is treated as an empty page.
                    List<EmailLog> logs = remotingHelper.GetFilteredLogs(filter, currentPageIndex + 1, pageSize, sortColumn, sortOrder);
                    if (logs == null)
                        logs = new List<EmailLog>();

                    foreach (EmailLog log in logs)
                    {
                        // GetScanResult writes the icon and the result HTML onto the log object
                        // itself; they are copied into the row just below.
                        GetScanResult(log);
                        DashboardEmailLog newLog = new DashboardEmailLog();

                        // Each column is truncated and highlights only its own search term.
                        // Recipients are additionally split onto one address per line.
                        string sendrSpan = BuildSafeDisplaySpan(log.Sender, sender, false);
                        string recipSpan = BuildSafeDisplaySpan(log.Recipient, recipient, true);
                        string subSpan = BuildSafeDisplaySpan(log.Subject, subject, false);

                        newLog.DateTime = log.ScanDateTime.ToString();
                        newLog.Recipients = recipSpan;
                        newLog.ResultIcon = log.ScanResultIcon;
                        newLog.ScanResult = log.ScanResultString;
                        newLog.Sender = sendrSpan;
                        newLog.Subject = subSpan;
                        // The details link puts OpenEmailURL and a localized title inside a
                        // JavaScript string in an onclick attribute, and uses localized text for
                        // the visible label.
                        newLog.ViewLink = string.Format(@"<span style='text-decoration:underline;cursor:pointer;' onclick=""ShowItemInformation('{0}', '{1}');"" >{2}</span>", log.OpenEmailURL, stringProvider.GetString("/DashboardItemPreview_aspx.lblItemInformationTitle"),
                            stringProvider.GetString("/DashboardLogs_ascx.Details"));

                        dashedEmailLog.Logs.Add(newLog);
                    }

                    // The total count uses the same filter without paging, so the grid can show
                    // the overall record count alongside the current page.
                    dashedEmailLog.TotalLogsCount = remotingHelper.GetFilteredLogsCount(filter);
                    // The cache is replaced only after the whole page and its count have been
                    // built.
                    EmailLogs = dashedEmailLog;
                }
                else
                    dashedEmailLog = EmailLogs;
                }

                MasterClass.LogDebug("DashboardLogs::LoadLogs...ok", _cat);

            }
            catch (Exception e)
            {
                MasterClass.LogError(e.ToString(), _cat);
            }

            try
            {
                // This block runs even after a failure above, so the client always receives at
                // least an empty list. A non-numeric sEcho is logged, and the list is returned
                // with its defaults.
                formatedList.sEcho = Convert.ToInt32(sEcho);
                formatedList.SetData(dashedEmailLog);
                formatedList.iTotalDisplayRecords = dashedEmailLog.TotalLogsCount;
                formatedList.iTotalRecords = dashedEmailLog.TotalLogsCount;
            }
            catch (Exception e)
            {
                MasterClass.LogError(e.ToString(), _cat);
            }

            return formatedList;
        }

        [WebMethod]
        public static int AddEmailToList(string Email, int Type, bool IsWhiteList)
        {
            // Returns a numeric error code: NoError on success, the utility's own code for its own
            // exceptions, and UnknownError for anything else. Only the second case is logged as a
            // warning.
            EmailListUtilityException.EmailListUtilityExceptionCode errorCode
                = EmailListUtilityException.EmailListUtilityExceptionCode.NoError;

            MasterClass.LogDebug("DashboardLogs::AddEmailToList...start", _cat);
            EmailListUtility util = new EmailListUtility();
            try
            {
                // The int from the client is cast directly to EmailType, and an empty string is
                // passed as the second argument.
                util.AddEmailOrDomainToList(Email, "", (MEC.Configuration.Base.ControlLists.EmailType)Type, IsWhiteList);
            }
            catch (EmailListUtilityException ex)
            {
                errorCode = ex.ExceptionCode;
                MasterClass.LogWarning(ex.Message, _cat);
            }
            catch (Exception ex)
            {
                errorCode = EmailListUtilityException.EmailListUtilityExceptionCode.UnknownError;
                MasterClass.LogError(ex.Message, _cat);
            }


            return (int)errorCode;
        }

        /// <summary>
        /// Parses Scan Status and Action to string for a given EmailLog
        /// </summary>
        /// <param name="emailLog">The email log for which to apply action and status</param>
        private static void GetScanResult(EmailLog emailLog)
        {
            MEStringsProvider stringProvider = new MEStringsProvider();
            stringProvider.BeginInit();
            stringProvider.EndInit();

            // Maps the scan result and action flags to an icon and HTML result text. Failures show
            // red "Failed" with the module in brackets; P2E failures show no module. TRUSTED
            // always shows OK. An unlisted result shows the enum name and sets no icon.
            switch (emailLog.ScanResult)
            {
                case SCANRESULT.ERROR:
                case SCANRESULT.TIMEOUT:
                case SCANRESULT.CRASHED:
                    emailLog.ScanResultIcon = "<img src='../../img/result_failed.gif' />";
                    emailLog.ScanResultString = emailLog.ScanModule == SCANMODULE.P2E ?
                                                string.Format("<FONT style=\"COLOR: red\">{0}</FONT>",
                                                stringProvider.GetString("/DashboardLogs_ascx.Failed")) :
                                                string.Format("<FONT style=\"COLOR: red\">{1} [{0}]</FONT>",
                                                                GetScanModule(emailLog),
                                                                stringProvider.GetString("/DashboardLogs_ascx.Failed"));
                    break;
                case SCANRESULT.BURIED:
                case SCANRESULT.SUCCEEDED:
                case SCANRESULT.NOTFOUND:
                    // ScanAction is a bit set, and QUARANTINED is checked before PASSED. An action
                    // with both bits set is shown as quarantined. Without either bit, the mail is
                    // shown as blocked. For SUCCEEDED with the quarantine bit, only the icon is
                    // set in this block.
                    if ((emailLog.ScanAction & (uint)SCANACTION.QUARANTINED) != 0)
                    {
                        emailLog.ScanResultIcon = "<img src='../../img/result_quarantine.gif' />";
                        // Settings are loaded here only if no earlier call cached them.
                        // QuarantineSettings is read from the result below, so the helper must not
                        // return null here.
                        if (_centralizationSettings == null)
                        {
                            _centralizationSettings = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                        }

                        // BURIED links to the malware view. The upper-cased Guid is wrapped in
                        // braces, passed in as the "{" and "}" format arguments, giving for
                        // example longID={ABC…}.
                        if (emailLog.ScanResult == SCANRESULT.BURIED) //email is malware
                        {
                            //Handle  MS365  passthrought  
                            if (!DashboardHelper.HandleMs365PassthroughtQuarantine(emailLog, stringProvider))
                            {
                                // When this server is a client of a reachable quarantine host, the
                                // link is absolute to HostURL and opens in a new window. Otherwise
                                // a relative page is opened through the client ShowQuarInformation
                                // function.
                                if (_centralizationSettings.QuarantineSettings != null && _centralizationSettings.QuarantineSettings.Status == CentralizationStatus.SLAVE && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
                                {
                                    emailLog.ScanResultString = string.Format("<a style='text-decoration:underline;cursor:pointer;color:black' href='{5}/pages/quarantine/MalwareEmailView.aspx?longID={2}{0}{3}&pfrom=dashboard' target='_blank'>{4} [{1}]</a>",
                                                                                emailLog.Guid.ToUpper(), GetScanModule(emailLog), "{", "}", stringProvider.GetString("/DashboardLogs_ascx.Quarantined"),
                                                                                _centralizationSettings.QuarantineSettings.HostURL);
                                }
                                else
                                {
                                    emailLog.ScanResultString = string.Format("<span style='text-decoration:underline;cursor:pointer;color:black' onClick=\"ShowQuarInformation('../quarantine/MalwareEmailView.aspx?longID={2}{0}{3}&pfrom=dashboard')\">{4} [{1}]</span>",
                                                                                emailLog.Guid.ToUpper(), GetScanModule(emailLog), "{", "}", stringProvider.GetString("/DashboardLogs_ascx.Quarantined"));
                                }
                            }
                        }
                        else if (emailLog.ScanResult == SCANRESULT.NOTFOUND)
                        {
                            //Handle  MS365  passthrought  
                            if (!DashboardHelper.HandleMs365PassthroughtQuarantine(emailLog, stringProvider))
                            {
                                // NOTFOUND follows the same two link forms but uses the spam view,
                                // and passes the Guid as emailID without braces.
                                if (_centralizationSettings.QuarantineSettings != null && _centralizationSettings.QuarantineSettings.Status == CentralizationStatus.SLAVE && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
                                {
                                    emailLog.ScanResultString = string.Format("<a style='text-decoration:underline;cursor:pointer;color:black' href='{3}/pages/quarantine/SpamEmailView.aspx?emailID={0}&pfrom=dashboard' target='_blank'>{2} [{1}]</a>",
                                                                                emailLog.Guid.ToUpper(), GetScanModule(emailLog), stringProvider.GetString("/DashboardLogs_ascx.Quarantined"),
                                                                                _centralizationSettings.QuarantineSettings.HostURL);
                                }
                                else
                                {
                                    emailLog.ScanResultString = string.Format("<span style='text-decoration:underline;cursor:pointer;color:black' onClick=\"ShowQuarInformation('../quarantine/SpamEmailView.aspx?emailID={0}&pfrom=dashboard')\">{2} [{1}]</span>",
                                                                                emailLog.Guid.ToUpper(), GetScanModule(emailLog), stringProvider.GetString("/DashboardLogs_ascx.Quarantined"));
                                }
                            }
                        }
                    }
                    else
                    {
                        if ((emailLog.ScanAction & (uint)SCANACTION.PASSED) != 0)
                        {
                            emailLog.ScanResultString = string.Format("<FONT style=\"COLOR: green\">{1} [{0}]</FONT>",
                                                                        GetScanModule(emailLog),
                                                                        stringProvider.GetString("/DashboardLogs_ascx.Ok"));
                            emailLog.ScanResultIcon = "<img src='../../img/result_ok.gif' />";
                        }
                        else
                        {
                            emailLog.ScanResultIcon = "<img src='../../img/result_blocked.gif' />";
                            emailLog.ScanResultString = string.Format("<FONT style=\"COLOR: orange\">{1} [{0}]</FONT>",
                                                                        GetScanModule(emailLog),
                                                                        stringProvider.GetString("/DashboardLogs_ascx.Blocked")); ;
                        }
                    }
                    break;
                case SCANRESULT.TRUSTED:
                    emailLog.ScanResultString = string.Format("<FONT style=\"COLOR: green\">{0}</FONT>",
                                                              stringProvider.GetString("/DashboardLogs_ascx.Ok"));
                    emailLog.ScanResultIcon = "<img src='../../img/result_ok.gif' />";
                    break;
                default:
                    // Any other result gets its enum name as plain text and no icon.
                    emailLog.ScanResultString = emailLog.ScanResult.ToString();
                    break;
            }
        }

        /// <summary>
        /// Gets scan module from email log
        /// </summary>
        /// <param name="emailLog">Email log</param>
        /// <returns>MESSAGEPROCESSORMODULE in string format</returns>
        private static string GetScanModule(EmailLog emailLog)
        {
            // A new provider is built on every call. It is called once for each result formatted
            // with a module, so a page of logs creates several providers.
            MEStringsProvider stringProvider = new MEStringsProvider();
            stringProvider.BeginInit();
            stringProvider.EndInit();

            return DashboardHelper.GetScanModuleString(emailLog.ScanModule, stringProvider);
        }

        /// <summary>
        /// Encodes safe part from text and also highlights the searched string
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="textToHighlight">The text to highlight</param>
        /// <param name="isRecipients">If indicated that this is recipients, new line should be added after every comma</param>
        /// <returns></returns>
        private static string BuildSafeDisplaySpan(string text, string textToHighlight, bool isRecipients)
        {
            // A null text is treated as empty, so the method always returns a span, even when
            // there is nothing to show.
            if (null == text)
            {
                text = string.Empty;
            }

            string unencodedText = text;

            string unencodedTextToDIsplay = unencodedText;
            if (isRecipients)
            {
                // Recipients are split at each comma onto separate lines before truncation, so the
                // 50-character limit counts the newline characters too.
                unencodedTextToDIsplay = unencodedTextToDIsplay.Replace(",", "\n");
            }

            // A 60-character subject shows its first 50 characters plus "...", while the title
            // attribute keeps all 60 characters.
            if (unencodedTextToDIsplay.Length > 50)
                unencodedTextToDIsplay = unencodedTextToDIsplay.Substring(0, 50) + "...";


            string unencodedDisplayTextFirstPart = unencodedTextToDIsplay;
            string unencodedDisplayTextSelected = string.Empty;
            string unencodedDisplayTextLastPart = string.Empty;
            if (!string.IsNullOrEmpty(textToHighlight))
            {
                // The search runs case-insensitively on the truncated display text, so a term
                // found only past character 50 is not highlighted. For example, "Invoice March"
                // searched for "march" splits into "Invoice ", "March" and "".
                int indexOfTextToHighlight = unencodedTextToDIsplay.IndexOf(textToHighlight, StringComparison.OrdinalIgnoreCase);
                if (indexOfTextToHighlight >= 0)
                {

                    unencodedDisplayTextFirstPart = unencodedTextToDIsplay.Substring(0, indexOfTextToHighlight);
                    unencodedDisplayTextSelected = unencodedTextToDIsplay.Substring(indexOfTextToHighlight, textToHighlight.Length);
                    unencodedDisplayTextLastPart = unencodedTextToDIsplay.Substring(indexOfTextToHighlight + textToHighlight.Length);

                }
            }

            // Each piece is HTML-encoded separately before being put into the markup. The title
            // uses attribute encoding of the full original text, with its commas kept.
            string titleValue = HttpUtility.HtmlAttributeEncode(unencodedText);
            string displayValueFirstSafePart = HttpUtility.HtmlEncode(unencodedDisplayTextFirstPart);
            string displayValueSelectedSafePart = HttpUtility.HtmlEncode(unencodedDisplayTextSelected);
            string displayValueLastSafePart = HttpUtility.HtmlEncode(unencodedDisplayTextLastPart);

            if (isRecipients)
            {
                // <br/> is inserted after encoding, so the tags survive while the surrounding text
                // stays encoded.
                displayValueFirstSafePart = displayValueFirstSafePart.Replace("\n", "<br/>");
                displayValueSelectedSafePart = displayValueSelectedSafePart.Replace("\n", "<br/>");
                displayValueLastSafePart = displayValueLastSafePart.Replace("\n", "<br/>");

            }

            // Without a match, only the first part is rendered, and it holds the whole display
            // text.
            if (!string.IsNullOrEmpty(unencodedDisplayTextSelected))
            {
                return string.Format("<span title=\"{0}\"><!--BeginDisplay-->{1}<FONT style=\"BACKGROUND-COLOR: yellow\">{2}</FONT>{3}</span>",
                    titleValue, displayValueFirstSafePart, displayValueSelectedSafePart, displayValueLastSafePart);
            }
            else
            {
                return string.Format("<span title=\"{0}\"><!--BeginDisplay-->{1}</span>", titleValue, displayValueFirstSafePart);
            }
        }

        private static string GetFilterString(string sender, string recipient, string subject, string scanResult,
                                       string fromFilterScanDateMils, string toFilterScanDateMils,
                                       string checkedModulesString, int pageSize, int currentPageIndex,
                                       string sortColumn, string sortOrder)
        {
            // Builds the key compared in LoadEmailsLogs. Any input that changes the query result
            // must be included here; otherwise a request differing only in that input would get
            // the cached page.
            return string.Format(@"Sender = {0}; Subject = {1}; Recipient = {2}; ScanResult = {3}; dteFrom = {4}; dteTo = {5}; checkedModulesString = {6} PageSize = {7}; PageIndex = {8}; SortColumn = {9}; SortOrder = {10}",
                                      sender,
                                      subject,
                                      recipient,
                                      scanResult,
                                      fromFilterScanDateMils,
                                      toFilterScanDateMils,
                                      checkedModulesString,
                                      pageSize,
                                      currentPageIndex,
                                      sortColumn,
                                      sortOrder);
        }

        #endregion


        #region Updates
        [WebMethod]
        public static List<DashboardEngineUpdates> LoadAVUpdates()
        {
            // Builds one display row per antivirus engine. The helper's update objects are
            // modified in place before their fields are copied. An exception stops the loop and
            // returns the rows built so far.
            MasterClass.LogDebug("DashboardUpdates::LoadAVUpdates...", _cat);

            List<DashboardEngineUpdates> engineUpdates = new List<DashboardEngineUpdates>();
            MasterClass.SetCultureForCurrentThreads();
            MEStringsProvider stringProvider = new MEStringsProvider();
            stringProvider.BeginInit();
            stringProvider.EndInit();

            try
            {

                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                List<EngineUpdatesObj> updates = remotingHelper.GetVSEngineUpdates();

                foreach (EngineUpdatesObj update in updates)
                {
                    DashboardEngineUpdates engineObj = new DashboardEngineUpdates();

                    // There are three states. A disabled engine gets the error icon with the
                    // NotLicensedDisabled string. An enabled engine that is LICENSED or NONE gets
                    // its own status icon and text. An enabled engine with any other license gets
                    // the error icon with the NotLicensedOutdated string.
                    if (!update.IsEnabled)
                    {
                        update.StatusText = string.Format("<table> <tr> <td style='width:17px;border:none;'> {0} </td> <td style='border:none;'> {1} </td> </tr> </table>",
                            MasterClass.ConvertUpdateStatusConstToIcon(UpdateStatusMessage.ERROR),
                            stringProvider.GetString("NotLicensedDisabled"));
                    }
                    else if (update.IsEnabled && (update.License == LicensingStatus.LICENSED || update.License == LicensingStatus.NONE))
                    {
                        update.StatusText = string.Format("<table> <tr> <td style='width:17px;border:none;'> {0} </td> <td style='border:none;'> {1} </td> </tr> </table>",
                            MasterClass.ConvertUpdateStatusConstToIcon(update.Status),
                            MasterClass.ConvertUpdateStatusConstToString(update.Status, stringProvider));
                    }
                    else
                    {
                        update.StatusText = string.Format("<table> <tr> <td style='width:17px;border:none;'> {0} </td> <td style='border:none;'> {1} </td> </tr> </table>",
                            MasterClass.ConvertUpdateStatusConstToIcon(UpdateStatusMessage.ERROR),
                            stringProvider.GetString("NotLicensedOutdated"));
                    }

                    // A null LastUpdate shows the localized placeholder string instead of a date.
                    // Otherwise ToString formats the date in the current thread culture.
                    if (update.LastUpdate == null)
                    {
                        update.LastUpdateString = stringProvider.GetString("/VirusUpdates_ascx._ctl0:LBL_LastUpdate");
                    }
                    else
                    {
                        update.LastUpdateString = update.LastUpdate.ToString();
                    }

                    update.EngineText = MasterClass.ConvertUpdateEngineToString(update.Engine, stringProvider);

                    engineObj.Status = update.StatusText;
                    engineObj.LastUpdate = update.LastUpdateString;
                    engineObj.Engine = update.EngineText;
                    engineObj.Icon = update.Logo;
                    // IsLicensed is false only for UNKNOWN_LICENSE and EVALUATION, so an engine
                    // with NONE counts as licensed.
                    engineObj.IsLicensed = update.License != LicensingStatus.UNKNOWN_LICENSE && update.License != LicensingStatus.EVALUATION;

                    engineUpdates.Add(engineObj);
                }
            }
            catch (Exception e)
            {
                MasterClass.LogError("Error in LoadAvUpdates() - " + e, _cat);
            }


            MasterClass.LogDebug("DashboardUpdates::LoadAVUpdates...ok", _cat);
            return engineUpdates;
        }

        /// <summary>
        /// Loads anti-spam database update statuses
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public static List<DashboardEngineUpdates> LoadASUpdates()
        {
            // Same row building as LoadAVUpdates, but for anti-spam engines and with a simpler
            // license rule.
            MasterClass.LogDebug("DashboardUpdates::LoadASUpdates...", _cat);
            List<DashboardEngineUpdates> engineUpdates = new List<DashboardEngineUpdates>();

            MasterClass.SetCultureForCurrentThreads();

            MEStringsProvider stringProvider = new MEStringsProvider();
            stringProvider.BeginInit();
            stringProvider.EndInit();

            try
            {
                IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
                List<EngineUpdatesObj> updates = remotingHelper.GetASEngineUpdates();

                LicensingPageObj licensingPageObj = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo();
                              

                foreach (EngineUpdatesObj update in updates)
                {
                    DashboardEngineUpdates engineObj = new DashboardEngineUpdates();
                    // Only EVALUATION gets the NotLicensedDisabled text here. Every other license,
                    // including UNKNOWN_LICENSE, shows the engine's own status.
                    if (update.License == LicensingStatus.EVALUATION)
                    {
                        update.StatusText = string.Format("<table> <tr> <td style='width:17px;border:none;'> {0} </td> <td style='border:none;'> {1} </td> </tr> </table>",
                            MasterClass.ConvertUpdateStatusConstToIcon(UpdateStatusMessage.ERROR),
                            stringProvider.GetString("NotLicensedDisabled"));
                    }
                    else
                    {
                        update.StatusText = string.Format("<table> <tr> <td style='width:17px;border:none;'> {0} </td> <td style='border:none;'> {1} </td> </tr> </table>",
                            MasterClass.ConvertUpdateStatusConstToIcon(update.Status),
                            MasterClass.ConvertUpdateStatusConstToString(update.Status, stringProvider));
                    }

                    if (update.LastUpdate == null)
                    {
                        update.LastUpdateString = stringProvider.GetString("/VirusUpdates_ascx._ctl0:LBL_LastUpdate");
                    }
                    else
                    {
                        update.LastUpdateString = update.LastUpdate.ToString();
                    }

                    update.EngineText = MasterClass.ConvertUpdateEngineToString(update.Engine, stringProvider);

                    engineObj.Status = update.StatusText;
                    engineObj.LastUpdate = update.LastUpdateString;
                    engineObj.Engine = update.EngineText;
                    engineObj.Icon = update.Logo;
                    // The IsLicensed rule is the same as for antivirus engines.
                    engineObj.IsLicensed = update.License != LicensingStatus.UNKNOWN_LICENSE && update.License != LicensingStatus.EVALUATION;
                    engineUpdates.Add(engineObj);
                }
            }
            catch (Exception e)
            {
                MasterClass.LogError("Error in LoadASUpdates() - " + e, _cat);
            }

            MasterClass.LogDebug("DashboardUpdates::LoadASUpdates...ok", _cat);
            return engineUpdates;
        }

        /// <summary>
        /// Triggers anti-virus database update
        /// </summary>
        [WebMethod]
        public static void TriggerAVUpdate()
        {
            // Reads four autoupdate rules in turn and asks the remoting helper to update the
            // component named by each COMPONENTID. There is no try block, so a failing read or
            // update stops the remaining steps and the exception reaches the client call.
            MasterClass.LogDebug("DashboardUpdates::TriggerAVUpdate...", _cat);

            MasterClass.SetCultureForCurrentThreads();
            IRemotingHelper remoting = MasterClass.GetRemotingHelperInstance();
            MEC.ConfigurationServices.ConfigurationService service = MasterClass.GetConfigurationServiceInstance();

            //Mark IsDebug as false as this call is from the configuration
            bool isDebugMode = false;

            //#### VIRUS SCANNERS [AVX scanner]
            string cId = "";

            MEC.ConfigurationServices.IRule rule = service.Read(string.Format("{0}{1}{2}{3}",
                "Rule://",
                "autoupdate",
                "/", "AVX"));

            // Calling ToString() on a missing value throws, which ends the method before any later
            // engine is handled.
            cId = rule.GetValue("COMPONENTID").ToString();

            rule.Close();

            if (!isDebugMode)
            {
                remoting.UpdateComponent(cId);
            }

            //#### AVIRA
            rule = service.Read(string.Format("{0}{1}{2}{3}",
                                "Rule://",
                                "autoupdate",
                                "/",
                                "Avira"));

            cId = rule.GetValue("COMPONENTID").ToString();
            rule.Close();

            if (!isDebugMode)
            {
                remoting.UpdateComponent(cId);
            }


            //#### VIRUS SCANNERS
            rule = service.Read(string.Format("{0}{1}{2}",
                "Rule://",
                "autoupdate",
                "/"));
            cId = Convert.ToString(rule.GetValue("COMPONENTID"));
            rule.Close();

            if (!isDebugMode)
            {
                remoting.UpdateComponent(cId);
            }

            //#### VIRUS SCANNERS [sophos scanner]
            rule = service.Read(string.Format("{0}{1}{2}{3}",
                "Rule://",
                "autoupdate",
                "/",
                "sophos"));
            // The last rule is read in the same way as the first two and fails in the same way on
            // a missing value.
            cId = rule.GetValue("COMPONENTID").ToString();
            rule.Close();

            if (!isDebugMode)
            {
                remoting.UpdateComponent(cId);
            }


            MasterClass.LogDebug("DashboardUpdates::TriggerAVUpdate...ok", _cat);
        }

        /// <summary>
        /// Triggers anti-spam database update
        /// </summary>
        [WebMethod]
        public static void TriggerASUpdate()
        {
            MasterClass.LogDebug("DashboardUpdates::TriggerASUpdate...", _cat);

            MasterClass.SetCultureForCurrentThreads();
            IRemotingHelper remoting = MasterClass.GetRemotingHelperInstance();

            // Three updates are requested in this order. With no exception handling, a failure in
            // one skips the ones after it.
            remoting.UpdateSpamRazer();
            remoting.UpdatePhishing();
            remoting.UpdateBayesian();

            MasterClass.LogDebug("DashboardUpdates::TriggerASUpdate...ok", _cat);
        }
        #endregion


        #region POP2Exchange
        /// <summary>
        /// Loads log from the POP2Exchange log file if any exist (only those generated from the previous day)
        /// </summary>
        [WebMethod]
        public static List<string> LoadP2ELogs()
        {
            MasterClass.LogDebug("DashboardP2E::LoadP2ELogs...", _cat);

            try
            {
                MasterClass.SetCultureForCurrentThreads();
                // The helper's list is returned directly after encoding. A null list becomes an
                // empty one.
                List<string> stringList = MasterClass.GetRemotingHelperInstance().GetPOP2ExchangeLogs();

                MasterClass.LogDebug("DashboardP2E::LoadP2ELogs...ok", _cat);

                if (stringList == null)
                {
                    return new List<string>();
                }

                for (int i = 0; i < stringList.Count; i++)
                {
                    // Each line is HTML-encoded in place, so log text containing markup characters
                    // is shown as text when the client inserts it.
                    stringList[i] = HttpUtility.HtmlEncode(stringList[i]);
                }

                return stringList;

            }
            catch (Exception e)
            {
                MasterClass.LogError("LoadP2ELogs - " + e, _cat);
            }

            MasterClass.LogDebug("DashboardP2E::LoadP2ELogs...returning empty", _cat);

            // Reached only after an exception; every successful path returns earlier.
            return new List<string>();
        }
        #endregion


        #region Events Log Reader

        [WebMethod]
        public static FormatedEventList LoadEventLogs(
                                   string sEcho,
                                   string iColumns,
                                   string sColumns,
                                   string iDisplayStart,
                                   string iDisplayLength,
                                   string mDataProp_0,
                                   string mDataProp_1,
                                   string mDataProp_2,
                                   string mDataProp_3,
                                   string mDataProp_4
                                   )
        {
            MasterClass.LogDebug("DashboardEvents::GetEventLogs...", _cat);

            MasterClass.SetCultureForCurrentThreads();

            FormatedEventList formatedList = new FormatedEventList();
            EventLogs logsList = new EventLogs();

            try
            {
                // Paging works the same way as for email logs: start 50 with length 25 gives index
                // 2 and skips 50 entries. A length of 0 throws and lands in the catch.
                int pageSize = Convert.ToInt32(iDisplayLength);
                int currentPageIndex = Convert.ToInt32(iDisplayStart) / pageSize;

                int iSkip = currentPageIndex * pageSize;

                // The full event list is fetched on every call and paged here in memory. If it is
                // null, reading Count below throws, and the catch logs the error.
                logsList.EventLogConfigs = MasterClass.GetRemotingHelperInstance().GetEventLogs();


                // Both totals come from the full list before it is cut down to one page.
                formatedList.iTotalDisplayRecords = logsList.EventLogConfigs.Count;
                formatedList.iTotalRecords = logsList.EventLogConfigs.Count;
                // sEcho is parsed only after the totals are set. A failure from here on leaves the
                // counts filled and no data set.
                formatedList.sEcho = int.Parse(sEcho);

                logsList.EventLogConfigs = logsList.EventLogConfigs.Skip(iSkip).Take(pageSize).ToList();

                // Creates the shared provider on first use. It is then reused by later calls and
                // is also read by LoadCentralizationStatus.
                if (staticStringsProvider == null)
                {
                    staticStringsProvider = new MEStringsProvider();
                    staticStringsProvider.BeginInit();
                    staticStringsProvider.EndInit();
                }

                formatedList.SetData(logsList, staticStringsProvider);

                MasterClass.LogDebug("DashboardEvents::GetEventLogs... Retrieved Logs", _cat);
            }
            catch (Exception e)
            {
                MasterClass.LogError("DashboardEvents::GetEventLogs - " + e, _cat);
            }
            finally
            {
                // The finally block runs after SetData. It only replaces a null list with an empty
                // one and logs how many records the list holds.
                if (logsList.EventLogConfigs == null)
                {
                    logsList.EventLogConfigs = new List<EventLogConfig>();
                    MasterClass.LogDebug("DashboardEvents::GetEventLogs... Logs are null, returning empty list", _cat);
                }
                else
                    MasterClass.LogDebug(string.Format("DashboardEvents::GetEventLogs... Logs have {0} records", logsList.EventLogConfigs.Count), _cat);
            }

            return formatedList;
        }
        #endregion
    }
}
