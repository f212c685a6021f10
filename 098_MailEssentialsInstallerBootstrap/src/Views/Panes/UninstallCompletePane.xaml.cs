/*
 * Code-behind for the uninstall-complete wizard pane; its constructor only loads the XAML layout
 * through InitializeComponent and adds no behavior.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for UninstallCompletePane.xaml
    /// </summary>
    public partial class UninstallCompletePane : WizardPane
    {        
        public UninstallCompletePane()
        {
            this.InitializeComponent();
        }        
    }
}
