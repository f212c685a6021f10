using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class DisclaimerListGeneral : TabPage
    {
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// DisclaimerListGeneral user control load action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DisclaimerListGeneral_ascx.Header"), "~/Img/disclaimer_list.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion
    }
}
