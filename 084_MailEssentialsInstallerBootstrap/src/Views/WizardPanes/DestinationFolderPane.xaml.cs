/*
 * Code-behind for the destination folder pane; the constructor only loads the content defined in
 * its XAML.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Views.WizardPanes
{
    /// <summary>
    /// Interaction logic for DestinationFolderPane.xaml
    /// </summary>
    public partial class DestinationFolderPane : UserControl
    {

        public DestinationFolderPane()
        {
            InitializeComponent();
        }
    }
}
