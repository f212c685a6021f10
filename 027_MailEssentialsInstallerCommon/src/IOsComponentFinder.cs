/*
 * Contract for asking whether an optional OS component exists and whether it is enabled.
 */
namespace MailEssentials.Installer.Common
{
    public interface IOsComponentFinder
    {
        bool IsInstalled(string componentId);
        bool IsAvailable(string componentId);
    }
}
