/*
 * Code-behind for the HTML tab of the disclaimer editor. On every load it localizes the header,
 * the variable-source drop-down and the display text of each insertable placeholder, whose
 * bracketed values such as [SenderName] or [ad_city] are left as written. It maps the installed
 * language to a two-letter code exposed through Language. It also drops the AD source when user
 * management is not using Active Directory. The export button sends the text area's content as a
 * downloadable .html file, and the import button replaces that content with the text of an
 * uploaded .html file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class DisclaimerHTML : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDisclaimerGeneralHeader;
        protected HtmlTextArea content;
        protected Button btnExport;
        protected FileUpload FuHTML;
        protected Button btnImport;
        protected Label lblEncodingTitle;
        protected RadioButton rdbUTF8;
        protected RadioButton rdbHTML;
        protected RadioButton rdbEmail;
        protected Label lblVariableSourceTitle;
        protected DropDownList ddlVariableSource;
        protected Label lblVariableTitle;
        protected ListBox lsbEmailVariables;
        protected ListBox lsbADVariables;
        protected HtmlInputHidden hdnDialogType;
        protected HtmlInputHidden hdnDialogText;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Set during Page_Load to one of en, de, es, it, ru or pl; it stays null until Page_Load
        /// has run.
        /// </summary>
        public string Language { get; set; }
        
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
		/// DisclaimerHTML user control load action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DisclaimerHTML_ascx.Header"), "~/Img/disclaimer_html.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// Captured before any change so the same item can be localized and later removed. It
			// is null when the markup has no AD entry, and both of those steps are then skipped.
			ListItem ADListItem = ddlVariableSource.Items.FindByValue("AD");

			// The Email entry is looked up without a null check, so the markup must always contain
			// it.
			ddlVariableSource.Items.FindByValue("Email").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.ddlVariableSourceEmail");
			if (ADListItem != null)
			{
				ddlVariableSource.Items.FindByValue("AD").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.ddlVariableSourceAD");
			}

			// Only the display Text of each item changes; the bracketed Value stays as written in
			// markup. Every value listed here must exist in the markup, or the lookup returns null
			// and the assignment throws.
			lsbEmailVariables.Items.FindByValue("[Date]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbEmailVariablesDate");
			lsbEmailVariables.Items.FindByValue("[SenderName]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbEmailVariablesSenderName");
			lsbEmailVariables.Items.FindByValue("[SenderEmail]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbEmailVariablesSenderEmail");
			lsbEmailVariables.Items.FindByValue("[RecipientName]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbEmailVariablesRecipientName");
			lsbEmailVariables.Items.FindByValue("[RecipientEmail]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbEmailVariablesRecipientEmail");

			lsbADVariables.Items.FindByValue("[ad_initials]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesInitials");
			lsbADVariables.Items.FindByValue("[ad_firstname]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesFirstName");
			lsbADVariables.Items.FindByValue("[ad_lastname]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesLastName");
			lsbADVariables.Items.FindByValue("[ad_displayname]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesDisplayName");
			lsbADVariables.Items.FindByValue("[ad_jobtitle]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesJobTitle");
			lsbADVariables.Items.FindByValue("[ad_manager]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesManager");
			lsbADVariables.Items.FindByValue("[ad_department]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesDepartment");
			lsbADVariables.Items.FindByValue("[ad_office]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesOffice");
			lsbADVariables.Items.FindByValue("[ad_company]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesCompany");
			lsbADVariables.Items.FindByValue("[ad_webpage]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesWebpage");
			lsbADVariables.Items.FindByValue("[ad_email]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesEmail");
			lsbADVariables.Items.FindByValue("[ad_telnumber]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesTelephoneNumber");
			lsbADVariables.Items.FindByValue("[ad_telhome]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesTelephoneHome");
			lsbADVariables.Items.FindByValue("[ad_telmobile]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesTelephoneMobile");
			lsbADVariables.Items.FindByValue("[ad_telpager]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesTelephonePager");
			lsbADVariables.Items.FindByValue("[ad_telfax]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesTelephoneFax");
			lsbADVariables.Items.FindByValue("[ad_telipphone]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesTelephoneIPPhone");
			lsbADVariables.Items.FindByValue("[ad_pobox]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesP.O.Box");
			lsbADVariables.Items.FindByValue("[ad_street]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesStreet");
			lsbADVariables.Items.FindByValue("[ad_city]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesCity");
			lsbADVariables.Items.FindByValue("[ad_state]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesStateProvince");
			lsbADVariables.Items.FindByValue("[ad_country]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesCountryregion");
			lsbADVariables.Items.FindByValue("[ad_zipcode]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesZippostalcode");
			lsbADVariables.Items.FindByValue("[ad_description]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesDescription");
			lsbADVariables.Items.FindByValue("[ad_information]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesInformation");
			// [adv_ATTRIBUTE] is a single generic entry, labelled with the custom-variable string.
			lsbADVariables.Items.FindByValue("[adv_ATTRIBUTE]").Text = StringsProvider1.GetString("/DisclaimerHTML_ascx.lsbADVariablesCustom");

            // The installed culture name reported by the service is reduced to a two-letter code.
            // For example, "de-DE" gives "de". Russian matches only the bare "ru". Anything else,
            // "fr-FR" or "de-AT" included, falls back to "en".
            string installedLanguage = MasterClass.GetRemotingHelperInstance().GetInstalledLanguage();
            switch (installedLanguage)
            {
                case "de-DE":
                    Language = "de";
                    break;
                case "es-ES":
                    Language = "es";
                    break;
                case "it-IT":
                    Language = "it";
                    break;
				case "ru":
					Language = "ru";
					break;
				case "pl-PL":
					Language = "pl";
					break;
				default:
                    Language = "en";
                    break;
            }
            
			// The && short-circuits, so the service is queried only when the AD item exists.
			// Removal runs on every load, postbacks included, after the item has been localized.
			if ((ADListItem != null) && (!MasterClass.GetRemotingHelperInstance().GetUserManagementObject().UsingActiveDirectory))
			{
				ddlVariableSource.Items.Remove(ADListItem);
			}
		}

		/// <summary>
		/// Exports disclaimer as a HTML file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnExport_Click(object sender, EventArgs e)
		{
			// Buffered page output is cleared so the download holds only the disclaimer text.
			// Response.End then stops the rest of the page from rendering by ending the request,
			// which ASP.NET does by throwing ThreadAbortException.
			Response.ClearContent();
            Response.ContentType = "text/html";
            // The attachment disposition makes the browser save the response as
            // exported_disclaimer.html instead of displaying it.
            Response.AddHeader("content-disposition", "attachment;filename=exported_disclaimer.html");
            // Writes the text area's content as it was posted back with this click.
            Response.Write(content.InnerText);
            Response.End();
        }

		/// <summary>
		/// Imports HTML file content to the disclaimer.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnImport_Click(object sender, EventArgs e)
		{
            // There are three outcomes: no file or an empty upload, a file whose name does not end
            // in .html, or a file that is read. Only the last one changes the text area; the other
            // two just write a debug log entry.
            if (FuHTML.HasFile)
            {
                // Only the file name is checked, ignoring case, so "Sig.HTML" passes while a
                // ".htm" file is refused.
                if (FuHTML.FileName.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // StreamReader reads as UTF-8 unless the file begins with a byte order
                        // mark for another encoding. The whole file is read into the text area in
                        // one go.
                        using (StreamReader sr = new StreamReader(FuHTML.FileContent))
                        {
                            content.InnerText = sr.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read failure is logged with its exception text and swallowed, and the
                        // text area keeps its previous content.
                        MasterClass.LogError("btnImport_Click: " + ex);
                    }
                }
                else
                {
                    MasterClass.LogDebug("Warning: File is not HTML");
                }
            }
            else
            {
                MasterClass.LogDebug("No file detected");
            }
        }
    }
}
