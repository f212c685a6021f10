/*
 * Holds a tab page that only draws its section frame, plus a plain record for one engine's update
 * state. Page_Load builds the header from a localized prefix string and the updates image, then
 * sets the footer. The tab keeps no settings of its own, so InitPage and SavePage leave the page
 * object as it is.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Xml.XPath;
using System.Text;

namespace SelraNix.Configuration
{
    public class DashboardUpdates : TabPage
    {
        const string _cat = "DashboardUI";
        protected Label PrefixContainer;
        protected Label lblAVUpdatesTitle;
        protected HtmlInputButton btnUpdateAVs;

        protected Label lblASUpdatesTitle;
        protected HtmlInputButton btnUpdateASs;
        protected Label SuffixContainer;

        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/VirusscanListUpdates_ascx.Prefix2"), "~/Img/updates.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        override protected void OnInit(EventArgs e)
        {
            base.OnInit(e);

        }

        /// <summary>
        /// Does nothing; no control is filled from the page object.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
          
        }
       
        /// <summary>
        /// Returns the object it was given unchanged. A non-null object of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public override object SavePage(object obj)
        {
            MEC.Configuration.Base.DashboardPageObj dcfg = (MEC.Configuration.Base.DashboardPageObj)obj;
          
            return dcfg;
        }   
    }

    /// <summary>
    /// Plain property bag for one engine row; every value is a string except the IsLicensed flag.
    /// </summary>
    public class DashboardEngineUpdates
    {
        public string Icon { get; set; }
        public string Engine { get; set; }
        public string LastUpdate { get; set; }
        public string Status { get; set; }
        public bool IsLicensed { get; set; }
    }
}
