/*
 * Code-behind for the apply-failure restart view; its constructor only loads the XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.UX.Views
{
    /// <summary>
    /// ApplyFailureRestartView.xaml 
    /// </summary>
    public partial class ApplyFailureRestartView : UserControl
    {
        public ApplyFailureRestartView()
        {
            InitializeComponent();
        }
    }
}
