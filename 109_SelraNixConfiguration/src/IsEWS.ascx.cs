#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;

#endregion

namespace SelraNix.Configuration
{
  /// <summary>
  /// A tab page whose host page calls InitPage to fill the controls and SavePage to store them; the
  /// protected fields are the controls declared in the matching markup.
  /// </summary>
  public class IsEWS : TabPage
  {
    protected global::System.Web.UI.WebControls.Label PrefixContainer;
    protected global::System.Web.UI.WebControls.Label lblServiceStatusTitle;
    protected global::System.Web.UI.WebControls.Label lblCurrentStatusTitle;
    protected global::System.Web.UI.WebControls.Label lblCurrentStatus;
    protected global::System.Web.UI.WebControls.Label lblEWSTitle;
    protected global::System.Web.UI.WebControls.Label lblUsername;
    protected global::System.Web.UI.WebControls.Label lblUsernameValue;
    protected global::System.Web.UI.WebControls.Label lblTestMessage;
    protected global::System.Web.UI.WebControls.Label lblConfigureUserDesc;
    protected global::System.Web.UI.WebControls.Label lblURL;
    protected global::System.Web.UI.WebControls.RadioButton rdbAutoDiscovery;
    protected global::System.Web.UI.WebControls.RadioButton rdbManual;
    protected global::System.Web.UI.WebControls.TextBox txtManual;
    protected global::System.Web.UI.WebControls.CheckBox chkPublicFolders;
    protected global::System.Web.UI.WebControls.Label lblSimultaneousMailboxes;
    protected global::System.Web.UI.WebControls.TextBox txtSimultaneousMailboxes;
    protected global::System.Web.UI.WebControls.Label lblScanningScheduleTitle;
    protected global::System.Web.UI.WebControls.Label lblScanningScheduleDesc;
    protected global::System.Web.UI.WebControls.RadioButton rdbContinuous;
    protected global::System.Web.UI.WebControls.RadioButton rdbTimed;
    protected global::System.Web.UI.WebControls.RadioButton rdbDaily;
    protected global::System.Web.UI.WebControls.Label lblDaily;
    protected global::System.Web.UI.WebControls.DropDownList ddlDailyTime;
    protected global::System.Web.UI.WebControls.RadioButton rdbOn;
    protected global::System.Web.UI.WebControls.Label lblOn;
    protected global::System.Web.UI.WebControls.CheckBox chkMon;
    protected global::System.Web.UI.WebControls.CheckBox chkTue;
    protected global::System.Web.UI.WebControls.CheckBox chkWed;
    protected global::System.Web.UI.WebControls.CheckBox chkThu;
    protected global::System.Web.UI.WebControls.CheckBox chkFri;
    protected global::System.Web.UI.WebControls.CheckBox chkSat;
    protected global::System.Web.UI.WebControls.CheckBox chkSun;
    protected global::System.Web.UI.WebControls.Label lblAt;
    protected global::System.Web.UI.WebControls.DropDownList ddlDayTime;
    protected global::System.Web.UI.WebControls.Label lblStopScan;
    protected global::System.Web.UI.WebControls.TextBox txtStopScan;
    protected global::System.Web.UI.WebControls.Label lblExcludedMailboxesTitle;
    protected global::System.Web.UI.WebControls.ListBox lbxExclusions;
    protected global::System.Web.UI.WebControls.HiddenField hdfEmailAddressesText;
    protected global::System.Web.UI.WebControls.Label SuffixContainer;
    protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

    #region Page Methods

    /// <summary>
    /// Builds the header and footer HTML around the tab on every request, postbacks included.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
      PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/IsEWS_ascx.Title"),
        "~/Img/dbprotection.gif");
      SuffixContainer.Text = MasterClass.getLowContainerHeader();
    }

    public override void InitPage(string tabId, object obj, bool postback)
    {
      // The rule and its exclusion value list are both opened before the try, and the finally
      // releases them once every value has been copied into the controls.
      IRule rule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");

      IRuleValueList rList = rule.GetValueEx("EWSEXCLUSIONLIST");

      try
      {
        // URLTYPE 0 selects auto-discovery and 1 selects manual; any other value leaves both
        // radios as they are.
        int eWSOption = Convert.ToInt32(rule.GetValue("URLTYPE"));

        switch (eWSOption)
        {
          case 0:
            rdbAutoDiscovery.Checked = true;
            break;
          case 1:
            rdbManual.Checked = true;
            break;
        }

        string manualUrl = Convert.ToString(rule.GetValue("URL"));
        txtManual.Text = manualUrl;

        // SCHEDULETYPE uses the same scheme: 0 selects continuous and 1 selects timed, and other
        // values check neither radio.
        int selectedType = Convert.ToInt32(rule.GetValue("SCHEDULETYPE"));
        switch (selectedType)
        {
          case 0:
            rdbContinuous.Checked = true;
            break;
          case 1:
            rdbTimed.Checked = true;
            break;
        }

        // SCHEDULEDAY is a bitmask in which bits 0x01 to 0x40 are Monday to Sunday and 0x80
        // selects daily mode; for example, 133 (0x85) checks Monday and Wednesday and selects the
        // daily radio.
        int scheduleDay = Convert.ToInt32(rule.GetValue("SCHEDULEDAY"));

        bool Mon = (scheduleDay & 0x0001) == 0x0001;
        bool Tue = (scheduleDay & 0x0002) == 0x0002;
        bool Wed = (scheduleDay & 0x0004) == 0x0004;
        bool Thu = (scheduleDay & 0x0008) == 0x0008;
        bool Fri = (scheduleDay & 0x0010) == 0x0010;
        bool Sat = (scheduleDay & 0x0020) == 0x0020;
        bool Sun = (scheduleDay & 0x0040) == 0x0040;
        bool Daily = (scheduleDay & 0x0080) == 0x0080;

        chkMon.Checked = Mon;
        chkTue.Checked = Tue;
        chkWed.Checked = Wed;
        chkThu.Checked = Thu;
        chkFri.Checked = Fri;
        chkSat.Checked = Sat;
        chkSun.Checked = Sun;

        int scheduleTime = Convert.ToInt32(rule.GetValue("SCHEDULETIME"));

        // SCHEDULETIME fills only one of the two time dropdowns, chosen by the daily bit, so the
        // other dropdown keeps its markup default.
        if (Daily)
        {
          rdbDaily.Checked = true;
          rdbOn.Checked = false;
          ddlDailyTime.SelectedValue = scheduleTime.ToString();
        }
        else
        {
          rdbDaily.Checked = false;
          rdbOn.Checked = true;
          ddlDayTime.SelectedValue = scheduleTime.ToString();
        }

        int stopHr = Convert.ToInt32(rule.GetValue("STOPSCANNINGHRS"));
        txtStopScan.Text = stopHr.ToString();

        // Entries are joined with '|' and no leading separator, so a and b become "a|b"; SavePage
        // splits this same field on '|'.
        hdfEmailAddressesText.Value = string.Empty;

        for (int i = 0; i < rList.Count; i++)
        {
          string item = Convert.ToString(rList.GetValue("EWSEXCLUSIONLIST", i));                    
          if (hdfEmailAddressesText.Value.Length > 0)
          {
            hdfEmailAddressesText.Value += "|";
          }
          hdfEmailAddressesText.Value += item;          
        }

        int mailboxes = Convert.ToInt32(rule.GetValue("SIMULTANEOUSMAILBOXES"));
        txtSimultaneousMailboxes.Text = mailboxes.ToString();

        bool includePF = Convert.ToBoolean(rule.GetValue("SCANPUBLICFOLDERS"));
        chkPublicFolders.Checked = includePF;

        // A null or blank Exchange username is replaced by a localized not-set message.
        string strUsername = MasterClass.GetRemotingHelperInstance().GetExchangeUsername();
        if (strUsername == null || strUsername.Trim() == string.Empty)
          strUsername = StringsProvider1.GetString("/IsEWS_ascx.UserNotSet");
        lblUsernameValue.Text = strUsername;
      }
      finally
      {
        rList.Close();
        rule.Close();
      }
    }

    /// <summary>
    /// Returns obj unchanged without writing anything when the host page's CHK_Enable checkbox is
    /// missing or unchecked, or when the trEWSAlone row is not visible and rdbEWS is not checked.
    /// </summary>
    public override object SavePage(object obj)
    {
      var lrEnabled = (CheckBox) MasterClass.FindControl(Page, "CHK_Enable");

      if (lrEnabled?.Checked != true)
      {
        return obj;
      }

      var ewsTR = (HtmlTableRow) MasterClass.FindControl(Page, "trEWSAlone");

      if (ewsTR?.Visible != true)
      {
        var ewsOption = (RadioButton) MasterClass.FindControl(Page, "rdbEWS");

        var ewsOptionChecked = ewsOption?.Checked;

        if (ewsOptionChecked != true)
        {
          return obj;
        }
      }

      IRule rule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");

      IRuleValueList rList = rule.GetValueEx("EWSEXCLUSIONLIST");

      try
      {
        // Encodes the radios back to the same 0/1 values that InitPage decodes; if the manual
        // radio is not checked, the value is 0.
        int eWSOption = 0;

        if (rdbManual.Checked)
          eWSOption = 1;

        rule.SetValue("URLTYPE", eWSOption);
        rule.SetValue("URL", txtManual.Text);

        int scheduleType = 0;

        if (rdbTimed.Checked)
          scheduleType = 1;

        rule.SetValue("SCHEDULETYPE", scheduleType);

        // Rebuilds the bitmask by summing flags, and because each flag is a distinct bit, the sum
        // equals a bitwise OR; Tuesday, Friday and the daily radio give 2 + 16 + 128 = 146.
        int scheduleDay = 0;

        if (chkMon.Checked)
          scheduleDay += 0x0001;
        if (chkTue.Checked)
          scheduleDay += 0x0002;
        if (chkWed.Checked)
          scheduleDay += 0x0004;
        if (chkThu.Checked)
          scheduleDay += 0x0008;
        if (chkFri.Checked)
          scheduleDay += 0x0010;
        if (chkSat.Checked)
          scheduleDay += 0x0020;
        if (chkSun.Checked)
          scheduleDay += 0x0040;
        if (rdbDaily.Checked)
          scheduleDay += 0x0080;

        rule.SetValue("SCHEDULEDAY", scheduleDay);

        // The schedule time and stop hours are written only in timed mode; in continuous mode the
        // stored values stay as they were.
        if (rdbTimed.Checked)
        {
          if (rdbDaily.Checked)
          {
            rule.SetValue("SCHEDULETIME", ddlDailyTime.SelectedValue);
          }
          else if (rdbOn.Checked)
          {
            rule.SetValue("SCHEDULETIME", ddlDayTime.SelectedValue);
          }

          rule.SetValue("STOPSCANNINGHRS", txtStopScan.Text);
        }

        int existingListCount = rList.Count;

        var existingArray = new List<string>();
        string[] lbxArray;

        // Stored exclusions are lowercased so that comparing them with the lowercased hidden field
        // ignores case; position i in this list matches the rList index used later for deletion.
        for (int i = 0; i < rList.Count; i++)
        {
          string item = Convert.ToString(rList.GetValue("EWSEXCLUSIONLIST", i));
          existingArray.Add(item.ToLower());
        }
        
        // Splitting an empty field yields a single empty string, which MergeArrayLists skips as
        // blank.
        lbxArray = hdfEmailAddressesText.Value.ToLower().Split('|').ToList().ToArray();

        Hashtable collection = MergeArrayLists(existingArray, lbxArray.ToList<string>());

        var deletedItems = (List<int>)collection["deletedItems"];
        var addedItems = (List<string>)collection["addedItems"];

        // MergeArrayLists returns the indices in ascending order, so deleting from the last one
        // back keeps the earlier indices valid; deleting index 1 first would move the entry at 3
        // down to 2.
        for (int i = deletedItems.Count - 1; i > -1; i--)
        {
          rList.DeleteValue(Convert.ToInt32(deletedItems[i]));
        }

        foreach (var item in addedItems)
        {
          rList.AddValue("EWSEXCLUSIONLIST", item);
        }

        // The edited value list is stored back into the rule before the rule is written.
        rule.SetValueEx("EWSEXCLUSIONLIST", rList);

        rule.SetValue("SIMULTANEOUSMAILBOXES", txtSimultaneousMailboxes.Text);

        rule.SetValue("SCANPUBLICFOLDERS", chkPublicFolders.Checked);

        MasterClass.GetConfigurationServiceInstance().Write(rule, false);
      }
      finally
      {
        rule.Close();
        rList.Close();
      }

      return null;
    }

    #endregion

    /// <summary>
    /// Returns a Hashtable holding "deletedItems", the oldArray indexes of non-blank entries
    /// missing from newArray, and "addedItems", the non-blank newArray entries missing from
    /// oldArray. Matching is exact, so callers lowercase both sides first. For example, old [a, b,
    /// c] and new [b, d] give deletedItems [0, 2] and addedItems [d]. A value repeated in newArray
    /// but absent from oldArray is added once for each occurrence.
    /// </summary>
    private Hashtable MergeArrayLists(List<string> oldArray, List<string> newArray)
    {
      Hashtable collection = new Hashtable();

      List<string> addedItems = new List<string>();
      List<int> deletedItems = new List<int>();

      for (int i = 0; i < oldArray.Count; i++)
      {
        if (!string.IsNullOrWhiteSpace(oldArray[i]))
        {
          if (!newArray.Contains(oldArray[i]))
          {
            deletedItems.Add(i);           
          }
        }
      }

      for (int i = 0; i < newArray.Count; i++)
      {
        if (!string.IsNullOrWhiteSpace(newArray[i]))
        {
          if (!oldArray.Contains(newArray[i]))
          {
            addedItems.Add(newArray[i]);            
          }
        }
      }

      collection.Add("addedItems",addedItems);
      collection.Add("deletedItems",deletedItems);
      return collection;
    }

    /// <summary>
    /// Runs the strings provider's BeginInit/EndInit pair during init, before Page_Load reads
    /// localized strings from it.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      ((ISupportInitialize) StringsProvider1).BeginInit();
      ((ISupportInitialize) StringsProvider1).EndInit();
    }
  }
}
