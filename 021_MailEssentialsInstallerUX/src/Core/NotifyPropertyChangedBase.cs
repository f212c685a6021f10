/*
 * Raises PropertyChanged for the property named by a lambda such as x => x.Progress, and moves the
 * call onto the UI dispatcher held by ViewModelManager when needed.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Threading;
using MailEssentials.Logger;

namespace MailEssentials.Installer.UX.Core
{
    public abstract class NotifyPropertyChangedBase<T> : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private static ILogger Log = LogManager.GetLogger("NotifyPropertyChanged");

        protected void DoNotifyPropertyChanged<TResult>(Expression<Func<T, TResult>> expression)
        {
            // Off the UI thread, the method calls itself again synchronously through the
            // dispatcher and then returns; exceptions from that call are logged, not rethrown.
            // UiDispatcher must already be set, as InstallerCore.Start does.
            if (!ViewModelManager.UiDispatcher.CheckAccess())
            {
                try
                {
                    ViewModelManager.UiDispatcher.Invoke(new Action<Expression<Func<T, TResult>>>(DoNotifyPropertyChanged),
                                                         expression);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception: {0}", ex);
                }
                return;
                

            }

            // The lambda body has to be a plain member access; any other shape, such as a method
            // call, makes this cast throw.
            var propertyName = ((MemberExpression)(expression.Body)).Member.Name;
            // Copying the handler to a local means one removed on another thread between the null
            // check and the call cannot cause a null invocation.
            var ph = PropertyChanged;
            if (ph!=null) ph(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
