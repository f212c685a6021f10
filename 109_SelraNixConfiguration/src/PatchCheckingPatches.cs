/*
 * Frames the patch list tab on every load, using the localized patch-checking title and icon for
 * the header and the closing markup for the footer. The list itself is not filled by this code.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MailEssentials.StringsProvider;



namespace SelraNix.Configuration
{
    public class PatchCheckingPatches : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The title comes from the PatchCheckingPatches_ascx.Title key, and the header helper
            // also receives the hosting page.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/PatchCheckingPatches_ascx.Title"), "~/Img/patch_checking.gif");
            
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }
    }
}
