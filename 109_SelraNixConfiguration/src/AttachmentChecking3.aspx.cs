/*
 * Edits one attachment-checking rule, chosen by the "rule" query-string value, where "new" means
 * create. On the first request, GetCurrentState fills an AttachmentRuleInfo with defaults or with
 * the stored rule, and every TabPage inside the multipage views receives it through InitPage. On
 * Apply, each TabPage writes its fields back into one AttachmentRuleInfo through SavePage, and the
 * name is trimmed, validated and checked for duplicates. SaveSettings then writes the rule, its
 * extensions and its users through the configuration service, and the page redirects to the list
 * page. When the multi-node setup is not disabled, SaveSettings also queues add, edit and delete
 * entries for the rule, its users and its extensions.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MailEssentials.ControlLists;

namespace SelraNix.Configuration
{
  /// <summary>
  /// Summary description for AttachmentChecking.
  /// </summary>
  public class AttachmentChecking3 : System.Web.UI.Page
  {

    /// <summary>
    /// Configuration service used to read, enumerate and write rules. It is reassigned on every
    /// Page_Load, so it is already set when the Apply and Cancel handlers run later in the same
    /// request.
    /// </summary>
    public MEC.ConfigurationServices.ConfigurationService m_cs;
    /// <summary>
    /// Remoting helper that supplies the product folder and turns user ids into names. It is also
    /// reassigned on every load.
    /// </summary>
    public MEC.Configuration.Base.IRemotingHelper serverClass;

    #region User Interface

    protected System.Web.UI.WebControls.Label expiry_label;
    protected System.Web.UI.WebControls.Button BTNApply;
    protected System.Web.UI.WebControls.Button BTNCancel;
    protected System.Web.UI.WebControls.Label lblError;
    protected System.Web.UI.WebControls.Panel PN_Space;

    protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
    protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
    protected Telerik.Web.UI.RadPageView PageView1;
    protected AttachmentCheckingAdd1 pv1;
    protected Telerik.Web.UI.RadPageView Pageview2;
    protected AttachmentCheckingAdd2 Pv2;
    protected Telerik.Web.UI.RadPageView Pageview3;
    protected AttachmentCheckingAdd31 Pv3;
    /// <summary>
    /// Hidden input that gets the product folder on every request, so the value is sent to the
    /// browser with the page.
    /// </summary>
    protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;
    protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;


    #endregion
    #region Page Load Event and Event Handling

    /// <summary>
    /// Entry point for code.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
      // The submit runs the client validateInput function first, and a false result from it stops
      // the postback.
      BTNApply.Attributes.Add("onclick", "return(validateInput());");
      // A caption is localized only when a tab with that value exists, because FindTabByValue
      // returns null otherwise. The same lookup is repeated to set the text.
      if (RadTabStrip1.Tabs.FindTabByValue("tbGen", true) != null)
        RadTabStrip1.Tabs.FindTabByValue("tbGen", true).Text = StringsProvider1.GetString("/AttachmentChecking_aspx.tbGen");
      if (RadTabStrip1.Tabs.FindTabByValue("tbAct", true) != null)
        RadTabStrip1.Tabs.FindTabByValue("tbAct", true).Text = StringsProvider1.GetString("/AttachmentChecking_aspx.tbAct");
      if (RadTabStrip1.Tabs.FindTabByValue("tbUsFold", true) != null)
        RadTabStrip1.Tabs.FindTabByValue("tbUsFold", true).Text = StringsProvider1.GetString("/AttachmentChecking_aspx.tbUsFold");
      
      // Hidden by default. It is shown below only for a license message, and SavingSettings reuses
      // it later to show save errors.
      expiry_label.Visible = false;
      m_cs = MasterClass.GetConfigurationServiceInstance();
      serverClass = MasterClass.GetRemotingHelperInstance();

      string strExpire = "";
      // GetPageLicenseInfo fills strExpire by reference. A false result disables the whole
      // multipage, but any message is still shown through the label below.
      if (!MasterClass.GetPageLicenseInfo(ref strExpire, FeatureType.Any, StringsProvider1))
        RadMultiPage1.Enabled = false;

      if (strExpire.Length > 0)
      {
        expiry_label.Text = strExpire;
        expiry_label.Visible = true;
      }

      folderhidden.Value = serverClass.GetProductFolder();

      // Settings are loaded into the tabs only on the first request. On a postback, the tab
      // controls keep their posted values for SavePage to read.
      if (!Page.IsPostBack)
      {
        propSheetView_LoadingSettings(null, null);
        RadTabStrip1.SelectedIndex = 0;
        RadTabStrip1.MultiPage.SelectedIndex = 0;
      }
    }

    #region Web Form Designer generated code
    /// <summary>
    /// InitializeComponent runs before base.OnInit, so the PreRender handler is attached early in
    /// the page lifecycle.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
      ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
      this.PreRender += new System.EventHandler(this.AttachmentChecking_PreRender);
    }
    #endregion

    #endregion

    #region PreRender Event and Event Handling

    /// <summary>
    /// Event fires just before it renders output to the browser
    /// </summary>
    protected void AttachmentChecking_PreRender(object sender, System.EventArgs e)
    {
    }
    #endregion

    #region GPropSheet2 Events

    /// <summary>
    /// Gathers the edited rule from the tabs, checks the name, then saves and redirects. If any
    /// check fails, the page stays in place and expiry_label shows a warning.
    /// </summary>
    private void propSheetView_SavingSettings(object sender, System.EventArgs e)
    {
      AttachmentRuleInfo arInfo = new AttachmentRuleInfo();

      // Grab everything from UI and put into unify arInfo
      foreach (Telerik.Web.UI.RadPageView radPageView in RadTabStrip1.MultiPage.PageViews)
      {
        // Only direct children of each page view are checked. Every TabPage receives the same
        // AttachmentRuleInfo and returns it, so fields from all tabs build up in one object, in
        // page-view order.
        for (int ctr = 0; ctr < radPageView.Controls.Count; ctr++)
        {
          System.Web.UI.Control ctl = radPageView.Controls[ctr];
          if (ctl is TabPage)
          {
            TabPage tp = (TabPage)ctl;
            arInfo = (AttachmentRuleInfo)tp.SavePage(arInfo);
          }
        }
      }

      // A null name becomes empty here, so the validity check below rejects it rather than Trim
      // throwing.
      arInfo.rulename = (arInfo.rulename ?? string.Empty).Trim();

      // BUG-29363
      if (!IsValidRuleDisplayName(arInfo.rulename) == true)
      {
        expiry_label.Visible = true;
        expiry_label.Text = string.Format("<img src='../../Img/warning.gif' /> <b>{0}</b>", ("Rule name contains invalid characters."));
        return;
      }
     
      // NEW
      if (Request.QueryString["rule"] == "new")
      {
        if (CheckForRuleName(arInfo.rulename) == false)
        {
          SaveSettings(arInfo);
          RedirectToList();
        }
        else
        {
          expiry_label.Visible = true;
          expiry_label.Text = string.Format("<img src='../../Img/warning.gif' /> <b>{0}</b>",StringsProvider1.GetString("/AdvancedFiltering_aspx.ErrorAlreadyExists"));
        }
      }
      else // EDIT
      {
        if (CheckForRuleName(arInfo.rulename) == false)
        {
          SaveSettings(arInfo);
          RedirectToList();
        }
        else
        {
          expiry_label.Visible = true;
          expiry_label.Text = string.Format("<img src='../../Img/warning.gif' /> <b>{0}</b>",StringsProvider1.GetString("/AdvancedFiltering_aspx.ErrorAlreadyExists"));
        }
      }
    }

    /// <summary>
    /// Returns true when another attachauth rule already has exactly this display name. The ==
    /// comparison is ordinal and case-sensitive, so "Exe" and "exe" are not duplicates. The scan
    /// stops at the first match, and the enumerator is closed after the loop whether or not a match
    /// was found.
    /// </summary>
    private bool CheckForRuleName(string rulename)
    {
      IEnumRules enumRules = m_cs.EnumRules("", "attachauth");
      string currentRuleName = "";
      bool foundDuplicate = false;
      while (enumRules.MoveNext())
      {
        IRule currentRule = enumRules.CurrentRule;
        currentRuleName = currentRule.GetValue("DISPLAYNAME").ToString();
        string recordId = currentRule.GetValue("RECORDID").ToString();
        if (currentRuleName == rulename && recordId != Request.QueryString["rule"])
        {
          foundDuplicate = true;
          break;
        }
      }
      enumRules.Close();
      return foundDuplicate;
    }

    private static bool IsValidRuleDisplayName(string displayName)
    {
      // Rejects null, empty or whitespace-only names. For example, "  " fails, while "Exe files"
      // passes.
      if (string.IsNullOrWhiteSpace(displayName))
        return false;  // required

      // Disallow angle brackets to prevent injection / unsafe characters
      if (displayName.IndexOf('<') >= 0 || displayName.IndexOf('>') >= 0)
        return false;

      return true;
    }

    /// <summary>
    /// Fills arInfo with defaults for a new rule, or with the stored rule named by the query value,
    /// and it always returns true. SaveSettings passes false for isResolveNames so that it gets the
    /// stored user ids unchanged instead of display names.
    /// </summary>
    private bool GetCurrentState(ref AttachmentRuleInfo arInfo , bool isResolveNames = true )
    {
      if (Request.QueryString["rule"] == "new")
      {
        arInfo.blockall = false;
        arInfo.blockattachment = true;
        arInfo.blockexcept = false;
        arInfo.blockfilesgreater = false;
        arInfo.isAutomaticSanitize = false; // Added Auto-Sanitize
        arInfo.blockthis = true;
        arInfo.checkinbound = true;
        arInfo.checkoutbound = true;
        arInfo.isCheckInternal = true; // BUG-20538
        arInfo.delete = false;
        arInfo.deleteemail = false;
        // 2097152 = 2 * 1024 * 1024.
        arInfo.filesize = 2097152; //2 MB
        arInfo.foldername = "";
        arInfo.logfile = "";
        arInfo.logoccurrence = false;
        arInfo.movetofolder = false;
        arInfo.notifymanager = true;
        arInfo.notifyuser = true;
        arInfo.quarantine = true;
        arInfo.exclude = true;
        arInfo.rulename = StringsProvider1.GetString("/AttachmentChecking_aspx.NewAtcCheckRule");
        arInfo.isCheckFileTypeSize = false;
        arInfo.fileTypeSize = 0;
        arInfo.checktype = AttachmentRuleCheckType.ExtensionAndSignature;
      }
      else
      {
        // the ruleid exists
        // get rule info and users
        IRule rule = null;
        // If the service cannot be reached, the exception is traced and the request is redirected
        // with endResponse set to true, which ends the request before the reads below.
        try
        {
          m_cs = MasterClass.GetConfigurationServiceInstance();
          rule = m_cs.Read(Request.QueryString["rule"]);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine("error: " + Request.FilePath + "- Could not access Configuration Services, " + ex, "ConfigurationUI");
          this.Page.Response.Redirect("error.aspx?id=1", true);
        }

        // Each stored value is converted into the matching field. BLOCKATTSIZE goes through
        // ToString and Int32.Parse, so it must hold plain integer text or a FormatException is
        // thrown.
        arInfo.logoccurrence = System.Convert.ToBoolean(rule.GetValue("LOG"));
        arInfo.logfile = rule.GetValue("LOGFILE").ToString();
        arInfo.exclude = System.Convert.ToBoolean(rule.GetValue("EXCLUDE"));
        arInfo.checkinbound = System.Convert.ToBoolean(rule.GetValue("CHKINBOUND"));
        arInfo.checkoutbound = System.Convert.ToBoolean(rule.GetValue("CHKOUTBOUND"));
        arInfo.isAutomaticSanitize = System.Convert.ToBoolean(rule.GetValue("AUTOSANITIZE")); // Added Auto-Sanitize.
        arInfo.isCheckInternal = System.Convert.ToBoolean(rule.GetValue("SCANINTERNAL")); // BUG-20538
        arInfo.rulename = rule.GetValue("DISPLAYNAME").ToString();
        arInfo.blockattachment = System.Convert.ToBoolean(rule.GetValue("BLOCK"));
        arInfo.blockfilesgreater = System.Convert.ToBoolean(rule.GetValue("CHKATTACHSIZE"));
        arInfo.filesize = Int32.Parse(rule.GetValue("BLOCKATTSIZE").ToString());
        arInfo.foldername = rule.GetValue("MOVETOFOLDER").ToString();
        arInfo.notifymanager = System.Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"));
        arInfo.notifyuser = System.Convert.ToBoolean(rule.GetValue("NOTIFYUSER"));
        arInfo.isCheckFileTypeSize = System.Convert.ToBoolean(rule.GetValue("CHKFILETYPESIZE"));
        arInfo.fileTypeSize = System.Convert.ToInt32(rule.GetValue("MAXFILETYPESIZE"));
        // The stored integer is cast straight to the enum, so a value with no named member still
        // casts without error.
        arInfo.checktype = (AttachmentRuleCheckType)System.Convert.ToInt32(rule.GetValue("CHECKTYPE"));
        //get all extensions and update ListBox
        IRuleValueList ruleValueList = rule.GetValueEx("ATTACHEX");

        // Extensions are appended to whatever arInfo.extensions already holds and are then sorted
        // with the default comparer, so the tabs always receive them in sorted order.
        for (int count = 0; count < ruleValueList.Count; count++)
        {
          arInfo.extensions.Add(ruleValueList.GetValue("ATTACHEX", count).ToString());
        }
        arInfo.extensions.Sort();

        ruleValueList.Close();

        // get RemotingHelper
        serverClass = MasterClass.GetRemotingHelperInstance();

        /******* update userlist *******/
        IEnumUsers enumUsers = rule.EnumUsers();
        // A user id is turned into a display name only when isResolveNames is true. A
        // UserNotFoundException is logged, and the raw id is kept, just as it is when the resolved
        // name is empty.
        while (enumUsers.MoveNext())
        {
          string user = enumUsers.CurrentUser;
          string sUserName = string.Empty;
          if (isResolveNames)
          {
            try { sUserName = serverClass.ResolveUser(user); }
            catch (UserNotFoundException ex)
            { MasterClass.LogWarning("User with guid " + user + " was not found. Probably deleted. Exception: " + ex); }
          }
          if ( isResolveNames && sUserName.Length>0 )
            arInfo.userlist.Add(sUserName);
          else
            arInfo.userlist.Add(user);
        }
        enumUsers.Close();
        arInfo.userlist.Sort();

        // ACTIONTYPE sets one action flag: 0 quarantine, 1 deleteemail, 2 delete, 3 movetofolder.
        // Any other value falls back to quarantine. The other flags keep the false they start with
        // on a fresh AttachmentRuleInfo.
        int actiontype;
        actiontype = System.Convert.ToInt32(rule.GetValue("ACTIONTYPE"));
        switch (actiontype)
        {
          case 0:
            arInfo.quarantine = true;
            break;
          case 2:
            arInfo.delete = true;
            break;
          case 1:
            arInfo.deleteemail = true;
            break;
          case 3:
            arInfo.movetofolder = true;
            break;
          default:
            arInfo.quarantine = true;
            break;
        }
        int attachfilter;
        attachfilter = System.Convert.ToInt32(rule.GetValue("ATTACHFILTER"));
        // ATTACHFILTER values 0, 1 and 2 map to blockall, blockthis and blockexcept. Any other
        // value leaves all three false.
        switch (attachfilter)
        {
          case 0:
            arInfo.blockall = true;
            break;
          case 1:
            arInfo.blockthis = true;
            break;
          case 2:
            arInfo.blockexcept = true;
            break;
          default:
            break;
        }
        rule.Close();
      }
      return true;
    }

    // Merge two ArrayLists to get deleted and added ListItems
    private Hashtable MergeArrayLists(ArrayList oldArray, ArrayList newArray)
    {
      Hashtable items = new Hashtable();
      ArrayList addedItems = new ArrayList();
      ArrayList deletedItems = new ArrayList();

      for (int count = 0; count < oldArray.Count; count++)
      {
        if (!newArray.Contains(oldArray[count]))
          deletedItems.Add(count);
      }

      for (int count = 0; count < newArray.Count; count++)
      {
        if (!oldArray.Contains(newArray[count]))
          addedItems.Add(newArray[count].ToString());
      }

      items.Add("addedItems", addedItems);
      items.Add("deletedItems", deletedItems);
      return items;
    }

    /// <summary>
    /// Writes arInfo to a new rule or to the existing one. The ATTACHEX list is updated by
    /// difference against the stored list, then the rule is written, then users are added, and
    /// finally the change is replicated through multi-node entries when that setup is enabled.
    /// </summary>
    private void SaveSettings(AttachmentRuleInfo arInfo)
    {
      // BUG-18836 - Fix workaround for creating sdf file in install folder without write access.
      // This will force use App_Data folder instead.
      AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

      // BUG-15214
      // To get the old attachment list and record id
      AttachmentRuleInfo oldArInfo = new AttachmentRuleInfo();
      // The stored state is read before the rule is opened for writing. oldArInfo therefore holds
      // the previous display name and raw user ids for the multi-node edit entries. For a new
      // rule, it holds only the defaults.
      GetCurrentState(ref oldArInfo, false);

      IRule rule;
      if (Request.QueryString["rule"] == "new")
      {
        // if new....
        rule = m_cs.GetNewRule("Rule://attachauth");
      }
      else
      {
        // store settings in config servivces
        rule = m_cs.Read(Request.QueryString["rule"]);
      }

      rule.SetValue("DISPLAYNAME", arInfo.rulename.Trim());
      rule.SetValue("BLOCK", arInfo.blockattachment);
      rule.SetValue("CHKINBOUND", arInfo.checkinbound);
      rule.SetValue("CHKOUTBOUND", arInfo.checkoutbound);
      rule.SetValue("AUTOSANITIZE", arInfo.isAutomaticSanitize); // Added Auto-Sanitize.
      rule.SetValue("SCANINTERNAL", arInfo.isCheckInternal); // BUG-20538

      // BUG-15214
      // To delete and save extensions
      IRuleValueList ruleValueList = rule.GetValueEx("ATTACHEX");
      // The stored extensions are copied before any change. deletedItems indexes into this copy,
      // and the multi-node delete entries read names from it after the value list has been
      // modified.
      ArrayList oldAttachment = new ArrayList();
      for (int count = 0; count < ruleValueList.Count; count++)
      {
        oldAttachment.Add(ruleValueList.GetValue("ATTACHEX", count));
      }
      Hashtable temList = this.MergeArrayLists(oldAttachment, arInfo.extensions);
      ArrayList deletedItems = (ArrayList)temList["deletedItems"];
      ArrayList addedItems = (ArrayList)temList["addedItems"];

      //delete removed items first from the bottom of the list
      for (int count = deletedItems.Count - 1; count > -1; count--)
      {
        ruleValueList.DeleteValue(System.Convert.ToInt32(deletedItems[count]));
      }
      //add additional values now
      foreach (object addedItem in addedItems)
      {
        ruleValueList.AddValue("ATTACHEX", addedItem);
      }
      rule.SetValueEx("ATTACHEX", ruleValueList);

      rule.SetValue("BLOCKATTSIZE", arInfo.filesize);
      rule.SetValue("ACTIONTYPE", 0);
      rule.SetValue("CHKATTACHSIZE", arInfo.blockfilesgreater);

      // file type size filtering:
      rule.SetValue("CHKFILETYPESIZE", arInfo.isCheckFileTypeSize);
      rule.SetValue("MAXFILETYPESIZE", arInfo.fileTypeSize);

      //store actiontype in rule
      int action = 0;
      if (arInfo.quarantine)
        action = 0;
      if (arInfo.delete)
        action = 2;
      if (arInfo.deleteemail)
        action = 1;
      if (arInfo.movetofolder)
        action = 3;

      rule.SetValue("ACTIONTYPE", action);
      rule.SetValue("MOVETOFOLDER", arInfo.foldername);
      rule.SetValue("NOTIFYUSER", arInfo.notifyuser);
      rule.SetValue("NOTIFYMANAGER", arInfo.notifymanager);
      rule.SetValue("LOG", arInfo.logoccurrence);
      // Stays -1 when none of the three filter flags is true. In that case ATTACHFILTER is not
      // written, and -1 goes only into the multi-node entry. As with the action, the last true
      // flag wins.
      int attachmentcheckingmode = -1;
      // A log file value that is exactly one backslash is not written, so the stored LOGFILE keeps
      // its previous value.
      if (arInfo.logfile != @"\")
        rule.SetValue("LOGFILE", arInfo.logfile);

      if (arInfo.blockall)
      {
        rule.SetValue("ATTACHFILTER", 0);
        attachmentcheckingmode = 0;
      }
      if (arInfo.blockthis)
      {
        rule.SetValue("ATTACHFILTER", 1);
        attachmentcheckingmode = 1;
      }
      if (arInfo.blockexcept)
      {
        rule.SetValue("ATTACHFILTER", 2);
        attachmentcheckingmode = 2;
      }
      rule.SetValue("EXCLUDE", arInfo.exclude);

      //update priority to the lowest
      int priority = -1;
      // An edited rule keeps its stored PRIORITY, and a new rule is placed after every existing
      // attachauth rule. Example: existing priorities 0, 1 and 4 give 5. With no rules at all,
      // GetLowestPriority returns -1, so the first rule gets 0.
      if (Request.QueryString["rule"] != "new")
      {
        priority = System.Convert.ToInt32(rule.GetValue("PRIORITY"));
      }
      else
      {
        priority = GetLowestPriority() + 1;
      }

      rule.SetValue("PRIORITY", priority);
      // added checktype -------
      rule.SetValue("CHECKTYPE", (int)arInfo.checktype);
      // -------------

      m_cs.Write(rule, false); //not transactional commit

      // Delete old users if we have login information in lists
      AuthHelper.DeletedUsers(arInfo.userlist, rule);

      // Write users to rule
      for (int count = 0; count < arInfo.userlist.Count; count++)
      {
        // This runs after the rule has been written and after AuthHelper.DeletedUsers. Each listed
        // user is added only when UserExists returns false for it.
        if (!AuthHelper.UserExists(arInfo.userlist[count]?.ToString(), rule))
        {
          rule.AddUser(arInfo.userlist[count].ToString());
        }
      }

      ruleValueList.Close();
      rule.Close(); //final commit

      // BUG-3065:
      // When adding a new rule, its enabled status is set to false
      // when editing an existing rule, its current enabled status should be retained
      // Start BUG-3065::
      bool isRuleEnabled = false;
      // For an edit, the enabled state is read from a fresh Read after the rule has been closed.
      // That value is used only in the multi-node entry.
      if (Request.QueryString["rule"] == "new")
      {
        isRuleEnabled = false;
      }
      else
      {
        IRule tempRule = m_cs.Read(Request.QueryString["rule"]);
        isRuleEnabled = (bool)tempRule.GetValue("ENABLERULE");
        tempRule.Close();
      }
      // -- End BUG-3065 --

      var centralizationStatus = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status;

      // Entries are queued only when the centralization status is anything other than Disabled.
      // The local rule has already been written in both cases.
      if (centralizationStatus != MultiNodeStatus.Disabled)
      {
        // Mirrors the values just written locally, with CheckAttachEx fixed to true and
        // ScanFtpHttp fixed to false, and carries the full user and extension lists.
        var attachmentFilteringMaster = new MEC.Configuration.Base.ContentFilteringRules.AttachmentFiltering
        {
          ActionType = action,
          AttachmentCheckingMode = attachmentcheckingmode,
          AutoSanitize = arInfo.isAutomaticSanitize,
          Block = arInfo.blockattachment,
          CheckAttachEx = true,
          CheckFileTypeSize = arInfo.isCheckFileTypeSize,
          CheckInbound = arInfo.checkinbound,
          CheckOutbound = arInfo.checkoutbound,
          CheckSize = arInfo.blockfilesgreater,
          CheckType = (int)arInfo.checktype,
          DisplayName = arInfo.rulename.Trim(),
          Enabled = isRuleEnabled,
          ExcludeUsers = arInfo.exclude,
          Log = arInfo.logoccurrence,
          LogFile = arInfo.logfile,
          MaxAttachmentSize = arInfo.filesize,
          MaxFileTypeSize = arInfo.fileTypeSize,
          MoveToFolder = arInfo.foldername,
          NotifyManager = arInfo.notifymanager,
          NotifyUser = arInfo.notifyuser,
          Priority = priority,
          ScanFtpHttp = false,
          ScanInternal = arInfo.isCheckInternal
        };

        foreach (var user in arInfo.userlist)
        {
          attachmentFilteringMaster.Users.Add(new MEC.Configuration.Base.ContentFilteringRules.RuleUsers
          {
            RuleDisplayName = attachmentFilteringMaster.DisplayName,
            RuleType = "attachauth",
            UserID = user.ToString()
          });
        }

        for (int count = 0; count < arInfo.extensions.Count; count++)
        {
          attachmentFilteringMaster.AttachmentList.Add(new MEC.Configuration.Base.ContentFilteringRules.AFAttachment
          {
            Item = arInfo.extensions[count].ToString(),
            RuleDisplayName = attachmentFilteringMaster.DisplayName
          });
        }

        // A new rule is sent as a single Add that carries all users and extensions. The method
        // returns before the separate user and extension entries below are queued.
        if (Request.QueryString["rule"] == "new")
        {
          CMultiNodeHandler.AddEntry(attachmentFilteringMaster, MEC.Configuration.Base.Module.Attachment, MultiNodeAction.Add);
          return;
        }
        else
        {
          // Carries the display name read before saving, so a renamed rule is sent with both the
          // old and the new name.
          attachmentFilteringMaster.OldDisplayName = oldArInfo.rulename;
          CMultiNodeHandler.AddEntry(attachmentFilteringMaster, MEC.Configuration.Base.Module.Attachment, MultiNodeAction.Edit);

          // OfType<string> drops entries that are not strings. Membership uses Contains, so each
          // user found in only one of the two lists yields a single Add or Delete entry. Example:
          // old [a, b] and new [b, c] give Add c and Delete a.
          var oldUsers = oldArInfo.userlist.OfType<string>();
          var newUsers = arInfo.userlist.OfType<string>();

          // Users to be added
          var usersToBeAdded = newUsers.Where(newUser => !oldUsers.Contains(newUser)).ToList();
          foreach (var user in usersToBeAdded)
          {
            var ruleUser = new MEC.Configuration.Base.ContentFilteringRules.RuleUsers
            {
              RuleDisplayName = attachmentFilteringMaster.DisplayName,
              RuleType = "attachauth",
              UserID = user.ToString()
            };
            CMultiNodeHandler.AddEntry(ruleUser, MEC.Configuration.Base.Module.AttachmentUsers, MultiNodeAction.Add);
          }

          // Users to be deleted
          var usersToBeDeleted = oldUsers.Where(oldUser => !newUsers.Contains(oldUser)).ToList();
          foreach (var user in usersToBeDeleted)
          {
            var ruleUser = new MEC.Configuration.Base.ContentFilteringRules.RuleUsers
            {
              RuleDisplayName = attachmentFilteringMaster.DisplayName,
              RuleType = "attachauth",
              UserID = user.ToString()
            };
            CMultiNodeHandler.AddEntry(ruleUser, MEC.Configuration.Base.Module.AttachmentUsers, MultiNodeAction.Delete);
          }
        }


        // deletedItems holds indexes, so each extension name is looked up in the oldAttachment
        // copy taken before the value list was changed.
        foreach (var deletedItem in deletedItems)
        {
          CMultiNodeHandler.AddEntry(new MEC.Configuration.Base.ContentFilteringRules.AFAttachment
          {
            Item = oldAttachment[(int)deletedItem].ToString(),
            RuleDisplayName = attachmentFilteringMaster.DisplayName
          }, MEC.Configuration.Base.Module.AttachmentExtList, MultiNodeAction.Delete);
        }

        foreach (var addedItem in addedItems)
        {
          CMultiNodeHandler.AddEntry(new MEC.Configuration.Base.ContentFilteringRules.AFAttachment
          {
            Item = addedItem.ToString(),
            RuleDisplayName = attachmentFilteringMaster.DisplayName
          }, MEC.Configuration.Base.Module.AttachmentExtList, MultiNodeAction.Add);
        }
      }
    }

    /// <summary>
    /// Returns the largest PRIORITY among attachauth rules, or -1 when there are none. Example: 2,
    /// 7 and 3 give 7. Each enumerated rule is closed once its priority has been read.
    /// </summary>
    private int GetLowestPriority()
    {
      IEnumRules enumRules = m_cs.EnumRules("", "attachauth");
      int lowestPriority = -1;
      int currentPriority = -2;
      while (enumRules.MoveNext())
      {
        IRule rule = enumRules.CurrentRule;
        currentPriority = System.Convert.ToInt32(rule.GetValue("PRIORITY"));
        if (currentPriority > lowestPriority)
        {
          lowestPriority = currentPriority;
        }
        rule.Close();
      }
      enumRules.Close();
      return lowestPriority;
    }

    private void RedirectToList()
    {
      // Every match is replaced case-insensitively with the lower-case literal. For example,
      // /x/AttachmentChecking3.aspx becomes /x/attachmentcheckinglist3.aspx. The redirect then
      // ends the request.
      string listUrl = Regex.Replace(Request.FilePath, "attachmentchecking", "attachmentcheckinglist", RegexOptions.IgnoreCase);
      Page.Response.Redirect(listUrl, true);
    }
    /// <summary>
    /// Called when the user cancels the dialog through the "Cancel" or Close 
    /// button in the dialog's border.
    /// </summary>
    private void propSheetView_Canceling(object sender, System.EventArgs e)
    {
      RedirectToList();
    }

    /// <summary>
    /// Called when the PropSheet is about to be loaded to get any initial values.
    /// </summary>
    private void propSheetView_LoadingSettings(object sender, System.EventArgs e)
    {

      // arInfo starts with empty lists, so the extensions and users that GetCurrentState appends
      // are the only entries. Each TabPage receives this same object along with the postback flag,
      // which is false when called from Page_Load.
      AttachmentRuleInfo arInfo = new AttachmentRuleInfo();
      GetCurrentState(ref arInfo);
      foreach (Telerik.Web.UI.RadPageView radPageView in RadTabStrip1.MultiPage.PageViews)
      {
        for (int ctr = 0; ctr < radPageView.Controls.Count; ctr++)
        {
          System.Web.UI.Control ctl = radPageView.Controls[ctr];
          if (ctl is TabPage)
          {
            TabPage tp = (TabPage)ctl;
            tp.InitPage("", arInfo , this.Page.IsPostBack);
          }
        }
      }
    }
    #endregion
    #region Button Click Event and Event Handling

    /// <summary>
    /// Runs after Page_Load, so m_cs and serverClass are already set when saving starts.
    /// </summary>
    protected void BTNApply_Click(object sender, System.EventArgs e)
    {
      propSheetView_SavingSettings(null,null);
    }

    protected void BTNCancel_Click(object sender, System.EventArgs e)
    {
      propSheetView_Canceling(null,null);
    }
    #endregion
  }
  /// <summary>
  /// Plain carrier passed between the tab pages and the rule store. The two ArrayLists start empty
  /// and hold extension strings and user entries. SaveSettings turns the action flags and the three
  /// filter flags into single codes, taking the last true flag in each group.
  /// </summary>
  public class AttachmentRuleInfo
  {
    public ArrayList extensions = new ArrayList();
    public ArrayList userlist = new ArrayList();
    public bool checkinbound;
    public bool checkoutbound;
    public bool isCheckInternal;
    public bool blockall;
    public bool blockthis;
    public bool blockexcept;
    public bool isAutomaticSanitize;
    public bool blockfilesgreater;
    /// <summary>
    /// Stored as BLOCKATTSIZE. New rules start at 2097152.
    /// </summary>
    public int filesize;
    public bool blockattachment;
    public bool quarantine;
    public bool delete;
    public bool deleteemail;
    public bool notifyuser;
    public bool notifymanager;
    public bool logoccurrence;
    public string logfile;
    public string rulename;
    public bool movetofolder;
    public string foldername;
    public bool exclude;
    public bool isCheckFileTypeSize;
    public int fileTypeSize;
    /// <summary>
    /// Stored as the integer CHECKTYPE. New rules default to ExtensionAndSignature.
    /// </summary>
    public AttachmentRuleCheckType checktype { get; set; }

    public AttachmentRuleInfo()
    {
    }
  }
}
