/*
 * Final page for a failed run. It never refuses navigation, and once shown it refreshes its view
 * model and disables the shared MAINREGION_VM navigator rather than the model passed to Navigated.
 */
using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows;

namespace TroubleShooter.UI.Pages
{
    public partial class FailureFinishPage : System.Windows.Controls.Page, INavigateable, IDisposable
    {
        private FailureFinishPageViewModel vm;

        public FailureFinishPage()
        {
            InitializeComponent();
            this.DataContext = vm = new FailureFinishPageViewModel();
        }

        public bool CanNavigate(NavigationViewModel vmm)
        {
            return true;
        }

        public FrameworkElement GetUIElement()
        {
            return this;
        }

        public void Navigated(NavigationViewModel vmm)
        {
            // Deferred to the dispatcher, so UpdateView and the lock run only after this Navigated
            // call has returned.
            this.Dispatcher.BeginInvoke
            (
                new Action(
                    () =>
                    {
                        vm.UpdateView();
                        WizardStatics.MAINREGION_VM.DisableNavigator = true;
                    }
                )
            );
        }

        public void Dispose()
        {
        }
    }
}
