/*
 * Code-behind for the language selection view; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace MailEssentials.Installer.UX.Views
{
    /// <summary>
    /// LanguageSelectionView.xaml
    /// </summary>
    public partial class LanguageSelectionView : UserControl
    {
        public LanguageSelectionView()
        {
            InitializeComponent();
        }
    }
}
