/*
 * Defines the classes that XmlSerializer fills from an import file of keyword filtering rules: a
 * root holding repeated keyword_rule elements, plus the nested option types those rules reference.
 * Each type that implements IDefaultSetter can fill its unset members in SetDefaultValue. Import
 * calls this on a KeywordRule only when no stored rule has the same display name, so an updated
 * rule keeps null members and those stored values stay unchanged.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    // Root class contaning the list of keyword filter rules
    public class KeywordFilteringRules
    {
        /// <summary>
        /// Creating the list here means a file with no keyword_rule elements yields an empty list
        /// rather than null.
        /// </summary>
        public KeywordFilteringRules()
        {
            this.keywordRuleList = new List<KeywordRule>();
        }
        /// <summary>
        /// XmlElement on a list maps each keyword_rule element directly under the root to one
        /// entry, with no wrapping element.
        /// </summary>
        [XmlElement("keyword_rule")]
        public List<KeywordRule> keywordRuleList { get; set; }
    }

    public class KeywordRule : IDefaultSetter
    {
        /// <summary>
        /// Nullable booleans left unset become false, and each nested option object is handed to
        /// DefaultSetterHelper so new rules get values for the fields Import then writes.
        /// </summary>
        public void SetDefaultValue()
        {
            enabled = DefaultSetterHelper.SetNullableDefaultValue<bool>(enabled, false);
            blockPgpEncryptedEmail = DefaultSetterHelper.SetNullableDefaultValue<bool>(blockPgpEncryptedEmail, false);
            bodyConditions = DefaultSetterHelper.SetDefaultValueUsingInterface<BodyConditions>(bodyConditions);
            subjectConditions = DefaultSetterHelper.SetDefaultValueUsingInterface<SubjectConditions>(subjectConditions);
            notificationOptions = DefaultSetterHelper.SetDefaultValueUsingInterface<NotificationOptions>(notificationOptions);
            checkEmail = DefaultSetterHelper.SetDefaultValueUsingInterface<CheckEmail>(checkEmail);
            action = DefaultSetterHelper.SetDefaultValueUsingInterface<Action>(action);
            logRuleOccuranceToFile = DefaultSetterHelper.SetDefaultValueUsingInterface<LogRuleOccuranceToFile>(logRuleOccuranceToFile);
            userFilter = DefaultSetterHelper.SetDefaultValueUsingInterface<UserFilterType>(userFilter);
        }
        /// <summary>
        /// Required by Import; blank or whitespace-only names are rejected, and the name is trimmed
        /// before lookup and storage.
        /// </summary>
        [XmlElement("displayname")]
        public String displayName { get; set; }
        [XmlElement("enabled")]
        public Nullable<bool> enabled { get; set; }
        /// <summary>
        /// Null or negative values leave the stored priority in place on updates, and on new rules
        /// they take the next value after the highest existing one.
        /// </summary>
        [XmlElement("priority")]
        public Nullable<int> priority { get; set; }
        [XmlElement("block_PGP_encrypted_email")]
        public Nullable<bool> blockPgpEncryptedEmail { get; set; }
        [XmlElement("check_email")]
        public CheckEmail checkEmail { get; set; }
        [XmlElement("body_conditions")]
        public BodyConditions bodyConditions { get; set; }
        [XmlElement("subject_conditions")]
        public SubjectConditions subjectConditions { get; set; }
        [XmlElement("notification_options")]
        public NotificationOptions notificationOptions { get; set; }
        [XmlElement("action")]
        public Action action { get; set; }
        [XmlElement("log_rule_occurance_to_file")]
        public LogRuleOccuranceToFile logRuleOccuranceToFile { get; set; }
        [XmlElement("user_filter")]
        public UserFilterType userFilter { get; set; }
    }

    public class LogRuleOccuranceToFile : IDefaultSetter
    {
        /// <summary>
        /// logToFile, a non-nullable bool, is assigned false unconditionally; logFile becomes an
        /// empty string only when it is null.
        /// </summary>
        public void SetDefaultValue()
        {
            logToFile = false;

            if (logFile == null)
                logFile = "";
        }

        [XmlElement("log_to_file")]
        public bool logToFile { get; set; }
        [XmlElement("log_file")]
        public String logFile { get; set; }
    }

    /// <summary>
    /// Import picks action value 3 when enabled is true, and writes folder to MOVETOFOLDER only
    /// when folder is non-null.
    /// </summary>
    [XmlRoot("move_to_folder")]
    public class MoveToFolderAction
    {
        [XmlElement("enabled")]
        public bool enabled { get; set; }
        [XmlElement("folder")]
        public string folder { get; set; }
    }

    public class NotificationOptions : IDefaultSetter
    {
        /// <summary>
        /// Both flags default to false; Import writes NOTIFYMANAGER and NOTIFYUSER only from
        /// non-null values.
        /// </summary>
        public void SetDefaultValue()
        {
            administrator = DefaultSetterHelper.SetNullableDefaultValue<bool>(administrator, false);
            user = DefaultSetterHelper.SetNullableDefaultValue<bool>(user, false);
        }

        [XmlElement("administrator")]
        public Nullable<bool> administrator { get; set; }
        [XmlElement("user")]
        public Nullable<bool> user { get; set; }
    }

    public class String255List : IDefaultSetter
    {
        public void SetDefaultValue()
        {
            entry = DefaultSetterHelper.SetDefaultValue<List<string>>(entry);
        }

        /// <summary>
        /// Each repeated entry element becomes one string. Import passes these lists on as
        /// keywords, attachment extensions or user entries, and an empty list clears the matching
        /// stored list.
        /// </summary>
        [XmlElement("entry")]
        public List<string> entry { get; set; }
    }

    public class SubjectConditions : IDefaultSetter
    {
        public void SetDefaultValue()
        {
            // blockEmails is a plain bool and is set to false here whatever was read; Import
            // writes it to CHKSUBJECT whenever subjectConditions is present.
            blockEmails = false;
            keywordConditionList = DefaultSetterHelper.SetDefaultValueUsingInterface<String255List>(keywordConditionList);
            matchWholeWordsOnly = DefaultSetterHelper.SetNullableDefaultValue<bool>(matchWholeWordsOnly, false);
            checkDisplayName = DefaultSetterHelper.SetNullableDefaultValue<bool>(checkDisplayName, false);
        }

        [XmlElement("block_emails")]
        public bool blockEmails { get; set; }
        [XmlElement("keyword_condition_list")]
        public String255List keywordConditionList { get; set; }
        [XmlElement("match_whole_words_only")]
        public Nullable<bool> matchWholeWordsOnly { get; set; }
        [XmlElement("check_display_name")]
        public Nullable<bool> checkDisplayName { get; set; }
    }
    public class UserFilterType : IDefaultSetter
    {
        public void SetDefaultValue()
        {
            // A new rule with no filtering option defaults to ExcludeItemsInList, which Import
            // stores as EXCLUDE = true.
            userFilteringOption = DefaultSetterHelper.SetNullableDefaultValue<ListUsageType>(userFilteringOption, ListUsageType.ExcludeItemsInList);
            userExtensionList = DefaultSetterHelper.SetDefaultValueUsingInterface<String255List>(userExtensionList);
        }

        [XmlElement("user_filtering_option")]
        public Nullable<ListUsageType> userFilteringOption { get; set; }
        [XmlElement("user_extension_list")]
        public String255List userExtensionList { get; set; }
    }

}
