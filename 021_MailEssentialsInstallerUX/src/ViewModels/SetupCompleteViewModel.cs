/*
 * Supplies the title and completion text for the setup-complete page; Message looks up the
 * setupcomplete.message entry for the current Id in whichever localization dictionary is active.
 */
using MailEssentials.Installer.UX.Core;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.UX.ViewModels
{
    /// <summary>
    /// Initialization Complete model
    /// </summary>
    public class SetupCompleteViewModel: ViewModelBase<SetupCompleteViewModel>
    {
        public const string SetupCompleteMessage = "setupcomplete.message";

        /// <summary>
        /// View title
        /// </summary>
        public override string Title
        {
            get { return "LANDETRO MailEssentials for Exchange/SMTP"; }
        }

        /// <summary>
        /// Result message
        /// </summary>
        public string Message
        {
            get
            {
                var currentDictionary = LocalizationCore.GetCurrentDictionary();
                // Computed on every read, so the text follows the language most recently switched
                // to.
                return currentDictionary.Translate(Id, SetupCompleteMessage);
            }
        }

        public string Id { get; set; }
    }
}
