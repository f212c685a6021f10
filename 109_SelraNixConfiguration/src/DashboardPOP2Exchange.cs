/*
 * POP2Exchange tab of the dashboard. Each load initializes the strings provider and wraps the tab
 * with a localized header carrying the POP2Exchange icon, followed by its closing markup.
 */
using System;
using System.Configuration;
using System.Data;
using MEC.Configuration.Base;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MailEssentials.StringsProvider;
using SelraNix.Configuration;



namespace SelraNix.Configuration
{
    public class DashboardPOP2Exchange : SelraNix.Configuration.TabPage
    {
        private const string _cat = "DashboardUI";

        protected Label PrefixContainer;
        protected Label lblPOPTitle;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Runs on every request, so the header is rebuilt on postbacks too.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DashboardPOP2Exchange_ascx.POPTitle"), "~/Img/pop2exchange.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

        }



        public override void InitPage(string tabId, object obj, bool postback)
        {
        }

        /// <summary>
        /// The cast returns the same object typed as DashboardPageObj. Null passes through, and an
        /// object of any other type throws an InvalidCastException.
        /// </summary>
        public override object SavePage(object obj)
        {
                return (DashboardPageObj)obj;
        }
    }
}
