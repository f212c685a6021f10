/*
 * Code-behind for the main installer window: it loads the XAML content and lets the user move the
 * window by dragging its grid with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        public MainWindowView()
        {
            InitializeComponent();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
