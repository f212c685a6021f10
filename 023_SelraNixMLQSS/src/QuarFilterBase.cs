/*
 * Abstract base for simple and complex filters. It holds the display, system, auto-purge and RSS
 * settings, and declares the XML load/save and sort-property members that each subclass
 * implements. Its two filter-definition methods convert between a filter object and an
 * IQuarFilterDef, using QuarFilterCoDec to turn the filter into XML text and back.
 */
using System.Xml;
using System.Collections;

namespace SelraNix.ML.QSS
{
    public abstract class QuarFilterBase : IQuarFilterBase, IQuarFilterLoad, IQuarFilterSave, IQuarFilterSortProps
    {
        private string m_strFilterDisplayName;
        private bool m_bSysFilter;
        private bool m_bAutoPurgeEnabled;
        private int m_nAutoPurgeInterval;
        private bool m_bRssFeedEnabled;
        private int m_nRssFeedUpdateInterval;
        private int m_nRssFeedMaxItems;

        public abstract void LoadFrom(XmlNode xNode);
        public abstract void SaveTo(XmlDocument xDoc, XmlNode xNode);

        public abstract void addSortProp(QuarSortProp sortProp);
        public abstract IEnumerator getSortProps();
        public abstract int getSortPropCount();
        public abstract QuarSortProp getSortProp(int nIndex);
        public abstract void clearSortProps();

        /// <summary>
        /// All settings start off or zero, and the display name starts empty rather than null.
        /// </summary>
        public QuarFilterBase()
        {
            m_strFilterDisplayName = "";
            m_bSysFilter = false;
            m_bAutoPurgeEnabled = false;
            m_nAutoPurgeInterval = 0;
            m_bRssFeedEnabled = false;
            m_nRssFeedUpdateInterval = 0;
            m_nRssFeedMaxItems = 0;
        }

        public string FilterDisplayName
        {
            get { return m_strFilterDisplayName; }
            set { m_strFilterDisplayName = value; }
        }

        public bool SysFilter
        {
            get { return m_bSysFilter; }
            set { m_bSysFilter = value; }
        }

        public bool AutoPurgeEnabled
        {
            get { return m_bAutoPurgeEnabled; }
            set { m_bAutoPurgeEnabled = value; }
        }

        public int AutoPurgeInterval
        {
            get { return m_nAutoPurgeInterval; }
            set { m_nAutoPurgeInterval = value; }
        }

        public bool RssFeedEnabled
        {
            get { return m_bRssFeedEnabled; }
            set { m_bRssFeedEnabled = value; }
        }

        public int RssFeedUpdateInterval
        {
            get { return m_nRssFeedUpdateInterval; }
            set { m_nRssFeedUpdateInterval = value; }
        }

        public int RssFeedMaxItems
        {
            get { return m_nRssFeedMaxItems; }
            set { m_nRssFeedMaxItems = value; }
        }

        /// <summary>
        /// Only the display name and the auto-purge settings are copied from the definition.
        /// SysFilter and the RSS settings keep the constructor defaults. When the XML type is
        /// unrecognized, the result is null and nothing is copied.
        /// </summary>
        public static IQuarFilterBase LoadFromFilterDef(IQuarFilterDef filterDef)
        {
            IQuarFilterBase result = QuarFilterCoDec.GetFilterFromDefString(filterDef.FilterDefString);
            if (result != null)
            {
                result.FilterDisplayName = filterDef.FilterDisplayName;
                result.AutoPurgeEnabled = filterDef.AutoPurgeEnabled;
                result.AutoPurgeInterval = filterDef.AutoPurgeInterval;
            }

            return (result);
        }
        /// <summary>
        /// Writes the same three settings plus the XML text. The definition's SysFilter, RSS and
        /// spam fields are left untouched, so a round trip through a definition carries only these.
        /// </summary>
        public void SaveToFilterDef(IQuarFilterDef filterDef)
        {
            filterDef.FilterDisplayName = FilterDisplayName;
            filterDef.AutoPurgeEnabled = AutoPurgeEnabled;
            filterDef.AutoPurgeInterval = AutoPurgeInterval;
            filterDef.FilterDefString = QuarFilterCoDec.GetDefStringFromFilter(this);
        }
    }
}
