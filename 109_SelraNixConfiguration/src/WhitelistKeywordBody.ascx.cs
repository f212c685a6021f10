/*
 * Runs one configuration tab that edits two keyword whitelists, one for message bodies and one for
 * subjects, each with an add box, a paged grid with row checkboxes, remove, file import and
 * export. Each list lives in ViewState under its own key, and every grid is rebound from that
 * copy, so ViewState and the grid stay in step. Adds and removes go to the remoting helper at
 * once, while the three enable and match flags reach the caller's data only through SavePage.
 * Imports are handed to the remote side as bytes; a shared timer polls their status and reloads
 * the list from the remote side when one succeeds. InitPage must seed ViewState first, or both
 * grids show empty lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab page for the body and subject keyword whitelists. InitPage fills the controls from a
    /// WhitelistObj. SavePage writes back only the three checkbox flags, because keyword changes go
    /// to the remote side as each add, remove or import happens.
    /// </summary>
    public class WhitelistKeywordBody : TabPage
    {
        /// <summary>
        /// Set lazily from MasterClass.GetRemotingHelperInstance. Every method that uses it checks
        /// for null first, because a control instance starts each request with the field unset.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        /// <summary>
        /// Receives the header markup built in Page_Load. SuffixContainer receives the matching
        /// footer markup.
        /// </summary>
        protected Literal PrefixContainer;
        protected CheckBox chkBodyKeywordEnabled;
        protected Label lblBodyKeywordsHeader;
        protected Label lblKeywordPhraseTitle;
        protected TextBox txtBodyKeyword;
        protected Button btnAddBodyKeyword;
        protected Label lblAddBodyKeywordError;
        protected RadGrid grdRulesBodyKeyword;
        protected Button btnRemoveBodyKeyword;
        protected Button btnExportBodyKeyword;
        protected Label lbKeyWordUp;
        protected FileUpload FuBodyKeyword;
        protected Label LbImportBodyStatus;
        protected Button btnImportBodyKeyword;
        protected Label LbImportNote;
        protected CheckBox chkSubjectKeywordEnabled;
        protected Label lblSubjectKeywordsHeader;
        protected Label lblSubjectKeywordPhraseTitle;
        protected TextBox txtSubjectKeyword;
        protected Button btnAddSubjectKeyword;
        protected Label lblAddSubjectKeywordError;
        protected RadGrid grdRulesSubjectKeyword;
        protected Button btnRemoveSubjectKeyword;
        protected Button btnExportSubjectKeyword;
        protected Label lbKeyWordUp2;
        protected FileUpload FuSubjectKeyword;
        protected Label LbImportSubjectStatus;
        protected Button btnImportSubjectKeyword;
        protected Label LbImportNote2;
        protected CheckBox chkMatchWholeWord;
        protected Literal SuffixContainer;
        /// <summary>
        /// Supplies every localized text on the tab by key. OnInit initializes it before any lookup
        /// runs.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// One timer serves both imports. It is enabled while either the body or the subject import
        /// reports running, and each tick turns it off first and back on only if one is still
        /// running.
        /// </summary>
        protected System.Web.UI.Timer TmrUploadStatusKeyword;

        #region Page Events

        /// <summary>
        /// Runs on every request. It builds the client script and the AJAX wiring each time, but
        /// checks import status only on the first load.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The header text and image path go to MasterClass, which returns markup for the
            // literal.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:Header"),
                                                                     "~/Img/keyword_whitelist.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            // Builds two client functions that enable or disable every input of one list to match
            // its enable checkbox. They work through the page functions EnableDisableControl and
            // EnableDisableChildren. The subject function reuses the body variable names, but each
            // one holds a subject control ID. Its chkSubjectKeywordEnabled variable points at the
            // body checkbox, so both functions test both lists. When both lists are off, the
            // match-whole-word box is unchecked and disabled. The table IDs tblBodyKeyword and
            // tblSubjectKeyword are fixed markup IDs, not server ClientIDs.
            string script = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                            "function setBodyKeywordEnabled()\r\n" +
                            "{\r\n" +
                            "	var chkBodyKeywordEnabled = document.getElementById(\"" + chkBodyKeywordEnabled.ClientID + "\");" +
                            "	var txtBodyKeyword = document.getElementById(\"" + txtBodyKeyword.ClientID + "\");" +
                            "	var btnAddBodyKeyword = document.getElementById(\"" + btnAddBodyKeyword.ClientID + "\");" +
                            "	var btnRemoveBodyKeyword = document.getElementById(\"" + btnRemoveBodyKeyword.ClientID + "\");" +
                            "	var grdRulesBodyKeyword = document.getElementById(\"" + grdRulesBodyKeyword.ClientID + "\");" +
                            "	var btnImportBodyKeyword = document.getElementById(\"" + btnImportBodyKeyword.ClientID + "\");" +
                            "	var fuUploadBodyKeyword = document.getElementById(\"" + FuBodyKeyword.ClientID + "\");" +
                            "	var btnExportBodyKeyword = document.getElementById(\"" + btnExportBodyKeyword.ClientID + "\");" +
                            "	var keywordtbl = document.getElementById(\"tblBodyKeyword\");" +
                            "   EnableDisableControl(keywordtbl, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(txtBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnAddBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnRemoveBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableChildren(grdRulesBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnImportBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(fuUploadBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnExportBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "	var chkSubjectKeywordEnabled = document.getElementById(\"" + chkSubjectKeywordEnabled.ClientID + "\");" +
                            "	var chkMatchWholeWord = document.getElementById(\"" + chkMatchWholeWord.ClientID + "\");" +
                            "   if ((!chkSubjectKeywordEnabled.checked) && (!chkBodyKeywordEnabled.checked)) " +
                            "   {" +
                            "       chkMatchWholeWord.checked = false;" +
                            "       EnableDisableControl(chkMatchWholeWord, false); \r\n" +
                            "   }" +
                            "   else" +
                            "   {" +
                            "       EnableDisableControl(chkMatchWholeWord, true); \r\n" +
                            "   }" +
                            "}\r\n" +

                            "function setSubjectKeywordEnabled()\r\n" +
                            "{\r\n" +
                            "	var chkBodyKeywordEnabled = document.getElementById(\"" + chkSubjectKeywordEnabled.ClientID + "\");" +
                            "	var txtBodyKeyword = document.getElementById(\"" + txtSubjectKeyword.ClientID + "\");" +
                            "	var btnAddBodyKeyword = document.getElementById(\"" + btnAddSubjectKeyword.ClientID + "\");" +
                            "	var btnRemoveBodyKeyword = document.getElementById(\"" + btnRemoveSubjectKeyword.ClientID + "\");" +
                            "	var grdRulesBodyKeyword = document.getElementById(\"" + grdRulesSubjectKeyword.ClientID + "\");" +
                            "	var btnImportBodyKeyword = document.getElementById(\"" + btnImportSubjectKeyword.ClientID + "\");" +
                            "	var fuUploadBodyKeyword = document.getElementById(\"" + FuSubjectKeyword.ClientID + "\");" +
                            "	var btnExportBodyKeyword = document.getElementById(\"" + btnExportSubjectKeyword.ClientID + "\");" +
                            "	var keywordtbl = document.getElementById(\"tblSubjectKeyword\");" +


                            "   EnableDisableControl(keywordtbl, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(txtBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnAddBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnRemoveBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableChildren(grdRulesBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnImportBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(fuUploadBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "   EnableDisableControl(btnExportBodyKeyword, chkBodyKeywordEnabled.checked); \r\n" +
                            "	var chkSubjectKeywordEnabled = document.getElementById(\"" + chkBodyKeywordEnabled.ClientID + "\");" +
                            "	var chkMatchWholeWord = document.getElementById(\"" + chkMatchWholeWord.ClientID + "\");" +
                            "   if ((!chkSubjectKeywordEnabled.checked) && (!chkBodyKeywordEnabled.checked)) " +
                            "   {" +
                            "       chkMatchWholeWord.checked = false;" +
                            "       EnableDisableControl(chkMatchWholeWord, false);" +
                            "   }" +
                            "   else" +
                            "   {" +
                            "       EnableDisableControl(chkMatchWholeWord, true);" +
                            "   }" +
                            "}\r\n" +

                            "</script>";
            // Registered under the control's type and the key "script". A second registration with
            // the same pair in the same request is ignored.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "script", script);

            // Walks the whole page tree for the control whose ID is radAjaxManager. The result is
            // cast directly, so the code expects it to be a RadAjaxManager.
            RadAjaxManager manager = (RadAjaxManager) FindControlManually(Page, "radAjaxManager");

            //keyword controls
            var grdRulesHeaderCheckBox = (CheckBox) FindControlManually(grdRulesBodyKeyword, "chkBodyKeywordHeader");
            // Each header checkbox sits inside its grid's header template, so it is found by a
            // search under that grid.
            var grdRulesSubjectHeaderCheckBox = (CheckBox) FindControlManually(grdRulesSubjectKeyword, "chkSubjectKeywordHeader");

            // Each AjaxUpdatedControl names a control to refresh when a setting's initiator posts
            // back. The empty second argument means no loading panel is set.
            var ajaxBodyUpdatedGrdBody = new AjaxUpdatedControl(grdRulesBodyKeyword.ID, "");
            var ajaxBodyUpdatedAddError = new AjaxUpdatedControl(lblAddBodyKeywordError.ID, "");
            var ajaxBodyUpdatedInputText = new AjaxUpdatedControl(txtBodyKeyword.ID, "");

            var ajaxSubjectUpdatedGrdBody = new AjaxUpdatedControl(grdRulesSubjectKeyword.ID, "");
            var ajaxSubjectUpdatedAddError = new AjaxUpdatedControl(lblAddSubjectKeywordError.ID, "");
            var ajaxSubjectUpdatedInputText = new AjaxUpdatedControl(txtSubjectKeyword.ID, "");

            // Both import status labels are targets so that a timer tick can show progress or
            // results for either list.
            var ajaxUpdatedKeyword = new AjaxUpdatedControl(LbImportBodyStatus.ID, "");
            var ajaxUpdatedKeywords = new AjaxUpdatedControl(LbImportSubjectStatus.ID, "");

            // A request started by the manager itself refreshes both grids (added below), not only
            // the body grid.
            var ajaxSetting5 = new AjaxSetting(manager.ID);
            var ajaxSetting52 = new AjaxSetting(grdRulesHeaderCheckBox.ID);
            var ajaxSetting62 = new AjaxSetting(grdRulesBodyKeyword.ID);
            var ajaxSetting63 = new AjaxSetting(btnAddBodyKeyword.ID);
            var ajaxSetting64 = new AjaxSetting(btnRemoveBodyKeyword.ID);

            var ajaxSubjectSetting = new AjaxSetting(grdRulesSubjectHeaderCheckBox.ID);
            var ajaxSubjectSetting2 = new AjaxSetting(grdRulesSubjectKeyword.ID);
            var ajaxSubjectSetting3 = new AjaxSetting(btnAddSubjectKeyword.ID);
            var ajaxSubjectSetting4 = new AjaxSetting(btnRemoveSubjectKeyword.ID);

            // The timer refreshes both status labels and both grids, because one tick can finish
            // either import and reload its list.
            var ajaxSetting65 = new AjaxSetting(TmrUploadStatusKeyword.ID);

            ajaxSetting52.UpdatedControls.Add(ajaxBodyUpdatedGrdBody);

            ajaxSetting62.UpdatedControls.Add(ajaxBodyUpdatedGrdBody);

            ajaxSetting5.UpdatedControls.Add(ajaxBodyUpdatedGrdBody);

            // Adding updates three controls: the grid gets the new row, the label may show a
            // duplicate or empty-input error, and the text box is cleared after a successful add.
            ajaxSetting63.UpdatedControls.Add(ajaxBodyUpdatedGrdBody);
            ajaxSetting63.UpdatedControls.Add(ajaxBodyUpdatedAddError);
            ajaxSetting63.UpdatedControls.Add(ajaxBodyUpdatedInputText);

            ajaxSetting64.UpdatedControls.Add(ajaxBodyUpdatedGrdBody);

            ajaxSubjectSetting.UpdatedControls.Add(ajaxSubjectUpdatedGrdBody);

            ajaxSubjectSetting2.UpdatedControls.Add(ajaxSubjectUpdatedGrdBody);

            ajaxSetting5.UpdatedControls.Add(ajaxSubjectUpdatedGrdBody);

            ajaxSubjectSetting3.UpdatedControls.Add(ajaxSubjectUpdatedGrdBody);
            ajaxSubjectSetting3.UpdatedControls.Add(ajaxSubjectUpdatedAddError);
            ajaxSubjectSetting3.UpdatedControls.Add(ajaxSubjectUpdatedInputText);

            ajaxSubjectSetting4.UpdatedControls.Add(ajaxSubjectUpdatedGrdBody);

            ajaxSetting65.UpdatedControls.Add(ajaxUpdatedKeyword);
            ajaxSetting65.UpdatedControls.Add(ajaxUpdatedKeywords);
            ajaxSetting65.UpdatedControls.Add(ajaxSubjectUpdatedGrdBody);
            ajaxSetting65.UpdatedControls.Add(ajaxBodyUpdatedGrdBody);



            // Settings are built and added on every Page_Load, postbacks included, not only on the
            // first load.
            manager.AjaxSettings.Add(ajaxSetting5);
            manager.AjaxSettings.Add(ajaxSetting52);
            manager.AjaxSettings.Add(ajaxSetting62);
            manager.AjaxSettings.Add(ajaxSetting63);
            manager.AjaxSettings.Add(ajaxSetting64);
            manager.AjaxSettings.Add(ajaxSubjectSetting);
            manager.AjaxSettings.Add(ajaxSubjectSetting2);
            manager.AjaxSettings.Add(ajaxSubjectSetting3);
            manager.AjaxSettings.Add(ajaxSubjectSetting4);
            manager.AjaxSettings.Add(ajaxSetting65);

            // Both add-error labels are red on every request.
            lblAddBodyKeywordError.ForeColor = Color.Red;
            lblAddSubjectKeywordError.ForeColor = Color.Red;

            // Only the first-load status check is guarded here. If it fails, a fixed message is
            // logged and the controls keep their defaults, with the timer already off.
            try
            {
                #region postback

                // Checked only on the first load. Later changes in import state reach the page
                // through timer ticks.
                if (!IsPostBack)
                {
                    if (_remotingHelper == null)
                    {
                        _remotingHelper = MasterClass.GetRemotingHelperInstance();
                    }

                    // Off by default. It is switched on below only if either import reports
                    // running.
                    TmrUploadStatusKeyword.Enabled = false;

                    // While a subject import runs, the add, import, remove and export buttons and
                    // the text box are disabled, and the timer starts polling. Failure and success
                    // show ProcessedItems in the first placeholder of the localized text. On
                    // success, the subject list is fetched again from the remote side, because
                    // imported items were added there and not to ViewState.
                    ImportStatusObj status = _remotingHelper.GetImportStatus(ItemInProgress.Subject);
                    switch (status.CurrentStatus)
                    {
                        case ImportStatus.running:
                            btnAddSubjectKeyword.Enabled = false;
                            btnImportSubjectKeyword.Enabled = false;
                            btnRemoveSubjectKeyword.Enabled = false;
                            btnExportSubjectKeyword.Enabled = false;
                            txtSubjectKeyword.Enabled = false;
                            TmrUploadStatusKeyword.Enabled = true;
                            LbImportSubjectStatus.Text = StringsProvider1.GetString("importBackground");
                            break;
                        case ImportStatus.failed:
                            LbImportSubjectStatus.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                            break;
                        case ImportStatus.success:
                            List<WhitelistKeywordObj> domains = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo().SubjectKeywords;
                            SaveItemsInViewStateSubject(domains);
                            RebindSubject();
                            LbImportSubjectStatus.Text = string.Format(StringsProvider1.GetString("importedXItems"), status.ProcessedItems);
                            break;
                        default:
                            LbImportSubjectStatus.Text = string.Empty;
                            break;
                    }



                    // The same handling as above for the body list. The timer is enabled if either
                    // import is running.
                    status = _remotingHelper.GetImportStatus(ItemInProgress.Body);
                    switch (status.CurrentStatus)
                    {
                        case ImportStatus.running:
                            btnAddBodyKeyword.Enabled = false;
                            btnImportBodyKeyword.Enabled = false;
                            btnRemoveBodyKeyword.Enabled = false;
                            btnExportBodyKeyword.Enabled = false;
                            txtBodyKeyword.Enabled = false;
                            TmrUploadStatusKeyword.Enabled = true;
                            LbImportBodyStatus.Text = StringsProvider1.GetString("importBackground");
                            break;
                        case ImportStatus.failed:
                            LbImportBodyStatus.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                            break;
                        case ImportStatus.success:
                            List<WhitelistKeywordObj> domains = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo().BodyKeywords;
                            SaveItemsInViewStateBody(domains);
                            RebindBody();
                            LbImportBodyStatus.Text = string.Format(StringsProvider1.GetString("importedXItems"), status.ProcessedItems);
                            break;
                        default:
                            LbImportBodyStatus.Text = string.Empty;
                            break;
                    }
                }

                #endregion
            }
            catch (Exception)
            {
                // The exception itself is dropped. Only the fixed text is logged.
                MasterClass.LogDebug("Error: Getting import Status");
            }
        }

        #region grd events

        protected void grdRulesBody_DataBound(object sender, EventArgs e)
        {
            grdRulesBodyKeyword.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRulesBodyKeyword.MasterTableView.AutoGeneratedColumns[1].HeaderText = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:KeywordGridHeader");
            grdRulesBodyKeyword.MasterTableView.AutoGeneratedColumns[2].Visible = false;
        }

        /// <summary>
        /// The same column setup as the body grid, with the same three-column assumption.
        /// </summary>
        protected void grdRulesSubject_DataBound(object sender, EventArgs e)
        {
            grdRulesSubjectKeyword.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRulesSubjectKeyword.MasterTableView.AutoGeneratedColumns[1].HeaderText = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:KeywordGridHeader");
            grdRulesSubjectKeyword.MasterTableView.AutoGeneratedColumns[2].Visible = false;
        }


        /// <summary>
        /// Restores checkbox state that the grid does not keep across a rebind. Data rows take
        /// IsSelected from the ViewState list. The header row takes the select-all state saved by
        /// ToggleSelectedStateBody. Pager and footer items are neither header nor data items and
        /// are skipped by the as-cast.
        /// </summary>
        protected void grdRulesBody_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                #region grdr

                int row = e.Item.RowIndex;
                var item = e.Item as GridDataItem;
                if (item != null)
                {
                    var chkSelected = (CheckBox)FindControl(item, "chkIsBodyKeywordEnabled");
                    // DataSetIndex counts across the whole data source, not within the page. With
                    // 10 rows per page, the first row of page two has index 10, which reads
                    // listOfItems[10].
                    int index = item.DataSetIndex;
                    List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateBody();

                    chkSelected.Checked = listOfItems[index].IsSelected;
                }
                #endregion
            }
            else
            {
                // The key is set only by ToggleSelectedStateBody. Until the header box is first
                // clicked, the header checkbox keeps its default.
                if (ViewState["body_keyword_TopCheckBox"] != null)
                {
                    var chkHeader = (CheckBox)FindControl(e.Item, "chkBodyKeywordHeader");
                    chkHeader.Checked = (bool)ViewState["body_keyword_TopCheckBox"];
                }
                // To set the title here as it does not work in Localization
                var header = (GridHeaderItem)e.Item;
                // Sets the header cell of the column whose unique name is Keyword on every header
                // bind.
                header["Keyword"].Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:KeywordGridHeader");
            }
        }

        /// <summary>
        /// Mirrors the body handler, using the subject list and the subject_keyword_TopCheckBox
        /// key.
        /// </summary>
        protected void grdRulesSubject_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                #region grdr

                int row = e.Item.RowIndex;
                var item = e.Item as GridDataItem;
                if (item != null)
                {
                    var chkSelected = (CheckBox)FindControl(item, "chkIsSubjectKeywordEnabled");
                    // The index is into the whole subject list, as in the body grid.
                    int index = item.DataSetIndex;
                    List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateSubject();

                    chkSelected.Checked = listOfItems[index].IsSelected;
                }

                #endregion
            }
            else
            {
                // Set only by ToggleSelectedStateSubject.
                if (ViewState["subject_keyword_TopCheckBox"] != null)
                {
                    var chkHeader = (CheckBox)FindControl(e.Item, "chkSubjectKeywordHeader");
                    chkHeader.Checked = (bool)ViewState["subject_keyword_TopCheckBox"];
                }
                // To set the title here as it does not work in Localization  
                var header = (GridHeaderItem)e.Item;
                header["Keyword"].Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:KeywordGridHeader");
            }
        }

        #endregion






        #endregion

        #region remove 
        /// <summary>
        /// Removes every row whose posted checkbox is ticked, among the rows in the grid's Items
        /// collection. The keyword is read from the Keyword cell text, and RemoveItemBody matches
        /// it without regard to case. Any exception is logged and the rebind is skipped, but
        /// keywords removed before the failure stay removed on the remote side.
        /// </summary>
        protected void btnRemoveBody_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridDataItem item in grdRulesBodyKeyword.Items)
                {
                    var chkSelected = (CheckBox)FindControl(item, "chkIsBodyKeywordEnabled");
                    if (chkSelected != null && chkSelected.Checked)
                    {
                        // The cell text is the only link from a row back to its list entry, so two
                        // entries that differ only in case are both removed.
                        string name = ((GridEditableItem)item)["Keyword"].Text;
                        RemoveItemBody(name);
                    }
                }
                RebindBody();
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: " + ex);
            }
        }


        /// <summary>
        /// Subject counterpart of btnRemoveBody_Click, with the same case-insensitive,
        /// cell-text-based matching.
        /// </summary>
        protected void btnRemoveSubject_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (GridDataItem item in grdRulesSubjectKeyword.Items)
                {
                    var chkSelected = (CheckBox)FindControl(item, "chkIsSubjectKeywordEnabled");
                    if (chkSelected != null && chkSelected.Checked)
                    {
                        string name = ((GridEditableItem)item)["Keyword"].Text;
                        RemoveItemSubject(name);
                    }
                }
                RebindSubject();
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: " + ex);
            }
        }
        #endregion




        #region Upload
        /// <summary>
        /// Sends an uploaded .txt or .xml file to the remote body import and starts the timer.
        /// In-progress state is tracked only through the status label text. The label is set to
        /// importBackground by the first load or by a tick, not here, so a second click before the
        /// first tick is not stopped.
        /// </summary>
        protected void btnImportBody_Click(object sender, EventArgs e)
        {
            if (LbImportBodyStatus.Text == StringsProvider1.GetString("importBackground"))
            {
                LbImportBodyStatus.Text = StringsProvider1.GetString("importAlreadyInProgress");
                return;
            }
            // Both labels are cleared so that old errors or results do not stay beside a new
            // import.
            lblAddBodyKeywordError.Text = string.Empty;
            LbImportBodyStatus.Text = string.Empty;
            try
            {
                if (FuBodyKeyword.HasFile)
                {
                    // The type test compares the last three letters of the file name, ignoring
                    // case. For example, LIST.TXT is lowered to list.txt and matches txt.
                    if (FuBodyKeyword.FileName.ToLowerInvariant().EndsWith("txt") || FuBodyKeyword.FileName.ToLowerInvariant().EndsWith("xml"))
                    {
                        // Rewinds the upload stream so the copy below starts at byte 0 even if the
                        // stream was read before.
                        FuBodyKeyword.PostedFile.InputStream.Position = 0;
                        //Read the stream into a byte array
                        using (var ms = new MemoryStream())
                        {
                            // Copies in 16384-byte chunks until Read returns 0. A 40000-byte file
                            // takes reads of 16384, 16384 and 7232, then a read of 0.
                            var buffer = new byte[16384];
                            int read;
                            while ((read = FuBodyKeyword.PostedFile.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, read);
                            }
                            ms.Position = 0;

                            // The two suffixes cannot both match, so exactly one of txt or xml is
                            // chosen here.
                            string type = string.Empty;
                            if (FuBodyKeyword.FileName.ToLowerInvariant().EndsWith("txt"))
                            {
                                type = "txt";
                            }
                            if (FuBodyKeyword.FileName.ToLowerInvariant().EndsWith("xml"))
                            {
                                type = "xml";
                            }
                            // Only the bytes and the type string are sent. The outcome is known
                            // later through GetImportStatus(ItemInProgress.Body) on the timer.
                            MasterClass.GetRemotingHelperInstance().ImportWhiteListBodyKeyword(ms.ToArray(), type);
                        }
                        TmrUploadStatusKeyword.Enabled = true;
                    }
                    else
                    {
                        LbImportBodyStatus.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    LbImportBodyStatus.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: btnImportBody_Click: " + ex);
                // Any failure during the copy or the remote call is shown as a failed import with
                // 0 items.
                LbImportBodyStatus.Text = string.Format(StringsProvider1.GetString("ImportFailed"), 0);
            }
        }

        /// <summary>
        /// Subject counterpart of btnImportBody_Click. It uses the same label-based in-progress
        /// guard, suffix test and 16384-byte copy, then calls the subject import.
        /// </summary>
        protected void btnImportSubject_Click(object sender, EventArgs e)
        {
            // This compares the label text to the localized running message, so it catches a
            // second click only after a first-load check or a tick has set that text.
            if (LbImportSubjectStatus.Text == StringsProvider1.GetString("importBackground"))
            {
                LbImportSubjectStatus.Text = StringsProvider1.GetString("importAlreadyInProgress");
                return;
            }
            lblAddSubjectKeywordError.Text = string.Empty;
            LbImportSubjectStatus.Text = string.Empty;
            try
            {
                if (FuSubjectKeyword.HasFile)
                    {
                        if (FuSubjectKeyword.FileName.ToLowerInvariant().EndsWith("txt") || FuSubjectKeyword.FileName.ToLowerInvariant().EndsWith("xml"))                        
                        {                          
                            FuSubjectKeyword.PostedFile.InputStream.Position = 0;
                            //Read the stream into a byte array
                            using (var ms = new MemoryStream())
                            {
                                var buffer = new byte[16384];
                                int read;
                                while ((read = FuSubjectKeyword.PostedFile.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                }
                                ms.Position = 0;

                                string type = String.Empty;
                                if (FuSubjectKeyword.FileName.ToLowerInvariant().EndsWith("txt"))
                                {
                                    type = "txt";
                                }
                                if (FuSubjectKeyword.FileName.ToLowerInvariant().EndsWith("xml"))
                                {
                                    type = "xml";
                                }
                                // Started on the remote side. The timer's next tick reports it
                                // through ItemInProgress.Subject.
                                MasterClass.GetRemotingHelperInstance().ImportWhiteListSubjectKeyword(ms.ToArray(), type);
                            }
                            TmrUploadStatusKeyword.Enabled = true;
                    }
                        else
                    {
                        LbImportSubjectStatus.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    LbImportSubjectStatus.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: btnImportBody_Click: " + ex);
                // Shown as a failed import with 0 items.
                LbImportSubjectStatus.Text = string.Format(StringsProvider1.GetString("ImportFailed"), 0);
            }
        }
        #endregion


        #region Download

        /// <summary>
        /// Stores the current ViewState body list in Session under body_keyword_Whitelist. It then
        /// adds a startup script that opens WhitelistBodyKeywordExport.aspx in a new 800 by 600
        /// window. The list is exported as it stands in ViewState, including any IsSelected flags.
        /// </summary>
        protected void btnExportBody_Click(object sender, EventArgs e)
        {
            Session["body_keyword_Whitelist"] = GetItemsFromViewStateBody();
            const string url = "WhitelistBodyKeywordExport.aspx";
            string fullOpenWindowsScript = "window.open('" + url + "', '_blank', 'scrollbars=no,menubar=no,height=600,width=800,resizable=no,toolbar=no,location=no,status=no' );";
            ScriptManager.RegisterStartupScript(this, typeof(string), "OPEN_WINDOW", fullOpenWindowsScript, true);
        }

        /// <summary>
        /// Same as the body export, but under the subject_keyword_Whitelist session key and for
        /// WhitelistSubjectKeywordExport.aspx.
        /// </summary>
        protected void btnExportSubject_Click(object sender, EventArgs e)
        {
            Session["subject_keyword_Whitelist"] = GetItemsFromViewStateSubject();
            const string url = "WhitelistSubjectKeywordExport.aspx";
            string fullOpenWindowsScript = "window.open('" + url + "', '_blank', 'scrollbars=no,menubar=no,height=600,width=800,resizable=no,toolbar=no,location=no,status=no' );";
            ScriptManager.RegisterStartupScript(this, typeof(string), "OPEN_WINDOW", fullOpenWindowsScript, true);
        }

        #endregion


        #region Add
        /// <summary>
        /// Adds the typed keyword to the body list. Only empty text is refused; a keyword of spaces
        /// passes the length test. The grid is rebound on both paths, so its AJAX refresh also
        /// carries the error label.
        /// </summary>
        protected void btnAddBody_Click(object sender, EventArgs e)
        {
            lblAddBodyKeywordError.Text = "";
            bool hasKeyword = txtBodyKeyword.Text.Length > 0;

            if (!hasKeyword)
            {
                lblAddBodyKeywordError.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword");
                // reset the label as the grdr does not update it
                RebindBody();
                return;
            }


            // Only Keyword is set. IsSelected keeps its default until the header checkbox changes
            // it.
            var item = new WhitelistKeywordObj {Keyword = txtBodyKeyword.Text};
            // false marks a manual add, so a duplicate shows the uniqueKeyword error.
            AddItemBody(item, false);

            RebindBody();
        }

        /// <summary>
        /// Subject counterpart of btnAddBody_Click, with the same length-only check.
        /// </summary>
        protected void btnAddSubject_Click(object sender, EventArgs e)
        {
            lblAddSubjectKeywordError.Text = "";
            bool hasKeyword = txtSubjectKeyword.Text.Length > 0;

            if (!hasKeyword)
            {
                lblAddSubjectKeywordError.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword");
                // reset the label as the grdr does not update it
                RebindSubject();
                return;
            }

            var item = new WhitelistKeywordObj { Keyword = txtSubjectKeyword.Text };
            AddItemSubject(item, false);

            RebindSubject();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Binds the grid to the ViewState list. DataBind raises grdRulesBody_DataBound and
        /// grdRulesBody_ItemDataBound, which hide the extra columns and restore the checkboxes.
        /// </summary>
        private void RebindBody()
        {
            grdRulesBodyKeyword.DataSource = GetItemsFromViewStateBody();
            grdRulesBodyKeyword.DataBind();
        }

        /// <summary>
        /// Subject counterpart of RebindBody.
        /// </summary>
        private void RebindSubject()
        {
            grdRulesSubjectKeyword.DataSource = GetItemsFromViewStateSubject();
            grdRulesSubjectKeyword.DataBind();
        }


        /// <summary>
        /// Handler for the body header checkbox. It saves the header state for ItemDataBound and
        /// sets IsSelected on every item in the list, including rows on other pages. It then saves
        /// and rebinds so the row checkboxes show the new state.
        /// </summary>
        protected void ToggleSelectedStateBody(Object sender, EventArgs e)
        {
            var chkHeader = sender as CheckBox;

            // The sender is cast with as, so the handler expects to be wired only to a CheckBox.
            ViewState["body_keyword_TopCheckBox"] = chkHeader.Checked;
            List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateBody();

            foreach (WhitelistKeywordObj item in listOfItems)
            {
                item.IsSelected = chkHeader.Checked;
            }
            SaveItemsInViewStateBody(listOfItems);
            RebindBody();
        }

        /// <summary>
        /// Subject counterpart of ToggleSelectedStateBody, using the subject_keyword_TopCheckBox
        /// key.
        /// </summary>
        protected void ToggleSelectedStateSubject(Object sender, EventArgs e)
        {
            var chkHeader = sender as CheckBox;

            ViewState["subject_keyword_TopCheckBox"] = chkHeader.Checked;
            List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateSubject();

            foreach (WhitelistKeywordObj item in listOfItems)
            {
                item.IsSelected = chkHeader.Checked;
            }
            SaveItemsInViewStateSubject(listOfItems);
            RebindSubject();
        }

        /// <summary>
        /// Tries Control.FindControl, which searches within the naming container, and then searches
        /// each child depth-first. It returns the first match, or null if no control in the subtree
        /// has that ID.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control findControl = control.FindControl(controlName);
            if (findControl == null)
            {
                foreach (Control childControl in control.Controls)
                {
                    findControl = FindControl(childControl, controlName);

                    if (findControl != null)
                    {
                        break;
                    }
                }
            }
            return findControl;
        }

        /// <summary>
        /// Checks the direct children's IDs first, then searches each child's subtree in order. It
        /// ignores naming containers, so it finds controls nested in templates, and returns the
        /// first match or null.
        /// </summary>
        private Control FindControlManually(Control parentControl, string controlID)
        {
            Control findControl = null;

            foreach (Control childControl in parentControl.Controls)
            {
                if (childControl.ID == controlID)
                {
                    findControl = childControl;
                    break;
                }
            }

            if (findControl == null)
            {
                foreach (Control childControl in parentControl.Controls)
                {
                    findControl = FindControlManually(childControl, controlID);

                    if (findControl != null)
                    {
                        break;
                    }
                }
            }

            return findControl;
        }


        /// <summary>
        /// Removes every entry that equals the keyword without regard to case. It then asks the
        /// remote side to delete the keyword once, even when no local entry matched, and saves the
        /// list.
        /// </summary>
        private void RemoveItemBody(string keyword)
        {
            List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateBody();
            var indexes = new List<int>();

            int index = 0;
            foreach (var item in listOfItems)
            {
                if (item.Keyword.ToLower() == keyword.ToLower())
                {
                    // Inserting at the front keeps the indexes in descending order. With matches
                    // at 1 and 4 the list is [4, 1], so removing 4 first leaves index 1 pointing
                    // at the right item.
                    indexes.Insert(0, index);
                }
                index++;
            }

            foreach (int item in indexes)
            {
                listOfItems.RemoveAt(item);
            }

            if (_remotingHelper == null)
            {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
            }
            // Called with the keyword as read from the grid, so the remote side decides how case
            // is matched.
            _remotingHelper.DeleteWhiteListBodyKeyword(keyword);

            SaveItemsInViewStateBody(listOfItems);
        }

        /// <summary>
        /// Subject counterpart of RemoveItemBody, with the same descending-index removal and a
        /// single remote delete.
        /// </summary>
        private void RemoveItemSubject(string keyword)
        {
            List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateSubject();
            var indexes = new List<int>();

            int index = 0;
            foreach (var item in listOfItems)
            {
                if (item.Keyword.ToLower() == keyword.ToLower())
                {
                    indexes.Insert(0, index);
                }
                index++;
            }

            foreach (int item in indexes)
            {
                listOfItems.RemoveAt(item);
            }

            if (_remotingHelper == null)
            {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
            }
            _remotingHelper.DeleteWhiteListSubjectKeyword(keyword);

            SaveItemsInViewStateSubject(listOfItems);
        }

        /// <summary>
        /// Adds the keyword only if no entry matches it without regard to case, so "Spam" blocks
        /// "spam". On success it adds locally, calls the remote side, saves and clears the text
        /// box. isImported only turns off the duplicate message.
        /// </summary>
        private void AddItemBody(WhitelistKeywordObj keyword, bool isImported)
        {
            List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateBody();

            // check for uniqueness
            bool isUnique = true;
            foreach (var item in listOfItems)
            {
                if (item.Keyword.ToLower() == keyword.Keyword.ToLower())
                {
                    isUnique = false;
                    break;
                }
            }

            if (isUnique)
            {
                // When ViewState already holds the list, this Add changes the stored object
                // itself. The save below also covers the case where a new empty list was returned.
                listOfItems.Add(keyword);

                if (_remotingHelper == null)
                {
                    _remotingHelper = MasterClass.GetRemotingHelperInstance();
                }
                _remotingHelper.AddWhiteListBodyKeyword(keyword.Keyword);
                SaveItemsInViewStateBody(listOfItems);
                txtBodyKeyword.Text = "";
            }
            else
            {
                if (!isImported)
                    lblAddBodyKeywordError.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:uniqueKeyword");
            }
        }

        /// <summary>
        /// Subject counterpart of AddItemBody, with the same case-insensitive uniqueness test.
        /// </summary>
        private void AddItemSubject(WhitelistKeywordObj keyword, bool isImported)
        {
            List<WhitelistKeywordObj> listOfItems = GetItemsFromViewStateSubject();

            // check for uniqueness
            bool isUnique = true;
            foreach (var item in listOfItems)
            {
                if (item.Keyword.ToLower() == keyword.Keyword.ToLower())
                {
                    isUnique = false;
                    break;
                }
            }

            if (isUnique)
            {
                listOfItems.Add(keyword);

                if (_remotingHelper == null)
                {
                    _remotingHelper = MasterClass.GetRemotingHelperInstance();
                }
                _remotingHelper.AddWhiteListSubjectKeyword(keyword.Keyword);

                SaveItemsInViewStateSubject(listOfItems);
                txtSubjectKeyword.Text = "";
            }
            else
            {
                if (!isImported)
                    lblAddSubjectKeywordError.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:uniqueKeyword");
            }
        }


        /// <summary>
        /// Returns the stored list, or a new empty list that is not stored until
        /// SaveItemsInViewStateBody runs. Changes made to the empty list are lost unless it is
        /// saved.
        /// </summary>
        private List<WhitelistKeywordObj> GetItemsFromViewStateBody()
        {
            if (ViewState["body_keyword_items"] != null)
            {
                return (List<WhitelistKeywordObj>)ViewState["body_keyword_items"];
            }
            return new List<WhitelistKeywordObj>();
        }

        /// <summary>
        /// Subject counterpart of GetItemsFromViewStateBody, under the subject_keyword_items key.
        /// </summary>
        private List<WhitelistKeywordObj> GetItemsFromViewStateSubject()
        {
            if (ViewState["subject_keyword_items"] != null)
            {
                return (List<WhitelistKeywordObj>)ViewState["subject_keyword_items"];
            }
            return new List<WhitelistKeywordObj>();
        }

        /// <summary>
        /// Replaces the stored body list. ViewState keeps it across postbacks for this page only.
        /// </summary>
        private void SaveItemsInViewStateBody(List<WhitelistKeywordObj> domains)
        {
            ViewState["body_keyword_items"] = domains;
        }

        private void SaveItemsInViewStateSubject(List<WhitelistKeywordObj> domains)
        {
            ViewState["subject_keyword_items"] = domains;
        }
     
        #endregion

        #region page methods / handler
        /// <summary>
        /// Expects obj to be a WhitelistObj. It copies the three flags into the checkboxes, stores
        /// both keyword lists in ViewState and binds both grids.
        /// </summary>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            var data = (WhitelistObj) obj;
            chkBodyKeywordEnabled.Checked = data.IsBodyKeywordWhitelistEnabled;
            chkMatchWholeWord.Checked = data.IsBodyKeywordMatchWhole;
            chkSubjectKeywordEnabled.Checked = data.IsSubjectKeywordWhitelistEnabled;

            SaveItemsInViewStateBody(data.BodyKeywords);
            SaveItemsInViewStateSubject(data.SubjectKeywords);
            RebindBody();
            RebindSubject();
        }

        /// <summary>
        /// Writes only the three checkbox values into the same object and returns it. Keyword lists
        /// are not written, because they change on the remote side as each edit happens.
        /// </summary>
        public override object SavePage(object obj)
        {
            var data = (WhitelistObj) obj;
            data.IsBodyKeywordWhitelistEnabled = chkBodyKeywordEnabled.Checked;
            data.IsBodyKeywordMatchWhole = chkMatchWholeWord.Checked;
            data.IsSubjectKeywordWhitelistEnabled = chkSubjectKeywordEnabled.Checked;
            return obj;
        }


        /// <summary>
        /// The grid gets its data by explicit DataSource and DataBind, so a page change has to set
        /// the index and rebind itself.
        /// </summary>
        protected void grdRulesBody_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            grdRulesBodyKeyword.CurrentPageIndex = e.NewPageIndex;
            RebindBody();
        }

        /// <summary>
        /// Same paging step for the subject grid.
        /// </summary>
        protected void grdRulesSubject_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            grdRulesSubjectKeyword.CurrentPageIndex = e.NewPageIndex;
            RebindSubject();
        }

        /// <summary>
        /// Polls both imports. The timer is turned off first and turned back on only by a running
        /// status, so polling stops once neither import runs. Running rebinds the current list.
        /// Success reloads the list from the remote side and shows the item count. Unsupported-file
        /// and file-not-found statuses get their own messages.
        /// </summary>
        protected void TmrUploadStatus_Tick(object sender, EventArgs e)
        {
            if (_remotingHelper == null)
            {
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
            }
            TmrUploadStatusKeyword.Enabled = false;

            // Subject status is handled first. A running subject import keeps the timer on even if
            // the body import has finished.
            ImportStatusObj status = _remotingHelper.GetImportStatus(ItemInProgress.Subject);
            switch (status.CurrentStatus)
            {
                case ImportStatus.running:
                    TmrUploadStatusKeyword.Enabled = true;
                    LbImportSubjectStatus.Text = StringsProvider1.GetString("importBackground");
                    RebindSubject();
                    break;
                case ImportStatus.failed:
                    LbImportSubjectStatus.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                    break;
                case ImportStatus.success:
                    List<WhitelistKeywordObj> domains = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo().SubjectKeywords;
                    SaveItemsInViewStateSubject(domains);
                    RebindSubject();
                    LbImportSubjectStatus.Text = string.Format(StringsProvider1.GetString("importedXItems"), status.ProcessedItems);
                    break;
                case ImportStatus.notSupporedFile:
                    LbImportSubjectStatus.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    break;
                case ImportStatus.fileNotFound:
                    LbImportSubjectStatus.Text = StringsProvider1.GetString("ImportFileNotFound");
                    break;
                default:
                    LbImportSubjectStatus.Text = string.Empty;
                    break;
            }

            // The body status is read after the subject status. Either one can re-enable the
            // timer, so both must stop running before polling ends.
            status = _remotingHelper.GetImportStatus(ItemInProgress.Body);
            switch (status.CurrentStatus)
            {
                case ImportStatus.running:
                    TmrUploadStatusKeyword.Enabled = true;
                    LbImportBodyStatus.Text = StringsProvider1.GetString("importBackground");
                    RebindBody();
                    break;
                case ImportStatus.failed:
                    LbImportBodyStatus.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                    break;
                case ImportStatus.success:
                    List<WhitelistKeywordObj> domains = MasterClass.GetRemotingHelperInstance().GetWhiteListInfo().BodyKeywords;
                    SaveItemsInViewStateBody(domains);
                    RebindBody();
                    LbImportBodyStatus.Text = string.Format(StringsProvider1.GetString("importedXItems"), status.ProcessedItems);
                    break;
                case ImportStatus.notSupporedFile:
                    LbImportBodyStatus.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    break;
                case ImportStatus.fileNotFound:
                    LbImportBodyStatus.Text = StringsProvider1.GetString("ImportFileNotFound");
                    break;
                default:
                    LbImportBodyStatus.Text = string.Empty;
                    break;
            }
        }
        #endregion


        /// <summary>
        /// Runs BeginInit and EndInit on the strings provider before base.OnInit, so the provider
        /// is initialized before Page_Load and the handlers look up text.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
           ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
           base.OnInit(e);
        }
    }
}
