using Microsoft.Win32;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// ReadyToInstallPane.xaml change logic
    /// </summary>
    public partial class ReadyToInstallPane
    {
        /// <summary>
        /// ReadyToInstallPane constructor
        /// </summary>
        public ReadyToInstallPane()
        {
            InitializeComponent();
        }
    }
}
