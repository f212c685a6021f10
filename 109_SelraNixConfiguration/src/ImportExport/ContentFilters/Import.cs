/*
 * Imports keyword and advanced content-filtering rules, already read from XML, into the
 * configuration store held in m_cs. TryImportKeywordRule and TryImportAdvancedRule wrap
 * AddKeyWordRule and AddAdvancedFilterRule, and turn any exception into a logged message and a
 * false result. Each Add method first looks for an existing rule by its trimmed display name with
 * FindRule. It then reads that rule for update, or fills defaults and creates a new one. It copies
 * every non-null imported field onto the rule, settles its priority, writes it, and then syncs its
 * user list. Keyword conditions become parallel word and operator lists through
 * convertKeyWordListToConditions, and MergeValueList stores them in the rule's value lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MEC.ConfigurationServices;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class Import
    {
        /// <summary>
        /// Set once in the constructor; every enumeration, read, new-rule creation and write in
        /// this class goes through it.
        /// </summary>
        public ConfigurationService m_cs;

        public Import()
        {
            m_cs = MasterClass.GetConfigurationServiceInstance();
        }

        ~Import()
        {
            m_cs = null;
        }

        /// <summary>
        /// Later checks override earlier ones, so moveToFolder beats deleteEmail, which beats
        /// quarantineEmail. With quarantine and delete both true the result is 1. With setDefault
        /// false and no action set the result is -1, which callers treat as "leave ACTIONTYPE
        /// alone". Both calls in this class pass true, so they always get 0 or more.
        /// </summary>
        private int getActionValue(Action action, bool setDefault)
        {
            int actionValue = ((setDefault) ? 0 : -1);

            if (action.quarantineEmail != null)
            {
                if (action.quarantineEmail.Value == true)
                    actionValue = 0;
            }

            if (action.deleteEmail != null)
            {
                if (action.deleteEmail.Value == true)
                    actionValue = 1;
            }

            if (action.moveToFolder != null)
            {
                if (action.moveToFolder.enabled == true)
                    actionValue = 3;
            }

            return actionValue;
        }

        /// <summary>
        /// The caller must have checked that bodyConditions is non-null, because it is dereferenced
        /// without a check. The result is 0 when attachments are not included (null or false), 2
        /// when the filtering option is ExcludeItemsInList, and 1 for any other option.
        /// </summary>
        private int getAttachmentCheckMode(KeywordRule rule)
        {
            int attachCheckMode = 0;

            if (rule.bodyConditions.applyConditionsToAttachments != null)
            {
                if (rule.bodyConditions.applyConditionsToAttachments.Value == true)
                {
                    if (rule.bodyConditions.attachmentFilteringOption == ListUsageType.ExcludeItemsInList)
                        attachCheckMode = 2;
                    else
                        attachCheckMode = 1;
                }
            }

            return attachCheckMode;
        }

        /// <summary>
        /// Makes valueList hold exactly newValues, in order, under the field valueId, and reuses
        /// existing slots instead of clearing them first. For example, 3 stored and 5 new gives 3
        /// overwrites and 2 appends. 4 stored and 1 new gives 1 overwrite, then deletes indices 3,
        /// 2 and 1. An empty newValues deletes every stored entry.
        /// </summary>
        private IRuleValueList MergeValueList(string valueId, IRuleValueList valueList, List<string> newValues)
        {
            // Overwrites the slots both lists share; the break stops when the new list is the
            // shorter one.
            for (int i = 0; i < valueList.Count; i++)
            {
                if (i >= newValues.Count)
                    break;

                valueList.SetValue(valueId, i, newValues[i]);
            }

            if (newValues.Count > valueList.Count)
            {
                for (int i = valueList.Count; i < newValues.Count; i++)
                {
                    valueList.AddValue(valueId, newValues[i]);
                }
            }
            else if (newValues.Count < valueList.Count)
            {
                // Deletes from the end backwards, so each index still refers to the same entry
                // while the ones after it are removed.
                for (int i = valueList.Count - 1; i >= newValues.Count; i--)
                {
                    valueList.DeleteValue(i);
                }
            }

            return valueList;
        }

        /// <summary>
        /// Never throws, even on a null rule. The NullReferenceException from reading displayName
        /// is caught and reported under the name "(null)". On success error stays null.
        /// </summary>
        public bool TryImportKeywordRule(KeywordRule rule, out string error)
        {
            error = null;
            try
            {
                this.AddKeyWordRule(rule);
                return true;
            }
            catch (Exception ex)
            {
                // Uses the untrimmed display name, so the message shows the value exactly as
                // imported.
                string displayName = rule?.displayName ?? "(null)";
                error = $"Error importing keyword rule '{displayName}': {ex.Message}";
                MasterClass.LogError(error + " Exception: " + ex);
                return false;
            }
        }

        public bool TryImportAdvancedRule(AdvancedContentFilteringRule rule, out string error)
        {
            error = null;
            try
            {
                this.AddAdvancedFilterRule(rule);
                return true;
            }
            catch (Exception ex)
            {
                string displayName = rule?.displayName ?? "(null)";
                error = $"Error importing advanced rule '{displayName}': {ex.Message}";
                MasterClass.LogError(error + " Exception: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Returns one more than the highest value of propName across all rules of ruleType.
        /// Priorities 0, 2 and 5 give 6, and an empty rule set gives -1 + 1 = 0.
        /// </summary>
        private int GetNextPriority(string ruleType, string propName)
        {
            IEnumRules ruleEnum = this.m_cs.EnumRules("", ruleType);

            int maxPriority = -1;
            int priorityVal = -2;

            while (ruleEnum.MoveNext())
            {
                IRule rule = ruleEnum.CurrentRule;

                // Convert.ToInt32 returns 0 for a null value, so a rule with no stored priority
                // counts as 0 here.
                priorityVal = Convert.ToInt32(rule.GetValue(propName));
                if (priorityVal > maxPriority)
                    maxPriority = priorityVal;
                // Each enumerated rule is closed before moving on, and the enumerator is closed
                // after the loop.
                rule.Close();
            }

            ruleEnum.Close();

            return maxPriority + 1;
        }

        /// <summary>
        /// Returns the RECORDID of the first rule of ruleType whose DISPLAYNAME equals displayName
        /// exactly (ordinal and case-sensitive). It returns an empty string when nothing matches or
        /// displayName is null, and callers read an empty result as "create new".
        /// </summary>
        private string FindRule(string ruleType, string displayName)
        {
            IEnumRules ruleEnum = this.m_cs.EnumRules("", ruleType);
            bool found = false;
            string ruleId = string.Empty;

            if (displayName == null)
                return ruleId;

            while (ruleEnum.MoveNext())
            {
                IRule rule = ruleEnum.CurrentRule;

                string ruleName = rule.GetValue("DISPLAYNAME").ToString();
                if (ruleName == displayName)
                {
                    ruleId = rule.GetValue("RECORDID").ToString();
                    found = true;
                }
                rule.Close();
                // Stops at the first match, so a second rule with the same display name is never
                // reached.
                if (found)
                    break;
            }

            ruleEnum.Close();
            return ruleId;
        }

        /// <summary>
        /// An existing rule is updated and keeps any stored field the import leaves null. A new
        /// rule gets defaults filled in first, and it must carry an advance_condition. Validation
        /// errors are thrown as ArgumentException before any value is set. iRule is closed in the
        /// finally block on every path.
        /// </summary>
        private void AddAdvancedFilterRule(AdvancedContentFilteringRule rule)
        {
            IRule iRule = null;
            bool ruleExists = false;

            if (String.IsNullOrWhiteSpace(rule.displayName))
            {
                throw new ArgumentException("The 'displayname' is missing");
            }
            // Trimming here keeps lookup and storage consistent, so a later re-import of "  Rule "
            // finds the rule stored as "Rule".
            string displayName = rule.displayName.Trim();

            string ruleId = this.FindRule("advancedfiltering", displayName);

            try
            {
                if (string.IsNullOrWhiteSpace(ruleId))
                {
                    //brand new rule
                    ruleExists = true;

                    // Defaults are filled only for new rules. On update, null members skip their
                    // SetValue calls and the stored values survive.
                    rule.SetDefaultValue();
                    iRule = this.m_cs.GetNewRule("Rule://advancedfiltering");
                }
                else
                {
                    //A rule with this name already exists, lets update it
                    iRule = this.m_cs.Read(ruleId);
                }

                // conditional required checks after defaults have been set
                if (ruleExists && rule.advanceCondition == null)
                {
                    // Runs after SetDefaultValue, so it checks the condition as it stands once
                    // defaults are applied.
                    throw new ArgumentException(string.Format("The 'advance_condition' is required for new rule : {0}", rule.displayName));
                }

                // The regex is validated before anything is written, so a bad pattern fails the
                // import without touching the stored rule.
                if (rule.advanceCondition != null &&
                    rule.advanceCondition.Operator == AdvanceFilterOperatorType.Matches_Regex &&
                    !AdvancedFilteringRegexValidator.TryValidate(rule.advanceCondition.SearchValue, out string regexError))
                {
                    throw new ArgumentException(string.Format("Invalid regular expression in rule '{0}': {1}", displayName, regexError));
                }

                //replace everything with whatever is not null
                iRule.SetValue("DISPLAYNAME", displayName);

                if (rule.enabled != null)
                    iRule.SetValue("ENABLERULE", rule.enabled.Value);

                if (rule.checkEmail != null)
                {
                    if (rule.checkEmail.checkInbound != null)
                        iRule.SetValue("INBOUND", rule.checkEmail.checkInbound);

                    if (rule.checkEmail.checkOutbound != null)
                        iRule.SetValue("OUTBOUND", rule.checkEmail.checkOutbound);

                    if (rule.checkEmail.checkInternal != null)
                        iRule.SetValue("SCANINTERNAL", rule.checkEmail.checkInternal);
                }

                if (rule.advanceCondition != null)
                {
                    // Exactly one of the five component flags ends up true and the rest are
                    // written false, which clears any component left from an earlier import of the
                    // same rule.
                    iRule.SetValue("CHKHEADERS", (rule.advanceCondition.Component == EmailComponentType.Headers));
                    iRule.SetValue("CHKSUBJECT", (rule.advanceCondition.Component == EmailComponentType.Subject));
                    iRule.SetValue("CHKBODY", (rule.advanceCondition.Component == EmailComponentType.Body));
                    iRule.SetValue("CHKATTACHNAME", (rule.advanceCondition.Component == EmailComponentType.Attachment_Name));
                    iRule.SetValue("CHKATTACHCONTENT", (rule.advanceCondition.Component == EmailComponentType.Attachment_Content));

                    // The operator flags are written the same way: one true, the others explicitly
                    // false.
                    iRule.SetValue("STARTSWITH", (rule.advanceCondition.Operator == AdvanceFilterOperatorType.Starts_With));
                    iRule.SetValue("ENDSWITH", (rule.advanceCondition.Operator == AdvanceFilterOperatorType.Ends_With));
                    iRule.SetValue("CONTAINS", (rule.advanceCondition.Operator == AdvanceFilterOperatorType.Contains));
                    iRule.SetValue("MATCHESEXACTLY", (rule.advanceCondition.Operator == AdvanceFilterOperatorType.Matches_Exactly));
                    iRule.SetValue("MATCHESREGEX", (rule.advanceCondition.Operator == AdvanceFilterOperatorType.Matches_Regex));

                    iRule.SetValue("SEARCHSTRING", rule.advanceCondition.SearchValue);
                }

                if (rule.action != null)
                {
                    iRule.SetValue("BLOCK", rule.action.enableAction);

                    if (rule.action.sendSanitizedEmail != null)
                        iRule.SetValue("AUTOSANITIZE", rule.action.sendSanitizedEmail);

                    // Passing true means ACTIONTYPE is always written whenever an action element
                    // is present, falling back to 0 when no sub-action is chosen.
                    int actionValue = getActionValue(rule.action, true);
                    if (actionValue >= 0)
                    {
                        iRule.SetValue("ACTIONTYPE", actionValue);
                    }

                    if ((rule.action.moveToFolder != null) && (rule.action.moveToFolder.folder != null))
                        iRule.SetValue("MOVETOFOLDER", rule.action.moveToFolder.folder);
                }

                if (rule.logRuleOccuranceToFile != null)
                {
                    iRule.SetValue("LOG", rule.logRuleOccuranceToFile.logToFile);

                    if (rule.logRuleOccuranceToFile.logFile != null)
                        iRule.SetValue("LOGFILE", rule.logRuleOccuranceToFile.logFile);
                }

                if (rule.notificationOptions != null)
                {
                    if (rule.notificationOptions.administrator != null)
                        iRule.SetValue("NOTIFYMANAGER", rule.notificationOptions.administrator.Value);
                }

                if (rule.notificationOptions != null)
                {
                    if (rule.notificationOptions.user != null)
                        iRule.SetValue("NOTIFYUSER", rule.notificationOptions.user.Value);
                }

                if (rule.userFilter != null)
                {
                    if (rule.userFilter.userFilteringOption != null)
                        iRule.SetValue("EXCLUDE", (rule.userFilter.userFilteringOption.Value == ListUsageType.ExcludeItemsInList));
                }

                // An explicit priority of 0 or more is always used. A missing or negative priority
                // keeps the stored one if the rule already has PRIORITY. Otherwise it takes the
                // next free value; for example, a new rule with existing priorities up to 4 gets
                // 5.
                int priorityVal = -1;
                if (rule.priority != null)
                    priorityVal = rule.priority.Value;

                if (priorityVal < 0)
                {
                    if (iRule.GetValue("PRIORITY") == null)
                    {
                        priorityVal = this.GetNextPriority("advancedfiltering", "PRIORITY");
                    }
                }

                if (priorityVal >= 0)
                {
                    iRule.SetValue("PRIORITY", priorityVal);
                }

                // Users are synced only after this Write, on the same iRule.
                this.m_cs.Write(iRule, false);

                if (rule.userFilter != null)
                {
                    if (rule.userFilter.userExtensionList != null)
                    {
                        if (rule.userFilter.userExtensionList.entry != null)
                        {
                            // The full imported entry list is passed to AuthHelper.DeletedUsers
                            // first. Then each entry that UserExists does not already find on the
                            // rule is added with AddUser.
                            ArrayList sids = new ArrayList(rule.userFilter.userExtensionList.entry);
                            AuthHelper.DeletedUsers(sids, iRule);
                            for (int i = 0; i < rule.userFilter.userExtensionList.entry.Count; i++)
                            {
                                if (!AuthHelper.UserExists(rule.userFilter.userExtensionList.entry[i].ToString(), iRule))
                                {
                                    iRule.AddUser(rule.userFilter.userExtensionList.entry[i].ToString());
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Close errors are swallowed, so an exception thrown from the try block is not
                // replaced by one from Close.
                if (iRule != null)
                {
                    try
                    {
                        iRule.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Follows the same find, create-or-update, copy non-null fields, priority, write and
        /// user-sync sequence as AddAdvancedFilterRule. It has no required-condition check, and it
        /// also handles the PGP flag, body and subject keyword lists, and attachment extensions.
        /// </summary>
        private void AddKeyWordRule(KeywordRule rule)
        {
            IRule iRule = null;

            if (String.IsNullOrWhiteSpace(rule.displayName))
            {
                throw new ArgumentException("The 'displayname' is missing");
            }
            string displayName = rule.displayName.Trim();

            // Keyword rules are looked up under the "contentchecking" rule type, so an advanced
            // rule with the same name is not a match.
            string ruleId = this.FindRule("contentchecking", displayName);

            try
            {
                if (string.IsNullOrWhiteSpace(ruleId))
                {
                    MasterClass.LogDebug("No existing rule with name " + displayName);
                    rule.SetDefaultValue();
                    iRule = this.m_cs.GetNewRule("Rule://contentchecking");
                }
                else
                {
                    MasterClass.LogDebug($"Updating existing rule with name {displayName} Id {ruleId}" );
                    //A rule with this name already exists, lets update it
                    iRule = this.m_cs.Read(ruleId);
                }

                //replace everything with whatever is not null
                iRule.SetValue("DISPLAYNAME", rule.displayName.Trim());

                if (rule.enabled != null)
                    iRule.SetValue("ENABLERULE", rule.enabled.Value);

                if (rule.blockPgpEncryptedEmail != null)
                    iRule.SetValue("CHKPGP", rule.blockPgpEncryptedEmail);

                if (rule.checkEmail != null)
                {
                    if (rule.checkEmail.checkInbound != null)
                        iRule.SetValue("INBOUND", rule.checkEmail.checkInbound);

                    if (rule.checkEmail.checkOutbound != null)
                        iRule.SetValue("OUTBOUND", rule.checkEmail.checkOutbound);

                    if (rule.checkEmail.checkInternal != null)
                        iRule.SetValue("SCANINTERNAL", rule.checkEmail.checkInternal);
                }

                if (rule.bodyConditions != null)
                {
                    // blockEmails is written whenever bodyConditions is present, independent of
                    // the nullable sub-fields below.
                    iRule.SetValue("CHKBODY", rule.bodyConditions.blockEmails);

                    if (rule.bodyConditions.matchWholeWordsOnly != null)
                        iRule.SetValue("WHOLEWORD", rule.bodyConditions.matchWholeWordsOnly);

                    // Written only when applyConditionsToAttachments is given, which leaves the
                    // stored mode unchanged on updates that omit it.
                    if (rule.bodyConditions.applyConditionsToAttachments != null)
                        iRule.SetValue("ATTCHECKINGMODE", getAttachmentCheckMode(rule));

                    if (rule.bodyConditions.attachmentExtensionList != null)
                    {
                        if (rule.bodyConditions.attachmentExtensionList.entry != null)
                        {
                            // The stored extension list is replaced entry by entry with the
                            // imported one, and an empty entry list clears it. The list handle is
                            // closed even if the merge or SetValueEx throws.
                            IRuleValueList extList = iRule.GetValueEx("ATTACHEX");
                            try
                            {
                                extList = this.MergeValueList("ATTACHEX", extList, rule.bodyConditions.attachmentExtensionList.entry);
                                iRule.SetValueEx("ATTACHEX", extList);
                            }
                            finally
                            {
                                if (extList != null)
                                {
                                    extList.Close();
                                }
                            }
                        }
                    }

                    if (rule.bodyConditions.keywordConditionList != null)
                    {
                        if (rule.bodyConditions.keywordConditionList.entry != null)
                        {
                            List<string> words = new List<string>();
                            List<string> operators = new List<string>();
                            bool err = false;

                            // A conversion failure or a count mismatch only skips these
                            // conditions. The rest of the rule is still imported and written, and
                            // the failure appears only in the trace output.
                            if (!convertKeyWordListToConditions(rule.bodyConditions.keywordConditionList.entry, words, operators))
                            {
                                Trace.WriteLine(string.Format("Error adding body condition to rule {0}. skipping the conditions", rule.displayName));
                                err = true;
                            }

                            if (words.Count != operators.Count)
                            {
                                Trace.WriteLine(string.Format("Unexpected words and operators in the body conditions for the rule {0}. word count: {1} operator count:{2} skipping the conditions", rule.displayName, words.Count, operators.Count));
                                err = true;
                            }

                            if (!err)
                            {
                                IRuleValueList wordList = iRule.GetValueEx("BODY");
                                try
                                {
                                    // Both merges work on the same list, so index i pairs words[i]
                                    // with operators[i]. The counts were checked equal above, so
                                    // the OPERAND merge lines up one-to-one with the BODY entries.
                                    wordList = this.MergeValueList("BODY", wordList, words);
                                    wordList = this.MergeValueList("OPERAND", wordList, operators);

                                    iRule.SetValueEx("BODY", wordList);
                                }
                                finally
                                {
                                    if (wordList != null)
                                    {
                                        wordList.Close();
                                    }
                                }
                            }
                        }
                    }
                }

                if (rule.subjectConditions != null)
                {
                    // Mirrors the body handling for the subject, with its own whole-word flag and
                    // a display-name flag.
                    iRule.SetValue("CHKSUBJECT", rule.subjectConditions.blockEmails);

                    if (rule.subjectConditions.matchWholeWordsOnly != null)
                        iRule.SetValue("WHOLEWORDSUBJ", rule.subjectConditions.matchWholeWordsOnly);

                    if (rule.subjectConditions.checkDisplayName != null)
                        iRule.SetValue("CHKDISPLAYNAME", rule.subjectConditions.checkDisplayName);

                    if (rule.subjectConditions.keywordConditionList != null)
                    {
                        if (rule.subjectConditions.keywordConditionList.entry != null)
                        {
                            List<string> words = new List<string>();
                            List<string> operators = new List<string>();
                            bool err = false;

                            if (!convertKeyWordListToConditions(rule.subjectConditions.keywordConditionList.entry, words, operators))
                            {
                                Trace.WriteLine(string.Format("Error adding subject condition to rule {0}. skipping the conditions", rule.displayName));
                                err = true;
                            }

                            if (words.Count != operators.Count)
                            {
                                Trace.WriteLine(string.Format("Unexpected words and operators in the subject conditions for the rule {0}. word count: {1} operator count:{2} skipping the conditions", rule.displayName, words.Count, operators.Count));
                                err = true;
                            }

                            if (!err)
                            {
                                IRuleValueList wordList = iRule.GetValueEx("SUBJECT");
                                try
                                {
                                    // The same paired merge as for BODY: subject words, then their
                                    // operator codes on the same indices.
                                    wordList = this.MergeValueList("SUBJECT", wordList, words);
                                    wordList = this.MergeValueList("OPERAND", wordList, operators);

                                    iRule.SetValueEx("SUBJECT", wordList);
                                }
                                finally
                                {
                                    if (wordList != null)
                                    {
                                        wordList.Close();
                                    }
                                }
                            }
                        }
                    }
                }

                if (rule.action != null)
                {
                    iRule.SetValue("BLOCK", rule.action.enableAction);

                    if (rule.action.sendSanitizedEmail != null)
                        iRule.SetValue("AUTOSANITIZE", rule.action.sendSanitizedEmail);

                    // With setDefault true the result is never negative, so ACTIONTYPE is always
                    // written when an action element exists.
                    int actionValue = getActionValue(rule.action, true);
                    if (actionValue >= 0)
                    {
                        iRule.SetValue("ACTIONTYPE", actionValue);
                    }

                    if ((rule.action.moveToFolder != null) && (rule.action.moveToFolder.folder != null))
                        iRule.SetValue("MOVETOFOLDER", rule.action.moveToFolder.folder);
                }

                if (rule.logRuleOccuranceToFile != null)
                {
                    iRule.SetValue("LOG", rule.logRuleOccuranceToFile.logToFile);

                    if (rule.logRuleOccuranceToFile.logFile != null)
                        iRule.SetValue("LOGFILE", rule.logRuleOccuranceToFile.logFile);
                }

                if (rule.notificationOptions != null)
                {
                    if (rule.notificationOptions.administrator != null)
                        iRule.SetValue("NOTIFYMANAGER", rule.notificationOptions.administrator.Value);
                }

                if (rule.notificationOptions != null)
                {
                    if (rule.notificationOptions.user != null)
                        iRule.SetValue("NOTIFYUSER", rule.notificationOptions.user.Value);
                }

                if (rule.userFilter != null)
                {
                    if (rule.userFilter.userFilteringOption != null)
                        iRule.SetValue("EXCLUDE", (rule.userFilter.userFilteringOption.Value == ListUsageType.ExcludeItemsInList));
                }

                // The same priority rules as for advanced rules, counted only among
                // "contentchecking" rules.
                int priorityVal = -1;
                if (rule.priority != null)
                    priorityVal = rule.priority.Value;

                if (priorityVal < 0)
                {
                    if (iRule.GetValue("PRIORITY") == null)
                    {
                        priorityVal = this.GetNextPriority("contentchecking", "PRIORITY");
                    }
                }

                if (priorityVal >= 0)
                {
                    iRule.SetValue("PRIORITY", priorityVal);
                }

                // The rule is written before the user list is synced, matching the order in
                // AddAdvancedFilterRule.
                this.m_cs.Write(iRule, false);

                if (rule.userFilter != null)
                {
                    if (rule.userFilter.userExtensionList != null)
                    {
                        if (rule.userFilter.userExtensionList.entry != null)
                        {
                            ArrayList sids = new ArrayList(rule.userFilter.userExtensionList.entry);
                            AuthHelper.DeletedUsers(sids, iRule);
                            for (int i = 0; i < rule.userFilter.userExtensionList.entry.Count; i++)
                            {
                                if (!AuthHelper.UserExists(rule.userFilter.userExtensionList.entry[i].ToString(), iRule))
                                {
                                    iRule.AddUser(rule.userFilter.userExtensionList.entry[i].ToString());
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (iRule != null)
                {
                    try
                    {
                        iRule.Close();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Appends one word and one operator code per keyword term to words and operators, which
        /// must start the same length. A plain entry adds itself with code c, where c starts at
        /// operators.Count and goes up by one for each term added. An entry joined by AND, OR, AND
        /// NOT or OR NOT is split into terms. Each term's code is c plus flags: one for the first
        /// term, the joining operator for later terms, and one more for the last term. It returns
        /// false only when the input lists differ in length.
        /// </summary>
        private bool convertKeyWordListToConditions(List<String> keyWords, List<string> words, List<string> operators)
        {
            if (words.Count != operators.Count)
            {
                Trace.WriteLine(string.Format("Invalid paramerters. Word count and operator count should be the same. word count is {0}, operator cound is {1}", words.Count, operators.Count));
                return false;
            }

            // Starting at the existing count keeps the numbering going across calls, so terms
            // added to non-empty lists keep counting up from where the lists end.
            int c = operators.Count; //offset of Operators (difference between operator value and the index in the "Operands" list)

            for (int i = 0; i < keyWords.Count; i++)
            {
                // A plain keyword such as "spam", added to empty lists, gives words ["spam"] and
                // operators ["0"].
                if ((keyWords[i].ToString().IndexOf(" AND ") == -1) &&
                    (keyWords[i].ToString().IndexOf(" OR ") == -1) &&
                    (keyWords[i].ToString().IndexOf(" AND NOT ") == -1) &&
                    (keyWords[i].ToString().IndexOf(" OR NOT ") == -1))
                {
                    //without operator
                    words.Add(keyWords[i].ToString());
                    operators.Add(c.ToString());
                    c++;
                }
                else
                {
                    //with operator 

                    //change "AND NOT" to a control character so as to make it easy to identity where do operator begin and end
                    string k = keyWords[i].ToString().Replace(" AND NOT ", "\x04");
                    //change "OR NOT" to a control character so as to make it easy to identity where do operator begin and end
                    k = k.Replace(" OR NOT ", "\x05");
                    //change "OR" to a control character so as to make it easy to identity where do operator begin and end
                    k = k.Replace(" OR ", "\x03");
                    //change "AND" to a control character so as to make it easy to identity where do operator begin and end
                    k = k.Replace(" AND ", "\x02");

                    // " AND NOT " and " OR NOT " are replaced before " AND " and " OR ", because
                    // the shorter patterns would otherwise match first and leave "NOT " inside a
                    // term. For example, "a AND b OR c" becomes "a\x02b\x03c" and splits into
                    // ["a", "b", "c"].
                    string[] keywordList = k.Split(new char[] { '\x02', '\x03', '\x04', '\x05' });

                    for (int j = 0; j < keywordList.Length; j++)
                    {
                        int operand = 0;
                        // For "a AND b OR c" with c starting at 0: "a" gets 0x20000000 + 0 =
                        // 536870912, "b" gets 0x01000000 + 1 = 16777217, and "c" gets 0x00000000 +
                        // 0x10000000 + 2 = 268435458.
                        if (j == 0)
                        {
                            operand = 0x20000000;                       // 001 for the very first word
                        }
                        else
                        {
                            // Earlier iterations strip k up to the end of the previous term, so
                            // its first character is the control character that joined the
                            // previous term to this one.
                            switch (k.Substring(0, 1))
                            {
                                case "\x02":
                                    operand = 0x01000000;               // 000 logic operator AND 
                                    break;

                                case "\x03":
                                    operand = 0x00000000;               // 000 logic operator OR 
                                    break;

                                case "\x04":
                                    operand = 0x41000000;               // 010 logic operator AND NOT 
                                    break;

                                case "\x05":
                                    operand = 0x40000000;               // 010 logic operator OR NOT 
                                    break;
                            }

                        }

                        // A one-term split such as a single word still counts as first and last,
                        // giving 0x30000000 + c.
                        if (j == keywordList.Length - 1)
                        {
                            operand += 0x10000000;                      // 100 for the very last word
                        }

                        words.Add(keywordList[j].ToString());
                        operators.Add(Convert.ToString(operand + c));

                        c++;
                        // Drops everything up to the end of the current term, leaving the next
                        // separator at the front of k for the following iteration.
                        k = k.Remove(0, k.IndexOf(keywordList[j]) + keywordList[j].Length);
                    }
                }
            }
            return true;
        }
    }
}
