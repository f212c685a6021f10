/*
 * Statistics tab of the dashboard. Each load initializes the strings provider, gives the four
 * time-filter choices their localized names and wraps the tab with a localized header and footer.
 * Most of the class is constants: identifier strings, a ViewState key, image paths, chart series
 * names, axis titles, a font, and date and percent formats. A static remoting helper field is
 * shared by every instance. InitPage does nothing, and SavePage returns its argument cast to
 * DashboardPageObj.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using SelraNix.Configuration;


namespace SelraNix.Configuration
{
    public class DashboardStats : SelraNix.Configuration.TabPage
    {
        #region Declarations

        /// <summary>
        /// An instance field, so there is one lock object per page instance; it orders work only
        /// within that instance, not across requests.
        /// </summary>
        private object serviceLocker = new object();
        /// <summary>
        /// Static, so a single value is shared by every instance of this page within the
        /// application domain.
        /// </summary>
        private static MEC.Configuration.Base.IRemotingHelper remotingHelper;
        private const string _cat = "DashboardUI";

        #region My region
        private const string listservString = "listserv";
        private const string gfiasmlhostString = "gfimesbackend";
        private const string gfiscansString = "gfiscans";
        private const string msecavupdateString = "gfimesavupdate";
        private const string msecmlhostString = "gfimesqashost";
        private const string gfiscanmString = "gfiscanm";
        private const string gfiasmsecattString = "gfiasmsecatt";
        private const string csecmlhostString = "gfimesattendant";
        private const string gfipop2exchString = "gfipop2exch";
        #endregion My region
        /// <summary>
        /// Each of these strings is spelled the same as its own constant name.
        /// </summary>
        private const string imgListServerString = "imgListServer";
        private const string imgASAttendantString = "imgASAttendant";
        private const string imgASScanEngineString = "imgASScanEngine";
        private const string imgAutoUpdaterString = "imgAutoUpdater";
        private const string imgAVAttendantString = "imgAVAttendant";
        private const string imgAVScanEngineString = "imgAVScanEngine";
        private const string imgEnterpriseTransferString = "imgEnterpriseTransfer";
        private const string imgLegacyAttendantString = "imgLegacyAttendant";
        private const string imgLocalModeServiceString = "imgLocalModeService";
        private const string imgPOP2ExchangeString = "imgPOP2Exchange";

        private const string runningString = "running";
        private const string stoppedString = "stopped";

        /// <summary>
        /// App-relative image paths; ASP.NET resolves the leading ~ against the application root.
        /// </summary>
        private const string runningIMGString = "~/img/serviceactive.gif";
        private const string stoppedIMGString = "~/img/servicedeactivated.gif";

        private const string lblMalwareEmailQuarantineInStoreString = "lblMalwareEmailQuarantineInStore";
        private const string lblSpamEmailQuarantineInStoreString = "lblSpamEmailQuarantineInStore";
        private const string lblFreeDiskSpaceString = "lblFreeDiskSpace";
        private const string lblMalwareQuarantineStoreSizeString = "lblMalwareQuarantineStoreSize";
        private const string lblSpamQuarantineStoreSizeString = "lblSpamQuarantineStoreSize";

        /// <summary>
        /// Fixed English labels for 6 hours, 24 hours, 48 hours and a week; the drop-down itself
        /// gets localized text in Page_Load.
        /// </summary>
        private const string past6Hours = "Past 6 Hours";
        private const string past24Hours = "Past 24 Hours";
        private const string past48Hours = "Past 48 Hours";
        private const string pastWeek = "Past Week";

        private const string chtGraphString = "chtGraph";

        private const string lblProcessedEmailsString = "lblProcessedEmails";
        private const string lblLegitimateEmailsString = "lblLegitimateEmails";
        private const string lblMalwareEmailsString = "lblMalwareEmails";
        private const string lblContentEmailsString = "lblContentEmails";
        private const string lblSpamEmailsString = "lblSpamEmails";
        private const string lblFailedEmailsString = "lblFailedEmails";

        private const string chkLegitimateString = "chkLegitimate";
        private const string chkMalwareString = "chkMalware";
        private const string chkContentString = "chkContent";
        private const string chkSpamString = "chkSpam";
        private const string chkProcessedString = "chkProcessed";

        private const string trFailedEmailsString = "trFailedEmails";

        private const string twentyFivePercent = "25%";
        private const string tenPercent = "10%";

        private const string emptySeriesString = "Empty";
        private const string processedSeriesString = "Processed";
        private const string legitimateSeriesString = "Legitimate";
        private const string malwareSeriesString = "Malware";
        private const string contentSeriesString = "Content Checking";
        private const string spamSeriesString = "Spam";

        private const string fontNameString = "Lucida Sans Unicode";

        private const string xAxisTitleString = "Time";
        private const string yAxisTitleString = "Emails";

        /// <summary>
        /// HH gives a 24-hour value, so half past two in the afternoon prints as 14:30. The day
        /// format prints the two-digit day and the abbreviated month name after four leading
        /// spaces.
        /// </summary>
        private const string hourFormatString = "HH:mm";
        private const string dayFormatString = "    dd-MMM";

        private const string chtPieString = "chtPie";

        private const string zeroPercentString = "0%";

        private const string spaceString = " ";

        /// <summary>
        /// In a .NET custom format, % multiplies by 100 before printing, so 0.25 gives 25%. The #
        /// placeholder drops an insignificant zero, so 0 prints as % alone.
        /// </summary>
        private const string dynamicPercentString = "#%";

        private const string generalTickNumberViewStateString = "GeneralTickNumber";

        protected Label lblExpiry;
        protected Label PrefixContainer;
        protected Label lblServicesTitle;
        protected Label lblQuarantineTitle;
        protected Label lblMalwareEmailQuarantineInStoreTitle;
        protected Label lblMalwareQuarantineStoreSizeTitle;
        protected Label lblSpamEmailQuarantineInStoreTitle;
        protected Label lblSpamQuarantineStoreSizeTitle;
        protected Label lblFreeDiskSpaceTitle;
        protected Label lblEmailStats;
        protected Label lblTimeFiltersTitle;
        protected DropDownList cmbTimeFilters;
        protected Label lblEmailScanningTimelineTitle;
        protected Label lblTotalScanStatisticsTitle;
        protected Label lblProcessedEmailsTitle;
        protected Label lblLegitimateEmailsTitle;
        protected Label lblMalwareEmailsTitle;
        protected Label lblContentEmailsTitle;
        protected Label lblSpamEmailsTitle;
        protected Label lblFailedEmailsCont;
        protected Label lblCentralizedStats;
        protected Label lblMaster;
        protected Label lblQuarAndReportHost;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        #endregion


        #region MyRegion
        
        protected void Page_Load(object sender, EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
           
            // The drop-down must already hold items with values 0 to 3, mapped here to 6, 24 and
            // 48 hours and 7 days. A missing value makes FindByValue return null and the Text
            // assignment throw. Unlike on the logs tab, this runs on postbacks too.
            cmbTimeFilters.Items.FindByValue("0").Text = StringsProvider1.GetString("/DashboardStats_ascx.cmbTimeFilters6Hours");
            cmbTimeFilters.Items.FindByValue("1").Text = StringsProvider1.GetString("/DashboardStats_ascx.cmbTimeFilters24Hours");
            cmbTimeFilters.Items.FindByValue("2").Text = StringsProvider1.GetString("/DashboardStats_ascx.cmbTimeFilters48Hours");
            cmbTimeFilters.Items.FindByValue("3").Text = StringsProvider1.GetString("/DashboardStats_ascx.cmbTimeFilters7Days");

            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/monitor_aspx.DashboardTitle"), "~/Img/realtime_monitor.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        #region AlreadyImplemented
        /// <summary>
        /// Base initialization runs only on the first request and is skipped on postbacks.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (!IsPostBack)
                base.OnInit(e);
        }
        public override void InitPage(string tabId, object obj, bool postback)
        {
        }

        /// <summary>
        /// The cast checks the type. Null passes through, any object that is not a DashboardPageObj
        /// throws an InvalidCastException, and otherwise the same object comes back.
        /// </summary>
        public override object SavePage(object obj)
        {
            DashboardPageObj dobj = (DashboardPageObj)obj;
            return dobj;

        }
        #endregion AlreadyImplemented
        #endregion MyRegion
    }//end of DashboardStats : SelraNix.Configuration.TabPage
}
