/*
 * Carries dashboard chart data and saved page state. DashboardEmailStatsObj holds five series of
 * dated counts (processed, legitimate, malware, content filtering and spam) plus a failed count,
 * and each point pairs a logged time with a count. DashboardPageObj records the selected tab and
 * timeline, which series are checked, log filters by sender, recipient, subject, date range and
 * result, the log page index and the scroll offsets.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class DashboardEmailStatsObj
    {
        /// <summary>
        /// Each series starts empty, so points can be added without null checks; the setters
        /// replace a whole list at once.
        /// </summary>
        private List<DashboardEmailCategoryStatsObj> processedPoints = new List<DashboardEmailCategoryStatsObj>();
        private List<DashboardEmailCategoryStatsObj> legitimatePoints = new List<DashboardEmailCategoryStatsObj>();
        private List<DashboardEmailCategoryStatsObj> malwarePoints = new List<DashboardEmailCategoryStatsObj>();
        private List<DashboardEmailCategoryStatsObj> contentFilteringPoints = new List<DashboardEmailCategoryStatsObj>();
        private List<DashboardEmailCategoryStatsObj> spamPoints = new List<DashboardEmailCategoryStatsObj>();

        public List<DashboardEmailCategoryStatsObj> ProcessedPoints { get { return processedPoints; } set { processedPoints = value; } }
        public List<DashboardEmailCategoryStatsObj> LegitimatePoints { get { return legitimatePoints; } set { legitimatePoints = value; } }
        public List<DashboardEmailCategoryStatsObj> MalwarePoints { get { return malwarePoints; } set { malwarePoints = value; } }
        public List<DashboardEmailCategoryStatsObj> ContentFilteringPoints { get { return contentFilteringPoints; } set { contentFilteringPoints = value; } }
        public List<DashboardEmailCategoryStatsObj> SpamPoints { get { return spamPoints; } set { spamPoints = value; } }
        public int FailedCount { get; set; }
    }

    [Serializable()]
    public class DashboardEmailCategoryStatsObj
    {
        public DateTime DateLogged { get; set; }
        public int Count { get; set; }

        public DashboardEmailCategoryStatsObj(DateTime dateLogged, int count)
        {
            DateLogged = dateLogged;
            Count = count;
        }

        /// <summary>
        /// Without this constructor the two-argument one would be the only one, so no instance
        /// could be created without arguments; it leaves DateLogged at DateTime.MinValue and Count
        /// at 0.
        /// </summary>
        public DashboardEmailCategoryStatsObj()
        {

        }
    }

    [Serializable()]
    public class DashboardPageObj
    {
        public int SelectedTabIndex { get; set; }
        public string SelectedTimelineValue { get; set; }
        public bool ProcessedChecked { get; set; }
        public bool LegitChecked { get; set; }
        public bool MalwareChecked { get; set; }
        public bool ContentChecked { get; set; }
        public bool SpamChecked { get; set; }
        public string FilterSender { get; set; }
        public string FilterRecipient { get; set; }
        public string FilterSubject { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either side of the date range can be left unset.
        /// </summary>
        public DateTime? FilterFrom { get; set; }
        public DateTime? FilterTo { get; set; }
        public string FilterResultSelectedValue { get; set; }
        public int LogPageIndex { get; set; }
        public int ScrollLeftPosition { get; set; }
        public int ScrollTopPosition { get; set; }
    }
}
