/*
 * Lets users view and edit message templates held by a remote configuration service, and serves
 * the files involved. TemplateEdit loads one template by the query-string id and wraps it in a
 * TemplateModel for binding. On Apply it rereads the template, overwrites the parts that already
 * exist, saves and redirects. Its grid update swaps in one uploaded image whose extension matches.
 * Each ImageObj builds a URL served by TemplateImageHandler, Ms365PowerShellDownload streams a
 * script that other code stored in session state, and TemplatesControl lists templates with a sync
 * note chosen by the node's multi-node role.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
#pragma warning disable 1591

namespace SelraNix.Configuration
{
    /// <summary>
    ///exposes Set Template interface
    /// </summary>
    public class TemplateEdit : System.Web.UI.Page
    {
        /// <summary>
        /// Rebuilt in Page_Load on every request, postbacks included, so bindings and the image
        /// grid reflect the template as currently stored.
        /// </summary>
        public TemplateModel Model;
        private System.IO.DirectoryInfo templateFolder;
        /// <summary>
        /// Assigned only in Page_Load; the Apply and grid update handlers run later in the same
        /// request and depend on that assignment.
        /// </summary>
        private MEC.Configuration.Base.IRemotingHelper remoteHelper;
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Button btnApply;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected System.Web.UI.WebControls.TextBox subjectTextBox;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected System.Web.UI.WebControls.TextBox textTextBox;
        protected Telerik.Web.UI.RadPageView Pageview3;
        protected System.Web.UI.WebControls.TextBox htmlTextBox;
        protected Telerik.Web.UI.RadPageView Pageview4;
        protected Telerik.Web.UI.RadGrid grdImages;
        protected System.Web.UI.HtmlControls.HtmlGenericControl noteLabel;

        /// <summary>
        /// Gets if server multi-node status is slave.
        /// </summary>
        public bool IsSlave { get; private set; }

        protected Telerik.Web.UI.RadWindowManager radWinMan;
        protected Telerik.Web.UI.RadAjaxManager radAjaxManager;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs on every request: sets tab captions, loads the template and binds the image grid,
        /// then on first load only binds the page and picks a tab, and on every load applies the
        /// license and slave restrictions. Any exception is logged and swallowed, leaving the page
        /// only partly set up.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // set up tabs titles
                Telerik.Web.UI.RadTab subjectTab = RadTabStrip1.Tabs.FindTabByValue("Subject");
                // Tabs are found by value, so these values must match the tab strip's declared
                // values; a missing tab gives a null reference that lands in the catch below.
                Telerik.Web.UI.RadTab textTab = RadTabStrip1.Tabs.FindTabByValue("Text");
                Telerik.Web.UI.RadTab htmlTab = RadTabStrip1.Tabs.FindTabByValue("HTML");
                Telerik.Web.UI.RadTab imagesTab = RadTabStrip1.Tabs.FindTabByValue("Images");
                subjectTab.Text = StringsProvider1.GetString("TemplateEdit_aspx.Subject");
                textTab.Text = StringsProvider1.GetString("TemplateEdit_aspx.Text");
                htmlTab.Text = StringsProvider1.GetString("TemplateEdit_aspx.HTML");
                imagesTab.Text = StringsProvider1.GetString("TemplateEdit_aspx.Images");
                // note
                noteLabel.InnerText = StringsProvider1.GetString("TemplateEdit_aspx.Note");
                // get the template id
                string templateId = Request["templateId"];
                remoteHelper = MasterClass.GetRemotingHelperInstance();
                expiry_label.Visible = false;
                // The id is read from the query string on each request, so a postback must keep
                // the same URL to reload the same template.
                Model = new TemplateModel(remoteHelper.GetTemplate(templateId));
                // Rebinding on every request, not only the first, keeps the grid's items in line
                // with the freshly loaded Model.
                grdImages.DataSource = Model.Images;
                grdImages.DataBind();

                // Binding the whole page only on first load keeps a postback from re-evaluating
                // binding expressions over what the user typed.
                if (!Page.IsPostBack)
                {
                    // i.e. called first time
                    Page.DataBind();
                    // select tab
                    if (subjectTab.Visible == true)
                    {
                        // Tabs are tried in the order Subject, Text, HTML, Images, matching page
                        // view indices 0 to 3; the first visible one wins, so with Subject hidden
                        // and Text visible index 1 is shown, and with none visible nothing is
                        // selected.
                        subjectTab.Selected = true;
                        RadMultiPage1.SelectedIndex = 0;
                    }
                    else if (textTab.Visible == true)
                    {
                        textTab.Selected = true;
                        RadMultiPage1.SelectedIndex = 1;
                    }
                    else if (htmlTab.Visible == true)
                    {
                        htmlTab.Selected = true;
                        RadMultiPage1.SelectedIndex = 2;
                    }
                    else if (imagesTab.Visible == true)
                    {
                        imagesTab.Selected = true;
                        RadMultiPage1.SelectedIndex = 3;
                    }
                }

                // disables all button, when server is not licensed
                var pageMultiNodeStatus = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // A slave node may view but not edit: below, this flag hides the grid's edit
                // column and the Apply button and, with a failed license check, disables the whole
                // multipage.
                IsSlave = pageMultiNodeStatus.MultiNodeSetup.Status == MEC.Configuration.Base.MultiNodeStatus.slave;
                string expiry_label_txt = string.Empty;
                // The license check fills expiry_label_txt through ref and returns false when the
                // page may not be used; either that or slave status disables editing.
                if (!MasterClass.GetPageLicenseInfo(ref expiry_label_txt, FeatureType.Any, StringsProvider1) || IsSlave)
                {
                    RadMultiPage1.Enabled = false;
                }
                grdImages.MasterTableView.GetColumn("EditCommandColumn").Display = !IsSlave;
                btnApply.Visible = !IsSlave;
                // The message is shown whenever the license check produced text, even when it
                // returned true.
                if (expiry_label_txt.Length > 0)
                {
                    expiry_label.Text = expiry_label_txt;
                    expiry_label.Visible = true;
                }

            }
            catch (Exception ex)
            {
                // log the error and refere to log
                MasterClass.LogError("TemplateEdit.aspx:Page_Load " + ex);
            }
        }

        /// <summary>
        /// Takes the template id from the button's CommandArgument, not the query string, rereads
        /// the stored template, copies each text box only into a part that is already non-null,
        /// saves with the false flag and returns to the list; a template with no HTML part
        /// therefore stays without one.
        /// </summary>
        protected void BTNApply_Click(object sender, EventArgs e)
        {
            try
            {
                // update the templete
                Button applyButton = (Button)sender;
                string templateId = applyButton.CommandArgument;
                // An empty id throws here and is caught below, so the user sees the message in
                // lblError instead of a crash.
                if (string.IsNullOrEmpty(templateId))
                {
                    throw new ArgumentNullException("templateId");
                }
                MEC.Configuration.Base.TemplateObj templateObj = remoteHelper.GetTemplate(templateId);
                // update subject
                if (templateObj.Subject != null)
                {
                    templateObj.Subject = subjectTextBox.Text;
                }
                // update text
                if (templateObj.Text != null)
                {
                    templateObj.Text = textTextBox.Text;
                }
                // update HTML
                if (templateObj.HTML != null)
                {
                    templateObj.HTML = htmlTextBox.Text;
                }
                remoteHelper.SaveTemplate(templateObj, false);
                Response.Redirect("Templates.aspx");
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.Redirect ends the request by throwing ThreadAbortException; rethrowing
                // it keeps a successful save out of the error handler and its log.
                throw;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Save - " + ex);
                lblError.Text = ex.Message;
                lblError.Visible = true;
            }
        }

        /// <summary>
        /// Leaves without saving, so any edits in the text boxes are dropped.
        /// </summary>
        protected void BTNCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("Templates.aspx");
        }

        /// <summary>
        /// The strings provider is initialised before base.OnInit so it is ready when Page_Load
        /// asks it for captions.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            base.OnInit(e);
        }

        /// <summary>
        /// The target template id and built-in file name come from attributes on the row's upload
        /// control. Nothing happens without an uploaded file. Extensions must match ignoring case:
        /// for built-in logo.png, New.PNG is accepted and new.jpg is refused with an error and a
        /// cancelled edit. On success the template's image map is cleared, so the object passed to
        /// SaveTemplate with the true flag holds only the uploaded bytes under the built-in name.
        /// </summary>
        protected void RadGrid1_UpdateCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            Telerik.Web.UI.GridEditableItem item = (Telerik.Web.UI.GridEditableItem)(e.Item);
            System.Web.UI.WebControls.FileUpload FileUpload1 = ((item["Name"].FindControl("FileUpload1")) as FileUpload);
            var templateId = FileUpload1.Attributes["template-id"];
            var buildInFileName = FileUpload1.Attributes["file-name"];
            var extPath = System.IO.Path.GetExtension(buildInFileName);
            if (FileUpload1.HasFile)
            {
                var uploadedFileExt = System.IO.Path.GetExtension(FileUpload1.FileName);
                if (!string.Equals(extPath, uploadedFileExt, StringComparison.OrdinalIgnoreCase))
                {
                    expiry_label.Visible = true;
                    expiry_label.Text = string.Format(StringsProvider1.GetString("TemplateEdit_aspx.ImageExtensionError"), extPath);
                    e.Canceled = true;
                    return;
                }

                var obj = remoteHelper.GetTemplate(templateId);
                obj.Images.Clear();
                obj.Images[buildInFileName] = FileUpload1.FileBytes;
                remoteHelper.SaveTemplate(obj, true);
            }
        }

    }

    /// <summary>
    /// Flat copy of a template for binding; Images is a deferred projection over the template's
    /// image keys, so each enumeration creates new ImageObj instances.
    /// </summary>
    public class TemplateModel
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string HTML { get; set; }
        public IEnumerable<ImageObj> Images { get; protected set; }
        public TemplateModel(MEC.Configuration.Base.TemplateObj obj)
        {
            Name = obj.Name;
            Subject = obj.Subject;
            Text = obj.Text;
            HTML = obj.HTML;
            Images = obj.Images.Keys.Select(k =>
            {
                return new ImageObj() { RemotePath = k };
            });
        }
    }

    public class ImageObj
    {
        public string RemotePath { get; set; }
        /// <summary>
        /// Computed on each read, with a fresh remoting helper call; RemotePath is URL-encoded into
        /// the filePath parameter that TemplateImageHandler reads.
        /// </summary>
        public string Url
        {
            get
            {
                var remotingHelper = MasterClass.GetRemotingHelperInstance();
                return string.Format("{0}/pages/MailSecurity/TemplateImageHandler.ashx?filePath={1}", remotingHelper.GetWebAddressPath(), HttpUtility.UrlEncode(RemotePath));
            }
        }
        /// <summary>
        /// For images/logo.png, Name gives logo and Extension gives .png.
        /// </summary>
        public string Name { get { return System.IO.Path.GetFileNameWithoutExtension(RemotePath); } }
        public string Extension { get { return System.IO.Path.GetExtension(RemotePath); } }
    }

    public class TemplateImageHandler : System.Web.IHttpHandler
    {
        /// <summary>
        /// Keys are lower case with a leading dot and the dictionary compares case-sensitively, so
        /// a .PNG file is not matched and gets a 404.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, string> ImageMimeTypes = new System.Collections.Generic.Dictionary<string, string>
        {
            { ".gif", "image/gif" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" }
        };

        /// <summary>
        /// Reads the file named by filePath through the remoting helper and sends it as an
        /// attachment only when content came back and its extension has a MIME type in the table;
        /// otherwise the response is 404.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var remotingHelper = MasterClass.GetRemotingHelperInstance();

            var filePath = context.Request["filePath"];
            var fileName = System.IO.Path.GetFileName(filePath);
            var fileExtension = System.IO.Path.GetExtension(fileName);
            var imageContent = remotingHelper.FileContent(filePath);

            if (imageContent != null && ImageMimeTypes.ContainsKey(fileExtension))
            {
                context.Response.ContentType = ImageMimeTypes[fileExtension];
                context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename={0}", fileName));
                context.Response.BinaryWrite(imageContent);

            }
            else
                context.Response.StatusCode = 404;
        }

        /// <summary>
        /// False makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable { get { return false; } }
    }

    /// <summary>
    /// Provides a download endpoint for Microsoft 365 PowerShell setup scripts.
    /// The generated PowerShell is stored in Session and streamed here as a native attachment.
    /// </summary>
    public class Ms365PowerShellDownload : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// The request id comes from the t parameter; for t=abc the script is read from session key
        /// Ms365PsDownload:abc and its file name from Ms365PsDownloadName:abc. A blank id, no
        /// session or no stored script all give 404.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            if (context == null) return;

            var requestId = (context.Request["t"] ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(requestId))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var contentKey = "Ms365PsDownload:" + requestId;
            var filenameKey = "Ms365PsDownloadName:" + requestId;

            var contentObj = context.Session != null ? context.Session[contentKey] : null;
            var nameObj = context.Session != null ? context.Session[filenameKey] : null;
            if (contentObj == null)
            {
                // Nothing to download (already consumed or expired).
                context.Response.StatusCode = 404;
                return;
            }

            // A non-string stored value is sent as its ToString text; a missing or blank file name
            // becomes setup.ps1.
            var script = (contentObj as string) ?? contentObj.ToString();
            var fileName = (nameObj as string);
            if (string.IsNullOrWhiteSpace(fileName)) fileName = "setup.ps1";

            // Encode as UTF-8.
            var bytes = System.Text.Encoding.UTF8.GetBytes(script ?? string.Empty);

            var resp = context.Response;
            // Clearing earlier content and headers leaves only the script bytes and these headers
            // in the response, and the cache settings stop copies being kept along the way.
            resp.ClearContent();
            resp.ClearHeaders();
            resp.Buffer = true;

            resp.ContentType = "application/octet-stream";
            resp.ContentEncoding = System.Text.Encoding.UTF8;
            resp.Charset = "utf-8";

            resp.Cache.SetCacheability(HttpCacheability.NoCache);
            resp.Cache.SetNoStore();

            // Native attachment
            resp.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");

            resp.BinaryWrite(bytes);
            resp.Flush();

            // If requested, consume the stored script so it can't be downloaded again.
            var once = (context.Request["once"] ?? string.Empty).Trim();
            // Only once=1, in any case, removes the stored entries, and only after the bytes were
            // flushed; without it the same script can be fetched again, and a failed removal is
            // ignored.
            if (string.Equals(once, "1", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    context.Session.Remove(contentKey);
                    context.Session.Remove(filenameKey);
                }
                catch { }
            }

            // CompleteRequest skips the rest of the pipeline without the thread abort of
            // Response.End; a failure here is ignored because the file is already sent.
            try { System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest(); } catch { }
        }

        public bool IsReusable { get { return false; } }
    }

    public class TemplatesControl : TabPage
    {
        protected bool isSlave;
        protected System.Web.UI.WebControls.Label note_label;

        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label pickTemplateMessage;
        protected System.Web.UI.WebControls.Label lblTemplatesControlTitle;
        protected System.Web.UI.WebControls.Repeater allTemplatesTable;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// Container header and footer are set on every request. On first load the note shows the
        /// master message for a master and the slave message for a slave when template sync is on,
        /// and is hidden otherwise. isSlave is set before DataBind so binding expressions see the
        /// current role, and a slave's repeater is left without data.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/TemplatesControl.ascx.Title"), "~/Img/content_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            if (Page.IsPostBack == false)
            {
                var multiNodeConfig = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                if (multiNodeConfig.MultiNodeSetup.Status == MEC.Configuration.Base.MultiNodeStatus.master
                    && multiNodeConfig.ConfigurationSync.IsTemplatesEnabled == true)
                {
                    note_label.Text = MasterClass.GetInfoBubbleStart()
                        + string.Format(StringsProvider1.GetString("templatesNoteMasterMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;")
                        + MasterClass.GetBubbleEnd()
                        + "<br/>";
                    note_label.Visible = true;
                }
                else if (multiNodeConfig.MultiNodeSetup.Status == MEC.Configuration.Base.MultiNodeStatus.slave
                    && multiNodeConfig.ConfigurationSync.IsTemplatesEnabled == true)
                {
                    note_label.Text = MasterClass.GetInfoBubbleStart()
                        + string.Format(StringsProvider1.GetString("templatesNoteSlaveMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;")
                        + MasterClass.GetBubbleEnd()
                        + "<br/>";
                    note_label.Visible = true;
                }
                else
                {
                    note_label.Visible = false;
                }
                isSlave = multiNodeConfig.MultiNodeSetup.Status == MEC.Configuration.Base.MultiNodeStatus.slave;
                DataBind(); // Binds PrefixContainer & SuffixContainer

                // Only load templates if the role allows it (I.e. only Master) 
                if (multiNodeConfig.MultiNodeSetup.Status != MEC.Configuration.Base.MultiNodeStatus.slave)
                {
                    allTemplatesTable.DataSource = MasterClass.GetRemotingHelperInstance().GetTemplates();
                    allTemplatesTable.DataBind();
                }
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Same provider initialisation as in TemplateEdit, done before base.OnInit so Page_Load
        /// can use the strings.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            base.OnInit(e);
        }
        #endregion
    }
#pragma warning restore 1591
}
