/*
 * Holds the state shown by the task progress page: a progress value, an indeterminate flag and the
 * id of the running task. The localized message is looked up from the active dictionary on every
 * read of Message. The setters of IsIndeterminate, Progress and Id raise change notifications so
 * bound views refresh, and Id's setter raises it for Message because the text derives from Id.
 */
using MailEssentials.Installer.UX.Core;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.UX.ViewModels
{
    /// <summary>
    /// Task progress Model
    /// </summary>
    public class TaskProgressViewModel: ViewModelBase<TaskProgressViewModel>
    {
        public const string TaskMessage = "taskprogress.message";

        #region member variables

        private bool _isIndeterminate;
        private int _progress;
        private string _id;

        #endregion

        /// <summary>
        /// View title
        /// </summary>
        public override string Title
        {
            get { return "LANDETRO MailEssentials for Exchange/SMTP"; }
        }

        /// <summary>
        /// Indicates whether progress is indeterminate
        /// </summary>
        public bool IsIndeterminate
        {
            get
            {
                return _isIndeterminate;
            }
            set
            {
                _isIndeterminate = value;
                DoNotifyPropertyChanged(x => IsIndeterminate);
            }
        }

        /// <summary>
        /// Operation progress
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                DoNotifyPropertyChanged(x => Progress);
            }
        }

        /// <summary>
        /// Setup Message
        /// </summary>
        public string Message
        {
            get
            {
                var currentLanguage = LocalizationCore.GetCurrentDictionary();
                // Translation is keyed on both the current Id and the taskprogress.message
                // constant, so changing either the task or the active dictionary changes the text
                // on the next read.
                return currentLanguage.Translate(Id, TaskMessage);
            }
            private set
            {
                DoNotifyPropertyChanged(x => Message);
            }
        }

        /// <summary>
        /// Executing task
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                // Notifying Message makes bindings re-read the translated text for the new task
                // id.
                DoNotifyPropertyChanged(x => Message);
            }
        }

        /// <summary>
        /// These auto-properties raise no notification, so bindings read them only when the view
        /// binds.
        /// </summary>
        public int Maximum { get; set; }
        public int Minimum { get; set; }
        public bool HasSubProgress { get; set; }
    }
}
