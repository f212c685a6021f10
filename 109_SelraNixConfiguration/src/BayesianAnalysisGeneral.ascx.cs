/*
 * Shows whether Bayesian analysis and auto-learning are on, along with the ham and spam counts, on
 * a settings tab. InitPage fills the controls from the shared analysis object, and SavePage writes
 * only the two checkbox flags back into it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration {
    /// <summary>
    /// InitPage and SavePage cast their argument to BayesianAnalysisObj, so any other object type
    /// throws InvalidCastException.
    /// </summary>
    public class BayesianAnalysisGeneral : TabPage {
        protected Label PrefixContainer;
        protected Label lblBayesianHeader;
        protected CheckBox chkEnable;
        protected Label lblDesc1;
        protected Label lblDesc2;
        protected CheckBox chkAutoLearn;
        protected Label lblEmailsAmountTitle;
        protected Label lblHAMTitle;
        protected Label lblHAM;
        protected Label lblSpamEmailsTitle;
        protected Label lblSpam;
        protected Label lblRecommendTitle;
        protected Label lblEnglishEmailsTitle;
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, System.EventArgs e) {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/BayesianAnalysisGeneral_ascx._ctl0:Header"), "~/Img/bayesian.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        public override void InitPage(string tabId, object obj, bool postback) {
            BayesianAnalysisObj myObj = (BayesianAnalysisObj)obj;
            chkEnable.Checked = myObj.IsEnabled;
            chkAutoLearn.Checked = myObj.IsAutoLearn;
            // The counts are only displayed. SavePage never writes them back, so they cannot be
            // changed from this tab.
            lblHAM.Text = myObj.HAMCount.ToString();
            lblSpam.Text = myObj.SpamCount.ToString();
        }

        public override object SavePage(object obj) {
            BayesianAnalysisObj myObj = (BayesianAnalysisObj)obj;
            myObj.IsEnabled = chkEnable.Checked;
            myObj.IsAutoLearn = chkAutoLearn.Checked;
            return myObj;
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion
    }
}
