/*
 * Hosts the language detection settings as tabs and moves one settings object between the remoting
 * helper and every TabPage inside the tab strip's page views. On the first request it fetches the
 * object and lets each tab fill its controls. Apply passes a new object through each tab's
 * SavePage in turn, sends the result back, and then reloads the tabs. License and plugin-group
 * checks disable the tabs when the feature is unavailable.
 */
using System;
using System.Web.UI.WebControls;
using MEC.Configuration;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
  public class LanguageDetection : System.Web.UI.Page
  {
    protected System.Web.UI.WebControls.Label expiry_label;
    protected Button btnApply;
    protected Button btnCancel;
    protected Label lblError;
    protected Panel PN_Space;
    protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
    protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
    protected Telerik.Web.UI.RadPageView pvGeneral;
    protected SelraNix.Configuration.LanguageDetectionGeneral Pv1;
    protected Telerik.Web.UI.RadPageView pvActions;
    protected SelraNix.Configuration.LanguageDetectionAction Pv2;
    protected Telerik.Web.UI.RadAjaxManager radAjaxManager;
    protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

    protected override void OnInit(EventArgs e)
    {
      (StringsProvider1).BeginInit();
      (StringsProvider1).EndInit();
      base.OnInit(e);
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
      var expiry = "";

      // An invalid license disables the tabs; any expiry text filled in by the call is shown
      // either way.
      if (!MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.AntiSpamOnly, StringsProvider1))
      {
        RadMultiPage1.Enabled = false;
      }

      if (expiry.Length > 0)
      {
        expiry_label.Text = expiry;
        expiry_label.Visible = true;
      }

      if (!Page.IsPostBack)
      {
        // The Apply button posts back only when both client-side checks return true.
        btnApply.Attributes.Add("onclick", "return(validateInput() && isAnyLanguageChecked());");

        LoadSettings();
      }

      // Tab captions are set on every request, not just the first.
      RadTabStrip1.Tabs.FindTabByValue("General").Text =
        StringsProvider1.GetString("/LanguageDetection_aspx.GeneralTab");
      RadTabStrip1.Tabs.FindTabByValue("Actions").Text =
        StringsProvider1.GetString("/LanguageDetection_aspx.ActionsTab");

      // The plugin-group check runs only when licensing left the tabs enabled, and its message
      // replaces any expiry text.
      if (RadMultiPage1.Enabled)
      {
        bool mECloudFeature = MasterClass.IsPluginGroupEnabled(GroupedPlugin.LanguageDetection);

        if (!mECloudFeature)
        {
          RadMultiPage1.Enabled = mECloudFeature;

          expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
          expiry_label.Visible = true;
        }
      }
    }

    /// <summary>
    /// Only the direct children of each page view are checked for TabPage, and the postback flag is
    /// passed through; nothing is loaded when the helper returns null.
    /// </summary>
    private void LoadSettings()
    {
      var obj = MasterClass.GetRemotingHelperInstance().GetLanguageDetectionInfo();

      if (obj != null)
      {
        foreach (System.Web.UI.Control c in RadTabStrip1.MultiPage.PageViews)
        {
          for (int i = 0; i < c.Controls.Count; i++)
          {
            System.Web.UI.Control control = c.Controls[i];

            if (control is TabPage)
            {
              TabPage tp = (TabPage) control;
              tp.InitPage("", obj, Page.IsPostBack);
            }
          }
        }
      }
    }

    protected void btnApply_Click(object sender, System.EventArgs e)
    {
      // Saving is skipped when licensing or the plugin check has disabled the tabs.
      if (!RadMultiPage1.Enabled)
      {
        return;
      }

      SaveSettings();
    }

    protected void btnCancel_Click(object sender, System.EventArgs e)
    {
      // Cancel discards edits by reloading the stored values into the tabs.
      LoadSettings();
    }

    /// <summary>
    /// Each TabPage receives the object returned by the previous one, in page-view order, and a tab
    /// can return the object it was given to leave it unchanged; afterwards the settings are
    /// reloaded so the controls show what was stored.
    /// </summary>
    private void SaveSettings()
    {
      var langObj = new LanguageDetectionObj();

      foreach (System.Web.UI.Control c in RadTabStrip1.MultiPage.PageViews)
      {
        for (int i = 0; i < c.Controls.Count; i++)
        {
          System.Web.UI.Control control = c.Controls[i];

          if (control is TabPage)
          {
            TabPage tp = (TabPage) control;
            langObj = (LanguageDetectionObj) tp.SavePage(langObj);
          }
        }
      }

      MasterClass.GetRemotingHelperInstance().SetLanguageDetectionInfo(langObj);

      LoadSettings();

      lblError.Visible = true;
      lblError.Text = StringsProvider1.GetString("settingsSaved");
    }
  }
}
