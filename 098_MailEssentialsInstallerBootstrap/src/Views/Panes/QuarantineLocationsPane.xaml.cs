/*
 * Code-behind for a WizardPane that only loads its XAML-defined content in the constructor, with
 * no logic of its own.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for QuarantineLocationsPane.xaml
    /// </summary>
    public partial class QuarantineLocationsPane : WizardPane
    {
        public QuarantineLocationsPane()
        {
            InitializeComponent();
        }
    }
}
