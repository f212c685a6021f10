/*
 * Serializable record of one stored filter: its id, display name, system flag, auto-purge
 * settings, RSS feed settings, RSS privacy GUID, filter XML text and spam filter text. Every
 * setting except the id can be changed after construction.
 */
using System;

namespace SelraNix.ML.QSS
{
    /// <summary>
    /// [Serializable] lets instances, private fields included, be serialized and passed by value.
    /// </summary>
    [Serializable]
    public class QuarFilterDef : IQuarFilterDef
    {
        /// <summary>
        /// Set only by the constructors, because FilterId has no setter.
        /// </summary>
        private string m_strFilterId;
        private string m_strFilterDisplayName;
        private bool m_bSysFilter;
        private bool m_bAutoPurgeEnabled;
        private int m_nAutoPurgeInterval;
        private bool m_bRssFeedEnabled;
        private int m_nRssFeedUpdateInterval;
        private int m_nRssFeedMaxItems;
        private bool m_bRssPrivacyGuidEnabled;
        private string m_strRssPrivacyGuid;
        /// <summary>
        /// Holds the XML text that QuarFilterCoDec produces and parses, written here by
        /// QuarFilterBase.SaveToFilterDef.
        /// </summary>
        private string m_strFilterDefString;
        private string m_strSpamFilterDefString;

        /// <summary>
        /// Every string starts empty rather than null. A definition built this way has no parseable
        /// filter XML until FilterDefString is set.
        /// </summary>
        public QuarFilterDef(string strFilterId)
        {
            m_strFilterId = strFilterId;
            m_strFilterDisplayName = "";
            m_bSysFilter = false;
            m_bAutoPurgeEnabled = false;
            m_nAutoPurgeInterval = 0;
            m_bRssFeedEnabled = false;
            m_nRssFeedUpdateInterval = 0;
            m_nRssFeedMaxItems = 0;
            m_bRssPrivacyGuidEnabled = false;
            m_strRssPrivacyGuid = "";
            m_strFilterDefString = "";
            m_strSpamFilterDefString = "";
        }

        /// <summary>
        /// Stores every argument as given with no checks. Unlike the one-argument constructor, this
        /// one lets null strings through.
        /// </summary>
        public QuarFilterDef(string strFilterId, string strFilterDisplayName, bool bSysFilter, 
            bool bAutoPurgeEnabled, int nAutoPurgeInterval, bool bRssFeedEnabled, int nRssFeedUpdateInterval, int nRssFeedMaxItems, 
            bool bRssPrivacyGuidEnabled, string strRssPrivacyGuid, string strFilterDefString, string strSpamFilterDefString)
        {
            m_strFilterId = strFilterId;
            m_strFilterDisplayName = strFilterDisplayName;
            m_bSysFilter = bSysFilter;
            m_bAutoPurgeEnabled = bAutoPurgeEnabled;
            m_nAutoPurgeInterval = nAutoPurgeInterval;
            m_bRssFeedEnabled = bRssFeedEnabled;
            m_nRssFeedUpdateInterval = nRssFeedUpdateInterval;
            m_nRssFeedMaxItems = nRssFeedMaxItems;
            m_bRssPrivacyGuidEnabled = bRssPrivacyGuidEnabled;
            m_strRssPrivacyGuid = strRssPrivacyGuid;
            m_strFilterDefString = strFilterDefString;
            m_strSpamFilterDefString = strSpamFilterDefString;
        }

        public string FilterId
        {
            get { return m_strFilterId; }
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

        public bool RssPrivacyGuidEnabled
        {
            get { return m_bRssPrivacyGuidEnabled; }
            set { m_bRssPrivacyGuidEnabled = value; }
        }

        public string RssPrivacyGuid
        {
            get { return m_strRssPrivacyGuid; }
            set { m_strRssPrivacyGuid = value; }
        }

        /// <summary>
        /// The setter accepts any text, and its validity only shows when QuarFilterCoDec parses it.
        /// </summary>
        public string FilterDefString
        {
            get { return m_strFilterDefString; }
            set { m_strFilterDefString = value; }
        }

        public string SpamFilterDefString
        {
            get { return m_strSpamFilterDefString; }
            set { m_strSpamFilterDefString = value; }
        }
    }
}
