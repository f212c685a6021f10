/*
 * Shows and edits a list of phishing keywords on a configuration tab, along with a check box that
 * turns the keyword check on or off. InitPage fills the list box and a hidden field from a
 * PhishingObj. The registered browser script keeps that hidden field in step as keywords are
 * added, updated or removed, ending every entry with the ";||;" separator. SavePage splits the
 * field back into the object's Keywords. Import hands the uploaded file's bytes to a remote
 * helper, and Page_Load and a timer then poll that helper's import status to show a message or
 * redirect with the processed count.
 */
using System;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Drawing;

using MEC.Configuration;
using MailEssentials.StringsProvider;
using System.Web;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// A tab page that the hosting page drives through InitPage and SavePage, passing a PhishingObj
    /// each time, while the button and timer handlers deal with importing and exporting keyword
    /// files.
    /// </summary>
    public class PhishingKeywords : TabPage
    {


        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.CheckBox chkURIKeywords;
        protected System.Web.UI.WebControls.Label lblKeywordsHeader;
        protected System.Web.UI.WebControls.Label lblEditKeywords;
        protected System.Web.UI.WebControls.TextBox TXB_Keywords;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnKeywordsAdd;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnKeywordsUpdate;
        protected System.Web.UI.WebControls.Label lblKeywordListHeader;
        protected System.Web.UI.WebControls.Label lblCurrentKeywords;
        protected System.Web.UI.WebControls.ListBox LB_Keywords;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnKeywordsRemove;
        protected System.Web.UI.HtmlControls.HtmlInputButton btnExport;
        protected System.Web.UI.WebControls.Label lbUpDesc;
        /// <summary>
        /// Upload control for the keyword file; its value is also read by the client script to
        /// decide whether the import button may be enabled.
        /// </summary>
        protected System.Web.UI.WebControls.FileUpload fuUlpload;
        protected System.Web.UI.WebControls.Button btnImport;  
        protected System.Web.UI.WebControls.Label lblImportMessage;
        protected System.Web.UI.WebControls.Label SuffixContainer;

        /// <summary>
        /// Supplies every localized string on this tab, including those built into the client
        /// script, and is initialized in OnInit before Page_Load reads from it.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// Carries the whole keyword list from the browser to the server as one string, each entry
        /// followed by ";||;", for example "login;||;verify;||;".
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput3;
        /// <summary>
        /// Polls the background import status; it is on only while an import is running or has just
        /// been started.
        /// </summary>
        protected System.Web.UI.Timer TmrUploadStatus;
        protected Telerik.Web.UI.RadAjaxManager radAjaxManager;

        /// <summary>
        /// Sets the container header and footer, registers the client script on every request, and
        /// on the first load only shows the state of any keyword import.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
           
            // The header combines the localized title with the tab's image path.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/PhishingKeywords_ascx._ctl0:Header"), "~/Img/phishing_keywords.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Add javascript
            string script = "<script language=\"javascript\" type=\"text/javascript\">" +
                "\nfunction updateHiddenInput3()\n{\n\t" +
                "var hiddenInputfield = document.getElementById(\"" + hiddenInput3.ClientID + "\");\n\t" +
                "var Keywords = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t" +
                "hiddenInputfield.value=\"\";\n\t" +
                "for (i=0;i<Keywords.options.length;i++)\n\t{\n\t\t" +
                "hiddenInputfield.value=hiddenInputfield.value+Keywords.options[i].value+\";||;\";\n\t}\n}\n" +

                //adds an uri keyword to the hiddentextbox containing all the extensions 
                "\nfunction addWord(word)\n{\n\t" +
                "var inputField = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n\t" +

                "inputField.value = inputField.value + \" \" + word + \" \";\t\n\t" +
                "inputField.focus()\n}" +

                //adds an keyword to the hiddentextbox containing all the extensions, when add is pressed
                "\nfunction addKeyword()\n{\n\t    " +
                "var inputField = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n       " +
                "inputField.value = trm(inputField.value);\n\t    " +
                "var valid = true;\n\t    " +
                "if (inputField.value != \"\" && valid==true)\n\t    {\n\t    \t" +
                "if (checkIfKeywordExists(inputField.value)==true)\n\t    \t{\n\t    \t\t" +
                "var Keyword = document.createElement(\"OPTION\");\n\t    \t\t" +
                "Keyword.text=inputField.value;\n\t    \t\t" +
                "Keyword.value=inputField.value;\n\t    \t\t" +
                "var kkkk = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t    \t\t" +
                "kkkk.options.add(Keyword);\n\t    \t\t" +
                "var hiddenInputfield2 = document.getElementById(\"" + hiddenInput3.ClientID + "\");\n\t    \t\t" +
                "hiddenInputfield2.value=hiddenInputfield2.value+inputField.value+\";||;\";\n\t    \t\t" +
                "inputField.value=\"\";\n\t    \t}\n\t    }\n       " +
                "else \n           alert('" + StringsProvider1.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword") + "'); \n}\n\n" +

                //inserts an word at a given position
                "function insertKeyword(idx)\n{\n\t" +
                "var inputField = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n\t" +
                "if (inputField.value != \"\")\n\t{\n\t\t" +
                "if (checkIfKeywordExists(inputField.value)==true)\n\t\t{\n\t\t\t" +
                "var Keyword = document.createElement(\"OPTION\");\n\t\t\t" +
                "Keyword.text=inputField.value;\n\t\t\t" +
                "Keyword.value=inputField.value;\n\t\t\t" +
                "var kkkk = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t\t\t" +
                "kkkk.options.add(Keyword,idx);\n\t\t\t" +
                "var hiddenInputfield2 = document.getElementById(\"" + hiddenInput3.ClientID + "\");\n\t\t\t" +
                "hiddenInputfield2.value=hiddenInputfield2.value+inputField.value+\";||;\";\n\t\t\t" +
                "inputField.value=\"\";\n\t\t}\n\t}\n}\n\n\n" +

                //checks if uri keyword already exists
                "function checkIfKeywordExists(extension)\n{\n\t" +
                "var listboxext = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t" +
                "for (i=0; i<listboxext.options.length; i++)\n\t{\n\t\t" +
                "if (listboxext.options[i].value.toLowerCase()==extension.toLowerCase())\n\t\t{\n\t\t\t" +
                "alert('" + StringsProvider1.GetString("sameEntryError") + "');\n\t\t\t" +
                "return false;\n\t\t}\n\t}\n\t" +
                "return true;\n}\n\n" +

                //removes an word from the hiddentextbox and the listbox
                "function removeKeyword()\n{\n\t" +
                "var lbKeywords = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t" +
                "var oldIndex = lbKeywords.selectedIndex\n\t" +
                "if (lbKeywords.selectedIndex>-1)\n\t{\n\t\t" +
                "lbKeywords.remove(lbKeywords.selectedIndex);\n\t\t" +
                "updateHiddenInput3();\n\t\t" +
                "if (lbKeywords.options.length > 0)\n\t\t{\n\t\t\t" +
                "if (oldIndex > 0)\n\t\t\t{\n\t\t\t\t" +
                "lbKeywords.selectedIndex = oldIndex - 1;\n\t\t\t}\n\t\t\t" +
                "else\n\t\t\t{\n\t\t\t\t" +
                "lbKeywords.selectedIndex = oldIndex;\n\t\t\t}\n\t\t}\n\t}\n\t" +
                "var inputField = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n   \n}\n" +

                //removes selected words from the hiddentextbox and the listbox
                "function removeKeywords()\n{\n\t" +
                "var lbKeywords = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n   " +
                "var isSelectedValue = false; \n\t    " +
                "for(i=0; i<lbKeywords.options.length; i++)\n\t    {\n\t    \tif (lbKeywords.options[i].selected)\n\t    \t{\n\t    \t\tisSelectedValue = true;\n\t    \t}\n\t    }\n\t" +
                "if (isSelectedValue && confirm('" + StringsProvider1.GetString("removeSelectedItems") + "'))\n\t{ \n\t    " +
                "for(i=0; i<lbKeywords.options.length; i++)\n\t    {\n\t    \t" +
                "if (lbKeywords.options[i].selected)\n\t    \t{\n\t    \t\t" +
                "lbKeywords.remove(i);\n\t    \t\t" +
                "updateHiddenInput3();\n\t    \t\t" +
                "i=-1;\n\t    \t}\n\t    }\n\t} \n}\n\n" +

                //copies a selected keyword into the textfield 
                "function editKeyword()\n{\n\t" +
                "var txtArea = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n\t" +
                "var lbKeywords = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t" +
                "if (lbKeywords.selectedIndex > -1)\n\t{\t\n\t\t" +
                "var si = lbKeywords.options[lbKeywords.selectedIndex];\n\t\t" +
                "txtArea.value = si.value;\n\t}\n}\n\n" +
                
                //Updates a Selected Keyword with the value in the textbox
                "function updateSelected()\n{\n   " +
                "var inputField = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n   " +
                "inputField.value = trm(inputField.value);\n\t" +
                "var valid = true;\n   " +
                "if (checkIfKeywordExists(inputField.value)==false)\n       return;\n\t" +
                "if (inputField.value != \"\" && valid==true)\n\t{\n\t    " +
                "if (confirm('" + StringsProvider1.GetString("editSelectedItems") + "'))\n\t    { \n\t        " +
                "var lbKeywords = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t        " +
                "var inputField = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n\t        " +
                "var valid = true;\n\t        " +
                "sIdx = lbKeywords.selectedIndex;\n\t        " +
                "if (sIdx > -1 && valid==true)\n\t        {\n\t        \t" +
                "removeKeyword();\n\t        \t" +
                "insertKeyword(sIdx);\n\t        }\n           " +
                "lbKeywords.options[sIdx].selected = true; \n\t    } \n\t}\n   " +
                "else \n       alert('" + StringsProvider1.GetString("/WhitelistKeywordBody_ascx.jsSelectKeywordToUpdate") + "'); \n}\n\n" +

                //opens export window
                "function callExport()\n{\n\t" +
                "var load = window.open('PhishingExport.aspx','','scrollbars=no,menubar=no,height=600,width=800,resizable=no,toolbar=no,location=no,status=no');\n" +
                "}\n\n" +

                "function setBodyControls()\n{\n\t" +
                "var chkURIKeywords = document.getElementById(\"" + chkURIKeywords.ClientID + "\");\n\t" +
                "var LB_Keywords = document.getElementById(\"" + LB_Keywords.ClientID + "\");\n\t" +
                "var btnKeywordsAdd = document.getElementById(\"" + btnKeywordsAdd.ClientID + "\");\n\t" +
                "var btnKeywordsUpdate = document.getElementById(\"" + btnKeywordsUpdate.ClientID + "\");\n\t" +
                "var fuUlpload = document.getElementById(\"" + fuUlpload.ClientID + "\");\n\t" +
                "var btnKeywordsRemove = document.getElementById(\"" + btnKeywordsRemove.ClientID + "\");\n\t" +
                "var btnImport = document.getElementById(\"" + btnImport.ClientID + "\");\n\t" +
                "var btnExport = document.getElementById(\"" + btnExport.ClientID + "\");\n   " +
                "if (!chkURIKeywords.disabled) {\n\t    " +
                "var lblKeywordsHeader = document.getElementById(\"" + lblKeywordsHeader.ClientID + "\");\n\t    " +
                "var lblEditKeywords = document.getElementById(\"" + lblEditKeywords.ClientID + "\");\n\t    " +
                "var lblKeywordListHeader = document.getElementById(\"" + lblKeywordListHeader.ClientID + "\");\n\t    " +
                "var lblCurrentKeywords = document.getElementById(\"" + lblCurrentKeywords.ClientID + "\");\n\t    " +
                "var TXB_Keywords = document.getElementById(\"" + TXB_Keywords.ClientID + "\");\n       " +
                "if (!chkURIKeywords.checked)      \n           EnableDisableControl(btnImport, false); \n       " +
                "else if (fuUlpload.value != '') \n           EnableDisableControl(btnImport, true); \n       " +
                "EnableDisableControl(lblKeywordsHeader, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(lblEditKeywords, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(TXB_Keywords, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(btnKeywordsAdd, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(btnKeywordsUpdate, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(lblKeywordListHeader, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(lblCurrentKeywords, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(LB_Keywords, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(btnKeywordsRemove, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(fuUlpload, chkURIKeywords.checked); \n       " +
                "EnableDisableControl(btnExport, chkURIKeywords.checked); \n   }\n   " +
                "else\n   {\n       " +
                "EnableDisableControl(LB_Keywords, false); \n       " +
                "EnableDisableControl(btnKeywordsAdd, false); \n       " +
                "EnableDisableControl(btnKeywordsUpdate, false); \n       " +
                "EnableDisableControl(fuUlpload, false); \n       " +
                "EnableDisableControl(btnKeywordsRemove, false); \n       " +
                "EnableDisableControl(btnImport, false); \n       " +
                "EnableDisableControl(btnExport, false); \n   }\n}\n" +
                "function setKeywordImportsEnabled() { setBodyControls(); }\n" +
                "function CheckUpload(elem) {\n" +
                "    var validExtensions = new Array();\n" +
                "    validExtensions[0] = 'xml';\n" +
                "    var isValid = checkFileExtensionFromArray(elem, validExtensions);\n" +
                "    if (isValid) {\n" +
                "       setKeywordImportsEnabled(); \n" +
                "    }\n" +
                "    var importbtn = document.getElementById('" + btnImport.ClientID + "');\n" +
                "    if (isValid) {\n" +
                "        if (elem.id == '" + fuUlpload.ClientID + "') {\n" +
                "            EnableDisableControl(importbtn, true);\n" +
                "        }\n" +
                "    }\n" +
                "    else {\n" +
                "       EnableDisableControl(importbtn, false);\n" +
                "       document.getElementById(\"divFile\").innerHTML = document.getElementById(\"divFile\").innerHTML; \n" +
                "    }\n" +
                "    return isValid;\n" +
                "}\n" +
                 "</script>";
            // The script block is registered under the key "cc5" on postbacks too, so the client
            // functions are present after each round trip. It does several jobs: it rebuilds
            // hiddenInput3 from the list box whenever an entry is removed, rejects duplicates
            // case-insensitively before adding, and for an update removes the selected entry and
            // re-inserts the text at the same index. It also enables or disables the controls from
            // the check box, and only enables import for a file with an xml extension.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc5", script);

            // Resets the message colour on each request; Page_Load runs before the button
            // handlers, so red stays only when a handler in this same request sets it.
            lblImportMessage.ForeColor = Color.Black;      
            
            // On pageload, we check if an import is active
            if (!IsPostBack)
            {             
                // Asks the remote helper for the status of the anti-phishing keyword import, so a
                // page opened while an import is in progress still reports it.
                MEC.Configuration.Base.ImportStatusObj status = MasterClass.GetRemotingHelperInstance().GetImportStatus(MEC.Configuration.Base.ItemInProgress.AntiPhishingKeywords);

                // The timer starts off and only the ImportRunning case turns it back on, so
                // polling happens only while the import is still working.
                TmrUploadStatus.Enabled = false;
                switch (status.CurrentStatus)
                {
                    case MEC.Configuration.Base.ImportStatus.NotRunning:
                        // When nothing is running, an "import" query value left by an earlier
                        // redirect is the processed count; it is HTML-encoded because it comes
                        // from the URL and goes into the label.
                        if (Request.QueryString["import"] != null)
                        {
                            lblImportMessage.Text = String.Format(StringsProvider1.GetString("LastImportComplete"), HttpUtility.HtmlEncode(Request.QueryString["import"]));
                        }
                        break;
                    case MEC.Configuration.Base.ImportStatus.ImportRunning:
                        lblImportMessage.Text = StringsProvider1.GetString("importBackground");
                        TmrUploadStatus.Enabled = true;
                        break;
                    case MEC.Configuration.Base.ImportStatus.ImportFailed:
                        // The {0} placeholder of the failure text is filled with
                        // status.ProcessedItems.
                        lblImportMessage.Text = String.Format(StringsProvider1.GetString("ImportFailed"), status.ProcessedItems);
                        break;
                    case MEC.Configuration.Base.ImportStatus.ImportSuccessful:

                        // Both branches redirect to phishing.aspx with the processed count in the
                        // query string; the one-argument Response.Redirect ends the current
                        // response, so the break is not reached.
                        if (Request.QueryString["import"] == null)
                        {
                            Response.Redirect("phishing.aspx?import=" + status.ProcessedItems);
                        }
                        else
                        {
                            Response.Redirect("phishing.aspx?import=" + status.ProcessedItems);
                        }
                        break;
                    case MEC.Configuration.Base.ImportStatus.TypeNotSupported:
                        // The remaining statuses map to fixed localized messages and leave the
                        // timer off.
                        lblImportMessage.Text = StringsProvider1.GetString("fileTypeNotSupported");
                        break;
                    case MEC.Configuration.Base.ImportStatus.FileNotFound:
                        lblImportMessage.Text = StringsProvider1.GetString("ImportFileNotFound");
                        break;
                    default:
                        break;

                }
            }

        }


        /// <summary>
        /// Loads the check box, the list box and hiddenInput3 from the PhishingObj; obj must be a
        /// PhishingObj or the cast throws.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback){   
            PhishingObj phishingObj = (PhishingObj)obj;
            chkURIKeywords.Checked = phishingObj.IsCheckForKeywords;
          
            // Both controls are cleared first so that calling InitPage again does not duplicate
            // entries.
            LB_Keywords.Items.Clear();
            hiddenInput3.Value = "";          
            //LB - KEYWORDS
            // remove the "" entry if it is there
            if (phishingObj.Keywords.Count==1 && phishingObj.Keywords[0].ToString() == "")
            {
                // A list holding a single empty string is treated as empty, so [""] shows no blank
                // row and contributes nothing to the hidden field.
                phishingObj.Keywords.Clear();
            }

            // store the list in a session - you never know when u need it
            Session["Keywords"] = phishingObj.Keywords;

            // Each keyword goes into the list box and is also appended with its separator;
            // ["login","verify"] gives "login;||;verify;||;", the same form the client script
            // writes.
            for (int i = 0; i < phishingObj.Keywords.Count; i++) 
            {
                String aWord = phishingObj.Keywords[i].ToString();
                LB_Keywords.Items.Add(aWord);
                hiddenInput3.Value += aWord + ";||;";
            }
        }

        /// <summary>
        /// Copies the check box state and the keywords held in hiddenInput3 back into the
        /// PhishingObj and returns that same object.
        /// </summary>
        public override object SavePage(object obj)
        {
            PhishingObj phishingObj = (PhishingObj)obj;
            phishingObj.IsCheckForKeywords = chkURIKeywords.Checked;
           
            //hiddenInput3 contains all the words to save
            string sReplace = hiddenInput3.Value.Replace(";||;", ((char)(6)).ToString());
            // The separator is first replaced by the single character 6 so that Split can cut on
            // one char. For example, "login;||;verify;||;" becomes ["login","verify",""].
            string[] sKeywords = sReplace.Split((char)(6));
            // The loop stops one short of the end to skip the empty piece after the final
            // separator; an empty hidden value splits to [""] and adds nothing.
            for (int i = 0; i < sKeywords.Length - 1; i++)
            {
                // Entries are added to the object's Keywords list as it already stands, because
                // the list is not cleared here.
                phishingObj.Keywords.Add(sKeywords[i]);
            }
                      
            return phishingObj;
        }
        
        /// <summary>
        /// Validates the upload, passes its bytes to the remote helper for a background import, and
        /// starts the status timer; every failure shows a red message instead of throwing.
        /// </summary>
        protected void btnImport_Click(object sender, EventArgs e)
        {
           
            // Clears any earlier message so that only the result of this attempt is shown.
            lblImportMessage.Text = String.Empty;
            // easier worry about the import at the backend
            try
            {
                if (fuUlpload.HasFile == true)
                {
                    // Only the end of the file name is checked, ignoring case, so "Keywords.XML"
                    // is accepted; the content itself is not inspected here.
                    if (fuUlpload.FileName.ToLowerInvariant().EndsWith("xml"))
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            // Copies the posted stream into memory in 16 KB chunks until Read
                            // returns 0, then hands over the complete byte array.
                            byte[] buffer = new byte[16384];
                            int count;
                            while ((count = fuUlpload.PostedFile.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memoryStream.Write(buffer, 0, count);
                            }
                            memoryStream.Position = 0;
                            // The remote helper receives the raw bytes with the "xml" type tag;
                            // its progress is then read back through GetImportStatus by Page_Load
                            // and the timer.
                            MasterClass.GetRemotingHelperInstance().ImportAntiPhisingKeywordList(memoryStream.ToArray(), "xml");
                        }
                        // Starting the timer makes the page poll the import status on later ticks.
                        TmrUploadStatus.Enabled = true;
                    }
                    else
                    {
                        lblImportMessage.ForeColor = Color.Red;
                        lblImportMessage.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    }
                }
                else
                {
                    // No file was posted, so a "no file" message is shown in red.
                    lblImportMessage.ForeColor = Color.Red;
                    lblImportMessage.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (Exception err)
            {
                // Any exception from reading the upload or from the remote call ends up here; it
                // is logged with the handler name and shown as a parse error.
                lblImportMessage.ForeColor = Color.Red;
                lblImportMessage.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.FileCannotBeParsed");
                MasterClass.LogError("btnImport_Click: " + err);
            }
        }

        /// <summary>
        /// Sends the list box entries to the browser as a downloadable XML rowset file in place of
        /// the page.
        /// </summary>
        protected void btnExport_Click(object sender, EventArgs e)
        {
            // Clears any content already buffered so that only the XML reaches the client.
            Response.ClearContent();
            Response.ContentType = "text/xml";
            // The attachment disposition makes the browser save the response as
            // exported_keywords.xml instead of showing it.
            Response.AddHeader("content-disposition", "attachment;filename=exported_keywords.xml");
            // export the source
            StringBuilder sData = new StringBuilder();
            // Root and data elements use the rowset namespaces, so every keyword becomes one z:row
            // element with an entry attribute.
            sData.AppendLine("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
            sData.AppendLine("<rs:data>");
            // Exports the items in the server-side list box, which InitPage filled for this
            // request.
            foreach (ListItem li in LB_Keywords.Items)
            {
                // Escapes the five XML special characters, "&" first so that entities added later
                // are not escaped twice; for example "A&B<C" becomes "A&amp;B&lt;C".
                sData.AppendLine(String.Format("<z:row entry='{0}'/>", li.Text.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;")));
            }
            sData.AppendLine("</rs:data>");
            sData.AppendLine("</xml>");
            Response.Write(sData.ToString());
            // Ends the response so that no page markup is added after the XML.
            Response.End();
            
        }
    
        /// <summary>
        /// After the base initialization, the strings provider is put through BeginInit and EndInit
        /// so it is ready before Page_Load asks it for strings.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
        /// <summary>
        /// Timer postback that reads the import status again, shows the matching message, keeps
        /// polling while the import runs, and redirects once it has succeeded.
        /// </summary>
        protected void TmrUploadStatus_Tick(object sender, EventArgs e)
        {
            ImportStatusObj result;

            try
            {
                // A failure in the remote call is logged rather than thrown, so a status lookup
                // that breaks does not break the page.
                result = MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.AntiPhishingKeywords);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Getting import status: " + ex);
                // Falls back to a freshly constructed status object so the switch below still
                // runs; the timer stays off unless that object reports ImportRunning.
                result = new ImportStatusObj();
            }

            // Make sure this is the only thread by setting active to false.
            TmrUploadStatus.Enabled = false;
            // The cases match the first-load switch in Page_Load, apart from the "import" query
            // message that Page_Load shows when nothing is running.
            switch (result.CurrentStatus)
            {
                case MEC.Configuration.Base.ImportStatus.NotRunning:
                    break;
                case MEC.Configuration.Base.ImportStatus.ImportRunning:
                    // Re-enabling the timer is the only path that continues polling after this
                    // tick.
                    TmrUploadStatus.Enabled = true;
                    lblImportMessage.Text = StringsProvider1.GetString("importBackground");
                    break;
                case MEC.Configuration.Base.ImportStatus.ImportFailed:
                    // Shows the failure text with result.ProcessedItems in its placeholder; the
                    // timer stays off.
                    lblImportMessage.Text = String.Format(StringsProvider1.GetString("ImportFailed"), result.ProcessedItems);
                    break;
                case MEC.Configuration.Base.ImportStatus.ImportSuccessful:
                    // Both branches redirect to phishing.aspx with the processed count, and the
                    // one-argument Response.Redirect ends this response.
                    if (Request.QueryString["import"] == null)
                    {
                        Response.Redirect("phishing.aspx?import=" + result.ProcessedItems);
                    }
                    else
                    {
                        Response.Redirect("phishing.aspx?import=" + result.ProcessedItems);
                    }
                    break;
                case MEC.Configuration.Base.ImportStatus.TypeNotSupported:
                    // Unsupported type and missing file each show a fixed message and stop
                    // polling.
                    lblImportMessage.Text = StringsProvider1.GetString("fileTypeNotSupported");
                    break;
                case MEC.Configuration.Base.ImportStatus.FileNotFound:
                    lblImportMessage.Text = StringsProvider1.GetString("ImportFileNotFound");
                    break;
                default:
                    break;
            }
        }
    }
}
