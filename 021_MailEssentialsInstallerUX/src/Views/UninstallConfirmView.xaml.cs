/*
 * Code-behind for the uninstall confirmation view; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.UX.Views
{
    /// <summary>
    /// UninstallConfirmView.xaml 
    /// </summary>
    public partial class UninstallConfirmView : UserControl
    {
        public UninstallConfirmView()
        {
            InitializeComponent();
        }
    }
}
