/*
 * Hosts the wizard shell. On construction it prepares the shared generator and stops the
 * application with a warning when WizardStatics.ShouldGenerate reports false. It then builds the
 * shared MAINREGION_VM navigation model, loads uiConfig.xml into UI_MODEL and queues the first
 * page navigation. The header's language selector feeds LangChanged, which swaps the resource
 * dictionary for one of six cultures. Closing the window moves the shared Statics.GLOBAL_STATUS to
 * CANCELLING and asks the generator to cancel.
 */
using LANDETRO.Common.WPF.Controls;
using LANDETRO.Common.WPF.Localization;
using LANDETRO.Common.WPF.Navigation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using TroubleShooter.Core;
using TroubleShooter.UI.Properties;

namespace TroubleShooter.UI
{
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so appNavigator and appHeader already exist when
            // Loaded wires them up.
            Loaded();
        }

        /// <summary>
        /// Initializes the application to its initial state.
        /// </summary>
        private void Loaded()
        {
            WizardStatics.GENERATOR.Init();

            string language;

            if (!WizardStatics.ShouldGenerate())
            {
                string reason = WizardStatics.GetActivateDebugLogsMessage();
                // An empty or missing configured message falls back to the built-in resource text.
                if(string.IsNullOrEmpty(reason))
                {
                    reason = Properties.Resources.MSG_DefaultDisabledDbgLog;
                    Log.Info("Message not found in config file. Using default one.");
                }

                MessageBox.Show(reason, "LANDETRO LogCollector", MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.Shutdown();
                return;
            }

            // Pages reach this model through WizardStatics, so it must exist before the first page
            // is navigated to.
            WizardStatics.MAINREGION_VM = new NavigationViewModel("MainRegion", this.Dispatcher);

            WizardStatics.UI_MODEL = (WizardUIModel)Utilities.Load(typeof(WizardUIModel), "uiConfig.xml", true);

            // Queued on the dispatcher rather than run now, so the first Next happens only after
            // this method has returned and SetViewModel below has bound appNavigator to the model.
            this.Dispatcher.BeginInvoke
            (
                new Action
                (
                    () =>
                    {
                        WizardStatics.MAINREGION_VM.NextAllowed = true;
                        WizardStatics.MAINREGION_VM.AddNextEntry(WizardStatics.GetNextPage());
                        WizardStatics.MAINREGION_VM.Next();
                    }
                )
            );
            appNavigator.SetViewModel(WizardStatics.MAINREGION_VM);

            appHeader.Notification += new AppHeader.LanguageChanged(LangChanged);
            appHeader.AddLocailizableStr("EN", false);
            appHeader.AddLocailizableStr("ES", false);
            appHeader.AddLocailizableStr("DE", false);
            appHeader.AddLocailizableStr("IT", false);
            appHeader.AddLocailizableStr("PL", false);
            appHeader.AddLocailizableStr("RU", false);
            // The header starts on EN, and the detected language replaces it only when it differs:
            // a detected "DE" calls LangChanged and switches to de-DE.
            appHeader.LangChanged("EN");

            language = Utilities.GetLanguage();
            if (language != "EN")
            {
                LangChanged(language);
            }
        }

        /// <summary>
        /// Handle the change of the UI to a different language. 
        /// </summary>
        /// <param name="language">Language code</param>
        public void LangChanged(string language)
        {
            try
            {
                // Codes are upper-cased first, so "de" and "DE" both select de-DE; a code outside
                // the six matches no case and leaves the current dictionary in place, but is still
                // passed to the header.
                switch(language.ToUpper())
                {
                    case "EN":
                        LocalizationCore.SwitchDictionary(new CultureInfo("en-US"));
                    break;
                    case "ES":
                        LocalizationCore.SwitchDictionary(new CultureInfo("es-ES"));
                    break;
                    case "DE":
                        LocalizationCore.SwitchDictionary(new CultureInfo("de-DE"));
                    break;
                    case "IT":
                        LocalizationCore.SwitchDictionary(new CultureInfo("it-IT"));
                    break;
                    case "PL":
                        LocalizationCore.SwitchDictionary(new CultureInfo("pl-PL"));
                    break;
                    case "RU":
                        LocalizationCore.SwitchDictionary(new CultureInfo("ru-RU"));
                    break;
                }
                appHeader.LangChanged(language.ToUpper());
            }
            catch
            {
                // Any exception, including one from a null language code, is reported as a warning
                // instead of ending the application.
                MessageBox.Show(Properties.Resources.Msg_Localization, "LANDETRO LogCollector", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Gracefully cancels different tasks
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Any event arguments.</param>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The status check makes repeated Closing events request cancellation only once;
            // e.Cancel is left unset, so the window still closes.
            if(WizardStatics.GENERATOR != null && Statics.GLOBAL_STATUS != STATUS.CANCELLING)
            {
                Statics.GLOBAL_STATUS = STATUS.CANCELLING;
                WizardStatics.GENERATOR.Cancel();
            }
        }
    }
}
