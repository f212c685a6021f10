using System;
using System.Collections.Generic;
using System.Data;
using MEC.Reporting.Base;

namespace MEC.Reporting.ReportHelper
{
    /// <summary>
    /// The IReporting members that the report manager did not hold: the generator's status call in the form it
    /// makes it, and the reporting servers, search, users and export, handed to the report worker that holds them.
    /// </summary>
    public partial class ReportManager
    {
        public bool UpdateStatus(Guid guid, PROGRESS progress, object report)
        {
            return UpdateStatus(guid, progress, report, false);
        }

        public List<FilterReportingServer> GetReportingServers()
        {
            return new ReportWorker(culture).CallGetReportingServers();
        }

        public void SubmitSearch(SearchProperties sp)
        {
            new ReportWorker(culture).SubmitSearch(sp);
        }

        public SearchStatus GetSearchStatus(Guid guid)
        {
            return ReportWorker.GetSearchStatus(guid);
        }

        public bool UpdateSearchStatus(Guid guid, PROGRESS progress, dsDefault report)
        {
            return ReportWorker.UpdateSearchStatus(guid, progress, report);
        }

        public void SubmitUsersRetrieval(UsersProperties up)
        {
            new ReportWorker(culture).SubmitUsersRetrieval(up);
        }

        public UsersStatus GetUsersStatus(Guid guid)
        {
            return ReportWorker.GetUsersStatus(guid);
        }

        public bool UpdateUsersStatus(Guid guid, PROGRESS progress, DataSet report)
        {
            return ReportWorker.UpdateUsersStatus(guid, progress, report);
        }

        public bool SubmitExport(ExportProperties ep)
        {
            return new ReportWorker(culture).SubmitExport(ep);
        }
    }
}
