/*
 * Code-behind for the cluster warning wizard pane; it only loads its XAML content when
 * constructed.
 */
namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for ClusterWarningPane.xaml
    /// </summary>
    public partial class ClusterWarningPane : Wizard.WizardPane
    {
        public ClusterWarningPane()
        {
            InitializeComponent();
        }
    }
}
