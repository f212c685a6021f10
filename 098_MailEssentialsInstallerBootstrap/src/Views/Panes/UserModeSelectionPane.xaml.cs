/*
 * Code-behind for the user mode selection wizard pane; its constructor only loads the XAML layout
 * through InitializeComponent and adds no behavior.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for UserModeSelectionPane.xaml
    /// </summary>
    public partial class UserModeSelectionPane : WizardPane
    {        
        public UserModeSelectionPane()
        {
            this.InitializeComponent();
        }        
    }
}
