using System.Threading;

namespace TroubleShooter.Core.EventLogs
{
    /// <summary>
    /// Collects entries from an event log
    /// </summary>
    public interface IEventLog
    {
        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="eventLogs">The action.</param>
        void Execute(ProductModel model, Models.EventLog eventLogs, CancellationToken ct);
    }
}
