/*
 * Drives a tab of a spam-filter settings page that edits the list of conditions matched against
 * message bodies, and lets the user add, rename, remove, search, export and import those
 * conditions. The working list lives in view state: InitPage loads it from a
 * SpamContentCheckingObj, the grid handlers read and rewrite it through GetCurrentBody and
 * SaveCurrentBody, and SavePage copies it back into the object with the two checkbox settings.
 * Imports are handed to a remoting helper and then polled by a timer, which reloads the list from
 * the server once the import reports completion. Page_Load also emits client script that enables
 * or disables the editing controls to follow the body-checking checkbox.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration;
using MEC.Configuration.Base;
using System.IO;
using System.Drawing;
using System.Linq;

namespace SelraNix.Configuration
{
    public class ASKeywordCheckingGeneral : TabPage
    {
        /// <summary>
        /// Receives the container header markup built in Page_Load; SuffixContainer receives the
        /// matching footer.
        /// </summary>
        protected System.Web.UI.WebControls.Label PrefixContainer;
        /// <summary>
        /// Master switch for body checking; the client script setBodyControls enables or disables
        /// every editing control to follow its checked state.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox CHK_CCBody;

        protected System.Web.UI.WebControls.Literal LtConditionEntry;
        protected System.Web.UI.WebControls.Literal LtEditCondition;

        protected System.Web.UI.WebControls.TextBox TXB_Condition;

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
        protected System.Web.UI.WebControls.Button btnBodySearch;

        protected System.Web.UI.WebControls.Literal LtCurrentConditions;
        /// <summary>
        /// Grid showing the working condition list; the Condition data key identifies rows for
        /// update, remove and selection.
        /// </summary>
        protected Telerik.Web.UI.RadGrid GrdConditionList;
        protected System.Web.UI.WebControls.Button BTN_ConditionREMOVE;
        protected System.Web.UI.WebControls.Button BtnExportCondition;
        protected System.Web.UI.WebControls.Label lbDescEmailUpload;
        protected System.Web.UI.WebControls.FileUpload FuBodyConditions;
        protected System.Web.UI.WebControls.Label LbConditionError;
        protected System.Web.UI.WebControls.Button BtnConditionsImport;
        protected System.Web.UI.WebControls.Label LbImportNote;
        protected System.Web.UI.WebControls.Literal LtOptions;
        protected System.Web.UI.WebControls.CheckBox CHK_WholeWords;

        protected System.Web.UI.WebControls.Label SuffixContainer;

        /// <summary>
        /// Supplies the localised texts for labels, messages and grid headers; its keys are looked
        /// up by name throughout the handlers.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// Polls the background import; it is enabled only while an import is believed to be
        /// running and switched off in every other case.
        /// </summary>
        protected System.Web.UI.Timer TmrUploadStatus;
        protected Telerik.Web.UI.RadAjaxManager radAjaxManager;

        /// <summary>
        /// Runs on every request, so the client script is rebuilt each time, while the
        /// import-status check runs only on the first request.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/ASKeywordCheckingGeneral_ascx.Title"), "~/Img/spam_keyword_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The script embeds server-generated ClientIDs, so it can only be built once the
            // controls exist in the page tree.
            string scriptSend = "<script type=\"text/javascript\">" + Environment.NewLine;
            scriptSend = scriptSend + "function updateHiddenInput3()" + Environment.NewLine;
            scriptSend = scriptSend + "{" + Environment.NewLine;
            scriptSend = scriptSend + "	hiddenInputfield.value=\"\";" + Environment.NewLine;
            scriptSend = scriptSend + "	for (i=0;i<conditions.options.length;i++)" + Environment.NewLine;
            scriptSend = scriptSend + "	{" + Environment.NewLine;
            scriptSend = scriptSend + "		hiddenInputfield.value=hiddenInputfield.value+conditions.options[i].value+\";||;\";" + Environment.NewLine;
            scriptSend = scriptSend + "	}" + Environment.NewLine;
            scriptSend = scriptSend + "}" + Environment.NewLine + Environment.NewLine;

            scriptSend = scriptSend + ScriptHelper.GetAddWordScript(TXB_Condition, StringsProvider1);

            scriptSend = scriptSend + ScriptHelper.GetUpdateSelectedScript(TXB_Condition, StringsProvider1);

            scriptSend = scriptSend + "function setBodyControls()"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "{"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var bodyCheckChk= document.getElementById(\"" + CHK_CCBody.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var conditionaddBox = document.getElementById(\"" + TXB_Condition.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var addCBtn = document.getElementById(\"" + BTN_ConditionAND.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var removeCBtn = document.getElementById(\"" + BTN_ConditionREMOVE.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var updateCBtn = document.getElementById(\"" + BTN_ConditionUPDATE.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var ANDCBtn = document.getElementById(\"" + BTN_ConditionAND.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var ORCBtn = document.getElementById(\"" + BTN_ConditionOR.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var ANDNOTCBtn = document.getElementById(\"" + BTN_ConditionANDNOT.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var ORNOTCBtn = document.getElementById(\"" + BTN_ConditionORNOT.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var wholewordsChk = document.getElementById(\"" + CHK_WholeWords.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var BTN_ConditionADD = document.getElementById(\"" + BTN_ConditionADD.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var GrdConditionList = document.getElementById(\"" + GrdConditionList.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var BTN_ConditionREMOVE = document.getElementById(\"" + BTN_ConditionREMOVE.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var BtnExportCondition = document.getElementById(\"" + BtnExportCondition.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var TxtFuConditions = document.getElementById(\"" + FuBodyConditions.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var BtnConditionsImport = document.getElementById(\"" + BtnConditionsImport.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var tdBodyConditions = document.getElementById('tdBodyConditions');"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var btnBodySearch = document.getElementById(\"" + btnBodySearch.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            scriptSend = scriptSend + "	var txtSearch = document.getElementById(\"" + txtSearch.ClientID + "\");"; scriptSend = scriptSend + Environment.NewLine;
            // When the body checkbox itself is disabled, every control is disabled whatever its
            // checked state; otherwise each control follows checked.
            scriptSend = scriptSend + "	if (!bodyCheckChk.disabled){" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BTN_ConditionADD, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(conditionaddBox, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(addCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(removeCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(updateCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ANDCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ORCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ANDNOTCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ORNOTCBtn, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(wholewordsChk, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableChildren(GrdConditionList, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BTN_ConditionREMOVE, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BtnExportCondition, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(TxtFuConditions, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BtnConditionsImport, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(tdBodyConditions, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(btnBodySearch, bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(txtSearch, bodyCheckChk.checked);" + Environment.NewLine;
            // The label tied to the whole-words checkbox is found by its htmlFor value and toggled
            // as well, so its text greys out together with the box.
            scriptSend = scriptSend + "	    var labels = document.getElementsByTagName(\"label\");" + Environment.NewLine;
            scriptSend = scriptSend + "	    for (i=0; i<labels.length; i++)" + Environment.NewLine;
            scriptSend = scriptSend + "	    {" + Environment.NewLine;
            scriptSend = scriptSend + "	    	if ((labels[i].htmlFor == \"" + CHK_WholeWords.ClientID + "\"))" + Environment.NewLine;
            scriptSend = scriptSend + "	    		EnableDisableControl(labels[i], bodyCheckChk.checked);" + Environment.NewLine;
            scriptSend = scriptSend + "	    }" + Environment.NewLine;
            scriptSend = scriptSend + "	}" + Environment.NewLine;
            scriptSend = scriptSend + "	else{" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BTN_ConditionADD, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(conditionaddBox, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(addCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(removeCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(updateCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ANDCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ORCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ANDNOTCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(ORNOTCBtn, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(wholewordsChk, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableChildren(GrdConditionList, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BTN_ConditionREMOVE, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BtnExportCondition, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(TxtFuConditions, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(BtnConditionsImport, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(tdBodyConditions, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(btnBodySearch, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    EnableDisableControl(txtSearch, false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    var labels = document.getElementsByTagName(\"label\");" + Environment.NewLine;
            scriptSend = scriptSend + "	    for (i=0; i<labels.length; i++)" + Environment.NewLine;
            scriptSend = scriptSend + "	    {" + Environment.NewLine;
            scriptSend = scriptSend + "	    	if ((labels[i].htmlFor == \"" + CHK_WholeWords.ClientID + "\"))" + Environment.NewLine;
            scriptSend = scriptSend + "	    		EnableDisableControl(labels[i], false);" + Environment.NewLine;
            scriptSend = scriptSend + "	    }" + Environment.NewLine;
            scriptSend = scriptSend + "	}" + Environment.NewLine;
            scriptSend = scriptSend + "}" + Environment.NewLine;

            scriptSend = scriptSend + ScriptHelper.GetValidateConditionScript(TXB_Condition, StringsProvider1);

            scriptSend = scriptSend + "function IsBodyConditionListFull() " + Environment.NewLine;
            scriptSend = scriptSend + "{" + Environment.NewLine;
            scriptSend = scriptSend + "   if (LB_Conditions.options.length > 0) " + Environment.NewLine;
            scriptSend = scriptSend + "       return true; " + Environment.NewLine;
            scriptSend = scriptSend + "   else " + Environment.NewLine;
            scriptSend = scriptSend + "   { " + Environment.NewLine;
            scriptSend = scriptSend + "       alert('" + StringsProvider1.GetString("noItemsExport") + "'); " + Environment.NewLine;
            scriptSend = scriptSend + "       return false; " + Environment.NewLine;
            scriptSend = scriptSend + "   } " + Environment.NewLine;
            scriptSend = scriptSend + "}" + Environment.NewLine;
            scriptSend = scriptSend + "</script>";
            // The block is registered under this type and the key "cc5"; ASP.NET emits only one
            // block per type and key, so a second registration in the same request is ignored.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "cc5", scriptSend);

            LbConditionError.ForeColor = Color.Red;

            // Only the first request asks the server for import status, so a running or failed
            // import is reported when the tab opens; later requests rely on the timer and the
            // label's view state.
            if (!IsPostBack)
            {
                var importStatus = MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.SpamContentFilterBodyText, "");
                //check import status to see if there is an import running - set label accordingly
                TmrUploadStatus.Enabled = false;
                switch (importStatus.CurrentStatus)
                {
                    case ImportStatus.InProgress:
                        TmrUploadStatus.Enabled = true;
                        LbConditionError.Text = StringsProvider1.GetString("importBackground");
                        break;
                    case ImportStatus.Failed:
                        // The ImportFailed text is a format string whose placeholder receives the
                        // number of items processed before the failure.
                        LbConditionError.Text = string.Format(StringsProvider1.GetString("ImportFailed"), importStatus.ProcessedItems);
                        break;
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order: duplicate, then empty, then invalid characters; an empty
        /// input that matches an existing empty condition therefore reports already-in-list.
        /// </summary>
        protected void BTN_ConditionADD_Click(object sender, System.EventArgs e)
        {
            var currentBdy = GetCurrentBody();

            string newCondition = (TXB_Condition.Text ?? string.Empty).Trim();

            // Duplicates are matched case-insensitively, so adding "FREE" is rejected when "free"
            // is already listed; entries or conditions that are null are skipped.
            int index = currentBdy.FindIndex(condition => 
                condition != null && 
                condition.Condition != null && 
                condition.Condition.Equals(newCondition, StringComparison.OrdinalIgnoreCase));

            if (index > -1)
            {
                LbConditionError.Text = StringsProvider1.GetString("KeywordFiltering_AlreadyInList");
            }
            else if (string.IsNullOrEmpty(newCondition))
            {
                LbConditionError.Text = StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword");
            }
            else if (!IsValidConditionText(newCondition))
            {
                LbConditionError.Text = "Condition contains invalid characters.";
            }
            else
            {
                // The new condition is created with false as its first argument and appended to
                // the end of the working list.
                SpamContentCheckingConditionObj val = new SpamContentCheckingConditionObj(false, newCondition);

                currentBdy.Add(val);
                this.SaveCurrentBody(currentBdy);
                TXB_Condition.Text = string.Empty;
            }

            // The grid is rebound on every path, including rejected input, so the error label and
            // the grid stay in step.
            this.Bind(this.GrdConditionList.CurrentPageIndex);
        }

        /// <summary>
        /// Rebuilds the grid for the given page, removing duplicates by ConditionComparer's rules
        /// and saving the deduplicated list back, so a duplicate that slips into view state is
        /// dropped for good.
        /// </summary>
        private void Bind(int page)
        {
            this.GrdConditionList.CurrentPageIndex = page;
            var tmpBdy = GetCurrentBody();

            var eCompare = new ConditionComparer();
            tmpBdy = tmpBdy.Distinct(eCompare).ToList();

            this.SaveCurrentBody(tmpBdy);
            // Once a search has run, rebinding goes through the search filter instead of the full
            // list; the null sender leaves the current page index unchanged.
            if (this.ViewState["BodySearchClick"] != null)
            {
                this.BtnSearchClick(null, null);
            }
            else
            {
                this.GrdConditionList.DataSource = tmpBdy;
                this.GrdConditionList.DataBind();
            }
        }

        /// <summary>
        /// The working list is kept only in view state under "tmpASKeywordBody", so it survives
        /// postbacks but reaches persistent settings only through SavePage.
        /// </summary>
        private void SaveCurrentBody(List<SpamContentCheckingConditionObj> conditions)
        {
            this.ViewState["tmpASKeywordBody"] = conditions;
        }

        private List<SpamContentCheckingConditionObj> GetCurrentBody()
        {
            // Returns whatever view state holds under the key; before InitPage has stored a list
            // this is null.
            return (List<SpamContentCheckingConditionObj>)this.ViewState["tmpASKeywordBody"];
        }

        /// <summary>
        /// Renames the grid's selected condition to the text box value, rejecting markup characters
        /// and names already used by another condition.
        /// </summary>
        protected void BTN_ConditionUPDATE_Click(object sender, System.EventArgs e)
        {
            try
            {
                var currentBdy = GetCurrentBody();
                // Any failure here, such as no selected row, is caught below and shown as a
                // request to select a condition.
                string condition = ((Hashtable)GrdConditionList.SelectedValues)["Condition"].ToString();
                
                string updatedCondition = (TXB_Condition.Text ?? string.Empty).Trim();
                if (!IsValidConditionText(updatedCondition))
                {
                    LbConditionError.Text = "Condition contains invalid characters.";
                    return;
                }

                // The duplicate check ignores conditions equal to the one being renamed, so only
                // the case can change: with "Viagra" and "cheap" listed and "Viagra" selected,
                // "VIAGRA" is accepted but "Cheap" is rejected.
                int duplicateIndex = currentBdy.FindIndex(c =>
                    c != null &&
                    c.Condition != null &&
                    !c.Condition.Equals(condition, StringComparison.OrdinalIgnoreCase) &&
                    c.Condition.Equals(updatedCondition, StringComparison.OrdinalIgnoreCase));

                if (duplicateIndex > -1)
                {
                    LbConditionError.Text = StringsProvider1.GetString("KeywordFiltering_AlreadyInList");
                    return;
                }

                // The entry to rename is found by exact, case-sensitive comparison with the
                // selected key, unlike the case-insensitive duplicate check above.
                int index = currentBdy.FindIndex(wbD => wbD.Condition == condition);
                if (index >= 0)
                    currentBdy[index].Condition = updatedCondition;

                this.SaveCurrentBody(currentBdy);
                TXB_Condition.Text = string.Empty;
                this.Bind(this.GrdConditionList.CurrentPageIndex);
            }
            catch (Exception Ex)
            {
                // The exception text goes to the debug log, while the user sees only a generic
                // message.
                MasterClass.LogDebug("Error: BlockList Update: " + Ex.ToString());
                LbConditionError.Text = "Condition could not be updated. Select a condition in the list and try again.";
            }
        }

        /// <summary>
        /// Removes every condition whose row checkbox is ticked among the rows the grid currently
        /// holds, then rebinds to the first page.
        /// </summary>
        protected void BTN_ConditionREMOVE_Click(object sender, System.EventArgs e)
        {
            MasterClass.LogDebug("BTN_ConditionREMOVE_Click");
            try
            {
                // Matching entries are gathered first and removed afterwards, so the list is not
                // changed while the grid rows are still being read.
                List<SpamContentCheckingConditionObj> foundItems = new List<SpamContentCheckingConditionObj>();
                var currentBdy = this.GetCurrentBody();
                foreach (Telerik.Web.UI.GridDataItem item in this.GrdConditionList.Items)
                {
                    CheckBox chkRow = (CheckBox)this.FindControl(item, "chkIsEnabled");
                    if (chkRow != null && chkRow.Checked)
                    {
                        string condition = (item.GetDataKeyValue("Condition") ?? string.Empty).ToString();

                        // Each ticked row is matched to the first entry with an exactly equal
                        // condition; rows with no match are ignored.
                        int index = currentBdy.FindIndex(wbD => wbD.Condition == condition);
                        if (index >= 0)
                            foundItems.Add(currentBdy[index]);
                    }
                }

                if (foundItems.Count > 0)
                {
                    MasterClass.LogDebug("Marked for Delete: " + foundItems.Count.ToString());
                    foreach (SpamContentCheckingConditionObj wb in foundItems) { currentBdy.Remove(wb); }
                    this.LbConditionError.Text = StringsProvider1.GetString("KeywordFiltering_ConditionDelete");
                    this.SaveCurrentBody(currentBdy);
                }
                else
                    MasterClass.LogDebug("Nothing Marked For Delete");
            }
            catch (Exception Ex)
            {
                MasterClass.LogDebug("Error: BlockList BtnRemoveClick: " + Ex.ToString());
            }

            // Rebinding to page 0 also runs after a caught exception, so the grid always reflects
            // the saved list.
            this.Bind(0);
        }

        /// <summary>
        /// Rejects null, empty or whitespace-only text and any text containing an angle bracket;
        /// other characters pass.
        /// </summary>
        private static bool IsValidConditionText(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                return false;
            }

            // Prevent markup/script input from being saved in state or rendered in notifications.
            return condition.IndexOf('<') < 0 && condition.IndexOf('>') < 0;
        }

        /// <summary>
        /// Looks for a control first through the standard FindControl lookup and, if that fails,
        /// searches children depth-first, returning the first match or null.
        /// </summary>
        private System.Web.UI.Control FindControl(System.Web.UI.Control control, string controlName)
        {
            var result = control.FindControl(controlName);
            if (result == null)
            {
                foreach (Control child in control.Controls)
                {
                    result = FindControl(child, controlName);
                    if (result != null)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the deduplicated working list as an XML download with one z:row element per
        /// condition and ends the response, so the page's usual HTML is not sent.
        /// </summary>
        protected void BtnExport_Click(object sender, EventArgs e)
        {
            this.LbConditionError.Text = "";
            //******* XML EXPORT *******
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_Spam_Body_Conditions.xml");
            Response.Write("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");

            Response.Write("<rs:data>");
            var currentBdy = GetCurrentBody();

            var eCompare = new ConditionComparer();
            currentBdy = currentBdy.Distinct(eCompare).ToList();

            foreach (SpamContentCheckingConditionObj item in currentBdy)
            {
                // The five XML special characters are escaped so that quotes and ampersands inside
                // a condition cannot break the single-quoted entry attribute; "&" is replaced
                // first so the later entities are not escaped twice.
                string entryreplaced = item.ConditionWithQuotes.Replace("&", "&amp;")
                                                                .Replace("'", "&apos;")
                                                                .Replace("\"", "&quot;")
                                                                .Replace("<", "&lt;")
                                                                .Replace(">", "&gt;");

                // Entries that escape to "||" or to fewer than two characters are left out of the
                // file.
                if (entryreplaced != "||" && entryreplaced.Length >= 2)
                {
                    Response.Write("<z:row entry='" + entryreplaced + "'/>");
                }
            }
            Response.Write("</rs:data>");
            Response.Write("</xml>");
            Response.End();
        }

        /// <summary>
        /// Hands an uploaded txt or xml file to the server for background import and starts the
        /// timer that polls its progress.
        /// </summary>
        protected void BtnConditionsImportClick(object sender, System.EventArgs e)
        {
            // An import counts as running when the error label still shows the importBackground
            // text, which it keeps across postbacks through view state.
            if (LbConditionError.Text == StringsProvider1.GetString("importBackground"))
            {
                LbConditionError.Text = StringsProvider1.GetString("importAlreadyInProgress");
                return;
            }

            LbConditionError.Text = "";
            try
            {
                if (FuBodyConditions.HasFile)
                {
                    // The name is only tested for ending in "txt" or "xml", case-insensitively;
                    // any other file gets fileTypeNotSupported.
                    if (FuBodyConditions.FileName.ToLowerInvariant().EndsWith("txt") || FuBodyConditions.FileName.ToLowerInvariant().EndsWith("xml"))
                    {
                        FuBodyConditions.PostedFile.InputStream.Position = 0; //Reset the stream position if it's been tampered with (i.e. Virus scanner)
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The upload is copied in 16 KB chunks into a memory stream whose
                            // whole contents are then sent as one byte array.
                            byte[] buffer = new byte[16 * 1024];
                            int read;
                            while ((read = FuBodyConditions.PostedFile.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, read);
                            }
                            ms.Position = 0;
                            string fType = string.Empty;
                            // fType passes the accepted extension to the server, which decides how
                            // to parse the bytes.
                            if (FuBodyConditions.FileName.ToLowerInvariant().EndsWith("txt"))
                            {
                                fType = "txt";
                            }
                            if (FuBodyConditions.FileName.ToLowerInvariant().EndsWith("xml"))
                            {
                                fType = "xml";
                            }
                            MasterClass.GetRemotingHelperInstance().ImportSpamContentCheckBodyList(ms.ToArray(), fType);
                        }
                        // Starting the timer makes TmrUploadStatus_Tick poll the server until the
                        // import leaves the InProgress state.
                        TmrUploadStatus.Enabled = true;
                    }
                    else
                    {
                        LbConditionError.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    LbConditionError.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: BtnConditionsImportClick " + ex.ToString());
                // A local failure is reported as a failed import with zero items processed.
                LbConditionError.Text = String.Format(StringsProvider1.GetString("ImportFailed"), 0);
            }
        }

        /// <summary>
        /// Paging rebinds through Bind, so an active search filter stays applied on the new page.
        /// </summary>
        protected void GrdConditionList_PageIndexChanged(object sender, Telerik.Web.UI.GridPageChangedEventArgs e)
        {
            MasterClass.LogDebug("GrdConditionList_PageIndexChanged");
            this.Bind(e.NewPageIndex);
        }

        /// <summary>
        /// Loads the settings object into both checkboxes and the view-state list and binds the
        /// grid directly to the same list; polling is switched off.
        /// </summary>
        public override void InitPage(String tabId, Object obj, Boolean postback)
        {
            SpamContentCheckingObj curContObj = (SpamContentCheckingObj)obj;
            this.CHK_CCBody.Checked = curContObj.IsBlockBody;
            this.CHK_WholeWords.Checked = curContObj.IsMatchWholeWords;
            SaveCurrentBody(curContObj.BodyItems);
            GrdConditionList.DataSource = curContObj.BodyItems;
            GrdConditionList.DataBind();
            TmrUploadStatus.Enabled = false;
        }

        /// <summary>
        /// Copies both checkbox states and the working list back into the settings object and
        /// returns that same object.
        /// </summary>
        public override object SavePage(object obj)
        {
            SpamContentCheckingObj curContObj = (SpamContentCheckingObj)obj;
            curContObj.IsBlockBody = this.CHK_CCBody.Checked;
            curContObj.IsMatchWholeWords = this.CHK_WholeWords.Checked;
            curContObj.BodyItems = GetCurrentBody();
            return curContObj;
        }

        protected override void OnInit(System.EventArgs e)
        {
            // The strings provider is initialised before base.OnInit so that texts can be looked
            // up by the later page events.
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }

        /// <summary>
        /// Copies the selected row's condition into the text box so it can be edited and then saved
        /// with the update button.
        /// </summary>
        protected void GrdConditionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            MasterClass.LogDebug("Selected Index Changed");
            string condition = ((Hashtable)GrdConditionList.SelectedValues)["Condition"].ToString();
            TXB_Condition.Text = condition;
            MasterClass.LogDebug("condition: " + condition);
        }

        /// <summary>
        /// Skips polling while the grid is disabled; otherwise it reads the import status and
        /// reports it in the error label.
        /// </summary>
        protected void TmrUploadStatus_Tick(object sender, EventArgs e)
        {
            if (!GrdConditionList.Enabled)
            {
                return;
            }
            ImportStatusObj status;
            try
            {
                status = MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.SpamContentFilterBodyText);
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" getting import status: " + ex.ToString());
                // When the status call fails, a new ImportStatusObj is used instead, so the switch
                // below still runs.
                status = new ImportStatusObj();
            }

            // Polling stops unless the status is InProgress, so any other result ends the timer.
            TmrUploadStatus.Enabled = false;
            switch (status.CurrentStatus)
            {
                case ImportStatus.InProgress:
                    TmrUploadStatus.Enabled = true;
                    LbConditionError.Text = StringsProvider1.GetString("importBackground");
                    break;
                case ImportStatus.Failed:
                    LbConditionError.Text = string.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                    break;
                case ImportStatus.Completed:
                    LbConditionError.Text = string.Format(StringsProvider1.GetString("LastImportComplete"), status.ProcessedItems);
                    // On completion the list is reloaded from the server's "body" conditions,
                    // replacing unsaved edits in view state, and shown from the first page.
                    SaveCurrentBody(MasterClass.GetRemotingHelperInstance().GetSpamContentConditions("body"));
                    Bind(0);
                    break;
                case ImportStatus.FileTypeNotAccepted:
                    LbConditionError.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    break;
                case ImportStatus.NotFound:
                    LbConditionError.Text = StringsProvider1.GetString("ImportFileNotFound");
                    break;
            }
        }

        /// <summary>
        /// Sets the Condition column header from the localised strings after every bind.
        /// </summary>
        protected void GrdConditionList_DataBound(object sender, EventArgs e)
        {
            GrdConditionList.MasterTableView.GetColumn("Condition").HeaderText = StringsProvider1.GetString("/ASKeywordCheckingSubject_ascx.ConditionColumn");
        }

        protected void GrdConditionList_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            // Every cell gets break-all word breaking so a long condition without spaces wraps
            // instead of widening the grid.
            foreach (TableCell cell in ((TableRow)e.Item).Cells)
                cell.Style.Add("WORD-BREAK", "BREAK-ALL");

            if (e.Item.GetType() == typeof(Telerik.Web.UI.GridHeaderItem))
            {
                Telerik.Web.UI.GridHeaderItem header = (Telerik.Web.UI.GridHeaderItem)e.Item;
                // The header checkbox state from ToggleSelectedState is restored on each rebind,
                // because rebinding recreates the header row.
                if (this.ViewState["BodyTopCheckBox"] != null)
                {
                    CheckBox ctrl = (CheckBox)this.FindControl(e.Item, "chkHeader");
                    ctrl.Checked = (bool)this.ViewState["BodyTopCheckBox"];
                }
                header["Condition"].Text = StringsProvider1.GetString("/ASKeywordCheckingSubject_ascx.ConditionColumn");
            }
        }

        /// <summary>
        /// Sets IsSelected on every condition in the working list, not only the visible page or
        /// search results, to match the header checkbox.
        /// </summary>
        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            // sender is expected to be the header checkbox, since its Checked value is used for
            // every condition.
            CheckBox headerCheckBox = (sender as CheckBox);
            this.ViewState["BodyTopCheckBox"] = headerCheckBox.Checked;
            var currentBdy = GetCurrentBody();
            foreach (SpamContentCheckingConditionObj c in currentBdy)
                c.IsSelected = headerCheckBox.Checked;

            this.SaveCurrentBody(currentBdy);
            // An active search is reapplied so the grid keeps showing the filtered rows after the
            // toggle.
            if (this.ViewState["BodySearchClick"] != null)
            {
                this.BtnSearchClick(null, null);
            }
            else
            {
                this.GrdConditionList.DataSource = currentBdy;
                this.GrdConditionList.DataBind();
            }
        }

        /// <summary>
        /// Filters the working list by case-insensitive substring match on the search text, for
        /// example "win" matching "Winner"; an empty search text matches every condition.
        /// </summary>
        protected void BtnSearchClick(object sender, EventArgs e)
        {
            try
            {
                // This flag is never cleared by this page's code, so once set, Bind and
                // ToggleSelectedState always go through this filter.
                this.ViewState["BodySearchClick"] = true;
                // The query is lazy and only runs when DataBind reads it, so errors it raises,
                // such as a null condition, happen inside this try and are logged.
                var rslt = GetCurrentBody().Where(condition => condition.Condition.ToLower().Contains(txtSearch.Text.ToLower()));

                // A null sender marks an internal call from Bind or ToggleSelectedState, which
                // keeps the current page; a real button click goes back to the first page.
                if (sender != null)
                    GrdConditionList.CurrentPageIndex = 0;
                GrdConditionList.DataSource = rslt;
                GrdConditionList.DataBind();
            }
            catch (Exception ex)
            {
                MasterClass.LogError(ex.ToString());
            }
        }
    }
}
