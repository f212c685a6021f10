/*
 * View model for the apply-failure-with-restart view, carrying the engine's apply-complete
 * arguments and a status code, with a fixed window title.
 */
using MailEssentials.Installer.UX.Core;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.UX.ViewModels
{
    public class ApplyFailureRestartViewModel : ViewModelBase<ApplyFailureRestartViewModel>
    {
        private ApplyCompleteEventArgs _applyCompleteArgs;

        private int _statusCode;

        public override string Title => "LANDETRO MailEssentials";

        public ApplyCompleteEventArgs ApplyCompleteArgs { get => _applyCompleteArgs; set => _applyCompleteArgs = value; }

        public int StatusCode { get => _statusCode; set => _statusCode = value; }
    }
}
