/*
 * Recipient digest tab that maps the recipient fields of a SpamDigestObj to an enable checkbox,
 * frequency, day and hour lists and three content checkboxes, one of them for the list of blocked
 * spam. InitPage fills the controls from the object, and SavePage copies them back into an object
 * the caller supplies and returns it. The day list's items depend on the selected frequency, so
 * PopulateRecipDays runs in InitPage, on the frequency list's change event and when the page
 * handles an Ajax request. Page_Load registers client script that toggles the options with the
 * enable checkbox, passes that state on through setListControls, and blocks a digest with no
 * contents selected.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using MEC.Configuration.Base;

using MailEssentials;
using System.ComponentModel;
using MailEssentials.StringsProvider;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class SpamDigestRecip : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDesc;
        protected CheckBox chkEnableRecipDigest;
        protected Label ltRecipOptions;
        protected Label lblRecipFrequency;
        protected Label lblRecipDay;
        protected Label lblRecipTime;
        protected DropDownList ddlRecipFrequency;
        protected DropDownList ddlRecipDay;
        protected DropDownList ddlRecipTime;
        protected Literal ltDigestContents;
        protected CheckBox chkTotalRecipCount;
        protected CheckBox chkTotalSpamPerFilter;
        protected CheckBox chkBlockedSpamList;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        protected RadAjaxManagerProxy radAjaxManagerProxyLogsForRecip;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Wraps the tab's content in header and footer markup carrying its localized title and
            // icon.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/SpamDigestRecip_ascx.Title"), "~/Img/spam_digest_recip.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The markup must define items with values 1, 2 and 3; FindByValue returns null for a
            // missing value, and setting Text on it then throws.
            ddlRecipFrequency.Items.FindByValue("1").Text = StringsProvider1.GetString("daily");
            ddlRecipFrequency.Items.FindByValue("2").Text = StringsProvider1.GetString("weekly");
            ddlRecipFrequency.Items.FindByValue("3").Text = StringsProvider1.GetString("monthly");

            // ClientIDs are spliced into the script so it finds the rendered elements whatever
            // prefix their naming containers add. setRecipControls enables or disables every
            // option along with the enable checkbox, but skips the day list for a daily frequency
            // ('1') so it stays disabled, then calls setListControls with the same checked state.
            // checkRecipContents shows an alert and returns false when the digest is enabled but
            // none of the three content checkboxes is ticked.
            string js = @"<script language=""javascript"" type=""text/javascript"">
   function setRecipControls()
   {
   	var chkEnableRecipDigest = document.getElementById(""" + chkEnableRecipDigest.ClientID + @""");
   	var ddlRecipFrequency = document.getElementById(""" + ddlRecipFrequency.ClientID + @""");
   	var ddlRecipDay = document.getElementById(""" + ddlRecipDay.ClientID + @""");
   	var ddlRecipTime = document.getElementById(""" + ddlRecipTime.ClientID + @""");
   	var chkTotalRecipCount = document.getElementById(""" + chkTotalRecipCount.ClientID + @""");
   	var chkTotalSpamPerFilter = document.getElementById(""" + chkTotalSpamPerFilter.ClientID + @""");
   	var chkBlockedSpamList = document.getElementById(""" + chkBlockedSpamList.ClientID + @""");
       var freq = ddlRecipFrequency.options[ddlRecipFrequency.selectedIndex].value; 
   	EnableDisableControl(ddlRecipFrequency, chkEnableRecipDigest.checked);
   	if (freq != '1') EnableDisableControl(ddlRecipDay, chkEnableRecipDigest.checked);
   	EnableDisableControl(ddlRecipTime, chkEnableRecipDigest.checked);
   	EnableDisableControl(chkTotalRecipCount, chkEnableRecipDigest.checked);
   	EnableDisableControl(chkTotalSpamPerFilter, chkEnableRecipDigest.checked);
   	EnableDisableControl(chkBlockedSpamList, chkEnableRecipDigest.checked);
   	setListControls(chkEnableRecipDigest.checked);
   }
   function checkRecipContents()
   {
   	var chkEnableRecipDigest = document.getElementById(""" + chkEnableRecipDigest.ClientID + @""");
   	var chkTotalRecipCount = document.getElementById(""" + chkTotalRecipCount.ClientID + @""");
   	var chkTotalSpamPerFilter = document.getElementById(""" + chkTotalSpamPerFilter.ClientID + @""");
   	var chkBlockedSpamList = document.getElementById(""" + chkBlockedSpamList.ClientID + @""");
   	if (chkEnableRecipDigest.checked)
   	{ 
   	    if ((!chkTotalRecipCount.checked) && (!chkTotalSpamPerFilter.checked) && (!chkBlockedSpamList.checked)) 
   	    { 
   	        alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/SpamDigest_aspx.NoContentError")) + @"'); 
   	        return false; 
           }
       }
   	return true; 
   }
</script>";

            // Uses its own key, so this block and the administrator tab's block are both emitted,
            // while a repeat registration under this key is ignored.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SpamDigestRecip", js);
        }

        /// <summary>
        /// The frequency is selected and the day list rebuilt before a day is chosen, because
        /// setting SelectedValue to a value that isn't among the list's current items throws.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SpamDigestObj spamDigestObj = (SpamDigestObj)obj;
            chkEnableRecipDigest.Checked = spamDigestObj.IsSendRecipientDigest;
            ddlRecipFrequency.SelectedValue = ((int)spamDigestObj.FrequencyForRecipient).ToString();
            PopulateRecipDays();
            switch (spamDigestObj.FrequencyForRecipient)
            {
                case SpamDigestFrequency.daily:
                    // A daily list holds only the blank item whose value is "0".
                    ddlRecipDay.SelectedValue = "0";
                    break;
                case SpamDigestFrequency.weekly:
                    // For example, a WeekFrequencyForRecipient whose integer value is 7 gives "7",
                    // which selects the Sunday item.
                    ddlRecipDay.SelectedValue = ((int)spamDigestObj.WeekFrequencyForRecipient).ToString();
                    break;
                case SpamDigestFrequency.monthly:
                    // Only values 1 to 28 match an item in the monthly list.
                    ddlRecipDay.SelectedValue = spamDigestObj.MonthFrequencyForRecipient.ToString();
                    break;
            }
            // The hour's string form must equal the value of one of the time list's items.
            ddlRecipTime.SelectedValue = spamDigestObj.HourFrequencyForRecipient.ToString();
            chkTotalRecipCount.Checked = spamDigestObj.IsIncludeEmailAndSpamCountToRecipient;
            chkTotalSpamPerFilter.Checked = spamDigestObj.IsIncludeSpamPerFilterToRecipient;
            chkBlockedSpamList.Checked = spamDigestObj.IsIncludeBlockedSpamListToRecipient;
        }

        /// <summary>
        /// Writes the control values into the given object and returns that same reference. For a
        /// daily frequency the week and month fields keep whatever the object already holds.
        /// Int32.Parse throws FormatException if a selected value is not numeric.
        /// </summary>
        public override object SavePage(Object obj)
        {
            SpamDigestObj spamDigestObj = (SpamDigestObj)obj;
            spamDigestObj.IsSendRecipientDigest = chkEnableRecipDigest.Checked;
            spamDigestObj.FrequencyForRecipient = (SpamDigestFrequency)Int32.Parse(ddlRecipFrequency.SelectedValue);
            switch (spamDigestObj.FrequencyForRecipient)
            {
                case SpamDigestFrequency.weekly:
                    spamDigestObj.WeekFrequencyForRecipient = (SpamDigestWeekFrequency)Int32.Parse(ddlRecipDay.SelectedValue);
                    break;
                case SpamDigestFrequency.monthly:
                    spamDigestObj.MonthFrequencyForRecipient = Int32.Parse(ddlRecipDay.SelectedValue);
                    break;
            }
            spamDigestObj.HourFrequencyForRecipient = Int32.Parse(ddlRecipTime.SelectedValue);
            spamDigestObj.IsIncludeEmailAndSpamCountToRecipient = chkTotalRecipCount.Checked;
            spamDigestObj.IsIncludeSpamPerFilterToRecipient = chkTotalSpamPerFilter.Checked;
            spamDigestObj.IsIncludeBlockedSpamListToRecipient = chkBlockedSpamList.Checked;

            return obj;
        }

        #region Event Handlers
        /// <summary>
        /// Initializes the strings provider before base Init processing, ahead of Page_Load, which
        /// reads the title, the frequency texts and the alert text from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the day list from the frequency value currently selected, and clearing the
        /// items drops any earlier day selection. Daily gives one disabled blank item with value
        /// "0", weekly gives Monday to Sunday as "1" to "7", and monthly gives "1" to "28" because
        /// the loop stops before 29. Any other value leaves the list unchanged.
        /// </summary>
        public void PopulateRecipDays()
        {
            string selectedFrequency = ddlRecipFrequency.SelectedValue;
            switch (selectedFrequency)
            {
                case "1": ddlRecipDay.Enabled = false;
                    ddlRecipDay.Items.Clear();
                    ddlRecipDay.Items.Add(new ListItem(string.Empty, "0"));
                    break;

                case "2": ddlRecipDay.Enabled = true;
                    ddlRecipDay.Items.Clear();
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("monday"), "1"));
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("tuesday"), "2"));
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("wednesday"), "3"));
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("thursday"), "4"));
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("friday"), "5"));
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("saturday"), "6"));
                    ddlRecipDay.Items.Add(new ListItem(StringsProvider1.GetString("sunday"), "7"));
                    break;

                case "3": ddlRecipDay.Enabled = true;
                    ddlRecipDay.Items.Clear();
                    for (int i = 1; i < 29; i++)
                    {
                        ddlRecipDay.Items.Add(new ListItem(i.ToString(), i.ToString()));
                    }
                    break;
            }
        }
        #endregion

        #region Events Handlers
        /// <summary>
        /// Keeps the day list in step with a frequency change made on postback, so that SavePage
        /// parses a day of the matching kind.
        /// </summary>
        protected void ddlRecipFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateRecipDays();
        }
        #endregion
    }
}
