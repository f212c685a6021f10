/*
 * Code-behind for the apply-failure view; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.UX.Views
{
    /// <summary>
    /// ApplyFailureView.xaml 
    /// </summary>
    public partial class ApplyFailureView : UserControl
    {
        public ApplyFailureView()
        {
            InitializeComponent();
        }
    }
}
