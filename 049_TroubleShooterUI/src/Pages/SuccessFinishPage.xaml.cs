/*
 * Final page for a successful run. It accepts every navigation request, and once shown it
 * refreshes its view model, then disables the shared MAINREGION_VM navigator.
 */
using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows;

namespace TroubleShooter.UI.Pages
{
    public partial class SuccessFinishPage : System.Windows.Controls.Page, INavigateable, IDisposable
    {
        private SuccessFinishPageViewModel vm;

        public SuccessFinishPage()
        {
            InitializeComponent();
            this.DataContext = vm = new SuccessFinishPageViewModel();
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
            // UpdateView runs before the navigator is disabled, and both are deferred until this
            // Navigated call has returned.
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
