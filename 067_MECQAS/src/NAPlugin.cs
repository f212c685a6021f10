/*
 * Acts as the host plugin that turns an item's infringed rules into notifications. ProcessItem
 * gathers each rule's display name into an <infringedrules> fragment and ORs together the rules'
 * notify-user and notify-manager flags. If either flag is set, FillNotificationInfo refreshes the
 * cached manager address and local-domain table from the rule database, ConstructXmlProperties
 * builds the <properties> document, and the Notifier sends the manager and user messages. Init
 * must run first; the rule database is either injected or created on the first ProcessItem.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Diagnostics;
using MEC.ConfigurationServices;

namespace MEC.QAS
{
    public class NAPlugin : IPlugin
    {
        private const string RuleXmlTemplate = "<rule><![CDATA[{0}]]></rule>";

        private const string RuleDisplayNameKey = "DISPLAYNAME";
        private const string RuleNotifyUserKey = "NOTIFYUSER";
        private const string RuleNotifyManagerKey = "NOTIFYMANAGER";

        private const string RuleConfigRuleId = "Rule://general/<General>";
        private const string RuleManagerEmailKey = "MANAGEREMAIL";
        private const string RuleLocalDomainKey = "LOCALDOMAIN";

        private const string PropertiesXmlOpening = "<properties>";
        private const string PropertiesXmlClosing = "</properties>";

        private const string InfringedRulesXmlTemplate = "<infringedrules>{0}</infringedrules>"; 

        private const string Category = "NAPlugin";

        /// <summary>
        /// Maps each local domain to true; the OrdinalIgnoreCase comparer makes IsLocal lookups
        /// case-insensitive, so 'Example.COM' matches 'example.com'.
        /// </summary>
        private readonly Hashtable _hashLocalDomains = new Hashtable(StringComparer.OrdinalIgnoreCase);

        private IRuleDb _config;
        
        private string _managerEmail;
        private INAPluginManager _nAPluginManager;
        private INotifier _notifier;
        /// <summary>
        /// USN of the configuration last loaded into _managerEmail and the domain table; -1 means
        /// nothing is loaded yet.
        /// </summary>
        private int _usn = -1;
        
        public NAPlugin()
            : this(null)
        {
        }

        public NAPlugin(IRuleDb config = null)
        {
            _config = config;
        }
  
        /// <summary>
        /// ProcessItem relies on this having run, because _nAPluginManager and _notifier are
        /// assigned only here. Always returns true.
        /// </summary>
        public bool Init(IHost Host)
        {
            Trace.WriteLine("Initializing...", Category);

            _nAPluginManager = new NAPluginManager(Host, Category);
            _notifier = new Notifier(Host, Category);
            
            Trace.WriteLine("Initializing...ok", Category);
            return true;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null item or rule table; otherwise returns true and
        /// leaves flags as they were.
        /// </summary>
        public bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags)
        {
            ValidateProcessItemParameters(item, infringedRules);

            Trace.WriteLine("ProcessItem: >>", Category);
            Trace.WriteLine(String.Format("ProcessItem: message-id[{0}]", item.Properties[ItemSchema.PROPID_ItemMessageId]), Category);

            // Created once, on the first item, when no rule database was supplied to the
            // constructor.
            if (_config == null)
            {
                Trace.WriteLine("ProcessItem: creating CS instance...", Category);

                var remotingActivator = new RemotingActivator();
                _config = (IRuleDb)remotingActivator.GetObject(typeof(IRuleDb));
            }

            bool isNeedToNotify = false;
            bool isNeedToNotifyUser = false;
            bool isNeedToNotifyManager = false;
            var infringedRulesStringBuilder = new StringBuilder(2048);

            // Every rule is closed once read. NOTIFYUSER and NOTIFYMANAGER must hold booleans or
            // the casts throw; a rule asking only for the user and another only for the manager
            // together trigger both messages.
            foreach (IRule ruleToProcess in infringedRules.Values)
            {
                infringedRulesStringBuilder.AppendFormat(RuleXmlTemplate, EscapeCData(ruleToProcess.GetValue(RuleDisplayNameKey)));

                bool notifyUser = (bool) ruleToProcess.GetValue(RuleNotifyUserKey);
                bool notifyManager = (bool) ruleToProcess.GetValue(RuleNotifyManagerKey);

                isNeedToNotify = isNeedToNotify || notifyManager || notifyUser;
                isNeedToNotifyManager = isNeedToNotifyManager || notifyManager;
                isNeedToNotifyUser = isNeedToNotifyUser || notifyUser;

                ruleToProcess.Close();
            }

            // With no notifying rule, including an empty rule table, no configuration is read and
            // no XML is built.
            if (isNeedToNotify)
            {
                FillNotificationInfo();

                Trace.WriteLine("ProcessItem: creating notification data...", Category);
                string xmlPropertiesString = ConstructXmlProperties(item, infringedRulesStringBuilder.ToString());

                if (isNeedToNotifyManager)
                {
                    _notifier.NotifyManager(xmlPropertiesString, _managerEmail);
                }

                if (isNeedToNotifyUser)
                {
                    _notifier.NotifyUser(item, _hashLocalDomains, xmlPropertiesString, _managerEmail);
                }
            }

            Trace.WriteLine("ProcessItem: <<", Category);
            return true;
        }

        public bool Uninit()
        {
            Trace.WriteLine("Uninit: ok", Category);
            return true;
        }

        /// <summary>
        /// Convert.ToString gives an empty string for null; 'a]]&gt;b' becomes
        /// 'a]]]]&gt;&lt;![CDATA[&gt;b', which still reads back as 'a]]&gt;b' inside the CDATA
        /// template.
        /// </summary>
        private static string EscapeCData(object value)
        {
            return Convert.ToString(value).Replace("]]>", "]]]]><![CDATA[>");
        }

        private static void ValidateProcessItemParameters(Item item, IDictionary infringedRules)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (infringedRules == null)
            {
                throw new ArgumentNullException("infringedRules");
            }
        }

        /// <summary>
        /// Reloads only when the database USN differs from the cached one or is -1: with _usn at 5,
        /// a reported 5 skips the read and 6 reloads. Failures are traced and rethrown, and the
        /// finally block closes whatever COM objects were obtained.
        /// </summary>
        private void FillNotificationInfo()
        {
            IRule rule = null;
            IRuleValueList localDomainlist = null;
            try
            {
                int usn = (int)_config.GetDBValue(RuleDBValue.Usn);
                if (usn == -1 || usn != _usn)
                {
                    Trace.WriteLine("ProcessItem: reading manager email...", Category);

                    rule = _config.Read(RuleConfigRuleId);

                    // IsLocal locks the same SyncRoot when given this table, so lookups wait for
                    // the clear and refill; _usn is set last, so a failed fill is retried on the
                    // next item.
                    lock (_hashLocalDomains.SyncRoot)
                    {
                        _managerEmail = rule.GetValue(RuleManagerEmailKey).ToString();
                        _hashLocalDomains.Clear();
                        localDomainlist = GetAndFillLocalDomains(rule);
                        _usn = usn;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("ERROR: failed to reload configuration: {0}", e.ToString()), Category);
                throw;
            }
            finally
            {
                if (localDomainlist != null)
                {
                    localDomainlist.Close();
                }

                if (rule != null)
                {
                    rule.Close();
                }
            }
        }

        /// <summary>
        /// Repeated domains, or ones differing only in case, collapse into one key. The open list
        /// is returned for the caller's finally to close; after a COM failure it is closed here
        /// instead, and the caller's variable stays null.
        /// </summary>
        private IRuleValueList GetAndFillLocalDomains(IRule rule)
        {
            Trace.WriteLine("ProcessItem: reloading local domains...", Category);
            IRuleValueList ruleValues = null;
            try
            {
                ruleValues = rule.GetValueEx(RuleLocalDomainKey);

                for (int index = 0; index < ruleValues.Count; index++)
                {
                    string domain = ruleValues.GetValue(RuleLocalDomainKey, index).ToString();

                    _hashLocalDomains[domain] = true;
                }
            }
            catch (COMException e)
            {
                Trace.WriteLine(String.Format("ERROR: ProcessItem: failed to reload localdomains[{0}, {1}]. More details: {2}", e.ErrorCode, e.Message, e.ToString()), Category);
                if (ruleValues != null)
                {
                    ruleValues.Close();
                }
                throw;
            }

            Trace.WriteLine("ProcessItem: reloading local domains...ok", Category);

            return ruleValues;
        }

        /// <summary>
        /// Order is fixed: the item's property elements with &lt;itemrecipients&gt;, then the
        /// action and date fields, then &lt;infringedrules&gt;, all inside &lt;properties&gt;;
        /// blank fragments are skipped.
        /// </summary>
        private string ConstructXmlProperties(Item item, string infringedRulesString)
        {
            var propsXmlBuilder = new StringBuilder();

            propsXmlBuilder.Append(PropertiesXmlOpening);

            string xmlPropsFromCollection = _nAPluginManager.ConvertPropsToXML(item.Properties);

            if (!String.IsNullOrWhiteSpace(xmlPropsFromCollection))
            {
                propsXmlBuilder.Append(xmlPropsFromCollection);
            }

            string customProps = _nAPluginManager.GetCustomProps(item);

            if (!String.IsNullOrWhiteSpace(customProps))
            {
                propsXmlBuilder.Append(customProps);
            }

            propsXmlBuilder.AppendFormat(InfringedRulesXmlTemplate, infringedRulesString);

            propsXmlBuilder.Append(PropertiesXmlClosing);

            return propsXmlBuilder.ToString();
        }
    }
}
