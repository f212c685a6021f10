/*
 * Displays a message page whose labels get their content from data-binding expressions in the
 * markup, with StringsProvider1 set up as a localized string source.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class Mes : System.Web.UI.Page
    {
        protected Label lbl_Mes1;
        protected Label lbl_Mes2;
        protected Label lbl_Mes3;
        protected Label lbl_Mes4;
        protected Label lbl_Link2;
        protected Label lbl_Link;
        protected MEStringsProvider StringsProvider1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Binding the whole page evaluates every binding expression, which fills the labels on
            // each request.
            this.Page.DataBind();
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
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
    }
}
