/*
 * Builds the email security category page: the localized header and footer wrap the content, and
 * the first tab's title is set from the strings provider. OnInit prepares that provider before
 * Page_Load reads any strings from it. IsKeepISOption passes MasterClass's answer through as a
 * public method of the page.
 */
using System;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Diagnostics;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class EmailSecurityCategory : System.Web.UI.Page
    {

        #region PROTECTED VARIABLES
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;

        protected Literal PrefixContainer;

        protected System.Web.UI.WebControls.Label page_container_label;

        #region PageView1 Controls
        protected System.Web.UI.WebControls.Label LbVirusScanningEngines;
        protected System.Web.UI.WebControls.Label lbVirusScanningEnginesDesc;

        protected System.Web.UI.WebControls.Literal LtIsOption;
        protected System.Web.UI.WebControls.Literal LtIsOptionDesc;

        protected System.Web.UI.WebControls.Label LbTrojanengine;
        protected System.Web.UI.WebControls.Label LbTrojanengineDesc;

        protected System.Web.UI.WebControls.Label LbEmailexploit;
        protected System.Web.UI.WebControls.Label LbEmailexploitDesc;

        protected System.Web.UI.WebControls.Label LbHTMLSanitizer;
        protected System.Web.UI.WebControls.Label LbHTMLSanitizerDesc;

        #endregion

        protected Literal SuffixContainer;
        #endregion PROTECTED VARIABLES
        protected MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label LbOutgoingEmails;
        protected System.Web.UI.WebControls.Label lbOutgoingEmailsDesc;

        #region PAGE_LOAD
        protected void Page_Load(System.Object sender, EventArgs e)
        {
            try
            {
                // If building the header or footer throws, the error goes to the trace listener
                // under the "Testing" category and loading continues, so the tab title below is
                // still set.
                PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/EmailSecurityCategory_aspx.Header"), "~/Img/email_security.gif");
                SuffixContainer.Text = MasterClass.getLowContainer();
            }
            catch (Exception exx)
            {
                System.Diagnostics.Trace.WriteLine("error: EmailSecurityCategory " + exx, "Testing");
            }
            // This runs outside the try block, so a failing string lookup or a missing first tab
            // propagates out of Page_Load.
            RadTabStrip1.Tabs[0].Text = StringsProvider1.GetString("/EmailSecurityCategory_aspx.Title");
        }
        #endregion PAGE_LOAD

        #region "On init"

        protected override void OnInit(EventArgs e)
        {
            // Initializing the strings provider before base.OnInit makes it ready for every
            // GetString call in Page_Load.
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            base.OnInit(e);
        }

        #endregion

        /// <summary>
        /// Public wrapper around MasterClass.IsKeepISOption; the page adds no logic or state of its
        /// own.
        /// </summary>
        public bool IsKeepISOption()
        {
            return MasterClass.IsKeepISOption();
        }
    }
}
