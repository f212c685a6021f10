/*
 * Plain XML-serialized condition for an advanced rule: the email component to test, the comparison
 * operator and the value to search for.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class AdvanceCondition
    {
        [XmlElement("Component")]
        public EmailComponentType Component { get; set; }

        [XmlElement("operator")]
        public AdvanceFilterOperatorType Operator { get; set; }

        [XmlElement("search_value")]
        public string SearchValue { get; set; }
    }
}
