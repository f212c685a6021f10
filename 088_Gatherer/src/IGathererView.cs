/*
 * Extends IEnhancedView with what the submission form must report and do. LocalOnlyRequest,
 * ExistingCaseRequest and IsNewCase expose the user's choices, while ShowMessageBox, FocusEmail,
 * FocusLastName and EnableProblem let the controller react to them. It also inherits IDisposable,
 * so a Form implementing it already has Dispose, Hide and Show.
 */
using System;
namespace Gatherer
{
    /// <summary>
    ///  Exposes the methods and data-access which 
    /// </summary>
    public interface IGathererView : IDisposable, IEnhancedView
    {
        /// <summary>
        /// Determines whether the selected radio boxes would correspond to no new case selection (because installed product radio box is selected and also its sub-option is set to send produce logs only.)
        /// </summary>
        /// <returns></returns>
        bool LocalOnlyRequest();

        /// <summary>
        /// Whether or not we are submitting requests to an existing case.
        /// </summary>
        /// <returns></returns>
        bool ExistingCaseRequest();

        /// <summary>
        /// Whether or not the view should indicate that a new case is being submitted.
        /// </summary>
        bool IsNewCase
        {
            // Getter only, so the view alone decides this value from its own controls.
            get;
        }

        /// <summary>
        /// Shows a message box with the given message.
        /// </summary>
        /// <param name="message">The message.</param>
        void ShowMessageBox(string message);

        /// <summary>
        /// Focuses (cursor) on the email text box
        /// </summary>
        void FocusEmail();

        /// <summary>
        /// Enables or disables the problem description field.
        /// </summary>
        /// <param name="isEnabled">True of false.</param>
        void EnableProblem(bool isEnabled);

        /// <summary>
        /// Counterpart of FocusEmail for the other required field. TranslatedText marks both labels
        /// with an asterisk and has the enterLastName and enterValidEmail messages for them.
        /// </summary>
        void FocusLastName();
    }
}
