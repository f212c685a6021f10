/*
 * Runs the blocklist tab of a configuration page, which lists global blocklist entries in a paged
 * grid. It also lets the user turn the list on or off, add an entry, search, remove checked rows,
 * and import a txt or xml file that is processed in the background. InitPage and Bind read one
 * page of rows from the global blacklist database, bind it to the grid, and cache the same rows in
 * session so BtnRemoveClick can map checked rows back to entry objects. A select-all flag kept in
 * ViewState is applied by Bind, ToggleSelectedState and the item data-bound handler. A timer polls
 * import status, and a redirect carrying the processed count lets the next first-time load report
 * the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.GBL;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ControlLists;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public partial class BlocklistGeneral : TabPage
    {
        /// <summary>
        /// Filled lazily from MasterClass.GetRemotingHelperInstance by whichever handler needs it
        /// first; as a plain instance field it starts null on every request.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        /// <summary>
        /// Receives header markup from MasterClass in Page_Load; SuffixContainer receives the
        /// matching footer.
        /// </summary>
        protected Label PrefixContainer;

        /// <summary>
        /// Loaded from BlocklistObj.IsEnabled in InitPage and written back in SavePage; the client
        /// script setGeneralEnabled reads its checked and disabled states.
        /// </summary>
        protected CheckBox chkBlocklistEnabled;
        protected Label lblBlocklistEntryHeader;
        protected Label lblEmailDomainTitle;
        protected TextBox txtDomain;
        protected Label lblEmailTypeTitle;
        /// <summary>
        /// Its item values are fixed strings that Page_Load looks up to set localized text; the
        /// selected value is turned into an EmailType by EmailListUtility.ParseEmailType.
        /// </summary>
        protected DropDownList dllEmailType;
        protected Label lblDescriptionTitle;
        protected TextBox txtDescription;
        /// <summary>
        /// Shows the result of an add; Page_Load clears it on every request.
        /// </summary>
        protected Label lblBlockListGeneralAddError;

        protected Button btnAddDomain;

        protected Label lblBlocklistHeader;
        protected Label lblSearch;
        protected TextBox txtSearch;
        protected Button btnSearch;

        /// <summary>
        /// Uses custom paging: DataSource holds only the current page, while VirtualItemCount holds
        /// the total match count so the pager can show every page. BtnRemoveClick reads the "Email"
        /// and "EmailType" cells.
        /// </summary>
        protected RadGrid grdRules;
        /// <summary>
        /// Shows the result of a remove; Page_Load clears it on every request.
        /// </summary>
        protected Label LbBlockListRemove;
        protected Button btnRemove;
        protected Button btnExport;

        protected Label lbDescEmailUpload;
        /// <summary>
        /// Only files whose names end in "txt" or "xml" (any case) are sent on for import.
        /// </summary>
        protected FileUpload FuBlocklist;
        /// <summary>
        /// Import status text, set to red in Page_Load.
        /// </summary>
        protected Label LbBlockListImport;
        protected Button btnImport;
        protected Label LbImportNote;

        protected Label lbLegend;
        protected Label lblEmail;
        protected Label lblMIME;
        protected Label lblSMTP;
        protected Label lblSender;
        protected Label lblRecipient;

        protected Label SuffixContainer;

        /// <summary>
        /// Enabled only while an import is in progress; each tick polls the import status.
        /// </summary>
        protected System.Web.UI.Timer TmrUploadStatus;
        /// <summary>
        /// Source of every localized string here; OnInit prepares it before Page_Load reads from
        /// it.
        /// </summary>
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs on every request, including Ajax postbacks. It relabels controls, registers the
        /// client script and Ajax wiring, and clears the message labels. Only on a first
        /// (non-postback) load does it report the background import status.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:Header"), "~/Img/blocklist.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // FindByValue returns null when no item has the value, so the markup must contain
            // items with exactly these six values or setting Text throws.
            dllEmailType.Items.FindByValue("Check recipient").Text = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllCheckRecipient");
            dllEmailType.Items.FindByValue("Check sender").Text = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllCheckSender");
            dllEmailType.Items.FindByValue("Check MIME recipient only").Text = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllMimeRecipient");
            dllEmailType.Items.FindByValue("Check MIME sender only").Text = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllMimeSender");
            dllEmailType.Items.FindByValue("Check SMTP recipient only").Text = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllSmtpRecipient");
            dllEmailType.Items.FindByValue("Check SMTP sender only").Text = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllSmtpSender");

            // Embeds each server control's ClientID, so the script finds the rendered elements
            // whatever prefix naming containers add. setGeneralEnabled follows the checked state
            // of the enable checkbox while that checkbox is usable, and turns every input off when
            // it is disabled. validateDomain accepts text of at least two characters that starts
            // and ends with a letter or digit and has only word characters, dots or hyphens
            // between: "a.com" passes, while "-a.com" and "a" fail and show the localized alert.
            var scriptBlock =
                "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                "function setGeneralEnabled()\r\n" +
                "{\r\n" +
                "	var iswhitelistchk = document.getElementById(\"" + chkBlocklistEnabled.ClientID + "\"); \r\n" +
                "	var grdRules = document.getElementById(\"" + grdRules.ClientID + "\"); \r\n" +
                "	var txtDomain = document.getElementById(\"" + txtDomain.ClientID + "\"); \r\n" +
                "	var txtDescription = document.getElementById(\"" + txtDescription.ClientID + "\"); \r\n" +
                "	var dllEmailType = document.getElementById(\"" + dllEmailType.ClientID + "\"); \r\n" +
                "	var btnAddDomain = document.getElementById(\"" + btnAddDomain.ClientID + "\"); \r\n" +
                "	var txtSearch = document.getElementById(\"" + txtSearch.ClientID + "\"); \r\n" +
                "	var btnSearch = document.getElementById(\"" + btnSearch.ClientID + "\"); \r\n" +
                "	var btnRemove = document.getElementById(\"" + btnRemove.ClientID + "\"); \r\n" +
                "	var btnExport = document.getElementById(\"" + btnExport.ClientID + "\"); \r\n" +
                "	var TxtBlockListImport = document.getElementById(\"" + FuBlocklist.ClientID + "\"); \r\n" +
                "	var btnImport = document.getElementById(\"" + btnImport.ClientID + "\"); \r\n" +
                "	var btnSearch = document.getElementById(\"" + btnSearch.ClientID + "\"); \r\n" +
                "	var btnSearch = document.getElementById(\"" + btnSearch.ClientID + "\"); \r\n" +
                "	var btnSearch = document.getElementById(\"" + btnSearch.ClientID + "\"); \r\n" +
                "	var btnSearch = document.getElementById(\"" + btnSearch.ClientID + "\"); \r\n" +
                "	var whitelistentrytbl = document.getElementById(\"tblBlocklistEntry\"); \r\n" +
                "	var whitelisttbl = document.getElementById(\"tblBlocklist\"); \r\n" +
                "	var whitelisttblLegend = document.getElementById(\"tblBlockListLegend\"); \r\n" +
                "  if(!iswhitelistchk.disabled){\r\n" +
                "      EnableDisableControl(txtDomain, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(txtDescription, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(dllEmailType, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(btnAddDomain, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(txtSearch, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(btnSearch, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(btnRemove, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(btnExport, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(TxtBlockListImport, iswhitelistchk.checked); \r\n" +
                "      EnableDisableControl(btnImport, iswhitelistchk.checked); \r\n" +
                "      EnableDisableChildren(grdRules, iswhitelistchk.checked); \r\n" +
                "  }\r\n" +
                "  else {\r\n" +
                "      EnableDisableControl(txtDomain, false); \r\n" +
                "      EnableDisableControl(txtDescription, false); \r\n" +
                "      EnableDisableControl(dllEmailType, false); \r\n" +
                "      EnableDisableControl(btnAddDomain, false); \r\n" +
                "      EnableDisableControl(txtSearch, false); \r\n" +
                "      EnableDisableControl(btnSearch, false); \r\n" +
                "      EnableDisableControl(btnRemove, false); \r\n" +
                "      EnableDisableControl(btnExport, false); \r\n" +
                "      EnableDisableControl(TxtBlockListImport, false); \r\n" +
                "      EnableDisableControl(btnImport, false); \r\n" +
                "      EnableDisableChildren(grdRules, false); \r\n" +
                "  }\r\n" +
                "}\r\n" +
                "function validateDomain() \r\n" +
                "{ \r\n" +
                "	var domaintxt = document.getElementById(\"" + txtDomain.ClientID + "\"); \r\n" +
                "	var domainregex = /^[A-Za-z0-9][\\w\\.-]*[0-9A-Za-z]$/; \r\n" +
                "	if (domainregex.test(domaintxt.value)==true)\r\n" +
                "	{ \r\n" +
                "		return true; \r\n" +
                "	} \r\n" +
                "	else \r\n" +
                "	{ \r\n" +
                "		alert('" + StringsProvider1.GetString("domainInvalid") + "'); \r\n" +
                "		return false; \r\n" +
                "	} \r\n" +
                "} \r\n" +
                "</script>";
            // ClientScriptManager ignores a second registration with the same type and key, so the
            // block is emitted once per page even though Page_Load runs on each request.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "script", scriptBlock);

            // Both lookups search the whole control tree by ID. If the page lacks a control with
            // ID "radAjaxManager", or the grid lacks one with ID "chkHeader", the result is null
            // and the ID reads below throw.
            var manager = (RadAjaxManager) FindControlManually(Page, "radAjaxManager");
            var chkHeader = (CheckBox) FindControlManually(grdRules, "chkHeader");
            var updatedBlocklistControl = new AjaxUpdatedControl(grdRules.ID, "");
            var updatedBlocklistGeneralAddErrorControl = new AjaxUpdatedControl(lblBlockListGeneralAddError.ID, "");
            var updatedDomainControl = new AjaxUpdatedControl(txtDomain.ID, "");
            var updatedDescriptionControl = new AjaxUpdatedControl(txtDescription.ID, "");
            var updatedBlocklistImportControl = new AjaxUpdatedControl(LbBlockListImport.ID, "");
            var updatedBlocklistRemoveControl = new AjaxUpdatedControl(LbBlockListRemove.ID, "");

            // Each setting names a control that starts an Ajax request; its UpdatedControls are
            // the parts re-rendered in the response. The header checkbox, grid, manager and search
            // button refresh only the grid. Add also refreshes its error label and the two text
            // boxes, so clearing them shows. Remove refreshes its label, and the timer refreshes
            // only the import label.
            var chkHeaderSetting = new AjaxSetting(chkHeader.ID);
            var grdRulesSetting = new AjaxSetting(grdRules.ID);
            var radAjaxManagerSetting = new AjaxSetting(manager.ID);
            var btnAddDomainSetting = new AjaxSetting(btnAddDomain.ID);
            var btnRemoveSetting = new AjaxSetting(btnRemove.ID);
            var btnSearchSetting = new AjaxSetting(btnSearch.ID);
            var tmrUploadStatusSetting = new AjaxSetting(TmrUploadStatus.ID);

            chkHeaderSetting.UpdatedControls.Add(updatedBlocklistControl);
            grdRulesSetting.UpdatedControls.Add(updatedBlocklistControl);
            radAjaxManagerSetting.UpdatedControls.Add(updatedBlocklistControl);
            btnAddDomainSetting.UpdatedControls.Add(updatedBlocklistControl);
            btnAddDomainSetting.UpdatedControls.Add(updatedBlocklistGeneralAddErrorControl);
            btnAddDomainSetting.UpdatedControls.Add(updatedDomainControl);
            btnAddDomainSetting.UpdatedControls.Add(updatedDescriptionControl);
            btnRemoveSetting.UpdatedControls.Add(updatedBlocklistControl);
            btnRemoveSetting.UpdatedControls.Add(updatedBlocklistRemoveControl);
            btnSearchSetting.UpdatedControls.Add(updatedBlocklistControl);
            tmrUploadStatusSetting.UpdatedControls.Add(updatedBlocklistImportControl);

            // The settings are built per request, so they are added again on every load, Ajax
            // calls included.
            manager.AjaxSettings.Add(chkHeaderSetting);
            manager.AjaxSettings.Add(grdRulesSetting);
            manager.AjaxSettings.Add(radAjaxManagerSetting);
            manager.AjaxSettings.Add(btnAddDomainSetting);
            manager.AjaxSettings.Add(btnRemoveSetting);
            manager.AjaxSettings.Add(btnSearchSetting);
            manager.AjaxSettings.Add(tmrUploadStatusSetting);

            // Control event handlers run after Load, so clearing here keeps messages from earlier
            // requests out while still letting this request's handler set fresh text.
            lblBlockListGeneralAddError.Text = "";
            LbBlockListRemove.Text = "";
            LbBlockListImport.Text = "";
            LbBlockListImport.ForeColor = Color.Red;

            // First load only. InProgress locks the editing controls and starts polling. Error and
            // Complete show the processed count stored with the status. NotStarted shows the count
            // passed back in the "import" query value by TmrUploadStatus_Tick's redirect. Any
            // other status shows nothing.
            if (!IsPostBack) {
                if (_remotingHelper == null)
                {
                    _remotingHelper = MasterClass.GetRemotingHelperInstance();
                }
                ImportStatusObj status = _remotingHelper.GetImportStatus(ItemInProgress.Blocklist);

                // Polling is off by default; only the InProgress case turns it back on.
                TmrUploadStatus.Enabled = false;
                switch (status.CurrentStatus)
                {
                    case ImportStatus.InProgress:
                        grdRules.Enabled = false;
                        btnAddDomain.Enabled = false;
                        btnExport.Enabled = false;
                        btnImport.Enabled = false;
                        txtSearch.Enabled = false;
                        btnSearch.Enabled = false;
                        txtDomain.Enabled = false;
                        btnRemove.Enabled = false;
                        TmrUploadStatus.Enabled = true;
                        LbBlockListImport.Text = StringsProvider1.GetString("importBackground");
                        break;
                    case ImportStatus.Error:
                        LbBlockListImport.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                        break;
                    case ImportStatus.Complete:
                        LbBlockListImport.Text = string.Format(StringsProvider1.GetString("LastImportComplete"), status.ProcessedItems);
                        break;
                    case ImportStatus.NotStarted:
                        if (Request.QueryString["import"] != null)
                        {
                            // The count comes from the query string and is shown as label text, so
                            // it is HTML-encoded first.
                            LbBlockListImport.Text = string.Format(StringsProvider1.GetString("LastImportComplete"), HttpUtility.HtmlEncode(Request.QueryString["import"]));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the checkbox from the passed BlocklistObj and loads the first page of entries with
        /// no search filter. It sets the grid's total from the out count and binds.
        /// WrapGlobalBlocklist runs twice on the same rows, so the grid and the session cache get
        /// two separate lists.
        /// </summary>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            // SQL Server Compact refuses to run inside ASP.NET unless this AppDomain flag is set,
            // so it is set before the database is opened. The flag stays set for the AppDomain, so
            // later Bind calls also see it.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            var blocklistInfo = (BlocklistObj)obj;
            chkBlocklistEnabled.Checked = blocklistInfo.IsEnabled;
            CGBL_DBHandler gblDb = new CDBFactory(SetupType.GatewayAntispam).GetGlobalBlacklistDB();
            // The trailing backslash makes the result a folder path, e.g. product folder "P" gives
            // "P\Data\".
            string strDBPath = System.IO.Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");
            TmrUploadStatus.Enabled = false;

            gblDb.Init(strDBPath);

            int iItemsFound = 0;
            // The database call counts pages from 1, unlike the grid's zero-based
            // CurrentPageIndex; Bind adds 1 for the same reason.
            var globalBlocklist = gblDb.GetGlobalBlacklist(string.Empty, 1, grdRules.PageSize, out iItemsFound);
            grdRules.VirtualItemCount = iItemsFound;
            grdRules.DataSource = WrapGlobalBlocklist(globalBlocklist);
            SaveCurrentBlocklistPage(WrapGlobalBlocklist(globalBlocklist));
            grdRules.DataBind();
        }

        /// <summary>
        /// Copies the enabled flag into the object and returns it. It also drops the select-all
        /// flag, so later binds no longer force rows or the header checkbox to a stored value.
        /// </summary>
        public override object SavePage(object obj)
        {
            var blocklistInfo = (BlocklistObj)obj;
            blocklistInfo.IsEnabled = chkBlocklistEnabled.Checked;

            if (ViewState["blocklist_TopCheckBox"] != null)
            {
                ViewState.Remove("blocklist_TopCheckBox");
            }

            return blocklistInfo;
        }

        /// <summary>
        /// For data rows, a stored select-all value of true ticks the row's "chkIsEnabled"
        /// checkbox, which BtnRemoveClick reads as the removal mark; false leaves the row as bound.
        /// For the header row, the header checkbox shows the stored value, or false when none is
        /// stored. Exceptions are logged and swallowed, so binding goes on with the next row.
        /// </summary>
        protected void GrdRulesItemDataBound(object sender, GridItemEventArgs e)
        {
            try {
                if (e.Item.GetType() != typeof (GridHeaderItem))
                {
                    var item = e.Item as GridDataItem;
                    if (item != null)
                    {
                        var chkEnabled = (CheckBox) FindControl(item, "chkIsEnabled");
                        if (ViewState["blocklist_TopCheckBox"] != null && ((bool) ViewState["blocklist_TopCheckBox"]))
                        {
                            chkEnabled.Checked = (bool) ViewState["blocklist_TopCheckBox"];
                        }

                        // The cell Text still holds the bound EmailType value, which GetImage
                        // receives together with the row index to build the icon added to the
                        // cell.
                        item["EmailType"].Controls.Add(ListGeneralHelper.GetImage(item["EmailType"].Text,
                                                       e.Item.RowIndex));
                    }
                }
                else
                {
                    if (ViewState["blocklist_TopCheckBox"] != null)
                    {
                        var chkHeader = (CheckBox) FindControl(e.Item, "chkHeader");
                        chkHeader.Checked = (bool) ViewState["blocklist_TopCheckBox"];
                    }
                }

                if (ViewState["blocklist_TopCheckBox"] == null && e.Item.GetType() == typeof (GridHeaderItem))
                {
                    var chkHeader = (CheckBox) FindControl(e.Item, "chkHeader");
                    chkHeader.Checked = false;
                }
            }
            catch (Exception ex) {
                MasterClass.LogError("blocklist grdRulesItemDataBound: " + ex);
            }
        }

        /// <summary>
        /// Each checked row is matched against the session-cached page by Email text and by
        /// EmailType name (EmailType.ToString() must equal the cell text). Rows with no match are
        /// skipped. The matches are removed in one call, and AntiSpamWriteRefresh is called only
        /// when something was removed.
        /// </summary>
        protected void BtnRemoveClick(object sender, EventArgs e)
        {
            try
            {
                var domains = new List<WhitelistBlocklistDomainObj>();
                List<WhitelistBlocklistDomainObj> allblockedDomains = GetCurrentBlocklistPage();

                foreach (GridDataItem i in grdRules.Items)
                {
                    var chkRemove = (CheckBox) FindControl(i, "chkIsEnabled");
                    if (chkRemove != null && chkRemove.Checked)
                    {
                        string domain = i["Email"].Text;
                        string emailType = i["EmailType"].Text;
                        int index = allblockedDomains.FindIndex(wbD => wbD.Email == domain && wbD.EmailType.ToString() == emailType);
                        if (index >= 0)
                        {
                            domains.Add(allblockedDomains[index]);
                        }
                    }
                }

                // An empty selection, or an empty cache after the session was lost, leaves the
                // database untouched and only shows "noItemsSelected".
                if (domains.Count > 0)
                {
                    var utility = new EmailListUtility();
                    utility.RemoveEmailOrDomainFromList(domains, false);
                    LbBlockListRemove.Text = StringsProvider1.GetString("allItemsRemovedFromDB");
                    if (_remotingHelper == null)
                    {
                        _remotingHelper = MasterClass.GetRemotingHelperInstance();
                    }
                    _remotingHelper.AntiSpamWriteRefresh();
                }
                else
                {
                    LbBlockListRemove.Text = StringsProvider1.GetString("noItemsSelected");
                }
            }
            catch(Exception ex)
            {
                // Failures are logged at debug level and reported as a generic error; the rebind
                // below still runs.
                MasterClass.LogDebug("Error: BlockList BtnRemoveClick: " + ex);
                LbBlockListRemove.Text = StringsProvider1.GetString("unknownError");
            }
            // Always returns to the first page, which is read fresh from the database with the
            // current search text.
            Bind(0);
        }

        /// <summary>
        /// The search text is read inside Bind. The grid goes back to page 0 because the number of
        /// matches, and so the number of pages, may change.
        /// </summary>
        protected void BtnSearchClick(object sender, EventArgs e)
        {
            Bind(0);
        }

        /// <summary>
        /// Refuses to start while the previous import is still running. Otherwise it copies the
        /// uploaded file into memory in 16 KB chunks and picks "txt" or "xml" from the file-name
        /// suffix (e.g. "List.XML" gives "xml"). It hands the bytes to ImportBlockList and starts
        /// the timer that reports progress.
        /// </summary>
        protected void BtnImportClick(object sender, EventArgs e)
        {
            if (_remotingHelper == null)
            {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
            }
            if (_remotingHelper.GetImportStatus(ItemInProgress.Blocklist).CurrentStatus == ImportStatus.InProgress)
            {
                LbBlockListImport.Text = StringsProvider1.GetString("importAlreadyInProgress");
                return;
            }
            LbBlockListImport.Text = "";
            try
            {
                if (FuBlocklist.HasFile)
                {
                    if (FuBlocklist.FileName.ToLowerInvariant().EndsWith("txt") || FuBlocklist.FileName.ToLowerInvariant().EndsWith("xml"))
                    {
                        // Rewinds the upload stream so the copy starts from its first byte even if
                        // it was read before.
                        FuBlocklist.PostedFile.InputStream.Position = 0;
                        using (var memoryStream = new System.IO.MemoryStream())
                        {
                            var fileBuffer = new byte[16384];
                            int bytesread;
                            while ((bytesread = FuBlocklist.PostedFile.InputStream.Read(fileBuffer, 0, fileBuffer.Length)) > 0)
                            {
                                memoryStream.Write(fileBuffer, 0, bytesread);
                            }
                            memoryStream.Position = 0;
                            string extension = string.Empty;
                            if (FuBlocklist.FileName.ToLowerInvariant().EndsWith("txt"))
                            {
                                extension = "txt";
                            }
                            if (FuBlocklist.FileName.ToLowerInvariant().EndsWith("xml"))
                            {
                                extension = "xml";
                            }
                            MasterClass.GetRemotingHelperInstance().ImportBlockList(memoryStream.ToArray(), extension);
                        }
                        // Reached only after the file was handed over; the import then runs in the
                        // background and TmrUploadStatus_Tick reports its outcome.
                        TmrUploadStatus.Enabled = true;
                    }
                    else
                    {
                        LbBlockListImport.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    LbBlockListImport.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: BlocklistGeneral BtnImportClick " + ex);
                LbBlockListImport.Text = StringsProvider1.GetString("unknownError");
            }
            Bind(0);
        }

        /// <summary>
        /// If the status call throws, the error is logged and a new ImportStatusObj is used
        /// instead. The timer is turned off first, and only InProgress turns it back on, so polling
        /// stops at any other result.
        /// </summary>
        protected void TmrUploadStatus_Tick(object sender, EventArgs e)
        {
            ImportStatusObj status;
            try
            {
                if (_remotingHelper == null)
                {
                    _remotingHelper = MasterClass.GetRemotingHelperInstance();
                }
                status = _remotingHelper.GetImportStatus(ItemInProgress.Blocklist);
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" getting import status: " + ex);
                status = new ImportStatusObj();
            }

            TmrUploadStatus.Enabled = false;
            switch (status.CurrentStatus)
            {
                case ImportStatus.InProgress:
                    LbBlockListImport.Text = StringsProvider1.GetString("importBackground");
                    TmrUploadStatus.Enabled = true;
                    break;
                case ImportStatus.Error:
                    LbBlockListImport.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                    break;
                case ImportStatus.Complete:
                    // Complete reloads the page with the processed count in "import", so the
                    // first-load branch of Page_Load reports the result. Without an "import"
                    // value, the parameter is appended with "&" or "?": "/c.aspx" becomes
                    // "/c.aspx?import=120", and "/c.aspx?tab=3" becomes
                    // "/c.aspx?tab=3&import=120".
                    if (Request.QueryString["import"] == null)
                    {
                        Response.Redirect(Request.RawUrl + (Request.RawUrl.Contains("?") ? "&" : "?") + "import=" + status.ProcessedItems);
                    }
                    else
                    {
                        // Here "import" is present, so the URL has a "?" and IndexOf is never -1.
                        // The whole query is cut and only the new count is kept:
                        // "/c.aspx?tab=3&import=50" becomes "/c.aspx?import=120".
                        Response.Redirect(Request.RawUrl.Remove(Request.RawUrl.IndexOf("?")) + "?import=" + status.ProcessedItems);
                    }
                    break;
                case ImportStatus.Invalid:
                    LbBlockListImport.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    break;
                case ImportStatus.FileNotFound:
                    LbBlockListImport.Text = StringsProvider1.GetString("ImportFileNotFound");
                    break;
            }
        }

        /// <summary>
        /// The trimmed domain is written back to the text box before use. Each known failure sets
        /// its own message, rebinds the current page and returns, keeping the inputs for
        /// correction. Success clears the inputs and rebinds. The outer catch only logs, so a
        /// failure outside the inner try, such as in ParseEmailType or a rebind, shows no message.
        /// </summary>
        protected void BtnAddDomainClick(object sender, EventArgs e)
        {
            try
            {
                lblBlockListGeneralAddError.Text = "";
                txtDomain.Text = txtDomain.Text.Trim();
                string domain = txtDomain.Text;
                string description = txtDescription.Text;
                EmailType emailType = EmailListUtility.ParseEmailType(dllEmailType.SelectedValue);

                try
                {
                    var utility = new EmailListUtility();
                    utility.AddEmailOrDomainToList(domain, description, emailType, false);
                }
                catch (EmailOrDomainInvalidException exdi)
                {
                    MasterClass.LogError(exdi.Message);
                    lblBlockListGeneralAddError.Text = StringsProvider1.GetString("domainInvalid");
                    Bind(grdRules.CurrentPageIndex);
                    return;
                }
                catch (EmailNotLocalDomainException endl)
                {
                    MasterClass.LogError(endl.Message);
                    lblBlockListGeneralAddError.Text = StringsProvider1.GetString("/Pwlbl_EmailNotLocalDomain");
                    Bind(grdRules.CurrentPageIndex);
                    return;
                }
                catch (Exception exp)
                {
                    MasterClass.LogError(exp.Message);
                    lblBlockListGeneralAddError.Text = StringsProvider1.GetString("unknownError");
                    Bind(grdRules.CurrentPageIndex);
                    return;
                }
                lblBlockListGeneralAddError.Text = StringsProvider1.GetString("savedToDatabase");
                txtDescription.Text = "";
                txtDomain.Text = "";
                // Resets the type to the second item of the list as declared in the markup.
                dllEmailType.SelectedIndex = 1;
                Bind(grdRules.CurrentPageIndex);
            }
            catch (Exception ex) {
                MasterClass.LogError("BtnAddDomainClick : " + ex);
            }
        }

        /// <summary>
        /// Runs after each bind and relabels the columns at positions 2 and 3, so it depends on the
        /// column order in the grid markup.
        /// </summary>
        protected void grdRules_DataBound(object sender, EventArgs e)
        {
            grdRules.MasterTableView.Columns[2].HeaderText = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:BlocklistGridEmailHeader");
            grdRules.MasterTableView.Columns[3].HeaderText = StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:BlocklistGridDescriptionHeader");
        }

        /// <summary>
        /// Binds the Datagrid according to the filter
        /// </summary>
        /// <param name="page"></param>
        private void Bind(int page)
        {
            // Takes a zero-based grid index and asks the database for page + 1. For example, page
            // 2 with PageSize 10 requests database page 3, filtered by the search text.
            grdRules.CurrentPageIndex = page;
            if (_remotingHelper == null)
            {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
            }
            int iItemsFound = 0;
            CGBL_DBHandler gblDb = new CDBFactory(SetupType.GatewayAntispam).GetGlobalBlacklistDB();
            string strDBPath = System.IO.Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");

            gblDb.Init(strDBPath);

            var fullDomains = WrapGlobalBlocklist(gblDb.GetGlobalBlacklist(txtSearch.Text, page + 1, grdRules.PageSize, out iItemsFound));
            // When a select-all value is stored, every row's IsSelected takes it, true or false.
            if (ViewState["blocklist_TopCheckBox"] != null)
            {
                for (int i = 0; i < fullDomains.Count; i++)
                {
                    fullDomains[i].IsSelected = (bool) ViewState["blocklist_TopCheckBox"];
                }
            }
            // The cache must hold exactly the rows now shown, because BtnRemoveClick resolves
            // checked rows against it.
            SaveCurrentBlocklistPage(fullDomains);
            grdRules.VirtualItemCount = iItemsFound;
            grdRules.DataSource = fullDomains;
            grdRules.DataBind();
        }

        /// <summary>
        /// Handler for the header checkbox; sender must be a CheckBox or the cast yields null and
        /// the next line throws. It stores the state, marks every cached row, and rebinds from the
        /// cache without a database query, so VirtualItemCount keeps the total set by the last
        /// Bind.
        /// </summary>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox chkToggleAll = sender as CheckBox;
            ViewState["blocklist_TopCheckBox"] = chkToggleAll.Checked;
            List<WhitelistBlocklistDomainObj> fullDomains = GetCurrentBlocklistPage();
            for (int i = 0; i < fullDomains.Count; i++)
            {
                fullDomains[i].IsSelected = chkToggleAll.Checked;
            }
            SaveCurrentBlocklistPage(fullDomains);
            grdRules.DataSource = fullDomains;
            grdRules.DataBind();
        }

        /// <summary>
        /// First searches with Control.FindControl, which stays within the naming container. If
        /// that finds nothing, it recurses depth-first into each child and returns the first match,
        /// or null when there is none. This reaches checkboxes nested inside grid rows and headers.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control c = control.FindControl(controlName);

            if (c == null)
            {
                foreach (Control control2 in control.Controls)
                {
                    c = FindControl(control2, controlName);
                    if (c != null)
                    {
                        break;
                    }
                }
            }

            return c;
        }

        /// <summary>
        /// Compares IDs of direct children first, then recurses into each child in order, returning
        /// the first match or null. Matching on the ID property ignores naming-container
        /// boundaries, so the Ajax manager is found anywhere under the page.
        /// </summary>
        private Control FindControlManually(Control parentControl, string controlID)
        {
            Control rControl = null;
            foreach (Control c in parentControl.Controls)
            {
                if (c.ID == controlID)
                {
                    rControl = c;
                    break;
                }
            }

            if (rControl == null)
            {
                foreach (Control c in parentControl.Controls)
                {
                    rControl = FindControlManually(c, controlID);
                    if (rControl != null)
                    {
                        break;
                    }
                }
            }

            return rControl;
        }

        /// <summary>
        /// Returns the rows cached by the last bind. If the session holds none, e.g. after it
        /// expired, it returns a new empty list, and BtnRemoveClick then finds nothing to remove.
        /// </summary>
        private List<WhitelistBlocklistDomainObj> GetCurrentBlocklistPage()
        {
            if (Session["tmpBlocklist_full_items"] != null)
            {
                return (List<WhitelistBlocklistDomainObj>) Session["tmpBlocklist_full_items"];
            }
            return new List<WhitelistBlocklistDomainObj>();
        }

        /// <summary>
        /// One session key serves every request in the session, so the most recent bind overwrites
        /// the rows cached by any earlier one.
        /// </summary>
        private void SaveCurrentBlocklistPage(List<WhitelistBlocklistDomainObj> domains)
        {
            Session["tmpBlocklist_full_items"] = domains;
        }

        /// <summary>
        /// NewPageIndex is zero-based, matching Bind, and the current search text still applies.
        /// </summary>
        protected void GrdRulesPageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            Bind(e.NewPageIndex);
        }

        /// <summary>
        /// Copies Description, Email and Id from each database row, in order, and starts each entry
        /// unselected. The numeric Type is cast straight to EmailType, so stored type values must
        /// match the enum's values. An empty input gives an empty list.
        /// </summary>
        private List<WhitelistBlocklistDomainObj> WrapGlobalBlocklist(List<GlobalBlacklist> globalBlocklist)
        {
            var convertedToWbdObj = new List<WhitelistBlocklistDomainObj>();
            foreach (GlobalBlacklist bl in globalBlocklist)
            {
                var wblDomain = new WhitelistBlocklistDomainObj();
                wblDomain.Description = bl.Description;
                wblDomain.Email = bl.Email;
                wblDomain.Id = bl.Id;
                wblDomain.IsSelected = false;
                wblDomain.EmailType = (EmailType) bl.Type;

                convertedToWbdObj.Add(wblDomain);
            }

            return convertedToWbdObj;
        }

        /// <summary>
        /// Runs BeginInit/EndInit on the strings provider during Init, before Page_Load reads
        /// strings from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISupportInitialize) (StringsProvider1)).BeginInit();
            ((ISupportInitialize) (StringsProvider1)).EndInit();
        }
    }
}
