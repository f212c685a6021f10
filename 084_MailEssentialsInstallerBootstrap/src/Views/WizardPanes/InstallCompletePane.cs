/*
 * Code-behind for the install complete view that Prepare registers as the custom complete pane; it
 * only loads its XAML content.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Views.WizardPanes
{
    /// <summary>
    /// Interaction logic for InstallCompletePane.xaml
    /// </summary>
    public partial class InstallCompletePane : UserControl
    {
        public InstallCompletePane()
        {
            InitializeComponent();
        }
    }
}
