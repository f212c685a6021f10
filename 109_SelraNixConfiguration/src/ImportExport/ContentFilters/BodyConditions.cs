/*
 * XML-serialized keyword and attachment conditions for a message body, with defaults for values
 * absent from imported XML.
 */
using System.Xml.Serialization;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class BodyConditions : IDefaultSetter
    {
        /// <summary>
        /// Non-nullable, so a missing element reads as false.
        /// </summary>
        [XmlElement("block_emails")]
        public bool blockEmails { get; set; }

        [XmlElement("keyword_condition_list")]
        public String255List keywordConditionList { get; set; }

        [XmlElement("match_whole_words_only")]
        public bool? matchWholeWordsOnly { get; set; }

        [XmlElement("apply_conditions_to_attachments")]
        public bool? applyConditionsToAttachments { get; set; }

        [XmlElement("attachment_filtering_option")]
        public ListUsageType? attachmentFilteringOption { get; set; }

        [XmlElement("attachment_extension_list")]
        public String255List attachmentExtensionList { get; set; }

        /// <summary>
        /// blockEmails is reset to false on every call, even when it was read as true. The two
        /// lists are created and defaulted only when missing, the unset flags become false, and an
        /// absent attachment option means ExcludeItemsInList.
        /// </summary>
        public void SetDefaultValue()
        {
            blockEmails = false;
            keywordConditionList = DefaultSetterHelper.SetDefaultValueUsingInterface(keywordConditionList);
            matchWholeWordsOnly = DefaultSetterHelper.SetNullableDefaultValue<bool>(matchWholeWordsOnly, false);
            applyConditionsToAttachments = DefaultSetterHelper.SetNullableDefaultValue<bool>(applyConditionsToAttachments, false);
            attachmentFilteringOption = DefaultSetterHelper.SetNullableDefaultValue<ListUsageType>(attachmentFilteringOption, ListUsageType.ExcludeItemsInList);
            attachmentExtensionList = DefaultSetterHelper.SetDefaultValueUsingInterface(attachmentExtensionList);
        }
    }
}
