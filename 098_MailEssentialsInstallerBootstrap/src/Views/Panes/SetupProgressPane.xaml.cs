namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// SetupProgressPane.xaml change logic
    /// </summary>
    public partial class SetupProgressPane
    {
        /// <summary>
        /// SetupProgressPane constructor
        /// </summary>
        public SetupProgressPane()
        {
            InitializeComponent();
        }
    }
}
