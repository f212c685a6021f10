/*
 * Carries Outlook plugin statistics: three tallies keyed by operating system, Outlook version and
 * Outlook bitness, each mapping a label to a count, plus total counts for spam, ham, whitelist and
 * blocklist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class OutlookPluginStats
    {
        /// <summary>
        /// The three dictionaries start empty, so counts can be added to a new instance without
        /// null checks; keys use the default case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, int> osCount = new Dictionary<string, int>();
        private Dictionary<string, int> outlookVersionCount = new Dictionary<string, int>();
        private Dictionary<string, int> outlookBitnessCount = new Dictionary<string, int>();

        public Dictionary<string, int> OSCount
        {
            get { return osCount; }
            set { osCount = value; }
        }

        public Dictionary<string, int> OutlookVersionCount
        {
            get { return outlookVersionCount; }
            set { outlookVersionCount = value; }
        }

        public Dictionary<string, int> OutlookBitnessCount
        {
            get { return outlookBitnessCount; }
            set { outlookBitnessCount = value; }
        }

        public int TotalSpam { get; set; }

        public int TotalHam { get; set; }

        public int TotalWhitelist { get; set; }

        public int TotalBlocklist { get; set; }
    }
}
