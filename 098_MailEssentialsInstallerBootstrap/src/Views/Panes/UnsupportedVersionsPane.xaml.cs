/*
 * Code-behind for the unsupported-versions wizard pane; the constructor only loads its XAML layout
 * through InitializeComponent, with no further logic.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for UnsupportedVersionsPane.xaml
    /// </summary>
    public partial class UnsupportedVersionsPane : WizardPane
    {        
        public UnsupportedVersionsPane()
        {
            this.InitializeComponent();
        }        
    }
}
