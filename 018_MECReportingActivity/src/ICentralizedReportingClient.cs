/*
 * Contract for a client that takes a reporting configuration, saves one or many report entries on
 * the host, and says whether it can submit.
 */
using System.Collections.Generic;
using MEC.Configuration.Base;

namespace MEC.ReportingActivity
{
    public interface ICentralizedReportingClient
    {
        void LoadConfiguration(ReportingActivityConfiguration activityConfiguration);
        bool SaveOnHost(ReportEntry entry);
        bool SaveOnHost(IEnumerable<ReportEntry> entries);
        bool CanSubmit();
    }
}
