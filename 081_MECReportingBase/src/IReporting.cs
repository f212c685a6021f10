/*
 * Declares the reporting service contract. Report, search and user-retrieval work is submitted and
 * its state is read and updated by Guid, each Update method taking a PROGRESS value with its
 * result. Other members read and write stored report definitions and settings, convert dates to
 * and from strings, and return the administrator address.
 */
using System;
using System.Data;

namespace MEC.Reporting.Base
{
    public interface IReporting
    {
        /// <summary>
        /// The guid passed here is the key GetStatus and UpdateStatus take.
        /// </summary>
        void SubmitReport(String reportId, Boolean customReport, Guid guid);
        void SubmitMailInsightsReport(Guid guid, System.Collections.Generic.List<string> emails);
        ReportStatus GetStatus(Guid guid);
        bool UpdateStatus(Guid guid, PROGRESS progress, Object report);

        FullReporting GetFullReporting();
        System.Collections.Generic.List<Report> GetReports();
        System.Collections.Generic.List<CustomReport> GetCustomReports();
        System.Collections.Generic.List<CustomReport> GetScheduledReports();
        System.Collections.Generic.List<FilterReportingServer> GetReportingServers();
        Report GetReport(String find);
        CustomReport GetCustomReport(String find);

        void SubmitSearch(SearchProperties sp);
        SearchStatus GetSearchStatus(Guid guid);
        bool UpdateSearchStatus(Guid guid, PROGRESS progress, dsDefault report);

        void SubmitUsersRetrieval(UsersProperties up);
        UsersStatus GetUsersStatus(Guid guid);
        bool UpdateUsersStatus(Guid guid, PROGRESS progress, DataSet report);

        /// <summary>
        /// Only SubmitExport returns a bool; the other Submit methods return nothing.
        /// </summary>
        bool SubmitExport(ExportProperties ep);

        bool UpdateCustomReport(CustomReport customReport);
        bool AddCustomReport(CustomReport customReport);
        bool DeleteCustomReport(String customReportId);
        bool UpdateReport(Report report);
        bool UpdateReporting(FullReporting fullReporting);

        String ConvertFromDate(DateTime dateTime);
        DateTime ConvertToDate(String dateTime);

        String GetAdministratorEmail();
    }
}
