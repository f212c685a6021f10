/*
 * Represents one comparison filter: a property name, a comparison operator and a value, plus a
 * list of sort properties. It reads and writes the XML form <filter ver="1.0"
 * type="simple"><property name=""/><operator
 * type=""/><value>base64</value><sortprops>…</sortprops></filter>. The value is stored as base64
 * of its UTF-16 bytes, and sort properties use the same layout as the complex filter.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Data;
using System.Globalization;

namespace SelraNix.ML.QSS
{
    public class QuarSimpleFilter : QuarFilterBase, IQuarSimpleFilter
    {
        private string m_FilterProp;
        private FILTEROPERATORS m_FilterOperator;
        private string m_FilterPropValue;
        private ArrayList m_SortProps;

        /// <summary>
        /// Only the sort list is created here. m_FilterProp and m_FilterPropValue stay null until a
        /// public constructor or LoadFrom sets them.
        /// </summary>
        private QuarSimpleFilter()
        {
            m_SortProps = new ArrayList();
        }

        // used by client code
        public QuarSimpleFilter( String filterProp, FILTEROPERATORS filterOperator, String filterValue ) : this()
        {
            // String.Copy throws ArgumentNullException on null, so this constructor rejects a null
            // property name or value.
            m_FilterProp = String.Copy(filterProp);
            m_FilterOperator = filterOperator;
            m_FilterPropValue = String.Copy(filterValue);
        }

        // used internally
        public QuarSimpleFilter(XmlNode xNode) : this()
        {
            LoadFrom(xNode);
        }


        /// <summary>
        /// LoadFrom appends sort properties instead of replacing them. It requires property,
        /// operator and value child elements, because a missing one makes xNode[...] null and the
        /// access throws.
        /// </summary>
        public override void LoadFrom(XmlNode xNode)
        {
            string strTmpStr;
            XmlAttributeCollection xAttirbuteColl = xNode.Attributes;

            XmlAttribute xAttr = (XmlAttribute)xAttirbuteColl.GetNamedItem("ver");
            strTmpStr = xAttr.Value;
            float fVer = float.Parse(strTmpStr, NumberFormatInfo.InvariantInfo);
            if (fVer != 1.0)
                throw new Exception("Invalid Filter Version.");

            // GetAttribute returns an empty string when the name attribute is missing, so no
            // exception occurs here.
            m_FilterProp = xNode["property"].GetAttribute("name");

            string strTmpPropOperator;
            strTmpPropOperator = xNode["operator"].GetAttribute("type");
            // Matching is case-sensitive. An unrecognized or missing operator type leaves the
            // operator at its earlier value, which is the enum default on a new object.
            if (String.Compare(strTmpPropOperator, "equal") == 0)
                m_FilterOperator = FILTEROPERATORS.EQUAL;
            else if (String.Compare(strTmpPropOperator, "smaller") == 0)
                m_FilterOperator = FILTEROPERATORS.SMALLER;
            else if (String.Compare(strTmpPropOperator, "smallerequal") == 0)
                m_FilterOperator = FILTEROPERATORS.SMALLEREQUAL;
            else if (String.Compare(strTmpPropOperator, "greater") == 0)
                m_FilterOperator = FILTEROPERATORS.GREATER;
            else if (String.Compare(strTmpPropOperator, "greaterequal") == 0)
                m_FilterOperator = FILTEROPERATORS.GREATEREQUAL;
            else if (String.Compare(strTmpPropOperator, "contains") == 0)
                m_FilterOperator = FILTEROPERATORS.CONTAINS;
            else if (String.Compare(strTmpPropOperator, "unique") == 0)
                m_FilterOperator = FILTEROPERATORS.UNIQUE;

            string strTmpPropValue = xNode["value"].InnerText;
            // The value text is base64 of UTF-16LE bytes. For example, "ab" is stored as bytes 61
            // 00 62 00, written as "YQBiAA==", and decodes back to "ab". Text that is not valid
            // base64 throws FormatException.
            byte[] bufPropValue = Convert.FromBase64String(xNode["value"].InnerText);
            m_FilterPropValue = Encoding.Unicode.GetString(bufPropValue);

            // load sort prop info.
            XmlNodeList xSortPropsList = xNode.SelectNodes("child::sortprops");
            // Sort properties follow the same rules as in QuarComplexFilter: the section is
            // optional, only the first sortprops is read and unknown directions become ascending.
            IEnumerator xSortPorpsIEnumerator = xSortPropsList.GetEnumerator();
            xSortPorpsIEnumerator.Reset();
            if ( xSortPorpsIEnumerator.MoveNext() )
            {
                XmlNode xSortPropsNode = (XmlNode)xSortPorpsIEnumerator.Current;
                XmlNodeList xSortPropList = xSortPropsNode.SelectNodes("child::sortprop");
                IEnumerator xSortPropIEnumerator = xSortPropList.GetEnumerator();
                xSortPropIEnumerator.Reset();
                while ( xSortPropIEnumerator.MoveNext() )
                {
                    XmlNode xSortPropNode = (XmlNode)xSortPropIEnumerator.Current;

                    XmlNode xTmpNode = xSortPropNode["property"];
                    string strPropName = xTmpNode.Attributes.GetNamedItem("name").Value;

                    XmlAttributeCollection xSortPropAttirbuteColl = xSortPropNode.Attributes;
                    XmlAttribute xTmpAttr = (XmlAttribute)xSortPropAttirbuteColl.GetNamedItem("direction");
                    if ( xTmpAttr.Value.CompareTo("asc") == 0 )
                    {
                        QuarSortProp sortProp = new QuarSortProp(strPropName, SORTDIRECTION.ASC);
                        addSortProp(sortProp);
                    }
                    else if ( xTmpAttr.Value.CompareTo("dsc") == 0 )
                    {
                        QuarSortProp sortProp = new QuarSortProp(strPropName, SORTDIRECTION.DSC);
                        addSortProp(sortProp);
                    }
                    else
                    {
                        // default asc
                        QuarSortProp sortProp = new QuarSortProp(strPropName, SORTDIRECTION.ASC);
                        addSortProp(sortProp);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the filter element under xNode, which must belong to xDoc. A null property name
        /// or value throws, through the String.Copy in FilterProp and through GetBytes.
        /// </summary>
        public override void SaveTo(XmlDocument xDoc, XmlNode xNode)
        {
            XmlElement xFilter = xDoc.CreateElement("filter");
            xFilter.SetAttribute("ver", "1.0");
            xFilter.SetAttribute("type", "simple");
            xNode.AppendChild(xFilter);

            XmlElement xPropEl = xDoc.CreateElement("property");
            xPropEl.SetAttribute("name", FilterProp);
            xFilter.AppendChild(xPropEl);

            XmlElement xOpEl = xDoc.CreateElement("operator");
            // An operator outside these seven cases writes no type attribute. LoadFrom would then
            // read an empty string and keep the default operator.
            switch (m_FilterOperator)
            {
                case FILTEROPERATORS.EQUAL:
                    xOpEl.SetAttribute("type", "equal");
                    break;
                case FILTEROPERATORS.SMALLER:
                    xOpEl.SetAttribute("type", "smaller");
                    break;
                case FILTEROPERATORS.SMALLEREQUAL:
                    xOpEl.SetAttribute("type", "smallerequal");
                    break;
                case FILTEROPERATORS.GREATER:
                    xOpEl.SetAttribute("type", "greater");
                    break;
                case FILTEROPERATORS.GREATEREQUAL:
                    xOpEl.SetAttribute("type", "greaterequal");
                    break;
                case FILTEROPERATORS.CONTAINS:
                    xOpEl.SetAttribute("type", "contains");
                    break;
                case FILTEROPERATORS.UNIQUE:
                    xOpEl.SetAttribute("type", "unique");
                    break;
            }
            xFilter.AppendChild(xOpEl);

            XmlElement xValueEl = xDoc.CreateElement("value");
            // Base64 keeps arbitrary characters, including markup, safe as element text. It
            // reverses the decoding in LoadFrom.
            xValueEl.InnerText = Convert.ToBase64String(Encoding.Unicode.GetBytes(m_FilterPropValue));
            xFilter.AppendChild(xValueEl);

            // sortprops info
            if (getSortPropCount() > 0)
            {
                XmlElement xSortPropsEl = xDoc.CreateElement("sortprops");
                xFilter.AppendChild(xSortPropsEl);

                foreach (QuarSortProp sortProp in m_SortProps)
                {
                    XmlElement xSortPropEl = xDoc.CreateElement("sortprop");
                    switch (sortProp.SortDirection)
                    {
                        case SORTDIRECTION.ASC :
                            xSortPropEl.SetAttribute("direction", "asc");
                            break;
                        case SORTDIRECTION.DSC :
                            xSortPropEl.SetAttribute("direction", "dsc");
                            break;
                        default :
                            xSortPropEl.SetAttribute("direction", "asc");
                            break;
                    }
                    xSortPropsEl.AppendChild(xSortPropEl);

                    XmlElement xPropNameEl = xDoc.CreateElement("property");
                    xPropNameEl.SetAttribute("name", sortProp.SortProp);
                    xSortPropEl.AppendChild(xPropNameEl);
                }
            }
        }

        public override void addSortProp(QuarSortProp sortProp)
        {
            m_SortProps.Add(sortProp);
        }
        public override IEnumerator getSortProps()
        {
            return(m_SortProps.GetEnumerator());
        }
        public override int getSortPropCount()
        {
            return (m_SortProps.Count);
        }
        public override QuarSortProp getSortProp(int nIndex)
        {
            return (QuarSortProp)(m_SortProps[nIndex]);
        }
        public override void clearSortProps()
        {
            m_SortProps.Clear();
        }

        public string FilterProp
        {
            // Returns a copy of the string. It throws ArgumentNullException when the field is
            // null, which the setter allows.
            get { return String.Copy(m_FilterProp); }
            set { m_FilterProp = value; }
        }

        public FILTEROPERATORS FilterOperator
        {
            get { return m_FilterOperator; }
            set { m_FilterOperator = value; }
        }


        public string FilterPropValue
        {
            // Like FilterProp, the getter copies and the setter stores any reference, including
            // null.
            get { return String.Copy(m_FilterPropValue); }
            set { m_FilterPropValue = value; }
        }
    }
}
