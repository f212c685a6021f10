/*
 * Abstract base for view models that adds a Title.
 */
namespace MailEssentials.Installer.UX.Core
{
    public abstract class ViewModelBase<T> : NotifyPropertyChangedBase<T>, IViewModel
    {

        public abstract string Title { get; }
    }
}
