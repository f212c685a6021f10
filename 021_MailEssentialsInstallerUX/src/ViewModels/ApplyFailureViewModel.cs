/*
 * Reuses all restart view model data, but maps to its own view.
 */
namespace MailEssentials.Installer.UX.ViewModels
{
    public class ApplyFailureViewModel : ApplyFailureRestartViewModel
    {
        public ApplyFailureViewModel()
        {

        }
    }
}
