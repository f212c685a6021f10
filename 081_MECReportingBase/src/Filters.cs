using System;

namespace MEC.Reporting.Base
{
    [Serializable]
    public class Schedule
    {
        private const string NoHours = "000000000000000000000000";

        private string monday = NoHours;
        /// <summary>
        /// This property contains the hours (24 characters, one per hour, '0' = not scheduled) the report runs on Monday
        /// </summary>
        public string Monday
        {
            get { return monday; }
            set { monday = value; }
        }

        private string tuesday = NoHours;
        public string Tuesday
        {
            get { return tuesday; }
            set { tuesday = value; }
        }

        private string wednesday = NoHours;
        public string Wednesday
        {
            get { return wednesday; }
            set { wednesday = value; }
        }

        private string thursday = NoHours;
        public string Thursday
        {
            get { return thursday; }
            set { thursday = value; }
        }

        private string friday = NoHours;
        public string Friday
        {
            get { return friday; }
            set { friday = value; }
        }

        private string saturday = NoHours;
        public string Saturday
        {
            get { return saturday; }
            set { saturday = value; }
        }

        private string sunday = NoHours;
        public string Sunday
        {
            get { return sunday; }
            set { sunday = value; }
        }

        /// <summary>
        /// This function returns the hours mask of the given day of the week
        /// </summary>
        public string GetSchedule(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday: return Monday;
                case DayOfWeek.Tuesday: return Tuesday;
                case DayOfWeek.Wednesday: return Wednesday;
                case DayOfWeek.Thursday: return Thursday;
                case DayOfWeek.Friday: return Friday;
                case DayOfWeek.Saturday: return Saturday;
                default: return Sunday;
            }
        }
    }

    [Serializable]
    public class FilterDate
    {
        private string fromDate = string.Empty;
        /// <summary>
        /// This property contains the start date of the filter
        /// </summary>
        public string FromDate
        {
            get { return fromDate; }
            set { fromDate = value; }
        }

        private string toDate = string.Empty;
        /// <summary>
        /// This property contains the end date of the filter
        /// </summary>
        public string ToDate
        {
            get { return toDate; }
            set { toDate = value; }
        }

        private FILTER_RANGE dateRange = FILTER_RANGE.None;
        /// <summary>
        /// This property contains the predefined date range (today, yesterday, ...) or custom
        /// </summary>
        public FILTER_RANGE DateRange
        {
            get { return dateRange; }
            set { dateRange = value; }
        }
    }

    [Serializable]
    public class FilterReportingServer
    {
        private int serverId = -1;
        /// <summary>
        /// This property contains the id of the reporting server (-1 = all servers)
        /// </summary>
        public int ServerId
        {
            get { return serverId; }
            set { serverId = value; }
        }

        private string serverName = string.Empty;
        /// <summary>
        /// This property contains the name of the reporting server
        /// </summary>
        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
    }
}
