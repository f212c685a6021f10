/*
 * A WizardPane whose constructor just calls InitializeComponent to build the markup's layout; it
 * adds nothing else.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for SetupCompletePane.xaml
    /// </summary>
    public partial class SetupCompletePane : WizardPane
    {
        public SetupCompletePane()
        {
            InitializeComponent();
        }
    }
}
