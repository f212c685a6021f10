using System.Threading;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// An action that gathers diagnostic data into a file
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        void Execute(ProductModel model, Models.Action action, CancellationToken ct);
    }
}
