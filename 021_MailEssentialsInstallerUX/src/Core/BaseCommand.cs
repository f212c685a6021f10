using System;
using System.Windows;
using System.Windows.Input;
using MailEssentials.Logger;

namespace MailEssentials.Installer.UX.Core
{
    /// <summary>
    /// Base class for commands, allows us to call execute with a typed parameter, and automatically attempts
    /// typecast from a generic object parameter.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseCommand<T> : BaseCommand
    {
        public abstract void Execute(T parameter);

        public virtual bool CanExecute(T parameter)
        {
            return true;
        }

        /// <summary>
        /// Type cast and dispatch.
        /// </summary>
        public override void Execute(Object parameter)
        {
            try
            {
                this.Execute((T)parameter);
            } catch (Exception ex)
            {
                Log.Error("Exception: {0}", ex);
            }
                
        }

        public override bool CanExecute(object parameter)
        {
            return this.CanExecute((T)parameter);
        }
    }

    /// <summary>
    /// Basecommand for all ICommands used throughout this application.
    /// </summary>
    public abstract class BaseCommand : DependencyObject, ICommand
    {
        
        /// <summary>
        /// Execute the ICommand.
        /// </summary>
        /// <param name="parameter"></param>
        public abstract void Execute(Object parameter);

        public virtual bool CanExecute(Object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Notify any listeners that we can no longer execute.
        /// </summary>
        protected void InvokeCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected static ILogger Log = LogManager.GetLogger("BaseCommand");
    }
}
