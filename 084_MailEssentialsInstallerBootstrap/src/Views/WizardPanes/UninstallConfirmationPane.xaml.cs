/*
 * Code-behind for an uninstall confirmation pane with no code of its own; everything it shows is
 * defined in XAML.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Views.WizardPanes
{
    /// <summary>
    /// Interaction logic for UninstallConfirmationPane.xaml
    /// </summary>
    public partial class UninstallConfirmationPane
    {
        #region Constructors and Destructors

        public UninstallConfirmationPane()
        {
            // Builds the markup-defined controls; removing it leaves the pane blank.
            InitializeComponent();
        }

        #endregion Constructors and Destructors
    }
}
