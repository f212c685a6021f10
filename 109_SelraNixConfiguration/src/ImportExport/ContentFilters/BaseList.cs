/*
 * Base for string lists serialized as repeated XML "entry" elements; starts empty.
 */
using System.Collections.Generic;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class BaseList
    {
        [System.Xml.Serialization.XmlElementAttribute("entry")]
        public List<string> entry = new List<string>();
    }
}
