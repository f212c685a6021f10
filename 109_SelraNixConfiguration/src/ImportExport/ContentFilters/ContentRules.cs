/*
 * Root XML element that groups the advanced and keyword content-filtering rule collections.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    /// <summary>
    /// ContentRules - class represents data of content filtering rules
    /// </summary>
    [Serializable]
    [XmlRoot("content_rules")]
    public class ContentRules
    {
        /// <summary>
        /// Both collections are created up front, so a new object, or one read from XML that lacks
        /// either element, holds instances rather than null.
        /// </summary>
        public ContentRules() {
            advancedContentFilteringRules = new AdvancedContentFilteringRules();
            keywordFilteringRules = new KeywordFilteringRules();
        }
        [XmlElement("advanced_content_filtering_rules")]
        public AdvancedContentFilteringRules advancedContentFilteringRules { get; set; }

        [XmlElement("keyword_filtering_rules")]
        public KeywordFilteringRules keywordFilteringRules { get; set; }
    }
}
