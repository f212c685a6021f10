/*
 * Edits and shows the Microsoft 365 Graph sync settings on one configuration tab, and offers two
 * PowerShell scripts as downloads. InitPage reads the settings through the remoting helper into
 * the text boxes and the drop-down, then fills the status labels. SavePage writes the edited
 * values back through the same helper. SavePage records a bad end date and a gateway IP error in
 * two instance fields; the bind methods read those fields when InitPage runs later on the same
 * instance, so the error stays on screen and the user's rejected input is kept. The script buttons
 * store each generated script in session under random tokens and point the page at a download
 * handler URL.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class Ms365Tab : TabPage
    {
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected Literal LtMs365Header;
        protected Literal LtGraphSyncNote;
        protected Literal LtGraphSetupNote;
        protected Literal LtScopeNote;
        protected Literal LtClientSecretEndDateHelp;
        protected Literal LtQuarantineModeHelp;
        protected Literal LtGatewayIpsHelp;
        protected Label LblTenantIdTitle;
        protected Label LblClientIdTitle;
        protected Label LblClientSecretTitle;
        protected Label LblClientSecretEndDateTitle;
        protected Label LblRelayStatusTitle;
        protected Label LblGraphDomainsTitle;
        protected Label LblScopeDomainsTitle;
        protected Label LblEffectiveDomainsTitle;
        protected Label LblLastSyncTitle;
        protected Label LblLastErrorTitle;
        protected Label LblQuarantineModeTitle;
        protected Label LblGatewayIpsTitle;
        protected Label LblRelayStatus;
        protected Label LblGraphDomains;
        protected Label LblScopeDomains;
        protected Label LblEffectiveDomains;
        protected Label LblLastSync;
        protected Label LblLastError;
        protected TextBox TxbTenantId;
        protected TextBox TxbClientId;
        protected TextBox TxbClientSecret;
        protected TextBox TxbClientSecretEndDate;
        protected Label LblClientSecretEndDateStatus;
        protected Button BtnGenerateGraphSetupPowerShell;
        protected Label LblGraphSetupPowerShellPlaceholder;
        protected DropDownList DdlQuarantineMode;
        protected TextBox TxbGatewayIps;
        protected Label LblGatewayIpsStatus;
        protected Button BtnGeneratePowerShell;
        protected Label LblPowerShellPlaceholder;
        protected HtmlGenericControl IfrMs365PsDownload;
        protected Button BtnSyncNow;

        /// <summary>
        /// Shown in the secret box in place of the stored secret. SavePage treats a posted value
        /// equal to this mask as unchanged, so the stored secret is kept unless the user types a
        /// new one.
        /// </summary>
        private const string Mask = "****************";

        /// <summary>
        /// Every string lookup is prefixed with the tab's resource section. For example, T("Title")
        /// looks up "/Ms365_ascx.Title".
        /// </summary>
        private string T(string key)
        {
            return StringsProvider1.GetString("/Ms365_ascx." + key);
        }

        /// <summary>
        /// Builds raw HTML and does not encode the text, because callers pass markup such as
        /// &lt;b&gt;. For example, Pill("ms365-pill-ok", "OK") gives a span with class "ms365-pill
        /// ms365-pill-ok", and a null or empty class leaves only "ms365-pill".
        /// </summary>
        private static string Pill(string cssClass, string text)
        {
            return "<span class='ms365-pill" + (string.IsNullOrEmpty(cssClass) ? string.Empty : " " + cssClass) + "'>" + text + "</span>";
        }

        private string existingSecret;

        /// <summary>
        /// Set by SavePage when the end date text does not parse. While it is true,
        /// BindClientSecretEndDate leaves the user's text in the box and shows an error instead of
        /// the stored date.
        /// </summary>
        private bool secretEndDateInvalid;
        /// <summary>
        /// Null means the gateway IPs passed the check in SavePage. Otherwise it holds the message
        /// shown by BindGatewayIpsStatus, and InitPage then keeps the rejected text in the IP box
        /// instead of reloading the stored value.
        /// </summary>
        private string gatewayIpsSaveError;

        protected override void OnInit(EventArgs e)
        {
            // The Load handler is wired here, before base.OnInit runs, so Page_Load runs on every
            // request.
            InitializeComponent();
            // Fills the drop-down during Init, so its items exist before the posted selection is
            // applied later in the page lifecycle.
            EnsureQuarantineModeItems();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            this.Load += new EventHandler(Page_Load);
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        }

        /// <summary>
        /// Searches depth first. Control.FindControl only looks inside the root's own naming
        /// container, so the recursion is needed to reach controls nested in other naming
        /// containers. Returns null for a null root, an empty id, or no match.
        /// </summary>
        private static System.Web.UI.Control FindControlRecursive(System.Web.UI.Control root, string id)
        {
            if (root == null || string.IsNullOrEmpty(id)) return null;
            var c = root.FindControl(id);
            if (c != null) return c;
            foreach (System.Web.UI.Control child in root.Controls)
            {
                c = FindControlRecursive(child, id);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// Makes the page reopen on this tab after a postback that shows a message or starts a
        /// download. The tab strip and its multi-page keep separate selections, so both are set.
        /// </summary>
        private void EnsureMs365TabSelected()
        {
            try
            {
                var tabStrip = FindControlRecursive(Page, "RadTabStrip1") as RadTabStrip;
                if (tabStrip == null) return;

                // The second argument makes the lookup also search child tabs. If the tab strip or
                // the tab is not found, nothing changes.
                var ms365Tab = tabStrip.Tabs.FindTabByValue("tbMs365", true);
                if (ms365Tab == null) return;

                ms365Tab.Selected = true;
                tabStrip.SelectedIndex = ms365Tab.Index;

                if (tabStrip.MultiPage != null)
                {
                    // The page view is found by its own ID and selected by its position in the
                    // PageViews collection. If it is missing, the tab is selected but the visible
                    // view is not changed.
                    var pageView = tabStrip.MultiPage.FindPageViewByID("Pageview6");
                    if (pageView != null)
                        tabStrip.MultiPage.SelectedIndex = tabStrip.MultiPage.PageViews.IndexOf(pageView);
                }
            }
            catch
            {
                // Inline PowerShell status is still shown even if the tab cannot be activated manually.
            }
        }

        /// <summary>
        /// Writes to the label used by the Exchange script button. The label may be absent, and any
        /// exception is swallowed here.
        /// </summary>
        private void SetPowerShellMessage(string message, bool isError)
        {
            try
            {
                if (LblPowerShellPlaceholder == null) return;
                SetPowerShellMessageOn(LblPowerShellPlaceholder, message, isError);
            }
            catch
            {
                // never let UI messaging break the save flow
            }
        }

        /// <summary>
        /// Same as SetPowerShellMessage but for the Graph app setup script label, and without the
        /// exception guard.
        /// </summary>
        private void SetGraphSetupMessage(string message, bool isError)
        {
            if (LblGraphSetupPowerShellPlaceholder == null) return;
            SetPowerShellMessageOn(LblGraphSetupPowerShellPlaceholder, message, isError);
        }

        /// <summary>
        /// Shared by all three message labels. The text is assigned as is, so callers must encode
        /// any user or exception text before passing it in.
        /// </summary>
        private static void SetPowerShellMessageOn(Label label, string message, bool isError)
        {
            if (label == null) return;

            var text = message ?? string.Empty;
            label.Text = text;
            // A null or blank message hides the label. This is how callers clear an earlier
            // message.
            label.Visible = !string.IsNullOrWhiteSpace(text);
            // Error messages get the error note style. Everything else gets the muted style.
            label.CssClass = isError ? "ms365-ps-msg ms365-note ms365-note-error" : "ms365-ps-msg ms365-muted";
        }

        /// <summary>
        /// Fetches the remoting helper again on every access. No instance is cached on the page.
        /// </summary>
        private IRemotingHelper Remoting { get { return MasterClass.GetRemotingHelperInstance(); } }

        /// <summary>
        /// Adds exactly two items, with values "0" and "1", which SavePage and InitPage cast to the
        /// quarantine mode enum. It returns early when items already exist, so repeated calls from
        /// OnInit, InitPage and the Exchange script button never add duplicates.
        /// </summary>
        private void EnsureQuarantineModeItems()
        {
            try
            {
                if (DdlQuarantineMode == null) return;
                if (DdlQuarantineMode.Items.Count > 0) return;

                DdlQuarantineMode.Items.Add(new ListItem(T("QuarantineModeMailEssentials"), 0.ToString()));
                DdlQuarantineMode.Items.Add(new ListItem(T("QuarantineModeMicrosoft365"), 1.ToString()));
            }
            catch
            {
            }
        }

        private void ApplyLocalizedTexts()
        {
            LtMs365Header.Text = T("Title");
            // The 30 fills the {0} placeholder in the resource text.
            LtGraphSyncNote.Text = string.Format(T("GraphSyncNote"), 30);
            LtGraphSetupNote.Text = T("GraphSetupNote");
            LtScopeNote.Text = T("ScopeNote");

            // This 30 matches the 30-day warning window used in BindClientSecretEndDateStatus.
            LtClientSecretEndDateHelp.Text = string.Format(T("ClientSecretEndDateHelp"), 30);
            LtQuarantineModeHelp.Text = T("QuarantineModeHelp");
            LtGatewayIpsHelp.Text = T("GatewayIpsHelp");

            LblTenantIdTitle.Text = T("TenantId");
            LblClientIdTitle.Text = T("ClientId");
            LblClientSecretTitle.Text = T("ClientSecret");
            LblClientSecretEndDateTitle.Text = T("ClientSecretEndDate");
            LblRelayStatusTitle.Text = T("RelayStatus");
            LblGraphDomainsTitle.Text = T("GraphDomains");
            LblScopeDomainsTitle.Text = T("ScopeDomains");
            LblEffectiveDomainsTitle.Text = T("EffectiveDomains");
            LblLastSyncTitle.Text = T("LastSync");
            LblLastErrorTitle.Text = T("LastError");
            LblQuarantineModeTitle.Text = T("QuarantineMode");
            LblGatewayIpsTitle.Text = T("GatewayIps");

            BtnGenerateGraphSetupPowerShell.Text = T("BtnGraphSetupScript");
            BtnGeneratePowerShell.Text = T("BtnExoScript");
            BtnSyncNow.Text = T("BtnSyncNow");

            TxbGatewayIps.Attributes["placeholder"] = T("GatewayIpsPlaceholder");
            TxbTenantId.Attributes["placeholder"] = "GUID";
            TxbClientId.Attributes["placeholder"] = "GUID";
            TxbClientSecretEndDate.Attributes["placeholder"] = "YYYY-MM-DD";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The container header and footer are built again on every request, including
                // postbacks.
                PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, T("Title"), "~/Img/settings.gif");
                SuffixContainer.Text = MasterClass.getLowContainerHeader();
                ApplyLocalizedTexts();

                // On a postback, the end date pill and gateway IP status are rebuilt from the
                // stored settings, so they reflect what is saved rather than what was posted. When
                // SavePage later calls InitPage on the same request, its own bind calls overwrite
                // these labels.
                if (IsPostBack)
                {
                    var currentSettings = Remoting.GetMs365GraphSettings();
                    BindClientSecretEndDateStatus(currentSettings);
                    BindGatewayIpsStatus(currentSettings);
                }

                // When the secret box holds any text, a startup script puts the mask into the box
                // on the client. A later save then posts the mask back, and SavePage leaves the
                // stored secret unchanged.
                if (!String.IsNullOrWhiteSpace(TxbClientSecret.Text))
                {
                    String script = "<script language=\"javascript\">\r" +
                        "var pwbox = document.getElementById(\"" + TxbClientSecret.ClientID + "\");\r" +
                        "pwbox.value=\"" + Mask + "\";</script>";

                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ms365pwscript", script);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Ms365Tab.Page_Load() - " + ex);
            }
        }

        /// <summary>
        /// Loads the stored settings into the form and refreshes every status label. The postback
        /// flag only controls whether the quarantine mode selection is overwritten. Any failure is
        /// shown HTML-encoded in the last error label instead of being thrown.
        /// </summary>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            try
            {
                var settings = Remoting.GetMs365GraphSettings();
                // When nothing is stored yet, the form is filled from a fresh settings object with
                // a 60-minute sync interval.
                if (settings == null)
                {
                    settings = new Ms365GraphSettings();
                    settings.SyncIntervalMinutes = 60;
                }

                TxbTenantId.Text = settings.TenantId;
                TxbClientId.Text = settings.ClientId;

                if (DdlQuarantineMode != null)
                {
                    EnsureQuarantineModeItems();

                    // On a postback, the user's current selection is kept. On the first load, a
                    // stored mode with no matching item falls back to "1", the second list entry.
                    if (!postback)
                    {
                        var modeValue = ((int)settings.QuarantineMode).ToString();
                        var item = DdlQuarantineMode.Items.FindByValue(modeValue);
                        if (item != null)
                            DdlQuarantineMode.SelectedValue = modeValue;
                        else
                            DdlQuarantineMode.SelectedValue = 1.ToString();
                    }
                }

                // Skipped after a failed gateway IP check in SavePage, so the rejected text stays
                // in the box for correction.
                if (TxbGatewayIps != null && gatewayIpsSaveError == null)
                    TxbGatewayIps.Text = settings.GatewayPublicIPs ?? string.Empty;

                existingSecret = settings.ClientSecret;
                // The real secret is never put into the page. Only the mask is shown, and only
                // when a secret is stored.
                TxbClientSecret.Text = string.IsNullOrWhiteSpace(existingSecret) ? string.Empty : Mask;
                BindClientSecretEndDate(settings);
                BindGatewayIpsStatus(settings);

                BindMs365GraphStatus();

                if (LblPowerShellPlaceholder != null)
                    SetPowerShellMessage(String.Empty, false);
                if (LblGraphSetupPowerShellPlaceholder != null)
                    SetGraphSetupMessage(String.Empty, false);
            }
            catch (Exception ex)
            {
                LblLastError.Text = HttpUtility.HtmlEncode(ex.Message);
            }
        }

        /// <summary>
        /// After an invalid save, the box keeps what the user typed and the error is shown.
        /// Otherwise the box shows the stored date, formatted by the notification policy, and the
        /// status pill is built.
        /// </summary>
        private void BindClientSecretEndDate(Ms365GraphSettings settings)
        {
            if (secretEndDateInvalid)
            {
                LblClientSecretEndDateStatus.CssClass = "ms365-ps-msg ms365-note ms365-note-error";
                LblClientSecretEndDateStatus.Text = T("ClientSecretEndDateInvalid");
                EnsureMs365TabSelected();
                return;
            }

            TxbClientSecretEndDate.Text = Ms365NotificationPolicy.FormatSecretEndDate(settings.ClientSecretEndDateUtc);
            BindClientSecretEndDateStatus(settings);
        }

        /// <summary>
        /// Chooses one of three pills from the stored end date, or clears the label when no date is
        /// stored. For example, with the end 10 days away the warning pill shows the day count from
        /// GetDaysLeft; 45 days away gives the OK pill.
        /// </summary>
        private void BindClientSecretEndDateStatus(Ms365GraphSettings settings)
        {
            LblClientSecretEndDateStatus.CssClass = String.Empty;

            if (settings == null || !settings.ClientSecretEndDateUtc.HasValue)
            {
                LblClientSecretEndDateStatus.Text = String.Empty;
                return;
            }

            var nowUtc = DateTime.UtcNow;
            var endUtc = Ms365NotificationPolicy.AsUtc(settings.ClientSecretEndDateUtc.Value);
            // The comparison is inclusive, so an end time equal to now already counts as expired.
            if (nowUtc >= endUtc)
            {
                LblClientSecretEndDateStatus.Text = Pill("ms365-pill-bad", T("StatusExpired"));
                return;
            }

            // The warning applies from 30 days before the end date until it is reached.
            if (nowUtc >= endUtc.AddDays(-30))
            {
                var daysLeft = Ms365NotificationPolicy.GetDaysLeft(endUtc, nowUtc);
                LblClientSecretEndDateStatus.Text = Pill("ms365-pill-warn", string.Format(T("SecretExpiresInDays"), daysLeft));
            }
            else
            {
                LblClientSecretEndDateStatus.Text = Pill("ms365-pill-ok", T("StatusOk"));
            }
        }

        /// <summary>
        /// A pending save error takes priority over the stored settings. Otherwise the stored mode
        /// and IP list are checked again, so a problem already saved is still reported.
        /// </summary>
        private void BindGatewayIpsStatus(Ms365GraphSettings settings)
        {
            if (LblGatewayIpsStatus == null)
                return;

            var message = gatewayIpsSaveError;
            if (message != null)
            {
                // Adds a note that the mode and IPs were not saved, and moves the page back to
                // this tab.
                message = message + " " + T("GatewayIpsNotSaved");
                EnsureMs365TabSelected();
            }
            else if (settings != null)
            {
                string invalidEntry;
                var status = Ms365GatewayPublicIps.CheckQuarantineSettings(settings.QuarantineMode, settings.GatewayPublicIPs, out invalidEntry);
                message = GetGatewayIpsMessage(status, invalidEntry, settings.QuarantineMode);
            }

            // Any non-null message is shown in error style. A null message hides the label.
            SetPowerShellMessageOn(LblGatewayIpsStatus, message, message != null);
        }

        /// <summary>
        /// Maps a gateway IP check result to display text. A missing IP list picks one of two
        /// resource keys depending on the mode, and an invalid entry is HTML-encoded into the
        /// format text. All other statuses return null, which callers treat as valid.
        /// </summary>
        private string GetGatewayIpsMessage(Ms365GatewayIpsStatus status, string invalidEntry, Ms365QuarantineMode mode)
        {
            switch (status)
            {
                case Ms365GatewayIpsStatus.MailEssentialsRequiredMissing:
                    return T(mode == Ms365QuarantineMode.MailEssentials
                        ? "GatewayIpsRequired"
                        : "GatewayIpsRequiredMicrosoft365");
                case Ms365GatewayIpsStatus.Invalid:
                    return string.Format(T("GatewayIpsInvalid"), HttpUtility.HtmlEncode(invalidEntry));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fills the relay, domain and sync labels from the relay status, the relay configuration
        /// and the last sync state. Any failure replaces the last error label with the encoded
        /// exception message.
        /// </summary>
        private void BindMs365GraphStatus()
        {
            try
            {
                var relayStatus = Remoting.GetSMTPRelayStatus();
                var relayConfig = Remoting.ReadSMTPRelayConfig();
                var syncState = Remoting.GetMs365GraphSyncState();
                var graphDomains = syncState == null ? null : syncState.GraphDomains;
                // The scope domains come from the relay configuration alone. The effective domains
                // combine that configuration with the domains reported by the last Graph sync,
                // which are null when no sync state exists.
                var scopeDomains = SmtpRelayScopeHelper.DeriveMs365ScopeDomainsFromIni(relayConfig);
                var effective = SmtpRelayScopeHelper.ComputeMs365EffectiveDomainsFromIni(relayConfig, graphDomains);

                LblRelayStatus.Text = relayStatus;
                LblGraphDomains.Text = FormatList(graphDomains);

                var scopeText = FormatList(scopeDomains);
                // An empty scope list is shown as a muted "all tenant domains" note instead of a
                // blank value.
                LblScopeDomains.Text = string.IsNullOrWhiteSpace(scopeText)
                    ? "<span class='ms365-muted'>" + T("AllTenantDomains") + "</span>"
                    : scopeText;
                LblEffectiveDomains.Text = FormatList(effective);

                var lastSync = syncState == null ? null : syncState.LastSuccessfulSyncUtc;
                // The "u" format gives the universal sortable form, for example "2024-05-01
                // 08:30:00Z" style output.
                var lastSyncText = (lastSync.HasValue) ? lastSync.Value.ToString("u") : "";
                var lastError = syncState == null ? "" : (syncState.LastError ?? "");
                var lastErrorCode = syncState == null ? "" : (syncState.LastErrorCode ?? "");
                if (!string.IsNullOrWhiteSpace(lastError))
                    lastError = FormatLastError(lastError);
                var okBadge = Pill("ms365-pill-ok", T("StatusOk"));
                var noDataBadge = Pill(null, T("NoData"));

                // The last sync label shows an expired pill or the OK pill plus the timestamp. The
                // notification policy decides whether the sync is stale.
                if (lastSync.HasValue)
                {
                    var isStale = Ms365NotificationPolicy.IsGraphSyncStale(lastSync, DateTime.UtcNow);
                    LblLastSync.Text = (isStale ? Pill("ms365-pill-bad", T("SyncExpired")) : okBadge) + "&nbsp;" + lastSyncText;
                }
                else
                    LblLastSync.Text = noDataBadge;

                // With no error text, the label shows OK if a sync ever succeeded, and otherwise
                // no data. Known error codes each get their own heading. NOT_CONFIGURED uses the
                // neutral pill instead of the bad one, and any other code falls through to the
                // generic issue heading.
                if (string.IsNullOrWhiteSpace(lastError))
                    LblLastError.Text = lastSync.HasValue ? okBadge : noDataBadge;
                else if (lastErrorCode == "AUTH_FAILED")
                    LblLastError.Text = Pill("ms365-pill-bad", "<b>" + T("ErrorAuthentication") + "</b>") + "&nbsp;" + lastError;
                else if (lastErrorCode == "INSUFFICIENT_PERMISSIONS")
                    LblLastError.Text = Pill("ms365-pill-bad", "<b>" + T("ErrorPermissions") + "</b>") + "&nbsp;" + lastError;
                else if (lastErrorCode == "MISSING_CREDENTIALS")
                    LblLastError.Text = Pill("ms365-pill-bad", "<b>" + T("ErrorCredentials") + "</b>") + "&nbsp;" + lastError;
                else if (lastErrorCode == "NOT_CONFIGURED")
                    LblLastError.Text = Pill(null, "<b>" + T("ErrorNotConfigured") + "</b>") + "&nbsp;" + lastError;
                else
                    LblLastError.Text = Pill("ms365-pill-bad", "<b>" + T("ErrorIssue") + "</b>") + "&nbsp;" + lastError;
            }
            catch (Exception ex)
            {
                LblLastError.Text = HttpUtility.HtmlEncode(ex.Message);
            }
        }

        /// <summary>
        /// Splits the stored error into a short message and optional details. The details become an
        /// encoded hover tooltip, so only the short message takes up space in the label.
        /// </summary>
        private static string FormatLastError(string lastError)
        {
            string message, details;
            Ms365GraphSyncErrorText.Split(lastError, out message, out details);

            var encodedMessage = HttpUtility.HtmlEncode(message);
            if (string.IsNullOrEmpty(details))
                return encodedMessage;

            return "<span class='ms365-hint' title=\"" + HttpUtility.HtmlEncode(details) + "\">" + encodedMessage + "</span>";
        }

        /// <summary>
        /// Builds the settings to save from the stored copy plus the form fields and writes them in
        /// one call. Invalid parts are left at their stored values, while valid fields are still
        /// saved. Exceptions are thrown afterwards, so the caller sees the save as failed, and the
        /// two flags tell the next InitPage what to show.
        /// </summary>
        public override object SavePage(object obj)
        {
            try
            {
                // Starting from the stored settings keeps any fields this form does not edit.
                var settings = Remoting.GetMs365GraphSettings() ?? new Ms365GraphSettings();

                // Every save turns the sync on and fixes the interval at 60 minutes, whatever was
                // stored.
                settings.IsEnabled = true;
                settings.SyncIntervalMinutes = 60;
                settings.TenantId = (TxbTenantId.Text ?? String.Empty).Trim();
                settings.ClientId = (TxbClientId.Text ?? String.Empty).Trim();

                // Falls back to the stored mode when the drop-down value is not a number or not a
                // defined enum value.
                var quarantineMode = settings.QuarantineMode;
                if (DdlQuarantineMode != null)
                {
                    int modeValue;
                    if (Int32.TryParse(DdlQuarantineMode.SelectedValue, out modeValue)
                        && Enum.IsDefined(typeof(Ms365QuarantineMode), modeValue))
                    {
                        quarantineMode = (Ms365QuarantineMode)modeValue;
                    }
                }

                // The IP list is checked against the chosen mode before anything is assigned. For
                // example, a mode that needs gateway IPs with an empty list returns the missing
                // status and a message.
                var gatewayPublicIPs = TxbGatewayIps != null ? (TxbGatewayIps.Text ?? String.Empty).Trim() : settings.GatewayPublicIPs;
                string invalidEntry;
                var gatewayIpsStatus = Ms365GatewayPublicIps.CheckQuarantineSettings(quarantineMode, gatewayPublicIPs, out invalidEntry);
                gatewayIpsSaveError = GetGatewayIpsMessage(gatewayIpsStatus, invalidEntry, quarantineMode);
                // On failure, the mode and the IPs are both left at their stored values, so the
                // saved pair always passed the check together.
                if (gatewayIpsSaveError == null)
                {
                    settings.QuarantineMode = quarantineMode;
                    settings.GatewayPublicIPs = gatewayPublicIPs;
                }

                // A blank box or the unchanged mask keeps the stored secret. Only a newly typed
                // value replaces it.
                var secretInput = (TxbClientSecret.Text ?? String.Empty).Trim();
                if (!string.IsNullOrWhiteSpace(secretInput) && secretInput != Mask)
                {
                    settings.ClientSecret = secretInput;
                    existingSecret = secretInput;
                }

                DateTime? secretEndDateUtc;
                // A date that fails to parse keeps the stored end date. The flag is read later by
                // BindClientSecretEndDate.
                secretEndDateInvalid = !Ms365NotificationPolicy.TryParseSecretEndDate(TxbClientSecretEndDate.Text, out secretEndDateUtc);

                if (!secretEndDateInvalid)
                    settings.ClientSecretEndDateUtc = secretEndDateUtc;

                // The settings are written before either exception below, so the valid parts of a
                // partly invalid form are kept.
                Remoting.SetMs365GraphSettings(settings);

                // When both checks fail, the date error is the one thrown. The gateway message is
                // still shown through the field.
                if (secretEndDateInvalid)
                    throw new FormatException("Client secret end date is not a valid date.");

                if (gatewayIpsSaveError != null)
                    throw new InvalidOperationException("Gateway public IPs are missing or not valid for Microsoft 365 quarantine mode; the quarantine mode and gateway public IPs were not saved.");
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Ms365TabSavePage() - " + ex);
                // Logged, then rethrown, so the hosting page can report the failed save.
                throw;
            }
            return obj;
        }

        /// <summary>
        /// Builds the Exchange Online setup script from the current, possibly unsaved, form values
        /// and starts a download. Validation and generation errors are shown in the script message
        /// label instead of being thrown.
        /// </summary>
        protected void BtnGeneratePowerShell_Click(object sender, EventArgs e)
        {
            try
            {
                // Refreshes the status labels first, because this postback does not go through
                // InitPage.
                BindMs365GraphStatus();

                EnsureQuarantineModeItems();
                // The null-conditional operator lets the script still be built with an empty list
                // when the IP box is absent.
                var gatewayPublicIPs = (TxbGatewayIps?.Text ?? String.Empty).Trim();
                // Defaults to mode 1, the same fallback InitPage uses, when the drop-down is
                // absent or its value is not a defined mode.
                var quarantineMode = (Ms365QuarantineMode)1;

                try
                {
                    int modeValue;
                    if (DdlQuarantineMode != null
                        && Int32.TryParse(DdlQuarantineMode.SelectedValue, out modeValue)
                        && Enum.IsDefined(typeof(Ms365QuarantineMode), modeValue))
                    {
                        quarantineMode = (Ms365QuarantineMode)modeValue;
                    }
                }
                catch (Exception parseEx)
                {
                    SetPowerShellMessage(String.Format(T("QuarantineModeParseFailed"), HttpUtility.HtmlEncode(parseEx.Message)), true);
                }

                string invalidEntry;
                // Unlike SavePage, this checks the IP list on its own without the mode. The
                // resulting status still goes through the same message mapping.
                var gatewayCheck = Ms365GatewayPublicIps.Check(gatewayPublicIPs, out invalidEntry);
                var message = GetGatewayIpsMessage(gatewayCheck, invalidEntry, quarantineMode);
                if (message != null)
                {
                    SetPowerShellMessage(message, true);
                    EnsureMs365TabSelected();
                    return;
                }

                string script;
                try
                {
                    // A generation failure is shown HTML-encoded, and no download is started.
                    script = Remoting.GenerateMs365PowerShellScript(gatewayPublicIPs, quarantineMode);
                }
                catch (Exception scriptEx)
                {
                    SetPowerShellMessage(HttpUtility.HtmlEncode(scriptEx.Message), true);
                    EnsureMs365TabSelected();
                    return;
                }

                // The fixed file name is passed to the download, and messages go to the Exchange
                // script label.
                SendPowerShellDownload("LANDETRO-MailEssentials-EXO-Setup.ps1", script);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("BtnGeneratePowerShell_Click() - " + ex);
            }
        }

        /// <summary>
        /// Builds the Graph app registration setup script and starts its download. This does not
        /// depend on any form field.
        /// </summary>
        protected void BtnGenerateGraphSetupPowerShell_Click(object sender, EventArgs e)
        {
            try
            {
                BindMs365GraphStatus();

                string script;
                try
                {
                    // A generation failure is shown in the Graph setup label, and the method
                    // returns before any session data is written.
                    script = Remoting.GenerateMs365GraphAppSetupPowerShellScript();
                }
                catch (Exception scriptEx)
                {
                    SetGraphSetupMessage(scriptEx.Message, true);
                    EnsureMs365TabSelected();
                    return;
                }

                SendPowerShellDownload("LANDETRO-MailEssentials-GraphSync-AppSetup.ps1", script, true);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("BtnGenerateGraphSetupPowerShell_Click() - " + ex);
            }
        }

        /// <summary>
        /// Sends messages to the Exchange script label.
        /// </summary>
        private void SendPowerShellDownload(string fileName, string script)
        {
            SendPowerShellDownload(fileName, script, false);
        }

        /// <summary>
        /// Stores the script twice in session, under two new tokens. One URL goes into the hidden
        /// frame so the download starts by itself. The other, without the once flag, is offered in
        /// a fallback link message. The flag picks which of the two message labels receives the
        /// text.
        /// </summary>
        private void SendPowerShellDownload(string fileName, string script, bool useGraphSetupMessage)
        {
            try
            {
                if (useGraphSetupMessage)
                    SetGraphSetupMessage(String.Empty, false);
                else
                    SetPowerShellMessage(String.Empty, false);

                var httpContext = HttpContext.Current;
                // Without a session, nothing can be stored, so the user gets a message instead of
                // a download.
                var session = httpContext == null ? null : httpContext.Session;

                if (session == null)
                {
                    if (useGraphSetupMessage)
                        SetGraphSetupMessage(T("DownloadNoSession"), true);
                    else
                        SetPowerShellMessage(T("DownloadNoSession"), true);
                    EnsureMs365TabSelected();
                    return;
                }

                // The "N" format gives 32 hex digits with no separators, so each token can go into
                // the query string unescaped.
                var tokenOnce = Guid.NewGuid().ToString("N");
                var tokenStable = Guid.NewGuid().ToString("N");

                var scriptKeyOnce = "Ms365PsDownload:" + tokenOnce;
                var nameKeyOnce = "Ms365PsDownloadName:" + tokenOnce;
                var scriptKeyStable = "Ms365PsDownload:" + tokenStable;
                var nameKeyStable = "Ms365PsDownloadName:" + tokenStable;

                // A blank file name becomes "setup.ps1", and a null script is stored as an empty
                // string.
                var safeName = string.IsNullOrWhiteSpace(fileName) ? "setup.ps1" : fileName;

                var scriptText = script ?? string.Empty;
                session[scriptKeyOnce] = scriptText;
                session[nameKeyOnce] = safeName;
                session[scriptKeyStable] = scriptText;
                session[nameKeyStable] = safeName;

                var onceUrl = "Ms365PowerShellDownload.ashx?t=" + tokenOnce + "&once=1";
                var onceResolved = Page != null ? Page.ResolveUrl(onceUrl) : onceUrl;

                var stableUrl = "Ms365PowerShellDownload.ashx?t=" + tokenStable;
                var stableResolved = Page != null ? Page.ResolveUrl(stableUrl) : stableUrl;

                // Setting the hidden frame's source makes the browser request the once URL when
                // the page renders.
                if (IfrMs365PsDownload != null)
                    IfrMs365PsDownload.Attributes["src"] = onceResolved;

                // The stable URL is attribute-encoded before it is put into the resource link
                // template.
                var linkText = string.Format(T("DownloadFallback"), HttpUtility.HtmlAttributeEncode(stableResolved));

                if (useGraphSetupMessage)
                    SetGraphSetupMessage(linkText, false);
                else
                    SetPowerShellMessage(linkText, false);
                EnsureMs365TabSelected();
            }
            catch (Exception ex)
            {
                MasterClass.LogError("SendPowerShellDownload() - " + ex);
            }
        }

        /// <summary>
        /// Asks the service for an immediate sync, then reloads the form. A failed request is only
        /// logged, and the page still refreshes.
        /// </summary>
        protected void BtnSyncNow_Click(object sender, EventArgs e)
        {
            try
            {
                Remoting.RequestMs365GraphSyncNow();
            }
            catch (Exception ex)
            {
                MasterClass.LogError("BtnSyncNow_Click() - " + ex);
            }

            // Passing postback as true keeps the user's quarantine mode selection. The tenant,
            // client and IP boxes are still reloaded from the stored settings, so unsaved edits
            // there are replaced.
            InitPage("", null, true);
            EnsureMs365TabSelected();
        }

        /// <summary>
        /// Drops blank entries, trims the others and joins them with a comma and a space. For
        /// example, [" a.com", "", "b.com"] gives "a.com, b.com", and null gives an empty string.
        /// </summary>
        private static string FormatList(IEnumerable<string> values)
        {
            if (values == null)
                return "";

            var list = values.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v.Trim()).ToList();
            return string.Join(", ", list);
        }
    }
}
