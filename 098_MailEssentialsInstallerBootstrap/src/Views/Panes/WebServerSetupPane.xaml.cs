/*
 * Code-behind for the web server setup wizard pane; the constructor only loads its XAML layout
 * through InitializeComponent, with no further logic.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using System.Windows;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for WebServerSetupPane.xaml
    /// </summary>
    public partial class WebServerSetupPane : WizardPane
    {        
        public WebServerSetupPane()
        {
            this.InitializeComponent();
        }
    }
}
