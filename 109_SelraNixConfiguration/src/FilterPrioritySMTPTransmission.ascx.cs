/*
 * Builds the markup for a tab that splits message filters into those that can switch between
 * SMTP-transmission and full-email scanning and those fixed at message level. InitPage takes a
 * FilterPriorityObj and joins its Filters to DefaultFilters by Id so it can order them by
 * SMTPPriority. Each switchable filter becomes a table row in ltrFullOrSMTP, and the names of
 * fixed message-level filters are gathered into one sentence in ltrSMTPOnly. A license check
 * decides whether each Switch button calls the client-side SwitchEngine. Page_Load fills the
 * header and footer containers separately from InitPage.
 */
using MEC.Configuration.Base;
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    /// <summary>
    /// This user control handles the grouping of full scanning and SMTP engines
    /// </summary>
    public class FilterPrioritySMTPTransmission : TabPage
    {
        /// <summary>
        /// Receives the header markup in Page_Load; SuffixContainer receives the matching footer.
        /// </summary>
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblSMTPTransHeader;
        protected System.Web.UI.WebControls.Label lblFiltersTitle;
        protected System.Web.UI.WebControls.Literal ltrFullOrSMTP;
        protected System.Web.UI.WebControls.Literal ltrSMTPOnly;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The header is built from the localized title and the tab icon path.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:Header"), "~/Img/filter_priority_smtp.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        /// <summary>
        /// This function initializes the groups of filters that use
        /// the same engine. The filters that use full email processing and
        /// the filters use SMTP milter
        /// </summary>
        /// <param name="tabId">tab ID</param>
        /// <param name="obj">User Control contents</param>
        /// <param name="postback">postback</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            // The cast throws if obj is another type. The deferred join keeps only filters that
            // have a default entry with the same Id, and repeats a filter once for each matching
            // default entry.
            FilterPriorityObj priorityObj = (FilterPriorityObj)obj;
            StringBuilder rowStringBuilder = new StringBuilder();
            // Every row appended below sits inside this single table, which stays empty when no
            // filter is switchable.
            rowStringBuilder.Append("<table style='width:100%'>");

            //Filter on filter level, ordered by SMTP priority
            var filteredFilterObjs = from filter in priorityObj.Filters
                                     join defaultFilter in priorityObj.DefaultFilters on filter.Id equals defaultFilter.Id
                                     where filter.IsMultipleFilterLevels || (!filter.IsMultipleFilterLevels && filter.FilterLevel == FilterLevelType.Message)
                                     orderby defaultFilter.SMTPPriority
                                     select filter;

            // Counts the fixed message-level filters. The count chooses the separator for each
            // name and which summary string is shown at the end.
            int singleSMTPONLY = 0;
            var smtpOnlyNames = new StringBuilder();
            // Increments for every filtered element, including fixed ones that produce no row. For
            // example, a switchable A, a fixed B and a switchable C give buttons btnSwitch0 and
            // btnSwitch2.
            int rowId = 0;
            bool isAntiSpam = true;
            string sReturn = string.Empty;
            // The check's result decides whether the Switch buttons get a click handler.
            if (!MasterClass.GetPageLicenseInfo(ref sReturn, FeatureType.AntiSpamOnly, StringsProvider1))
            {
                //Not a Spam only license, disable the Switch button
                isAntiSpam = false;
            }
            //Generate UI
            foreach (FilterObj element in filteredFilterObjs)
            {
                // A switchable filter gets a name, a status span whose id carries the filter Id, a
                // Switch button and a blank spacer row.
                if (element.IsMultipleFilterLevels)
                {
                    rowStringBuilder.Append(" <tr>");
                    rowStringBuilder.Append("     <td>");
                    rowStringBuilder.Append(string.Format("         <b>{0}</b><br/>", StringsProvider1.GetString("/FilterPriorityGeneral_ascx.FilterName" + element.Id)));
                    // Message level shows the SMTP status text, and any other level shows the
                    // full-email status text.
                    if (element.FilterLevel == FilterLevelType.Message)
                    {
                        rowStringBuilder.Append(string.Format("         <span id='lblStatus{1}'>{0}</span>", StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringSMTP"), element.Id));
                    }
                    else
                    {
                        rowStringBuilder.Append(string.Format("         <span id='lblStatus{1}'>{0}</span>", StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringFullEmail"), element.Id));
                    }
                    rowStringBuilder.Append("     </td>");
                    rowStringBuilder.Append("     <td style='width:102px'>");
                    if (!isAntiSpam)
                    {
                        // This button has no onClick, so clicking it does not call SwitchEngine.
                        rowStringBuilder.Append(string.Format("         <input id='btnSwitch{0}' type='button' runat='server' class='control_button' style='width:150px' value='{1}' />", rowId, StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:Switch")));
                    }
                    else
                    {
                        // SwitchEngine is passed the filter Id, while the button's own id uses
                        // rowId.
                        rowStringBuilder.Append(
                            string.Format("         <input id='btnSwitch{0}' type='button' runat='server' onClick='SwitchEngine({1});' class='control_button' style='width:150px' value='{2}' />", rowId,
                                          element.Id, StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:Switch")));
                    }
                    rowStringBuilder.Append("     </td>");
                    rowStringBuilder.Append(" </tr>");
                    rowStringBuilder.Append(" <tr>");
                    rowStringBuilder.Append("     <td colspan='2'>");
                    rowStringBuilder.Append("         &nbsp;");
                    rowStringBuilder.Append("     </td>");
                    rowStringBuilder.Append(" </tr>");
                }

                // This excludes the switchable case above, so a fixed filter appears only in the
                // summary sentence and never as a row.
                if (!element.IsMultipleFilterLevels && element.FilterLevel == FilterLevelType.Message)
                {
                    // Only the first name is written without a leading comma, giving "<b>X</b>,
                    // <b>Y</b>" for two names.
                    if (singleSMTPONLY == 0)
                    {
                        smtpOnlyNames.AppendFormat("<b>{0}</b>", StringsProvider1.GetString("/FilterPriorityGeneral_ascx.FilterName" + element.Id));
                    }
                    else
                    {
                        smtpOnlyNames.AppendFormat(", <b>{0}</b>", StringsProvider1.GetString("/FilterPriorityGeneral_ascx.FilterName" + element.Id));
                    }
                    singleSMTPONLY++;
                }

                rowId++;
            }

            rowStringBuilder.Append("</table>");

            // This is written even when no row was produced.
            ltrFullOrSMTP.Text = rowStringBuilder.ToString();

            // With no fixed filters, ltrSMTPOnly is not assigned. Either localized format receives
            // the bold name list as its {0}.
            if (singleSMTPONLY > 1)
            {
                ltrSMTPOnly.Text = string.Format(StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx.MulitpleSMTPONLY"), smtpOnlyNames.ToString());
            }
            else if (singleSMTPONLY == 1)
            {
                ltrSMTPOnly.Text = string.Format(StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx.SingleSMTPONLY"), smtpOnlyNames.ToString());
            }
        }

        /// <summary>
        /// BeginInit and EndInit are run on the strings provider before the base OnInit.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            base.OnInit(e);
        }
    }
}
