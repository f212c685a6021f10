namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// SetupFailedPane.xaml change logic
    /// </summary>
    public partial class SetupFailedPane
    {
        /// <summary>
        /// SetupFailedPane constructor
        /// </summary>
        public SetupFailedPane()
        {
            InitializeComponent();
        }
    }
}
