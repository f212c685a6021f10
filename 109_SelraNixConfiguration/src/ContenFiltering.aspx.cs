/*
 * Wraps the content filtering page in a container whose header carries the localized title and
 * icon and whose footer closes it. It also captions the first tab from the strings provider on
 * each request. OnInit initialises the strings provider before base.OnInit so it is ready when
 * Page_Load asks it for strings.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for ContenFiltering.
    /// </summary>
    public class ContenFiltering : System.Web.UI.Page
    {

        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;

        protected System.Web.UI.WebControls.Literal PrefixContainer;
        protected System.Web.UI.WebControls.Label page_container_label;
        protected System.Web.UI.WebControls.Label Keyword_Filtering_link;
        protected System.Web.UI.WebControls.Label lbKeywordFilteringDesc;
        protected System.Web.UI.WebControls.Label lbAttachment_Filtering_link;
        protected System.Web.UI.WebControls.Label lbAttachmentFilteringDesc;
        protected System.Web.UI.WebControls.Label lbDecompressionEngine;
        protected System.Web.UI.WebControls.Label lbDecompressionEngineDesc;
        protected System.Web.UI.WebControls.Label lbAdvanceContentFiltering;
        protected System.Web.UI.WebControls.Label lbAdvanceContentFilteringDesc;
        protected System.Web.UI.WebControls.Literal SuffixContainer;

        #region Protected Members

        // controls on the webform
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        #endregion

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Header and footer are set as Literal text, so the returned HTML is written as is;
            // both are rebuilt on every request, postbacks included.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this, this.StringsProvider1.GetString("/ContentFiltering_aspx.Title"), "~/Img/email_scanning.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();

            // Indexing Tabs[0] needs at least one tab in the strip, and an empty strip makes this
            // throw.
            this.RadTabStrip1.Tabs[0].Text = StringsProvider1.GetString("/ContentFiltering_aspx.Tab");
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Raises OnInit Event
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnInit(EventArgs e)
        {
            // The BeginInit and EndInit pair runs before base.OnInit, ahead of the GetString calls
            // in Page_Load.
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
        #endregion

    }
}
