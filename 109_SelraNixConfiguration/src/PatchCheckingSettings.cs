/*
 * Frames the patch schedule settings tab with a localized header and footer. On every load it also
 * replaces the day names in its three day-of-week dropdowns with localized text. The weekly,
 * first-day and last-day lists share the item values "0" to "6".
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MailEssentials.StringsProvider;


namespace SelraNix.Configuration
{
    public class PatchCheckingSettings : System.Web.UI.UserControl
    {
        protected Label PrefixContainer;
        protected Label lblSettings;
        protected RadioButton rdbManual;
        protected RadioButton rdbAutomatic;
        protected RadioButton rdbDaily;
        protected DropDownList ddlDailyTime;
        protected RadioButton rdbWeekly;
        protected DropDownList ddlWeeklyDay;
        protected Label lblWeekAt;
        protected DropDownList ddlWeeklyTime;
        protected RadioButton rdbFirstDay;
        protected DropDownList ddlFirstDay;
        protected Label lblFirstAt;
        protected DropDownList ddlFirstTime;
        protected RadioButton rdbLastDay;
        protected DropDownList ddlLastDay;
        protected Label lblLastAt;
        protected DropDownList ddlLastTime;
        protected Label lblNoteTitle;
        protected Label lblNote;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The title key used here is lblTitle, unlike the Title key used by the patch list
            // tab.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/PatchCheckingSettings_ascx.lblTitle"), "~/Img/update_settings.gif");
            
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            //Set Text for drop down lists for FirstDay and LastDay.

            var item = ddlLastDay.Items.FindByValue("0");
            string day;
            ddlWeeklyDay.Items.FindByValue("0").Text = ddlFirstDay.Items.FindByValue("0").Text = day = StringsProvider1.GetString("sunday") ;
            item.Text = day;
            
             item = ddlLastDay.Items.FindByValue("1");
            ddlWeeklyDay.Items.FindByValue("1").Text = ddlFirstDay.Items.FindByValue("1").Text =day= StringsProvider1.GetString("monday");
            item.Text = day;
             item = ddlLastDay.Items.FindByValue("2");
            ddlWeeklyDay.Items.FindByValue("2").Text = ddlFirstDay.Items.FindByValue("2").Text = day = StringsProvider1.GetString("tuesday");
            item.Text = day;
             item = ddlLastDay.Items.FindByValue("3");
            ddlWeeklyDay.Items.FindByValue("3").Text = ddlFirstDay.Items.FindByValue("3").Text = day = StringsProvider1.GetString("wednesday");
            item.Text = day;
            item = ddlLastDay.Items.FindByValue("4");
            ddlWeeklyDay.Items.FindByValue("4").Text = ddlFirstDay.Items.FindByValue("4").Text = day = StringsProvider1.GetString("thursday");
            item.Text = day;
            item = ddlLastDay.Items.FindByValue("5");
            ddlWeeklyDay.Items.FindByValue("5").Text = ddlFirstDay.Items.FindByValue("5").Text = day = StringsProvider1.GetString("friday");
            item.Text = day;
            item = ddlLastDay.Items.FindByValue("6");
            ddlWeeklyDay.Items.FindByValue("6").Text = ddlFirstDay.Items.FindByValue("6").Text = day = StringsProvider1.GetString("saturday");
            item.Text = day;
        }
    }
}
