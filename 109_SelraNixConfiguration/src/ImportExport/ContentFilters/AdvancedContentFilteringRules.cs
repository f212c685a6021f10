using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class AdvancedContentFilteringRules
    {
        public AdvancedContentFilteringRules()
        {
            //Initialize the list in the constructor
            advancedContentFilteringRuleList = new List<AdvancedContentFilteringRule>();
        }

        //Specify that the collection is (default) unwrapped
        [XmlElement("advanced_content_filtering_rule")]
        public List<AdvancedContentFilteringRule> advancedContentFilteringRuleList { get; set; }
    }
}
