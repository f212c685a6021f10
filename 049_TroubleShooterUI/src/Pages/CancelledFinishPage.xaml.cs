/*
 * Final page after a cancelled run. It never refuses navigation, and once shown it refreshes its
 * view model and disables the navigator model passed to Navigated.
 */
using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows;

namespace TroubleShooter.UI.Pages
{
    public partial class CancelledFinishPage : System.Windows.Controls.Page, INavigateable, IDisposable
    {
        private CancelledFinishPageViewModel vm;

        public CancelledFinishPage()
        {
            InitializeComponent();
            this.DataContext = vm = new CancelledFinishPageViewModel();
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
            // Deferred to the dispatcher, so the refresh and the lock run only after this
            // Navigated call has returned.
            this.Dispatcher.BeginInvoke
            (
                new Action(
                    () =>
                    {
                        vm.UpdateView();
                        vmm.DisableNavigator = true;
                    }
                )
            );
        }

        public void Dispose()
        {
        }
    }
}
