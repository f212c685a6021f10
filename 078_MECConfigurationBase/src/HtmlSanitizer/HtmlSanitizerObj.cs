/*
 * A WCF message contract for the HTML script-removal settings, with every property sent as a
 * message header. Each new instance takes GlobalId as its ID and starts with empty Exclusions and
 * WhiteList collections. Those collections hold entries that each carry their own ID and a
 * ParentID string.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base.HtmlSanitizer
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class HtmlSanitizerObj
    {
        #region constructor

        public HtmlSanitizerObj()
        {
            ID = GlobalId;
            Exclusions = new List<HtmlExclusionEntry>();
            WhiteList = new List<HtmlWhiteListEntry>();
        }

        #endregion


        #region properties

        [System.ServiceModel.MessageHeader]
        public virtual string ID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool IsEnabled { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool ScanInbound { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool ScanOutbound { get; set; }

        /// <summary>
        /// Kept and sent as given; this class gives the flag no further handling.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual bool ExSpf { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual IList<HtmlExclusionEntry> Exclusions { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual IList<HtmlWhiteListEntry> WhiteList { get; set; }

        #endregion

        #region static

        /// <summary>
        /// The constructor copies this value into ID, so every new instance reports the same ID
        /// until a caller overrides it.
        /// </summary>
        public static readonly string GlobalId = "<htmscriptremover1>";

        #endregion

    }
}
