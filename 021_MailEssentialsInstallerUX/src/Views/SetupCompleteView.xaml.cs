/*
 * Code-behind for the setup-complete view; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.UX.Views
{
    /// <summary>
    /// SetupCompleteView.xaml 
    /// </summary>
    public partial class SetupCompleteView : UserControl
    {
        public SetupCompleteView()
        {
            InitializeComponent();
        }
    }
}
