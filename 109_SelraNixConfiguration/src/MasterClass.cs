/*
 * Shared static helpers for the configuration web pages. They emit the HTML frames and coloured
 * message bubbles that pages wrap around their content, write trace logs, and hold lazily created
 * remoting proxies to the back-end services. The license check in GetPageLicenseInfo and the
 * plugin-group check in IsPluginGroupEnabled both use those cached proxies, and pages use the
 * results to disable content and show a bubble. Frame output comes in opening and closing halves:
 * a page writes getTopContainer, then its own markup, then getLowContainer. The other methods turn
 * status enums into localized text or icons, parse and validate strings, and search control trees.
 */
using System;
using System.Text;

using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using System.Configuration;
using MEC.Configuration.Base;
using MEC;
using MEC.ConfigurationServices;
using SelraNix.ML.AST.WdPFolders;
using SelraNix.ML.QSS;
using SelraNix.ML.Quar;
using System.Globalization;
using System.Diagnostics;
using System.Threading;
using System.Text.RegularExpressions;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
  /// <summary>
  /// Every member is static, so the proxy fields below are shared by every request in the
  /// application domain.
  /// </summary>
  public class MasterClass
  {
    /// <summary>
    /// Cached proxies. Each is filled on the first call of its Get...Instance method and returned
    /// by later calls; if the activator returns null the field stays null and the next call tries
    /// again.
    /// </summary>
    private static IRemotingHelper remoteHelper = null;
    private static ConfigurationService configurationServices = null;
    private static PublicFolderTraining wPublicFolderTraining = null;
    private static SelraNix.ML.AST.EWSPFolders.PublicFolderTraining ePublicFolderTraining = null;
    private static IQuarantineStore quarantineStoreServices = null;
    private static IQuar quar = null;
    /// <summary>
    /// Built once and shared; IsEmailValid is its only user in this class.
    /// </summary>
    private static Regex EmailValRegex = new Regex("^[a-zA-Z0-9!$'*+/\\-_#%?^`&=~}{|]+(\\.[a-zA-Z0-9!$'*+/\\-_#%?^`&=~}{|]+)*@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w\\--['&_\\]]]+)(\\.[\\w\\--['&_\\]]]+)*))(\\]?)$", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
    /// <summary>
    /// Trace category used by the logging overloads that take no category argument.
    /// </summary>
    private const string logCategory = "ConfigurationUI";

    /// <summary>
    /// Returns the opening markup of the tab frame followed by the header panel. Title and Icon go
    /// to the header and the other arguments to the tab. The markup ends inside open cells, so the
    /// caller must close it with getLowContainer after writing its own content.
    /// </summary>
    public static string getTopContainer(Page mp, string smallTitle, string Title, string Icon, string leftImage, string middleImage, string rightImage, string rightbackImage, string Width, string Height)
    {
      return getTopContainerTab(mp, smallTitle, leftImage, middleImage, rightImage, rightbackImage, Width, Height) + getTopContainerHeader(mp, Title, Icon);
    }

    public static string getTopContainerTab(Page mp, string smallTitle, string leftImage, string middleImage, string rightImage, string rightbackImage, string Width, string Height)
    {
      string str = "";
      // Template with <%name%> placeholders. Width is concatenated directly into both width
      // attributes, and the markup stops inside the open tab1 cell that holds the page body.
      string s = "<TABLE id=\"mainTopTbl\" style=\"TABLE-LAYOUT: fixed\" cellSpacing=\"0\" cellPadding=\"0\" width=\"" + Width + "\">" + "<TBODY>" + @"<TR><TD width=""" + Width + @""">" + @"<TABLE class=""multiPage"" cellSpacing=""0"" cellPadding=""0"" width=""100%"" border=""0""><TBODY>" + "<TR>" + @"<TD><TABLE class=""TabLabelSelectedStyle"" cellSpacing=""0"" cellPadding=""0"" width=""100%"" border=""0"">" + "<TBODY>" + "<TR>" + @"<TD><img border=0 src=""<%leftimage%>""></TD>" + @"<TD class=""TabLabelSelectedInnerStyle"" noWrap align=""center"" width=""140px"" background=""<%middleimage%>""><%smallTitle%></TD>" + @"<TD><img border=0 src=""<%rightimage%>""/></TD>" + @"<TD background = ""<%rightbackimage%>"" width=""100%"" align=right></TD></TR></TBODY></TABLE></TD></TR></TBODY></TABLE></TD></TR>" + @"<TR><TD class=""TabStripContentStyle"" id=""tab1"" vAlign=""top"" width=""100%"">";
      // smallTitle is inserted as raw HTML, not encoded.
      str = s.Replace("<%smallTitle%>", smallTitle);
      // Image paths go through Page.ResolveUrl, so app-relative paths starting with '~/' become
      // URLs the browser can load from any page depth.
      str = str.Replace("<%leftimage%>", mp.ResolveUrl(leftImage));
      str = str.Replace("<%middleimage%>", mp.ResolveUrl(middleImage));
      str = str.Replace("<%rightimage%>", mp.ResolveUrl(rightImage));
      str = str.Replace("<%rightbackimage%>", mp.ResolveUrl(rightbackImage));
      str = str.Replace("<%width%>", Width);
      str = str.Replace("<%height%>", Height);
      return str;
    }

    public static string getTopContainerHeader(Page mp, string Title, string Icon)
    {
      // Opens the panel table and its cell, writes a complete inner header table with the icon and
      // title, and leaves the panel cell open for the caller's content until getLowContainerHeader
      // closes it.
      string str = "<table class=\"paneltable\">" + "<tr>" + "<td class=\"paneltable_cell_item\">" + "<table class=\"headertable\">" + "<tr>" + "<td class=\"headertable_cell_icon\">" + "<IMG src=\"<%icon%>\">" + "</td>" + "<td class=\"headertable_cell_description\"><%Title%></td>" + "</tr>" + "</table>" + "<br>";
      str = str.Replace("<%Title%>", Title);
      str = str.Replace("<%icon%>", mp.ResolveUrl(Icon));
      return str;
    }

    public static string getLowContainer()
    {
      // Closes in the reverse order of opening: first the header panel from getTopContainerHeader,
      // then the tab frame from getTopContainerTab.
      return getLowContainerHeader() + getLowContainerTab();
    }

    public static string getLowContainerTab()
    {
      // Closes the tab1 cell, its row, the tbody and the mainTopTbl table opened by
      // getTopContainerTab.
      return "</TD></TR></TBODY></TABLE>";
    }

    public static string getLowContainerHeader()
    {
      // Closes the panel cell, row and table opened by getTopContainerHeader.
      return "</TD></TR></TABLE>";
    }

    public static void LogDebug(string log)
    {
      // All logging goes through System.Diagnostics.Trace, so output reaches whatever trace
      // listeners the application configures. Errors and warnings differ from debug output only by
      // their text prefix.
      Trace.WriteLine(log, logCategory);
    }

    public static void LogError(string log)
    {
      Trace.WriteLine(string.Format("Error: {0}", log), logCategory);
    }

    public static void LogError(string log, string category)
    {
      Trace.WriteLine(string.Format("Error: {0}", log), category);
    }

    public static void LogDebug(string log, string category)
    {
      Trace.WriteLine(log, category);
    }

    public static void LogWarning(string log)
    {
      Trace.WriteLine(string.Format("Warning: {0}", log), logCategory);
    }

    public static void LogWarning(string log, string category)
    {
      Trace.WriteLine(string.Format("Warning: {0}", log), category);
    }

    /// <summary>
    /// Lazy accessor: the first call creates a remoting proxy with RemotingActivator and stores it,
    /// and later calls return the stored proxy. The other five Get...Instance methods repeat this
    /// pattern, one per service type.
    /// </summary>
    public static IRemotingHelper GetRemotingHelperInstance()
    {
      if (remoteHelper != null)
        return remoteHelper;
      RemotingActivator remotingActivator = new RemotingActivator();
      remoteHelper = (IRemotingHelper) remotingActivator.GetObject(typeof (IRemotingHelper));
      return remoteHelper;
    }

    public static ConfigurationService GetConfigurationServiceInstance()
    {
      if (configurationServices != null)
        return configurationServices;
      RemotingActivator remotingActivator = new RemotingActivator();
      configurationServices = (ConfigurationService) remotingActivator.GetObject(typeof (ConfigurationService));
      return configurationServices;
    }

    public static PublicFolderTraining GetWDPFolderTrainingInstance()
    {
      if (wPublicFolderTraining != null)
        return wPublicFolderTraining;
      RemotingActivator remotingActivator = new RemotingActivator();
      wPublicFolderTraining = (PublicFolderTraining) remotingActivator.GetObject(typeof (PublicFolderTraining));
      return wPublicFolderTraining;
    }

    /// <summary>
    /// Same lazy pattern for a second PublicFolderTraining type from another namespace. The full
    /// type name keeps it apart from the one cached by GetWDPFolderTrainingInstance.
    /// </summary>
    public static SelraNix.ML.AST.EWSPFolders.PublicFolderTraining GetEWSFolderTrainingInstance()
    {
      if (ePublicFolderTraining != null)
        return ePublicFolderTraining;
      RemotingActivator remotingActivator = new RemotingActivator();
      ePublicFolderTraining = (SelraNix.ML.AST.EWSPFolders.PublicFolderTraining) remotingActivator.GetObject(typeof (SelraNix.ML.AST.EWSPFolders.PublicFolderTraining));
      return ePublicFolderTraining;
    }

    public static IQuarantineStore GetQuarantineStoreInstance()
    {
      if (quarantineStoreServices != null)
        return quarantineStoreServices;
      RemotingActivator remotingActivator = new RemotingActivator();
      quarantineStoreServices = (IQuarantineStore) remotingActivator.GetObject(typeof (IQuarantineStore));
      return quarantineStoreServices;
    }

    public static IQuar GetQuarInstance()
    {
      if (quar != null)
        return quar;
      RemotingActivator remotingActivator = new RemotingActivator();
      quar = (IQuar) remotingActivator.GetObject(typeof (IQuar));
      return quar;
    }

    /// <summary>
    /// Returns page license info in string format which should be displayed
    /// on the top of the each page.
    /// </summary>
    public static bool GetPageLicenseInfo(ref string message, FeatureType featureType, MEStringsProvider stringProvider)
    {
      try
      {
        // Starts as true. Any branch that leaves it true makes the method return false right after
        // the message is built, and pages treat false as "disable the content".
        bool bLicenseProblem = true;
        message = "";

        IRemotingHelper helper = GetRemotingHelperInstance();

        // Ask for the page specific license info.
        LicensingPageObj obj = null;
        // Set when the license fetch throws, so the chain below shows the generic failure message
        // instead of reading obj, which then stays null.
        bool error = false;
        try
        {
          obj = helper.GetLicensePageInfo();
        }
        catch (Exception ex)
        {
          LogError(ex.ToString());
          error = true;
        }

        // Checking if number of users is exceeded or license expired
        bool showMessageAlways = false;
        // !error is tested first so obj is never read after a failed fetch. An expired
        // whole-product evaluation leaves bLicenseProblem true and so returns false.
        if (!error && obj.IsWholeProductEvaluation && obj.EmailSecurityStatus == EngineLicenseStatus.EngineEvalTimeExpired)
        {
          // {0} and {1} wrap a link to CallHome.aspx. {1} also carries GetBubbleEnd and the line
          // break, so the link closes before the bubble does.
          message = GetErrorBubbleStart() + String.Format(stringProvider.GetString("LicenseMessage.m0"), "<a href='CallHome.aspx' target='_blank'>", "</a>" + GetBubbleEnd() + "<br/>");
        }
        else if (error == true)
        {
          message = GetErrorBubbleStart() + stringProvider.GetString("LicenseMessage.m1") + GetBubbleEnd() + "<br/>";
        }
        else if (obj.IsGracePeriodExpired)
        {
          message = GetErrorBubbleStart() + String.Format(stringProvider.GetString("LicenseMessage.m3"), obj.NumberOfCurrentUsers) + GetBubbleEnd() + "<br/>";
          // Grace expiry still runs the feature check below, but this flag forces a false return
          // after it and stops the general warnings from replacing this message.
          showMessageAlways = true;
          bLicenseProblem = false;
        }
        else if (obj.IsNumberOfUsersExceeded)
        {
          // A real grace date gives a warning bubble that includes that date; DateTime.MinValue
          // gives an error bubble without a date. Either way the method can still return true.
          if (obj.GracePeriodExpiryDate != DateTime.MinValue)
          {
            message = GetWarningBubbleStart() + String.Format(stringProvider.GetString("LicenseMessage.m4"), obj.GracePeriodExpiryDate.ToShortDateString(), obj.NumberOfCurrentUsers) + GetBubbleEnd() + "<br/>";
          }
          else
          {
            message = GetErrorBubbleStart() + String.Format(stringProvider.GetString("LicenseMessage.m4.1"), obj.NumberOfCurrentUsers) + GetBubbleEnd() + "<br/>";
          }
          bLicenseProblem = false;
        }
        else if (!obj.IsSubscribed && !obj.IsSubscriptionPardoned)
        {
          // Neither subscribed nor pardoned, so the method returns false with the subscription
          // message.
          message = GetErrorBubbleStart() + stringProvider.GetString("LicenseMessage.m10") + GetBubbleEnd();
          bLicenseProblem = true;
        }
        else
        {
          // No problem found; go on to the feature check with an empty message.
          bLicenseProblem = false;
        }
        if (bLicenseProblem == true)
        {
          return false;
        }

        //Check if everything is okay.
        string licKey = helper.GetLicenseKey();
        LicenseType licType = obj.LicenseType;
        // The feature check applies only when the license type does not already cover the
        // requested feature. With a covering type the switch breaks and goes on to the final
        // steps.
        switch (featureType)
        {
          case FeatureType.AntiSpamOnly:
            // A Main or Main-plus-anti-spam license covers AntiSpamOnly; any other type is judged
            // by the anti-spam engine's own status.
            if ((licType != LicenseType.LicenseTypeMainPlusAntiSpam && licType != LicenseType.LicenseTypeMain))
            {
              bool evalTimeRunOut = obj.AntiSpamStatus == EngineLicenseStatus.EngineEvalTimeExpired;
              bool licNotPresent = obj.AntiSpamStatus == EngineLicenseStatus.EngineLicenseNotPresent;
              if (licNotPresent || evalTimeRunOut)
              {
                // A missing or expired engine license returns false and replaces any message built
                // above.
                message = GetErrorBubbleStart() + String.Format("{0}<br/>", (stringProvider.GetString("LicenseMessage.m5") + GetBubbleEnd()));
                return false;
              }
              else
              {
                int aDaysLeft = obj.AntiSpamEvaluationDaysLeft;
                // Negative day counts are shown as 0. This path returns true at once, so the
                // general warnings are not added. For example, 3 days left gives a warning bubble
                // showing 3 and an enabled page.
                if (aDaysLeft < 0) { aDaysLeft = 0; }
                message = GetWarningBubbleStart() + String.Format("{0}<br/>", (String.Format(stringProvider.GetString("LicenseMessage.m7"), aDaysLeft) + GetBubbleEnd()));
                return true;
              }
            }
            break;
          case FeatureType.EmailSecurityOnly:
            // Mirror of the anti-spam case, using the email-security engine status and messages m6
            // and m8.
            if ((licType != LicenseType.LicenseTypeMainPlusEmailSecurity && licType != LicenseType.LicenseTypeMain))
            {
              bool evalTimeRunOut = obj.EmailSecurityStatus == EngineLicenseStatus.EngineEvalTimeExpired;
              bool licNotPresent = obj.EmailSecurityStatus == EngineLicenseStatus.EngineLicenseNotPresent;
              if (licNotPresent || evalTimeRunOut)
              {
                message = GetErrorBubbleStart() + String.Format("{0}<br/>", (stringProvider.GetString("LicenseMessage.m6") + GetBubbleEnd()));
                return false;
              }
              else
              {
                int eDaysLeft = obj.EmailSecurityEvaluationDaysLeft;
                if (eDaysLeft < 0) { eDaysLeft = 0; }
                message = GetWarningBubbleStart() + String.Format("{0}<br/>", (String.Format(stringProvider.GetString("LicenseMessage.m8"), eDaysLeft) + GetBubbleEnd()));
                return true;
              }
            }
            break;
          case FeatureType.Any:
            // Any requires one of the three Main-based license types. Otherwise the method returns
            // false and keeps whatever message was already set, which may be empty.
            if ((licType != LicenseType.LicenseTypeMain
                    && licType != LicenseType.LicenseTypeMainPlusAntiSpam
                    && licType != LicenseType.LicenseTypeMainPlusEmailSecurity))
            {
              return false;
            }
            break;
        }

        // Set only by the grace-expiry branch.
        if (showMessageAlways)
        {
          return false;
        }

        // The expiry warnings from GetLicenseWarnings are used only when nothing was reported so
        // far, and they may themselves be empty.
        if (message == "")
        {
          message = GetLicenseWarnings(stringProvider);
        }
      }
      catch (System.Exception ex)
      {
        LogError(ex.ToString());
        // Any unexpected exception, including one from GetLicenseWarnings, shows the generic
        // failure text followed by the exception text and disables the page.
        message = GetErrorBubbleStart() + String.Format("{0}<br/>{1}", stringProvider.GetString("LicenseMessage.m1"), ex + GetBubbleEnd());
        return false;
      }
      return true;
    }

    //checks fro license expiration warnings / error
    public static string GetLicenseWarnings(MEStringsProvider stringsProvider)
    {
      // Fetches the license info again rather than reusing the caller's object. Only the first
      // matching case produces a message; if none matches, an empty string is returned.
      IRemotingHelper helper = GetRemotingHelperInstance();
      string message = "";
      LicensingPageObj obj = helper.GetLicensePageInfo();
      // The evaluation warning starts at 5 days left or fewer and includes the purchase address
      // from the helper.
      if (obj.IsWholeProductEvaluation && obj.EmailSecurityStatus == EngineLicenseStatus.EngineEvalTimeNotExpired && obj.EmailSecurityEvaluationDaysLeft <= 5)
      {
        string buyWebAddress = helper.GetBuyWebAddress();
        message = GetWarningBubbleStart() + String.Format(stringsProvider.GetString("LicenseMessage.m9"), obj.EmailSecurityEvaluationDaysLeft, buyWebAddress) + GetBubbleEnd();
      }
      else if (obj.IsSubscribed && obj.SubscriptionDaysLeft <= 30 && !obj.IsWholeProductEvaluation)
      {
        // A subscribed, non-evaluation install with 30 or fewer days left gets an error bubble.
        // For example, 12 days left passes 12 into the text, while 31 gives no message from this
        // branch.
        message = GetErrorBubbleStart() + String.Format(stringsProvider.GetString("LicenseMessage.m11"), obj.SubscriptionDaysLeft) + GetBubbleEnd();
      }
      else if (!obj.IsSubscribed && obj.IsSubscriptionPardoned)
      {
        // Lapsed but pardoned: the bubble shows the remaining pardon days.
        message = GetErrorBubbleStart() + String.Format(stringsProvider.GetString("LicenseMessage.m12"), obj.SubscriptionPardonDaysLeft) + GetBubbleEnd();
      }
      else if (!obj.IsSubscribed && !obj.IsSubscriptionPardoned)
      {
        message = GetErrorBubbleStart() + stringsProvider.GetString("LicenseMessage.m10") + GetBubbleEnd();
      }

      return message;
    }

    /// <summary>
    /// Each bubble start opens a div with id 'bubble' and inline styles: red with white text for
    /// errors, orange for warnings, blue for info. GetBubbleEnd must follow to close the div.
    /// </summary>
    public static string GetErrorBubbleStart()
    {
      return "<div id='bubble' style='border:2px solid #b20000;padding:10px 40px;background:#ff0000;border-radius:5px;color:white;'>";
    }
    public static string GetWarningBubbleStart()
    {
      return "<div id='bubble' style='border:2px solid #b56300;padding:10px 40px;background:#ff8c00;border-radius:5px;color:black'>";
    }
    public static string GetInfoBubbleStart()
    {
      return "<div id='bubble' style='border:2px solid #75AAFF;padding:10px 40px;background:#99DBFF;border-radius:5px;color:black'>";
    }
    public static string GetBubbleEnd()
    {
      return "</div>";
    }

    /// <summary>
    /// Maps the enum to a plugin-group membership key, reads that membership rule to get the group
    /// id, then reads the group rule's ENABLED flag. Unknown values give false, and any exception
    /// is logged and gives false.
    /// </summary>
    public static bool IsPluginGroupEnabled(GroupedPlugin plugin)
    {
      string pluginId = "";
      bool statusEnabled = false;
      try
      {
        switch (plugin)
        {
          case GroupedPlugin.GroupedPluginSideCovertChannelGrammar:
            pluginId = "<20>"; //IDS_PG_BODY_CHECKS
            break;
          case GroupedPlugin.GroupedPluginAntiSpam:
            pluginId = "<1>"; //# PG_ANTI_SPAM containing apSpamRM, apDNS, apPOP3, apLASTCALL
            break;
          case GroupedPlugin.GroupedPluginAntiPhishing:
            pluginId = "<2>"; //IDS_PG_ANTI_PHISHING	# PG_ANTI_PHISHING containing apAntiPhishing
            break;
          case GroupedPlugin.GroupedPluginHeuristics:
            pluginId = "<4>"; //IDS_PG_HEURISTICS	# PG_HEURISTICS containing apHeuristics
            break;
          case GroupedPlugin.GroupedPluginContentFilter:
            pluginId = "<15>"; //IDS_PG_CONTENT	# PG_CONTENT containing apMSExchangeIntegration
            break;
          case GroupedPlugin.GroupedPluginAttachmentChecker:
            pluginId = "<11>"; //IDS_PG_ATTACHMENT_CHECKER	# PG_ATTACHMENT_CHECKER containing apMessageHandler
            break;
          case GroupedPlugin.GroupedPluginVirusScanning:
            pluginId = "<13>"; //IDS_PG_ANTI_VIRUS	# PG_ANTI_VIRUS containing apVirusScanning for attachment virus scanning
            break;
          case GroupedPlugin.GroupedPluginSandBoxing:
            pluginId = "<6>"; //PG_SANDBOXING
            break;
          case GroupedPlugin.GroupedPluginAntiSpamEngine:
            // The anti-spam engine is not looked up through rules; its state comes from the
            // scanning-groups info that the remoting helper fills in.
            IRemotingHelper remoting = MasterClass.GetRemotingHelperInstance();
            ScanningGroupsManagerObj obj = new ScanningGroupsManagerObj();
            remoting.GetScanningGroupsInfo(ref obj);
            return obj.IsAntiSpamEnabled;
          default:
            return false;
        }

        ConfigurationService cs = GetConfigurationServiceInstance();

        // pluginId is reused: it first holds the membership key, then is replaced by the group id
        // read from the PLUGINGROUPID field.
        IRule grpMembershipRule = cs.Read("Rule://plugingroupmembership/" + pluginId);
        pluginId = Convert.ToString(grpMembershipRule.GetValue("PLUGINGROUPID"));

        IRule groupedRule = cs.Read("Rule://plugingroups/" + pluginId);
        statusEnabled = Convert.ToBoolean(groupedRule.GetValue("ENABLED"));
        grpMembershipRule.Close();
        groupedRule.Close();
      }
      catch (System.Exception ex)
      {
        LogError("IsPluginGroupEnabled - " + ex);
      }
      return statusEnabled;
    }
    public static string GetFeatureNotEnabledMessage(MEStringsProvider stringsProvider)
    {
      // {0} and {1} are the opening and closing tags of a link to general.aspx.
      return GetErrorBubbleStart() + String.Format(stringsProvider.GetString("featureNotEnabled"), "<a href='general.aspx'>", "</a>") + GetBubbleEnd();
    }

    /// <summary>
    /// Parses text in the order month/day/year hour:min:sec, using '/', ' ' and ':' as separators.
    /// Null or empty input gives null. Every part must be present and numeric, because Int32.Parse
    /// throws on non-digits and any field left at -1 makes the DateTime constructor throw.
    /// </summary>
    public static DateTime? GetFormattedUpdateDate(string dateString)
    {
      if (string.IsNullOrEmpty(dateString))
      {
        return null;
      }
      // Splitting on '/' gives the month, the day, then a last piece holding the year and the time
      // separated by a space.
      string[] v = dateString.Split('/');
      int year = -1, month = -1, day = -1, h = -1, min = -1, s = -1;
      foreach (var y in v)
      {
        if (month == -1) { month = Int32.Parse(y); }
        else if (day == -1) { day = Int32.Parse(y); }
        else if (year == -1)
        {
          string[] p = y.Split(' ');
          foreach (var r in p)
          {
            // Within that last piece, the first token is the year and the next is split on ':'
            // into hour, minute and second. Any tokens after those are ignored once all three are
            // set.
            if (year == -1) { year = Int32.Parse(r); }
            else
            {
              string[] t = r.Split(':');
              foreach (var k in t)
              {
                if (h == -1)
                {
                  h = Int32.Parse(k);
                }
                else if (min == -1)
                {
                  min = Int32.Parse(k);
                }
                else if (s == -1)
                {
                  s = Int32.Parse(k);
                }
              }
            }
          }
        }
      }
      return new DateTime(year, month, day, h, min, s);
    }

    public static bool Contains(string source, string toCheck)
    {
      // Case-insensitive ordinal substring test. An empty toCheck returns true because IndexOf
      // finds it at position 0.
      return source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Null or empty input returns false; otherwise the trimmed text must match EmailValRegex.
    /// </summary>
    public static bool IsEmailValid(string inputEmail, bool includesDomainWildCard)
    {
      if (string.IsNullOrEmpty(inputEmail))
      {
        return false;
      }
      else
      {
        inputEmail = inputEmail.Trim();
        if (includesDomainWildCard)
        {
          // With wildcards allowed, each '*' is checked as the letter 'a', so a pattern is
          // accepted wherever the same address written with letters would be.
          inputEmail = inputEmail.Replace("*", "a");
        }
        return EmailValRegex.IsMatch(inputEmail);
      }
    }

    /// <summary>
    /// Reads UIMODE from the general rule: 0 means IIS and returns false, and any other value
    /// returns true. A failure to read is logged and also returns false.
    /// </summary>
    public static bool IsUsingCassini()
    {
      int iisOrCassini;
      try
      {
        // check if we used the with full visual studio IDE
        // or with the wizard
        ConfigurationService cs = MasterClass.GetConfigurationServiceInstance();
        IRule inst = cs.Read("Rule://general/<General>");
        iisOrCassini = Convert.ToInt32(inst.GetValue("UIMODE"));
        inst.Close();
        cs.UnInit();
      }
      catch (Exception x)
      {
        LogError(String.Format(" UsingCassini? from Global.asax: {0}", x));
        // Assume a silent exception 
        return false;
      }
      if (iisOrCassini == 0) //UIMODE_IIS = 0
      {
        return false;
      }
      return true; //CASSINI
    }

    //Set culture
    public static void SetCultureForCurrentThreads()
    {
      // Only the current thread's culture and UI culture change. An empty, whitespace or 'en'
      // language leaves them as they are. useUserOverride is false, so the culture's own defaults
      // apply rather than the user's settings.
      string lang = MasterClass.GetRemotingHelperInstance().GetInstalledLanguage();
      if (!string.IsNullOrWhiteSpace(lang))
      {
        if (lang.ToLowerInvariant() != "en")
        {
          CultureInfo myCurCulture = new CultureInfo(lang, false);
          Thread.CurrentThread.CurrentCulture = myCurCulture;
          Thread.CurrentThread.CurrentUICulture = myCurCulture;
        }
      }
    }

    /// <summary>
    /// True for the BDSoft16InstallType install without asking about Active Directory; otherwise
    /// the result of IsActiveDirectoryAvailable.
    /// </summary>
    public static bool IsKeepISOption()
    {
      if (GetRemotingHelperInstance().GetInstallTypeEnum() == InstallType.BDSoft16InstallType)
        return true;
      else
        return GetRemotingHelperInstance().IsActiveDirectoryAvailable();
    }

    /// <summary>
    /// Cuts to allowChars characters and appends '...', so the result can be three characters
    /// longer than allowChars. For example, Clamp("abcdefgh", 5) gives "abcde...". Strings at or
    /// under the limit are returned unchanged.
    /// </summary>
    public static string Clamp(string originalString, int allowChars)
    {
      if (originalString.Length > allowChars)
        originalString = originalString.Substring(0, allowChars) + "...";
      return originalString;
    }

    public static bool IsMEInstalledInExchangeMode()
    {
      ExchangeInfoObj obj = GetRemotingHelperInstance().GetExchangeInfo();
      // Any Exchange version except the none and SMTP-relay values counts as Exchange mode.
      return obj.ExchangeVersion != ExchangeVersion.ExchangeNone && obj.ExchangeVersion != ExchangeVersion.SMTPRelay;
    }
    /// <summary>
    /// Helper fuction to convert update status constants to messages.
    /// </summary>
    public static string ConvertUpdateStatusConstToString(UpdateStatusMessage status, MEStringsProvider stringProvider)
    {
      // Unknown status values fall back to the Update_Unknown string.
      switch (status)
      {
        case UpdateStatusMessage.UPDATING_PROGRESS:
          return stringProvider.GetString("Update_Downloading");
        case UpdateStatusMessage.UPDATE_DOWNLOADED:
          return stringProvider.GetString("Update_DownloadingCompleted");
        case UpdateStatusMessage.UPDATE_APPLY:
          return stringProvider.GetString("Update_Updating");
        case UpdateStatusMessage.UPDATE_APPLIED:
          return stringProvider.GetString("Update_UpdateCompleted");
        case UpdateStatusMessage.UPDATE_IDLE:
          return stringProvider.GetString("Update_Idle");
        case UpdateStatusMessage.UPDATE_IDLE_LAST_UPDATE_FAILED:
          return stringProvider.GetString("Update_IdleLastUpdateFailed");
        case UpdateStatusMessage.UPDATE_IDLE_LAST_UPDATE_SUCCEEDED:
          return stringProvider.GetString("Update_IdleLastUpdateSucceeded");
        default:
          return stringProvider.GetString("Update_Unknown");
      }
    }

    public static string ConvertUpdateStatusConstToIcon(UpdateStatusMessage status)
    {
      // Downloaded, applied and last-succeeded share the success image, and unknown values use the
      // idle image. The paths climb two folders, so they resolve only from pages at that depth
      // below the Img folder's parent.
      switch (status)
      {
        case UpdateStatusMessage.UPDATING_PROGRESS:
          return "<img src='../../Img/update_download.gif' />";
        case UpdateStatusMessage.UPDATE_DOWNLOADED:
          return "<img src='../../Img/update_success.gif' />";
        case UpdateStatusMessage.UPDATE_APPLY:
          return "<img src='../../Img/update_applying.gif' />";
        case UpdateStatusMessage.UPDATE_APPLIED:
          return "<img src='../../Img/update_success.gif' />";
        case UpdateStatusMessage.UPDATE_IDLE:
          return "<img src='../../Img/update_idle.gif' />";
        case UpdateStatusMessage.UPDATE_IDLE_LAST_UPDATE_FAILED:
          return "<img src='../../Img/update_fail.gif' />";
        case UpdateStatusMessage.UPDATE_IDLE_LAST_UPDATE_SUCCEEDED:
          return "<img src='../../Img/update_success.gif' />";
        default:
          return "<img src='../../Img/update_idle.gif' />";
      }
    }

    public static string ConvertLicensingStatusToString(LicensingStatus status, MEStringsProvider stringProvider)
    {
      // Unknown status values read as not licensed.
      switch (status)
      {
        case LicensingStatus.LS_NOT_LICENSED:
          return stringProvider.GetString("/VirusscanList_aspx.NotLicensed");
        case LicensingStatus.LS_LICENSED:
          return stringProvider.GetString("licensed");
        case LicensingStatus.LS_EVALUATION:
          return stringProvider.GetString("/VirusscanList_aspx.EvaluationLicense");
        case LicensingStatus.LS_EVALUATION_EXPIRED:
          return stringProvider.GetString("/VirusscanList_aspx.EvaluationExpired");
        default:
          return stringProvider.GetString("/VirusscanList_aspx.NotLicensed");
      }

    }
    /// <summary>
    /// Helper fuction to convert update engines to display names.
    /// </summary>
    public static string ConvertUpdateEngineToString(EngineEnum engine, MEStringsProvider stringProvider)
    {
      // Three engines get fixed product names and the rest get localized module names; an unknown
      // engine gives an empty string.
      switch (engine)
      {
        case EngineEnum.UWD:
          return "BitDefender AntiVirus";
        case EngineEnum.EWD:
          return "Avira AntiVirus";
        case EngineEnum.UPDATE_SOPHOS_DB:
          return "Sophos AntiVirus";
        case EngineEnum.UPDATE_AS_BW:
          return stringProvider.GetString("SpamRazerModule");
        case EngineEnum.UPDATE_CS_WD_DB:
          return stringProvider.GetString("AntiPhishingModule");
        case EngineEnum.UPDATE_CS_BODY:
          return stringProvider.GetString("BayesianModule");
        default:
          return "";
      }
    }

    /// <summary>
    /// Depth-first search that checks the control itself before its children and returns the first
    /// match in that order. IDs are compared case-insensitively via ToLowerInvariant. Because it
    /// walks Controls directly, it crosses naming containers, unlike Control.FindControl. A null
    /// start returns null.
    /// </summary>
    public static Control FindControl(Control control, string controlID)
    {
      if (control == null)
      {
        return null;
      }
      if ((control.ID != null) && (control.ID.ToLowerInvariant() == controlID.ToLowerInvariant()))
      {
        return control;
      }
      Control target = null;

      if (control.HasControls())
      {
        foreach (Control child in control.Controls)
        {
          // Stops at the first child subtree that yields a match.
          target = FindControl(child, controlID);
          if (target != null)
          {
            break;
          }
        }
      }
      return target;
    }
  }
}
