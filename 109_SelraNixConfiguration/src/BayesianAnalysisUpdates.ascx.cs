/*
 * Edits the automatic update settings for the Bayesian data and shows the outcome of the last
 * update attempt. Page_Load registers a browser check that limits the interval to 1 through 168
 * hours. It also disables the manual download button unless the licence state allows updates.
 * InitPage and SavePage move the update settings between the shared analysis object and the
 * controls. Clicking the download button asks the remote helper to start an update.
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
    public class BayesianAnalysisUpdates : TabPage {
        protected Label PrefixContainer;
        protected Label lblAutoUpdateOptions;
        protected Label lblDesc;
        protected CheckBox chkCheckForUpdates;
        protected Label lblHoursTitle;
        protected TextBox txtInterval;
        protected Label lbHour;
        protected Label lblUpdateOptionsHeader;
        protected CheckBox chkNotifyOnSuccess;
        protected CheckBox chkNotifyOnFailure;
        protected Label lblAttemptDateTitle;
        protected Label lblAttemptDate;
        protected Label lblAttemptResultTitle;
        protected Label lblAttemptResult;
        protected Label lblVersionTitle;
        protected Label lblVersion;
        protected Label lblDownloadDesc;
        protected Button btnDownloadNow;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, System.EventArgs e) {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/BayesianAnalysisUpdates_ascx._ctl0:lblAutoUpdatesTitle"), "~/Img/patch_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            // CheckHours rejects the interval when isNaI flags it or when it lies outside 1 to
            // 168. The comparisons convert the text to a number, so "0" and "200" fail and "24"
            // passes. isUpdatesValid returns that single result.
            string strJS = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                "function isUpdatesValid()\r\n" +
                "{\r\n" +
                "   return CheckHours(); \r\n" +
                "}\r\n" +
                "function CheckHours()\r\n" +
                "{\r\n" +
                "	var intervaltxt = document.getElementById(\"" + txtInterval.ClientID + "\");\r\n" +
                "   if(isNaI(intervaltxt.value) || (intervaltxt.value < 1) || (intervaltxt.value > 168)) \r\n" +
                "   { \r\n" +
                "       alert(\'" + StringsProvider1.GetString("valueBetween1and168") + "\');\r\n" +
                "       return false;\r\n" +
                "   } \r\n" +
                "   \r\n" +
                "   return true;\r\n" +
                "}\r\n" +
                "</script>";

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"cc3", strJS);

            // check license status
            IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
            LicensingPageObj licObj = rh.GetLicensePageInfo();

            // The download button stays enabled if any one of three conditions holds: an active
            // anti-spam licence, a subscription, or a pardoned subscription. It is disabled only
            // when all three are absent.
            if (licObj.AntiSpamStatus != EngineLicenseStatus.Active && 
                !licObj.IsSubscribed && 
                !licObj.IsSubscriptionPardoned)
            {
                btnDownloadNow.Enabled = false;
            }

            // The onclick script shows a localized message in the browser before the click posts
            // back to btnDownloadNow_Click.
            btnDownloadNow.Attributes.Add("onclick", "alert('" + StringsProvider1.GetString("updateBackgroundMessage") + "');");
        }

        public override void InitPage(string tabId, object obj, bool postback) {
            BayesianAnalysisObj myObj = (BayesianAnalysisObj)obj;
            chkCheckForUpdates.Checked = myObj.Updates.IsAutoUpdateCheck;
            txtInterval.Text = myObj.Updates.Interval.ToString();
            chkNotifyOnSuccess.Checked = myObj.Updates.IsNotifyOnSuccess;
            chkNotifyOnFailure.Checked = myObj.Updates.IsNotifyOnFail;
            // A LastAttempt equal to "Never" is shown as the localized not-available text. Any
            // other value is shown through its ToString.
            if (myObj.Updates.LastAttempt.Equals("Never"))
                lblAttemptDate.Text = StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
            else
                lblAttemptDate.Text = myObj.Updates.LastAttempt.ToString();

            lblAttemptResult.Text = LastAttemptConverter(myObj.Updates.LastAttemptResult);
            // A version of "n/a", null or empty is replaced in the object itself with the
            // localized not-available text. The object therefore carries that text afterwards.
            if (myObj.Updates.CurrentVersion == "n/a" || string.IsNullOrEmpty(myObj.Updates.CurrentVersion))
                myObj.Updates.CurrentVersion = StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
            lblVersion.Text = myObj.Updates.CurrentVersion;
        }

        /// <summary>
        /// Maps each known attempt result to its localized text. Any value not listed returns an
        /// empty string, which leaves the label blank.
        /// </summary>
        private string LastAttemptConverter(AttempResult result) {
            switch (result) {
                case AttempResult.Never:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
                case AttempResult.Successful:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.Successful");
                case AttempResult.MergeFailed:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.MergeFailed");
                case AttempResult.Download:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.DownloadFailed");
                default:
                    return String.Empty;
            }
        }

        public override object SavePage(object obj) {
            BayesianAnalysisObj myObj = (BayesianAnalysisObj)obj;
            myObj.Updates.IsAutoUpdateCheck = chkCheckForUpdates.Checked;
            // Int32.Parse throws FormatException for non-numeric text and OverflowException for
            // values beyond Int32. The 1 to 168 range is checked by CheckHours in the browser, not
            // here.
            myObj.Updates.Interval = Int32.Parse(txtInterval.Text);
            myObj.Updates.IsNotifyOnSuccess = chkNotifyOnSuccess.Checked;
            myObj.Updates.IsNotifyOnFail = chkNotifyOnFailure.Checked;
            return myObj;
        }

        /// <summary>
        /// A new helper instance is fetched for each click, and UpdateBayesian is called on it with
        /// no arguments.
        /// </summary>
        protected void btnDownloadNow_Click(object sender, System.EventArgs e) {
            IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
            rh.UpdateBayesian();
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion
    }
}
