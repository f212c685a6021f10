/*
 * Code-behind for the task progress view; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.UX.Views
{
    /// <summary>
    /// TaskProgressView.xaml 
    /// </summary>
    public partial class TaskProgressView : UserControl
    {
        public TaskProgressView()
        {
            InitializeComponent();
        }
    }
}
