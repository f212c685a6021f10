/*
 * Provides the subject-keyword tab of a content checking rule editor: it shows the rule's subject
 * keyword conditions in a RadGrid, lets the user add, remove, merge, export and import them, and
 * writes the subject check flags back into a ContentRuleInfo. The keyword list is cached in
 * session under "tmpKeywordSubject"; GetCurrentBody loads it from the remoting helper the first
 * time for an existing rule, and the handlers read and rewrite that cached list before Bind
 * redraws the grid. For an existing rule, named by the "rule" query value, adds and removes go to
 * the remoting helper at once, while for a "new" rule they stay in session until SavePage copies
 * them into the rule. Imports run in the background and are followed by a timer that polls the
 * import status and reloads the page when it finishes.
 */
namespace SelraNix.Configuration
{
    using MEC.Configuration.Base;

    /* basic class imports*/
    using MEC.ConfigurationServices;
    /* specific imports*/
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Telerik.Web.UI;

    /// <summary>
    /// Screen to ADD / EDIT a CC rule
    /// </summary>
    public partial class ContentCheckingAdd2 : TabPage
    {
        /// <summary>
        /// Used to access the active configuration service
        /// </summary>
        private MEC.ConfigurationServices.ConfigurationService m_cs;

        /// <summary>
        /// Holds the remoting helper for the current request only; a page instance is rebuilt on
        /// each request, so the methods that use it fetch it from MasterClass first, and
        /// TmrUploadStatus_Tick fetches it when it is still null.
        /// </summary>
        private IRemotingHelper _remotingHelper;

        /// <summary>
        /// Initial Page Load.
        /// </summary>
        /// <param name="sender">Ignored</param>
        /// <param name="e">Arguments, ignored</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Wraps the control in the shared top and bottom container markup, with the localized
            // title and the tab icon.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,StringsProvider1.GetString("/ContentCheckingAdd2_ascx.Title"), "~/Img/content_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Builds client script with each server control's generated ClientID embedded, since
            // the browser ids differ from the server names. addSubjectWord appends a word padded
            // with spaces to the condition box; setSubjectControls enables or disables every
            // subject control, the grid's children and the labels bound to the two option
            // checkboxes to match chkCCSubject, and keeps the import button disabled when the rule
            // query value is 'new'. The ScriptHelper validation script is appended inside the same
            // block.
            string strScript =
                "<script type=\"text/javascript\">\r\n" +
                "function addSubjectWord(word)\r\n" +
                "{\r\n" +
                "	var inputField = document.getElementById(\"" + this.TXB_SubjectCondition.ClientID + "\");\r\n" +
                "	inputField.focus()\r\n" +
                "	inputField.value = inputField.value + \" \" + word + \" \";	\r\n" +
                "}\r\n" +
                "function setSubjectControls()\r\n" +
                "{\r\n" +
                "	var subjectCheckChk= document.getElementById(\"" + chkCCSubject.ClientID + "\");\r\n" +
                "	var addKeywordBox = document.getElementById(\"" + this.TXB_SubjectCondition.ClientID + "\");\r\n" +
                "	var addBtn = document.getElementById(\"" + BTN_Add.ClientID + "\");\r\n" +
                "	var BTN_ConditionAND = document.getElementById(\"" + this.BTN_ConditionAND.ClientID + "\");\r\n" +
                "	var BTN_ConditionOR = document.getElementById(\"" + this.BTN_ConditionOR.ClientID + "\");\r\n" +
                "	var BTN_ConditionORNOT = document.getElementById(\"" + this.BTN_ConditionORNOT.ClientID + "\");\r\n" +
                "	var BTN_ConditionANDNOT = document.getElementById(\"" + this.BTN_ConditionANDNOT.ClientID + "\");\r\n" +
                "	var BTN_ConditionUPDATE = document.getElementById(\"" + this.BTN_ConditionUPDATE.ClientID + "\");\r\n" +
                "	var removeBtn = document.getElementById(\"" + BTN_Remove.ClientID + "\");\r\n" +
                "	var wholewordsChk = document.getElementById(\"" + chkWholeWordsSubj.ClientID + "\");\r\n" +
                "	var displaynameChk = document.getElementById(\"" + chkDisplayName.ClientID + "\");\r\n" +
                "	var GrdConditionSubjectList = document.getElementById(\"" + this.GrdConditionSubjectList.ClientID + "\");\r\n" +
                "	var BTN_Remove = document.getElementById(\"" + BTN_Remove.ClientID + "\");\r\n" +
                "	var BtnExportKeywords = document.getElementById(\"" + BtnExportKeywords.ClientID + "\");\r\n" +
                "	var TxtImportSubjectList = document.getElementById(\"" + FuSubjectConditions.ClientID + "\");\r\n" +
                "	var BtnImportKeywords = document.getElementById(\"" + BtnImportKeywords.ClientID + "\");\r\n" +
                "	EnableDisableControl(addKeywordBox, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(addBtn, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(removeBtn, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(wholewordsChk, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(displaynameChk, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BTN_ConditionAND, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BTN_ConditionOR, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BTN_ConditionORNOT, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BTN_ConditionANDNOT, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BTN_ConditionUPDATE, subjectCheckChk.checked);\r\n" +
                "	EnableDisableChildren(GrdConditionSubjectList, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BTN_Remove, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BtnExportKeywords, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(TxtImportSubjectList, subjectCheckChk.checked);\r\n" +
                "	EnableDisableControl(BtnImportKeywords, subjectCheckChk.checked);\r\n" +
                "   if (getQueryString('rule') == 'new') \r\n" +
                "       EnableDisableControl(BtnImportKeywords, false); \r\n" +
                "	var labels = document.getElementsByTagName(\"label\")\r\n" +
                "	for (i=0; i<labels.length; i++)\r\n" +
                "	{\r\n" +
                "		if ((labels[i].htmlFor == \"" + chkWholeWordsSubj.ClientID + "\"))\r\n" +
                "			EnableDisableControl(labels[i], subjectCheckChk.checked);\r\n" +
                "		if ((labels[i].htmlFor == \"" + chkDisplayName.ClientID + "\"))\r\n" +
                "			EnableDisableControl(labels[i], subjectCheckChk.checked);\r\n" +
                "	}\r\n" +


                "}\r\n" +
                ScriptHelper.GetScriptValidateScriptCondition(TXB_SubjectCondition, this.StringsProvider1) +
                "</script>";
            // Registered under the page type and the key "cc2"; within one request ASP.NET emits a
            // block only once per type and key.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc2", strScript);
            LbErrorSubject.ForeColor = Color.Red;

            // A new rule has no '{' part in its query value, so GetParentId cannot be used;
            // importing and status polling are switched off instead.
            if (Request.QueryString["rule"] == "new")
            {
                BtnImportKeywords.Enabled = false;
                this.TmrUploadStatusSubject.Enabled = false;
            }
            else if (!IsPostBack)
            {
                // Import status is read only on the first load of an existing rule; on later
                // postbacks the timer tick and the import handler update the label.
                this.TmrUploadStatusSubject.Enabled = false;
                _remotingHelper = MasterClass.GetRemotingHelperInstance();
                ImportStatusObj status = _remotingHelper.GetImportStatus(ItemInProgress.ContentCheckSubjectBlockList, this.GetParentId());
                // Background locks the editing controls while an import runs and starts the timer
                // to poll it; Failed and Success show the processed-item count in the localized
                // message.
                switch (status.CurrentStatus)
                {
                    case ImportStatus.Background:
                        this.LbErrorSubject.Text = StringsProvider1.GetString("importBackground");

                        this.GrdConditionSubjectList.Enabled = false;
                        this.BTN_Add.Enabled = false;
                        this.BTN_Remove.Enabled = false;
                        this.BtnExportKeywords.Enabled = false;
                        this.BtnImportKeywords.Enabled = false;
                        this.TXB_SubjectCondition.Enabled = false;

                        this.TmrUploadStatusSubject.Enabled = true;
                        break;
                    case ImportStatus.Failed:
                        LbErrorSubject.Text = String.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                        break;
                    case ImportStatus.Success:
                        LbErrorSubject.Text = String.Format(StringsProvider1.GetString("LastImportComplete"), status.ProcessedItems);
                        this.TmrUploadStatusSubject.Enabled = false;
                        break;
                    case ImportStatus.None:
                        // After a finished import, TmrUploadStatus_Tick redirects with tab=2 and
                        // subjectimport set to the processed count; that count is shown here,
                        // HTML-encoded because it comes straight from the query string.
                        if (Request.QueryString["subjectimport"] != null && Request.QueryString["tab"] == "2")
                        {
                            LbErrorSubject.Text = String.Format(StringsProvider1.GetString("LastImportComplete"), HttpUtility.HtmlEncode(Request.QueryString["subjectimport"]));
                        }
                        this.TmrUploadStatusSubject.Enabled = false;
                        break;
                    default:
                        break;
                }
            }

            // Set on every load; Bind, when it runs, sets the same header from another string key.
            this.GrdConditionSubjectList.MasterTableView.Columns[1].HeaderText = StringsProvider1.GetString("/ContentCheckingAdd5_ascx.GrdConditionListCondition");
        }


        /// <summary>
        /// Initialise the page by checking if its a new rule or a rule to be edited, then call Bind
        /// </summary>
        /// <param name="tabId">Passed in tab Location</param>
        /// <param name="obj">Passed in Query String</param>
        /// <param name="postback">Passed in bool if its a post back</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            // The cast expects obj to be a ContentRuleInfo; its three subject flags are copied
            // into the checkboxes.
            ContentRuleInfo ccri = (ContentRuleInfo)obj;
            this.chkCCSubject.Checked = ccri.checksubject;
            this.chkWholeWordsSubj.Checked = ccri.subjectwholewords;
            this.chkDisplayName.Checked = ccri.isDiplayNameChecked;

            // Only a non-empty keyword list is wrapped and written to session; for an empty list
            // the session entry is left as is and the grid is not bound here.
            if (ccri.subjectkeywords.Count > 0)
            {
                List<KeywordFilteringBody> bodyconditions = new List<KeywordFilteringBody>(ccri.subjectkeywords.Count);
                for (int iLoop = 0; iLoop < ccri.subjectkeywords.Count; iLoop++)
                {
                    // Each keyword is converted with ToString and stored with the one-argument
                    // constructor, so no operand comes with it.
                    bodyconditions.Add(new KeywordFilteringBody(ccri.subjectkeywords[iLoop].ToString()));
                }
                this.SaveCurrentBody(bodyconditions);
                this.Bind(0);
            }
        }


        /// <summary>
        /// save the data on the page
        /// </summary>
        /// <param name="obj">get the Security Profile object and populate which ever fields are in use on this page </param>
        public override object SavePage(object obj)
        {
            // Writes the checkbox states back into the same ContentRuleInfo and returns it.
            ContentRuleInfo ccri = (ContentRuleInfo)obj;
            ccri.checksubject = this.chkCCSubject.Checked;
            ccri.subjectwholewords = this.chkWholeWordsSubj.Checked;
            // Keywords are copied into the rule only for a new rule; for an existing rule
            // BTN_Add_Click and BTN_Remove_Click have already sent each change to the remoting
            // helper. The words are appended to whatever subjectkeywords already holds.
            if (Request.QueryString["rule"] != null && Request.QueryString["rule"] == "new")
            {
                foreach (KeywordFilteringBody key in this.GetCurrentBody())
                {
                    ccri.subjectkeywords.Add(key.Word);
                }
            }
            ccri.isDiplayNameChecked = this.chkDisplayName.Checked;
            return ccri;
        }


        /// <summary>
        /// Save the current Body Condition in a session variable
        /// </summary>
        /// <param name="bodyconditions">List or BodyCondition</param>
        private void SaveCurrentBody(List<KeywordFilteringBody> bodyconditions)
        {
            // Passing null drops the cache, so the next GetCurrentBody call reloads the list from
            // the remoting helper; TmrUploadStatus_Tick does this after an import.
            if (bodyconditions == null)
            {
                Session.Remove("tmpKeywordSubject");
                return;
            }
            Session["tmpKeywordSubject"] = bodyconditions;
        }


        /// <summary>
        /// Gets current in memory Body Conditions
        /// </summary>
        /// <returns>A list of Body Conditions</returns>
        private List<KeywordFilteringBody> GetCurrentBody()
        {
            // Returns the cached list when present; handlers change this list and then store it
            // again with SaveCurrentBody.
            if (Session["tmpKeywordSubject"] != null)
            {
                return (List<KeywordFilteringBody>)Session["tmpKeywordSubject"];
            }
            List<KeywordFilteringBody> bodyconditions = new List<KeywordFilteringBody>();
            try
            {
                // For a new rule an empty list is returned without caching it, so a fresh empty
                // list comes back on each call until a handler saves one.
                if (Request.QueryString["rule"] != null && Request.QueryString["rule"] == "new")
                {
                    return bodyconditions;
                }
                IRule rule = null;
                try
                {
                    // The rule is read through the configuration service and closed after the
                    // keywords are loaded; if the service cannot be reached the error is traced
                    // and the user is sent to the error page.
                    this.m_cs = MasterClass.GetConfigurationServiceInstance();
                    rule = m_cs.Read(Request.QueryString["rule"]);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("error: " + Request.FilePath + "- Could not access Configuration Services, " + ex.ToString(), "ConfigurationUI");
                    this.Page.Response.Redirect("error.aspx?id=1", true);
                }
                string parentid = string.Empty;
                // The parent id is the rule value from its last '{' to the end, braces included,
                // e.g. "abc{12}" gives "{12}"; with no '{' an empty id is passed. GetParentId cuts
                // at the first '{' instead, so the two agree when the value holds a single '{'.
                int pos = Request.QueryString["rule"].LastIndexOf('{');
                if (pos != -1)
                {
                    parentid = Request.QueryString["rule"].Substring(pos);
                }
                // The subject keywords come from the remoting helper, not from the rule object;
                // PopulateBodyConditions fills bodyconditions from them before the result is
                // cached.
                List<string> bodyKeywords = MasterClass.GetRemotingHelperInstance().GetContentCheckSubjectList(parentid);
                ContentCheckingHelper.PopulateBodyConditions(bodyconditions, bodyKeywords);
                rule.Close();
                this.m_cs = null;
                this.SaveCurrentBody(bodyconditions);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the user is redirected to the error page.
                MasterClass.LogError("ContentCheckingAdd2 in Load Condition: " + ex);
                this.Page.Response.Redirect("error.aspx?id=1", true);
            }
            return bodyconditions;
        }


        /// <summary>
        /// Code generated by interface Builder
        /// </summary>
        /// <param name="e">ignored</param>
        protected override void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, so StringsProvider1 is initialised
            // before the Init event is raised.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Code auto generated by WebInterface Builder
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }


        /// <summary>
        /// Export the blocklist to file. Each blocklist occurance on a new line.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void BtnExportKeywordsClick(object sender, EventArgs e)
        {
            LbErrorSubject.Text = "";
            // ClearContent drops any buffered page output so the download holds only the XML; the
            // header makes the browser save it as exported_Keywords.xml.
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_Keywords.xml");
            // Writes the rowset XML layout, one z:row element per keyword with the word in its
            // entry attribute.
            Response.Write("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
            Response.Write("<rs:data>");
            List<KeywordFilteringBody> bodyconditions = GetCurrentBody();
            foreach (KeywordFilteringBody bodycondition in bodyconditions)
            {
                // Escapes the five XML special characters, ampersand first so the entities added
                // after it are not escaped twice, because the word is placed inside a
                // single-quoted attribute.
                string word = bodycondition.Word.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");

                // Skips "||" and any word of two characters or fewer; the length is taken after
                // escaping, so "ab" is skipped but "a&" becomes "a&amp;" and is written.
                if (word != "||" && word.Length > 2)
                {
                    Response.Write("<z:row entry='" + word + "'/>");
                }
            }
            Response.Write("</rs:data>");
            Response.Write("</xml>");
            // Response.End stops the page so none of its markup is appended to the file.
            Response.End();
        }

        /// <summary>
        /// Binds the Datagrid with current in memory conditions
        /// </summary>
        /// <param name="page">current page of datagrid to be display</param>
        private void Bind(int page)
        {
            // Sets the page first, then binds the cached list; if view state holds
            // subject_TopCheckBox, every keyword's IsSelected is set to that value before binding.
            this.GrdConditionSubjectList.CurrentPageIndex = page;

            List<KeywordFilteringBody> keywordList = GetCurrentBody();

            if (this.ViewState["subject_TopCheckBox"] != null)
            {
                for (int iLoop = 0; iLoop < keywordList.Count; iLoop++)
                {
                    keywordList[iLoop].IsSelected = (bool)this.ViewState["subject_TopCheckBox"];
                }
            }


            this.GrdConditionSubjectList.DataSource = keywordList;
            this.GrdConditionSubjectList.DataBind();
            this.GrdConditionSubjectList.MasterTableView.Columns[1].HeaderText = StringsProvider1.GetString("/ContentChecking.Condition");
        }

        /// <summary>
        /// Handles the NeedDataSource event of the grdKeywordLevel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Telerik.Web.UI.GridNeedDataSourceEventArgs" /> instance containing the event data.</param>
        protected void GrdConditionSubjectList_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            // Hands the RadGrid the same cached list whenever it asks for data, such as on paging,
            // without calling DataBind.
            this.GrdConditionSubjectList.DataSource = GetCurrentBody();
        }


        /// <summary>
        /// On GridView selected Index change, Populate the word/phrase and Body Manipulation fields of the selected item.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void GrdConditionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                MasterClass.LogDebug("Selected Index Changed");
                // Copies the selected row's Word into the condition box for editing; Operand is
                // read only for the debug log. Any failure, such as a missing selected value, is
                // logged and the box is left unchanged.
                string word = this.GrdConditionSubjectList.SelectedValues["Word"].ToString();
                string operand = this.GrdConditionSubjectList.SelectedValues["Operand"].ToString();
                this.TXB_SubjectCondition.Text = word;
                MasterClass.LogDebug("word: " + word + " Operand: " + operand);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("GrdConditionList_SelectedIndexChanged - " + ex);
            }
        }


        /// <summary>
        /// Handler for Import Button.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void BtnImportKeywordsClick(object sender, EventArgs e)
        {
            // Import needs a parent id, which a new rule does not have.
            if (Request.QueryString["rule"] == "new")
            {
                LbErrorSubject.Text = StringsProvider1.GetString("importNewRuleErr");
                return;
            }
            // An import in progress is detected from the label text, which a Label keeps across
            // postbacks in view state; the label is then set to the background message before the
            // upload is checked, and the later branches overwrite it on failure.
            if (this.LbErrorSubject.Text == StringsProvider1.GetString("importBackground"))
            {
                LbErrorSubject.Text = StringsProvider1.GetString("importAlreadyInProgress");
                return;
            }
            this.LbErrorSubject.Text = StringsProvider1.GetString("importBackground");

            try
            {
                if (FuSubjectConditions.HasFile)
                {
                    // Only names whose last three letters are txt or xml, in any case, are
                    // accepted.
                    if (this.FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("txt") || this.FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("xml"))
                    {
                        // Rewinds the posted stream and copies it into memory in 16 KB chunks, so
                        // the remote call receives the whole file as one byte array.
                        this.FuSubjectConditions.PostedFile.InputStream.Position = 0;
                        using (MemoryStream file = new MemoryStream())
                        {
                            byte[] buffer = new byte[16 * 1024];
                            int bytesRead;
                            while ((bytesRead = this.FuSubjectConditions.PostedFile.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                file.Write(buffer, 0, bytesRead);
                            }
                            file.Position = 0;
                            string fileType = string.Empty;
                            if (this.FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("txt"))
                                fileType = "txt";
                            if (this.FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("xml"))
                                fileType = "xml";

                            // The import is started with the file bytes, the parent id, the
                            // current keyword count and the file type; the timer is then enabled
                            // to poll its progress.
                            MasterClass.GetRemotingHelperInstance().ImportContentCheckSubjectList(file.ToArray(), this.GetParentId(), this.GetCurrentBody().Count, fileType);
                        }
                        this.TmrUploadStatusSubject.Enabled = true;
                    }
                    else
                    {
                        LbErrorSubject.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    LbErrorSubject.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");

                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: BtnImportKeywordsClick " + ex);
                // Any exception is logged and shown as a failed import with zero items.
                LbErrorSubject.Text = String.Format(StringsProvider1.GetString("ImportFailed"), 0);
            }
        }


        /// <summary>
        /// Gets the unique parent id for the file currently being edited
        /// </summary>
        /// <returns></returns>
        private string GetParentId()
        {
            // Returns the rule value from its first '{' to the end; it throws when the rule value
            // is missing or holds no '{', so callers first exclude a new rule.
            return Request.QueryString["rule"].Substring(Request.QueryString["rule"].IndexOf('{'));
        }


        /// <summary>
        /// Add button click handler
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void BTN_Add_Click(object sender, EventArgs e)
        {
            // strOperand stays empty for a new rule, where nothing is sent to the remoting helper.
            string strOperand = string.Empty;
            List<KeywordFilteringBody> bodyconditions = GetCurrentBody();
            // Duplicates are found by exact, case-sensitive match of the untrimmed text against
            // existing words; blank input or a duplicate shows the invalid keyword message.
            int pos = bodyconditions.FindIndex(delegate (KeywordFilteringBody key) { return key.Word.Equals(TXB_SubjectCondition.Text); });

            if (!string.IsNullOrEmpty(TXB_SubjectCondition.Text.Trim()) && pos < 0)
            {
                if (Request.QueryString["rule"] != null && Request.QueryString["rule"] != "new")
                {
                    List<ContCheckSubBodyObj> keywordObjList = new List<ContCheckSubBodyObj>();
                    string parentId = GetParentId();
                    // For an existing rule the text is split by Parse into one object per part and
                    // sent to the remoting helper at once.
                    keywordObjList.AddRange(this.Parse(this.TXB_SubjectCondition.Text, parentId));
                    _remotingHelper = MasterClass.GetRemotingHelperInstance();
                    UpdateResults result = _remotingHelper.AddContentCheckSubjectList(keywordObjList);
                    // A null sender means the call came from BTN_ConditionUPDATE_Click, which sets
                    // its own message, so the result message is shown only for a real click.
                    if (sender != null)
                    {
                        switch (result)
                        {
                            case UpdateResults.Success:
                                LbErrorSubject.Text = StringsProvider1.GetString("KeywordFiltering_SavedToDB");
                                break;
                            case UpdateResults.ItemAlreadyInDb:
                                LbErrorSubject.Text = StringsProvider1.GetString("KeywordFiltering_AlreadyInList");
                                break;
                            case UpdateResults.Failed:
                                LbErrorSubject.Text = StringsProvider1.GetString("KeywordFiltering_FailedToAdd");
                                break;
                            default:
                                break;
                        }
                    }

                    // If the remote add fails or the item is already stored, the grid is rebound
                    // and the local list is left unchanged.
                    if (result != UpdateResults.Success)
                    {
                        Bind(this.GrdConditionSubjectList.CurrentPageIndex);
                        return;
                    }

                    // Parse always returns at least one item. Several parts have their operands
                    // joined with ';', e.g. "a AND b" with three existing keywords gives
                    // "536870915;285212676"; BTN_Remove_Click splits this string back by position.
                    if (keywordObjList.Count > 1)
                        strOperand = string.Join(";", keywordObjList.Select(k => k.Operand.ToString()).ToArray());
                    else
                        strOperand = keywordObjList[0].Operand;
                }

                // The full typed text is kept as a single grid row with the combined operand, then
                // cached and the box cleared.
                bodyconditions.Add(new KeywordFilteringBody(TXB_SubjectCondition.Text, strOperand));
                this.SaveCurrentBody(bodyconditions);
                TXB_SubjectCondition.Text = string.Empty;
            }
            else
            {
                this.LbErrorSubject.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword");
            }

            Bind(this.GrdConditionSubjectList.CurrentPageIndex);
        }


        /// <summary>
        /// Maps Operand from input string
        /// </summary>
        /// <param name="conditionString">the results from the text boxes </param>
        /// <param name="parentId">unique id for the body condition </param>
        /// <returns>List of Body Condition objects</returns>
        private List<ContCheckSubBodyObj> Parse(string conditionString, string parentId)
        {
            List<ContCheckSubBodyObj> bodyconditions = new List<ContCheckSubBodyObj>();
            // StartCount begins at the current keyword count and is added to each part's operand,
            // rising by one per part.
            int StartCount = this.GetCurrentBody().Count;
            // Text with no spaced operator becomes one part whose operand is just the count.
            if (conditionString.IndexOf(" AND ") == -1 &&
                conditionString.IndexOf(" OR ") == -1 &&
                conditionString.IndexOf(" AND NOT ") == -1 &&
                conditionString.IndexOf(" OR NOT ") == -1)
            {
                bodyconditions.Add(new ContCheckSubBodyObj(parentId, conditionString, StartCount.ToString()));
                StartCount++;
                return bodyconditions;
            }

            // The two-word operators are replaced before " AND " and " OR ", otherwise " AND NOT "
            // would be cut at " AND " and leave "NOT " in the next part. Each operator becomes one
            // control character so Split can cut on all four at once.
            string conditionStringMod = conditionString.Replace(" AND NOT ", char.ConvertFromUtf32(0x04));
            conditionStringMod = conditionStringMod.Replace(" OR NOT ", char.ConvertFromUtf32(0x05));
            conditionStringMod = conditionStringMod.Replace(" OR ", char.ConvertFromUtf32(0x03));
            conditionStringMod = conditionStringMod.Replace(" AND ", char.ConvertFromUtf32(0x02));

            string[] strCollection = conditionStringMod.Split((char)0x02, (char)0x03, (char)0x04, (char)0x05);
            for (int i = 0; i < strCollection.Length; i++)
            {
                int operand = 0;
                //This is the First full condition
                if (i == 0)
                {
                    //We can ignore "AND" / "OR" here as they are the same
                    operand = 536870912;
                }
                else
                {
                    // The loop trims conditionStringMod past each part, so for every part after
                    // the first its first character is the separator before that part, which picks
                    // the operand.
                    switch (conditionStringMod.Substring(0, 1))
                    {
                        case "\x02":
                            operand = 16777216;
                            break;
                        case "\x03":
                            operand = 0;
                            break;
                        case "\x04":
                            operand = 1090519040;
                            break;
                        case "\x05":
                            operand = 1073741824;
                            break;
                    }
                }

                // The last part gets 268435456 added. With StartCount 3, "a AND b" becomes
                // "a\x02b"; "a" gets 536870912 + 3 = 536870915, the string is trimmed to "\x02b",
                // and "b" gets 16777216 + 268435456 + 4 = 285212676.
                if (i == (strCollection.Length - 1))
                {
                    operand = operand + 268435456; //Final Condition of the set. 
                }
                bodyconditions.Add(new ContCheckSubBodyObj(parentId, strCollection[i], (operand + StartCount).ToString()));
                StartCount++;
                // Removes everything up to the end of the current part, found with IndexOf, so the
                // next separator moves to the front.
                conditionStringMod = conditionStringMod.Remove(0, conditionStringMod.IndexOf(strCollection[i]) + strCollection[i].Length);
            }
            return bodyconditions;
        }


        /// <summary>
        /// Removes the selecteed Body Conditions
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void BTN_Remove_Click(object sender, EventArgs e)
        {
            MasterClass.LogDebug("BTN_ConditionREMOVE_Click");
            try
            {
                List<KeywordFilteringBody> removeCondition = new List<KeywordFilteringBody>();
                List<KeywordFilteringBody> bodyconditions = GetCurrentBody();

                // Rows are chosen by their chkIsEnabled checkbox, found with the recursive
                // FindControl below, and matched to the cached list by the Word cell text; the
                // first entry with that exact word is taken.
                foreach (GridDataItem item in this.GrdConditionSubjectList.Items)
                {
                    var chkIsEnabled = (CheckBox)this.FindControl(item, "chkIsEnabled");
                    if (chkIsEnabled != null && chkIsEnabled.Checked)
                    {
                        string domain = ((Telerik.Web.UI.GridEditableItem)item)["Word"].Text;
                        int pos = bodyconditions.FindIndex(delegate (KeywordFilteringBody wbD) { return wbD.Word == domain; });
                        if (pos >= 0)
                        {
                            removeCondition.Add(bodyconditions[pos]);
                        }
                    }
                }
                if (removeCondition.Count > 0)
                {
                    MasterClass.LogDebug("Marked for Delete: " + removeCondition.Count);
                    List<ContCheckSubBodyObj> keywordObjList = new List<ContCheckSubBodyObj>();
                    string parentId = string.Empty;
                    // Only an existing rule has a parent id and a stored copy to delete from; for
                    // a new rule the words are just dropped from the session list.
                    if (Request.QueryString["rule"] != null && Request.QueryString["rule"] != "new")
                    {
                        parentId = GetParentId();
                    }

                    foreach (KeywordFilteringBody remover in removeCondition)
                    {
                        bodyconditions.Remove(remover);
                        if (Request.QueryString["rule"] != null && Request.QueryString["rule"] != "new")
                        {
                            // A merged row, whose operand holds ';', is re-split with Parse to get
                            // its part words, and each word is paired by position with the operand
                            // stored by BTN_Add_Click; Parse's own operands are not used.
                            if (remover.Operand.IndexOf(';') > 0)
                            {
                                MasterClass.LogDebug("Merged Condition Splitting");
                                string[] operandList = remover.Operand.Split(';');
                                var parseCondition = this.Parse(remover.Word, parentId);
                                int nLoop = 0;
                                foreach (var condition in parseCondition)
                                {
                                    MasterClass.LogDebug("Word: " + condition.Word + " Operand: " + operandList[nLoop]);
                                    keywordObjList.Add(new ContCheckSubBodyObj(parentId, condition.Word, operandList[nLoop]));
                                    nLoop++;
                                }
                            }
                            else
                            {
                                MasterClass.LogDebug("Single Condition");
                                MasterClass.LogDebug("Word: " + remover.Word + " Operand: " + remover.Operand);
                                keywordObjList.Add(new ContCheckSubBodyObj(parentId, remover.Word, remover.Operand));
                            }
                        }
                    }
                    if (Request.QueryString["rule"] != null && Request.QueryString["rule"] != "new")
                    {
                        _remotingHelper = MasterClass.GetRemotingHelperInstance();
                        // ItemNotFound is reported the same as a deletion, so a word missing
                        // remotely still leaves the local removal in place.
                        switch (_remotingHelper.DeleteContentCheckSubjectList(keywordObjList))
                        {
                            case UpdateResults.Success:
                            case UpdateResults.ItemNotFound:
                                LbErrorSubject.Text = StringsProvider1.GetString("KeywordFiltering_ConditionDelete");
                                break;
                            case UpdateResults.Failed:
                                LbErrorSubject.Text = StringsProvider1.GetString("KeywordFiltering_FailedToDelete");
                                break;
                            default:
                                break;
                        }
                    }
                    // The local list is saved whatever the remote result was.
                    this.SaveCurrentBody(bodyconditions);
                }
                else
                {
                    MasterClass.LogDebug("Notting Marked For Delete");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: BlockList BtnRemoveClick: " + ex);
            }
            // Always rebinds to the first page, also after an exception, since the list may now
            // span fewer pages.
            Bind(0);
        }


        /// <summary>
        /// Gets the selected items string and merges it together with the selected Operator, Then attempts to parse the result and re-show the string as a combination
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void BTN_ConditionUPDATE_Click(object sender, EventArgs e)
        {
            bool listRecreated = false;
            // ContentCheckingHelper works on the grid's selection and the cached list, using Parse
            // for conditions, and reports through listRecreated whether the list must be stored
            // again.
            bool updated = ContentCheckingHelper.ProcessConditionUpdate(this.Request, this.GrdConditionSubjectList, this.GetCurrentBody(), true, this.Parse, ref listRecreated);
            if (listRecreated)
            {
                SaveCurrentBody(this.GetCurrentBody());
            }
            if (updated)
            {
                // BTN_Add_Click adds whatever TXB_SubjectCondition now holds; the null sender
                // hides its result message and the Updated message is set after it.
                this.BTN_Add_Click(null, null);
                this.LbErrorSubject.Text = StringsProvider1.GetString("KeywordFiltering_Updated");
            }
        }


        /// <summary>
        /// Check the import status every time the timer ticks.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        protected void TmrUploadStatus_Tick(object sender, EventArgs e)
        {
            ImportStatusObj status;
            try
            {
                // The helper field is empty on each new request, so it is fetched on the first
                // tick of that request.
                if (this._remotingHelper == null)
                {
                    this._remotingHelper = MasterClass.GetRemotingHelperInstance();
                }
                status = _remotingHelper.GetImportStatus(ItemInProgress.ContentCheckSubjectBlockList, this.GetParentId());

            }
            catch (Exception ex)
            {
                MasterClass.LogError(" getting import status: " + ex);
                //will show that import is not in progress
                status = new ImportStatusObj();
            }

            // None and any other status leave the label unchanged.
            switch (status.CurrentStatus)
            {
                case ImportStatus.Background:
                    LbErrorSubject.Text = StringsProvider1.GetString("importBackground");
                    break;
                case ImportStatus.Failed:
                    LbErrorSubject.Text = String.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                    break;
                case ImportStatus.Success:
                    // After success the session cache is dropped so the imported words are
                    // reloaded, and the page is redirected with tab=2 and the processed count,
                    // which Page_Load then shows. The raw URL is cut at its first '&', e.g.
                    // "/p.aspx?rule=x{1}&tab=2" with 40 items becomes
                    // "/p.aspx?rule=x{1}&tab=2&subjectimport=40".
                    SaveCurrentBody(null);
                    string url;
                    // With no '&' the parameters are appended to the whole raw URL, which relies
                    // on it already holding the rule query string.
                    if (Request.RawUrl.IndexOf('&') > 0)
                    {
                        url = Request.RawUrl.Remove(Request.RawUrl.IndexOf('&')) + "&tab=2&subjectimport=" + status.ProcessedItems.ToString();
                    }
                    else
                    {
                        url = Request.RawUrl + "&tab=2&subjectimport=" + status.ProcessedItems.ToString();
                    }
                    // Response.Redirect with one argument ends the response.
                    Response.Redirect(url);
                    break;
                case ImportStatus.FailNotSupported:
                    LbErrorSubject.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    break;
                case ImportStatus.UploadedFileNotFound:
                    LbErrorSubject.Text = StringsProvider1.GetString("ImportFileNotFound");
                    break;
            }
        }

        /// <summary>
        /// Depth-first search for a control by id: Control.FindControl looks only within the
        /// control's naming container, so each child is searched in turn and the first match is
        /// returned, or null when none is found.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control returnControl = control.FindControl(controlName);
            if (returnControl == null)
            {
                foreach (Control c in control.Controls)
                {
                    returnControl = FindControl(c, controlName);
                    if (returnControl != null)
                    {
                        break;
                    }
                }
            }
            return returnControl;
        }
    }
}
