/*
 * Edits the update settings of a `SpamRazerObj`: the auto-check switch, a check interval in
 * minutes, a second interval shown in hours, and notify-on-success and notify-on-failure flags. It
 * also shows the last attempt, its result and the current version. `InitPage` fills the controls,
 * a browser script checks both intervals, and `SavePage` writes the values into both `Updates` and
 * `SpamscoresettingsUpdates`. A download button asks the remoting helper to start an update at
 * once.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Updates tab; it overrides the `TabPage` load and save hooks and adds a download button
    /// handler.
    /// </summary>
    public class SpamRazerUpdates : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblAutoUpdateHeader;
        protected Label lblAutoUpdateDesc;
        protected CheckBox chkCheckForUpdates;
        protected Label lblMins;
        protected TextBox txtFrequency;
        protected Label lbUpdateUnit;
        protected Label lblHr;
        protected TextBox txtSpamCoreFrequency;
        protected Label lbUpdateUnitHr;
        protected Label lblUpdateOptionsHeader;
        protected CheckBox chkNotifyOnSuccess;
        protected CheckBox chkNotifyOnFailure;
        protected Label lblAttemptDateTitle;
        protected Label lblAttemptDate;
        protected Label lblAttemptResultTitle;
        protected Label lblAttemptResult;
        protected Label lblVersionTitle;
        protected Label lblVersion;
        protected Label lblDownloadDsec;
        protected Button btnDownloadNow;
        protected Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/SpamRazerUpdates_ascx._ctl0:Header"), "~/Img/patch_checking.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            #region JS

            // `isUpdatesValid` calls both checks before combining them, so both run and both can
            // alert. `txtFrequency` must be 5–30 and `txtSpamCoreFrequency` must be 1–24. The
            // string-to-number comparison relies on JavaScript coercion, so "10" passes and "40"
            // fails.
            string Script = @"<script language=""javascript"" type=""text/javascript"">
function isUpdatesValid()
{
   var minResult = CheckMins(); 
   var hrsResults = CheckHrs(); 
return (minResult && hrsResults);}
function CheckMins()
{
	var intervaltxt = document.getElementById(""" + this.txtFrequency.ClientID + @""");
   if(isNaI(intervaltxt.value) || (intervaltxt.value < 5) || (intervaltxt.value > 30)) 
   { 
        intervaltxt.focus();       alert('" + this.StringsProvider1.GetString("valueBetween5and30") + @"');
       return false;
   } 
   
   return true;
}
function CheckHrs()
{
	var intervaltxt = document.getElementById(""" + this.txtSpamCoreFrequency.ClientID + @""");
   if(isNaI(intervaltxt.value) || (intervaltxt.value < 1) || (intervaltxt.value > 24)) 
   { 
        intervaltxt.focus();
       alert('" + this.StringsProvider1.GetString("valueBetween1and24") + @"');
       return false;
   } 
   
   return true;
}
</script>";

            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "updateScripts", Script);
            #endregion

            // The alert does not return false, so the button still posts back to
            // `BTN_DownloadNow_Click` after it is dismissed.
            btnDownloadNow.Attributes.Add("onclick", "alert('" + this.StringsProvider1.GetString("updateBackgroundMessage") + "');");
        }
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SpamRazerObj settings = (SpamRazerObj)obj;
            this.chkCheckForUpdates.Checked = settings.Updates.IsAutoUpdateCheck;
            this.txtFrequency.Text = settings.Updates.Interval.ToString();
            this.chkNotifyOnSuccess.Checked = settings.Updates.IsNotifyOnSuccess;
            this.chkNotifyOnFailure.Checked = settings.Updates.IsNotifyOnFail;

            // The special "Never" value is shown as the localized "n/a" text instead of a date.
            if (settings.Updates.LastAttempt.Equals("Never"))
                this.lblAttemptDate.Text = StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
            else
                this.lblAttemptDate.Text = settings.Updates.LastAttempt.ToString();

            this.lblAttemptResult.Text = this.LastAttemptConverter(settings.Updates.LastAttemptResult);
            // A version of "n/a" or empty is replaced with the localized text. The replacement is
            // written into `settings` itself, not just into the label.
            if (settings.Updates.CurrentVersion == "n/a" || string.IsNullOrEmpty(settings.Updates.CurrentVersion))
                settings.Updates.CurrentVersion = StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
            this.lblVersion.Text = settings.Updates.CurrentVersion;

            // Manual download is allowed only for the `Licensed` and `ExemptGovernment` statuses.
            this.btnDownloadNow.Enabled = settings.LicenseStatus == MEC.Configuration.Base.LicensingStatus.Licensed || settings.LicenseStatus == MEC.Configuration.Base.LicensingStatus.ExemptGovernment;

            // This interval is stored in minutes and shown in whole hours with integer division:
            // 180 gives "3", and 90 gives "1".
            this.txtSpamCoreFrequency.Text = (settings.SpamscoresettingsUpdates.Interval / 60).ToString();
        }
        /// <summary>
        /// Maps an attempt result to localized text; any value without a case gives an empty
        /// string.
        /// </summary>
        private string LastAttemptConverter(MEC.Configuration.Base.AttempResult result)
        {
            switch (result)
            {
                case AttempResult.NotAttempted:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.Na");
                case AttempResult.Successful:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.Successful");
                case AttempResult.MergeFailed:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.MergeFailed");
                case AttempResult.DonwloadFailed:
                    return StringsProvider1.GetString("/SpamRazerUpdates_ascx.DownloadFailed");
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Writes into `obj` in place. The one set of checkboxes drives both update blocks, so they
        /// always share the same auto-check and notify settings.
        /// </summary>
        public override object SavePage(object obj)
        {
            SpamRazerObj settings = (SpamRazerObj)obj;
            settings.Updates.IsAutoUpdateCheck = this.chkCheckForUpdates.Checked;
            int frequency = 30;
            // `TryParse` sets `frequency` to 0 on failure, so the fallback of 30 has to be
            // reassigned. For example, "abc" saves 30 and "12" saves 12.
            if (!int.TryParse(this.txtFrequency.Text, out frequency))
                frequency = 30;
            settings.Updates.Interval = frequency;
            settings.Updates.IsNotifyOnSuccess = this.chkNotifyOnSuccess.Checked;
            settings.Updates.IsNotifyOnFail = this.chkNotifyOnFailure.Checked;


            int frequencySpamCore = 0;
            // On failure `frequencySpamCore` becomes 0, so the saved interval is 0. Otherwise
            // hours become minutes: "24" saves 1440.
            int.TryParse(this.txtSpamCoreFrequency.Text, out frequencySpamCore);
            frequencySpamCore *= 60; //  hours to mins

            settings.SpamscoresettingsUpdates.Interval = frequencySpamCore;
            settings.SpamscoresettingsUpdates.IsAutoUpdateCheck = this.chkCheckForUpdates.Checked;
            settings.SpamscoresettingsUpdates.IsNotifyOnSuccess = this.chkNotifyOnSuccess.Checked;
            settings.SpamscoresettingsUpdates.IsNotifyOnFail = this.chkNotifyOnFailure.Checked;

            return settings;
        }
        /// <summary>
        /// Starts the update through the remoting helper; it does not call `SavePage`, so unsaved
        /// edits on the tab are not stored by this click.
        /// </summary>
        protected void BTN_DownloadNow_Click(object sender, EventArgs e)
        {
            IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();
            remotingHelper.UpdateSpamRazer();
        }
        /// <summary>
        /// Raises <see cref="E:System.Web.UI.Control.Init" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialized during Init, before `Page_Load` builds the
            // script from its texts.
            base.OnInit(e);
            ((ISupportInitialize)this.StringsProvider1).BeginInit();
            ((ISupportInitialize)this.StringsProvider1).EndInit();
        }
    }
}
