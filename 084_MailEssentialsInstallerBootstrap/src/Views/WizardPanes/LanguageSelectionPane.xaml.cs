/*
 * Code-behind for a pane that, when loaded, fills its rich-text box named rtf with an RTF licence
 * text embedded as a resource in the running assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Views.WizardPanes
{
    /// <summary>
    /// Interaction logic for LanguageSelectionPane.xaml
    /// </summary>
    public partial class LanguageSelectionPane
    {
        #region Constructor

        public LanguageSelectionPane()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        private void LanguageSelectionPane_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Builds a relative pack URI pointing at the embedded resource Data/EULA.rtf in the
            // executing assembly.
            var uri = string.Format("/{0};component/Data/EULA.rtf", Assembly.GetExecutingAssembly().FullName);
            var streamInfo = Application.GetResourceStream(new Uri(uri, UriKind.Relative));
            // Disposes the resource stream once the load finishes.
            using (streamInfo.Stream)
            {
                // Because the range spans the whole document, loading replaces the existing
                // content, so a repeated Loaded event does not append a second copy.
                var range = new TextRange(rtf.Document.ContentStart, rtf.Document.ContentEnd);
                range.Load(streamInfo.Stream, DataFormats.Rtf);
            }
        }
    }
}
