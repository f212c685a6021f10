/*
 * Code-behind for the installer window; InitializeComponent loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Windows = System.Windows.Forms;

namespace MailEssentials.Installer.UX
{
    public partial class ViewHost : Window
    {
        public ViewHost()
        {
            InitializeComponent();
        }
    }
}
