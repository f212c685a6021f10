/*
 * Converts between filter objects and their XML definition strings. Parsing checks the root filter
 * element's version and picks QuarSimpleFilter or QuarComplexFilter from its type attribute.
 * Serializing lets the filter write itself into an empty document and returns the document text.
 */
using System;
using System.IO;
using System.Xml;
using SelraNix.ML;

namespace SelraNix.ML.QSS
{
    public class QuarFilterCoDec
    {
        public static IQuarFilterBase GetFilterFromDefString(string strFilterDefString)
        {
            IQuarFilterBase xFilterBase = null;
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops LoadXml from fetching external DTDs or entities.
            xDoc.XmlResolver = null;

            xDoc.LoadXml(strFilterDefString);
            // The root must be named "filter"; otherwise xFilter is null and reading its
            // attributes throws.
            XmlNode xFilter = xDoc["filter"];
            XmlAttributeCollection xAttirbuteColl = xFilter.Attributes;

            XmlAttribute xAttr = (XmlAttribute)xAttirbuteColl.GetNamedItem("ver");
            string strTmpStr = xAttr.Value;
            float fVer = float.Parse(strTmpStr, System.Globalization.NumberFormatInfo.InvariantInfo);
            if (fVer != 1.0)
                throw new Exception("Invalid Filter Version.");

            xAttr = (XmlAttribute)xAttirbuteColl.GetNamedItem("type");
            if (xAttr.Value.CompareTo("simple") == 0)
            {
                xFilterBase = new QuarSimpleFilter(xFilter);
            }
            else if (xAttr.Value.CompareTo("complex") == 0)
            {
                xFilterBase = new QuarComplexFilter(xFilter);
            }

            // Null when the type is neither "simple" nor "complex".
            return (xFilterBase);
        }

        public static string GetDefStringFromFilter(IQuarFilterBase filter)
        {
            string strResult;

            XmlDocument xDoc = new XmlDocument();
            StringWriter xCodeStringWriter = new StringWriter();

            // Passing the document as the parent node makes the filter element the document root.
            filter.SaveTo(xDoc, xDoc);
            xDoc.Save(xCodeStringWriter); 
            strResult = xCodeStringWriter.ToString();
            return (strResult);
        }
    }
}
