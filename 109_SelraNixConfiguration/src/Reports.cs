/*
 * Shows and edits the reporting settings tab: InitPage fills the labels and checkbox from a
 * ReportingInfo object, and SavePage copies the checkbox back into that same object and returns
 * it. The page's Load handler, wired in InitializeComponent, obtains a remoting proxy to a
 * RemotingHelper on the local machine and builds the page's container header and footer markup.
 */
using SelraNix.ML.Configuration;
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using SelraNix.Quarantine;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Configuration - Reporting Page
    /// </summary>
    public class Reports : TabPage
    {
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        //info part
        protected System.Web.UI.WebControls.Label LBL_Desc;
        protected System.Web.UI.WebControls.Label LBL_CurrDbType;
        protected System.Web.UI.WebControls.Label LBL_CurrDbTypeSet;
        protected System.Web.UI.WebControls.Label LBL_CurrDbLoc;
        protected System.Web.UI.WebControls.Label LBL_CurrDbLocSet;
        protected System.Web.UI.WebControls.Label LBL_CurrDbFS;
        protected System.Web.UI.WebControls.Label LBL_Title;
        private Type serverType;

        protected System.Web.UI.WebControls.CheckBox CHK_Enable;
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label SuffixContainer;

        private RemotingHelper serverClass = null;

        private void Page_Load(object sender, System.EventArgs e)
        {
            serverType = typeof(RemotingHelper);

            // Activator.GetObject only creates a proxy, so nothing reaches the tcp endpoint on
            // port 8013 until a member of serverClass is invoked.
            serverClass = (RemotingHelper)Activator.GetObject(serverType, "tcp://localhost:8013/RemotingHelper");

            qSubRoot slave = new qSubRoot();
            this.PrefixContainer.Text = slave.getTopContainerHeader(this.Page, "Reporting", "~/Img/reporting.gif");
            this.SuffixContainer.Text = slave.getLowContainerHeader();
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            ReportingInfo info = (ReportingInfo)obj;
            // dbSettings[0] selects the database type. For 0 the location is dbSettings[1]; for 1
            // it is dbSettings[2] and dbSettings[3] joined with a backslash, so "srv" and "inst"
            // give "srv\inst". Any other value leaves both labels as they were, and
            // Convert.ToInt32 throws if the element cannot be converted.
            if (Convert.ToInt32(info.dbSettings[0]) == 0)
            {
                LBL_CurrDbTypeSet.Text = "Microsoft Access";
                LBL_CurrDbLocSet.Text = info.dbSettings[1].ToString();
            }
            if (Convert.ToInt32(info.dbSettings[0]) == 1)
            {
                LBL_CurrDbTypeSet.Text = "Microsoft SQL Server";
                LBL_CurrDbLocSet.Text = info.dbSettings[2].ToString() + "\\" + info.dbSettings[3].ToString();
            }
            this.CHK_Enable.Checked = info.enablereports;
        }

        public override object SavePage(object obj)
        {
            ReportingInfo info = (ReportingInfo)obj;
            // Only enablereports is written back; the database settings shown by InitPage are not
            // changed here.
            info.enablereports = this.CHK_Enable.Checked;
            return info;
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // The Load handler is subscribed here, during Init, so it is in place when the page
            // raises Load afterwards.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        private void ListBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {

        }

        private void RB_Access_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void RB_SQL_CheckedChanged(object sender, EventArgs e)
        {
        }
    }
}
