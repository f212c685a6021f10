using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// This object contains the information related to the Phishing feature
    /// </summary>
    [Serializable]
    public class PhishingObj
    {
        private List<string> keywords = new List<string>();
        private GenericUpdatesObj updates = new GenericUpdatesObj();
        private GenericActionsObj actions=new GenericActionsObj();
        /// <summary>
        /// True if the feature is enabled, false otherwise
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Licensing status of the feature
        /// </summary>
        public LicensingStatus LicenseStatus { get; set; }
        /// <summary>
        /// True if the list of keyword is active, false otherwise
        /// </summary>
        public bool IsCheckForKeywords { get; set; }

        /// <summary>
        /// Phishing keywords list
        /// </summary>
        public List<string> Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }

        /// <summary>
        /// Object of type GenericUpdatesObj which contains information about the updates page
        /// </summary>
        public GenericUpdatesObj Updates
        {
            get { return updates; }
            set { updates = value; }
        }

        /// <summary>
        /// Object of type GenericActionsObj which contains information related to the Actions page
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }
}
