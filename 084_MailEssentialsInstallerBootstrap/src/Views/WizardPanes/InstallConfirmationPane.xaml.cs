/*
 * Code-behind for a confirmation pane that has no logic of its own; its layout and any bindings
 * come entirely from the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Views.WizardPanes
{
    /// <summary>
    /// Interaction logic for InstallConfirmationPane.xaml
    /// </summary>
    public partial class InstallConfirmationPane
    {
        #region Constructor
        public InstallConfirmationPane()
        {
            InitializeComponent();
        }
        #endregion
    }
}
