/*
 * Editor control for one auto-reply rule's fields. Page_Load draws the framing header and footer,
 * then localizes the display text of each placeholder in the variables list, keeping the bracketed
 * tokens as values. Two postback handlers move the reply body in and out as plain text: upload
 * reads a .txt file into the text box, and export sends the text box contents back as a file
 * download.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;
using System.Web.Services;
using System.IO;
using System.IO.Compression;
using System.Text;
using MEC;

namespace SelraNix.Configuration
{
    public partial class AutoReplyGeneral : System.Web.UI.UserControl
    {
        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/AutoReplyGeneral_ascx.AutoReplyTitle"), "~/Img/auto_reply.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Items are found by token value, so each token listed here must exist in the list
            // markup, or FindByValue returns null and setting Text throws.
            lsbVariables.Items.FindByValue("[Date]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesDateField");
            lsbVariables.Items.FindByValue("[Email_From]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesFromEmailField");
            lsbVariables.Items.FindByValue("[Name_From]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesFromNameField");
            lsbVariables.Items.FindByValue("[Subject]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesSubjectField");
            lsbVariables.Items.FindByValue("[Email_To]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesToEmailField");
            lsbVariables.Items.FindByValue("[Name_To]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesToNameField");
            lsbVariables.Items.FindByValue("[Tracking_No]").Text = StringsProvider1.GetString("/AutoReplyGeneral_ascx.lsbVariablesTrackingNumber");
        }

        #endregion

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // Only file names ending in .txt are read, in any letter case, so "NOTES.TXT" is
            // accepted; any other upload leaves the text unchanged.
            if (fuImport.HasFile && fuImport.FileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                using (StreamReader tr = new StreamReader(fuImport.PostedFile.InputStream))
                {

                    // ReadToEnd consumes the whole stream, so the loop body runs at most once, and
                    // the file replaces the existing text rather than adding to it.
                    while (!tr.EndOfStream)
                    {
                        txtText.Text = tr.ReadToEnd();
                    }
                }
            }
        }
        protected void btnExport_Click(object sender, EventArgs e)
        {
            // Buffered page output is cleared so the download contains only the text box contents.
            // Response.End then stops the rest of the page from rendering.
            Response.ClearContent();
            Response.ContentType = "text/txt";
            Response.AddHeader("content-disposition", "attachment;filename=exported_autoreply_text.txt");

            var sb = new StringBuilder();
            sb.Append(txtText.Text);

            Response.Write(sb.ToString());
            Response.End();
        }
    }
}
