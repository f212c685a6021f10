using System.Threading;

namespace TroubleShooter.Core.ExternalProcesses
{
    /// <summary>
    /// Runs an external process while gathering diagnostic data
    /// </summary>
    public interface IExternalProcess
    {
        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="externalProc">The action.</param>
        void Execute(ProductModel model, Models.ExternalProcess externalProc, CancellationToken ct);
    }
}
