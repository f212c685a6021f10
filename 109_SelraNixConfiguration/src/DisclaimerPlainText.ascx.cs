/*
 * Code-behind for the plain-text tab of the disclaimer editor. It fills the localized header and
 * footer on every load and exports the text area's content as a downloadable
 * exported_disclaimer.txt. It also imports the text of an uploaded .txt file into that area.
 * Export and import follow the same steps as those of the HTML tab, differing only in content
 * type, file name and accepted extension.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class DisclaimerPlainText : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDisclaimerGeneralHeader;
        protected HtmlTextArea txtPlainText;
        protected Button btnExport;
        protected FileUpload FuText;
        protected Button btnImport;
        protected Label lblEncodingTitle;
        protected RadioButton rdbUTF8;
        protected RadioButton rdbEmail;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion

		/// <summary>
		/// DisclaimerPlainText user control load action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DisclaimerPlainText_ascx.Header"), "~/Img/disclaimer_text.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

		/// <summary>
		/// Exports disclaimer as a TXT file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnExport_Click(object sender, EventArgs e)
		{
			// Clearing the response first and ending it afterwards keeps page markup out of the
			// downloaded file; Response.End stops the request by throwing ThreadAbortException.
			Response.ClearContent();
            Response.ContentType = "text/plain";
            Response.AddHeader("content-disposition", "attachment;filename=exported_disclaimer.txt");
            Response.Write(txtPlainText.InnerText);
            Response.End();
        }

		/// <summary>
		/// Imports TXT file content to the disclaimer.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnImport_Click(object sender, EventArgs e)
		{
            // HasFile is false both when nothing was chosen and when the upload is empty, and
            // either case only writes a debug log entry.
            if (FuText.HasFile)
            {
                // The check uses only the file name and ignores case, so notes.TXT is accepted,
                // while a .text or .csv file is refused with a debug log entry.
                if (FuText.FileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(FuText.FileContent))
                        {
                            // The whole file is read into the text area at once. A read failure is
                            // logged and swallowed, and the text area keeps its previous content.
                            txtPlainText.InnerText = sr.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        MasterClass.LogError("btnImport_Click: " + ex);
                    }
                }
                else
                {
                    MasterClass.LogDebug("Warning: File is not TXT");
                }
            }
            else
            {
                MasterClass.LogDebug("No file detected");
            }
        }
    }
}
