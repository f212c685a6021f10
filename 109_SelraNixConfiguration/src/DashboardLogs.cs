/*
 * Logs tab of the dashboard. On the first request it stores the default sort, scan date newest
 * first, in ViewState and gives the result filter and both date-time pickers localized text. On
 * every request it sets the header and footer markup around the tab. The constants hold ViewState
 * keys, HTML fragments and formats for scan results, highlights and filter summaries; InitPage
 * does nothing and SavePage hands its argument back unchanged.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using Telerik.Web.UI;
using SelraNix.Configuration;



namespace SelraNix.Configuration
{
    public class DashboardLogs : SelraNix.Configuration.TabPage
    {
        private static object loadLogsLock = new object();
        private static object getScanResultLock = new object();
        private static object getScanModuleLock = new object();
        private static object tmrLogsTickLock = new object();
        private static object tmrAutoFilterTickLock = new object();
        private static object isDifferentFilterLock = new object();
        private static object getFilterStringLock = new object();
        private static object dgLogsPageIndexChangedLock = new object();
        private static object dgLogsItemDataBoundLock = new object();

        private const string emptyString = "";
        private const string _cat = "DashboardUI";

        //if you want titles in other languages as .net original languages please add them in the string provider too! and read the languae using the request 

        private const string logsTitleStringProviderKey = "/monitor_aspx.LogsTitle";
        private const string logsIcon = "~/Img/logs.gif";




        /// <summary>
        /// ViewState keys; writing a value under a key already in use replaces the earlier value,
        /// so each key here must stay distinct.
        /// </summary>
        private const string lastLoadedIdViewStateString = "lastLoadedId";
        private const string isFilteringViewStateString = "isFiltering";
        private const string sortedColumnViewStateString = "sortedColumn";
        private const string sortedOrderViewStateString = "sortedOrder";
        private const string pageSizeViewStateString = "pagesize";

        private const string scanResultFailedIcon = "<img src='../../img/result_failed.gif' />";
        /// <summary>
        /// Placeholder {1} comes before the bracketed {0}, so formatting with arguments X then Y
        /// gives Y [X]. The blocked format and the OK format with a module share this order.
        /// </summary>
        private const string scanResultFailedFont = "<FONT style=\"COLOR: red\">{1} [{0}]</FONT>";
        private const string scanResultBlockedIcon = "<img src='../../img/result_blocked.gif' />";
        private const string scanResultBlockedFont = "<FONT style=\"COLOR: orange\">{1} [{0}]</FONT>";
        private const string scanResultOkIcon = "<img src='../../img/result_ok.gif' />";
        private const string scanResultOkFont = "<FONT style=\"COLOR: green\">{0}</FONT>";
        private const string scanResultOkModuleFont = "<FONT style=\"COLOR: green\">{1} [{0}]</FONT>";
        private const string scanResultQuarantinedIcon = "<img src='../../img/result_quarantine.gif' />";
        /// <summary>
        /// Arguments {2} and {3} wrap the GUID in {0}, so the braces are supplied as values instead
        /// of being escaped in the format. {4} is the link text and {1} goes in brackets.
        /// </summary>
        private const string scanResultQuarantinedMalwareFontURL = "<a style='text-decoration:underline;cursor:pointer;color:black' href='../quarantine/MalwareEmailView.aspx?longID={2}{0}{3}&pfrom=dashboard' target='_blank'>{4} [{1}]</a>";
        private const string scanResultQuarantinedSpamFontURL = "<a style='text-decoration:underline;cursor:pointer;color:black' href='../quarantine/SpamEmailView.aspx?emailID={0}&pfrom=dashboard' target='_blank'>{2} [{1}]</a>";

        private const string logsTickNumberViewStateString = "logsTickNumber";

        private const string filterStringViewStateString = "filterString";


        /// <summary>
        /// Seven placeholders, filled in this order: sender, subject, recipient, scan result, from
        /// date, to date and message ID.
        /// </summary>
        private const string filterFormat = "Sender = {0}; Subject = {1}; Recipient = {2}; ScanResult = {3}; dteFrom = {4}; dteTo = {5}; MessageID = {6}";

        /// <summary>
        /// The opening span puts the full text in its title attribute and ends with the same marker
        /// held in endOfSpan. The closing format appends an ellipsis after its two arguments.
        /// </summary>
        private const string spanOpenString = "<span title=\"{0}\"><!--EndOfSpan-->";
        private const string spanCloseFormatString = "{0}{1}...</span>";


        /// <summary>
        /// Gives text a yellow background; closeFont ends it.
        /// </summary>
        private const string highlightFont = "<FONT style=\"BACKGROUND-COLOR: yellow\">";
        private const string closeFont = "</FONT>";



        private const string semiColon = ";";

        private const string endOfSpan = "<!--EndOfSpan-->";

        private const string semiColonBR = ";<br/>";

        private const string semiColonRN = ";\r\n";

        protected Label PrefixContainer;
        protected Label lblFiltersTitle;
        protected Label lblFilterSender;
        protected Label lblFilterSubject;
        protected Label lblFilterResult;
        protected DropDownList cmbFilterResult;
        protected Label lblFilterRecipient;
        protected Label lblFilterDateFrom;
        protected RadDateTimePicker dteFrom;
        protected Label lblFilterDateTo;
        protected RadDateTimePicker dteTo;
        protected Label lblModules;
        protected HtmlInputButton btnClearFilters1;
        protected Label lblFilterError;
        protected Label lblFiltering;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
            // Sort defaults and filter labels are written only on the first request; on postbacks,
            // ViewState and the controls keep their existing values.
            if (!IsPostBack)
            {
                
                
                ViewState[sortedColumnViewStateString] = "SCANDATETIME";
                ViewState[sortedOrderViewStateString] = "DESC";

                //visualisation for the combobox in Filters
                cmbFilterResult.Items.FindByValue("-1").Text = StringsProvider1.GetString("/DashboardLogs_ascx.FilterAll");
                // The list must already contain items with values -1 through 3. FindByValue
                // returns null for a missing value, and setting Text on that null throws a
                // NullReferenceException.
                cmbFilterResult.Items.FindByValue("0").Text = StringsProvider1.GetString("/DashboardLogs_ascx.FilterOK");
                cmbFilterResult.Items.FindByValue("1").Text = StringsProvider1.GetString("/DashboardLogs_ascx.FilterQuarantined");
                cmbFilterResult.Items.FindByValue("2").Text = StringsProvider1.GetString("/DashboardLogs_ascx.FilterBlocked");
                cmbFilterResult.Items.FindByValue("3").Text = StringsProvider1.GetString("/DashboardLogs_ascx.FilterFailed");


                // Both pickers get the same localized tooltips and time header.
                dteFrom.DatePopupButton.ToolTip = StringsProvider1.GetString("RadDateTimePicker.DatePopupButton.ToolTip");
                dteFrom.TimePopupButton.ToolTip = StringsProvider1.GetString("RadDateTimePicker.TimePopupButton.ToolTip");
                dteFrom.TimeView.HeaderText = StringsProvider1.GetString("RadDateTimePicker.TimeView.HeaderText");

                dteTo.DatePopupButton.ToolTip = StringsProvider1.GetString("RadDateTimePicker.DatePopupButton.ToolTip");
                dteTo.TimePopupButton.ToolTip = StringsProvider1.GetString("RadDateTimePicker.TimePopupButton.ToolTip");
                dteTo.TimeView.HeaderText = StringsProvider1.GetString("RadDateTimePicker.TimeView.HeaderText");

            }

            // Runs on every request, postbacks included, after the strings provider has been
            // initialized.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString(logsTitleStringProviderKey), logsIcon);
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

        }

        #region AlreadyImplemented

        /// <summary>
        /// Base initialization runs only when the request is not a postback; on postbacks it is
        /// skipped.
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
        /// Returns the object it was given, unchanged.
        /// </summary>
        public override object SavePage(object obj)
        {
            return obj;
        }

        #endregion Already Implemented

    }
}
