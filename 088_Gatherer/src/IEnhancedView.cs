/*
 * Declares what every screen offers its controller: a settable link back to the
 * IGathererController that drives it, Hide and Show for switching screens, and
 * UpdateFormLanguageText for redrawing texts after a language change. A Windows Forms Form already
 * has public parameterless Hide and Show methods, which satisfy those two members with no extra
 * code.
 */
namespace Gatherer
{
    /// <summary>
    /// Exposes boilerplate code for enhanced views, that would do well
    /// to include a lot of this book-keeping code for tasks such as 
    /// 
    /// setting a reference to their associated controller, 
    /// hiding and showing the view, 
    /// 
    /// or reading and translating their localization string resources.
    /// 
    /// Implement this interface by creating a new form that contains this code.
    /// </summary>
	
	
    public interface IEnhancedView
    {
        /// <summary>
        /// A reference to the IGathererController that is controlling this class
        /// </summary>
        IGathererController Controller
        {
            // Both accessors are declared, so the link to the controller can be set after the view
            // object already exists, not only when it is built.
            get;
            set;
        }

        /// <summary>
        /// Hides the view and all sub-views, if present
        /// </summary>
        void Hide();

        /// <summary>
        /// Shows the view and performs any necessary initialization of data
        /// for sub-views. Indicates that shown views may change their data-visibility and sent logs.
        /// </summary>
        void Show();

        /// <summary>
        /// Updates the display text of the localizable text on the form to match the current culturecode resource settings.
        /// </summary>
        void UpdateFormLanguageText();
    }
 
}
