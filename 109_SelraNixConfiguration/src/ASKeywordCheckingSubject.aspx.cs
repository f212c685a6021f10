/*
 * Edits the list of subject keyword conditions used by spam content checking, along with two
 * on/off flags, as one tab of a configuration page. InitPage loads the conditions into ViewState.
 * Each handler (add, update, remove, select-all, search, paging) reads that stored list, changes
 * it, stores it back and rebinds the Telerik grid. SavePage copies the stored list and both
 * checkboxes back into the configuration object. Importing hands an uploaded file to a remoting
 * helper that works in the background, and a timer polls its status and reloads the list when it
 * succeeds. Export streams the working list as an XML rowset download.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// The page's working state is the condition list stored in ViewState under
    /// tmpASKeywordSubject. InitPage has to store it before any handler runs, because
    /// GetCurrentBody returns null when nothing is stored.
    /// </summary>
    public class ASKeywordCheckingSubject : TabPage
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        /// <summary>
        /// Saved as IsBlockSubject. In the browser, its checked state drives setSubjectControls,
        /// which enables or disables every control that edits the list.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox CHK_CCBody;
        protected System.Web.UI.WebControls.Literal LtConditionEntry;
        protected System.Web.UI.WebControls.Literal LtEditCondition;
        protected System.Web.UI.WebControls.TextBox TXB_SubjectCondition;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionAND;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionOR;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionANDNOT;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionORNOT;
        protected System.Web.UI.WebControls.Button BTN_ConditionADD;
        protected System.Web.UI.WebControls.Button BTN_ConditionUPDATE;
        protected System.Web.UI.WebControls.Literal LtConditionsList;
        protected System.Web.UI.WebControls.Literal LtConditionDesc;
        protected System.Web.UI.WebControls.Label lblSearch;
        protected System.Web.UI.WebControls.TextBox txtSearch;
        protected System.Web.UI.WebControls.Button btnSubjectSearch;
        protected System.Web.UI.WebControls.Literal LtCurrentConditions;
        /// <summary>
        /// Rows are identified by the data key Condition. Update, remove and selection all find the
        /// matching entry by this condition text, not by position.
        /// </summary>
        protected Telerik.Web.UI.RadGrid GrdConditionSubjectList;
        protected System.Web.UI.WebControls.Button BTN_ConditionREMOVESubject;
        protected System.Web.UI.WebControls.Button BtnExportCondition;
        protected System.Web.UI.WebControls.Label lbDescEmailUpload;
        protected System.Web.UI.WebControls.FileUpload FuSubjectConditions;
        protected System.Web.UI.WebControls.Label LbConditionSubjectError;
        protected System.Web.UI.WebControls.Button BtnConditionsImport;
        protected System.Web.UI.WebControls.Label LbImportNote;
        /// <summary>
        /// Saved as IsScanSendersDisplayNames. The client script enables or disables it, and its
        /// label, together with the other list controls.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox chkScanSendersDisplay;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        /// <summary>
        /// Supplies the localized messages and the alert texts placed in the client script. It is
        /// initialized in OnInit before base.OnInit runs.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// Polls the import status. It is switched on only while a background import is processing:
        /// on first load, after an upload hands off, and in each tick that still sees Processing.
        /// </summary>
        protected System.Web.UI.Timer TmrUploadSubjectStatus;
        protected Telerik.Web.UI.RadAjaxManagerProxy radAjaxPrxoy;

        /// <summary>
        /// Runs on every request and rebuilds the container header and footer and the client
        /// script. Only the first, non-postback load also asks the server whether an import is
        /// already running.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The header is built from the localized title and a fixed image path. SuffixContainer
            // gets the matching closing markup.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(
                this.Page, StringsProvider1.GetString("/ASKeywordCheckingSubject_ascx.Title")
                , "~/Img/spam_keyword_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Each function embeds the server-generated ClientID of the controls it touches, so
            // the script is rebuilt after the controls exist. addSubjectCondition returns true
            // only when the trimmed text is non-empty and validateSubjectCondition, supplied by
            // ScriptHelper, passes. setSubjectControls sets every list-editing control and the
            // scan-display label from the CHK_CCBody checkbox.
            string script = "<script type=\"text/javascript\">\r\n" +
                "function addSubjectWord(word)\r\n" +
                "{\r\n" +
                    "\tvar inputField = document.getElementById(\"" + TXB_SubjectCondition.ClientID + "\");\r\n" +
                    "\tinputField.focus()\r\n" +
                    "\tinputField.value = inputField.value + \" \" + word + \" \";\t\r\n" +
                "}\r\n" +
            "function addSubjectCondition()\r\n" +
            "{\r\n" +
                "\tvar inputField = document.getElementById(\"" + TXB_SubjectCondition.ClientID + "\");\r\n" +
                "\tvar valid = false;\r\n" +
                "\tvalid = validateSubjectCondition();\r\n" +
               "   if (inputField.value.trim().length == 0) \r\n" +
                "\t{\r\n" +
                "\t    alert('" + StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword") + "')\r\n" +
               "       return false;\t}\r\n" +
                "\telse if (inputField.value != \"\" && valid==true)\r\n" +
                "\t{\r\n" +
               "       return true;\t}\r\n" +
            "}\r\n" +
            "\r\n" +
            "function updateSubjectSelected()\r\n" +
            "{\r\n" +
                "\tvar inputField = document.getElementById(\"" + TXB_SubjectCondition.ClientID + "\");\r\n" +
                "\tvar valid = validateSubjectCondition();\r\n" +
                "\tsIdx = lbConditions.selectedIndex;\r\n" +
               "   if (inputField.value.trim().length == 0) \r\n" +
                "\t{\r\n" +
                "\t    alert('" + StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword") + "')\r\n" +
                "\t}\r\n" +
                "\telse \r\n" +
                "\t{\r\n" +
                "\t    if (sIdx > -1 && valid==true)\r\n" +
                "\t    {\r\n" +
                "\t    \tremoveCondition();\r\n" +
                "\t    \tinsertCondition(sIdx);\r\n" +
                "\t    }\r\n" +
                "\t}\r\n" +
            "}\r\n" +
            "function setSubjectControls()\r\n" +
            "{\r\n" +
                "\tvar bodyCheckChk= document.getElementById(\"" + CHK_CCBody.ClientID + "\");\r\n" +
                "\tvar conditionaddBox = document.getElementById(\"" + TXB_SubjectCondition.ClientID + "\");\r\n" +
                "\tvar addCBtn = document.getElementById(\"" + BTN_ConditionAND.ClientID + "\");\r\n" +
                "\tvar removeCBtn = document.getElementById(\"" + BTN_ConditionREMOVESubject.ClientID + "\");\r\n" +
                "\tvar updateCBtn = document.getElementById(\"" + BTN_ConditionUPDATE.ClientID + "\");\r\n" +
                "\tvar ANDCBtn = document.getElementById(\"" + BTN_ConditionAND.ClientID + "\");\r\n" +
                "\tvar ORCBtn = document.getElementById(\"" + BTN_ConditionOR.ClientID + "\");\r\n" +
                "\tvar ANDNOTCBtn = document.getElementById(\"" + BTN_ConditionANDNOT.ClientID + "\");\r\n" +
                "\tvar ORNOTCBtn = document.getElementById(\"" + BTN_ConditionORNOT.ClientID + "\");\r\n" +
                "\tvar wholewordsChk = document.getElementById(\"" + chkScanSendersDisplay.ClientID + "\");\r\n" +
                "\tvar BTN_ConditionADD = document.getElementById(\"" + BTN_ConditionADD.ClientID + "\");\r\n" +
                "\tvar GrdConditionList = document.getElementById(\"" + GrdConditionSubjectList.ClientID + "\");\r\n" +
                "\tvar BTN_ConditionREMOVE = document.getElementById(\"" + BTN_ConditionREMOVESubject.ClientID + "\");\r\n" +
                "\tvar BtnExportCondition = document.getElementById(\"" + BtnExportCondition.ClientID + "\");\r\n" +
                "\tvar TxtFuConditions = document.getElementById(\"" + FuSubjectConditions.ClientID + "\");\r\n" +
                "\tvar BtnConditionsImport = document.getElementById(\"" + BtnConditionsImport.ClientID + "\");\r\n" +
                "\tvar tdSubjectConditions = document.getElementById('tdSubjectConditions');\r\n" +
                "\tvar btnSubjectSearch = document.getElementById(\"" + btnSubjectSearch.ClientID + "\");\r\n" +
                "\tvar txtSearch = document.getElementById(\"" + txtSearch.ClientID + "\");\r\n" +
                "\tEnableDisableControl(BTN_ConditionADD, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(conditionaddBox, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(addCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(removeCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(updateCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(ANDCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(ORCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(ANDNOTCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(ORNOTCBtn, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(wholewordsChk, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableChildren(GrdConditionList, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(BTN_ConditionREMOVE, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(BtnExportCondition, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(TxtFuConditions, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(BtnConditionsImport, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(tdSubjectConditions, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(btnSubjectSearch, bodyCheckChk.checked);\r\n" +
                "\tEnableDisableControl(txtSearch, bodyCheckChk.checked);\r\n" +
                "\tvar labels = document.getElementsByTagName(\"label\");\r\n" +
                "\tfor (i=0; i<labels.length; i++)\r\n" +
                "\t{\r\n" +
                "\t\tif ((labels[i].htmlFor == \"" + chkScanSendersDisplay.ClientID + "\"))\r\n" +
                "\t\t\tEnableDisableControl(labels[i], bodyCheckChk.checked);\r\n" +
                "\t}\r\n" +
            "}\r\n" +
            "" + ScriptHelper.GetScriptValidateScriptCondition(TXB_SubjectCondition, StringsProvider1) +
            "function IsSubjectConditionListFull() \r\n" +
            "{\r\n" +
            "   if (LB_Conditions.options.length > 0) \r\n" +
            "       return true; \r\n" +
            "   else \r\n" +
            "   { \r\n" +
            "       alert('" + StringsProvider1.GetString("noItemsExport") + "'); \r\n" +
            "       return false; \r\n" +
            "   } \r\n" +
            "}\r\n" +
            "function ConfirmImport()                                                                        \r\n" +
            "{                                                                                               \r\n" +
            "    if(confirm('" + StringsProvider1.GetString("/ASKeywordCheckingSubject_ascx.ConfirmImport") + "')) \r\n" +
            "    {                                                                                           \r\n" +
            "        return true;                                                                            \r\n" +
            "    }                                                                                           \r\n" +
            "    else                                                                                        \r\n" +
            "        return false;                                                                           \r\n" +
            "}                                                                                               \r\n" +
            "</script>";
            // ClientScript emits a block only once per type and key pair. Registering again under
            // the same type and key on this page adds nothing.
            this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc5", script);

            LbConditionSubjectError.ForeColor = Color.Red;
            // Only the initial GET checks the import status. On postbacks the timer tick and the
            // import handler keep the label up to date.
            if (!IsPostBack)
            {
                // Check if there is an import action in progress.
                ImportStatusObj importStatus = MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.SpamContentConditionSubj);

                // The timer starts off and is switched on only for Processing, so an idle or
                // finished import does not start polling.
                TmrUploadSubjectStatus.Enabled = false;
                // Only Processing and Error are handled on first load. Any other status leaves the
                // label empty here, unlike TmrUploadStatus_Tick, which also reports success and
                // file problems.
                switch (importStatus.CurrentStatus)
                {
                    case ImportStatus.Processing:
                        TmrUploadSubjectStatus.Enabled = true;
                        // This exact text also acts as a marker. BtnConditionsImportClick compares
                        // the label against it to refuse a second upload while one is running.
                        LbConditionSubjectError.Text = StringsProvider1.GetString("importBackground");
                        break;
                    case ImportStatus.Error:
                        
                            // ProcessedItems fills the format placeholder. For example, an import
                            // that failed after 40 rows shows the ImportFailed text with 40 in it.
                            LbConditionSubjectError.Text = String.Format(StringsProvider1.GetString("ImportFailed"), importStatus.ProcessedItems);

                        break;
                }
            }
        }

        /// <summary>
        /// Checks the trimmed textbox text against the stored list in a fixed order: duplicate
        /// (ignoring case), then empty, then angle brackets. Only when all three pass is a new
        /// condition, built with false and the text, appended and stored. The grid is rebound on
        /// the current page whatever the outcome.
        /// </summary>
        protected void BTN_ConditionADD_Click(object sender, System.EventArgs e)
        {
            List<MEC.Configuration.Base.SpamContentCheckingConditionObj> result = GetCurrentBody();

            
            // A null textbox value becomes empty before trimming. For example, "  Free Money "
            // becomes "Free Money", which matches an existing "free money" and is rejected as a
            // duplicate.
            string newCondition = (TXB_SubjectCondition.Text ?? string.Empty).Trim();
            // Null entries and entries with a null Condition are skipped, so they never count as
            // duplicates.
            int i = result.FindIndex(condition => condition != null
                                         && condition.Condition != null
                                         && condition.Condition.Equals(newCondition, StringComparison.OrdinalIgnoreCase));

            // The duplicate test runs before the empty test. An empty entry therefore reports
            // AlreadyInList if the list already holds an empty condition, and invalidKeyword
            // otherwise.
            if (i > -1)
            {
                // insert was not successfull. Duplicate entry.
                LbConditionSubjectError.Text = StringsProvider1.GetString("KeywordFiltering_AlreadyInList");
            }
            else if (string.IsNullOrEmpty(newCondition))
            {
                LbConditionSubjectError.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword");
            }
            else if (!IsValidSubjectConditionText(newCondition))
            {
                LbConditionSubjectError.Text = "Condition contains invalid characters.";
            }
            else
            {
                MEC.Configuration.Base.SpamContentCheckingConditionObj condition = new MEC.Configuration.Base.SpamContentCheckingConditionObj(false, newCondition);
                result.Add(condition);
                SaveCurrentBody(result);
                // The textbox is cleared only on success, so rejected text stays in place for
                // correction.
                TXB_SubjectCondition.Text = string.Empty;
            }

            Bind(GrdConditionSubjectList.CurrentPageIndex);
        }

        /// <summary>
        /// Every rebind also deduplicates the stored list with ConditionComparer and stores the
        /// result, so the working list is cleaned as a side effect. The comparer decides which
        /// entries count as equal.
        /// </summary>
        private void Bind(int page)
        {
            GrdConditionSubjectList.CurrentPageIndex = page;

            var list = GetCurrentBody();
            ConditionComparer comparer = new ConditionComparer();
            list = list.Distinct(comparer).ToList();
            SaveCurrentBody(list);


            // search
            if (ViewState["SubjectSearchClick"] != null)
            {
                BtnSearchClick(null, null);
                return;
            }

            GrdConditionSubjectList.DataSource = list;
            GrdConditionSubjectList.DataBind();
        }

        /// <summary>
        /// ViewState carries the list between postbacks, so the list and its
        /// SpamContentCheckingConditionObj items must be serializable. The list's size also adds to
        /// every page's ViewState.
        /// </summary>
        private void SaveCurrentBody(List<MEC.Configuration.Base.SpamContentCheckingConditionObj> conditions)
        {
            ViewState["tmpASKeywordSubject"] = conditions;
        }

        /// <summary>
        /// Returns null when nothing has been stored under the key, so InitPage must run first on a
        /// fresh page.
        /// </summary>
        private List<MEC.Configuration.Base.SpamContentCheckingConditionObj> GetCurrentBody()
        {
            return (List<MEC.Configuration.Base.SpamContentCheckingConditionObj>)ViewState["tmpASKeywordSubject"];
        }

        /// <summary>
        /// Replaces the text of the condition selected in the grid. It reads the selected row's key
        /// and validates the new text. It rejects the change if another entry already has that
        /// text, then rewrites the matching entry in place and rebinds.
        /// </summary>
        protected void BTN_ConditionUPDATE_Click(object sender, System.EventArgs e)
        {
            try
            {
                List<MEC.Configuration.Base.SpamContentCheckingConditionObj> wBDs = GetCurrentBody();
                // This reads the key of the grid's selected row. A failure here ends in the catch,
                // whose message asks the user to select a condition.
                string condID = GrdConditionSubjectList.SelectedValues["Condition"].ToString();
                string updatedCondition = (TXB_SubjectCondition.Text ?? string.Empty).Trim();

                if (!IsValidSubjectConditionText(updatedCondition))
                {
                    LbConditionSubjectError.Text = "Condition contains invalid characters.";
                    return;
                }

                // check if the condition already exists
                int k = wBDs.FindIndex(delegate(MEC.Configuration.Base.SpamContentCheckingConditionObj c)
                {
                    return c != null
                           && c.Condition != null
                           && !c.Condition.Equals(condID, StringComparison.OrdinalIgnoreCase)
                           && c.Condition.Equals(updatedCondition, StringComparison.OrdinalIgnoreCase);
                });
                if (k > -1)
                {
                    // update was not successfull. Duplicate entry.
                    LbConditionSubjectError.Text = StringsProvider1.GetString("KeywordFiltering_AlreadyInList");
                    return;
                }

                // update
                int pos = wBDs.FindIndex(delegate(MEC.Configuration.Base.SpamContentCheckingConditionObj wbD)
                {
                    // Unlike the duplicate checks, this match is exact and case-sensitive. If no
                    // entry matches, pos is -1 and the list is stored and rebound unchanged.
                    return wbD.Condition == condID;
                });
                if (pos >= 0)
                {
                    // The object inside the stored list is changed directly. SaveCurrentBody then
                    // puts the same list back under the key.
                    wBDs[pos].Condition = updatedCondition;
                }

                SaveCurrentBody(wBDs);
                TXB_SubjectCondition.Text = string.Empty;
                Bind(GrdConditionSubjectList.CurrentPageIndex);
            }
            catch (System.Exception ex)
            {
                // The full exception is logged, and the user sees only the generic message below.
                MasterClass.LogDebug("Error: BlockList Update: " + ex.ToString());
                LbConditionSubjectError.Text = "Condition could not be updated. Select a condition in the list and try again.";
            }
        }

        /// <summary>
        /// Collects the entries whose row checkbox chkIsEnabled is ticked, matching by exact
        /// condition text, and removes them in a second pass. It always rebinds to the first page
        /// afterwards, even when an exception was logged.
        /// </summary>
        protected void BTN_ConditionREMOVE_Click(object sender, System.EventArgs e)
        {
            MasterClass.LogDebug("BTN_ConditionREMOVE_Click");
            try
            {
                List<MEC.Configuration.Base.SpamContentCheckingConditionObj> conditionsToDelete = new List<MEC.Configuration.Base.SpamContentCheckingConditionObj>();
                List<MEC.Configuration.Base.SpamContentCheckingConditionObj> wBDs = GetCurrentBody();
                // Visits the grid rows present on this request. Each row's checkbox state comes
                // from the posted form.
                foreach (GridDataItem dataItem in GrdConditionSubjectList.Items)
                {
                    // Uses the recursive helper below, which searches the row's whole control tree
                    // rather than only its direct children.
                    CheckBox chk = (CheckBox)FindControl(dataItem, "chkIsEnabled");
                    if (chk != null && chk.Checked)
                    {
                        // A row without a Condition key value becomes an empty string. It then
                        // matches only an entry whose text is exactly empty.
                        string condID = (dataItem.GetDataKeyValue("Condition") ?? string.Empty).ToString();

                        int pos = wBDs.FindIndex(delegate(MEC.Configuration.Base.SpamContentCheckingConditionObj wbD)
                        {
                            // When two entries share the same text, FindIndex returns the first of
                            // them, so only that one is collected for this row.
                            return wbD.Condition == condID;
                        });
                        if (pos >= 0)
                        {
                            conditionsToDelete.Add(wBDs[pos]);
                        }
                    }
                }
                if (conditionsToDelete.Count > 0)
                {
                    MasterClass.LogDebug("Marked for Delete: " + conditionsToDelete.Count.ToString());
                    foreach (MEC.Configuration.Base.SpamContentCheckingConditionObj c in conditionsToDelete)
                    {
                        // List.Remove deletes the first element equal to the collected object.
                        wBDs.Remove(c);
                    }

                    // The deletion message is shown only when at least one entry was removed. When
                    // nothing was ticked, only the debug log records it.
                    LbConditionSubjectError.Text = StringsProvider1.GetString("KeywordFiltering_ConditionDelete");
                    SaveCurrentBody(wBDs);
                }
                else
                {
                    MasterClass.LogDebug("Nothing Marked For Delete");
                }
            }
            catch (System.Exception ex)
            {
                MasterClass.LogDebug("Error: BlockList BtnRemoveClick: " + ex.ToString());
            }
            // Goes back to page 0 because removing entries can reduce the page count below the
            // current index.
            Bind(0);
        }

        /// <summary>
        /// A condition is valid when it is not blank and contains neither '&lt;' nor '&gt;'. For
        /// example, "cheap &lt;pills&gt;" is rejected and "cheap pills" is accepted. Add and Update
        /// both apply this check on the server, separately from the client script.
        /// </summary>
        private static bool IsValidSubjectConditionText(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                return false;
            }

            return condition.IndexOf('<') < 0 && condition.IndexOf('>') < 0;
        }

        /// <summary>
        /// Depth-first search: first the control's own FindControl, which looks within its naming
        /// container, then each child in order, returning the first hit. It returns null if nothing
        /// in the subtree has that ID.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control control1 = control.FindControl(controlName);
            if (control1 == null)
            {
                foreach (Control control2 in control.Controls)
                {
                    control1 = FindControl(control2, controlName);
                    if (control1 != null)
                        break;
                }
            }
            return control1;
        }

        /// <summary>
        /// Writes the deduplicated working list as a rowset XML attachment and ends the response,
        /// so none of the page's markup follows the file. Unlike Bind, the deduplicated list is not
        /// stored back.
        /// </summary>
        protected void BtnExport_Click(object sender, System.EventArgs e)
        {
            LbConditionSubjectError.Text = "";
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_Spam_Subject_Conditions.xml");
            Response.Write("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
            Response.Write("<rs:data>");
            //write exact text as in db
            List<MEC.Configuration.Base.SpamContentCheckingConditionObj> result = GetCurrentBody();
            ConditionComparer comparer = new ConditionComparer();
            result = result.Distinct(comparer).ToList();
            // The ampersand is escaped first so the entities added afterwards are not escaped
            // again. For example, '<' becomes "&lt;" and not "&amp;lt;".
            foreach (MEC.Configuration.Base.SpamContentCheckingConditionObj wBD in result)
            {
                // Filter empty strings out of file.. 
                string condition = wBD.ConditionWithQuotes.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
                // After escaping, an entry that is exactly "||" or shorter than two characters is
                // left out. For example, a one-character result such as "a" is skipped.
                if (condition != "||" && condition.Length >= 2)
                {
                    Response.Write("<z:row entry='" + condition + "'/>");
                }
            }
            Response.Write("</rs:data>");
            Response.Write("</xml>");
            // Response.End stops the rest of the request, so nothing runs after this call.
            Response.End();
        }

        /// <summary>
        /// Reads the uploaded .txt or .xml file fully into memory and passes the bytes, with the
        /// file type, to the remoting helper, which imports them in the background. The status
        /// timer is then switched on to poll the result.
        /// </summary>
        protected void BtnConditionsImportClick(object sender, System.EventArgs e)
        {
            // The label still shows the importBackground text while an import is running. That
            // text is the only check used here to refuse a second upload.
            if (LbConditionSubjectError.Text == StringsProvider1.GetString("importBackground"))
            {
                LbConditionSubjectError.Text = StringsProvider1.GetString("importAlreadyInProgress");
                return;
            }

            LbConditionSubjectError.Text = "";
            try
            {
                if (FuSubjectConditions.HasFile)
                {
                    // Only the ending of the lower-cased file name is compared. For example,
                    // LIST.XML passes and list.csv is refused.
                    if (FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("txt") || FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("xml"))
                    {
                        // The stream is rewound so the copy starts at the first byte, whatever was
                        // read before.
                        FuSubjectConditions.PostedFile.InputStream.Position = 0;
                        using (var ms = new System.IO.MemoryStream())
                        {
                            // The file is copied in 16 KB chunks until Read returns 0.
                            var buffer = new byte[16384];
                            int nread;
                            while ((nread = FuSubjectConditions.PostedFile.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                                ms.Write(buffer, 0, nread);

                            ms.Position = 0;
                            string fileType = string.Empty;
                            if (FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("txt"))
                            {
                                fileType = "txt";
                            }
                            // The xml test runs after the txt test. For any accepted name, exactly
                            // one of the two suffixes matches.
                            if (FuSubjectConditions.FileName.ToLowerInvariant().EndsWith("xml"))
                            {
                                fileType = "xml";
                            }
                            MasterClass.GetRemotingHelperInstance().ImportSpamContentCheckSubjectList(ms.ToArray(), fileType);
                        }

                        // The timer is switched on only when the hand-off did not throw. A failure
                        // goes to the catch, which reports ImportFailed with 0 processed items.
                        TmrUploadSubjectStatus.Enabled = true;
                    }
                    else
                    {
                        LbConditionSubjectError.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    LbConditionSubjectError.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (System.Exception XCp)
            {
                MasterClass.LogDebug("Error: BtnConditionsImportClick " + XCp.ToString());
                LbConditionSubjectError.Text = String.Format(StringsProvider1.GetString("ImportFailed"), 0);
            }
        }

        /// <summary>
        /// Rebinds at the new page index. Because of that, deduplication and any active search
        /// filter apply here too.
        /// </summary>
        protected void GrdConditionList_PageIndexChanged(object sender, Telerik.Web.UI.GridPageChangedEventArgs e)
        {
            MasterClass.LogDebug("GrdConditionList_PageIndexChanged");
            Bind(e.NewPageIndex);
        }

        /// <summary>
        /// Stores the configuration's SubjectItems list in ViewState and binds it straight to the
        /// grid. Unlike Bind, it skips deduplication and the search filter. The timer is switched
        /// off at this point.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            MEC.Configuration.Base.SpamContentCheckingObj conf = (MEC.Configuration.Base.SpamContentCheckingObj)obj;
            CHK_CCBody.Checked = conf.IsBlockSubject;
            chkScanSendersDisplay.Checked = conf.IsScanSendersDisplayNames;
            SaveCurrentBody(conf.SubjectItems);
            TmrUploadSubjectStatus.Enabled = false;
            GrdConditionSubjectList.DataSource = conf.SubjectItems;
            GrdConditionSubjectList.DataBind();
        }

        /// <summary>
        /// Writes both checkbox states and the stored list back into the same configuration object
        /// and returns it. The list includes any IsSelected flags set by ToggleSelectedState.
        /// </summary>
        public override object SavePage(object obj)
        {
            MEC.Configuration.Base.SpamContentCheckingObj conf = (MEC.Configuration.Base.SpamContentCheckingObj)obj;
            conf.IsBlockSubject = CHK_CCBody.Checked;
            conf.IsScanSendersDisplayNames = chkScanSendersDisplay.Checked;
            conf.SubjectItems = GetCurrentBody();
            return conf;
        }

        #region "Page Initialization"

        /// <summary>
        /// Raises OnInit event
        /// </summary>
        /// <param name="e">Instance containing the event data</param>
        protected override void OnInit(EventArgs e)
        {
            // The strings provider's BeginInit/EndInit pair completes before base.OnInit runs.
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }

        #endregion

        /// <summary>
        /// Copies the selected row's condition text into the textbox. BTN_ConditionUPDATE_Click
        /// later compares the edited text against the selected key.
        /// </summary>
        protected void GrdConditionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            MasterClass.LogDebug("Selected Index Changed");
            string condition;

            condition = GrdConditionSubjectList.SelectedValues["Condition"].ToString();

            TXB_SubjectCondition.Text = condition;
            MasterClass.LogDebug("condition: " + condition);
        }

        /// <summary>
        /// Polls the background import started by BtnConditionsImportClick. A failed status call is
        /// logged and replaced by a new ImportStatusObj, whose default status then decides the
        /// branch.
        /// </summary>
        protected void TmrUploadStatus_Tick(object sender, EventArgs e)
        {
            ImportStatusObj uploadStatus;

            // Check if there is an import action in progress.
            try
            {
                uploadStatus = MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.SpamContentConditionSubj);
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" getting import status: " + ex.ToString());
                uploadStatus = new ImportStatusObj();
            }

            // The timer stays on only while the status is Processing. Any final status therefore
            // stops further polling.
            TmrUploadSubjectStatus.Enabled = false;
            switch (uploadStatus.CurrentStatus)
            {
                case ImportStatus.Processing:
                    TmrUploadSubjectStatus.Enabled = true;
                    LbConditionSubjectError.Text = StringsProvider1.GetString("importBackground");
                    break;
                case ImportStatus.Error:
                    {
                        LbConditionSubjectError.Text = String.Format(StringsProvider1.GetString("ImportFailed"), uploadStatus.ProcessedItems);
                        break;
                    }
                case ImportStatus.Success:
                    {
                        LbConditionSubjectError.Text = String.Format(StringsProvider1.GetString("LastImportComplete"), uploadStatus.ProcessedItems);
                        // On success, the working list is replaced with the subject conditions the
                        // server now holds, which discards unsaved local edits. It is then rebound
                        // at page 0.
                        SaveCurrentBody(MasterClass.GetRemotingHelperInstance().GetSpamContentConditions("subject"));
                        Bind(0);
                        break;
                    }
                case ImportStatus.InvalidFormat:
                    {
                        LbConditionSubjectError.Text = StringsProvider1.GetString("fileTypeNotSupported");
                        break;

                    }
                case ImportStatus.FileNotFound:
                    {
                        LbConditionSubjectError.Text = StringsProvider1.GetString("ImportFileNotFound");
                        break;
                    }

            }
        }

        protected void GrdConditionSubjectList_DataBound(object sender, EventArgs e)
        {
            // The Condition column header is set to the localized text after each data bind.
            GrdConditionSubjectList.MasterTableView.GetColumn("Condition").HeaderText = StringsProvider1.GetString("/ASKeywordCheckingSubject_ascx.ConditionColumn");
        }

        protected void GrdConditionSubjectList_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // Setting break-all lets a long condition with no spaces wrap inside its cell instead
            // of widening the grid.
            foreach (TableCell cell in ((TableRow)e.Item).Cells)
            {
                cell.Style.Add("WORD-BREAK", "BREAK-ALL");
            }

            // The exact-type comparison matches GridHeaderItem itself and not types derived from
            // it.
            if (e.Item.GetType() == typeof(GridHeaderItem))
            {
                GridHeaderItem header = (GridHeaderItem)e.Item;

                // The header is rebuilt on each bind, so the select-all checkbox state is restored
                // from the value saved by ToggleSelectedState.
                if (ViewState["SubjectTopCheckBox"] != null)
                {
                    //first select checkbox is changed as well
                    CheckBox topCheck = (CheckBox)FindControl(e.Item, "chkHeader");
                    topCheck.Checked = (bool)ViewState["SubjectTopCheckBox"];

                }

                header["Condition"].Text = StringsProvider1.GetString("/ASKeywordCheckingSubject_ascx.ConditionColumn");
            }


        }

        /// <summary>
        /// Sets IsSelected on every stored entry, not only on the visible page's rows, and
        /// remembers the header checkbox state for ItemDataBound. It then shows the filtered rows
        /// if a search is active, or the full list otherwise.
        /// </summary>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox headerCheckBox = (sender as CheckBox);
            ViewState["SubjectTopCheckBox"] = headerCheckBox.Checked;
            List<MEC.Configuration.Base.SpamContentCheckingConditionObj> result = GetCurrentBody();

            foreach (MEC.Configuration.Base.SpamContentCheckingConditionObj item in result)
            {
                item.IsSelected = headerCheckBox.Checked;
            }

            SaveCurrentBody(result);

            // search
            if (ViewState["SubjectSearchClick"] != null)
            {
                BtnSearchClick(null, null);
                return;
            }

            GrdConditionSubjectList.DataSource = result;
            GrdConditionSubjectList.DataBind();
        }

        /// <summary>
        /// Shows only the entries whose text contains the search text, ignoring case through
        /// ToLower on both sides. For example, searching "FREE" matches "Get free stuff", and an
        /// empty search matches every entry. Bind and ToggleSelectedState call it with null
        /// arguments, which it does not use.
        /// </summary>
        protected void BtnSearchClick(object sender, EventArgs e)
        {
            try
            {
                ViewState["SubjectSearchClick"] = true;
                // The Where filter runs during DataBind, inside this try. An exception from the
                // filter is logged and the grid is left without the new data.
                GrdConditionSubjectList.DataSource = GetCurrentBody().Where(condition => condition.Condition.ToLower().Contains(txtSearch.Text.ToLower()));
                GrdConditionSubjectList.DataBind();
            }
            catch (Exception ex)
            {
                MasterClass.LogError(ex.ToString());
            }
        }
    }

}
