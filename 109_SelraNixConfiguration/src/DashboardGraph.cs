/*
 * Serializable data holder for dashboard chart data: a list of string stamps, five integer lists
 * of counts by category, and one failed count. It has no logic. Each list starts empty, and each
 * setter replaces the list reference with whatever is given, so null can be stored. Nothing here
 * ties the count lists to the length of Stamps or to each other.
 */
using System;
using System.Collections.Generic;

namespace SelraNix.Configuration
{
    [Serializable]
    public class DashboardGraph
    {
        /// <summary>
        /// Stamps are plain strings with no format imposed by this class.
        /// </summary>
        private List<string> stamps = new List<string>();

        public List<string> Stamps
        {
            get
            {
                return stamps;
            }
            set
            {
                stamps = value;
            }
        }

        private List<int> processedEmails = new List<int>();
        public List<int> ProcessedEmails
        {
            get
            {
                return processedEmails;
            }
            set
            {
                processedEmails = value;
            }
        }

        private List<int> legitimateEmails = new List<int>();
        public List<int> LegitimateEmails
        {
            get
            {
                return legitimateEmails;
            }
            set
            {
                legitimateEmails = value;
            }
        }

        private List<int> malwareEmails = new List<int>();
        public List<int> MalwareEmails
        {
            get
            {
                return malwareEmails;
            }
            set
            {
                malwareEmails = value;
            }
        }

        private List<int> contentFilteringEmails = new List<int>();
        public List<int> ContentFilteringEmails
        {
            get
            {
                return contentFilteringEmails;
            }
            set
            {
                contentFilteringEmails = value;
            }
        }

        private List<int> spamEmails = new List<int>();
        public List<int> SpamEmails
        {
            get
            {
                return spamEmails;
            }
            set
            {
                spamEmails = value;
            }
        }

        /// <summary>
        /// A single value rather than a list; it defaults to 0 and is not derived from any of the
        /// lists.
        /// </summary>
        public int FailedEmailsCount { get; set; }
    }
}
