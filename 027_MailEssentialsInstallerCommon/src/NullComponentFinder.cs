/*
 * Finder that reports every component id as neither installed nor available, without querying the
 * OS.
 */
namespace MailEssentials.Installer.Common
{
    public class NullComponentFinder : IOsComponentFinder
    {
        public bool IsInstalled(string componentId)
        {
            return false;
        }

        public bool IsAvailable(string componentId)
        {
            return false;
        }
    }
}
