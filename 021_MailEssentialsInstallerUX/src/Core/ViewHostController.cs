/*
 * Keeps one installer window and puts whichever view the installer asks for into it. Initialize
 * creates the window and recentres it on its screen whenever its size changes; it must run before
 * any other member, and ViewModelManager.UiDispatcher must already be set. Every show, switch and
 * hide first checks whether it is on the UI dispatcher's thread. If it is not, it re-invokes
 * itself synchronously through that dispatcher. The view-loading methods do nothing when
 * InstallerCore.Instance.ShowUi is false. They share one content host: a ContentControl named
 * "contentHost" inside the Panel that is the window's Content, created on first use if absent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using MailEssentials.Logger;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Installer.UX.ViewModels;
using MailEssentials.Installer.UX.Views;

namespace MailEssentials.Installer.UX.Core
{
    /// <summary>
    /// All state is static, so the whole installer shares one window.
    /// </summary>
    public class ViewHostController
    {
        private static readonly ILogger Log = LogManager.GetLogger("ViewHostController");

        /// <summary>
        /// Set once by Initialize; every other member reads it without a null check.
        /// </summary>
        private static Window _viewHost;

        private static Engine _engine;

        public static void Initialize(Engine engine)
        {
            _engine = engine;

            _viewHost = new ViewHost();

            // Recentres on every size change, so a view of a different size stays centred on the
            // working area of the screen holding the window.
            _viewHost.SizeChanged += (sender, args) =>
            {
                Window win = (Window)(sender);
                Size size = args.NewSize;
                IntPtr handle = new WindowInteropHelper(win).Handle;
                // The screen comes from the native window handle, so on a multi-monitor system the
                // window stays on the monitor it is already on.
                System.Windows.Forms.Screen sc = System.Windows.Forms.Screen.FromHandle(handle);
                double winwid = sc.WorkingArea.Width;
                double winht = sc.WorkingArea.Height;
                double xwid = size.Width;
                double xht = size.Height;
                // Example: a working area at (0,0) of 1920x1040 and a window of 800x600 give Left
                // = 0 + 960 - 400 = 560 and Top = 0 + 520 - 300 = 220.
                win.Left = sc.WorkingArea.X + (winwid / 2 - xwid / 2);
                win.Top = sc.WorkingArea.Y + (winht / 2 - xht / 2);
            };
        }

        /// <summary>
        /// Not gated by ShowUi, unlike the view-loading methods.
        /// </summary>
        public static void Hide()
        {
            if (ViewModelManager.UiDispatcher.CheckAccess())
            {
                Log.Info("Hiding view host");
                _viewHost.Hide();
            }
            else
            {
                Log.Info("Hiding view host from UI dispatcher");
                ViewModelManager.UiDispatcher.Invoke(() => _viewHost.Hide());
            }
        }

        /// <summary>
        /// Shows the view for an existing view model instance; the view is chosen from TViewModel,
        /// and the instance becomes the view's DataContext.
        /// </summary>
        public static void SwitchView<TViewModel>(TViewModel viewModel) where TViewModel : ViewModelBase<TViewModel>, new()
        {
            // With the UI suppressed, no view is built and the window is never shown.
            if (!InstallerCore.Instance.ShowUi)
                return;

            if (ViewModelManager.UiDispatcher.CheckAccess())
            {
                try
                {
                    Log.Info("Switching view for view model [{0}]", typeof (TViewModel));
                    // Throws when no view type can be found for TViewModel; the catch below logs
                    // the exception and rethrows it.
                    UserControl control = ViewModelManager.GetViewFor(viewModel);

                    Log.Info("Getting content host [{0}]", ((Panel)_viewHost.Content).Children.Count);
                    // The cast assumes the window's Content is a Panel, as set up by its XAML; any
                    // other content makes it throw InvalidCastException.
                    ContentControl contentHost = ((Panel)_viewHost.Content).Children.OfType<ContentControl>().FirstOrDefault(x => x.Name.Equals("contentHost"));
                    if (contentHost == null)
                    {
                        Log.Warn("Content host not found, initializing a new one");
                        contentHost = new ContentControl();
                        contentHost.Name = "contentHost";
                        ((Panel) _viewHost.Content).Children.Add(contentHost);
                    }

                    contentHost.Content = control;
                    // Copying the view's DataContext to the window lets bindings on the window
                    // itself see the current view model.
                    _viewHost.DataContext = control.DataContext;
                    _viewHost.Show();
                }
                catch (Exception e)
                {
                    Log.Error("Exception: {0}", e);
                    throw;
                }
            }
            else
            {
                try
                {
                    Log.Info("Invoking on UI thread (1)...");
                    // Invoke blocks until the UI thread has run SwitchView, so the caller
                    // continues only after the view is in place.
                    ViewModelManager.UiDispatcher.Invoke(new Action<TViewModel>(SwitchView), viewModel);
                }
                catch (Exception e)
                {
                    Log.Error("Exception: {0}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Non-modal shortcut; the initializer is optional and may be null.
        /// </summary>
        public static void LoadViewModel<TViewModel>(Action<TViewModel> initializer = null) where TViewModel : IViewModel, new()
        {
            LoadViewModel(initializer, false);
        }

        /// <summary>
        /// Unlike SwitchView, the view model is not passed in: the view's own DataContext is reused
        /// if it already has type TViewModel, otherwise a new one is created, and the initializer
        /// is then run on it.
        /// </summary>
        public static void LoadViewModel<TViewModel>(Action<TViewModel> initializer, bool modal) where TViewModel : IViewModel, new()
        {
            if (!InstallerCore.Instance.ShowUi)
                return;

            if (ViewModelManager.UiDispatcher.CheckAccess())
            {
                try
                {
                    Log.Info("Creating view for view model [{0}]", typeof(TViewModel));
                    // The initializer runs inside this call, before the window is shown.
                    UserControl control = ViewModelManager.GetViewFor(initializer);

                    Log.Info("Getting content host [{0}]", ((Panel)_viewHost.Content).Children.Count);
                    ContentControl contentHost = ((Panel)_viewHost.Content).Children.OfType<ContentControl>().FirstOrDefault(x => x.Name.Equals("contentHost"));
                    if (contentHost == null)
                    {
                        Log.Warn("Content host not found, initializing a new one");
                        contentHost = new ContentControl();
                        contentHost.Name = "contentHost";
                        ((Panel)_viewHost.Content).Children.Add(contentHost);
                    }

                    contentHost.Content = control;
                    _viewHost.DataContext = control.DataContext;
                    // A failed uninstall finds the host already shown (only an install hides it), and ShowDialog throws on a shown window.
                    if (modal && !_viewHost.IsVisible)
                        _viewHost.ShowDialog();
                    else
                        _viewHost.Show();
                }
                catch (Exception e)
                {
                    Log.Error("Exception: {0}", e);
                    throw;
                }
            }
            else
            {
                try
                {
                    Log.Info("Invoking on UI thread (2)...");
                    // Re-enters this method on the UI thread with the same arguments; with modal
                    // true, the call blocks until the dialog closes.
                    ViewModelManager.UiDispatcher.Invoke(new Action<Action<TViewModel>, bool>(LoadViewModel<TViewModel>), initializer, modal);
                }
                catch (Exception e)
                {
                    Log.Error("Exception: {0}", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shows a view that has no view model; the window's DataContext is left as the previous
        /// view set it.
        /// </summary>
        public static void LoadView<TView>() where TView : UserControl, new()
        {
            if (!InstallerCore.Instance.ShowUi)
                return;

            if (!ViewModelManager.UiDispatcher.CheckAccess())
            {
                try
                {
                    // The dispatched call checks ShowUi again and then takes the else branch on
                    // the UI thread.
                    ViewModelManager.UiDispatcher.Invoke(new Action(LoadView<TView>));
                }
                catch (Exception e)
                {
                    Log.Error("Exception: {0}", e);
                    throw;
                }
            }
            else
            {
                Log.Info("Getting content host [{0}]", ((Panel)_viewHost.Content).Children.Count);
                ContentControl contentHost = ((Panel)_viewHost.Content).Children.OfType<ContentControl>()
                    .FirstOrDefault(x => x.Name.Equals("contentHost"));
                if (contentHost == null)
                {
                    Log.Warn("Content host not found, initializing a new one");
                    contentHost = new ContentControl();
                    contentHost.Name = "contentHost";
                    ((Panel) _viewHost.Content).Children.Add(contentHost);
                }

                // A new TView instance is created on every call, so state held by the previous
                // view is discarded.
                contentHost.Content = new TView();
                _viewHost.Show();
            }
        }
    }
}
