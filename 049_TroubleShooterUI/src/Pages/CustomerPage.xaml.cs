/*
 * Collects the customer's contact and case details through CustomerViewModel and keeps the wizard
 * on this page while the view model reports a logged error. On arrival it evaluates the wizard
 * state and queues the next page. Its Upload checkbox writes the static Archive.UPLOAD flag.
 */
using LANDETRO.Common.WPF.Navigation;
using System;
using System.Windows;
using System.Windows.Input;
using TroubleShooter.Core;

namespace TroubleShooter.UI.Pages
{
    public partial class CustomerPage : System.Windows.Controls.Page, INavigateable, IDisposable
    {
        private CustomerViewModel vm;

        public CustomerPage()
        {
            InitializeComponent();
            this.DataContext = vm = new CustomerViewModel();
        }

        public bool CanNavigate(NavigationViewModel vmm)
        {
            // Leaving the page is refused whenever IsErrorLogged is true.
            return !vm.IsErrorLogged;
        }

        public FrameworkElement GetUIElement()
        {
            return this;
        }

        public void Navigated(NavigationViewModel vmm)
        {
            this.Dispatcher.BeginInvoke
            (
                new Action(
                    () =>
                    {
                        // EvaluateEvent runs before GetNextPage in the same deferred call, so the
                        // next entry is chosen after that evaluation.
                        WizardStatics.EvaluateEvent();
                        WizardStatics.MAINREGION_VM.AddNextEntry(WizardStatics.GetNextPage());
                    }
                )
            );
            
            // Focus is set at once, ahead of the deferred work, so the e-mail box is ready for
            // typing when the page appears.
            TextBoxEmail.Focus();
            Keyboard.Focus(TextBoxEmail);
        }

        /// <summary>
        /// Turns off uploading of the collected data when the Upload checkbox is cleared
        /// </summary>
        /// <param name="sender">Checkbox entry that was unchecked</param>
        /// <param name="e">Checkbox arguments</param>
        private void Upload_UnChecked(object sender, RoutedEventArgs e)
        {
            Archive.UPLOAD = false;
        }

        /// <summary>
        /// Turns on uploading of the collected data when the Upload checkbox is checked
        /// </summary>
        /// <param name="sender">Checkbox entry that was checked</param>
        /// <param name="e">Checkbox arguments</param>
        private void Upload_Checked(object sender, RoutedEventArgs e)
        {
            // The flag changes only through these two handlers; this page never gives it an
            // initial value.
            Archive.UPLOAD = true;
        }

        public void Dispose()
        {
        }
    }
}
