/*
 * Splits a mail item between two groups of recipients according to its infringed rules. Recipients
 * the rule check leaves uncovered are taken off the item and, when any rule blocks, get a
 * resubmitted copy of the raw message together with the item's non-local recipients. ProcessItem
 * drives this: it refreshes the cached local domains, filters the rules, resolves rule users to
 * lowercase SMTP addresses through per-source user locators, checks the sender, then partitions
 * local recipients and rewrites the item. Init must run first to set the rule database, registry
 * path and remoting helper, and Uninit closes cached locators. The INI and registry readers at the
 * end feed Init and LookupUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

using MEC;
using MEC.ConfigurationServices;

using Microsoft.Win32;
using static LANDETRO.Common.PrivateProfile;

using System.Diagnostics;
using System.Linq;

using MEC.NotificationServices;
using MEC.Configuration.Base;

namespace MEC.QAS
{
    /// <summary>
    /// One instance keeps state across ProcessItem calls: local domains tied to a database change
    /// number, and user locators tied to item source ids. Each of these caches is guarded by a lock
    /// on its own table.
    /// </summary>
    public class RAPlugin : MEC.QAS.IPlugin
    {
        /// <summary>
        /// Trace category used by this class's log lines.
        /// </summary>
        private const string _cat = "RAPlugin";

        private static readonly List<String> SupportedRoutingRules = new List<string>{"contentchecking",
			"advancedfiltering",
			"attachauth"};
		
        // main host object
        private MEC.QAS.IHost _host;

        // configuration database objects
        private MEC.ConfigurationServices.IRuleDb _cfg;
		/// <summary>
		/// Set in Init after the INI read. If that read throws first, this stays null, LookupUser's
		/// GetADSettings call fails into its catch, and every locator creation returns null.
		/// </summary>
		private IRemotingHelper remotingHelper;

        // extras
        private object _tempFix = new object();

        // directory services objects
        private Guid guidADCache = new Guid("D6EA9240-4E0F-4a00-BEE4-4F9EAB0EF093");	// LANDETRO AD cache

        /// <summary>
        /// Lowercase local domain names mapped to true. LoadLocalDomains fills it and IsLocal reads
        /// it, both under a lock on this table, because a reload clears it before refilling.
        /// </summary>
        private Hashtable _localDomains = new Hashtable();
        /// <summary>
        /// Change number of the configuration last loaded into _localDomains; -1 means nothing is
        /// loaded yet. LoadLocalDomains reloads whenever the database value differs from it or is
        /// itself -1.
        /// </summary>
        private int _iUSN = -1;
        /// <summary>
        /// Key under the local machine 32-bit registry view that holds per-source locator settings.
        /// It is read from registrykey.ini in Init and stays empty if that fails.
        /// </summary>
        private string _sRegistryPath = string.Empty;
        /// <summary>
        /// Opened user locators keyed by the item's uint source id. It is locked together with
        /// _hashGuids and its entries are closed in Uninit.
        /// </summary>
        private Hashtable _hashDS = new Hashtable();
        /// <summary>
        /// CLSID each cached locator was created from, under the same keys as _hashDS. LookupUser
        /// compares it with guidADCache to choose which properties to read.
        /// </summary>
        private Hashtable _hashGuids = new Hashtable();

        //-------------------------------------------------------------------

        public RAPlugin()
        {
        }

        //-------------------------------------------------------------------

        public bool Init(IHost Host)
        {
            Trace.WriteLine("Init: >>", _cat);

            _host = Host;

            // init configuration database
			var activator = new RemotingActivator();
            // GetRuleDb is virtual, so a subclass can supply the rule database. It is obtained
            // before the INI read, so a failing INI still leaves _cfg set.
            this._cfg = GetRuleDb(activator);
			
            // registry path
            try
            {
                // ProductPath names the folder holding registrykey.ini. The emailsecuritykey entry
                // of its registrykey section becomes _sRegistryPath, or an empty string when
                // absent.
                string sPath = ConfigurationSettings.AppSettings["ProductPath"];
                IniFile ini = new IniFile(Path.Combine(sPath, @"registrykey.ini"));
				ini.Section = "registrykey";
                _sRegistryPath = ini.GetStrVal("emailsecuritykey", "");
                Trace.WriteLine("Init: registry path: " + _sRegistryPath, _cat);
				
				remotingHelper = activator.GetObject<IRemotingHelper>();
            }
            catch(Exception ex)
            {
                Trace.WriteLine(String.Format("ERROR: Init: failed to extract registry path[{0}]", ex.ToString()), _cat);
            }

            Trace.WriteLine("Init: <<", _cat);
            // Success is reported even when the registry path or remoting helper could not be
            // read; those failures are only traced.
            return true;
        }

        /// <summary>
        /// Resolves IRuleDb through the remoting activator. Overriding it changes where
        /// LoadLocalDomains reads its change number and general settings.
        /// </summary>
        protected virtual IRuleDb GetRuleDb(RemotingActivator activator)
        {
            return (IRuleDb) activator.GetObject(typeof (IRuleDb));
        }

        //-------------------------------------------------------------------

        public bool ProcessItem(Item item, System.Collections.Hashtable infringedRules, ref PluginFlags flags)
        {
            Trace.WriteLine("Process: >>", _cat);

            // Exceptions, such as a failed domain reload, are not caught here and reach the host.
            // Otherwise every path returns true, and the outcome is carried by the item's
            // properties and flags.
            try
            {
                // reload local domains if needed
                LoadLocalDomains();

                // analyze server, direction and protocol to determine applying rules
                Trace.WriteLine("Process: checking infringed rules...", _cat);

                // go over all rules and build a list that contains all applying 
                // rules thus eliminating those that do not need to be checked
                bool bBlocked = false;
                
                // Maps each rule still to be checked to the lowercase addresses of its users. The
                // lists start empty and ResolveRuleEmails fills them.
                var rulesToCheck = new Dictionary<IRule, List<string>>();

                foreach (IRule rule in infringedRules.Values)
                {
                    // One blocking rule is enough to set bBlocked, which later decides whether the
                    // raw message is resubmitted. Only rules visited before a loop break are
                    // counted.
                    if((bool)rule.GetValue("BLOCK") == true)
                        bBlocked = true;

                    // A single rule type outside SupportedRoutingRules empties the set and ends
                    // the loop. The count check below then returns with the item untouched, even
                    // when the other rules do support routing.
                    if( IsRuleSupportsRouting(rule) == false)
                    {
                        // if a rule that does not support routing is found
                        // shortcut the processing - leave alone the traffic
                        // for now

                        rulesToCheck.Clear();
                        break;
                    }

                    // An exclusion rule with no users excludes nobody and is dropped. A
                    // non-exclusion rule with no users is kept, and with its empty list it counts
                    // every recipient as not covered.
                    if(IsUserPresentInRule(rule) == false && Exclude(rule))
                    {
                        // the rule contains no users at all
                        Trace.WriteLine(String.Format("Process: Rule with empty exclusion found [{0}]", rule.GetValue("RECORDID")), _cat);
                        continue;
                    }

                    rulesToCheck.Add(rule, new List<string>());
                    Trace.WriteLine(String.Format("Process: Adding rule [{0}] for checking", rule.GetValue("RECORDID")), _cat);
                }

                // Reached with nothing to do when a non-routing rule cleared the set or when every
                // rule was an empty exclusion.
                if(rulesToCheck.Count == 0)
                {
                    Trace.WriteLine("Process: no rules to check were found", _cat);
                    return true;
                }

                var emailRecipients = new List<string>();
				var remoteEmailRecipients = new List<String>();
                string emailSender = null;

                // The lists are passed by ref because the callee replaces them with de-duplicated
                // copies. The sender comes back empty when it is absent or not in a local domain.
                ResolveEmailSenderAndRecipients(item, ref emailRecipients, ref remoteEmailRecipients, ref emailSender);
                // Fills each rule's address list in rulesToCheck in place, before the sender and
                // recipient checks read those lists.
                var resolvedRuleUsersAndEmails = ResolveRuleEmails(rulesToCheck, item);
				
                // If the rules apply to a local sender, the item is left as it is.
                if(IsSenderBlocked(emailSender, rulesToCheck)) {
                    return true;
                }

                var newItemPropsRecipients = new StringBuilder();
				// Recipients the rules do not cover come back as finalLocalUsers. All other local
				// recipients are appended to newItemPropsRecipients as "SMTP:address;" entries and
				// stay on the item.
				var finalLocalUsers = CrossCheckRecipients(emailRecipients, rulesToCheck, ref newItemPropsRecipients);
				
				// return true if there are no local recipients left and no need to
				// reroute to another smtp server. Indicates that no content rules are infringed
                if (finalLocalUsers.Count == 0 && remoteEmailRecipients.Count == 0)
                {
                    Trace.WriteLine("Process: none of the item's recipients are excluded", _cat);
                    return true;
                }

                // A false result means the raw file was missing or could not be submitted; the
                // item then keeps its original recipients.
                if (!SubmitEmail(bBlocked, item, finalLocalUsers, remoteEmailRecipients, ref newItemPropsRecipients, ref flags))
                {
                    return true;
                }
            }
            finally
            {
                Trace.WriteLine("Process: <<", _cat);
            }

            return true;
        }

        /// <summary>
        /// creates a new email containing the remaining local users
        /// </summary>
		/// <returns>
		/// whether processing of this email should continue
		/// </returns>
        private bool SubmitEmail(bool bSubmitRawContent, Item item, List<string> finalUsers, List<string> remoteEmailRecipients, ref StringBuilder sb, ref PluginFlags flags)
        {
            // bSubmitRawContent is ProcessItem's bBlocked, so a copy goes to the split-off
            // recipients only when some rule blocks.
            if (bSubmitRawContent)
            {
                Trace.WriteLine("Process: submitting raw content...", _cat);

                // The property holds a file name resolved under
                // SuitePath\EmailSecurity\MiddleQueue. If that name were rooted, Path.Combine
                // would keep it unchanged.
                string sRawData = (string)item.Properties[ItemSchema.PROPID_ItemRawDataFile];

                if (sRawData == null || sRawData.Length == 0)
                {
                    Trace.WriteLine("Process: raw data was not supplied", _cat);
                    // Returning false makes ProcessItem skip the recipient rewrite below, so the
                    // item keeps its original To and Cc.
                    return false;
                }

                sRawData = Path.Combine(ConfigurationSettings.AppSettings["SuitePath"], Path.Combine("EmailSecurity", "MiddleQueue", sRawData));
                Trace.WriteLine(String.Format("Process: raw data path [{0}]", sRawData), _cat);

                if (!File.Exists(sRawData))
                {
                    Trace.WriteLine(String.Format("Process: raw data[{0}] does not exist", sRawData), _cat);
                    return false;
                }

                try
                {
                    // One 256 KiB buffer is reused for every read.
                    Byte[] rgChunk = new Byte[256 * 1024];
                    using (var msg = new MessageObject())
                    {
                        using (var fs = new FileStream(sRawData, FileMode.Open, FileAccess.Read))
                        {
                            while (true)
                            {
                                int cbRead = fs.Read(rgChunk, 0, 256 * 1024);
                                if (cbRead == 0)
                                    break;

                                // Write is given a whole array with no length, so a short read is
                                // copied into an exact-size array first. For example, a 600 KiB
                                // file is written as 256, 256 and then 88 KiB.
                                if (cbRead < 256 * 1024)
                                {
                                    var rgRead = new Byte[cbRead];
                                    Array.Copy(rgChunk, 0, rgRead, 0, cbRead);

                                    msg.Write(rgRead);
                                }
                                else
                                    msg.Write(rgChunk);
                            }
                        }
                        msg.Flush();

                        // The copy keeps the item's original sender and goes to the uncovered
                        // local users plus every non-local recipient, all lowercased.
                        var me = new MessageEnvelope();
                        me.Sender = (string)item.Properties[ItemSchema.PROPID_ItemSenderEmailAddress];

                        foreach (var finalUser in finalUsers)
                            me.AddRecipient(finalUser.ToLowerInvariant());
							
						foreach (var remoteRecipient in remoteEmailRecipients)
                            me.AddRecipient(remoteRecipient.ToLowerInvariant());

                        msg.Submit(me);
                    }
                }
                catch (Exception ex)
                {
                    // Any read, write or submit error is traced and reported as false, which
                    // leaves the item's recipients unchanged.
                    Trace.WriteLine(String.Format("ERROR: Process: failed to create message[{0}]", ex.ToString()), _cat);
                    return false;
                }

                Trace.WriteLine("Process: message was routed", _cat);
            }
            else
            {
                Trace.WriteLine("Process: raw content submission is not necessary", _cat);
            }

            // sb holds the local recipients the rules still apply to. When it is empty nothing
            // remains for the original item, so the Stop flag ends the chain.
            if (sb.Length == 0)
            {
                Trace.WriteLine("Process: no more recipients left, stopping processing chain", _cat);

                // if there are no more recepients -> stop all
                // no point in continuing for what is left is part of the previous message
                flags |= PluginFlags.Stop;
            }

            // update recipients by setting unaffected recepients
            item.Properties[ItemSchema.PROPID_ItemAddrTo] = sb.ToString();
            // Cc is cleared because its addresses were already merged into the list rebuilt into
            // To. After this, the item carries only the covered local recipients, whether or not a
            // copy was submitted.
            item.Properties[ItemSchema.PROPID_ItemAddrCc] = null;
            return true;
        }

        //-------------------------------------------------------------------

        private List<string> CrossCheckRecipients(List<String> localEmailRecipients, Dictionary<IRule, List<string>> rulesToCheck, ref StringBuilder newItemPropsRecipients)
        {
            Trace.WriteLine("Process: starting recipient check...", _cat);

            List<string> finalLocalUsers = new List<string>();

            // go over all local users and check if they are not in the infringed rules
            foreach (string sLocalUser in localEmailRecipients)
            {
                // Counts the rules found not to apply to this user. The user is split off only if
                // the count reaches the number of rules.
                int iFoundRules = 0;

                foreach (KeyValuePair<IRule, List<string>> rules in rulesToCheck)
                {
                    // For an exclusion rule, a listed user is counted and the scan stops. An
                    // unlisted user is not counted and the scan moves to the next rule.
                    if (Exclude(rules.Key))
                    {
                        if (rules.Value.Contains(sLocalUser) == false)
                        {
                            continue;
                        }

                        Trace.WriteLine(String.Format("Process: user [{0}] was excluded", sLocalUser), _cat);
                        ++iFoundRules;
                        break;
                    }
                    else
                    {
                        // For any other rule, a listed user stops the scan uncounted, so that user
                        // stays on the item. An unlisted user is counted.
                        bool bSaveUser = true;

                        if (rules.Value.Contains(sLocalUser) == true)
                        {
                            Trace.WriteLine(String.Format("Process: user [{0}] was included", sLocalUser), _cat);

                            bSaveUser = false;
                            break;
                        }

                        if (bSaveUser)
                        {
                            ++iFoundRules;
                        }
                    }
                }

                // Trace with rules [X exclusion, Y other]: a user listed in X counts 1 and stops;
                // 1 != 2, so the user stays. A user in neither counts 0 + 1 = 1 and also stays.
                // With one non-exclusion rule, an unlisted user gives 1 == 1 and is split off. For
                // several rules, the result follows the dictionary's enumeration order.
                if (iFoundRules == rulesToCheck.Count)
                {
                    finalLocalUsers.Add(sLocalUser.ToLowerInvariant());
                    continue;
                }

                // append this user to the final recepient list
                newItemPropsRecipients.AppendFormat("SMTP:{0};", sLocalUser);
            }

            return finalLocalUsers;
        }

        //-------------------------------------------------------------------

        private bool IsSenderBlocked(string emailSender, Dictionary<IRule, List<string>> rulesToCheck)
        {
            bool bSaveSender = false;

            // An empty sender, whether absent or non-local, skips the check and returns false.
            if (emailSender.Length > 0)
            {
                Trace.WriteLine("Process: starting sender check...", _cat);

                int iFoundRules = 0;

                // check if sender is not in any of infringing rules
                foreach (KeyValuePair<IRule, List<string>> rules in rulesToCheck)
                {
                    if (Exclude(rules.Key))
                    {
                        if (rules.Value.Contains(emailSender) == false)
                        {
                            continue;
                        }

                        Trace.WriteLine(String.Format("Process: sender [{0}] was excluded", emailSender), _cat);
                        ++iFoundRules;
                        break;
                    }
                    else
                    {
                        bool bSave = true;

                        if (rules.Value.Contains(emailSender) == true)
                        {
                            Trace.WriteLine(String.Format("Process: sender [{0}] was included", emailSender), _cat);
                            bSave = false;
                            break;
                        }

                        if (bSave)
                        {
                            ++iFoundRules;
                        }
                    }
                }

                // Uses the same counting as CrossCheckRecipients but reports the sender when fewer
                // rules than the total were found not to apply. For example, one non-exclusion
                // rule listing the sender gives 0 != 1, so the result is true.
                if (iFoundRules != rulesToCheck.Count)
                {
                    bSaveSender = true;
                }
            }

            if (bSaveSender)
            {
                Trace.WriteLine("Process: a rule applies to sender, exiting...", _cat);
            }

            return bSaveSender;
        }

        //-------------------------------------------------------------------

        private List<string> ResolveRuleEmails(Dictionary<IRule, List<string>> rulesToCheck, Item item)
        {
            var conclusiveRuleUsers = new List<string>();

            foreach (KeyValuePair<IRule, List<string>> ruleSet in rulesToCheck)
            {
                IRule rule = ruleSet.Key;

                // The enumerator is reset and walked inside the same _tempFix lock that
                // IsUserPresentInRule takes, so threads sharing this instance use rule enumerators
                // one at a time.
                IEnumUsers enumIR = rule.EnumUsers();

				lock (_tempFix)
                {
                    // use temporarily a fix to avoid parallel enums/resets
                    enumIR.Reset();
                    while (enumIR.MoveNext())
                    {
                        // translate the rule user into SMTP addresses
                        string ruleUser = enumIR.CurrentUser;

                        // this user can be a resolved Exchange DN
                        var finalUserAndRecipients = LookupUser(item, ruleUser);
						// Every address LookupUser yields for this user is added, lowercased, to
						// the rule's list. A null or empty result is only logged. Duplicates
						// across users do not affect the later Contains checks.
						if(finalUserAndRecipients != null && finalUserAndRecipients.Count > 0) {
							foreach(var email in finalUserAndRecipients) {
								Trace.WriteLine(String.Format("Process: resolved user [{0}]", email),_cat);
								ruleSet.Value.Add(email.ToLowerInvariant());
							}
							continue;
						}
						
                        Trace.WriteLine(String.Format("Process: user with id[{0}] was not found in the users directory", ruleUser), _cat);
                    }
                }
            }

            return conclusiveRuleUsers.Distinct().ToList();
        }

        //-------------------------------------------------------------------

        private void ResolveEmailSenderAndRecipients(Item item, ref List<string> localEmailRecipients, ref List<string> remoteEmailRecipients, ref string emailSender)
        {
            // get the envelope recipients
            StringBuilder sbRecipients = new StringBuilder();
            sbRecipients.Append(item.Properties[ItemSchema.PROPID_ItemAddrTo]);

            if (sbRecipients.Length > 0 &&
                sbRecipients[sbRecipients.Length - 1] != ';')
            {
                sbRecipients.Append(';');
            }

            sbRecipients.Append(item.Properties[ItemSchema.PROPID_ItemAddrCc]);
            if (sbRecipients.Length > 0 &&
                sbRecipients[sbRecipients.Length - 1] == ';')
            {
                sbRecipients.Remove(sbRecipients.Length - 1, 1);
            }

            // The sender is normalised like a recipient. A non-local sender becomes empty, so
            // IsSenderBlocked skips it.
            emailSender = (string)item.Properties[ItemSchema.PROPID_ItemSenderEmailAddress];
            if (emailSender == null)
            {
                emailSender = string.Empty;
            }

            if (emailSender.Length > 0)
            {
                emailSender = ExtractAddress(emailSender).ToLower();
                if (IsLocal(emailSender) == false)
                {
                    emailSender = string.Empty;
                }
            }

            Trace.WriteLine("Process: extracting item recipients... ", _cat);

            // check local domains
            string[] recipients = sbRecipients.ToString().Split(new char[] { ';' });

            sbRecipients = new StringBuilder();

            for (int iItem = 0; iItem < recipients.Length; ++iItem)
            {
                // Each entry is resolved by ExtractAddress, lowercased and sorted by domain. An
                // empty entry, from empty headers or ";;", has no '@' and lands in the remote
                // list.
                string sUserName = ExtractAddress(recipients[iItem]).ToLower();

                if (IsLocal(sUserName) == true)
                {
                    localEmailRecipients.Add(sUserName.ToLowerInvariant());
                    continue;
                }

				remoteEmailRecipients.Add(sUserName.ToLowerInvariant());
            }

            // Reassigning the ref parameters hands the de-duplicated lists back to the caller. The
            // logged count covers local recipients only.
            localEmailRecipients = localEmailRecipients.Distinct().ToList();
			remoteEmailRecipients = remoteEmailRecipients.Distinct().ToList();
			
            Trace.WriteLine(String.Format("Process: extracted {0} item recipients", localEmailRecipients.Count), _cat);
        }

        //-------------------------------------------------------------------

        private bool IsUserPresentInRule(IRule rule)
        {
            bool bRet = false;

            // True as soon as the rule's user enumerator yields one entry. A null enumerator
            // counts as having no users.
            IEnumUsers eur = rule.EnumUsers();

            if (eur != null)
            {
				lock (_tempFix)
                {
                    // use temporarily a fix to avoid parallel enums/resets
                    eur.Reset();
                    while (eur.MoveNext())
                    {
                        bRet = true;
                        break;
                    }
                }
            }

            return bRet;
        }

        //-------------------------------------------------------------------

        private bool IsRuleSupportsRouting(IRule infringedRule)
        {
            // An empty or null rule type never matches, so such a rule stops routing for the whole
            // item.
            string sRuleType = GetRuleType(infringedRule);

            Trace.WriteLine(String.Format("Process: RuleType - {0}", sRuleType), _cat);

            if (SupportedRoutingRules.Contains(sRuleType) == false)
            {
                Trace.WriteLine("Rule type does not support routing, ignoring the rest", _cat);
                return false;
            }

            return true;
        }

        //-------------------------------------------------------------------

        private void LoadLocalDomains()
        {
            IRule ru = null;
            IRuleValueList rvl = null;

            try
            {
                // check if it is really needed
                var rUSN = (int)_cfg.GetDBValue(1);
                // A reload happens on the first call, whenever the stored change number differs,
                // and on every call while the database reports -1.
                if (rUSN == -1 || rUSN != _iUSN)
                {
                    Trace.WriteLine("Process: reading database settings...", _cat);

                    // url emulation is used,since this is the only interface used to read <General>
                    ru = _cfg.Read("Rule://general/<General>");

                    // Clearing and refilling under the lock keeps IsLocal from seeing a partly
                    // filled table. Keys are lowercased to match IsLocal's lookup.
                    lock (_localDomains)
                    {
                        _localDomains.Clear();

                        Trace.WriteLine("Process: reloading local domains...", _cat);
                        try
                        {
                            rvl = ru.GetValueEx("LOCALDOMAIN");
                            for (var i = 0; i < rvl.Count; i++)
                            {
                                _localDomains[rvl.GetValue("LOCALDOMAIN", i).ToString().ToLower()] = true;
                            }
                        }
                        catch (COMException cex)
                        {
                            Trace.WriteLine(String.Format("ERROR: Process: failed to reload localdomains[{0}, {1}]", cex.ErrorCode, cex.ToString()), _cat);
                            // On failure the exception propagates and _iUSN is not updated, so the
                            // next item retries the reload. Until then the table may be empty or
                            // partial, which makes recipients look non-local.
                            throw;
                        }

                        Trace.WriteLine("Process: reloading local domains...ok", _cat);
                    }

                    // Stored only after a complete reload.
                    _iUSN = rUSN;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("ERROR: exception while reading configuration[{0}]", ex.ToString()), _cat);
                throw;
            }
            finally
            {
                // The value list and the general rule are closed on every path, including a failed
                // reload.
                if (rvl != null)
                {
                    rvl.Close();
                }

                if (ru != null)
                {
                    ru.Close();
                }
            }
        }

        //-------------------------------------------------------------------

        private static string GetRuleType(IRule rule)
        {
            string sRuleType = string.Empty;

            try
            {
                sRuleType = rule.GetValue("RULETYPE") as string;
                if (string.IsNullOrEmpty(sRuleType))
                {
                    string sRecordID = rule.GetValue("RECORDID") as string;
                    if (string.IsNullOrEmpty(sRecordID))
                    {
                        return string.Empty;
                    }

                    // shorten URL to extract only the rule type
                    sRuleType = sRecordID.Remove(0, @"Rule://".Length);
                    sRuleType = sRuleType.Remove(sRuleType.IndexOf('/'));
                }
            }
            catch
            {
            }

            return sRuleType;
        }

        //-------------------------------------------------------------------

        private bool Exclude(IRule rule)
        {
            // A missing EXCLUDE value means the rule is not an exclusion. Any other value must
            // unbox to bool or the cast throws.
            object o = rule.GetValue("EXCLUDE");
            return (o != null && (bool)rule.GetValue("EXCLUDE"));
        }

        //-------------------------------------------------------------------

        public bool Uninit()
        {
            System.Diagnostics.Trace.WriteLine("Uninit: >>", _cat);
            _cfg = null;

            // Each cached locator is closed on its own, so one failure does not stop the rest. The
            // caches themselves are not cleared.
            foreach (LANDETRO.UserLookups.IGFIDB ul in _hashDS.Values)
            {
                try
                {
                    ul.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(String.Format("ERROR: Uninit: failed to close ul[{0}]", ex.ToString()), _cat);
                }
            }

            System.Diagnostics.Trace.WriteLine("Uninit: <<", _cat);
            return true;
        }

        //-------------------------------------------------------------------

        private bool IsLocal(string sUser)
        {
            // The domain is everything after the first '@', so "a@b@c" checks "b@c". Addresses
            // without '@' are never local.
            int iPos = sUser.IndexOf('@');
            if (iPos == -1)
            {
                return false;
            }

            string sDomain = sUser.Substring(iPos + 1);

            lock (_localDomains)
            {
                return _localDomains.ContainsKey(sDomain.ToLower());
            }
        }

        //-------------------------------------------------------------------
        
        private string ExtractAddress(string sAddress)
        {
            // SMTP must be resovled, while EX can be resolved
            bool bResolveEx = false;
            sAddress = sAddress.Trim();
            string sUser = sAddress.ToLower();

            if (sUser.StartsWith("smtp:"))
            {
                return sAddress.Substring("smtp:".Length);
            }
            else if (sUser.StartsWith("ex:"))
            {
                // The "ex:" and "[ex:...]" forms carry a DN that is looked up in the directory
                // below.
                sUser = sAddress.Substring("ex:".Length);
                bResolveEx = true;
            }
            else if (sUser.StartsWith("[ex:"))
            {
                // this normally occurs with the DL or other non-GAL unresolved addresses
                // remove the [ex: and ] to obtain the address
                sUser = sAddress.Substring("[ex:".Length, sAddress.Length - ("[ex:".Length + "]".Length));
                // For "[ex:abc]" (8 characters) the substring starts at 4 with length 8 - 5 = 3,
                // giving "abc". A bare "[ex:" makes Substring throw outside any catch here, so the
                // exception leaves ProcessItem.
                bResolveEx = true;
            }
            else
            {
                return sAddress;
            }

            // try to resolve: put in here the reverse exchange address resolve
            // replace the above address with the resolved one
            string sResolvedAddress = sUser;
            
            if (bResolveEx)
            {
                try
                {
                    // The directory service is fetched from the host on each call. A null user is
                    // only logged, and the DN itself is returned.
                    var gul = (LANDETRO.UserLookups.IGFIUserLocator)_host.QueryForService(Services.DirectoryService);
                    var gu = gul.FindUser(LANDETRO.UserLookups.SearchTypeEnum.st_DN_smtp, sUser);
					if(gu == null) {
						Trace.WriteLine(String.Format("WARNING: Could not resolve user[{0}]", sUser), _cat);
					} else {
						gu.Open();

						try
						{
							sResolvedAddress = gu.GetProp("mail").ToString();
						}
						catch (Exception ex)
						{
							Trace.WriteLine(String.Format("ERROR: failed to retrieve mail for[{0}] with error[{1}]", sUser, ex.ToString()), _cat);
							sResolvedAddress = string.Empty;
						}

						// Falls back from mail to displayName to cn, where an empty or failing
						// property moves on to the next; if cn fails, the DN is returned. For
						// example, empty mail and a displayName of "Sales" yield "Sales", which
						// has no '@' and so is treated as non-local.
						if (sResolvedAddress == string.Empty)
						{
							try
							{
								sResolvedAddress = gu.GetProp("displayName").ToString();
							}
							catch (Exception ex)
							{
								Trace.WriteLine(String.Format("ERROR: failed to retrieve displayName for[{0}] with error[{1}]", sUser, ex.ToString()), _cat);
								sResolvedAddress = string.Empty;
							}
						}

						if (sResolvedAddress == string.Empty)
						{
							try
							{
								sResolvedAddress = gu.GetProp("cn").ToString();
							}
							catch (Exception ex)
							{
								Trace.WriteLine(String.Format("ERROR: failed to retrieve cn for[{0}] with error[{1}]", sUser, ex.ToString()), _cat);
								sResolvedAddress = sUser;
							}
						}
					}
                }
                catch (Exception ex)
                {
                    // An error here, such as a failed service query, keeps the DN as the result.
                    Trace.WriteLine(String.Format("ERROR: failed to resolve Exchange address[{0}] with error[{1}]", sUser, ex.ToString()), _cat);
                }
            }

            return sResolvedAddress;
        }

        //-------------------------------------------------------------------

        private List<string> LookupUser(Item item, string sUserID)
        {
            try
            {
                // The locator is chosen by the item's source id, so rule users are resolved
                // against that source's directory. The property must unbox to uint, or the outer
                // catch returns null.
                uint uiSourceID = (uint)item.Properties[ItemSchema.PROPID_ItemSourceId];
                LANDETRO.UserLookups.IGFIUserLocator g = null;
                Guid guidLocator = Guid.Empty;

                // Lookup and store happen under the _hashDS lock, but creation runs outside it.
                lock (_hashDS)
                {
                    if (_hashDS.ContainsKey(uiSourceID))
                    {
                        g = (LANDETRO.UserLookups.IGFIUserLocator)_hashDS[uiSourceID];
                        guidLocator = (Guid)_hashGuids[uiSourceID];
                    }
                }

                if (g == null)
                {
                    Trace.WriteLine(String.Format("LookupUser: locator for source[{0}] is not yet loaded", uiSourceID), _cat);

                    // feed from registry
                    using (LANDETRORegistry reg = new LANDETRORegistry(_sRegistryPath))
                    {
                        // Each source has a registry subkey sources\<id> whose "ul" value is the
                        // locator's CLSID. A missing key or value throws inside GetStringVal and
                        // ends in the outer catch, which also returns null.
                        string sRegPath = String.Format(@"sources\{0}", uiSourceID);
                        string sClsid = reg.GetStringVal(sRegPath, "ul");

                        if (sClsid == null || sClsid.Length == 0)
                        {
                            Trace.WriteLine(String.Format("LookupUser: this source does not support userlookups"), _cat);
                            return null;
                        }

                        Trace.WriteLine(String.Format("LookupUser: creating ul[{0}]...", sClsid), _cat);
                        guidLocator = new Guid(sClsid);

                        // create userlocator
                        try
                        {
                            Type t = Type.GetTypeFromCLSID(guidLocator);
                            // The COM object is created from the CLSID and opened as a database,
                            // then the same object is used as the user locator.
                            LANDETRO.UserLookups.IGFIDB cfg = (LANDETRO.UserLookups.IGFIDB)Activator.CreateInstance(t);
							string connectionString = reg.GetStringVal(sRegPath, "connectionstring");
							ADSettings adSettings = remotingHelper.GetADSettings();
							// For a remote directory, server, port, credentials and SSL flag are
							// appended to the stored connection string as key=value pairs.
							if(!adSettings.IsLocalAD)
							{
								connectionString = $"{connectionString};server={adSettings.RemoteAD.Server}:{adSettings.RemoteAD.Port};user={adSettings.RemoteAD.Username};password={adSettings.RemoteAD.Password};ssl={adSettings.RemoteAD.IsSSL}";
							}
                            cfg.Open(0, connectionString);
                            g = (LANDETRO.UserLookups.IGFIUserLocator)cfg;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(String.Format("ERROR: LookupUser: failed to create/initialize ul instance[{0}]", ex.ToString()), _cat);
                            // Failures are not cached, so the next item from this source tries
                            // again.
                            return null;
                        }
                    }

                    lock (_hashDS)
                    {
                        // Only a fully opened locator is cached, and it stays open until Uninit.
                        _hashDS[uiSourceID] = g;
                        _hashGuids[uiSourceID] = guidLocator;
                    }
                }

                Trace.WriteLine("LookupUser: performing lookup...", _cat);
                try
                {
                    // The rule user id is searched as a DN, and the result is opened before any
                    // property is read.
                    var glue = g.FindUser(LANDETRO.UserLookups.SearchTypeEnum.st_DN, sUserID);
                    glue.Open();
					
					var recipients = new List<String>();

                    // Locators created from guidADCache take the fuller path, with a built-address
                    // fallback and proxy addresses. Any other locator yields only mail.
                    if (guidLocator == guidADCache)
                    {
                        try
                        {
                            string sResult = (string)glue.GetProp("mail");
                            Trace.WriteLine(String.Format("LookupUser: result[{0}]", sResult), _cat);
                            recipients.Add(sResult.ToLowerInvariant());
                        }
                        catch
                        {
                            Trace.WriteLine("Failed to get 'mail'. Constructing email from other properties.", _cat);
                            string sAccount = (string)glue.GetProp("sAMAccountName");
                            string sDomain = (string)glue.GetProp("distinguishedName");
                            string[] sSplit = sDomain.Split(',');
                            string sPartA = sSplit[2].Substring(3);
                            string sPartB = sSplit[3].Substring(3);
                            string sEmail = string.Format("{0}@{1}.{2}", sAccount, sPartA, sPartB);
                            Trace.WriteLine(String.Format("Email constructed: {0}", sEmail.ToLowerInvariant()), _cat);
                            recipients.Add(sEmail.ToLowerInvariant());
                        }

                        // remember to search also the proxyAddresses
                        try
                        {
                            // This step is optional: a failure here keeps the addresses already
                            // collected.
                            object oResult = glue.GetProp("proxyAddresses");

                            // if it is a string - simply add it
                            if (oResult is string)
                            {
                                string sResult = (string)oResult;

                                // remove SMTP: prefix
                                if (sResult.ToLower().StartsWith("smtp:"))
                                {
                                    sResult = sResult.Remove(0, "smtp:".Length);
                                }

                                Trace.WriteLine(String.Format("LookupUser: AD result[{0}]", sResult), _cat);
                                recipients.Add(sResult.ToLowerInvariant());
                            }
                            // if it is a list of strings - go thru them and remove the smtp:
                            else
                            {
                                // The foreach casts each element to string. A non-string element
                                // throws into the surrounding catch, and the later elements are
                                // skipped.
                                object[] os = (object[])oResult;
                                foreach (string s in os)
                                {
                                    string sTemp = s.ToLower();

                                    // remove the SIP:, EUM: and other proxies - this are not SMTPs
                                    if (!sTemp.StartsWith("smtp:"))
                                    {
                                        continue;
                                    }

                                    sTemp = sTemp.Substring("smtp:".Length);
                                    Trace.WriteLine(String.Format("LookupUser: multiple result[{0}]", sTemp), _cat);
                                    recipients.Add(sTemp.ToLowerInvariant());
                                }
                            }

                        }
                        catch
                        {
                            Trace.WriteLine("Failed to get 'proxyAddresses'. Ignoring.", _cat);
                        }

                        // we don't care if this fails or not, since it wasn't there anyways
                    }
                    else
                    {
                        // A missing mail value fails at ToLowerInvariant and ends in the catch
                        // below, so the method returns null.
                        string sResult = (string)glue.GetProp("mail");
                        Trace.WriteLine(String.Format("LookupUser: SMTP result[{0}]", sResult), _cat);
						recipients.Add(sResult.ToLowerInvariant());
                    }
					// Duplicates are dropped, e.g. when mail also appears as an smtp: proxy
					// address.
					return recipients.Distinct().ToList();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(String.Format("ERROR: LookupUser: failed to lookup the user[{0}], err[{1}]", sUserID, ex.ToString()), _cat);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("ERROR: LookupUser: failed to lookup user[{0}]", ex.ToString()), _cat);
            }

            return null;
        }
    }

#region IniFile

    /// <summary>
    /// Reads and writes keys in one section of an INI file at a time through the Windows
    /// private-profile functions. Set Section before a call; it defaults to "Settings".
    /// </summary>
    class IniFile
    {
        // Private members
        private string iniFileName;
        private Hashtable settings = new Hashtable();
        private string currentSection = "Settings";

        // Accessors
        public string Section
        {
            get { return currentSection; }
            set { currentSection = value; }
        }

        // Constructors
        public IniFile(string fn)
        {
            iniFileName = fn;
        }

        // Getter type members
        public int GetIntVal(string key, int dflt)
        {
            return GetPrivateProfileInt(currentSection, key, dflt, iniFileName);
        }
        public string GetStrVal(string key, string dflt)
        {
            // The 256-character buffer caps the returned value, so longer values come back
            // truncated. dflt is returned when the key or file is missing.
            StringBuilder sb = new StringBuilder(256);
            GetPrivateProfileString(currentSection, key, dflt, sb,
                sb.Capacity, iniFileName);
            return sb.ToString();
        }
        // Setter Methods
        public void SetVal(string key, string val)
        {
            WritePrivateProfileString(currentSection, key, val, iniFileName);
        }
        public void SetVal(string key, int val)
        {
            WritePrivateProfileString(currentSection, key, val.ToString(),
                iniFileName);
        }
    }

#endregion

#region LANDETRORegistry

    /// <summary>
    /// Wraps one local-machine registry key opened in the 32-bit view and reads values from it or
    /// from its relative subkeys. Dispose it to release the key.
    /// </summary>
    class LANDETRORegistry : IDisposable
    {
        // private members
        RegistryKey regKey;

        // constructor
        public LANDETRORegistry(string regpath)
        {
            // The base key is disposed once the subkey is opened, which leaves regKey usable.
            // regKey is null when the path does not exist, and the getters then throw.
            using (RegistryKey subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                regKey = subKey.OpenSubKey(regpath);
            }
        }

        public void Dispose()
        {
            if (regKey != null)
            {
                regKey.Dispose();
            }
        }

        // getters
        public int GetIntVal(string relPath, string key)
        {
            RegistryKey rk = null;
            // An empty relPath reads from regKey itself, which is not closed here. Any other path
            // opens a subkey that is closed in finally. A missing subkey or value throws, and a
            // non-DWORD value fails the int cast.
            if (relPath != "")
            {
                rk = regKey.OpenSubKey(relPath);
            }
            else
            {
                rk = regKey;
            }
            try
            {
                return (int)(rk.GetValue(key));
            }
            finally
            {
                if (rk != null && rk != regKey) rk.Close();
            }
        }
        public string GetStringVal(string relPath, string key)
        {
            RegistryKey rk = null;
            if (relPath != "")
            {
                rk = regKey.OpenSubKey(relPath);
            }
            else
            {
                rk = regKey;
            }
            try
            {
                // A missing value throws NullReferenceException on ToString. LookupUser's outer
                // catch handles it.
                return rk.GetValue(key).ToString();
            }
            finally
            {
                if (rk != null && rk != regKey) rk.Close();
            }
        }
    }

#endregion
}
