/*
 * Shows the message and stack trace of an exception stored in the request's Context.Items under
 * "unhandledError", HTML-encoded into labels. ContextMetaData provides a stylesheet link for the
 * markup's binding expressions.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace SelraNix.Configuration
{
    public class LANDETROErrorPage : System.Web.UI.Page
    {
        protected Label lbl_Title;
        protected Label lbl_ErrorMsgTitle;
        protected Label lbl_ErrorMsg;
        protected Label lbl_StackTraceTitle;
        protected Label lbl_StackTrace;
        protected Label lbl_IssueTitle;
        protected Label lbl_Issue;
        protected Label lbl_AffectTitle;
        protected Label lbl_Affect;
        protected Label lbl_SolutionTitle;
        protected Label lbl_Solution1;
        protected Label lbl_Solution2;
        protected Label lbl_Solution3;
        protected Label lbl_Solution4;
        protected Label lbl_Solution5;
        protected Label lbl_Solution6;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Returns null when the key is absent. The cast throws if the stored item is not an
        /// Exception.
        /// </summary>
        public Exception UnhandledError { get { return (Exception)this.Context.Items["unhandledError"]; } }

        public string ContextMetaData
        {
            get { return "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + this.Page.ResolveUrl("~/Styles/msecwi.css?v=2.0") + "\">"; }
        }
       
        private void Page_Load(object sender, System.EventArgs e)
        {
            // DataBind runs first so the binding expressions resolve before the labels are filled.
            this.Page.DataBind();
            setLabelText();
        }

        protected override void OnInit(EventArgs e)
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
		}

        private void setLabelText()
        {
            // Without a stored exception, the labels keep their markup text.
            if (this.UnhandledError == null)
                return;
            this.lbl_ErrorMsg.Text = HttpUtility.HtmlEncode(this.UnhandledError.Message);
            this.lbl_StackTrace.Text = HttpUtility.HtmlEncode(this.UnhandledError.StackTrace);
        }
    }

}
