/*
 * Serves a page that moves content filtering rules between this server and an XML file, in either
 * direction. Export enumerates the stored keyword and advanced rules through the configuration
 * service and converts each one with the Export helper. It then serializes them as one
 * ContentRules document and sends it as a download, flagging skipped rules in a leading XML
 * comment. Import reads an uploaded file, checks it against the bundled XSD, deserializes it into
 * ContentRules and hands each rule to the Import helper, then reports counts and the first few
 * errors in the status label. Page_Load must run before either button handler, because it sets the
 * service instances and decides whether import is allowed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using SelraNix.Configuration.ImportExport.ContentFilters;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using Telerik.Web.UI;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.Diagnostics;
using System.Web;

namespace SelraNix.Configuration
{
    public class AIAssistant : System.Web.UI.Page
    {
        /// <summary>
        /// Assigned in Page_Load on every request. The export handler reads rules through it, which
        /// works on postbacks because Load runs before control click events.
        /// </summary>
        public ConfigurationService m_cs;
        public IRemotingHelper serverClass;
        protected System.Web.UI.WebControls.Label expiry_label;
        protected RadTabStrip tsTabStrip;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView pvContent;
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc1;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc2;
        protected System.Web.UI.WebControls.Button btnExportFile;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc3;
        protected System.Web.UI.WebControls.Label lbl_GfimeAIAssistantLink;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc4;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc5;
        protected System.Web.UI.WebControls.FileUpload fileUpload;
        protected System.Web.UI.WebControls.Button btnImportFile;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc6;
        protected System.Web.UI.WebControls.Label lbladvcontentfiltering;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc7;
        protected System.Web.UI.WebControls.Label lblcontentfiltering;
        protected System.Web.UI.WebControls.Literal lblGfimeAIAssistantDesc8;
        protected System.Web.UI.WebControls.Label statusText;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected System.Web.UI.WebControls.Label SessionContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// Schema errors collected by ValidationCallback during ValidateImportXml. The list is
        /// cleared at the start of each validation, and the import handler reads it to show the
        /// first message.
        /// </summary>
        private readonly List<string> validationErrors = new List<string>();

        private void Page_Load(object sender, EventArgs e)
        {
            // Needed For SQL Connection of installs which use SQL server compact edition.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            // Rebuilt on every request, postbacks included, together with the footer and the tab
            // caption below.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/AIAssistant_aspx.Title"), "~/Img/aiassistant.png");
            this.SuffixContainer.Text = MasterClass.getLowContainer();

            m_cs = MasterClass.GetConfigurationServiceInstance();
            serverClass = MasterClass.GetRemotingHelperInstance();
            this.tsTabStrip.Tabs[0].Text = StringsProvider1.GetString("/AIAssistant_aspx.Tab");

            if(!Page.IsPostBack)
            {
                string licMsg = string.Empty;
                // When the license check fails, the whole tab content is disabled. Any message it
                // returns is shown whether or not the check passed.
                if (!MasterClass.GetPageLicenseInfo(ref licMsg, FeatureType.Any, StringsProvider1))
                {
                    RadMultiPage1.Enabled = false;
                }

                if(licMsg.Length > 0)
                {
                    // Appended with += so that the multi-node warning below can add to the same
                    // label.
                    expiry_label.Text += licMsg;
                    expiry_label.Visible = true;
                }

                // Multi-node: warn + disable when this device is a slave
                try
                {
                    CentralizationObj centralization = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                    // Only multi-node setups are inspected; a standalone server (status None)
                    // keeps import enabled.
                    if (centralization.MultiNodeSetup.Status != MultiNodeStatus.None)
                    {
                        bool isSlave = centralization.MultiNodeSetup.Status == MultiNodeStatus.Slave;
                        // Either keyword or advanced filtering being synchronized is enough to
                        // treat content filtering as centrally managed.
                        bool hasContentFiltering = centralization.ConfigurationSync.IsKeywordFilteringEnabled
                                                 | centralization.ConfigurationSync.IsAdvancedFilteringEnabled;

                        // Import is switched off only for a slave that syncs content filtering. A
                        // master, or a slave that syncs neither filter type, keeps it.
                        if (hasContentFiltering && isSlave)
                        {
                            expiry_label.Text += MasterClass.GetInfoBubbleStart() +
                                "This server is configured as a slave in a multi-node setup. Content filtering rules are centrally synchronized, " +
                                "so importing rules here will not persist. Please import rules on the master server." +
                                MasterClass.GetBubbleEnd() + "<br/>";
                            expiry_label.Visible = true;

                            btnImportFile.Enabled = false;
                            fileUpload.Enabled = false;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure while reading the centralization settings is only logged. The page
                    // stays usable with import enabled.
                    MasterClass.LogError("Error checking centralization settings: " + ex);
                }
            }
        }

        protected void btnImportRules_Click(object sender, EventArgs e)
        {
            // Without a selected file the click does nothing, and the status label is left
            // unchanged.
            if(this.fileUpload.HasFile)
            {
                try
                {
                    // The whole upload is read into memory as text because it is parsed twice:
                    // once for schema validation and once for deserialization.
                    string strXml = getStreamText(fileUpload.FileContent);
                    // Validation runs before deserialization, so a file that breaks the schema
                    // never reaches the serializer or the import helper. Only the first collected
                    // message is shown, HTML-encoded because it can quote file content.
                    if (ValidateImportXml(strXml) == false)
                    {
                        System.Diagnostics.Trace.WriteLine("error: XML structure doesn't follow the schema", "ConfigurationUI");
                        statusText.Text = "XML Validation failed" + (validationErrors.Count > 0 ? ": " + HttpUtility.HtmlEncode(validationErrors[0]) : "");
                        return;
                    }

                    ContentRules contentRules = null;

                    // The second parse uses the same restrictions as validation: DTDs are refused
                    // and no resolver is set, so no external resource is loaded while reading the
                    // already validated text.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;   // no external/remote resource is fetched by the reader
                    settings.IgnoreWhitespace = true;
                    using (StringReader stringReader = new StringReader(strXml))
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                    {
                        XmlSerializer xmlContentRules = new XmlSerializer(typeof(ContentRules));
                        contentRules = (ContentRules)xmlContentRules.Deserialize(xmlReader);
                    }
                    
                    // Guards against a null result. Malformed input normally surfaces as an
                    // InvalidOperationException from Deserialize and is handled by the catch
                    // below.
                    if(contentRules == null)
                    {
                        System.Diagnostics.Trace.WriteLine("error: unable to deserialize the object", "ConfigurationUI");
                        statusText.Text = "XML Serialization failed";
                        return;
                    }
                    
                    // Both counts tolerate a missing section or list. For example, a file holding
                    // only advanced rules gives nKeyRuleCount 0 and skips the keyword loop.
                    int nKeyRuleCount = contentRules.keywordFilteringRules != null && contentRules.keywordFilteringRules.keywordRuleList != null ? contentRules.keywordFilteringRules.keywordRuleList.Count : 0;
                    int nAdvRuleCount = contentRules.advancedContentFilteringRules != null && contentRules.advancedContentFilteringRules.advancedContentFilteringRuleList != null ? contentRules.advancedContentFilteringRules.advancedContentFilteringRuleList.Count : 0;

                    System.Diagnostics.Trace.WriteLine(string.Format("Info: Keyword rule : {0}, Advanced rule : {1}", nKeyRuleCount, nAdvRuleCount), "ConfigurationUI");

                    // A file that validated but contains no rules of either kind stops here,
                    // before any import helper is created.
                    if(nKeyRuleCount == 0 && nAdvRuleCount == 0)
                    {
                        statusText.Text = "No rules found in the XML file.";
                        return;
                    }

                    Import import = new Import();
                    // Collects only non-blank error messages. A rule that fails with an empty
                    // message counts as not imported but adds nothing here.
                    List<string> importErrors = new List<string>();
                    int nKeyRulesImported = 0;
                    int nAdvRulesImported = 0;
                    int nKeyRuleCounter = 0;
                    int nAdvRuleCounter = 0;

                    if (nKeyRuleCount > 0)
                    {
                        foreach (KeywordRule keywordRule in contentRules.keywordFilteringRules.keywordRuleList)
                        {
                            nKeyRuleCounter++;
                            // The label is overwritten on each iteration, so within one request
                            // only the final summary written after the loops reaches the page.
                            statusText.Text = "Processing keyword rules - " + nKeyRuleCounter.ToString() + "/" + nKeyRuleCount.ToString();
                            string importError;
                            // Each rule is tried on its own; one failure does not stop the
                            // remaining rules.
                            if (import.TryImportKeywordRule(keywordRule, out importError))
                            {
                                nKeyRulesImported++;
                            }
                            else if (!string.IsNullOrWhiteSpace(importError))
                            {
                                importErrors.Add(importError);
                            }
                        }
                    }

                    nAdvRuleCounter = 0;
                    if (nAdvRuleCount > 0)
                    {
                        foreach (AdvancedContentFilteringRule rule in contentRules.advancedContentFilteringRules.advancedContentFilteringRuleList)
                        {
                            nAdvRuleCounter++;
                            statusText.Text = "Processing advanced rules - " + nAdvRuleCounter.ToString() + "/" + nAdvRuleCount.ToString();
                            string importError;
                            if (import.TryImportAdvancedRule(rule, out importError))
                            {
                                nAdvRulesImported++;
                            }
                            else if (!string.IsNullOrWhiteSpace(importError))
                            {
                                importErrors.Add(importError);
                            }
                        }
                    }

                    // The success text is chosen by the error list, not by the counts. With 5
                    // keyword rules, 4 imported and one failing with a blank message, the result
                    // still reads "Import complete. Keyword rules: 4/5. ..."
                    if(importErrors.Count == 0)
                    {
                        statusText.Text = string.Format("Import complete. Keyword rules: {0}/{1}. Advanced rules: {2}/{3}.", nKeyRulesImported, nKeyRuleCount, nAdvRulesImported, nAdvRuleCount);
                    }
                    else
                    {
                        // At most three messages are shown, each HTML-encoded because it can carry
                        // text from the uploaded file. The rest are not shown on the page.
                        int previewCount = Math.Min(importErrors.Count, 3);
                        List<string> safePreview = new List<string>();
                        for (int i = 0; i < previewCount; i++)
                        {
                            // Error strings may contain attacker-controlled fragments; encode before
                            // echoing them into the page response (XSS guard).
                            safePreview.Add(HttpUtility.HtmlEncode(importErrors[i]));
                        }
                        statusText.Text = string.Format(
                            "Import completed with errors. Keyword rules: {0}/{1}. Advanced rules: {2}/{3}. First error(s): {4}. See server logs for full details.",
                            nKeyRulesImported,
                            nKeyRuleCount,
                            nAdvRulesImported,
                            nAdvRuleCount,
                            string.Join(" | ", safePreview.ToArray()));
                    }
                }
                catch (InvalidOperationException err)
                {
                    // Deserialize reports bad XML as an InvalidOperationException with the parser
                    // error as its InnerException, so both are traced. The page only gets a
                    // generic message.
                    System.Diagnostics.Trace.WriteLine("error: Importing rules. Invalid op Error : " + err, "ConfigurationUI");
                    if(err.InnerException != null)
                        System.Diagnostics.Trace.WriteLine("error: Inner exception Error : " + err.InnerException.Message, "ConfigurationUI");
                    statusText.Text = "Importing error. ";
                }
                catch (Exception err)
                {
                    // Any other failure, such as a read error on the upload, is traced with its
                    // exception type and shown generically.
                    System.Diagnostics.Trace.WriteLine(string.Format("error: Importing rules. Error : {0} Exception type : {1} ", err, err.GetType().FullName), "ConfigurationUI");
                    statusText.Text = "Importing error. ";
                }
            }
        }

        // UTF-8 StringWriter to make the serialized XML declare UTF-8 correctly; the base StringWriter
        // returns UTF-16 as the encoding, leaving an encoding="utf-16" pseudo-attribute that, combined
        // with a UTF-8 HTTP charset header, would garble non-ASCII rule names on the round-trip import.
        private sealed class Utf8StringWriter : StringWriter
        {
            /// <summary>
            /// XmlSerializer takes the encoding it writes into the XML declaration from the
            /// writer's Encoding property, so this getter is the whole effect of the class.
            /// </summary>
            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }
        }

        // Makes an error string safe to embed inside an XML comment: "--" is illegal inside comments,
        // and a NUL byte is not valid XML 1.0 characters at all (would make the response un-importable).
        private static string SanitizeForXmlComment(string s)
        {
            // Null and empty input both give an empty string, so a blank error message adds
            // nothing to the comment.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // For example, "a--b" becomes "a- -b", and any embedded NUL character is dropped.
            string cleaned = s.Replace("--", "- -").Replace("\0", string.Empty);
            // A comment that ends with a single "-" would produce "--->", which is ambiguous/illegal;
            // pad with a space in that case.
            while (cleaned.EndsWith("-", StringComparison.Ordinal))
            {
                // One space is enough: after it the string no longer ends with "-" and the loop
                // exits, so "fail-" becomes "fail- ".
                cleaned += " ";
            }
            return cleaned;
        }

        protected void btnExportRules_Click(object sender, EventArgs e)
        {
            try
            {
                // Cleared first so an earlier status does not linger. On success the response is
                // replaced by the file anyway.
                statusText.Text = "";
                Export export = new Export();
                ContentRules filterRules = new ContentRules();
                List<string> exportErrors = new List<string>();
                int nExportedKeywordRules = 0;
                int nExportedAdvancedRules = 0;

                // load keyword filter
                IEnumRules enumRules = m_cs.EnumRules("", "contentchecking");
                // Keyword rules come from the "contentchecking" enumeration, one rule per
                // iteration.
                while (enumRules.MoveNext())
                {
                    IRule rule = enumRules.CurrentRule;
                    string name = string.Empty;
                    try
                    {
                        // The display name is read first so that an error while exporting the rule
                        // can still name it. A missing value becomes an empty name.
                        name = (rule.GetValue("DISPLAYNAME") ?? string.Empty).ToString();
                        System.Diagnostics.Trace.WriteLine("Inf: Exporting keyword rules. Name : " + name, "ConfigurationUI");

                        // A rule whose conversion throws is left out of the file rather than
                        // aborting the export. Only successful adds are counted.
                        filterRules.keywordFilteringRules.keywordRuleList.Add(export.ExportKeywordContentFilteringRule(rule));
                        nExportedKeywordRules++;
                    }
                    catch (Exception err)
                    {
                        // The name is HTML-encoded here, and the whole message later passes
                        // through SanitizeForXmlComment before it goes into the file.
                        exportErrors.Add("Keyword rule '" + HttpUtility.HtmlEncode(name) + "': " + err.GetType().Name + " - " + err.Message);
                        System.Diagnostics.Trace.WriteLine("error: Exporting keyword rule '" + name + "'. Error: " + err, "ConfigurationUI");
                    }
                    finally
                    {
                        // Each enumerated rule is closed whether or not its export succeeded.
                        rule.Close();
                    }
                }

                // load advanced filter
                enumRules = m_cs.EnumRules("", "advancedfiltering");
                // Advanced rules from the "advancedfiltering" enumeration get the same per-rule
                // handling, reusing the enumRules variable.
                while (enumRules.MoveNext())
                {
                    IRule rule = enumRules.CurrentRule;
                    string name = string.Empty;
                    try
                    {
                        name = (rule.GetValue("DISPLAYNAME") ?? string.Empty).ToString();
                        System.Diagnostics.Trace.WriteLine("Inf: Exporting advanced rules. Name : " + name, "ConfigurationUI");

                        filterRules.advancedContentFilteringRules.advancedContentFilteringRuleList.Add(export.ExportAdvancedContentFilteringRule(rule));
                        nExportedAdvancedRules++;
                    }
                    catch (Exception err)
                    {
                        exportErrors.Add("Advanced rule '" + HttpUtility.HtmlEncode(name) + "': " + err.GetType().Name + " - " + err.Message);
                        System.Diagnostics.Trace.WriteLine("error: Exporting advanced rule '" + name + "'. Error: " + err, "ConfigurationUI");
                    }
                    finally
                    {
                        rule.Close();
                    }
                }
                
                System.Diagnostics.Trace.WriteLine("Info: serializing into an XML", "ConfigurationUI");
                // Serializing through Utf8StringWriter makes the declaration say utf-8, which
                // matches the UTF-8 response encoding set below.
                XmlSerializer xmlFilterRules = new XmlSerializer(typeof(ContentRules));
                string strXml = "";
                using (StringWriter sw = new Utf8StringWriter())
                {
                    xmlFilterRules.Serialize(sw, filterRules);
                    strXml = sw.ToString();
                }

                // If any per-rule export errors occurred, record them so the exported file clearly
                // indicates the export was not clean (possibly truncated) rather than silently looking complete.
                if (exportErrors.Count > 0)
                {
                    // At most five issues are listed, each sanitized so that the comment stays
                    // well-formed.
                    int previewCount = Math.Min(exportErrors.Count, 5);
                    List<string> safePreview = new List<string>();
                    for (int i = 0; i < previewCount; i++)
                    {
                        safePreview.Add(SanitizeForXmlComment(exportErrors[i]));
                    }
                    string warningComment =
                        "<!-- Export completed with warnings. Exported keyword rules: " + nExportedKeywordRules +
                        ". Exported advanced rules: " + nExportedAdvancedRules +
                        ". First issue(s): " + string.Join(" | ", safePreview.ToArray()) + " -->\n";
                    // The warning goes right after the XML declaration, because nothing may come
                    // before a declaration. For example, the utf-8 declaration is followed by a
                    // newline, the comment, another newline and then the root element. If no "?>"
                    // is found, the comment is simply prepended.
                    int declEnd = strXml.IndexOf("?>", StringComparison.Ordinal);
                    if (declEnd >= 0)
                    {
                        strXml = strXml.Insert(declEnd + 2, "\n" + warningComment);
                    }
                    else
                    {
                        strXml = warningComment + strXml;
                    }
                }

                // return the XML as a file download         
                Response.Buffer = true;
                Response.BufferOutput = true;
                // Clear and ClearHeaders discard any page markup and headers produced so far, so
                // the download holds only the XML.
                Response.Clear();
                Response.ClearHeaders();
                Response.ContentType = "text/xml";
                Response.ContentEncoding = System.Text.Encoding.UTF8;
                // The attachment disposition makes the browser save the XML under a fixed file
                // name instead of displaying it.
                Response.AddHeader("content-disposition", "attachment;filename=" + "exported_content_rules.xml");
                Response.Write(strXml);
                // End stops the page here so that no further rendering is appended to the file.
                // The resulting ThreadAbortException is caught below.
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End() throws a ThreadAbortException on purpose (early response termination).
                // It is not an error - do not log it or surface it in the status text.
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine("error: Export rules. Error : " + err.ToString(), "ConfigurationUI");
                // Any other failure before the download starts leaves the page in place with a
                // generic message; the details go to the trace.
                statusText.Text = "Export error.";
            }
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnImportFile.Click += new System.EventHandler(this.btnImportRules_Click);
            this.btnExportFile.Click += new System.EventHandler(this.btnExportRules_Click);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();


        }
        #endregion

        /// <summary>
        /// Returns true only when the whole document was read with no schema error. A parse
        /// failure, or a missing or unreadable schema file, is caught, logged and also returns
        /// false, possibly with validationErrors empty.
        /// </summary>
        private bool ValidateImportXml(string strXml)
        {
            try
            {
                validationErrors.Clear();
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.XmlResolver = null;   // no external/remote resource is fetched while compiling the schema
                // The schema is loaded from the application's own xmlSchema folder. A null
                // namespace argument means the target namespace declared in the XSD is used.
                schemaSet.Add(null, Server.MapPath("~/xmlSchema/content_filtering_rules.xsd"));

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = schemaSet;
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;    // keep external entity/resource resolution disabled
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallback);

                using (StringReader stringReader = new StringReader(strXml))
                using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
                {
                    // Reading to the end drives validation. Because a handler is attached, schema
                    // errors arrive through ValidationCallback instead of being thrown.
                    while (xmlReader.Read())
                    {
                    }
                }

                return validationErrors.Count == 0;
            }
            catch(Exception ex)
            {
                MasterClass.LogError("Error validating XML: " + ex.Message);
            }
            return false;
        }

        private void ValidationCallback(object sender, ValidationEventArgs e)
        {
            // Each message is both logged and kept, so validation goes on and several errors can
            // be gathered in one pass.
            String msgDesc = "Validation Error : " + e.Message;
            MasterClass.LogError(msgDesc);
            validationErrors.Add(msgDesc);
        }

        private string getStreamText(Stream stream)
        {            
            // Decodes as UTF-8 unless a byte order mark names another encoding. Disposing the
            // reader also closes the upload stream.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
