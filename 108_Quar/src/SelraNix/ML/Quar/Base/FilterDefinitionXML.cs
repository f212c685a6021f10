/*
 * Criteria of a quarantine search folder, passed around as XML: here a received-date range that
 * applies when UseCustomDateRange is set; an empty definition selects every item.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SelraNix.ML.Quar.Base
{
    [Serializable]
    public class FilterDefinitionXML
    {
        public bool UseCustomDateRange;
        public DateTime StartDate;
        public DateTime EndDate;

        public static string Serialize(FilterDefinitionXML definition)
        {
            XmlSerializer xs = new XmlSerializer(typeof(FilterDefinitionXML));
            using (StringWriter sw = new StringWriter())
            {
                xs.Serialize(sw, definition);
                return sw.ToString();
            }
        }

        // Empty or foreign text throws InvalidOperationException, as XmlSerializer does.
        internal static FilterDefinitionXML Deserialize(string xml)
        {
            XmlSerializer xs = new XmlSerializer(typeof(FilterDefinitionXML));
            using (StringReader sr = new StringReader(xml))
            {
                return (FilterDefinitionXML)xs.Deserialize(sr);
            }
        }

        internal bool Matches(QuarItemProps item)
        {
            if (!UseCustomDateRange)
                return true;
            return item.Received.HasValue && item.Received.Value >= StartDate && item.Received.Value <= EndDate;
        }
    }
}
