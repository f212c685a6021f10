/*
 * Frames the list server footer editor, localizes its placeholder list, and records which
 * supported language code matches the installed language pack. On every request, Page_Load sets
 * the frame text and relabels five placeholder entries, each located by its fixed bracketed value.
 * It then asks the remoting helper for the installed language and stores a short code in the
 * public Language property.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelraNix.Configuration
{
	public partial class ListServerFooter : System.Web.UI.UserControl
	{
        #region properties
        public string Language { get; set; }
        #endregion

        #region methods
        protected override void OnInit(EventArgs e)
        {
            
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
		protected void Page_Load(object sender, System.EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/ListServerFooter_ascx.Header"), "~/Img/list_server_footer.gif");

            SuffixContainer.Text = MasterClass.getLowContainerHeader();


            // Each lookup is by item value, so the list box must already hold an item with each of
            // these five values; FindByValue returns null otherwise, and setting Text on it then
            // throws.
            lsbVariables.Items.FindByValue("[Email_To]").Text = StringsProvider1.GetString("/ListServerFooter_ascx.EmailTo");
            lsbVariables.Items.FindByValue("[FirstName_To]").Text = StringsProvider1.GetString("/ListServerFooter_ascx.FirstNameTo");
            lsbVariables.Items.FindByValue("[LastName_To]").Text = StringsProvider1.GetString("/ListServerFooter_ascx.LastNameTo");
            lsbVariables.Items.FindByValue("[FullName_To]").Text = StringsProvider1.GetString("/ListServerFooter_ascx.FullNameTo");
            lsbVariables.Items.FindByValue("[Company]").Text = StringsProvider1.GetString("/ListServerFooter_ascx.Company");

            //we have the right language pack installed?
            string installedLan = MasterClass.GetRemotingHelperInstance().GetInstalledLanguage();

            // Regional tags collapse to two-letter codes, e.g. "de-DE" gives "de"; an unlisted tag
            // such as "fr-FR", or a null result, falls to the default and gives "en".
            switch (installedLan)
            {
                case "en":
                    Language = "en";
                    break;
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
		}
		#endregion
	}
}
