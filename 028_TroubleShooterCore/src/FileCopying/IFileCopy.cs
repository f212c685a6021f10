using System.Threading;

namespace TroubleShooter.Core.FileCopying
{
    /// <summary>
    /// Copies files into the collected data
    /// </summary>
    public interface IFileCopy
    {
        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="fileCopy">The action.</param>
        void Execute(ProductModel model, Models.FileCopy fileCopy, CancellationToken ct);
    }
}
