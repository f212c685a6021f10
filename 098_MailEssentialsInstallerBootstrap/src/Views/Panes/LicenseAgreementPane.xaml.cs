/*
 * Shows the license agreement in the control named rtf. On load, the pane builds a pack URI to an
 * RTF resource in the running assembly for the two-letter language of LocalizationCore's culture.
 * If that resource fails to load, it falls back to the culture-neutral EULA.rtf.
 * TryGetResourceStream performs each lookup and reports failure through its return value rather
 * than throwing. A separate mouse handler starts a process for a clicked hyperlink's NavigateUri.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Logger;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
    /// <summary>
    /// Interaction logic for LicenseAgreementPane.xaml
    /// </summary>
    public partial class LicenseAgreementPane
    {
        static readonly ILoggerEx Log = LogManager.GetLogger("LicenseAgreementViewer");

        public LicenseAgreementPane()
        {
            InitializeComponent();
        }

        bool TryGetResourceStream(string url, out Stream stream)
        {
            Log.Info("TryGetResourceStream('{0}') >> ", url);
            stream = null;

            try
            {
                // A null result or an IOException both end in the false return below; the
                // IOException case adds no error log entry.
                var res = Application.GetResourceStream(new Uri(url, UriKind.Relative));
                if (res != null)
                {
                    Log.Info("TryGetResourceStream('{0}') >> Resource Loaded", url);
                    stream = res.Stream;
                    return true;
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Log.Error("General Exception: {0}", ex);
            }

            Log.Info("TryGetResourceStream('{0}') >> Resource Failed to Load", url);
            return false;
        }

        void PaneLoaded(object sender, RoutedEventArgs e)
        {
            Log.Info("PaneLoaded >>");

            string culture = LocalizationCore.Instance.Culture.TwoLetterISOLanguageName;
            try
            {
                Log.Info("Loading EULA for culture [{0}]", culture);
                // For culture "de" this gives "/<assembly full name>;component/Data/EULA.de.rtf".
                string url = String.Format("/{0};component/Data/EULA.{1}.rtf", Assembly.GetExecutingAssembly().FullName, culture);

                Stream stream;
                if (!TryGetResourceStream(url, out stream))
                {
                    Log.Warn("Failed to load translated EULA, loading default ...");
                    // Fallback to the default EULA
                    url = String.Format("/{0};component/Data/EULA.rtf", Assembly.GetExecutingAssembly().FullName);
                    if (!TryGetResourceStream(url, out stream))
                    {
                        Log.Warn("Failed to load default EULA");
                        // Returning here leaves the document as the markup defines it and skips
                        // the closing log line.
                        return;
                    }
                }

                // Disposes whichever stream was loaded, from the first or the fallback lookup,
                // after Load has read it.
                using (stream)
                {
                    // The range spans the whole document, so Load replaces any existing content
                    // with the RTF.
                    var tr = new TextRange(rtf.Document.ContentStart, rtf.Document.ContentEnd);
                    tr.Load(stream, DataFormats.Rtf);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception: {0}", ex);
            }

            Log.Info("PaneLoaded <<");
        }

        void Hyperlink_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // The cast and the NavigateUri call require the sender to be a Hyperlink with
            // NavigateUri set.
            var link = (Hyperlink)sender;
            Process.Start(link.NavigateUri.ToString());
        }
    }
}
