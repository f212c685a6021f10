/*
 * Antivirus processing actions; the same as the exception actions plus Clean.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum AntiVirusProcessingActions
    {
        Quarantine,
        Deliver,
        Delete,
        Clean
    }
}
