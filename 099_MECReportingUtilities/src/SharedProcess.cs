/*
 * Holds three process-wide lists of report, search and user-retrieval status objects, each created
 * on first access. Callers get the shared list itself, not a copy, so items one caller adds or
 * removes are seen by every later caller in the process.
 */
using System.Collections.Generic;

namespace MEC.Reporting.Utilities
{
    using MEC.Reporting.Base;
    using System.Collections.Generic;

    public static class SharedProcess
    {
        /// <summary>
        /// These fields stay null until their accessor first runs, and nothing here sets them back
        /// to null afterward.
        /// </summary>
        private static List<MEC.Reporting.Base.ReportStatus> reportsGenerated = null;
        private static List<MEC.Reporting.Base.SearchStatus> searches = null;
        private static List<MEC.Reporting.Base.UsersStatus> usersRetrieval = null;

        public static List<MEC.Reporting.Base.ReportStatus> GeneratedReports()
        {
            if (reportsGenerated == null)
            {
                reportsGenerated = new List<MEC.Reporting.Base.ReportStatus>();
            }
            return reportsGenerated;
        }

        public static List<MEC.Reporting.Base.SearchStatus> Searches()
        {
            if (searches == null)
            {
                searches = new List<MEC.Reporting.Base.SearchStatus>();
            }
            return searches;
        }

        public static List<MEC.Reporting.Base.UsersStatus> UsersRetrieval()
        {
            if (usersRetrieval == null)
            {
                usersRetrieval = new List<MEC.Reporting.Base.UsersStatus>();
            }
            return usersRetrieval;
        }

    }
}
