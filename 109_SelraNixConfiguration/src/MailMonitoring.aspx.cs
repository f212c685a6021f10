/*
 * Backs the page that edits one mail monitoring entry, whose tabs hold the General and Exceptions
 * user controls. Page_Load checks the licence, localizes the tab titles and stores the
 * query-string Id and a localized default name in static properties, because the page's static web
 * methods cannot reach the page instance. Script in the browser then calls Load to get the entry
 * (defaults when Id is "new", otherwise the stored entry) and Save to post the edited fields back
 * as URL-encoded strings. Save rebuilds the rules and both exception lists from comma and pipe
 * delimited text, resolves user entries through the remoting helper and writes the whole entry
 * back. Load and Save depend on Page_Load having run first in the same session.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI.WebControls;
using SelraNix.Configuration;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class MailMonitoring : System.Web.UI.Page
    {
        protected Label expiry_label;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected MailMonitoringGeneral pv1;
        protected RadPageView Pageview2;
        protected MailMonitoringExceptions Pv2;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Session key under which the Id from the query string is kept between Page_Load and the
        /// later web method calls.
        /// </summary>
        private const String IdSessionKey = "MailMonitoring.Id";

        /// <summary>
        /// The value lives in the session, not in a static field, so each browser session sees its
        /// own entry; with no HttpContext or session the getter yields null and the setter does
        /// nothing.
        /// </summary>
        public static String ID
        {
            get
            {
                return HttpContext.Current?.Session?[IdSessionKey] as String;
            }
            set
            {
                var session = HttpContext.Current?.Session;
                if (session != null)
                {
                    session[IdSessionKey] = value;
                }
            }
        }
        /// <summary>
        /// Localized name for a new entry; unlike ID this is a plain static, so one value is shared
        /// by every request and holds whatever the most recent Page_Load wrote.
        /// </summary>
        public static String NewMailMonitoring { get; set; }

        /// <summary>
        /// The strings provider is initialized here so it is set up before Page_Load asks it for
        /// texts.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
             this.StringsProvider1.EndInit();
        
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string lblString = "";
            // GetPageLicenseInfo fills lblString through ref; a false result disables the whole
            // multipage, while any returned text is shown in the expiry label whether or not the
            // check passed.
            if (!MasterClass.GetPageLicenseInfo(ref lblString, FeatureType.Any, StringsProvider1))
            {
                this.RadMultiPage1.Enabled = false;
            }
            if (lblString.Length > 0)
            {
                expiry_label.Text = lblString;
                expiry_label.Visible = true;
            }

            // Tabs are found by their Value, and only their displayed Text is replaced with the
            // localized string.
            this.RadTabStrip1.Tabs.FindTabByValue("General").Text = this.StringsProvider1.GetString("/MailMonitoring_aspx.GeneralTab");
            this.RadTabStrip1.Tabs.FindTabByValue("Exceptions").Text = this.StringsProvider1.GetString("/MailMonitoring_aspx.ExceptionsTab");

            // Kept in session so the static Load and Save know which entry the browser is editing;
            // "new" means a new entry, and anything else is parsed as an integer id.
            ID = Request.QueryString["Id"];
            NewMailMonitoring = this.StringsProvider1.GetString("/MailMonitoring_aspx.NewMailMonitoring"); // because page methods are static and cannot reference this.StringsProvider1.GetString() directly
        }

        /// <summary>
        /// Session is enabled so that ID can be read. For "new" it returns an inbound entry named
        /// with NewMailMonitoring, with an empty group as the monitored object; otherwise it
        /// returns the stored entry for the numeric Id.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static MailMonitoringObj Load()
        {
            MailMonitoringObj obj = new MailMonitoringObj();

            // ToLowerInvariant makes the "new" test ignore letter case, which matches the
            // OrdinalIgnoreCase test in Save.
            if (ID.ToLowerInvariant() == "new")
            {
                obj.Direction = MailMonitoringDirection.Inbound; // default to in
                obj.Name = NewMailMonitoring; // string does not get passed by reference but by value, therefore the only option is to extend the class with a static property
                obj.User.ObjectType = MailMonitoringObjectType.Group; // default to group
                obj.User.Object = string.Empty; // no groups implemented in MailEssentials
            }
            else
            {
                // Int32.Parse throws for a non-numeric Id, and that exception goes back to the
                // calling script.
                obj = MasterClass.GetRemotingHelperInstance().GetMailMonitoringInfo(Int32.Parse(ID));
            }

            return obj;
        }

        /// <summary>
        /// Every field arrives URL-encoded. Rules are a comma-separated list of
        /// id|senderType|sender|recipientType|recipient entries, and each exception list holds
        /// id|type|object entries; blank entries between commas are skipped. The type integers are
        /// cast straight to MailMonitoringObjectType, and each User-typed object is resolved to a
        /// display value.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void Save(String name, Int32 direction, Int32 userType, String userGroupOrEmail, String rules, String senderExceptions, String recipientExceptions)
        {
            try
            {
                // All text arguments are decoded first, because the parsing below works on the
                // plain comma and pipe characters.
                var urlDecodedName = System.Web.HttpUtility.UrlDecode(name);
                userGroupOrEmail = System.Web.HttpUtility.UrlDecode(userGroupOrEmail);
                rules = System.Web.HttpUtility.UrlDecode(rules);
                senderExceptions = System.Web.HttpUtility.UrlDecode(senderExceptions);
                recipientExceptions = System.Web.HttpUtility.UrlDecode(recipientExceptions);
                // The name is decoded, then trimmed and stripped of angle brackets; a blank name
                // is stored as an empty string.
                name = SanitizeRuleName(urlDecodedName);
                MailMonitoringObj objMailMonitoring = new MailMonitoringObj();

                // isNewRule is handed to SetMailMonitoringInfo to mark whether this entry is new.
                bool isNewRule = true;
                if (!String.Equals(ID, "new", StringComparison.OrdinalIgnoreCase))
                {
                    // For an existing entry the parsed Id is only used to fetch the stored object,
                    // which replaces the blank one. Fields not posted here, such as IsEnabled,
                    // keep their stored values; only a new entry gets IsEnabled set to true.
                    objMailMonitoring.Id = Int32.Parse(ID);
                    objMailMonitoring = MasterClass.GetRemotingHelperInstance().GetMailMonitoringInfo(objMailMonitoring.Id);
                    isNewRule = false;
                }
                else
                {
                    objMailMonitoring.IsEnabled = true;
                }

                objMailMonitoring.Name = name;
                objMailMonitoring.Direction = (MailMonitoringDirection) direction;
                objMailMonitoring.User.ObjectType = (MailMonitoringObjectType) userType;
                objMailMonitoring.User.Object = userGroupOrEmail;

                String[] rulesList = rules.Split(',');

                // The posted rules replace the stored ones entirely, so a rule absent from the
                // text is gone after the save.
                objMailMonitoring.Rules.Clear();
                foreach (String rule in rulesList)
                {
                    if (!String.IsNullOrWhiteSpace(rule))
                    {
                        // An entry needs at least five pipe-separated parts with numeric first,
                        // second and fourth parts; otherwise the parse throws, the outer catch
                        // handles it and the whole save fails.
                        String[] tempRule = rule.Split('|');
                        MailMonitoringRule objRule = new MailMonitoringRule();
                        objRule.Id = Int32.Parse(tempRule[0]);
                        objRule.Sender.ObjectType = (MailMonitoringObjectType) Int32.Parse(tempRule[1]);
                        objRule.Sender.Object = tempRule[2];

                        // resolve user/group
                        if (objRule.Sender.ObjectType == MailMonitoringObjectType.User)
                        {
                            // A User-typed sender is looked up through the remoting helper; if the
                            // user is not found, a warning is logged and placeholder text is used
                            // so the rule is still saved.
                            try
                            {
                                objRule.Sender.ResolvedObject = MasterClass.GetRemotingHelperInstance().ResolveUser(objRule.Sender.Object);
                            }
                            catch(UserNotFoundException e)
                            {
                                MasterClass.LogWarning($"User with guid {objRule.Sender.Object} was not found. Probably deleted. Exception: {e}");
                                objRule.Sender.ResolvedObject = "(DELETED USER)";
                            }
                        }

                        // Recipient parts are read and resolved the same way as the sender parts.
                        objRule.Recipient.ObjectType = (MailMonitoringObjectType)Int32.Parse(tempRule[3]);
                        objRule.Recipient.Object = tempRule[4];

                        if (objRule.Recipient.ObjectType == MailMonitoringObjectType.User)
                        {
                            try
                            {
                                objRule.Recipient.ResolvedObject = MasterClass.GetRemotingHelperInstance().ResolveUser(objRule.Recipient.Object);
                            }
                            catch(UserNotFoundException e)
                            {
                                MasterClass.LogWarning($"User with guid {objRule.Recipient.Object} was not found. Probably deleted. Exception: {e}");
                                objRule.Recipient.ResolvedObject = "(DELETED USER)";
                            }
                        }

                        objMailMonitoring.Rules.Add(objRule);
                    }
                }

                // add exceptions

                // sender exceptions
                objMailMonitoring.SenderExceptions.Clear();
                // Sender exceptions use three parts per entry and are rebuilt from scratch like
                // the rules; User entries get the same lookup and placeholder handling.
                String[] excSender = senderExceptions.Split(',');
                foreach (String excTemp in excSender)
                {
                    if (!String.IsNullOrWhiteSpace(excTemp))
                    {
                        String[] temp = excTemp.Split('|');
                        MailMonitoringUserObj obj = new MailMonitoringUserObj();
                        obj.Id = Int32.Parse(temp[0]);
                        obj.ObjectType = (MailMonitoringObjectType)Int32.Parse(temp[1]);
                        obj.Object = temp[2];

                        if (obj.ObjectType == MailMonitoringObjectType.User)
                        {
                            try
                            {
                                obj.ResolvedObject = MasterClass.GetRemotingHelperInstance().ResolveUser(obj.Object);
                            }
                            catch(UserNotFoundException e)
                            {
                                MasterClass.LogWarning($"User with guid {obj.Object} was not found. Probably deleted. Exception: {e}");
                                obj.ResolvedObject = "(DELETED USER)";
                            }
                        }

                        objMailMonitoring.SenderExceptions.Add(obj);
                    }
                }

                // recipient exceptions
                objMailMonitoring.RecipientExceptions.Clear();
                // Recipient exceptions follow the same format and handling as the sender
                // exceptions.
                String[] excRecipient = recipientExceptions.Split(',');
                foreach (String excTemp in excRecipient)
                {
                    if (!String.IsNullOrWhiteSpace(excTemp))
                    {
                        String[] temp = excTemp.Split('|');
                        MailMonitoringUserObj obj = new MailMonitoringUserObj();
                        obj.Id = Int32.Parse(temp[0]);
                        obj.ObjectType = (MailMonitoringObjectType)Int32.Parse(temp[1]);
                        obj.Object = temp[2];

                        if (obj.ObjectType == MailMonitoringObjectType.User)
                        {
                            try
                            {
                                obj.ResolvedObject = MasterClass.GetRemotingHelperInstance().ResolveUser(obj.Object);
                            }
                            catch(UserNotFoundException e)
                            {
                                MasterClass.LogWarning($"User with guid {obj.Object} was not found. Probably deleted. Exception: {e}");
                                obj.ResolvedObject = "(DELETED USER)";
                            }
                        }

                        objMailMonitoring.RecipientExceptions.Add(obj);
                    }
                }


                // This call is reached only after every entry has parsed, so a parse error
                // anywhere means nothing is written.
                MasterClass.GetRemotingHelperInstance().SetMailMonitoringInfo(objMailMonitoring, isNewRule);
            }
            catch (Exception ex)
            {
                // The error is logged with a "Save - " prefix and rethrown so the calling script
                // sees the save fail.
                MasterClass.LogError("Save - " + ex);
                throw;
            }
        }

        /// <summary>
        /// Example: "  &lt;Sales&gt; team " becomes "Sales team"; null, empty or whitespace-only
        /// input becomes an empty string.
        /// </summary>
        private static String SanitizeRuleName(String name)
        {
            name = name?.Trim();
            return String.IsNullOrWhiteSpace(name)
                       ? String.Empty
                       : name.Replace("<", String.Empty).Replace(">", String.Empty);

        }
    }
}
