/*
 * Edits IP blocklist settings through tabbed child controls, reading and storing them via a
 * remoting helper fetched from MasterClass on every request. On first load the page checks the
 * license, fills each tab from stored settings and selects the first tab. It disables the tab
 * content when the license check fails or the anti-spam plugin group is off. Apply gathers values
 * from every tab into one object, stores it and reloads the tabs, while Cancel only reloads them.
 */
using System;
using System.Net.Mail;
using System.Data;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Web.UI;
using MEC.Configuration.Base;
using System.Linq;
using System.Security.Permissions;

namespace SelraNix.Configuration
{
  public class IPBlocklist : System.Web.UI.Page
  {
    /// <summary>
    /// Reassigned in Page_Load on every request; the button handlers run after Page_Load on
    /// postback, so they can use it.
    /// </summary>
    private IRemotingHelper remotingHelper;
    protected System.Web.UI.WebControls.Label expiry_label;
    protected System.Web.UI.WebControls.Button btnApply;
    protected System.Web.UI.WebControls.Button btnCancel;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Panel PN_Space;
    protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
    protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
    protected Telerik.Web.UI.RadPageView PageView1;
    protected IPBlocklistGeneral pv1;
    protected Telerik.Web.UI.RadPageView Pageview2;
    protected IPBlocklistActions pv2;
    protected Telerik.Web.UI.RadWindowManager radWinMan;
    protected Telerik.Web.UI.RadAjaxManager radAjaxManager;
    protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);
      //**
      //** For StringsProvider
      //**
      ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
      ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        //**
        //** Display license exception and disable tabs if license limit exceeded
        //**
        if (!Page.IsPostBack)
        {
          string strExpiry = "";
          // strExpiry is filled by reference; a false result disables every tab, but any returned
          // text is still shown below.
          if (!MasterClass.GetPageLicenseInfo(ref strExpiry, FeatureType.AntiSpamOnly, StringsProvider1))
            RadMultiPage1.Enabled = false;

          if (strExpiry.Length > 0)
          {
            expiry_label.Text = strExpiry;
            expiry_label.Visible = true;
          }
        }


        //**
        //** Use remoting
        //**
        remotingHelper = MasterClass.GetRemotingHelperInstance();

        //** For StringsProvider
        ((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs.FindTabByValue("General")).Text = StringsProvider1.GetString("/IPBlocklist_aspx.GeneralTab");
        ((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs.FindTabByValue("Actions")).Text = StringsProvider1.GetString("/IPBlocklist_aspx.ActionsTab");

        // Settings load only on the first request, so on postback the controls keep the user's
        // edits for SaveSettings to read.
        if (!this.Page.IsPostBack)
        {
          //**
          //** Load settings ...
          //**
          LoadSettings();

          //**
          //** Show the first tab..
          //**
          RadTabStrip1.SelectedIndex = 0;
          RadTabStrip1.MultiPage.SelectedIndex = 0;
        }

        //**
        //** Is feature enabled?
        //**
        if (RadMultiPage1.Enabled)
        {
          // Checked only when the license passed, so the license message is not replaced by the
          // feature-disabled message.
          bool bEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntiSpam2);
          if (!bEnabled)
          {
            RadMultiPage1.Enabled = bEnabled;
            expiry_label.Text = MasterClass.GetFeatureNotEnabledMessage(StringsProvider1);
            expiry_label.Visible = true;
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are only logged and the page still renders with whatever state was reached.
        MasterClass.LogError("IPBlocklist.aspx: " + ex);
      }
    }

    /// <summary>
    /// Method to load Settings
    /// </summary>
    private void LoadSettings()
    {
      try
      {
        IPBlocklistObj dlObj = remotingHelper.GetIPBlocklistInfo();
        // A null result leaves every control with its current values.
        if (dlObj == null)
          return;

        //**
        //** Call the page to fill its controls ...
        //**
        foreach (Telerik.Web.UI.RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
          for (int i = 0; i < pageView.Controls.Count; i++)
          {
            Control ctrl = pageView.Controls[i];
            // Only direct children of each page view that are TabPage are filled; other controls
            // are skipped.
            if (ctrl is TabPage)
            {
              TabPage tp = (TabPage)ctrl;
              // IsPostBack is false on first load and true when Apply or Cancel triggers the
              // reload.
              tp.InitPage("", dlObj, this.Page.IsPostBack);
            }
          }

      }
      catch (Exception ex)
      {
        MasterClass.LogError("LoadSettings: " + ex);
      }
    }

    #region Save Settings

    /// <summary>
    /// Save method
    /// </summary>
    private void SaveSettings()
    {
      try
      {
        //**
        //** Create data object
        //**
        IPBlocklistObj dlObj = new IPBlocklistObj();

        //**
        //** Call the page to get values from their controls ...
        //**
        foreach (Telerik.Web.UI.RadPageView pageView in RadTabStrip1.MultiPage.PageViews)
        {
          for (int i = 0; i < pageView.Controls.Count; i++)
          {
            Control ctrl = pageView.Controls[i];
            if (ctrl is TabPage)
            {
              TabPage tp = (TabPage)ctrl;
              // One object is passed through every TabPage in page-view and control order, each
              // returning it with its own values added.
              dlObj = (IPBlocklistObj)tp.SavePage(dlObj);
            }
          }
        }

        //**
        //** Save and Reload Settings
        //**
        remotingHelper.SetIPBlocklistInfo(dlObj);
        // Reloading makes the tabs show the values as stored rather than as typed.
        LoadSettings();
      }
      catch (Exception ex)
      {
        MasterClass.LogError(ex.ToString());
        // Rethrown so BTNApply_Click can show the message; LoadSettings instead swallows its
        // errors.
        throw;
      }
    }
    #endregion

    #region Button Events

    protected void BTNApply_Click(object sender, System.EventArgs e)
    {
      // Clicks are ignored while the license or feature check has disabled the tabs.
      if (!RadMultiPage1.Enabled)
        return;

      //**
      //** Perform Save onclick of btnApply
      //**
      try
      {
        SaveSettings();
      }
      catch (Exception ex)
      {
        lblError.Visible = true;
        // The exception text is shown as is, and the success message is skipped.
        lblError.Text = ex.Message;
        return;
      }

      //**
      //** Display success in a label
      //**
      lblError.Visible = true;
      lblError.Text = StringsProvider1.GetString("settingsSaved");
      MasterClass.LogDebug("Settings saved displayed");
    }

    /// <summary>
    /// Overwrites unsaved edits with stored values; load errors are only logged, so no message
    /// appears.
    /// </summary>
    protected void BTNCancel_Click(object sender, System.EventArgs e)
    {
      //**
      //** Perform LoadSettings onCancel
      //**
      LoadSettings();
    }
    #endregion

  }
}
