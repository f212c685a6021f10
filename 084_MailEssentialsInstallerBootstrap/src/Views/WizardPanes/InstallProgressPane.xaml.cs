/*
 * Code-behind for a progress pane that adds no behaviour; the constructor only builds the
 * markup-defined controls.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Views.WizardPanes
{
    /// <summary>
    /// Interaction logic for InstallProgressPane.xaml
    /// </summary>
    public partial class InstallProgressPane
    {
        #region Constructors and Destructors

        public InstallProgressPane()
        {
            // Any progress display depends on elements created here.
            this.InitializeComponent();
        }
        #endregion Constructors and Destructors
    }
}
