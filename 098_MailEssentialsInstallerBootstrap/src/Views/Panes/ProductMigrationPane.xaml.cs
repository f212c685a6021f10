/*
 * Wizard pane code-behind whose only work is InitializeComponent, which builds the layout from its
 * XAML; any further behavior comes from the markup or WizardPane.
 */
using System.Windows;
using System.Windows.Controls;
using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for ProductMigrationPane.xaml
    /// </summary>
    public partial class ProductMigrationPane : WizardPane
    {
        public ProductMigrationPane()
        {
            InitializeComponent();
        }
    }
}
