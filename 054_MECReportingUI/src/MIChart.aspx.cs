/*
 * Runs a mail-insights report for a set of addresses through a remote report manager, then shows a
 * chart, summary figures and a per-contact grid. A report starts on first load for the signed-in
 * user, or from btnGenerate_Click for a picked user. Either path stores a new GUID in
 * Session["mi_guid"], submits the report and enables tmrGeneration. When a tick finds the report
 * finished, it stores the report and enables tmrContactsTable. That timer waits for a
 * domain-to-color map in Session["MIResult"], then binds the colored grid.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MEC.Reporting.Base;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using System.Drawing;
using MEC.Sid;


namespace MEC.Reporting.UI
{
    public partial class MIChart : Page
    {
        #region Init/Load

        /// <summary>
        /// The provider gets its BeginInit/EndInit pair here, before Page_Load and the event
        /// handlers call GetString on it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }

        /// <summary>
        /// First-load setup happens only when the request is not a postback. The
        /// centralized-reporting notice at the end is rebuilt on every request, timer ticks
        /// included.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!IsPostBack)
            {
                PrefixContainerCommunication.Text = MasterClass.getTopContainerHeader(
                    Page, StringsProvider1.GetString("/MIChart_aspx.Title"),
                    "~/Img/mi_communication_flow.gif");
                SuffixContainerCommunication.Text = MasterClass.getLowContainer();
                RadTab miTab = TabStrip.FindTabByValue("MIChart");
                RadTab ttTab = TabStrip.FindTabByValue("UserTraffic");
                RadTab lfTab = TabStrip.FindTabByValue("LargeEmails");
                RadTab dlTab = TabStrip.FindTabByValue("DataLeakage");
                RadTab mnTab = TabStrip.FindTabByValue("More");
                miTab.Text = StringsProvider1.GetString("/MIChart_aspx.Tab");
                ttTab.Text = StringsProvider1.GetString("/MIChart_aspx.TabTraffic");
                lfTab.Text = StringsProvider1.GetString("/MIChart_aspx.TabLargeEmails");
                dlTab.Text = StringsProvider1.GetString("/MIChart_aspx.TabLeakage");
                mnTab.Text = StringsProvider1.GetString("/MIChart_aspx.TabMore");

                // The stats table stays hidden until tmrContactsTable_Tick has bound the grid.
                tblMIStats.Visible = false;
                bool hideAdmin = false;
                // A "personal" query value hides the admin section whatever the user's roles.
                // Otherwise only members of FullConfigAdmin or ReportingAdmin see it.
                if (Request.QueryString["personal"] != null)
                {
                    hideAdmin = true;
                }
                else if (!Context.User.IsInRole("FullConfigAdmin") && !Context.User.IsInRole("ReportingAdmin"))
                {
                    hideAdmin = true;
                }
                if (hideAdmin == true)
                    divAdmin.Visible = false;

                // Application["UsingCassini"] must hold a bool, because unboxing a missing entry
                // throws. When it is true, no report is submitted on first load.
                if (!((bool)Application["UsingCassini"]))
                {
                    #region Getting emails
                    string sId = GetSId.GetSID(Context.User.Identity.Name);
                    System.Diagnostics.Trace.WriteLine("ConnectivityChart::User's SID: " + sId, "Reporting");

                    List<string> emails = GetSId.GetUserEmailsBySid(sId);
                    string domain = GetSId.GetDomain(sId);

                    // A null list from the lookup becomes empty and ends in the no-emails branch
                    // below.
                    if (emails == null)
                        emails = new List<string>();

                    // Keeps only entries that have '@' after the first character, so "bob" and
                    // "@corp.com" are dropped.
                    emails = (from emailFormat in emails where emailFormat.IndexOf('@') > 0 select emailFormat).ToList();

                    var emailsWithDomain = from email in emails where (email.Substring(email.IndexOf('@')).ToLowerInvariant() == domain.ToLowerInvariant()) select email;

                    if (emailsWithDomain.Count() > 0)
                    {
                        //present first the email with the same domain as the AD configured one
                        var firstEmail = emailsWithDomain.First();
                        emails.Remove(firstEmail);
                        emails.Insert(0, firstEmail);
                    }

                    // Case-insensitive Distinct keeps the first of each group in its order, so the
                    // address moved to the front stays first.
                    emails = emails.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

                    System.Diagnostics.Trace.WriteLine("ConnectivityChart::User's email count: " + emails.Count, "Reporting");

                    // With no addresses, nothing is submitted and tmrGeneration stays off until
                    // btnGenerate_Click submits a report.
                    if (emails.Count > 0)
                    {
                        imgChartLoader.Visible = true;
                        // The GUID is set before the timer is enabled because every
                        // tmrGeneration_Tick polls by it.
                        Session["MIEmails"] = emails;
                        Guid reportID = Guid.NewGuid();
                        Session["mi_guid"] = reportID;
                        RemotingHelper.GetReportManagerInstant().SubmitMailInsightsReport(reportID, emails);
                        tmrGeneration.Enabled = true;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("ConnectivityChart::No emails found", "Reporting");
                    }
                    #endregion
                }
            }

            // The notice shows only when reporting is connected to a hub and the remote connection
            // is alive. HostURL is both the link target and its visible text, and the link fills
            // the localized message's format argument.
            CentralizationObj obj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
            if (obj.ReportingSettings.Status == CentralizationStatus.Connected_To_Hub && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
            {
                string link = string.Format("<a href='{0}/pages/default.aspx?page=ReportSite/MIChart.aspx' target='_blank' style='color:black'>{0}</a>", obj.ReportingSettings.HostURL);

                expiry_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("/UserCommunicationReport_aspx.CentralizedReportingMessage"), link) + MasterClass.GetBubbleEnd() + "<br/>";
                expiry_label.Visible = true;
            }
        }
        #endregion

        #region Controls' events

        /// <summary>
        /// The new GUID goes to Session first, so later generation ticks poll this ID even if
        /// submission fails. txtUserID is resolved to one address, and with Active Directory every
        /// address of its SID is added. A lookup failure throws the "NOT_FOUND" marker and shows
        /// NoEmail. Any other exception is traced and shows ChartError.
        /// </summary>
        protected void btnGenerate_Click(object sender, EventArgs e)
        {
            Guid reportID = Guid.NewGuid();
            Session["mi_guid"] = reportID;

            lblGenerateError.Text = string.Empty;
            grdChartTable.Visible = imgChart.Visible = tblMIStats.Visible = false;
            imgChartLoader.Visible = true;

            System.Diagnostics.Trace.WriteLine("ConnectivityChart::Finding Emails...", "Reporting");
            System.Diagnostics.Trace.WriteLine("ConnectivityChart::User id: " + txtUserID.Value, "Reporting");
            try
            {
                // A null, empty or blank user ID, a null or blank resolved address, and an address
                // that fails IsEmailValid all end in the same marker.
                if (string.IsNullOrWhiteSpace(txtUserID.Value))
                {
                    throw new Exception("NOT_FOUND");
                }

                string email = MasterClass.GetRemotingHelperInstance().GetEmailFromUserId(txtUserID.Value);
                System.Diagnostics.Trace.WriteLine("ConnectivityChart::User's email: " + email, "Reporting");

                if (email != null)
                {

                    if (!string.IsNullOrWhiteSpace(email))
                    {
                        if (MasterClass.IsEmailValid(email, false))
                        {
                            List<string> emails = null;

                            if (MasterClass.GetRemotingHelperInstance().GetUserManagementObject().UsingActiveDirectory)
                            {
                                string sid = GetSId.GetSIDFromEmail(email);
                                System.Diagnostics.Trace.WriteLine("ConnectivityChart::User's SID: " + sid, "Reporting");
                                emails = GetSId.GetUserEmailsBySid(sid);
                            }

                            if (emails == null)
                                emails = new List<string>();

                            // SID results keep their order. The resolved address comes last unless
                            // the SID lookup already returned it, and it appears once either way.
                            // Unlike Page_Load, no address is moved to the front.
                            emails.Add(email);
                            emails = emails.Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
                            emails = (from emailFormat in emails where emailFormat.IndexOf('@') > 0 select emailFormat).ToList();

                            System.Diagnostics.Trace.WriteLine("ConnectivityChart::User's email count: " + emails.Count, "Reporting");

                            Session["MIEmails"] = emails;
                            RemotingHelper.GetReportManagerInstant().SubmitMailInsightsReport(reportID, emails);
                            tmrGeneration.Enabled = true;
                            System.Diagnostics.Trace.WriteLine("ConnectivityChart::Finding Emails... ok", "Reporting");
                        }
                        else
                        {
                            throw new Exception("NOT_FOUND");
                        }
                    }
                    else
                    {
                        throw new Exception("NOT_FOUND");
                    }
                }
                else
                {
                    throw new Exception("NOT_FOUND");
                }
            }
            catch (Exception ex)
            {
                // The message text tells the marker apart from real failures. Either way the
                // loader is hidden. A failure at or before submission leaves tmrGeneration not
                // enabled by this request.
                if (ex.Message == "NOT_FOUND")
                {
                    lblGenerateError.Text = StringsProvider1.GetString("/MIChart_aspx.NoEmail");
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Error: ConnectivityChart::Error generating Report: " + ex, "Reporting");
                    lblGenerateError.Text = StringsProvider1.GetString("/MIChart_aspx.ChartError");
                }

                imgChartLoader.Visible = false;
            }

        }

        /// <summary>
        /// While the report waits in the queue, nothing changes and the timer keeps firing. FAILED
        /// shows ChartError and stops the timer. Any other progress value is handled as finished
        /// and the report is rendered. Every exception is traced and swallowed, leaving both timers
        /// as they were.
        /// </summary>
        protected void tmrGeneration_Tick(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("ConnectivityChart::Generation tick", "Reporting");
            try
            {
                // If the session no longer holds "mi_guid", this unboxing throws, the outer catch
                // traces it, and the timer keeps firing.
                Guid reportID = (Guid)Session["mi_guid"];
                MailInsightReport retrievedRerport = new MailInsightReport();
                ReportStatus retrievedReportStatus = null;
                try
                {
                    retrievedReportStatus = RemotingHelper.GetReportManagerInstant().GetStatus(reportID);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: "+ ex, "Reporting");
                    throw ex;
                }

                if (retrievedReportStatus.Progress != PROGRESS.WAITING_IN_QUEUE)
                {
                    if (retrievedReportStatus.Progress == PROGRESS.FAILED)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: Generation FAILED! Check reporting logs.", "Reporting");
                        lblGenerateError.Text = StringsProvider1.GetString("/MIChart_aspx.ChartError");
                        imgChartLoader.Visible = false;
                        tmrGeneration.Enabled = false;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Generation is Done", "Reporting");
                        // The status must carry a MailInsightReport in Report; any other type
                        // makes this cast throw into the outer catch.
                        retrievedRerport = (MailInsightReport)retrievedReportStatus.Report;

                        // The report is kept in Session under "MIReport" and in view state.
                        // tmrContactsTable_Tick reads the view-state copy on a later postback.
                        Session["MIReport"] = retrievedRerport;
                        SaveReportInViewState(retrievedRerport);
                        // The file-time value makes each chart URL distinct, so the browser asks
                        // for a fresh image instead of reusing a cached one.
                        imgChart.Src = "ConnectivityChart.ashx?ID=" + DateTime.Now.ToFileTime();
                        // Hands off from this timer to the contacts timer; the loader stays
                        // visible until the grid is bound.
                        tmrContactsTable.Enabled = true;
                        tmrGeneration.Enabled = false;
                        lblTotalContacts.Text = retrievedRerport.ContactsCount.ToString();
                        // Each percentage is the only format argument to the localized
                        // PercentageContacts template.
                        lblTotalContactsPercentage.Text = string.Format(StringsProvider1.GetString("/MIChart_aspx.PercentageContacts"),
                            retrievedRerport.ContactsCountPercentage);
                        lblTotalInternal.Text = retrievedRerport.InternalCount.ToString();
                        lblTotalInternalPercentage.Text = string.Format(StringsProvider1.GetString("/MIChart_aspx.PercentageContacts"),
                            retrievedRerport.InternalCountPercentage);
                        lblTopInternal.Text = Server.HtmlEncode(retrievedRerport.TopInternalContact);
                        lblTopInternalCount.Text = retrievedRerport.TopInternalCount.ToString();
                        lblTotalExternal.Text = retrievedRerport.ExternalCount.ToString();
                        lblTotalExternalPercentage.Text = string.Format(StringsProvider1.GetString("/MIChart_aspx.PercentageContacts"),
                            retrievedRerport.ExternalCountPercentage);
                        lblTopExternal.Text = Server.HtmlEncode(retrievedRerport.TopExternalContact);
                        lblTopExternalCount.Text = retrievedRerport.TopExternalCount.ToString();
                        imgChart.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: "+ex, "Reporting");
            }
            System.Diagnostics.Trace.WriteLine("ConnectivityChart::Generation tick...ok", "Reporting");
        }

        /// <summary>
        /// Does nothing until Session["MIResult"] holds a string dictionary. It then moves that map
        /// to view state, removing the session copy so each map is used once. It binds the grid to
        /// the stored report's contacts, stops itself and shows the grid and stats.
        /// </summary>
        protected void tmrContactsTable_Tick(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("ConnectivityChart::Table tick", "Reporting");            
            if (Session["MIResult"] != null)
            {
                System.Diagnostics.Trace.WriteLine("ConnectivityChart::Not null", "Reporting");

                var result = (IDictionary<string,string>)Session["MIResult"];
                Session.Remove("MIResult");
                
                SaveMIResultInViewState(result);

                // Needs the report saved to view state by an earlier generation tick. Otherwise
                // LoadReportFromViewState returns null and reading Contacts throws.
                grdChartTable.DataSource = LoadReportFromViewState().Contacts;
                grdChartTable.DataBind();
                tmrContactsTable.Enabled = false;
                imgChartLoader.Visible = false;
                grdChartTable.Visible = true;
                tblMIStats.Visible = true;
                System.Diagnostics.Trace.WriteLine("ConnectivityChart::Not null...ok", "Reporting");
            }
            System.Diagnostics.Trace.WriteLine("ConnectivityChart::Table tick...ok", "Reporting");
        }

        /// <summary>
        /// Sets header texts by column position 0 to 4, so the grid needs at least five columns in
        /// that order. ItemDataBound sets the same texts by column name.
        /// </summary>
        protected void grdChartTable_DataBound(object sender, EventArgs e)
        {
            grdChartTable.MasterTableView.Columns[0].HeaderText = StringsProvider1.GetString("/MIChart_aspx.grdChartTableEmailColumn");
            grdChartTable.MasterTableView.Columns[1].HeaderText = StringsProvider1.GetString("/MIChart_aspx.grdChartTableSentEmailsCountColumn");
            grdChartTable.MasterTableView.Columns[2].HeaderText = StringsProvider1.GetString("/MIChart_aspx.grdChartTableReceivedEmailsCountColumn");
            grdChartTable.MasterTableView.Columns[3].HeaderText = StringsProvider1.GetString("/MIChart_aspx.grdChartTableTotalEmailsCountColumn");
            grdChartTable.MasterTableView.Columns[4].HeaderText = StringsProvider1.GetString("/MIChart_aspx.grdChartTableLastCommunicatedColumn");
        }

        protected void grdChartTable_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // The exact type comparison sends only GridHeaderItem itself to the header branch.
            // Other items that are not GridDataItem fail the as-cast and are skipped.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int index = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    var user = (MailInsightReportContact)item.DataItem;
                    string email = item["Email"].Text;

                    if (email.Contains('@'))
                    {
                        string[] parts = email.Split('@');
                        string domain = parts[1];

                        var miResult = LoadMIFromViewState();
                        string color = miResult[domain];

                        item["Email"].ForeColor = ColorTranslator.FromHtml(color);
                    }

                }
            }
            else
            {
                GridHeaderItem headerItem = (GridHeaderItem)e.Item;
                headerItem["Email"].Text = StringsProvider1.GetString("/MIChart_aspx.grdChartTableEmailColumn"); 
                headerItem["SentEmailsCount"].Text = StringsProvider1.GetString("/MIChart_aspx.grdChartTableSentEmailsCountColumn");
                headerItem["ReceivedEmailsCount"].Text = StringsProvider1.GetString("/MIChart_aspx.grdChartTableReceivedEmailsCountColumn");
                headerItem["TotalEmailsCount"].Text = StringsProvider1.GetString("/MIChart_aspx.grdChartTableTotalEmailsCountColumn");
                headerItem["LastCommunicated"].Text = StringsProvider1.GetString("/MIChart_aspx.grdChartTableLastCommunicatedColumn");
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// View-state values must be serializable for the page to save them. These entries carry
        /// the report and the color map across this page's postbacks.
        /// </summary>
        private void SaveReportInViewState(MailInsightReport report)
        {
            ViewState["Report"] = report;
        }

        private MailInsightReport LoadReportFromViewState()
        {
            if (ViewState["Report"] != null)
            {
                return (MailInsightReport)ViewState["Report"];
            }
            return null;
        }

        private void SaveMIResultInViewState(IDictionary<string, string> result)
        {
            ViewState["MIResult"] = result;
        }


        /// <summary>
        /// Returns null when no map was saved, so ItemDataBound needs tmrContactsTable_Tick to have
        /// stored one first.
        /// </summary>
        private IDictionary<string, string> LoadMIFromViewState()
        {
            if (ViewState["MIResult"] != null)
            {
                return (IDictionary<string, string>)ViewState["MIResult"];
            }
            return null;
        }        
        #endregion
    }
}
