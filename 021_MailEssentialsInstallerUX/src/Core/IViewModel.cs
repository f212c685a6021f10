namespace MailEssentials.Installer.UX.Core
{
    /// <summary>A view model that the view host can show (ViewModelManager maps it to its view).</summary>
    public interface IViewModel
    {
        string Title { get; }
    }
}
