using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Base interface for Reporting
    /// </summary>
    [ServiceContract]
    public interface IReporting
    {
        /// <summary>
        /// Method to test the connection
        /// </summary>
        [OperationContract]
        void TestConnection();

        /// <summary>
        /// Writes the specified report entry to the Reporting or Quarantine database
        /// </summary>
        [OperationContract]
        void WriteEntry(ReportEntry entry);

        /// <summary>
        /// Writes the specified report entries to the Reporting or Quarantine database
        /// </summary>
        [OperationContract]
        void WriteEntries(IEnumerable<ReportEntry> entries);

        /// <summary>
        /// Forces this ME host to try and register in the reporting cluster
        /// </summary>
        [OperationContract]
        void ForceReportingHostRegistration();

        /// <summary>
        /// Forces this ME host to quit its reporting cluster
        /// </summary>
        [OperationContract]
        void ForceReportingHostLeave();
    }
}
