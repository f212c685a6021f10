using System.Threading;

namespace TroubleShooter.Core.CustomTasks
{
    /// <summary>
    /// A custom task run while gathering diagnostic data
    /// </summary>
    public interface ICustomTask
    {
        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="custom">The action.</param>
        void Execute(ProductModel model, Models.CustomTask custom, CancellationToken ct);
    }
}
