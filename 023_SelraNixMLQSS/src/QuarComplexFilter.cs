/*
 * Combines child filters, simple or nested complex, under one AND or OR operator, and carries a
 * list of sort properties. It reads and writes the XML form <filter ver="1.0" type="complex"
 * operator="and|or"><conditions>child filters</conditions><sortprops><sortprop
 * direction="asc|dsc"><property name=""/></sortprop></sortprops></filter>. Loading recurses into
 * nested complex filters through the XmlNode constructor. Saving asks each condition to write
 * itself inside the conditions element.
 */
using System;
using System.Xml;
using System.Collections;
using System.Globalization;

namespace SelraNix.ML.QSS
{
    public class QuarComplexFilter : QuarFilterBase, IQuarComplexFilter
    {
        /// <summary>
        /// If the loaded operator attribute is neither "and" nor "or", this keeps its previous
        /// value, which is the enum default on a freshly built object.
        /// </summary>
        private EXPRESSIONOPERATORS m_ExpressionOperator;
        private ArrayList m_Conditions;
        private ArrayList m_SortProps;

        /// <summary>
        /// Every public constructor chains here, so both lists always exist, start empty and are
        /// never null.
        /// </summary>
        private QuarComplexFilter()
        {
            m_Conditions = new ArrayList();
            m_SortProps = new ArrayList();
        }

        // used by client code
        public QuarComplexFilter(EXPRESSIONOPERATORS expressionOperator) : this()
        {
            m_ExpressionOperator = expressionOperator;
        }

        // used internally
        public QuarComplexFilter(XmlNode xNode) : this()
        {
            LoadFrom(xNode);
        }

        /// <summary>
        /// LoadFrom appends to the existing lists instead of replacing them. Calling it twice on
        /// one object duplicates its conditions and sort properties.
        /// </summary>
        public override void LoadFrom(XmlNode xNode)
        {
            string strTmpStr;
            XmlAttributeCollection xAttirbuteColl = xNode.Attributes;

            XmlAttribute xAttr = (XmlAttribute)xAttirbuteColl.GetNamedItem("ver");
            strTmpStr = xAttr.Value;
            // The invariant culture makes "1.0" parse the same in any locale. "1" or "1.00" pass
            // the check, while "1.1" throws. A missing ver attribute throws a
            // NullReferenceException before this check.
            float fVer = float.Parse(strTmpStr, NumberFormatInfo.InvariantInfo);
            if (fVer != 1.0)
                throw new Exception("Invalid Filter Version.");

            xAttr = (XmlAttribute)xAttirbuteColl.GetNamedItem("operator");
            // String.Compare is case-sensitive, so "AND" or "Or" match neither branch and leave
            // the operator unchanged.
            if (String.Compare(xAttr.Value, "and") == 0)
                m_ExpressionOperator = EXPRESSIONOPERATORS.AND;
            else if(String.Compare(xAttr.Value, "or") == 0)
                m_ExpressionOperator = EXPRESSIONOPERATORS.OR;

            // A conditions child is required, because a missing one makes xCondNode null and
            // SelectNodes throws. Child filters whose type is neither "simple" nor "complex" are
            // skipped silently.
            XmlNode xCondNode = xNode["conditions"];
            XmlNodeList xCondList = xCondNode.SelectNodes("child::filter");
            IEnumerator xCondIEnumerator = xCondList.GetEnumerator();
            while (xCondIEnumerator.MoveNext())
            {
                XmlNode xTmpNode = (XmlNode)xCondIEnumerator.Current;
                XmlAttributeCollection xTmpAttirbuteColl = xTmpNode.Attributes;
                XmlAttribute xTmpAttr = (XmlAttribute)xTmpAttirbuteColl.GetNamedItem("type");
                if (xTmpAttr.Value.CompareTo("simple") == 0)
                {
                    QuarSimpleFilter xSimple = new QuarSimpleFilter(xTmpNode);
                    m_Conditions.Add(xSimple);
                }
                else if (xTmpAttr.Value.CompareTo("complex") == 0)
                {
                    QuarComplexFilter xComplex = new QuarComplexFilter(xTmpNode);
                    m_Conditions.Add(xComplex);
                }
            }

            // load sort prop info.
            XmlNodeList xSortPropsList = xNode.SelectNodes("child::sortprops");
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
        /// Appends a new filter element under xNode. xNode must belong to xDoc, because the
        /// elements are created by xDoc. If the operator is neither AND nor OR, no operator
        /// attribute is written, and LoadFrom would then throw on reading it.
        /// </summary>
        public override void SaveTo(XmlDocument xDoc, XmlNode xNode)
        {
            XmlElement xFilter = xDoc.CreateElement("filter");
            xFilter.SetAttribute("ver", "1.0");
            xFilter.SetAttribute("type", "complex");
            switch (m_ExpressionOperator)
            {
                case EXPRESSIONOPERATORS.AND:
                    xFilter.SetAttribute("operator", "and");
                    break;
                case EXPRESSIONOPERATORS.OR:
                    xFilter.SetAttribute("operator", "or");
                    break;
            }
            xNode.AppendChild(xFilter);

            XmlElement xConds = xDoc.CreateElement("conditions");
            xFilter.AppendChild(xConds);
            
            // Conditions are written in list order. Each writes its own filter element, so nested
            // complex filters recurse.
            foreach (IQuarFilterBase xFilterBase in m_Conditions)
            {
                xFilterBase.SaveTo(xDoc, xConds);
            }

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

        /// <summary>
        /// Duplicates are not checked, and properties stay in insertion order, which SaveTo
        /// preserves.
        /// </summary>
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
            // An index outside 0 to getSortPropCount() minus 1 throws ArgumentOutOfRangeException
            // from the ArrayList.
            return (QuarSortProp)(m_SortProps[nIndex]);
        }
        public override void clearSortProps()
        {
            m_SortProps.Clear();
        }

        public EXPRESSIONOPERATORS ExpressionOperator
        {
            get { return m_ExpressionOperator; }
            set { m_ExpressionOperator = value; }
        }

        /// <summary>
        /// Nothing is validated here. Each entry must implement IQuarFilterBase, because SaveTo
        /// casts every entry in its foreach.
        /// </summary>
        public void addCondition(IQuarFilterBase condition)
        {
            m_Conditions.Add(condition);
        }

        /// <summary>
        /// The enumerator walks the live list, so adding or clearing conditions while enumerating
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerator getConditions()
        {
            return m_Conditions.GetEnumerator();
        }

        public void clearConditions()
        {
            m_Conditions.Clear();
        }
    }
}
