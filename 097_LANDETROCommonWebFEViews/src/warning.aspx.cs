/*
 * Renders the evaluation warning page. Page_Load reads the days left, extension flag, expiry date
 * and NFR flag from the query string. setLabelText then picks the wording and button visibility,
 * and getUICounters fills the email statistics from the remoting helper. InitializeComponent,
 * called from OnInit, initializes the strings provider and wires Page_Load and the buy-now click,
 * so both handlers only fire through that wiring. The click handler and the counters each load the
 * remoting settings from web.config first when no well-known client types are registered yet.
 */
#region using directives

using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;

using LANDETRO.Common.Web.FEViews.Pages;
using MailEssentials.StringsProvider;

#endregion

namespace LANDETRO.Common.Web.FEViews
{
    public class warning : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lbl_Thanks;
        protected System.Web.UI.WebControls.Label lbl_Desc;
        protected System.Web.UI.WebControls.Label lbl_DaysLeft;
        protected System.Web.UI.WebControls.Label lbl_ExpiryLabel;
        protected System.Web.UI.WebControls.Label lbl_ExpiryDate;
        protected ActionForm Form1;
        protected System.Web.UI.WebControls.Label lbl_Eval;
        protected System.Web.UI.WebControls.ImageButton ibtn_Image;
        protected MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Image extendEvalbtn;
        protected System.Web.UI.WebControls.Label lbl_Processed;
        protected System.Web.UI.WebControls.Label lbl_Quarantined;
        protected System.Web.UI.WebControls.Label LbContent;
        protected System.Web.UI.WebControls.Label LbSpam;
        protected System.Web.UI.WebControls.Label lbl_NoOfQuarantined;
        protected System.Web.UI.WebControls.Label lbl_NoOfProcessed;
        protected System.Web.UI.WebControls.Label LbNoOfSpam;
        protected System.Web.UI.WebControls.Label LbNoOfContent;

        #region handlers
        private void Page_Load(object sender, System.EventArgs e)
        {
            this.Title = this.StringsProvider1.GetString("/warning_aspx.Title");
            // daysleft, isextended and isNfr must all be present and parseable; a missing or
            // malformed value makes Parse throw, and the exception leaves Page_Load before any
            // label is set. The expiry date is HTML-encoded because it is written into label text.
            double daysleft = double.Parse(Request.QueryString["daysleft"]);
            bool isExtended = bool.Parse(Request.QueryString["isextended"]);
            string expDate = HttpUtility.HtmlEncode(Request.QueryString["dtExp"]);
            ibtn_Image.ImageUrl = Page.ResolveUrl("~/Img/buynow.gif");
            extendEvalbtn.ImageUrl = Page.ResolveUrl("~/Img/extendeval.gif");
            bool isNfr = bool.Parse(Request.QueryString["isNfr"]);

            Page.DataBind();
            setLabelText(daysleft, isExtended, expDate, isNfr);
            getUICounters();
        }
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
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
            this.ibtn_Image.Click += new System.Web.UI.ImageClickEventHandler(this.ibtn_Image_Click);
        }
        #endregion

        #region methods

        /// <summary>
        /// Days above 5, e.g. 12, show "12" plus the day text, with the date in parentheses.
        /// Negative values hide the day and expiry labels and show the expired text in bold with
        /// the date. Values from 0 to 5, e.g. 3, show the same text as above 5 but in bold.
        /// </summary>
        private void setLabelText(double daysleft, bool isExtended, string expDate, bool isNfr)
        {
            lbl_Eval.Text = this.StringsProvider1.GetString("lbl_Eval");
            if (daysleft > 5)
            {
                this.lbl_DaysLeft.Text = daysleft.ToString() + this.StringsProvider1.GetString("/warning_aspx.day");
                this.lbl_ExpiryDate.Text = "(" + expDate + ")";
            }
            else if (daysleft < 0)
            {
                this.lbl_DaysLeft.Visible = false;
                this.lbl_ExpiryDate.Font.Bold = true;
                this.lbl_ExpiryDate.Text = this.StringsProvider1.GetString("evalExpired") + " " + expDate;
                this.lbl_ExpiryLabel.Visible = false;
            }
            else if (daysleft <= 5)
            {
                this.lbl_ExpiryDate.Font.Bold = true;
                this.lbl_DaysLeft.Font.Bold = true;
                this.lbl_DaysLeft.Text = daysleft.ToString() + this.StringsProvider1.GetString("/warning_aspx.day");
                this.lbl_ExpiryDate.Text = "(" + expDate + ")";
            }
            // NFR replaces the eval text and hides both image buttons. Otherwise, an extended
            // evaluation hides the eval text and the extend image, and gives the buy button the
            // "hideButton" CSS class instead of setting Visible.
            if (isNfr)
            {
                lbl_Eval.Visible = true;
                lbl_Eval.Text = StringsProvider1.GetString("isNfrTrue");
                extendEvalbtn.Visible = false;
                ibtn_Image.Visible = false;
            }
            else if (isExtended && !isNfr)
            {
                this.lbl_Eval.Visible = false;
                this.extendEvalbtn.Visible = false;
                this.ibtn_Image.CssClass = "hideButton";
            }
        }
        /// <summary>
        /// Calls callHome with argument 5 on the remoting helper; the page itself shows no result.
        /// </summary>
        private void ibtn_Image_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // The check means the remoting section of web.config is loaded once per application
            // domain rather than on each click.
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }

            IRemotingHelper RemotingHelper = MasterClass.GetRemotingHelperInstance();
            RemotingHelper.callHome(5);

        }

        /// <summary>
        /// Each label takes the Count of the first entry in its points collection. Any exception,
        /// including an empty collection, is traced and leaves the four labels as they were.
        /// </summary>
        private void getUICounters()
        {
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }
            try
            {
                IRemotingHelper objRemotingHelper = MasterClass.GetRemotingHelperInstance();
                DashboardEmailStatsObj objDashBoardEmailStatsObj = objRemotingHelper.GetAllDashboardEmailStats();
                lbl_NoOfQuarantined.Text = objDashBoardEmailStatsObj.MalwarePoints[0].Count.ToString();
                LbNoOfSpam.Text = objDashBoardEmailStatsObj.SpamPoints[0].Count.ToString();
                LbNoOfContent.Text = objDashBoardEmailStatsObj.ContentFilteringPoints[0].Count.ToString();
                lbl_NoOfProcessed.Text = objDashBoardEmailStatsObj.ProcessedPoints[0].Count.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: Counter Error: " + ex, "FEviews");
                return;
            }

        }


        #endregion

    }
}
