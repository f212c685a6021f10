/*
 * Defines the XML shape of one advanced content-filtering rule and of its mail-direction checks,
 * read and written by XmlSerializer under the element names given. After deserialization,
 * SetDefaultValue fills absent parts: a missing enabled flag becomes false, and each missing
 * nested section is created and defaulted through DefaultSetterHelper. Sections that are present
 * are kept as read and are not defaulted again.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    #region Configuration
    [XmlRoot("advanced_content_filtering_rule")]
    public class AdvancedContentFilteringRule : IDefaultSetter
    {
        [XmlElement("displayname")]
        public string displayName { get; set; }

        [XmlElement("enabled")]
        public bool? enabled { get; set; }

        [XmlElement("priority")]
        public int? priority { get; set; }

        [XmlElement("check_email")]
        public CheckEmail checkEmail { get; set; }

        [XmlElement("advance_condition")]
        public AdvanceCondition advanceCondition { get; set; }

        [XmlElement("notification_options")]
        public NotificationOptions notificationOptions { get; set; }

        [XmlElement("action")]
        public Action action { get; set; }

        [XmlElement("log_rule_occurance_to_file")]
        public LogRuleOccuranceToFile logRuleOccuranceToFile { get; set; }

        [XmlElement("user_filter")]
        public UserFilterType userFilter { get; set; }

        /// <summary>
        /// displayName, priority and advanceCondition are not touched here, so any that are absent
        /// stay null.
        /// </summary>
        public void SetDefaultValue()
        {
            enabled = DefaultSetterHelper.SetNullableDefaultValue<bool>(enabled, false);
            notificationOptions = DefaultSetterHelper.SetDefaultValueUsingInterface(notificationOptions);
            checkEmail = DefaultSetterHelper.SetDefaultValueUsingInterface(checkEmail);
            action = DefaultSetterHelper.SetDefaultValueUsingInterface(action);
            logRuleOccuranceToFile = DefaultSetterHelper.SetDefaultValueUsingInterface(logRuleOccuranceToFile);
            userFilter = DefaultSetterHelper.SetDefaultValueUsingInterface(userFilter);
        }
    }

    public class CheckEmail : IDefaultSetter
    {
        [XmlElement("check_inbound")]
        public bool? checkInbound { get; set; }

        [XmlElement("check_outbound")]
        public bool? checkOutbound { get; set; }

        [XmlElement("check_internal")]
        public bool? checkInternal { get; set; }

        /// <summary>
        /// Any mail direction missing from the XML is treated as not checked.
        /// </summary>
        public void SetDefaultValue()
        {
            checkInbound = DefaultSetterHelper.SetNullableDefaultValue<bool>(checkInbound, false);
            checkOutbound = DefaultSetterHelper.SetNullableDefaultValue<bool>(checkOutbound, false);
            checkInternal = DefaultSetterHelper.SetNullableDefaultValue<bool>(checkInternal, false);
        }
    }
    #endregion
}
