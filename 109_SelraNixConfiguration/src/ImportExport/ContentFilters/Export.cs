/*
 * Turns rules read through IRule into XML-serializable KeywordRule and
 * AdvancedContentFilteringRule objects. Each export method reads scalar settings by key with
 * GetValue, converts them with SafeToString, SafeToBool and SafeToInt32, which log and fall back
 * to a default instead of throwing, and builds each nested part with a Get...Object helper. Body
 * and subject keyword lists are fetched through the remoting helper using an id cut from RECORDID;
 * a failed fetch is logged and rethrown, aborting the rule's export, while a failed keyword parse
 * is only logged. Value lists and user enumerators are closed in finally blocks, with errors from
 * Close ignored.
 */
using System;
using System.Globalization;
using MEC.ConfigurationServices;
using System.Collections.Generic;
using SelraNix.Configuration.ImportExport.ContentFilters;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class Export
    {
        public ConfigurationService m_cs;

        public Export()
        {
            m_cs = MasterClass.GetConfigurationServiceInstance();
        }
        ~Export()
        {
            m_cs = null;
        }

        /// <summary>
        /// SetDefaultValue is not called on the rule, so a missing or unparsable PRIORITY exports
        /// as 0 rather than the 1 that KeywordRule.SetDefaultValue would set.
        /// </summary>
        public KeywordRule ExportKeywordContentFilteringRule(IRule gfirule)
        {
            KeywordRule rule = new KeywordRule();

            rule.displayName = SafeToString(gfirule.GetValue("DISPLAYNAME"));
            // The third argument of SafeToBool and SafeToInt32 only labels the error log written
            // when conversion fails; it does not affect the value read.
            rule.enabled = SafeToBool(gfirule.GetValue("ENABLERULE"), false, "GLOBALPROPERTIES.ENABLE");
            rule.priority = SafeToInt32(gfirule.GetValue("PRIORITY"), 0, "CONTENTCHECKING.PRIORITY");
            rule.blockPgpEncryptedEmail = SafeToBool(gfirule.GetValue("CHKPGP"), false, "CONTENTCHECKING.CHKPGP");

            rule.checkEmail = GetCheckMailObject(gfirule);
            rule.action = GetActionObject(gfirule);
            rule.logRuleOccuranceToFile = GetLogRuleOccuranceObject(gfirule);
            rule.notificationOptions = GetNotificationObject(gfirule);
            rule.userFilter = GetUserFilterObject(gfirule);
            // Body and subject conditions call the remoting helper, so an exception from either
            // list fetch propagates out of this method.
            rule.bodyConditions = GetBodyConditionsObject(gfirule);
            rule.subjectConditions = GetSubjectConditionsObject(gfirule);
            return rule;
        }

        /// <summary>
        /// Advanced rules carry an advanceCondition in place of body, subject and PGP settings; the
        /// other shared parts are built by the same helpers as keyword rules.
        /// </summary>
        public AdvancedContentFilteringRule ExportAdvancedContentFilteringRule(IRule gfirule)
        {
            AdvancedContentFilteringRule rule = new AdvancedContentFilteringRule();

            rule.displayName = SafeToString(gfirule.GetValue("DISPLAYNAME"));
            rule.enabled = SafeToBool(gfirule.GetValue("ENABLERULE"), false, "GLOBALPROPERTIES.ENABLE");
            rule.priority = SafeToInt32(gfirule.GetValue("PRIORITY"), 0, "CONTENTCHECKING.PRIORITY");
            rule.checkEmail = GetCheckMailObject(gfirule);
            rule.advanceCondition = GetAdvanceConditionObject(gfirule);
            rule.action = GetActionObject(gfirule);
            rule.logRuleOccuranceToFile = GetLogRuleOccuranceObject(gfirule);
            rule.notificationOptions = GetNotificationObject(gfirule);
            rule.userFilter = GetUserFilterObject(gfirule);

            return rule;
        }

        private BodyConditions GetBodyConditionsObject(IRule gfirule)
        {
            BodyConditions bodyConditions = new BodyConditions();

            // Defaults are applied first so the attachment options and extension list are set even
            // when the keys below are missing.
            bodyConditions.SetDefaultValue();

            bodyConditions.blockEmails = SafeToBool(gfirule.GetValue("CHKBODY"), false, "CONTENTCHECKING.CHKBODY");
            bodyConditions.matchWholeWordsOnly = SafeToBool(gfirule.GetValue("WHOLEWORD"), false, "CONTENTCHECKING.WHOLEWORD");

            object value = gfirule.GetValue("ATTCHECKINGMODE");
            int mode = SafeToInt32(value, 0, "CONTENTCHECKING.ATTCHECKINGMODE");

            // ATTCHECKINGMODE 0 turns attachment checking off; 2 gives ExcludeItemsInList; any
            // other value, such as 1 or 5, gives IncludeItemsInList. A missing or unparsable value
            // reads as 0.
            if (mode == 0)
            {
                bodyConditions.applyConditionsToAttachments = false;
                bodyConditions.attachmentFilteringOption = ContentFilters.ListUsageType.ExcludeItemsInList;
            }
            else
            {
                bodyConditions.applyConditionsToAttachments = true;
                bodyConditions.attachmentFilteringOption = mode == 2 ? ListUsageType.ExcludeItemsInList : ListUsageType.IncludeItemsInList;
            }

            // Declared outside the try so the finally block can close whatever list was opened.
            IRuleValueList envl = null;

            try
            {
                envl = gfirule.GetValueEx("ATTACHEX");
                if (envl != null)
                {

                    // Entries are read by index from the ATTACHEX column, and a null entry is
                    // added as an empty string.
                    for (int c = 0; c < envl.Count; c++)
                    {
                        bodyConditions.attachmentExtensionList.entry.Add(SafeToString(envl.GetValue("ATTACHEX", c)));
                    }
                }
            }
            finally
            {
                // Errors from Close are swallowed so they cannot replace an exception raised while
                // reading the list.
                try
                {
                    if (envl != null)
                    {
                        envl.Close();
                    }
                }
                catch
                {
                }
            }

            // When RECORDID has no '{', this is an empty string, and the remote call below still
            // runs with it.
            string recordId = ExtractId(SafeToString(gfirule.GetValue("RECORDID")));
           
            List<string> bodycheckrec = new List<string>();
           
            try
            {
                // A null reply becomes an empty list. The logging is wrapped in its own try so a
                // logging failure cannot hide the original exception, which is rethrown.
                bodycheckrec = MasterClass.GetRemotingHelperInstance().GetContentCheckBodyList(recordId) ?? new List<string>();
            }
            catch (Exception ex)
            {
                try { MasterClass.LogError("Export: GetContentCheckBodyList failed for rule " + recordId + ". Error: " + ex.Message); } catch { }
                throw;
            }

            MasterClass.LogDebug(string.Format("number of records {0}, rule {1}", bodycheckrec.Count, recordId));

            List<KeywordFilteringBody> badWords = new List<KeywordFilteringBody>();
            // A parse failure is only logged, and the export continues with whatever badWords
            // holds.
            try
            {
                ContentCheckingHelper.PopulateBodyConditions(badWords, bodycheckrec);
            }
            catch (Exception ex)
            {
                try { MasterClass.LogError("Export: PopulateBodyConditions failed for body list " + recordId + ". Error: " + ex.Message); } catch { }
            }

            // Only the Word of each parsed entry is exported.
            foreach (KeywordFilteringBody keyword in badWords)
            {
                bodyConditions.keywordConditionList.entry.Add(keyword.Word);
            }
            return bodyConditions;
        }

        /// <summary>
        /// Builds subject conditions the same way as body conditions, from the subject keyword
        /// list, and parses that list with the same PopulateBodyConditions routine.
        /// </summary>
        private SubjectConditions GetSubjectConditionsObject(IRule gfirule)
        {
            SubjectConditions subjectConditions = new SubjectConditions();

            subjectConditions.SetDefaultValue();
            subjectConditions.blockEmails = SafeToBool(gfirule.GetValue("CHKSUBJECT"), false, "CONTENTCHECKING.CHKSUBJECT");
            subjectConditions.matchWholeWordsOnly = SafeToBool(gfirule.GetValue("WHOLEWORDSUBJ"), false, "CONTENTCHECKING.WHOLEWORDSUBJ");
            subjectConditions.checkDisplayName = SafeToBool(gfirule.GetValue("CHKDISPLAYNAME"), false, "CONTENTCHECKING.CHKDISPLAYNAME");
            string recordId = ExtractId(SafeToString(gfirule.GetValue("RECORDID")));

            List<string> subjcheckrec = new List<string>();
            try
            {
                subjcheckrec = MasterClass.GetRemotingHelperInstance().GetContentCheckSubjectList(recordId) ?? new List<string>();
            }
            catch (Exception ex)
            {
                try { MasterClass.LogError("Export: GetContentCheckSubjectList failed for rule " + recordId + ". Error: " + ex.Message); } catch { }
                throw;
            }

            MasterClass.LogDebug(string.Format("number of records subject {0}, rule {1}", subjcheckrec.Count, recordId));

            List<KeywordFilteringBody> badWords = new List<KeywordFilteringBody>();
            try
            {
                ContentCheckingHelper.PopulateBodyConditions(badWords, subjcheckrec);
            }
            catch (Exception ex)
            {
                try { MasterClass.LogError("Export: PopulateBodyConditions failed for subject list " + recordId + ". Error: " + ex.Message); } catch { }
            }

            foreach (KeywordFilteringBody keyword in badWords)
            {
                subjectConditions.keywordConditionList.entry.Add(keyword.Word);
            }
            return subjectConditions;
        }

        /// <summary>
        /// Returns the text from the last '{' to the end, braces included: "file.bpc:{AB-12}" gives
        /// "{AB-12}". Null, whitespace, or text with no '{' gives an empty string.
        /// </summary>
        private string ExtractId(string recordId)
        {
            if (string.IsNullOrWhiteSpace(recordId))
            {
                return string.Empty;
            }

            string id = string.Empty;
            //e.g. CC:\ProgramData\LANDETRO\Email Security\4.0\Configuration\ContentChecking.bpc:{7846F299-E146-422D-8F71-0B74EF54A2E3}
            int index = recordId.LastIndexOf('{');
            if (index != -1)
            {
                id = recordId.Substring(index);
            }
            return id;
        }

        private UserFilterType GetUserFilterObject(IRule gfirule)
        {
            UserFilterType userFilter = new UserFilterType();
            userFilter.SetDefaultValue();

            // Only a true EXCLUDE gives ExcludeItemsInList; false, missing or unparsable gives
            // IncludeItemsInList.
            userFilter.userFilteringOption = SafeToBool(gfirule.GetValue("EXCLUDE"), false, "CONTENTCHECKING.EXCLUDE") ? ListUsageType.ExcludeItemsInList : ListUsageType.IncludeItemsInList;

            // Users are read one at a time with MoveNext and CurrentUser in enumeration order, and
            // the enumerator is closed in finally even if reading fails.
            IEnumUsers users = gfirule.EnumUsers();
            try
            {
                while (users.MoveNext())
                {
                    userFilter.userExtensionList.entry.Add(users.CurrentUser);
                }
            }
            finally
            {
                try
                {
                    users.Close();
                }
                catch
                {
                }
            }

            return userFilter;
        }

        private NotificationOptions GetNotificationObject(IRule gfirule)
        {
            // Missing or unparsable notify flags export as false.
            NotificationOptions notification = new NotificationOptions
            {
                administrator = SafeToBool(gfirule.GetValue("NOTIFYMANAGER"), false, "GLOBALPROPERTIES.ACTION_NOTIFYMANAG"),
                user = SafeToBool(gfirule.GetValue("NOTIFYUSER"), false, "GLOBALPROPERTIES.ACTION_NOTIFYUSER")
            };
            return notification;
        }

        private LogRuleOccuranceToFile GetLogRuleOccuranceObject(IRule gfirule)
        {
            // A missing LOGFILE exports as an empty string, not null.
            LogRuleOccuranceToFile logRuleOccurence = new LogRuleOccuranceToFile
            {
                logToFile = SafeToBool(gfirule.GetValue("LOG"), false, "LOG"),
                logFile = SafeToString(gfirule.GetValue("LOGFILE"))
            };
            return logRuleOccurence;

        }

        /// <summary>
        /// Action.SetDefaultValue is not called, so only the field chosen by ACTIONTYPE is set and
        /// the others stay null. For example, type 1 sets deleteEmail, type 3 sets moveToFolder
        /// with the MOVETOFOLDER path, and 0, 2 or a missing value set quarantineEmail.
        /// </summary>
        private Action GetActionObject(IRule gfirule)
        {
            const int ACTIONTYPE_DELETEMSG = 1;
            const int ACTIONTYPE_MOVETOFOLDER = 3;

            Action action = new Action
            {
                enableAction = SafeToBool(gfirule.GetValue("BLOCK"), false, "BLOCK"),
                sendSanitizedEmail = SafeToBool(gfirule.GetValue("AUTOSANITIZE"), false, "CONTENTCHECKING.AUTOSANITIZE")
            };

            int actionType = SafeToInt32(gfirule.GetValue("ACTIONTYPE"), 0, "GLOBALPROPERTIES.ACTION_TYPE");
            if (actionType == ACTIONTYPE_DELETEMSG)
            {
                action.deleteEmail = true;
            }
            else if (actionType == ACTIONTYPE_MOVETOFOLDER)
            {
                action.moveToFolder = new MoveToFolderAction { enabled = true, folder = SafeToString(gfirule.GetValue("MOVETOFOLDER")) };

            }
            else
            {
                action.quarantineEmail = true;
            }

            return action;
        }

        /// <summary>
        /// Each chain takes the first flag that reads true in a fixed order. For example,
        /// CHKSUBJECT and CHKBODY both true give Subject. With no flag set, Component falls to
        /// Attachment_Content and Operator to Matches_Regex.
        /// </summary>
        private AdvanceCondition GetAdvanceConditionObject(IRule gfirule)
        {
            AdvanceCondition condition = new AdvanceCondition
            {
                Component =
                   SafeToBool(gfirule.GetValue("CHKHEADERS"), false, "ADVANCEDFILTERING.CHKHEADERS") ? EmailComponentType.Headers :
                       (SafeToBool(gfirule.GetValue("CHKSUBJECT"), false, "ADVANCEDFILTERING.CHKSUBJECT") ? EmailComponentType.Subject :
                          (SafeToBool(gfirule.GetValue("CHKBODY"), false, "ADVANCEDFILTERING.CHKBODY") ? EmailComponentType.Body :
                               (SafeToBool(gfirule.GetValue("CHKATTACHNAME"), false, "ADVANCEDFILTERING.CHKATTACHNAME") ? EmailComponentType.Attachment_Name : EmailComponentType.Attachment_Content))),

                Operator =
                    SafeToBool(gfirule.GetValue("STARTSWITH"), false, "ADVANCEDFILTERING.STARTSWITH") ? AdvanceFilterOperatorType.Starts_With :
                        (SafeToBool(gfirule.GetValue("ENDSWITH"), false, "ADVANCEDFILTERING.ENDSWITH") ? AdvanceFilterOperatorType.Ends_With :
                            (SafeToBool(gfirule.GetValue("CONTAINS"), false, "ADVANCEDFILTERING.CONTAINS") ? AdvanceFilterOperatorType.Contains :
                                (SafeToBool(gfirule.GetValue("MATCHESEXACTLY"), false, "ADVANCEDFILTERING.MATCHESEXACTLY") ? AdvanceFilterOperatorType.Matches_Exactly : AdvanceFilterOperatorType.Matches_Regex))),

                SearchValue = SafeToString(gfirule.GetValue("SEARCHSTRING"))
            };

            return condition;

        }

        /// <summary>
        /// Each direction flag defaults to false when its key is missing or cannot be converted.
        /// </summary>
        private CheckEmail GetCheckMailObject(IRule gfirule)
        {
            CheckEmail check = new CheckEmail
            {
                checkInbound = SafeToBool(gfirule.GetValue("INBOUND"), false, "CONTENTCHECKING.INBOUND"),
                checkOutbound = SafeToBool(gfirule.GetValue("OUTBOUND"), false, "CONTENTCHECKING.OUTBOUND"),
                checkInternal = SafeToBool(gfirule.GetValue("SCANINTERNAL"), false, "CONTENTCHECKING.SCANINTERNAL")
            };

            return check;

        }

        /// <summary>
        /// Null becomes an empty string; any other object uses its own ToString.
        /// </summary>
        private static string SafeToString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Handles boxed int, long, short and byte, then bool as 1 or 0, then strings parsed with
        /// invariant and then current culture, and finally Convert.ToInt32. For example, "12" gives
        /// 12, while a long of 5000000000 overflows the checked cast and returns the default after
        /// logging, as does "abc".
        /// </summary>
        private static int SafeToInt32(object value, int defaultValue, string context)
        {
            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                if (value is int)
                {
                    return (int)value;
                }
                if (value is long)
                {
                    return checked((int)(long)value);
                }
                if (value is short)
                {
                    return (short)value;
                }
                if (value is byte)
                {
                    return (byte)value;
                }
                if (value is bool)
                {
                    return (bool)value ? 1 : 0;
                }

                string text = value as string;
                if (text != null)
                {
                    int parsed;
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
                    {
                        return parsed;
                    }
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out parsed))
                    {
                        return parsed;
                    }
                }

                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // value cannot be null here because null returned earlier, so GetType is reached
                // only for a real object.
                try { MasterClass.LogError(string.Format("Export: failed to parse Int32 for {0}. Raw='{1}' Type='{2}'. Error: {3}", context, value, value.GetType().FullName, ex.Message)); } catch { }
                return defaultValue;
            }
        }

        /// <summary>
        /// Numbers are true when non-zero. Strings accept "true" or "false" in any case, then
        /// integers such as "0" or "1", and anything else goes to Convert.ToInt32. For example,
        /// "yes" throws there, is logged, and yields the default.
        /// </summary>
        private static bool SafeToBool(object value, bool defaultValue, string context)
        {
            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                if (value is bool)
                {
                    return (bool)value;
                }
                if (value is int)
                {
                    return (int)value != 0;
                }
                if (value is long)
                {
                    return (long)value != 0L;
                }
                if (value is short)
                {
                    return (short)value != 0;
                }
                if (value is byte)
                {
                    return (byte)value != 0;
                }

                string text = value as string;
                if (text != null)
                {
                    bool flag;
                    if (bool.TryParse(text, out flag))
                    {
                        return flag;
                    }
                    int number;
                    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        return number != 0;
                    }
                }

                // Non-string objects, such as a boxed double, are true when they convert to a
                // non-zero Int32.
                return Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0;
            }
            catch (Exception ex)
            {
                try { MasterClass.LogError(string.Format("Export: failed to parse Bool for {0}. Raw='{1}' Type='{2}'. Error: {3}", context, value, value.GetType().FullName, ex.Message)); } catch { }
                return defaultValue;
            }
        }
    }
}
