/*
 * Drives a web page for creating or editing a saved custom report. The user picks a base report,
 * its filters, a weekly hour-by-hour schedule and an output target, then saves it or generates it
 * on demand. Page_Load fills and localizes the controls on the first request; when an id query
 * value is present, it loads that custom report and turns its seven 24-character schedule strings
 * into rule list items. The save and generate buttons both go through SaveCustomReport, which
 * checks the form, turns the rule list back into schedule strings and adds or updates the report
 * through the remoting report manager. Generation runs in the background: BtnGetReportClick
 * submits the job under a new Guid kept in ViewState, and each timer tick polls its status. When
 * the job is done, the tick puts the DataSet and report type into Session under keys ending in
 * that Guid and redirects to the viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics;
using System.Drawing;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting;
using System.Threading;
using MailEssentials.Reporting.ConnectivityChart;
using MEC.Configuration.Base;
using MEC;
using MEC.Sid;
using MEC.Reporting.Base;

namespace MEC.Reporting.UI
{
    /// <summary>
    /// Code-behind for the custom report editor; the protected fields are the page's controls, and
    /// the first-request setup in Page_Load must have run before any button or timer handler relies
    /// on the dropdown contents.
    /// </summary>
    public class CustomReport : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected Label expiry_label;
        protected Telerik.Web.UI.RadTabStrip rtb1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView RadPageView1;
        protected Literal ReportPrefixContainer;
        protected Label lbReportNameHeading;
        protected Literal lbReportName;
        protected TextBox txtReportName;
        protected Label lbReportListHeading;
        protected Literal lbSelectReportToGenerate;
        protected DropDownList DdlReportList;
        protected Literal lbViewScreenShot;
        protected Label LbDescription;
        protected Label LbReportDesc;
        protected Label lbFiltersHeading;
        protected Label lbDateFilterSettings;
        protected DropDownList DdlDateRange;
        protected Label lbFromDateFilter;
        protected Label lbToDateFilter;
        protected Telerik.Web.UI.RadDatePicker TxtRdpFromDate;
        protected Telerik.Web.UI.RadDatePicker TxtRdpToDate;
        protected Label lbDirection;
        protected DropDownList DdlDirection;
        protected Label LbEmailFilter;
        protected TextBox TxtEmail;
        protected HtmlTableRow trServerLable;
        protected Label lblServerFilter;
        protected HtmlTableRow trServerDropDown;
        protected DropDownList ddlServer;
        protected Literal lbReportingGroupingHeader;
        protected Label lbFilterGroupBy;
        protected DropDownList DdlGroupBy;
        protected Literal lbScheduleGroupingHeader;
        protected CheckBox chkSchedule;
        protected Label lblSendEvery;
        protected DropDownList ddlFrequency;
        protected Label lblAt;
        protected DropDownList ddlTime;
        protected Button btnAddSchedule;
        /// <summary>
        /// Each item's Value has the form "day;hour". Day 0–6 is Monday–Sunday, 7 is every weekday
        /// and 8 is every day; hour is 0–23. Page_Load writes items in this form and
        /// SaveCustomReport parses them.
        /// </summary>
        protected Telerik.Web.UI.RadListBox rblRuleList;
        protected Button btnRemoveRule;
        protected Literal lblCustomReportOutput;
        protected RadioButton rdbSendByEmail;
        protected TextBox txtSendByEmail;
        protected RadioButton rdbSaveToDisk;
        protected TextBox txtSaveToDisk;
        protected Label lblFileType;
        protected DropDownList ddlFileType;
        protected Button BtnGetCustomReport;
        protected Button btnSave;
        protected Button btnCancel;
        protected Label lbError;
        protected Literal ReportSuffixContainer;
        protected HtmlImage imgReportSample;
        /// <summary>
        /// Supplies every localized string on the page; OnInit initializes it before Page_Load
        /// reads from it.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider stringsProvider;
        /// <summary>
        /// Enabled only after a report has been submitted for generation; each tick polls the job
        /// whose Guid is stored in ViewState["guid"].
        /// </summary>
        protected System.Web.UI.Timer tmrGenerateCustom;
        protected Telerik.Web.UI.RadAjaxManager radAjaxManagerCustom;

        /// <summary>
        /// Runs the provider's begin/end initialization before the base OnInit, so the localized
        /// strings can be read from Page_Load onward.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            stringsProvider.BeginInit();
            stringsProvider.EndInit();
            base.OnInit(e);
        }

        /// <summary>
        /// On the first request, localizes labels, fills the dropdowns and loads either the custom
        /// report named by the id query value or the defaults of the first base report. On a
        /// postback, it only syncs the date pickers' enabled state with the date range dropdown. On
        /// every request, it sets the container header and the centralized reporting notice.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.ReportPrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, stringsProvider.GetString("/ReportList_aspx.lbReportHeader"), "~/Img/reportList.gif");
            this.ReportSuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Both lookups run on every request, postbacks included, because the centralization
            // settings are also needed by the info message at the end of the method.
            MEC.Reporting.Base.IReporting reportManager = RemotingHelper.GetReportManagerInstant();
            CentralizationObj CentralizationSettings = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            
            // Dropdown items added in this block persist across postbacks through view state, so
            // adding them again on a postback would duplicate every entry.
            if (!IsPostBack)
            {
                lbReportListHeading.Text = stringsProvider.GetString("/ReportList_aspx.lbReportListHeading");
                lbFiltersHeading.Text = stringsProvider.GetString("/ReportList_aspx.lbFiltersHeading");
                lbFilterGroupBy.Text = stringsProvider.GetString("/ReportList_aspx.lbFilterGroupBy");
                lbDateFilterSettings.Text = stringsProvider.GetString("/ReportList_aspx.lbDateFilterSettings");
                lbFromDateFilter.Text = stringsProvider.GetString("/ReportList_aspx.lbFromDateFilter");
                lbToDateFilter.Text = stringsProvider.GetString("/ReportList_aspx.lbToDateFilter");
                lbDirection.Text = stringsProvider.GetString("/ReportList_aspx.lbDirection");
                LbEmailFilter.Text = stringsProvider.GetString("/ReportList_aspx.LbEmailFilter");
                BtnGetCustomReport.Text = stringsProvider.GetString("/ReportList_aspx.BtnGetReport");
                LbDescription.Text = stringsProvider.GetString("/ReportList_aspx.LbDescription");
                lbSelectReportToGenerate.Text = stringsProvider.GetString("/ReportList_aspx.SelectReportToGenerate");
                lbViewScreenShot.Text = stringsProvider.GetString("/ReportList_aspx.ViewScreenShot");
                lbReportingGroupingHeader.Text = stringsProvider.GetString("/ReportList_aspx.ReportingGrouping");

                //custom part
                rtb1.Tabs.FindTabByValue("tbCustomReports").Text = stringsProvider.GetString("/CustomReport_aspx.tbCustomReports");

                lbReportNameHeading.Text = stringsProvider.GetString("/CustomReport_aspx.lbReportNameHeading");
                lbReportName.Text = stringsProvider.GetString("/CustomReport_aspx.lbReportName");
                lbScheduleGroupingHeader.Text = stringsProvider.GetString("/CustomReport_aspx.lbScheduleGroupingHeader");
                lblSendEvery.Text = stringsProvider.GetString("/CustomReport_aspx.lblSendEvery");
                lblAt.Text = stringsProvider.GetString("/CustomReport_aspx.lblAt");
                btnAddSchedule.Text = stringsProvider.GetString("/CustomReport_aspx.btnAddSchedule");
                btnRemoveRule.Text = stringsProvider.GetString("/CustomReport_aspx.btnRemoveRule");
                // Overwrites the text set a few lines above, so the CustomReport_aspx string is
                // the one shown on the button.
                BtnGetCustomReport.Text = stringsProvider.GetString("/CustomReport_aspx.BtnGetReport");
                btnSave.Text = stringsProvider.GetString("/CustomReport_aspx.btnSave");
                btnCancel.Text = stringsProvider.GetString("/CustomReport_aspx.btnCancel");
                lblCustomReportOutput.Text = stringsProvider.GetString("/CustomReport_aspx.lblCustomReportOutput");
                
                // The frequency items come from the markup; only their texts are localized here.
                // Values 0–6 are Monday–Sunday, 7 is every weekday and 8 is every day, the same
                // day numbering used in the rule list values.
                ddlFrequency.Items.FindByValue("0").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Monday");
                ddlFrequency.Items.FindByValue("1").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Tuesday");
                ddlFrequency.Items.FindByValue("2").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Wednesday");
                ddlFrequency.Items.FindByValue("3").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Thursday");
                ddlFrequency.Items.FindByValue("4").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Friday");
                ddlFrequency.Items.FindByValue("5").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Saturday");
                ddlFrequency.Items.FindByValue("6").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Sunday");
                ddlFrequency.Items.FindByValue("7").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryWeekDay");
                ddlFrequency.Items.FindByValue("8").Text = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryDay");
                
                //chartFilterView
                DdlGroupBy.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlGroupBy.Days"), "0"));
                DdlGroupBy.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlGroupBy.Week"), "1"));
                DdlGroupBy.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlGroupBy.Month"), "2"));
                DdlGroupBy.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlGroupBy.Year"), "3"));

                //DateFiltering
                DdlDateRange.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDateRange0"), "0"));
                DdlDateRange.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDateRange1"), "1"));
                DdlDateRange.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDateRange2"), "2"));
                DdlDateRange.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDateRange3"), "3"));
                DdlDateRange.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDateRange4"), "4"));

                //direction
                DdlDirection.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDirection-1"), "-1"));
                DdlDirection.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDirection0"), "0"));
                DdlDirection.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDirection1"), "1"));
                DdlDirection.Items.Add(new ListItem(stringsProvider.GetString("/ReportList_aspx.DdlDirection2"), "2"));

                //custom report part
                rdbSendByEmail.Text = stringsProvider.GetString("/CustomReport_aspx.rdbSendByEmail");
                rdbSaveToDisk.Text = stringsProvider.GetString("/CustomReport_aspx.rdbSaveToDisk");
                lblFileType.Text = stringsProvider.GetString("/CustomReport_aspx.lblFileType");

                TxtRdpFromDate.DatePopupButton.ToolTip = stringsProvider.GetString("RadDateTimePicker.DatePopupButton.ToolTip");
                TxtRdpToDate.DatePopupButton.ToolTip = stringsProvider.GetString("RadDateTimePicker.DatePopupButton.ToolTip");
                
                // The server dropdown always starts with an "All" entry valued "-1", followed by
                // each reporting server's upper-cased name with its numeric id as the value;
                // SaveCustomReport stores that id with int.Parse.
                List<FilterReportingServer> reportingServers = reportManager.GetReportingServers();
                
                ddlServer.Items.Clear();
                
                ddlServer.Items.Add(new ListItem(this.stringsProvider.GetString("/DashboardLogs_ascx.FilterAll"), "-1"));

                foreach (FilterReportingServer ReportingServers in reportingServers)
                {
                    ddlServer.Items.Add(new ListItem(ReportingServers.ServerName.ToUpperInvariant(), ReportingServers.ServerId.ToString()));
                }

                // When this machine is not the centralization server, the server filter is hidden
                // if there are no reporting servers, or if there is exactly one and it is the
                // local machine. For example, a single server whose name IsLocalMachine matches
                // hides both rows. Two servers, or a centralization server, keep the rows visible.
                if (CentralizationSettings.ReportingSettings.Status != CentralizationStatus.Server)
                {
                    if (reportingServers.Count == 1)
                    {
                        if (MasterClass.GetRemotingHelperInstance().IsLocalMachine(reportingServers[0].ServerName))
                        {
                            trServerDropDown.Visible = trServerLable.Visible = false;
                        }
                    }
                    else if (reportingServers.Count == 0)
                    {
                        trServerDropDown.Visible = trServerLable.Visible = false;
                    }
                }
                
                try
                {
                    try
                    {
                        // Clears the application-wide flag if it is set; a failure here is only
                        // traced so that the report list still loads.
                        if (Application["reportingDbChanged"] != null && (bool)Application["reportingDbChanged"])
                        {
                            Application.Remove("reportingDbChanged");
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: changing report db ReportList.aspx: " + ex, "Reporting");
                    }

                    List<Report> reports = reportManager.GetReports();
                    // The list is ordered by name for display; its item values are report ids,
                    // since the edit branch selects by cr.ReportId and the default branch passes
                    // SelectedValue to GetReport.
                    DdlReportList.DataSource = reports.Select(reportResult => reportResult).OrderBy(x => x.Name).ToList();
                    DdlReportList.DataBind();
                    // An id in the query string means editing an existing custom report; without
                    // one, the form shows the defaults of the selected base report.
                    if (Request.QueryString["id"] != null)
                    {
                        try
                        {
                            string id = Request.QueryString["id"];
                            MEC.Reporting.Base.CustomReport cr = reportManager.GetCustomReport(id);
                            MEC.Reporting.Base.Report reportDefault = reportManager.GetReport(cr.ReportId);
                            txtReportName.Text = cr.Name;
                            // Enum values are written as their integer strings so they match the
                            // dropdown item values added above.
                            DdlDirection.SelectedValue = ((int)cr.FilterValues.Direction).ToString();
                            TxtEmail.Text = cr.FilterValues.Email;
                            // ConvertToDate turns the stored date values back into DateTime for
                            // the pickers; SaveCustomReport does the reverse with ConvertFromDate.
                            TxtRdpFromDate.SelectedDate = reportManager.ConvertToDate(cr.FilterValues.Date.FromDate);
                            TxtRdpToDate.SelectedDate = reportManager.ConvertToDate(cr.FilterValues.Date.ToDate);
                            DdlDateRange.SelectedValue = ((int)cr.FilterValues.Date.DateRange).ToString();
                            DdlGroupBy.SelectedValue = ((int)cr.FilterValues.GroupBy).ToString();
                            DdlReportList.SelectedValue = cr.ReportId.ToString();
                            chkSchedule.Checked = cr.Scheduled;
                            LbReportDesc.Text = reportDefault.Description;
                            // If the stored server id is no longer in the dropdown, setting
                            // SelectedValue throws. The catch below then only traces the error,
                            // and the later steps in this block (schedule rules and filter
                            // enabling) are skipped.
                            ddlServer.SelectedValue = cr.FilterValues.Server.ServerId.ToString();
                            // The date pickers are editable only for the custom range; every other
                            // range computes its own dates.
                            if (cr.FilterValues.Date.DateRange == FILTER_RANGE.custom)
                            {
                                TxtRdpFromDate.Enabled = true;
                                TxtRdpToDate.Enabled = true;
                            }
                            else
                            {
                                TxtRdpFromDate.Enabled = false;
                                TxtRdpToDate.Enabled = false;
                            }
                            imgReportSample.Src = "../reportImages/" + reportDefault.Id + ".png";

                            // The two radio buttons are set as opposites, so exactly one output
                            // target starts checked.
                            rdbSendByEmail.Checked = cr.SendReport;
                            txtSendByEmail.Text = cr.Recipient;
                            rdbSaveToDisk.Checked = !cr.SendReport;
                            txtSaveToDisk.Text = cr.FilePath;
                            ddlFileType.SelectedValue = ((int)cr.FileType).ToString();

                            // Each rule's display text is this format filled with the day text and
                            // the hour.
                            string ruleFormatStr = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.RuleFormat");

                            // Turns the stored schedule strings back into rule items. Each string
                            // has one character per hour: '1' is a rule for that single day, '7'
                            // is an every-weekday rule and '8' is an every-day rule.
                            if (cr.Scheduled)
                            {
                                //adding rules
                                List<string> scheduledList = new List<string>();
                                // This list is in Sunday-first order (index 0 is Sunday), unlike
                                // SaveCustomReport's Monday-first order; the temp adjustment below
                                // converts between the two.
                                scheduledList.Add(cr.Schedule.Sunday);
                                scheduledList.Add(cr.Schedule.Monday);
                                scheduledList.Add(cr.Schedule.Tuesday);
                                scheduledList.Add(cr.Schedule.Wednesday);
                                scheduledList.Add(cr.Schedule.Thursday);
                                scheduledList.Add(cr.Schedule.Friday);
                                scheduledList.Add(cr.Schedule.Saturday);

                                DayOfWeek dayOfWeek;

                                //sunday, monday, tuesday, wednesday, thursday, friday, saturday
                                for (int i = 0; i < 7; i++)
                                {
                                    // Maps the Sunday-first loop index to the matching DayOfWeek,
                                    // whose enum name becomes the display text of single-day
                                    // rules.
                                    switch (i)
                                    {
                                        case 0:
                                            dayOfWeek = DayOfWeek.Sunday;
                                            break;
                                        case 1:
                                            dayOfWeek = DayOfWeek.Monday;
                                            break;
                                        case 2:
                                            dayOfWeek = DayOfWeek.Tuesday;
                                            break;
                                        case 3:
                                            dayOfWeek = DayOfWeek.Wednesday;
                                            break;
                                        case 4:
                                            dayOfWeek = DayOfWeek.Thursday;
                                            break;
                                        case 5:
                                            dayOfWeek = DayOfWeek.Friday;
                                            break;
                                        case 6:
                                            dayOfWeek = DayOfWeek.Saturday;
                                            break;
                                        default:
                                            dayOfWeek = DayOfWeek.Sunday;
                                            break;
                                    }
                                    // Each schedule string must have at least 24 characters, or
                                    // indexing it throws and the outer catch skips the remaining
                                    // setup.
                                    string schedule = scheduledList[i];

                                    //0..23
                                    for (int j = 0; j < 24; j++)
                                    {
                                        // Sunday is processed first, so its '7' and '8' rules are
                                        // added without the duplicate check that later days need.
                                        if (i == 0)
                                        {
                                            if (schedule[j] == '1')
                                            {
                                                // Converts to the Monday-first rule index: Sunday (i
                                                // = 0) becomes 6. In the else branch, Wednesday (i =
                                                // 3) becomes 2.
                                                int temp = i - 1;
                                                if (temp == -1)
                                                    temp = 6;

                                                // The Sunday path adds '7' and '8' items without
                                                // checking for duplicates.
                                                rblRuleList.Items.Add(new Telerik.Web.UI.RadListBoxItem(string.Format(ruleFormatStr, dayOfWeek.ToString(), j), temp + ";" +  j));
                                            }
                                            if (schedule[j] == '7')
                                            {
                                                rblRuleList.Items.Add(new Telerik.Web.UI.RadListBoxItem(string.Format(ruleFormatStr, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryWeekDay"), j), "7;" + j));
                                            }
                                            if (schedule[j] == '8')
                                            {
                                                rblRuleList.Items.Add(new Telerik.Web.UI.RadListBoxItem(string.Format(ruleFormatStr, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryDay"), j), "8;" + j));
                                            }
                                        }
                                        else
                                        {
                                            if (schedule[j] == '1')
                                            {
                                                int temp = i - 1;
                                                if (temp == -1)
                                                    temp = 6;

                                                rblRuleList.Items.Add(new Telerik.Web.UI.RadListBoxItem(string.Format(ruleFormatStr, dayOfWeek.ToString(), j), temp + ";" + j));
                                            }
                                            if (schedule[j] == '7')
                                            {
                                                // An every-weekday rule leaves a '7' at the same
                                                // hour in Monday to Friday. Looking up the display
                                                // text adds it only once; for example, '7' at hour
                                                // 14 in five strings gives one "7;14" item.
                                                string text = string.Format(ruleFormatStr, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryWeekDay"), j);

                                                if ((rblRuleList.FindItemByText(text) == null))
                                                    rblRuleList.Items.Add(new Telerik.Web.UI.RadListBoxItem(text, "7;" + j));
                                            }
                                            if (schedule[j] == '8')
                                            {
                                                // An every-day rule puts '8' in all seven strings.
                                                // Sunday adds the item, and this text lookup keeps
                                                // the other six days from adding it again.
                                                string text = string.Format(ruleFormatStr, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryDay"), j);
                                                
                                                if ((rblRuleList.FindItemByText(text) == null))
                                                    rblRuleList.Items.Add(new Telerik.Web.UI.RadListBoxItem(text, "8;" + j));
                                            }
                                        }
                                    }
                                }
                            }

                            // Filters the base report does not support are disabled;
                            // SaveCustomReport checks these Enabled flags before copying values.
                            // This only happens when editing.
                            DdlGroupBy.Enabled = reportDefault.Filter.GroupBy;
                            TxtEmail.Enabled = reportDefault.Filter.Email;
                            DdlDirection.Enabled = reportDefault.Filter.Direction;
                        }
                        catch (System.Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Error: Page load " + ex, "Reporting");
                        }
                    }
                    else
                    {
                        try
                        {
                            // here values are default ones from the database
                            Report r = reportManager.GetReport(DdlReportList.SelectedValue);
                            DdlDirection.SelectedValue = ((int)r.FilterDefaults.Direction).ToString();
                            TxtEmail.Text = r.FilterDefaults.Email;
                            TxtRdpFromDate.SelectedDate = reportManager.ConvertToDate(r.FilterDefaults.Date.FromDate);
                            TxtRdpToDate.SelectedDate = reportManager.ConvertToDate(r.FilterDefaults.Date.ToDate);
                            DdlDateRange.SelectedValue = ((int)r.FilterDefaults.Date.DateRange).ToString();
                            DdlGroupBy.SelectedValue = ((int)r.FilterDefaults.GroupBy).ToString();
                            chkSchedule.Checked = false;
                            LbReportDesc.Text = r.Description;
                            if (r.FilterDefaults.Date.DateRange == FILTER_RANGE.custom)
                            {
                                TxtRdpFromDate.Enabled = true;
                                TxtRdpToDate.Enabled = true;
                            }
                            else
                            {
                                TxtRdpFromDate.Enabled = false;
                                TxtRdpToDate.Enabled = false;
                            }
                            imgReportSample.Src = "../reportImages/" + r.Id + ".png";
                        }
                        catch (System.Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("Error: Page load " + ex, "Reporting");
                        }
                    }

                    // An empty name means a new report, or an edit whose loading failed before the
                    // name was set; either way, the recipient box is pre-filled with the
                    // administrator address.
                    if (string.IsNullOrWhiteSpace(txtReportName.Text))
                    {
                        txtSendByEmail.Text = reportManager.GetAdministratorEmail();
                    }
                }
                catch (RemotingException ex)
                {
                    // Remoting failures and any other failure show the same server-busy message,
                    // with the exception text inserted.
                    lbError.Text = string.Format(stringsProvider.GetString("/ReportList_aspx.ServerIsBusy"), ex.Message);
                }
                catch (System.Exception ex)
                {
                    lbError.Text = string.Format(stringsProvider.GetString("/ReportList_aspx.ServerIsBusy"), ex.Message);
                }
            }
            else
            { // On PostBack
                    // Runs on every postback so the pickers follow the current range choice; "0"
                    // is the value treated here as the custom range.
                    if (DdlDateRange.SelectedValue == "0")
                        {
                    TxtRdpFromDate.Enabled = true;
                    TxtRdpToDate.Enabled = true;
                        }
                    else
                        {
                    TxtRdpFromDate.Enabled = false;
                    TxtRdpToDate.Enabled = false;
                        }
                    }

            //show info message
            if ((CentralizationSettings.ReportingSettings.Status == CentralizationStatus.Client) && (MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive))
            {
                string url = String.Format("<a href='{0}/pages/default.aspx?page=ReportSite/reportlist.aspx' target='_blank' style='color:black'>{0}</a>", CentralizationSettings.ReportingSettings.HostURL);
                expiry_label.Text = MasterClass.GetInfoBubbleStart() + String.Format(stringsProvider.GetString("/UserCommunicationReport_aspx.CentralizedReportingMessage"), url) + MasterClass.GetBubbleEnd() + "<br/>";
                expiry_label.Visible = true;
            }

        }
        /// <summary>
        /// Saves the form, then submits the saved custom report for generation. The button stays
        /// disabled until the timer redirects; on any failure, it is re-enabled and turned black
        /// again.
        /// </summary>
        protected void BtnGetReportClick(object sender, System.EventArgs e)
        {
            lbError.Text = string.Empty;
            // Disabling the button keeps a second submission from starting while the first job
            // runs.
            BtnGetCustomReport.Enabled = false;
            BtnGetCustomReport.ForeColor = System.Drawing.Color.Gray;

            try
            {
                MEC.Reporting.Base.CustomReport customReport;
                MEC.Reporting.Base.Report reportDetail;
                // One Guid ties the whole job together: it is passed to SubmitReport, polled by
                // the timer tick, and used to key the Session entries and the viewer's query
                // string.
                Guid guid = System.Guid.NewGuid();
                ViewState["guid"] = guid;

                // The job is submitted by the stored custom report's id, so the form has to be
                // saved first; a failed save leaves its own error text in lbError.
                if (SaveCustomReport(out customReport, out reportDetail))
                {
                    MEC.Reporting.Base.IReporting reportManager = RemotingHelper.GetReportManagerInstant();
                    System.Diagnostics.Trace.WriteLine("Getting Report with id: " + DdlReportList.SelectedValue, "Reporting");

                    if (reportDetail != null)
                    {
                        try
                        {
                            System.Diagnostics.Trace.WriteLine("Report Updated", "Reporting");
                            // ViewState holds these objects between the postback and the timer
                            // ticks, so their types must be serializable.
                            ViewState["ReportSettings"] = reportDetail;
                            ViewState["CustomReportSettings"] = customReport;
                            System.Diagnostics.Trace.WriteLine("Saved in Session, Redirecting", "Reporting");
                            System.Diagnostics.Trace.WriteLine("Submitting...", "Reporting");
                            reportManager.SubmitReport(customReport.Id.ToString(), true, guid);
                            System.Diagnostics.Trace.WriteLine("Submitting...ok - " + guid, "Reporting");
                            // Starting the timer hands control to tmrGenerateCustom_Tick, which
                            // polls until the job leaves the in-progress state.
                            tmrGenerateCustom.Enabled = true;
                        }
                        catch (FormatException)
                        {
                            lbError.Text = stringsProvider.GetString("/ReportList_aspx.FormatException");
                            BtnGetCustomReport.Enabled = true;
                            BtnGetCustomReport.ForeColor = System.Drawing.Color.Black;
                        }
                        catch (System.Exception cx)
                        {
                            System.Diagnostics.Trace.WriteLine("View Report Failed " + cx, "Reporting");
                            lbError.Text = stringsProvider.GetString("/ReportList_aspx.ViewReportFailed");
                            BtnGetCustomReport.Enabled = true;
                            BtnGetCustomReport.ForeColor = System.Drawing.Color.Black;
                        }
                    }
                    else
                    {
                        lbError.Text = stringsProvider.GetString("/ReportList_aspx.SelectAReport");
                        BtnGetCustomReport.Enabled = true;
                        BtnGetCustomReport.ForeColor = System.Drawing.Color.Black;
                    }
                }
                else
                {
                    BtnGetCustomReport.Enabled = true;
                    BtnGetCustomReport.ForeColor = System.Drawing.Color.Black;
                }
            }
            catch (System.Exception)
            {
                lbError.Text = stringsProvider.GetString("/ReportList_aspx.ViewReportFailed");
                BtnGetCustomReport.Enabled = true;
                BtnGetCustomReport.ForeColor = System.Drawing.Color.Black;
            }
        }
        /// <summary>
        /// Saves and returns to the report list. On failure, the page stays open, showing whatever
        /// message SaveCustomReport set.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            lbError.Text = string.Empty;
            MEC.Reporting.Base.CustomReport customReport;
            MEC.Reporting.Base.Report reportDetail;

            if (SaveCustomReport(out customReport, out reportDetail))
            {
                // Passing false skips ending the response, so no ThreadAbortException is raised by
                // the redirect.
                Response.Redirect("ReportList.aspx?CustomSaved=true", false);
            }
        }
        /// <summary>
        /// Builds a CustomReport from the form, checks it, then adds or updates it through the
        /// report manager. Returns true only after a successful save, with customReport reloaded
        /// from the store and reportDetail set to the selected base report. Validation failures set
        /// lbError and return false; any exception is traced, both outputs are set to null, and it
        /// returns false without a message.
        /// </summary>
        private bool SaveCustomReport(out MEC.Reporting.Base.CustomReport customReport, out MEC.Reporting.Base.Report reportDetail)
        {
            try
            {
                MEC.Reporting.Base.IReporting reportManager = RemotingHelper.GetReportManagerInstant();

                // Editing mode is chosen by the presence of the id query value; Guid.Parse throws
                // on a malformed id, and the outer catch turns that into a false return.
                bool customEditing = !(Request.QueryString["id"] == null);
                if (customEditing)
                {
                    string id = Request.QueryString["id"];
                    customReport = reportManager.GetCustomReport(id);
                    customReport.Id = Guid.Parse(id);
                }
                else
                {
                    customReport = new MEC.Reporting.Base.CustomReport();   
                }

                try
                {
                    // One 24-character string per day in Monday-first order (index 0 is Monday),
                    // starting with every hour off.
                    List<string> scheduledList = new List<string>();
                    scheduledList.Add("000000000000000000000000");
                    scheduledList.Add("000000000000000000000000");
                    scheduledList.Add("000000000000000000000000");
                    scheduledList.Add("000000000000000000000000");
                    scheduledList.Add("000000000000000000000000");
                    scheduledList.Add("000000000000000000000000");
                    scheduledList.Add("000000000000000000000000");

                    // Each rule writes its code character into the hour slot of the matching days.
                    // If two rules land on the same day and hour, the later one in the list
                    // overwrites the earlier character.
                    if (rblRuleList.Items.Count > 0)
                    {
                        foreach (Telerik.Web.UI.RadListBoxItem item in rblRuleList.Items)
                        {
                            //dayOfWeek, hour
                            string[] values = item.Value.Split(new char[] { ';' });
                            // A malformed value throws; the inner catch then traces it and skips
                            // the schedule assignment, so an edited report keeps its previous
                            // schedule.
                            int dayOfWeek = Convert.ToInt32(values[0]);
                            int hour = Convert.ToInt32(values[1]);

                            if (dayOfWeek < 7)
                            {
                                char[] tempChar = scheduledList[dayOfWeek].ToCharArray();
                                tempChar[hour] = '1';
                                scheduledList[dayOfWeek] = new string(tempChar);
                            }
                            else if (dayOfWeek == 7)
                            {
                                // Every-weekday rules mark indices 0–4, Monday to Friday. For
                                // example, "7;14" puts '7' at position 14 of those five strings.
                                for (int i = 0; i < 5; i++)
                                {
                                    char[] tempChar = scheduledList[i].ToCharArray();
                                    tempChar[hour] = dayOfWeek.ToString()[0];
                                    scheduledList[i] = new string(tempChar);
                                }
                            }
                            else if (dayOfWeek == 8)
                            {
                                // Every-day rules mark all seven strings; dayOfWeek.ToString()[0]
                                // supplies the '8'.
                                for (int i = 0; i < 7; i++)
                                {
                                    char[] tempChar = scheduledList[i].ToCharArray();
                                    tempChar[hour] = dayOfWeek.ToString()[0];
                                    scheduledList[i] = new string(tempChar);
                                }
                            }
                        }
                    }
                    // Index 0 is Monday and index 6 is Sunday, matching the rule values; Page_Load
                    // reverses this mapping when loading.
                    customReport.Schedule.Monday = scheduledList[0];
                    customReport.Schedule.Tuesday = scheduledList[1];
                    customReport.Schedule.Wednesday = scheduledList[2];
                    customReport.Schedule.Thursday = scheduledList[3];
                    customReport.Schedule.Friday = scheduledList[4];
                    customReport.Schedule.Saturday = scheduledList[5];
                    customReport.Schedule.Sunday = scheduledList[6];
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: Saving - " + ex, "Reporting");
                }

                List<MEC.Reporting.Base.CustomReport> customReportsList = reportManager.GetCustomReports();
                IEnumerable<MEC.Reporting.Base.CustomReport> reportResult = null;
                bool somethingChanged = false;
                // somethingChanged is true only when editing and the trimmed, lower-cased name in
                // the box differs from the stored one.
                if (customEditing)
                    somethingChanged = customReport.Name.Trim().ToLower() != txtReportName.Text.Trim().ToLower();

                // Finds every stored custom report whose name matches the box text, ignoring case
                // and surrounding spaces.
                reportResult = customReportsList.Where(customReportsResult => customReportsResult.Name.Trim().ToLower() == txtReportName.Text.Trim().ToLower());
                reportDetail = reportManager.GetReport(DdlReportList.SelectedValue);
                // Assigning the selected value as the Id makes the custom report's ReportId match
                // the dropdown exactly.
                reportDetail.Id = DdlReportList.SelectedValue;

                customReport.ReportId = reportDetail.Id;

                // Through operator precedence, this reduces to: no stored report has the name, or
                // this is an edit that keeps its name. Keeping "Weekly" while editing "Weekly"
                // passes even though it matches itself. Renaming to an existing "Daily", or
                // creating "weekly " when "Weekly" exists, falls to NameExists.
                if ((customEditing && somethingChanged != false && reportResult.Count() == 0) ||
                    (customEditing && (somethingChanged == false) || ((reportResult.Count() == 0))))
                {
                    //check wheter export path is valid and email for all needed
                    
                    if ((chkSchedule.Checked) && (rdbSaveToDisk.Checked) && !MasterClass.IsPathValid(txtSaveToDisk.Text))
                    { 
                        lbError.Text = stringsProvider.GetString("actionsInvalidPathError");
                        return false;
                    }

                    if ((chkSchedule.Checked) && (rdbSendByEmail.Checked))
                    {
                        if (String.IsNullOrWhiteSpace(txtSendByEmail.Text))
                        {
                            lbError.Text = stringsProvider.GetString("actionsInvalidEmail");
                            return false;
                        }

                        // The non-blank check above guarantees a last character to inspect.
                        bool endsWithDelimiter = (txtSendByEmail.Text[txtSendByEmail.Text.Length - 1] == ';');

                        if (endsWithDelimiter)
                        {
                            txtSendByEmail.Text = txtSendByEmail.Text.Remove(txtSendByEmail.Text.Length - 1, 1);
                        }

                        String[] emails = txtSendByEmail.Text.Split(new char[] { ';' });
                        
                        foreach (string e in emails)
                        {
                            if (!MasterClass.IsEmailValid(e.Trim(), false))
                            {
                                lbError.Text = stringsProvider.GetString("actionsInvalidEmail");
                                return false;
                            }
                        }

                        
                    }

                    //saving...
                    customReport.Name = txtReportName.Text;
                    // The name is copied before it is checked; an empty or invalid name returns
                    // before anything is stored.
                    if (String.IsNullOrWhiteSpace(customReport.Name))
                    {
                        lbError.Text = stringsProvider.GetString("reportNameEmpty");
                        return false;
                    }

                    if (MasterClass.ContainsInvalidFileNameChars(customReport.Name))
                    {
                        lbError.Text = stringsProvider.GetString("reportNameInvalidChars");
                        return false;
                    }

                    // "-1" is the "All" entry added in Page_Load.
                    customReport.FilterValues.Server.ServerId = int.Parse(ddlServer.SelectedValue);
                    customReport.FilterValues.Server.ServerName = ddlServer.SelectedItem.Text;

                    // A filter value is copied only when its control is enabled and the base
                    // report supports that filter; otherwise, the custom report keeps its existing
                    // value.
                    if (DdlDirection.Enabled && reportDetail.Filter.Direction)
                    {
                        customReport.FilterValues.Direction = (FILTER_DIRECTION)Convert.ToInt32(DdlDirection.SelectedItem.Value);
                    }
                    if (TxtEmail.Enabled && reportDetail.Filter.Email)
                    {
                        customReport.FilterValues.Email = this.TxtEmail.Text;
                    }
                    if (reportDetail.Filter.Date)
                    {
                        customReport.FilterValues.Date.DateRange = (FILTER_RANGE)int.Parse(DdlDateRange.SelectedValue);
                        if (customReport.FilterValues.Date.DateRange == FILTER_RANGE.custom)
                    {
                            // A custom range needs both dates, with To on or after From; the same
                            // day for both is allowed.
                            if (!TxtRdpToDate.SelectedDate.HasValue || !TxtRdpFromDate.SelectedDate.HasValue || TxtRdpToDate.SelectedDate.Value < TxtRdpFromDate.SelectedDate.Value)
                        {
                            lbError.Text = stringsProvider.GetString("/ReportList_aspx.dateCompareValidatorErr");
                            return false;
                        }
                            customReport.FilterValues.Date.FromDate = reportManager.ConvertFromDate(TxtRdpFromDate.SelectedDate.Value);
                            // Pushes the To date to the last millisecond of that day so the whole
                            // final day is included; a picked day D is stored as D 23:59:59.999.
                            customReport.FilterValues.Date.ToDate = reportManager.ConvertFromDate(TxtRdpToDate.SelectedDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999));
                    }
                    }
                    if (DdlGroupBy.Enabled && reportDetail.Filter.GroupBy)
                    {
                        customReport.FilterValues.GroupBy = (FILTER_GROUP)Convert.ToInt32(this.DdlGroupBy.SelectedValue);
                    }

                    // With no rules, the report is saved as unscheduled even when the checkbox is
                    // ticked.
                    if (rblRuleList.Items.Count == 0)
                        customReport.Scheduled = false;
                    else
                        customReport.Scheduled = chkSchedule.Checked;
                    
                    // Output settings are saved whether or not the report is scheduled.
                    customReport.SendReport = rdbSendByEmail.Checked;
                    customReport.Recipient = txtSendByEmail.Text;
                    customReport.FilePath = txtSaveToDisk.Text;
                    customReport.FileType = (FILETYPE)int.Parse(ddlFileType.SelectedValue);
                    
                    if (customEditing)
                    {
                        reportManager.UpdateCustomReport(customReport);
                    }
                    else
                    {
                        // A new report gets its Guid here, just before it is added.
                        customReport.Id = System.Guid.NewGuid();
                        reportManager.AddCustomReport(customReport);
                    }
                    // Reloads the stored copy, so callers submit the report by an id the manager
                    // already knows.
                    customReport = reportManager.GetCustomReport(customReport.Id.ToString());
                    lbError.Text = stringsProvider.GetString("/ReportList_aspx.ReportSaved");

                    return true;
                }
                else
                {
                    // Reached when a different custom report already uses the name.
                    lbError.Text = stringsProvider.GetString("/ReportList_aspx.NameExists");
                    return false;
                }
            }
            catch (Exception ex)
        {
                // Both out parameters must be assigned before returning, so they are nulled here;
                // lbError is left as the caller set it.
                System.Diagnostics.Trace.WriteLine("Error: " + ex, "Reporting");
                customReport = null;
                reportDetail = null;
                return false;
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Passing false avoids ending the response during the redirect.
            Response.Redirect("ReportList.aspx", false);
        }

        /// <summary>
        /// Polls the job started by BtnGetReportClick. While it is still in progress, nothing
        /// happens and the running timer ticks again. Once it finishes, the tick stores the result
        /// (or null) in Session and redirects to the viewer.
        /// </summary>
        protected void tmrGenerateCustom_Tick(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("waiting...", "Reporting");

            // Unboxing requires the Guid that BtnGetReportClick stored; a tick without it throws.
            var t = (Guid)ViewState["guid"];

            ReportStatus res = null;
            try
            {
                // Its return value is discarded; only GetStatus decides what happens next.
                RemotingHelper.GetReportManagerInstant().ConvertFromDate(DateTime.Now);
                res = RemotingHelper.GetReportManagerInstant().GetStatus(t);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex, "Reporting");
                // Failures are traced and then passed on, so the error surfaces on the request.
                throw ex;
            }
            
            // if it is finished
            if (res.Progress != PROGRESS.inProgress)
            {
                // On error, both Session entries for this Guid are cleared before the redirect.
                if (res.Progress == PROGRESS.Error) {
                    System.Diagnostics.Trace.WriteLine("Error: Generation FAILED! Check reporting logs.", "Reporting");

                    Session["GeneratedReport" + t] = null;
                    Session["ReportType" + t] = null;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Generation is Done", "Reporting");
                    
                    Report currentReport = null;
                    object reportResult = null;
                    
                    // Both branches read the base report that BtnGetReportClick stored in
                    // ViewState.
                    if (ViewState["CustomReportSettings"] != null)
                    {
                        currentReport = ViewState["ReportSettings"] as Report;
                    }
                    else
                    {
                        currentReport = ViewState["ReportSettings"] as Report;
                    }

                    // The report type goes into Session alongside the data for the viewer.
                    Type sType = currentReport.GetReportType(currentReport.ReportType);
                    reportResult = res.Report;
                    
                    // if fails because of datarow count...
                    if (reportResult == null || ((System.Data.DataSet)reportResult).Tables.Cast<System.Data.DataTable>().Sum(table => table.Rows.Count) == 0)
                    {
                        System.Diagnostics.Trace.WriteLine("ViewReport GetData is 0 or null", "Reporting");

                        Session["GeneratedReport" + t] = null;
                        Session["ReportType" + t] = null;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("ViewReport Row Count: " + ((System.Data.DataSet)reportResult).Tables.Cast<System.Data.DataTable>().Sum(table => table.Rows.Count), "Reporting");
                        
                        // Keys end in the job Guid, so several generations in one session do not
                        // overwrite each other's results.
                        Session["GeneratedReport" + t] = reportResult;
                        Session["ReportType" + t] = sType;
                    }
                }

                System.Diagnostics.Trace.WriteLine("Redirecting to report viewer", "Reporting");
                // The same Guid goes in the query string, naming the Session entries written
                // above; it is set even when they are null.
                Response.Redirect("viewreport.aspx?id=" + t, false);
            }
        }
    }
}
