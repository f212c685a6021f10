/*
 * Administrator digest tab that maps the admin fields of a SpamDigestObj to an enable checkbox,
 * frequency, day and hour lists and two content checkboxes. InitPage fills the controls from the
 * object, and SavePage copies them back into an object the caller supplies and returns it. The day
 * list's items depend on the selected frequency, so PopulateAdminDays runs in InitPage, on the
 * frequency list's change event and when the page handles an Ajax request. Page_Load registers
 * client script that toggles the options with the enable checkbox and blocks a digest with no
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
    public class SpamDigestAdmin : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDesc;
        protected CheckBox chkEnableAdminDigest;
        protected Label ltAdminOptions;
        protected Label lblAdminFrequency;
        protected Label lblAdminDay;
        protected Label lblAdminTime;
        protected DropDownList ddlAdminFrequency;
        protected DropDownList ddlAdminDay;
        protected DropDownList ddlAdminTime;
        protected Literal ltDigestContents;
        protected CheckBox chkTotalAdminCount;
        protected CheckBox chkTotalSpamPerFilter;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        protected RadAjaxManagerProxy radAjaxManagerProxyLogs;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Wraps the tab's content in header and footer markup carrying its localized title and
            // icon.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/SpamDigestAdmin_ascx.Title"), "~/Img/spam_digest_admin.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The markup must define items with values 1, 2 and 3; FindByValue returns null for a
            // missing value, and setting Text on it then throws.
            ddlAdminFrequency.Items.FindByValue("1").Text = StringsProvider1.GetString("daily");
            ddlAdminFrequency.Items.FindByValue("2").Text = StringsProvider1.GetString("weekly");
            ddlAdminFrequency.Items.FindByValue("3").Text = StringsProvider1.GetString("monthly");

            // ClientIDs are spliced into the script so it finds the rendered elements whatever
            // prefix their naming containers add. setAdminControls enables or disables every
            // option along with the enable checkbox, but leaves the day list alone when the
            // frequency is daily ('1'), so it keeps the disabled state PopulateAdminDays gave it.
            // checkAdminContents shows an alert and returns false when the digest is enabled but
            // neither content checkbox is ticked.
            string js = @"<script language=""javascript"" type=""text/javascript"">
   function setAdminControls()
   {
   	var chkEnableAdminDigest = document.getElementById(""" + chkEnableAdminDigest.ClientID + @""");
   	var ddlAdminFrequency = document.getElementById(""" + ddlAdminFrequency.ClientID + @""");
   	var ddlAdminDay = document.getElementById(""" + ddlAdminDay.ClientID + @""");
   	var ddlAdminTime = document.getElementById(""" + ddlAdminTime.ClientID + @""");
   	var chkTotalAdminCount = document.getElementById(""" + chkTotalAdminCount.ClientID + @""");
   	var chkTotalSpamPerFilter = document.getElementById(""" + chkTotalSpamPerFilter.ClientID + @""");
       var freq = ddlAdminFrequency.options[ddlAdminFrequency.selectedIndex].value; 
   	EnableDisableControl(ddlAdminFrequency, chkEnableAdminDigest.checked);
   	if (freq != '1') EnableDisableControl(ddlAdminDay, chkEnableAdminDigest.checked);
   	EnableDisableControl(ddlAdminTime, chkEnableAdminDigest.checked);
   	EnableDisableControl(chkTotalAdminCount, chkEnableAdminDigest.checked);
   	EnableDisableControl(chkTotalSpamPerFilter, chkEnableAdminDigest.checked);
   }
   function checkAdminContents()
   {
   	var chkEnableAdminDigest = document.getElementById(""" + chkEnableAdminDigest.ClientID + @""");
   	var chkTotalAdminCount = document.getElementById(""" + chkTotalAdminCount.ClientID + @""");
   	var chkTotalSpamPerFilter = document.getElementById(""" + chkTotalSpamPerFilter.ClientID + @""");
   	if (chkEnableAdminDigest.checked)
   	{ 
   	    if ((!chkTotalAdminCount.checked) && (!chkTotalSpamPerFilter.checked)) 
   	    { 
   	        alert('" + StringsProvider1.GetString("/SpamDigest_aspx.NoContentError") + @"'); 
   	        return false; 
           }
       }
   	return true; 
   }
</script>";

            // Registration is keyed by this type and name, and a repeat registration under the
            // same key is ignored.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SpamDigestAdmin", js);
        }

        /// <summary>
        /// The frequency is selected and the day list rebuilt before a day is chosen, because
        /// setting SelectedValue to a value that isn't among the list's current items throws.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SpamDigestObj spamDigestObj = (SpamDigestObj)obj;
            chkEnableAdminDigest.Checked = spamDigestObj.IsSendAdminDigest;
            ddlAdminFrequency.SelectedValue = ((int)spamDigestObj.FrequencyForAdmin).ToString();
            PopulateAdminDays();
            switch (spamDigestObj.FrequencyForAdmin)
            {
                case SpamDigestFrequency.daily:
                    // A daily list holds only the blank item whose value is "0".
                    ddlAdminDay.SelectedValue = "0";
                    break;
                case SpamDigestFrequency.weekly:
                    // For example, a WeekFrequencyForAdmin whose integer value is 3 gives "3",
                    // which selects the Wednesday item.
                    ddlAdminDay.SelectedValue = ((int)spamDigestObj.WeekFrequencyForAdmin).ToString();
                    break;
                case SpamDigestFrequency.monthly:
                    // Only values 1 to 28 match an item in the monthly list.
                    ddlAdminDay.SelectedValue = spamDigestObj.MonthFrequencyForAdmin.ToString();
                    break;
            }
            // The hour's string form must equal the value of one of the time list's items.
            ddlAdminTime.SelectedValue = spamDigestObj.HourFrequencyForAdmin.ToString();
            chkTotalAdminCount.Checked = spamDigestObj.IsIncludeEmailAndSpamCountToAdmin;
            chkTotalSpamPerFilter.Checked = spamDigestObj.IsIncludeSpamPerFilterToAdmin;
        }

        /// <summary>
        /// Writes the control values into the given object and returns that same reference. For a
        /// daily frequency the week and month fields keep whatever the object already holds.
        /// Int32.Parse throws FormatException if a selected value is not numeric.
        /// </summary>
        public override object SavePage(Object obj)
        {
            SpamDigestObj spamDigestObj = (SpamDigestObj)obj;
            spamDigestObj.IsSendAdminDigest = chkEnableAdminDigest.Checked;
            spamDigestObj.FrequencyForAdmin = (SpamDigestFrequency)Int32.Parse(ddlAdminFrequency.SelectedValue);
            switch (spamDigestObj.FrequencyForAdmin)
            {
                case SpamDigestFrequency.weekly:
                    spamDigestObj.WeekFrequencyForAdmin = (SpamDigestWeekFrequency)Int32.Parse(ddlAdminDay.SelectedValue);
                    break;
                case SpamDigestFrequency.monthly:
                    spamDigestObj.MonthFrequencyForAdmin = Int32.Parse(ddlAdminDay.SelectedValue);
                    break;
            }
            spamDigestObj.HourFrequencyForAdmin = Int32.Parse(ddlAdminTime.SelectedValue);
            spamDigestObj.IsIncludeEmailAndSpamCountToAdmin = chkTotalAdminCount.Checked;
            spamDigestObj.IsIncludeSpamPerFilterToAdmin = chkTotalSpamPerFilter.Checked;
            return obj;
        }

        #region Page Event Handler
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
        public void PopulateAdminDays()
        {
            string selectedFrequency = ddlAdminFrequency.SelectedValue;
            switch (selectedFrequency)
            {
                case "1": ddlAdminDay.Enabled = false;
                          ddlAdminDay.Items.Clear();
                          ddlAdminDay.Items.Add(new ListItem(string.Empty, "0"));
                          break;

                case "2": ddlAdminDay.Enabled = true;
                          ddlAdminDay.Items.Clear();
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("monday"), "1"));
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("tuesday"), "2"));
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("wednesday"), "3"));
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("thursday"), "4"));
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("friday"), "5"));
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("saturday"), "6"));
                          ddlAdminDay.Items.Add(new ListItem(StringsProvider1.GetString("sunday"), "7"));
                          break;

                case "3": ddlAdminDay.Enabled = true;
                          ddlAdminDay.Items.Clear();
                          for (int i = 1; i < 29; i++)
                          {
                              ddlAdminDay.Items.Add(new ListItem(i.ToString(), i.ToString()));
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
        protected void ddlAdminFrequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateAdminDays();
        }
        #endregion
    }
}
