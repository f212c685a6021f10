using System;
using System.IO;
using System.Xml.Serialization;

namespace Gatherer.Data
{
    [Serializable()]
    [XmlRoot("Info")]
    public class InfoXML
    {
        [XmlElement("FirstName", DataType = "string")]
        public string FirstName { get; set; }
        [XmlElement("LastName", DataType = "string")]
        public string LastName { get; set; }
        [XmlElement("Email", DataType = "string")]
        public string Email { get; set; }
        [XmlElement("Phone", DataType = "string")]
        public string Phone { get; set; }
        [XmlElement("Company", DataType = "string")]
        public string Company { get; set; }
        [XmlElement("Problem", DataType = "string")]
        public string Problem { get; set; }
        [XmlElement("ProductID", DataType = "int")]
        public int ProductID { get; set; }
        [XmlElement("CaseNumber", DataType = "string")]
        public string CaseNumber { get; set; }
        [XmlElement("Language", DataType = "string")]
        public string Language { get; set; }
        [XmlElement("Country", DataType = "string")]
        public string Country { get; set; }

        public string ToXmlString()
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (StringWriter sw = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(InfoXML));
                serializer.Serialize(sw, this, ns);
                string ret = sw.ToString();
                sw.Close();
                ret = ret.Replace("<?xml version=\"1.0\"?>", "");
                ret = ret.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "");
                return ret;
            }
        }

        public static InfoXML FromXmlString(string infoXml)
        {
            infoXml = "<?xml version=\"1.0\"?>" + infoXml;

            using (StringReader sr = new StringReader(infoXml))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(InfoXML));
                InfoXML ret = (InfoXML)serializer.Deserialize(sr);
                sr.Close();
                return ret;
            }
        }
    }
}
