using System;

namespace Gatherer
{
    /// <summary>
    /// Exposes the methods and data-access which
    /// the controller requires of the view
    /// to function properly.
    /// </summary>
    public interface IProgressView : IEnhancedView
    {
        /// <summary>
        /// Executes the desired async code via the GUI thread,
        /// that contains the view (thus it is THE defined owner
        /// thread for the window parts).
        /// </summary>
        /// <param name="method">A delegate pointing to the async code.</param>
        /// <param name="args">The arguments the async code method requires.</param>
        /// <returns></returns>
        IAsyncResult BeginInvoke(Delegate method, params object[] args);
        /// <summary>
        /// Updates the maximum value of the progress bar.
        /// </summary>
        /// <param name="NewMaximum">The new maximum.</param>
        void UpdateProgressBarMaximum(int NewMaximum);
        /// <summary>
        /// Updates the status.
        /// </summary>
        /// <param name="status">The status.</param>
        void UpdateStatus(string status, params object[] args);

        /// <summary>
        /// Updates the status extended with a hyper-link that points to the WindowsLog-path.
        /// </summary>
        void UpdateStatusURL(string status, params object[] args);

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        void UpdateProgressBar();

        /// <summary>
        /// Shows the OK button.
        /// </summary>
        void ShowOKButton();

        /// <summary>
        /// Updates the form title.
        /// </summary>
        /// <param name="NewTitle">The new title.</param>
        void UpdateTitle(string NewTitle);
    }
}
