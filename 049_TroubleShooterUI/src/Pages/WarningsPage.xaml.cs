/*
 * Page for collection warnings. It never refuses navigation, and on arrival it turns Next off and
 * Back on in the shared MAINREGION_VM, leaving Back as the only step it enables.
 */
using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows;

namespace TroubleShooter.UI.Pages
{
    public partial class WarningsPage : System.Windows.Controls.Page, INavigateable, IDisposable
    {
        private WarningsPageViewModel vm;

        public WarningsPage()
        {
            InitializeComponent();
            this.DataContext = vm = new WarningsPageViewModel();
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
            // Deferred to the dispatcher, so the flags change only after this Navigated call has
            // returned.
            this.Dispatcher.BeginInvoke
            (
                new Action(
                    () =>
                    {
                        WizardStatics.MAINREGION_VM.NextAllowed = false;
                        WizardStatics.MAINREGION_VM.BackAllowed = true;
                    }
                )
            );
        }

        public void Dispose()
        {
        }
    }
}
