/*
 * An ASP.NET user-control tab for phishing-update settings that moves values between the form and
 * a PhishingObj. InitPage fills the check boxes, the interval text box and the status labels from
 * the object's Updates section, and SavePage writes the edited values back into the object it is
 * given. Page_Load adds the container header and footer, and it registers client script that
 * checks the interval lies between 5 and 30 before submit. The download button asks a remoting
 * helper to run the phishing update.
 */
using System;
using System.Configuration;
using System.Data;
using System.ServiceModel;
using SelraNix.Configuration;
using System.Drawing;
using MailEssentials.StringsProvider;
using System.Web;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class PhishingUpdates : TabPage
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblAutoUpdateHeader;
        protected System.Web.UI.WebControls.Label lblAutoUpdateOptionsDesc;
        protected System.Web.UI.WebControls.CheckBox chkCheckForUpdates;
        protected System.Web.UI.WebControls.Label lblMins;
        protected System.Web.UI.WebControls.TextBox TXB_Frequency;
        protected System.Web.UI.WebControls.Label lbUpdateUnit;
        protected System.Web.UI.WebControls.Label lblUpdateOptionsHeader;
        protected System.Web.UI.WebControls.CheckBox chkNotifyOnSuccess;
        protected System.Web.UI.WebControls.CheckBox chkNotifyOnFailure;
        protected System.Web.UI.WebControls.Label lblAttemptDateTitle;
        protected System.Web.UI.WebControls.Label lblAttemptDate;
        protected System.Web.UI.WebControls.Label lblAttemptResultTitle;
        protected System.Web.UI.WebControls.Label lblAttemptResult;
        protected System.Web.UI.WebControls.Label lblVersionTitle;
        protected System.Web.UI.WebControls.Label lblVersion;
        protected System.Web.UI.WebControls.Label lblDownloadDesc;
        protected System.Web.UI.WebControls.Button btnDownloadNow;
        protected System.Web.UI.WebControls.Label SuffixContainer;

        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, System.EventArgs e)
        {

            // Put user code to initialize the page here
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/PhishingUpdates_ascx._ctl0:Header"), "~/Img/patch_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            // Add javascript
            string script = "<script language=\"javascript\" type=\"text/javascript\">" +
                "\nfunction isUpdatesValid()\n{\n   return CheckMins(); \n}\n" +

                "function CheckMins()\n{\n\t" +
                "var intervaltxt = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\n   " +
                "if(isNaI(intervaltxt.value) || (intervaltxt.value < 5) || (intervaltxt.value > 30)) \n   { \n       " +
                "alert('" + StringsProvider1.GetString("valueBetween5and30") + "');\n       " +
                "return false;\n   } \n   \n   " +
                "return true;\n}\n" +
                "</script>";
            // The type and the "updateScripts" key make up the registration key. A second
            // registration with the same pair on the page adds nothing.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "updateScripts", script);

            // The onclick alert only shows a message and does not return false. The click still
            // posts back and runs BTN_DownloadNow_Click.
            btnDownloadNow.Attributes.Add("onclick", "alert('" + StringsProvider1.GetString("updateBackgroundMessage") + "');");


        }

        public override void InitPage(string tabId, object obj, bool postback)
        {   
            // The cast throws InvalidCastException if obj is not a PhishingObj.
            PhishingObj phishingObj = (PhishingObj)obj;
            chkCheckForUpdates.Checked = phishingObj.Updates.IsAutoUpdateCheck;
            TXB_Frequency.Text = phishingObj.Updates.Interval.ToString();
            chkNotifyOnSuccess.Checked = phishingObj.Updates.IsNotifyOnSuccess;
            chkNotifyOnFailure.Checked = phishingObj.Updates.IsNotifyOnFail;

            // Only the exact string "Never" is swapped for the localized n/a text. Any other value
            // is shown through ToString.
            if ( phishingObj.Updates.LastAttempt.Equals("Never"))
            {
                lblAttemptDate.Text = StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
            }
            else
            {
                lblAttemptDate.Text = phishingObj.Updates.LastAttempt.ToString();
            }
            lblAttemptResult.Text = LastAttemptConverter(phishingObj.Updates.LastAttemptResult);

            // Both "n/a" and a null or empty version show the localized n/a text. The new value is
            // written into the passed object, not only into the label.
            if (phishingObj.Updates.CurrentVersion == "n/a" || String.IsNullOrEmpty(phishingObj.Updates.CurrentVersion))
            {
                phishingObj.Updates.CurrentVersion = StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
            }
            lblVersion.Text =  phishingObj.Updates.CurrentVersion;

            // Only a paid or trial license enables the button. Any other status disables it and
            // turns its text gray.
            btnDownloadNow.Enabled = ((phishingObj.LicenseStatus == LicensingStatus.PaidLicense) || (phishingObj.LicenseStatus == LicensingStatus.OnTrialMode));
            if (btnDownloadNow.Enabled == false)
            {
                btnDownloadNow.ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// Maps each known attempt result to its localized text. Any other enum value gives an
        /// empty string.
        /// </summary>
        private string LastAttemptConverter(AttempResult result)
        {
            switch (result)
            {
                case AttempResult.NotAttempted:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
                case AttempResult.Successful:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.Successful");
                case AttempResult.MergeFailed:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.MergeFailed");
                case AttempResult.DownloadFailed:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.DownloadFailed");
                default:
                    return string.Empty;
                     
            }
        }


        public override object SavePage(object obj)
        {
            PhishingObj phishingObj = (PhishingObj)obj;
            phishingObj.Updates.IsAutoUpdateCheck = chkCheckForUpdates.Checked;
            int iInterval = 0;
            // If TryParse fails, for example on "" or "12a", iInterval is set to 0 and 0 is saved.
            // The server does no check on the 5–30 range.
            Int32.TryParse(TXB_Frequency.Text, out iInterval);
            phishingObj.Updates.Interval = iInterval;
            phishingObj.Updates.IsNotifyOnSuccess = chkNotifyOnSuccess.Checked;
            phishingObj.Updates.IsNotifyOnFail = chkNotifyOnFailure.Checked;

            // This returns the same object it was given, now updated.
            return phishingObj;
        }

        protected void BTN_DownloadNow_Click(object sender, EventArgs e)
        {
            // Gets the helper from MasterClass and asks it to start the phishing update. The
            // result of that request is not shown on this page.
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            remotingHelper.UpdatePhishing();
        }

        protected override void OnInit(EventArgs e)
        {
            // StringsProvider1 is initialized after base.OnInit, before Page_Load and InitPage use
            // it for lookups.
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
    }
}
