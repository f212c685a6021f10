/*
 * Gathers the whitelist settings: general, personalized and automatic switches, keyword lists for
 * body and subject, an IP list and the actions to take. A new instance starts with the three lists
 * and the actions object already created. Each list is exposed through a property that can swap in
 * a different list.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class WhitelistObj
    {
        public bool IsGeneralWhitelistEnabled { get; set; }

        public bool IsPersonalizedWhitelistEnabled { get; set; }
        
        public bool IsAutoWhitelistEnabled { get; set; }

        /// <summary>
        /// Any int is accepted, including zero or negative values; this class enforces no range.
        /// </summary>
        public int AutoWhitelistLimit { get; set; }

        public bool IsEmailAutoWhitelistEnabled { get; set; }

        public bool IsBodyKeywordWhitelistEnabled { get; set; }

        public List<WhitelistKeywordObj> BodyKeywords
        {
            get { return this.bodyKeywords; }
            set { this.bodyKeywords = value; }
        }
        private List<WhitelistKeywordObj> bodyKeywords = new List<WhitelistKeywordObj>();

        /// <summary>
        /// This flag applies to BodyKeywords only; no matching flag exists here for
        /// SubjectKeywords.
        /// </summary>
        public bool IsBodyKeywordMatchWhole { get; set; }

        public bool IsSubjectKeywordWhitelistEnabled { get; set; }

        public List<WhitelistKeywordObj> SubjectKeywords
        {
            get { return this.subjectKeywords; }
            set { this.subjectKeywords = value; }
        }
        private List<WhitelistKeywordObj> subjectKeywords = new List<WhitelistKeywordObj>();

        public bool IsIPWhitelistEnabled { get; set; }
        
        public List<IPWhitelistObj> IPWhiteList
        {
            get { return this.ipWhiteList; }
            set { this.ipWhiteList = value; }
        }
        private List<IPWhitelistObj> ipWhiteList = new List<IPWhitelistObj>();

        public GenericActionsObj Actions
        {
            get { return this.actions; }
            set { this.actions = value; }
        }

        /// <summary>
        /// Created with the instance, so Actions is not null unless a caller assigns null.
        /// </summary>
        private GenericActionsObj actions = new GenericActionsObj();
    }

}
